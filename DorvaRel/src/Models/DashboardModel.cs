/*
 * Reads and changes the Query Store settings of databases on the server held in
 * HostInformation.LastConnectedServer, building T-SQL text and sending it over a fresh, unpooled
 * connection on each call. The fetch methods put a Use statement in front of a resource script for
 * each target database. They map each result row into a QueryProperties whose numbers become
 * display strings. UpdateQueryProperties turns those strings back into numbers and appends one
 * ALTER DATABASE statement per changed key. The maintenance methods each send a fixed ALTER
 * DATABASE batch or script. Callers set IsErrorState and SelectedDB beforehand so that the fetch
 * methods report that one database as corrupt.
 */
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using TracerX;

namespace DorvaRel.Models
{
    public class DashboardModel : IDashboardModel
    {
        /// <summary>
        /// Resolved once in the constructor and used by every method except IS2016; if the
        /// container has no Logger, the cast yields null and the first log call throws.
        /// </summary>
        private Logger _log;
        /// <summary>
        /// When true, the fetch methods ignore the server's reported state for the database named
        /// by SelectedDB and show ActualState.ERROR with the reason "Query Store Corrupt".
        /// </summary>
        public bool IsErrorState { get; set; }
        /// <summary>
        /// Compared with == against each row's DbName, so the match is exact and case-sensitive.
        /// </summary>
        public string SelectedDB { get; set; }
        public DashboardModel()
        {
            _log = MelretroAppContainer.ResolveInstance(typeof(Logger)) as Logger;
        }
        /// <summary>
        /// Resolves HostInformation again on every call, so each query targets whatever
        /// LastConnectedServer holds at that moment; a null host or server ends in a
        /// NullReferenceException.
        /// </summary>
        private string ConnectionString()
        {
            HostInformation host = MelretroAppContainer.ResolveInstance(typeof(HostInformation)) as HostInformation;
            return ConnectionString(host.LastConnectedServer);
        }

        /// <summary>
        /// Connection string of one server, with Windows or SQL Server authentication
        /// </summary>
        internal static string ConnectionString(ConnectionInfo server)
        {
            SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder();
            connStrBuilder.DataSource = server.ServerName;
            connStrBuilder.ApplicationName = "DorvaRel";
            // SQL credentials are added only when a user name is given; an empty or null name
            // leaves the builder without User ID and Password.
            if (!string.IsNullOrEmpty(server.UserName))
            {
                connStrBuilder.UserID = server.UserName;
                connStrBuilder.Password = server.Password.ConvertToUnsecureString();
            }
            connStrBuilder.IntegratedSecurity = false;
            // Integrated Security ends up true only for AuthenticationType.Windows; every other
            // type leaves it false.
            if (server.AuthType == AuthenticationType.Windows)
            {
                connStrBuilder.IntegratedSecurity = true;
            }
            else
                connStrBuilder.IntegratedSecurity = false;
            // With pooling off, each SqlConnection opened from this string starts its own physical
            // session, and closing it ends that session.
            connStrBuilder.Pooling = false;
            return connStrBuilder.ToString();
        }

