/*
 * Hosts the web service in-process and routes the app's HTTP traffic to it through a process-wide
 * default proxy. Each instance gets a new temporary folder, its own loaded copy of the server
 * data, and a new SQLite database handed to the Facade singleton. The proxy is static and shared,
 * so test parallelization is disabled for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using SQLite;
using ValneTra.BusinessLayer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ValneTra.Tests
{
    /// <summary>
    /// Starts the web service stand-in on a free loopback port as the HTTP proxy of the process, and gives Facade a fresh database.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// These are the credentials that LogIn types into the login screen.
        /// </summary>
        public const string Mail = "anna@example.com";
        public const string Pass = "anna123";

        /// <summary>
        /// Each new fixture overwrites this one proxy's Address, so traffic goes to the most
        /// recently started server.
        /// </summary>
        private static readonly WebProxy proxy = new WebProxy();

        static ServerFixture()
        {
            HttpClient.DefaultProxy = proxy;
        }

        private WebApplication server;

        public ServerFixture()
        {
            this.Folder = Directory.CreateTempSubdirectory("valnetra").FullName;
            this.Data = ValneTraServer.Program.Load();
            // Port 0 lets the operating system choose a free port.
            this.server = ValneTraServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" }, this.Data);
            this.server.StartAsync().GetAwaiter().GetResult();
            // The real port is known only after StartAsync, so it is read from the bound
            // addresses.
            var address = this.server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            proxy.Address = new Uri(address);

            // The database file lives in this fixture's temporary folder, so no test sees another
            // test's rows.
            Facade.Instance.SetSqliteConnection(new SQLiteConnection(Path.Combine(this.Folder, "valnetraDB.db3"), true));
            Facade.Instance.LogOut();
        }

        public string Folder { get; private set; }

        /// <summary>The server's data, which a test may change.</summary>
        public JsonObject Data { get; private set; }

        public JsonObject Tracker(int id)
        {
            // Single throws unless exactly one tracker has the id. The returned node belongs to
            // Data, so editing it changes what the server serves.
            return this.Data["trackers"].AsArray().Select(t => t.AsObject()).Single(t => (int)t["id"] == id);
        }

        public void StopServer()
        {
            // The null check lets StopServer run more than once, for example when it is called
            // directly and again from Dispose.
            if (this.server == null)
                return;
            this.server.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)this.server).Dispose();
            this.server = null;
        }

        public void Dispose()
        {
            this.StopServer();
        }
    }
}
