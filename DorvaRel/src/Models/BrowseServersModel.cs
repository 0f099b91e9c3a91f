using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;

namespace DorvaRel.Models
{
    /// <summary>
    /// Finds the SQL Servers of a subnet: every address of the range is tried on TCP 1433, many at
    /// once, and each host that answers is handed on as it is found.
    /// </summary>
    public class BrowseServersModel : IBrowseServersModel
    {
        /// <summary>
        /// appSettings key of a range to scan in the form "first - last"; the local subnet without it
        /// </summary>
        public const string ScanRangeKey = "BrowseServersRange";

        private const int SqlServerPort = 1433;
        private const int ConnectTimeoutMilliseconds = 500;
        private const int ParallelScans = 64;

        private readonly Action<List<string>> _inProgress;
        private readonly Action _complete;

        /// <summary>
        /// Constructor for BrowseServersModel
        /// </summary>
        /// <param name="inProgress">Takes the host names found</param>
        /// <param name="complete">Called once the scan ends</param>
        public BrowseServersModel(Action<List<string>> inProgress, Action complete)
        {
            _inProgress = inProgress;
            _complete = complete;
        }

        /// <summary>
        /// Scans the range for SQL Server, then calls complete
        /// </summary>
        public void GetServerMachinesInfo()
        {
            Utility.WriteDebug("Enter Get Server Machines Info");
            try
            {
                string range = Utility.ReadFromConfig(ScanRangeKey);
                if (string.IsNullOrEmpty(range))
                    range = Utility.GetLocalSubnet();
                string[] bounds = range.Split(new[] { " - " }, StringSplitOptions.None);
                long first = Utility.IPToLong(bounds[0].Trim());
                long last = Utility.IPToLong(bounds[1].Trim());
                var scans = new List<Task>();
                using (var freeScans = new SemaphoreSlim(ParallelScans))
                {
                    for (long address = first; address <= last; address++)
                    {
                        freeScans.Wait();
                        scans.Add(Probe(Utility.LongToIP(address)).ContinueWith(scan => freeScans.Release()));
                    }
                    Task.WaitAll(scans.ToArray());
                }
            }
            catch (Exception ex)
            {
                Utility.WriteDebug($"Failed to scan for servers. {ex.Message}");
            }
            _complete();
            Utility.WriteDebug("Exit Get Server Machines Info");
        }

        /// <summary>
        /// Hands on the host name of ip when it accepts a connection on the SQL Server port
        /// </summary>
        private async Task Probe(string ip)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    Task connect = client.ConnectAsync(ip, SqlServerPort);
                    if (await Task.WhenAny(connect, Task.Delay(ConnectTimeoutMilliseconds)) != connect)
                        return;
                    await connect;
                }
                string host = Utility.GetHostFromIP(ip);
                Utility.WriteDebug(ip, $"SQL Server found on {host}");
                _inProgress(new List<string> { host });
            }
            catch (Exception ex)
            {
                Utility.WriteDebug(ip, ex.GetBaseException().Message);
            }
        }
    }
}