        /// <summary>
        /// Escapes a name for use inside square brackets
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            // Example: a]b becomes a]]b, so [a]]b] names that one database instead of closing the
            // bracket early; null stays null, and string.Format then writes [].
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Method to query querytore conifurations for the innstance
        /// </summary>
        public List<QueryProperties> FetchQueryProperties()
        {
            _log.Info("Entering Fetch Query Properties for grid");
            List<QueryProperties> lstQueryProperties = new List<QueryProperties>();
            // Read once per call and reused for every database in the loop below.
            string qsTempleateQuery = Utility.ReadResourceFile("QueryStore.sql");
            StringBuilder qsQuery = new StringBuilder();
            // The connection is never opened explicitly; each SqlDataAdapter.Fill opens the closed
            // connection for its call and closes it again, so every database query gets a new
            // session.
            using (SqlConnection connection = new SqlConnection(ConnectionString()))
            {
                try
                {
                    SqlCommand dbCheckCommand = new SqlCommand();
                    // Candidate databases exclude the four system databases, and only ONLINE or
                    // EMERGENCY databases with a non-null collation are kept.
                    dbCheckCommand.CommandText = "select * from sys.databases where name not in ('master','tempdb','model','msdb') and " +
                        " state_desc in('ONLINE' ,'EMERGENCY') and collation_name IS NOT NULL";
                    dbCheckCommand.Connection = connection;
                    // A timeout of zero means the command waits without limit, so a slow server
                    // blocks this call.
                    dbCheckCommand.CommandTimeout = 0;
                    SqlDataAdapter dbCheckAdapter = new SqlDataAdapter(dbCheckCommand);
                    DataSet dsDbCheckCommand = new DataSet();
                    dbCheckAdapter.Fill(dsDbCheckCommand, "Database");
                    foreach (DataRow dr in dsDbCheckCommand.Tables[0].Rows)
                    {
                        if (dr != null)
                        {
                            // The builder is shared across iterations, so it is cleared before
                            // each database's batch is assembled.
                            qsQuery.Clear();
                            SqlCommand command = new SqlCommand();
                            // The Use line switches the session into this database so the template
                            // runs against it; the name from sys.databases is escaped before being
                            // bracketed.
                            qsQuery.Append(string.Format("Use {0}{1}{2}", "[", EscapeIdentifier(dr["name"].ToString()), "]"));
                            qsQuery.Append("\n");
                            qsQuery.Append(qsTempleateQuery);
                            qsQuery.Append("\n");
                            command.CommandText = qsQuery.ToString();
                            command.Connection = connection;
                            command.CommandTimeout = 0;
                            SqlDataAdapter adapter = new SqlDataAdapter(command);
                            DataSet ds = new DataSet();
                            // Failures are handled per database: the error is logged unless its
                            // message contains "aborted", and the loop goes on to the next
                            // database.
                            try
                            {
                                adapter.Fill(ds, "Result");
                            }
                            catch (Exception ex)
                            {
                                if(!ex.Message.ToLower().Contains("aborted"))
                                    _log.Error("Error occured while fetching query properties " + ex.Message);
                            }

                            // When Fill failed before creating a table, Tables.Count is zero and
                            // this database adds no rows to the result.
                            if (ds.Tables.Count > 0)
                            {
                                foreach (DataRow dr1 in ds.Tables[0].Rows)
                                {
                                    if (dr1 != null)
                                    {
                                        QueryProperties qp = new QueryProperties();
                                        qp.DatabaseName = dr1["DbName"].ToString();
                                        DesiredState desiredState;
                                        // Parsing ignores case; text that matches no member leaves
                                        // the enum's default value, so a failed parse passes
                                        // silently.
                                        Enum.TryParse(dr1["desired_state"].ToString(), true, out desiredState);
                                        qp.DesiredState = desiredState;

                                        ActualState actualState;
                                        // The error override applies only while IsErrorState is
                                        // set and only to the row matching SelectedDB; all other
                                        // rows keep the server's actual_state.
                                        if (IsErrorState && qp.DatabaseName == SelectedDB)
                                            actualState = ActualState.ERROR;
                                        else
                                            Enum.TryParse(dr1["actual_state"].ToString(), true, out actualState);
                                        qp.ActualState = actualState;
                                        qp.CurrentSizeOnDiskMB = dr1["current_storage_size_mb"].ToString();
                                        // Seconds become minutes by decimal division, e.g. 900 /
                                        // 60 = 15, and the text "15" goes to ToInt;
                                        // UpdateQueryProperties multiplies by 60 to convert back.
                                        qp.DataFlushIntervalMin = (Convert.ToDecimal(dr1["flush_interval_seconds"]) / 60).ToString().ToInt();
                                        qp.MaxPlansPerQuery = dr1["max_plans_per_query"].ToString().ToInt();
                                        qp.MaxSizeOnDiskMB = dr1["max_storage_size_mb"].ToString().ToInt();
                                        QueryCaptureMode capMode;
                                        Enum.TryParse(dr1["query_capture_mode_desc"].ToString(), true, out capMode);
                                        qp.QueryCaptureMode = capMode;
                                        qp.QueryRetentionIntervalDays = dr1["stale_query_threshold_days"].ToString().ToInt();
                                        qp.ReadOnlyReason = dr1["readonly_reason"].ToString();
                                        // The error override wins over any code; the numeric
                                        // readonly_reason values listed map to labels, and any
                                        // other value, such as 0 or 3, becomes an empty string.
                                        if (IsErrorState && qp.DatabaseName == SelectedDB)
                                            qp.ReadOnlyReason = "Query Store Corrupt";
                                        else if (qp.ReadOnlyReason == "1")
                                            qp.ReadOnlyReason = "Database Read Only";
                                        else if (qp.ReadOnlyReason == "2")
                                            qp.ReadOnlyReason = "Database Single User";
                                        else if (qp.ReadOnlyReason == "4")
                                            qp.ReadOnlyReason = "Database Emergency";
                                        else if (qp.ReadOnlyReason == "8")
                                            qp.ReadOnlyReason = "Database Log Accept";
                                        else if (qp.ReadOnlyReason == "65536")
                                            qp.ReadOnlyReason = "Query Store Full";
                                        else
                                            qp.ReadOnlyReason = "";
                                        SizeBasedCleanupMode sizeCleanupMode;
                                        Enum.TryParse(dr1["size_based_cleanup_mode_desc"].ToString(), true, out sizeCleanupMode);
                                        qp.SizeBasedCleanupMode = sizeCleanupMode;
                                        // The raw minutes are kept as a number here, while
                                        // StatisticsAggregationInterval receives the display text.
                                        qp.StatisticsAggregationIntervalMemberPath = Convert.ToInt32(dr1["interval_length_minutes"]);
                                        qp.StatisticsAggregationInterval = dr1["interval_length_minutes"].ToString();
                                        // Examples: 60 gives "1 Hour", 1440 gives "1 Day", 1 gives
                                        // "1 Minute" and 15 gives "15 Minutes";
                                        // UpdateQueryProperties parses exactly these forms back.
                                        if (qp.StatisticsAggregationInterval == "60")
                                            qp.StatisticsAggregationInterval = "1 Hour";
                                        else if (qp.StatisticsAggregationInterval == "1440")
                                            qp.StatisticsAggregationInterval = "1 Day";
                                        else if (qp.StatisticsAggregationInterval == "1")
                                            qp.StatisticsAggregationInterval = qp.StatisticsAggregationInterval + " Minute";
                                        else
                                            qp.StatisticsAggregationInterval = qp.StatisticsAggregationInterval + " Minutes";
                                        lstQueryProperties.Add(qp);
                                    }
                                }
                            }
                        }
                    }
                    _log.Info("Exit Fetch Query Properties for grid");
                }
                catch (Exception ex)
                {
                    // After logging, throw; rethrows the original exception; messages containing
                    // "aborted" are rethrown without being logged.
                    connection.Close();
                    connection.Dispose();
                    if (!ex.Message.ToLower().Contains("aborted"))
                        _log.Error("Exception in Fetch Query Properties for grid " + ex.Message);
                    throw;
                }
                connection.Close();
                connection.Dispose();
            }
            List<QueryProperties> queryProperties;
            // Sorted by database name with the default string comparer; an empty list is returned
            // as it is, never null.
            if (lstQueryProperties != null && lstQueryProperties.Count > 0)
                queryProperties = lstQueryProperties.OrderBy(m => m.DatabaseName).ToList();
            else
                queryProperties = lstQueryProperties;
            return queryProperties;
        }

