using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using PC_CRM2_Installation;

namespace Tests
{
    /// <summary>Starts the CRM2 stand-in once and points Log's posts at it, so no test reaches the vendor.</summary>
    [SetUpFixture]
    public class Service
    {
        public static CRM2Service.CRM2Service Server;
        public static string Url;

        [OneTimeSetUp]
        public void Start()
        {
            int port = FreePort();
            Server = new CRM2Service.CRM2Service(port);
            Url = "http://127.0.0.1:" + port + "/CRM2_Service.aspx";
            Log.CRM2_Service_Url = Url;
        }

        [OneTimeTearDown]
        public void Stop()
        {
            Server.Dispose();
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Waits up to ten seconds for posts past the first <paramref name="skip"/> that match, and returns them.</summary>
        public static List<CRM2Service.Post> WaitForPosts(int skip, Func<CRM2Service.Post, bool> match)
        {
            for (int i = 0; i < 100; i++)
            {
                List<CRM2Service.Post> found = Server.Posts.Skip(skip).Where(match).ToList();
                if (found.Count > 0)
                {
                    return found;
                }
                Thread.Sleep(100);
            }
            return new List<CRM2Service.Post>();
        }
    }
}
