/*
 * Runs DashboardModel against a TdsServer holding three databases, and checks the model's reads,
 * updates and maintenance commands by reading the server's database objects back. The constructor
 * registers a fresh HostInformation whose last connected server is that server, so each test
 * starts from the same login. Dispose shuts the server down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using DorvaRel.Models;
using SqlServerStandIn;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// DashboardModel against the SQL Server stand-in, connected as the program connects: through
    /// HostInformation.LastConnectedServer with a SQL login.
    /// </summary>
    public class DashboardModelTests : IDisposable
    {
        private readonly TdsServer _server = new TdsServer("qsadmin", "S3cret!");
        private readonly DashboardModel _model;

        public DashboardModelTests()
        {
            // Sales is left mostly at defaults, Archive is read-only with reason 65536, and
            // Offline is not online, so only the first two are listed.
            _server.Databases.Add(new StandInDatabase { Name = "Sales", CurrentStorageSizeMb = 12, IntervalLengthMinutes = 60, ReadonlyReason = 0 });
            _server.Databases.Add(new StandInDatabase { Name = "Archive", DesiredState = 1, ActualState = 1, ReadonlyReason = 65536, IntervalLengthMinutes = 1, QueryCaptureMode = "AUTO", SizeBasedCleanupMode = "OFF" });
            _server.Databases.Add(new StandInDatabase { Name = "Offline", Online = false });
            HostInformation host = TestEnvironment.Reset();
            host.LastConnectedServer = new ConnectionInfo { ServerName = _server.DataSource, UserName = "qsadmin", Password = "S3cret!".ConvertToSecureString(), AuthType = AuthenticationType.SQLServer };
            _model = new DashboardModel();
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void FetchQueryPropertiesListsOnlineUserDatabasesInNameOrder()
        {
            List<QueryProperties> databases = _model.FetchQueryProperties();

            // Archive sorts before Sales and Offline is left out. Interval minutes become text: 1
            // gives '1 Minute' and 60 gives '1 Hour'. Reason 65536 shows as 'Query Store Full' and
            // reason 0 as an empty string.
            Assert.Equal(new[] { "Archive", "Sales" }, databases.Select(d => d.DatabaseName));
            QueryProperties archive = databases[0], sales = databases[1];
            Assert.Equal(ActualState.READ_ONLY, archive.ActualState);
            Assert.Equal("Query Store Full", archive.ReadOnlyReason);
            Assert.Equal("1 Minute", archive.StatisticsAggregationInterval);
            Assert.Equal(QueryCaptureMode.Auto, archive.QueryCaptureMode);
            Assert.Equal(SizeBasedCleanupMode.Off, archive.SizeBasedCleanupMode);
            Assert.Equal(DesiredState.READ_WRITE, sales.DesiredState);
            Assert.Equal("", sales.ReadOnlyReason);
            Assert.Equal("1 Hour", sales.StatisticsAggregationInterval);
            Assert.Equal(15, sales.DataFlushIntervalMin);
            Assert.Equal("12", sales.CurrentSizeOnDiskMB);
        }

        [Fact]
        public void ErrorStateMarksOnlyTheSelectedDatabaseCorrupt()
        {
            // IsErrorState together with SelectedDB marks only that database. Sales reads as ERROR
            // with 'Query Store Corrupt', while Archive keeps READ_ONLY.
            _model.IsErrorState = true;
            _model.SelectedDB = "Sales";

            QueryProperties sales = _model.FetchDatabaseQueryProperties("Sales");
            QueryProperties archive = _model.FetchDatabaseQueryProperties("Archive");

            Assert.Equal(ActualState.ERROR, sales.ActualState);
            Assert.Equal("Query Store Corrupt", sales.ReadOnlyReason);
            Assert.Equal(ActualState.READ_ONLY, archive.ActualState);
        }

        [Fact]
        public void UpdateQueryPropertiesSendsOnlyTheChangedSettings()
        {
            QueryProperties sales = _model.FetchDatabaseQueryProperties("Sales");
            sales.MaxSizeOnDiskMB = 500;
            sales.StatisticsAggregationInterval = "1 Day";
            sales.QueryRetentionIntervalDays = 90;
            sales.QueryCaptureMode = QueryCaptureMode.None;
            sales.MaxPlansPerQuery = 7;

            // Only the dictionary's keys are applied. The capture mode and plan limit changed on
            // the object are not in it, so the server keeps ALL and 200. '1 Day' arrives as 1440
            // minutes, which is 24 times 60.
            _model.UpdateQueryProperties(sales, new Dictionary<string, object> { { "MAXSIZEONDISKMB", 500 }, { "STATISTICSAGGREGATIONINTERVAL", "1 Day" }, { "QUERYRETENTIONINTERVALDAYS", 90 } });

            StandInDatabase state = _server["Sales"];
            Assert.Equal(500, state.MaxStorageSizeMb);
            Assert.Equal(1440, state.IntervalLengthMinutes);
            Assert.Equal(90, state.StaleQueryThresholdDays);
            Assert.Equal("ALL", state.QueryCaptureMode);
            Assert.Equal(200, state.MaxPlansPerQuery);

            // Turning DESIREDSTATE to OFF sets both desired and actual state to 0. state was
            // fetched before this update, so the asserts expect that object to change in place.
            sales.DesiredState = DesiredState.OFF;
            _model.UpdateQueryProperties(sales, new Dictionary<string, object> { { "DESIREDSTATE", DesiredState.OFF } });
            Assert.Equal(0, state.DesiredState);
            Assert.Equal(0, state.ActualState);
        }

        [Fact]
        public void MaintenanceCommandsChangeTheQueryStore()
        {
            StandInDatabase archive = _server["Archive"];
            // Each command is checked by its effect on Archive, in order. Clearing empties the
            // queries and the size, and a restart gives state 2 with no read-only reason. Both
            // recoveries from state 3 give state 2, and disk recovery also drops the queries.
            archive.Queries.Add(new StandInQuery { Id = 1, Executions = 4, LastExecution = DateTimeOffset.UtcNow });
            archive.CurrentStorageSizeMb = 100;
            archive.MaxStorageSizeMb = 100;

            _model.ClearContents("Archive");
            Assert.Empty(archive.Queries);
            Assert.Equal(0, archive.CurrentStorageSizeMb);

            _model.RestartQueryStore("Archive");
            Assert.Equal(2, archive.ActualState);
            Assert.Equal(0, archive.ReadonlyReason);

            archive.ActualState = archive.DesiredState = 3;
            _model.RecoverFromMemoryCorrpution("Archive");
            Assert.Equal(2, archive.ActualState);

            archive.ActualState = archive.DesiredState = 3;
            archive.Queries.Add(new StandInQuery { Id = 2, Executions = 1 });
            _model.RecoverFromDiskCorrpution("Archive");
            Assert.Equal(2, archive.ActualState);
            Assert.Empty(archive.Queries);

            // The defaults are written as longs because object.Equals does not match an int with a
            // long.
            _model.SetToDefaults("Archive");
            Assert.Equal(new object[] { 200L, 100L, 900L, "ALL", 60L, "AUTO", 30L }, new object[] { archive.MaxPlansPerQuery, archive.MaxStorageSizeMb, archive.FlushIntervalSeconds, archive.QueryCaptureMode, archive.IntervalLengthMinutes, archive.SizeBasedCleanupMode, archive.StaleQueryThresholdDays });

            archive.StaleQueryThresholdDays = 367;
            archive.QueryCaptureMode = "ALL";
            archive.SizeBasedCleanupMode = "OFF";
            // Starting from 367 days, capture ALL and cleanup OFF, keeping the most relevant data
            // gives 30 days and AUTO for both modes.
            _model.KeepOnlyMostRelaventData("Archive");
            Assert.Equal(new object[] { 30L, "AUTO", "AUTO" }, new object[] { archive.StaleQueryThresholdDays, archive.QueryCaptureMode, archive.SizeBasedCleanupMode });

            // FlushToDisk has no checked effect here; it only has to not throw.
            _model.FlushToDisk("Archive");
        }

        [Fact]
        public void AdhocQueriesAreThoseRunOnceMoreThanADayAgo()
        {
            DateTimeOffset twoDaysAgo = DateTimeOffset.UtcNow.AddDays(-2);
            List<StandInQuery> queries = _server["Sales"].Queries;
            // Only queries 1 and 2 ran once and more than a day ago; query 3 ran twice and query 4
            // ran an hour ago. Their plans 10, 11 and 20 make the plan count 3, and deleting
            // leaves queries 3 and 4.
            queries.Add(new StandInQuery { Id = 1, Executions = 1, LastExecution = twoDaysAgo, PlanIds = { 10, 11 } });
            queries.Add(new StandInQuery { Id = 2, Executions = 1, LastExecution = twoDaysAgo, PlanIds = { 20 } });
            queries.Add(new StandInQuery { Id = 3, Executions = 2, LastExecution = twoDaysAgo, PlanIds = { 30 } });
            queries.Add(new StandInQuery { Id = 4, Executions = 1, LastExecution = DateTimeOffset.UtcNow.AddHours(-1), PlanIds = { 40 } });

            QueryPlanCounter counter = _model.FetchQueryPlanCount("Sales");
            Assert.Equal(2, counter.QueryCounter);
            Assert.Equal(3, counter.PlanCounter);

            _model.FindAndDeleteQueries("Sales");
            Assert.Equal(new long[] { 3, 4 }, queries.Select(q => q.Id));
        }

        [Fact]
        public void Is2016FromSqlServer13On()
        {
            // Pooling=false makes every call open a new connection, so the second call meets the
            // server after its major version drops to 12.
            string connectionString = $"Data Source={_server.DataSource};User ID=qsadmin;Password=S3cret!;Pooling=false";
            Assert.True(_model.IS2016(connectionString));
            _server.MajorVersion = 12;
            Assert.False(_model.IS2016(connectionString));
        }

        [Fact]
        public void OperationOnAMissingDatabaseThrowsToItsCaller()
        {
            // Each call names a database the server lacks, and the failure must reach the caller.
            Assert.ThrowsAny<Exception>(() => _model.ClearContents("Missing"));
            Assert.ThrowsAny<Exception>(() => _model.FlushToDisk("Missing"));
            Assert.ThrowsAny<Exception>(() => _model.FetchDatabaseQueryProperties("Missing"));
            Assert.ThrowsAny<Exception>(() => _model.FetchQueryPlanCount("Missing"));
        }

        [Fact]
        public void RefusedLoginThrowsInsteadOfAnEmptyGrid()
        {
            // The registered host's password is made wrong, so the next fetch must throw rather
            // than return an empty list.
            MelretroAppContainer.ResolveInstance<HostInformation>().LastConnectedServer.Password = "wrong".ConvertToSecureString();

            Assert.ThrowsAny<Exception>(() => _model.FetchQueryProperties());
        }
    }
}
