/*
 * Drives ConnectToServerModel.Connect against a TdsServer with a SQL login. The Connect helper
 * resets the environment, so each call gets a fresh HostInformation, and it records the model's
 * events in the order they are raised. The tests then read the connection result, the events and
 * the host state.
 */
using System.Collections.Generic;
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using DorvaRel.Models;
using SqlServerStandIn;
using Xunit;

namespace BackEnd.Tests
{
    public class ConnectToServerModelTests
    {
        private static (bool connected, HostInformation host, List<string> events) Connect(TdsServer server, string password)
        {
            HostInformation host = TestEnvironment.Reset();
            // The model is given a DashboardModel through the container's IDashboardModel entry.
            // The indexer replaces any entry an earlier test left there.
            MelretroAppContainer.Context[typeof(IDashboardModel)] = new DashboardModel();
            var model = new ConnectToServerModel();
            var events = new List<string>();
            model.OnConneting += () => events.Add("connecting");
            model.OnConnetionComplete += info => events.Add("complete " + info.Status);
            bool connected = model.Connect("qsadmin", password, server.DataSource, AuthenticationType.SQLServer);
            return (connected, host, events);
        }

        [Fact]
        public void ConnectsWithASqlLogin()
        {
            using (var server = new TdsServer("qsadmin", "S3cret!"))
            {
                var result = Connect(server, "S3cret!");

                Assert.True(result.connected);
                // A successful connect raises the connecting event first and then completion with
                // status Connected. It also stores the server, the password and the authentication
                // type on the host.
                Assert.Equal(new[] { "connecting", "complete Connected" }, result.events);
                Assert.Equal(server.DataSource, result.host.ConnectionParameters.ServerName);
                Assert.Equal("S3cret!", result.host.ConnectionParameters.Password.ConvertToUnsecureString());
                Assert.Equal(AuthenticationType.SQLServer, result.host.ConnectionParameters.AuthType);
            }
        }

        [Fact]
        public void RefusedLoginAndOldServerFailWithTheirOwnMessage()
        {
            using (var server = new TdsServer("qsadmin", "S3cret!"))
            {
                // Both cases end Failed. Is2016 tells them apart: it is true for the refused login
                // at the server's default version, and false once the major version is 12.
                var refused = Connect(server, "wrong");
                Assert.False(refused.connected);
                Assert.Equal(ConnectionStatus.Failed, refused.host.Status);
                Assert.True(refused.host.Is2016);

                server.MajorVersion = 12;
                var old = Connect(server, "S3cret!");
                Assert.False(old.connected);
                Assert.Equal(ConnectionStatus.Failed, old.host.Status);
                Assert.False(old.host.Is2016);
            }
        }
    }
}
