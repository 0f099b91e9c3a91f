-- Query Store settings and state of the current database, one row.
SELECT DB_NAME() AS DbName,
       desired_state,
       actual_state,
       current_storage_size_mb,
       flush_interval_seconds,
       max_plans_per_query,
       max_storage_size_mb,
       query_capture_mode_desc,
       stale_query_threshold_days,
       readonly_reason,
       size_based_cleanup_mode_desc,
       interval_length_minutes
FROM sys.database_query_store_options;
