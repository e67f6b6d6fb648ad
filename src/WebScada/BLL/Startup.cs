/*
 * OWIN startup that maps SignalR at its default path, making NoticeHub reachable.
 */
using Microsoft.Owin;
using Owin;
using webSCADA.BLL;

namespace webSCADA.BLL
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.MapSignalR();
        }
    }
}
