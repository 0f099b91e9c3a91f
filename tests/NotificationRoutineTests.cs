/*
 * Serves a page from a local HTTP listener and runs NotificationRoutine.CheckServerDataStatus on
 * it repeatedly, collecting the update events each run raises. The page text and the host's
 * clicked flag change between runs, so the tests trace when a tab is flagged as new and when the
 * flag clears.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DorvaRel.Helper;
using DorvaRel.Models;
using DorvaRel.Services;
using Xunit;

namespace BackEnd.Tests
{
    public class NotificationRoutineTests
    {
        /// <summary>
        /// Serves Body on a loopback port to every request
        /// </summary>
        private sealed class PageServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public string Body = "first version";
            public string Url { get; }

            public PageServer()
            {
                // The free port is found first because an HttpListener prefix needs a fixed port.
                Url = $"http://127.0.0.1:{FreeLoopbackPort()}/page/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                _listener.BeginGetContext(Serve, null);
            }

            /// <summary>
            /// Answers one request and waits for the next, without holding a thread
            /// </summary>
            private void Serve(IAsyncResult request)
            {
                HttpListenerContext context;
                try
                {
                    // EndGetContext throws once Dispose closes the listener, and returning then
                    // ends the chain of waits.
                    context = _listener.EndGetContext(request);
                }
                catch (Exception)
                {
                    return;
                }
                // The next wait starts before this answer is written, so a following request is
                // accepted. KeepAlive false closes the connection after each answer.
                _listener.BeginGetContext(Serve, null);
                byte[] bytes = Encoding.UTF8.GetBytes(Body);
                context.Response.KeepAlive = false;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        /// <summary>
        /// A loopback port on which nothing listens now
        /// </summary>
        private static int FreeLoopbackPort()
        {
            // Port 0 lets the system pick an unused port, and stopping the probe frees it for the
            // caller.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static List<Tuple<bool, bool, MainTabs>> Check(DynamicServerPageKeysEnum key)
        {
            var events = new List<Tuple<bool, bool, MainTabs>>();
            // Settings are reloaded so the routine reads the URL and version just written. A new
            // routine runs on each call.
            TestEnvironment.ReloadAppSettings();
            var routine = new NotificationRoutine();
            routine.OnUpdateReceived += (show, firstRun, tab) => events.Add(Tuple.Create(show, firstRun, tab));
            routine.CheckServerDataStatus(key);
            return events;
        }

        [Fact]
        public void NotifiesNewContentUntilTheTabIsClicked()
        {
            HostInformation host = TestEnvironment.Reset();
            using (var server = new PageServer())
            {
                Utility.WriteToConfig("ResourcesPage", server.Url);
                Utility.WriteToConfig("ResourcesPageVersion", string.Empty);

                // With an empty stored version, the first check raises show and first-run. The
                // same page again is shown without first-run. Once the tab is clicked it is not
                // shown. Changed text is shown again and clears the clicked flag.
                Assert.Equal(new[] { Tuple.Create(true, true, MainTabs.Resources) }, Check(DynamicServerPageKeysEnum.ResourcesPage));

                Assert.Equal(new[] { Tuple.Create(true, false, MainTabs.Resources) }, Check(DynamicServerPageKeysEnum.ResourcesPage));

                host.IsResourceesClicked = true;
                Assert.Equal(new[] { Tuple.Create(false, false, MainTabs.Resources) }, Check(DynamicServerPageKeysEnum.ResourcesPage));

                server.Body = "second version";
                Assert.Equal(new[] { Tuple.Create(true, false, MainTabs.Resources) }, Check(DynamicServerPageKeysEnum.ResourcesPage));
                Assert.False(host.IsResourceesClicked);
            }
        }

        [Fact]
        public void UnreachablePageRaisesNothing()
        {
            TestEnvironment.Reset();
            // Nothing listens on this port, so the fetch fails and no event is raised.
            Utility.WriteToConfig("MoreFreeToolsPage", $"http://127.0.0.1:{FreeLoopbackPort()}/");

            Assert.Empty(Check(DynamicServerPageKeysEnum.MoreFreeToolsPage));
        }
    }
}