        /// <summary>
        /// Fetch Query Properties for specific dabse
        /// </summary>
        /// <param name="DatabaseName">Name of the database</param>
        public QueryProperties FetchDatabaseQueryProperties(string DatabaseName)
        {
            _log.Info("Entering Fetch Query Properties for specific Database");
            List<QueryProperties> lstQueryProperties = new List<QueryProperties>();
            string qsTempleateQuery = Utility.ReadResourceFile("QueryStore.sql");
            StringBuilder qsQuery = new StringBuilder();
            using (SqlConnection connection = new SqlConnection(ConnectionString()))
            {
                try
                {
                    qsQuery.Clear();
                    SqlCommand command = new SqlCommand();
                    // Uses the caller's name directly and has no per-database catch, so a Fill
                    // failure goes straight to the outer handler and is logged even when its
                    // message contains "aborted".
                    qsQuery.Append(string.Format("Use {0}{1}{2}", "[", EscapeIdentifier(DatabaseName), "]"));
                    qsQuery.Append("\n");
                    qsQuery.Append(qsTempleateQuery);
                    qsQuery.Append("\n");
                    command.CommandText = qsQuery.ToString();
                    command.Connection = connection;
                    command.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds, "Result");
                    // Tables[0] assumes the template produced a result set; rows are mapped
                    // exactly as in FetchQueryProperties, including the IsErrorState override.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if (dr != null)
                        {
                            QueryProperties qp = new QueryProperties();
                            qp.DatabaseName = dr["DbName"].ToString();
                            DesiredState desiredState;
                            Enum.TryParse(dr["desired_state"].ToString(), true, out desiredState);
                            qp.DesiredState = desiredState;

                            ActualState actualState;
                            if (IsErrorState && qp.DatabaseName == SelectedDB)
                                actualState = ActualState.ERROR;
                            else
                                Enum.TryParse(dr["actual_state"].ToString(), true, out actualState);
                            qp.ActualState = actualState;
                            qp.CurrentSizeOnDiskMB = dr["current_storage_size_mb"].ToString();
                            // Same conversion as the grid method: flush_interval_seconds / 60 as
                            // decimal text handed to ToInt.
                            qp.DataFlushIntervalMin = (Convert.ToDecimal(dr["flush_interval_seconds"]) / 60).ToString().ToInt();
                            qp.MaxPlansPerQuery = dr["max_plans_per_query"].ToString().ToInt();
                            qp.MaxSizeOnDiskMB = dr["max_storage_size_mb"].ToString().ToInt();
                            QueryCaptureMode capMode;
                            Enum.TryParse(dr["query_capture_mode_desc"].ToString(), true, out capMode);
                            qp.QueryCaptureMode = capMode;
                            qp.QueryRetentionIntervalDays = dr["stale_query_threshold_days"].ToString().ToInt();
                            qp.ReadOnlyReason = dr["readonly_reason"].ToString();
                            // Same precedence as the grid method: the error override comes first,
                            // then the known readonly_reason codes, and any other value becomes an
                            // empty string.
                            if (IsErrorState && qp.DatabaseName == SelectedDB)
                                qp.ReadOnlyReason = "Query Store Corrupt";
                            else if (qp.ReadOnlyReason == "1")
                                qp.ReadOnlyReason = "Database Read Only";
                            else if (qp.ReadOnlyReason == "2")
                                qp.ReadOnlyReason = "Database Single User";
                            else if (qp.ReadOnlyReason == "4")
                                qp.ReadOnlyReason = "Database Emergency";
                            else if (qp.ReadOnlyReason == "8")
                                qp.ReadOnlyReason = "Database Log Accept";
                            else if (qp.ReadOnlyReason == "65536")
                                qp.ReadOnlyReason = "Query Store Full";
                            else
                                qp.ReadOnlyReason = "";
                            SizeBasedCleanupMode sizeCleanupMode;
                            Enum.TryParse(dr["size_based_cleanup_mode_desc"].ToString(), true, out sizeCleanupMode);
                            qp.SizeBasedCleanupMode = sizeCleanupMode;
                            qp.StatisticsAggregationIntervalMemberPath = Convert.ToInt32(dr["interval_length_minutes"]);
                            qp.StatisticsAggregationInterval = dr["interval_length_minutes"].ToString();
                            // Produces the same display forms as the grid method, which the update
                            // path relies on when it parses them back.
                            if (qp.StatisticsAggregationInterval == "60")
                                qp.StatisticsAggregationInterval = "1 Hour";
                            else if (qp.StatisticsAggregationInterval == "1440")
                                qp.StatisticsAggregationInterval = "1 Day";
                            else if (qp.StatisticsAggregationInterval == "1")
                                qp.StatisticsAggregationInterval = qp.StatisticsAggregationInterval + " Minute";
                            else
                                qp.StatisticsAggregationInterval = qp.StatisticsAggregationInterval + " Minutes";
                            lstQueryProperties.Add(qp);
                        }
                    }
                    _log.Info("Exit Fetch Query Properties for specific Database");
                }
                catch (Exception ex)
                {
                    connection.Close();
                    connection.Dispose();
                    _log.Error("Exception in Fetch Query Properties for specific database " + ex.Message);
                    throw;
                }

