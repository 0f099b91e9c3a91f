/*
 * Scans a three-address loopback range while a TCP listener runs on the first address only. It
 * checks that the model reports just that host's name and then calls its completion callback.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using DorvaRel.Helper;
using DorvaRel.Models;
using Xunit;

namespace BackEnd.Tests
{
    public class BrowseServersModelTests
    {
        [Fact]
        public void FindsOnlyTheAddressWhereSqlServerListens()
        {
            TestEnvironment.Reset();
            Utility.WriteToConfig(BrowseServersModel.ScanRangeKey, "127.0.0.1 - 127.0.0.3");
            TestEnvironment.ReloadAppSettings();
            // Port 1433 is SQL Server's default port. The second and third addresses have no
            // listener, so they must not be reported.
            var listener = new TcpListener(IPAddress.Parse("127.0.0.1"), 1433);
            listener.Start();
            var found = new ConcurrentBag<string>();
            bool completed = false;
            try
            {
                new BrowseServersModel(names => names.ForEach(found.Add), () => completed = true).GetServerMachinesInfo();
            }
            finally
            {
                listener.Stop();
            }
            Assert.True(completed);
            Assert.Equal(new[] { Utility.GetHostFromIP("127.0.0.1") }, found);
        }
    }
}
