namespace DorvaRel.Models
{
    /// <summary>
    /// Query Store settings and state of one database, as the grid shows them and the command pane
    /// edits them.
    /// </summary>
    public class QueryProperties
    {
        public string DatabaseName { get; set; }

        public DesiredState DesiredState { get; set; }

        public ActualState ActualState { get; set; }

        public string ReadOnlyReason { get; set; }

        public string CurrentSizeOnDiskMB { get; set; }

        public int MaxSizeOnDiskMB { get; set; }

        public int DataFlushIntervalMin { get; set; }

        public QueryCaptureMode QueryCaptureMode { get; set; }

        /// <summary>
        /// Interval label, such as "1 Hour"
        /// </summary>
        public string StatisticsAggregationInterval { get; set; }

        /// <summary>
        /// Interval length in minutes
        /// </summary>
        public int StatisticsAggregationIntervalMemberPath { get; set; }

        public int MaxPlansPerQuery { get; set; }

        public int QueryRetentionIntervalDays { get; set; }

        public SizeBasedCleanupMode SizeBasedCleanupMode { get; set; }

        /// <summary>
        /// Returns a copy of source, so that edits leave source as it was
        /// </summary>
        public QueryProperties Clone(QueryProperties source)
        {
            return (QueryProperties)source.MemberwiseClone();
        }
    }
}