                connection.Close();
                connection.Dispose();
            }
            // Returns the first mapped row, or null when the template returned no rows for this
            // database.
            return lstQueryProperties.FirstOrDefault();
        }

        /// <summary>
        /// Method to update the querystore configuration
        /// </summary>
        /// <param name="QueryProperties">queryproperties of the selected database</param>
        /// <param name="Commands">dictionary containg properties to be changed </param>
        public void UpdateQueryProperties(QueryProperties QueryProperties, Dictionary<string, object> Commands)
        {
            _log.Info("Enter Update Query Properties");
            StringBuilder qsQuery = new StringBuilder();
            try
            {
                // The interval is converted before any key is checked, so
                // StatisticsAggregationInterval must hold one of the display forms from the fetch
                // methods, or Convert.ToDecimal throws and no statement runs.
                decimal IntervalLengthValue = 0.0m;
                if (QueryProperties.StatisticsAggregationInterval.Contains("Day"))
                    IntervalLengthValue = 1440;
                else if (QueryProperties.StatisticsAggregationInterval.Contains("Hour"))
                    IntervalLengthValue = 60;
                else
                {
                    // "Minutes" is removed before "Minute" so that no trailing s is left behind;
                    // e.g. "15 Minutes" becomes "15 ", which Convert.ToDecimal reads as 15.
                    IntervalLengthValue = Convert.ToDecimal(QueryProperties.StatisticsAggregationInterval.Replace("Minutes", "").Replace("Minute", ""));
                }

                // Escaped once and reused in every statement below.
                string databaseName = EscapeIdentifier(QueryProperties.DatabaseName);
                // OFF always produces SET QUERY_STORE = OFF whether or not DESIREDSTATE is in
                // Commands; any other state is sent as OPERATION_MODE only when that key is
                // present, written by its enum name.
                if (QueryProperties.DesiredState == DesiredState.OFF)
                    qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE = {1};", databaseName, QueryProperties.DesiredState));
                else if (Commands.ContainsKey("DESIREDSTATE"))
                    qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE(OPERATION_MODE = {1});", databaseName, QueryProperties.DesiredState));

                //execute this query if parameters have changed
                if (Commands.ContainsKey("MAXSIZEONDISKMB"))
                    qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE (MAX_STORAGE_SIZE_MB ={1});", databaseName, QueryProperties.MaxSizeOnDiskMB));
                // Minutes from the grid go back to seconds, e.g. 15 * 60 = 900.
                if (Commands.ContainsKey("DATAFLUSHINTERVALMIN"))
                    qsQuery.Append(string.Format("ALTER DATABASE [{0}]SET QUERY_STORE(DATA_FLUSH_INTERVAL_SECONDS = {1});",
                        databaseName, (Convert.ToDecimal(QueryProperties.DataFlushIntervalMin) * 60).ToString()));
                // Each option is appended only when its exact key is in Commands; the dictionary's
                // values are never read, and the new value comes from QueryProperties.
                if (Commands.ContainsKey("QUERYCAPTUREMODE"))
                    qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE(QUERY_CAPTURE_MODE = {1});", databaseName, QueryProperties.QueryCaptureMode));
                // Uses the number worked out above, e.g. "1 Hour" becomes 60 and "1 Day" becomes
                // 1440.
                if (Commands.ContainsKey("STATISTICSAGGREGATIONINTERVAL"))
                    qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE(INTERVAL_LENGTH_MINUTES = {1});", databaseName, IntervalLengthValue));
                if (Commands.ContainsKey("MAXPLANSPERQUERY"))
                    qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE(MAX_PLANS_PER_QUERY = {1});", databaseName, QueryProperties.MaxPlansPerQuery));
                if (Commands.ContainsKey("QUERYRETENTIONINTERVALDAYS"))
                    qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE(CLEANUP_POLICY = (STALE_QUERY_THRESHOLD_DAYS = {1}));", databaseName, QueryProperties.QueryRetentionIntervalDays));
                if (Commands.ContainsKey("SIZEBASEDCLEANUPMODE"))
                    qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE(SIZE_BASED_CLEANUP_MODE = {1});", databaseName, QueryProperties.SizeBasedCleanupMode));
                //Execute the query at once
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    // The statements run in the order appended, so a state change comes before the
                    // option changes in the same batch.
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(qsQuery.ToString(), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                _log.Info("Exit Update Query Properties");
            }
            catch (Exception ex)
            {
                _log.Error("Error in Update Query Properties "+ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Execute query to clear contents
        /// </summary>
        /// <param name="Database">name of the database</param>
        public void ClearContents(string Database)
        {
            try
            {
                _log.Info("Enter Clear Contents method");

                // The database is named inside the statement itself, so no Use prefix is needed;
                // CLEAR removes that database's Query Store contents.
                string queryStoreClear = string.Format("ALTER DATABASE [{0}] SET QUERY_STORE  CLEAR", EscapeIdentifier(Database));
                //Execute the query at once
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(queryStoreClear, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                _log.Info("Exit Clear Contents method");
            }
            catch (Exception ex)
            {
                _log.Error("Error in clear contents method "+ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Execute query to restart Query store
        /// </summary>
        /// <param name="Database">name of the database</param>
        public void RestartQueryStore(string Database)
        {
            _log.Info("Enter Restart Query Store");
            StringBuilder qsQuery = new StringBuilder();
            try
            {
                // Clears the stored data first and then sets READ_WRITE, in that order, within one
                // batch.
                qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE  CLEAR;", EscapeIdentifier(Database)));
                qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE(OPERATION_MODE = READ_WRITE);", EscapeIdentifier(Database)));
                //Execute the query at once
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(qsQuery.ToString(), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                _log.Info("Exit Restart Query Store");
            }
            catch (Exception ex)
            {
                _log.Error("Error in Restart Query Store");
                throw ex;
            }
        }

        /// <summary>
        /// Recover from memory corruption
        /// </summary>
        /// <param name="Database">Name of the selected database</param>
        public void RecoverFromMemoryCorrpution(string Database)
        {
            StringBuilder qsQuery = new StringBuilder();
            try
            {
                _log.Info("Enter Recover from memory corruption"); 
                // Only switches the operation mode to READ_WRITE; unlike
                // RecoverFromDiskCorrpution, the existing Query Store data is kept.
                qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE(OPERATION_MODE = READ_WRITE);", EscapeIdentifier(Database)));
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(qsQuery.ToString(), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                _log.Info("Exit from  Recover from memory corruption");
            }
            catch (Exception ex)
            {
                _log.Error("Error in Recover from memory corruption", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Recover from disk corruption
        /// </summary>
        /// <param name="Database">Name of the selected database</param>
        public void RecoverFromDiskCorrpution(string Database)
        {
            _log.Info("Recover from disk Corruption method entered");
            StringBuilder qsQuery = new StringBuilder();
            try
            {
                // Sends the same two statements as RestartQueryStore: CLEAR before READ_WRITE.
                qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE CLEAR;", EscapeIdentifier(Database)));
                qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE(OPERATION_MODE = READ_WRITE);", EscapeIdentifier(Database)));
                //Execute the query at once
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(qsQuery.ToString(), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                _log.Info("Recover from disk Corruption method exit");
            }
            catch (Exception ex)
            {
                _log.Error("Error in Recover from disk Corruption method" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Query store KeepMostRelevantData
        /// </summary>
        /// <param name="Database">Name of the selected database</param>
        public void KeepOnlyMostRelaventData(string Database)
        {
            _log.Info("Enter keep most relevant date method");
            StringBuilder qsQuery = new StringBuilder();
            try
            {
                // Three fixed settings sent in one batch: a 30-day stale query threshold, AUTO
                // capture mode and AUTO size-based cleanup; other options stay unchanged.
                qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE (CLEANUP_POLICY = (STALE_QUERY_THRESHOLD_DAYS = 30));", EscapeIdentifier(Database)));
                qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE (QUERY_CAPTURE_MODE = AUTO);", EscapeIdentifier(Database)));
                qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE (SIZE_BASED_CLEANUP_MODE = AUTO);", EscapeIdentifier(Database)));
                //Execute the query at once
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(qsQuery.ToString(), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                _log.Info("Exit keep most relevant date method");
            }
            catch (Exception ex)
            {
                _log.Error("Error in keep most relevant date method "+ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Set to default configuration
        /// </summary>
        public void SetToDefaults(string Database)
        {
            _log.Info("Enter Set to Defaults");
            StringBuilder qsQuery = new StringBuilder();
            try
            {
                // One statement sets seven options at once; read back in the grid they show as 200
                // plans, 100 MB, 15 minutes of flush interval, ALL capture, "1 Hour", AUTO cleanup
                // and 30 days.
                qsQuery.Append(string.Format("ALTER DATABASE [{0}] SET QUERY_STORE(MAX_PLANS_PER_QUERY=200,MAX_STORAGE_SIZE_MB = 100, " +
                    "DATA_FLUSH_INTERVAL_SECONDS = 900, QUERY_CAPTURE_MODE = ALL, INTERVAL_LENGTH_MINUTES = 60, " +
                    "SIZE_BASED_CLEANUP_MODE = AUTO, CLEANUP_POLICY = (STALE_QUERY_THRESHOLD_DAYS = 30));", EscapeIdentifier(Database)));
                //Execute the query at once
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(qsQuery.ToString(), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                _log.Info("Exit Set to Defaults");
            }
            catch (Exception ex)
            {
                _log.Error("Error occured in  Set to Defaults ", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Flush query store data of the database to disk
        /// </summary>
        public void FlushToDisk(string Database)
        {
            _log.Info("Enter Flush to Disk Method");
            StringBuilder qsQuery = new StringBuilder();
            try
            {
                // sp_query_store_flush_db works on the current database, so the Use statement must
                // come first in the same batch.
                qsQuery.Append(string.Format("Use {0}{1}{2};", "[", EscapeIdentifier(Database), "]"));
                qsQuery.Append("EXEC sp_query_store_flush_db");
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(qsQuery.ToString(), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                _log.Info("Exit Flush to Disk Method");
            }
            catch (Exception ex)
            {
                _log.Error("Error Occured in Flush to Disk Method "+ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Method to find adhoc queries and delete them
        /// </summary>
        public void FindAndDeleteQueries(string Database)
        {
            _log.Info("Enter Find and Delete Queries");
            try
            {
                SqlCommand command = new SqlCommand();
                StringBuilder qsQuery = new StringBuilder();
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    // The Use prefix makes the resource script run inside the given database; the
                    // script is read from resources on every call.
                    qsQuery.Append(string.Format("Use {0}{1}{2};", "[", EscapeIdentifier(Database), "]"));
                    qsQuery.Append(Utility.ReadResourceFile("FindAndDeleteAdHocQueries.sql"));
                    command.CommandText = qsQuery.ToString();
                    command.Connection = connection;
                    // A timeout of zero lets the script run for as long as it takes.
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }

                _log.Info("Exit Find and Delete Queries");
            }
            catch(Exception ex)
            {
                _log.Error("Error occured in Find and Delete Queries "+ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Method to check if server is 2016
        /// </summary>
        public bool IS2016(string ConnectionString)
        {
            SqlCommand command = new SqlCommand();
            // Connects with the connection string passed in, not with LastConnectedServer, and
            // does not log.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                // Returns the first two characters of the product major version as text, e.g. "13"
                // stays "13" and "9" stays "9".
                command.CommandText = "Select  SUBSTRING(CONVERT(VARCHAR(50), SERVERPROPERTY('productmajorversion')), 1, 2)";
                command.Connection = connection;
                command.CommandTimeout = 0;
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                DataSet ds = new DataSet();
                adapter.Fill(ds, "Result");
                foreach (DataTable table in ds.Tables)
                {
                    if (table.Rows.Count > 0)
                    {
                        // True as soon as a table's first cell reaches 13 under ToInt; no rows or
                        // a smaller value gives false.
                        if (table.Rows[0][0].ToInt() >= 13)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Fetch count of total number of query and plan for the selected datatbase
        /// </summary>
        /// <param name="Database">Name of th selected database</param>
        public QueryPlanCounter FetchQueryPlanCount(string Database)
        {
            QueryPlanCounter queryCounter = new QueryPlanCounter();
            SqlCommand command = new SqlCommand();
            StringBuilder qsQuery = new StringBuilder();
            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    qsQuery.Append(string.Format("Use {0}{1}{2};", "[", EscapeIdentifier(Database), "]"));
                    // AdhocQuery.sql must return at least two result sets; Fill stores them as
                    // separate tables, whose row counts become the query count and the plan count.
                    qsQuery.Append(Utility.ReadResourceFile("AdhocQuery.sql"));
                    command.CommandText = qsQuery.ToString();
                    command.Connection = connection;
                    command.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds, "Result");
                    // With fewer than two tables, Tables[1] throws; the error is logged and
                    // rethrown by throw;.
                    queryCounter.QueryCounter = ds.Tables[0].Rows.Count;
                    queryCounter.PlanCounter = ds.Tables[1].Rows.Count;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error occured while fetching Query and plan count for 24hrs adhoc queries "+ex.Message);
                throw;
            }
            return queryCounter;
        }
    }
}
