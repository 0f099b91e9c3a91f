/*
 * Stand-in for SQL Server (state): what the TDS stand-in serves, built in memory by its caller.
 */
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>
    /// One database with its Query Store options and queries. States use SQL Server's numbers:
    /// 0 OFF, 1 READ_ONLY, 2 READ_WRITE, 3 ERROR.
    /// </summary>
    public class StandInDatabase
    {
        public string Name;
        public bool Online = true;
        public int DesiredState = 2;
        public int ActualState = 2;
        public long ReadonlyReason;
        public long CurrentStorageSizeMb;
        public long MaxStorageSizeMb = 100;
        public long FlushIntervalSeconds = 900;
        public long IntervalLengthMinutes = 60;
        public long StaleQueryThresholdDays = 30;
        public long MaxPlansPerQuery = 200;
        public string QueryCaptureMode = "ALL";
        public string SizeBasedCleanupMode = "AUTO";
        public List<StandInQuery> Queries = new List<StandInQuery>();
    }

    /// <summary>
    /// One query of a query store
    /// </summary>
    public class StandInQuery
    {
        public long Id;
        public long Executions;
        public DateTimeOffset LastExecution;
        public List<long> PlanIds = new List<long>();
    }
}
