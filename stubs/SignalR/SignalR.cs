// Stand-in for ASP.NET SignalR, OWIN and its System.Web host (packages the registry here does not serve).
// Only the members the site calls: Hub, GlobalHost.ConnectionManager.GetHubContext<T>().Clients.All.<method>(args),
// IAppBuilder and MapSignalR. OwinHttpModule starts the class the "owin:appStartup" app setting names,
// as the real host does; MapSignalR then serves "/signalr" as a server-sent event stream on which
// every Clients.All call arrives as one event: {"M":"<method>","A":[args]}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Dynamic;
using System.Web;
using Newtonsoft.Json;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// Empty here; SignalR's Hub has Clients, Groups and Context.
    /// </summary>
    public abstract class Hub
    {
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
    }

    public static class GlobalHost
    {
        public static readonly ConnectionManager ConnectionManager = new ConnectionManager();
    }

    public class ConnectionManager
    {
        internal readonly ConcurrentDictionary<BlockingCollection<string>, bool> Streams = new ConcurrentDictionary<BlockingCollection<string>, bool>();

        public IHubContext GetHubContext<T>() where T : Hub
        {
            // T is ignored: every context sends to every open /signalr stream, where SignalR's
            // context reaches only the clients of hub T.
            return new HubContext(this);
        }

        private class HubContext : IHubContext
        {
            private readonly ConnectionManager manager;
            public HubContext(ConnectionManager manager) { this.manager = manager; }
            public IHubConnectionContext<dynamic> Clients { get { return new ClientsProxy(manager); } }
        }

        private class ClientsProxy : IHubConnectionContext<object>
        {
            public ClientsProxy(ConnectionManager manager) { All = new AllClients(manager); }
            public object All { get; private set; }
        }

        private class AllClients : DynamicObject
        {
            private readonly ConnectionManager manager;
            public AllClients(ConnectionManager manager) { this.manager = manager; }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                string message = JsonConvert.SerializeObject(new { M = binder.Name, A = args });
                foreach (var stream in manager.Streams.Keys) stream.Add(message);
                // The call gives null here, where SignalR gives a Task for the send.
                result = null;
                return true;
            }
        }
    }
}

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            // Only records the path; SignalR instead adds middleware that also answers paths
            // beneath /signalr, such as negotiate and hubs.
            app.Properties["signalr.path"] = "/signalr";
            return app;
        }
    }
}

namespace Microsoft.Owin.Host.SystemWeb
{
    /// <summary>Runs the OWIN start-up class once, then serves the paths it mapped.</summary>
    public class OwinHttpModule : IHttpModule
    {
        private static readonly object sync = new object();
        private static AppBuilder app;

        public void Init(HttpApplication context)
        {
            lock (sync)
            {
                if (app == null)
                {
                    app = new AppBuilder();
                    // Only this setting is read; the real host also finds the start-up class
                    // through the OwinStartup attribute or a class named Startup.
                    string startup = ConfigurationManager.AppSettings["owin:appStartup"];
                    if (!string.IsNullOrEmpty(startup))
                    {
                        Type type = null;
                        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                            type = type ?? assembly.GetType(startup);
                        object instance = Activator.CreateInstance(type);
                        type.GetMethod("Configuration").Invoke(instance, new object[] { app });
                    }
                }
            }
            context.BeginRequest += (sender, e) =>
            {
                object path;
                HttpContext http = ((HttpApplication)sender).Context;
                if (app.Properties.TryGetValue("signalr.path", out path) && http.Request.Path.Equals((string)path, StringComparison.OrdinalIgnoreCase))
                {
                    Stream(http);
                    ((HttpApplication)sender).CompleteRequest();
                }
            };
        }

        private static void Stream(HttpContext http)
        {
            var messages = new System.Collections.Concurrent.BlockingCollection<string>();
            var streams = AspNet.SignalR.GlobalHost.ConnectionManager.Streams;
            streams[messages] = true;
            try
            {
                http.Response.BufferOutput = false;
                http.Response.ContentType = "text/event-stream";
                http.Response.Write(": connected\n\n");
                http.Response.Flush();
                while (http.Response.IsClientConnected)
                {
                    string message;
                    http.Response.Write(messages.TryTake(out message, 15000) ? "data: " + message + "\n\n" : ": keep-alive\n\n");
                    http.Response.Flush();
                }
            }
            catch (HttpException) { }
            finally
            {
                bool removed;
                streams.TryRemove(messages, out removed);
            }
        }

        public void Dispose() { }

        private class AppBuilder : global::Owin.IAppBuilder
        {
            private readonly IDictionary<string, object> properties = new ConcurrentDictionary<string, object>();
            public IDictionary<string, object> Properties { get { return properties; } }
        }
    }
}
