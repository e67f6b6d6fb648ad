/*
 * Empty SignalR hub that clients can connect to once Startup maps SignalR.
 */
using Microsoft.AspNet.SignalR;

namespace webSCADA.BLL
{
    public class NoticeHub : Hub
    {
    }

}
