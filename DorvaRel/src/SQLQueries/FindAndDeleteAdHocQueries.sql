-- Removes from the current database's query store the ad-hoc queries, with their plans: executed
-- once, last more than 24 hours ago.
DECLARE @query_id BIGINT;

DECLARE adhoc_queries CURSOR LOCAL FAST_FORWARD FOR
    SELECT q.query_id
    FROM sys.query_store_query AS q
    JOIN sys.query_store_plan AS p ON p.query_id = q.query_id
    JOIN sys.query_store_runtime_stats AS rs ON rs.plan_id = p.plan_id
    GROUP BY q.query_id
    HAVING SUM(rs.count_executions) = 1
       AND MAX(rs.last_execution_time) < DATEADD(HOUR, -24, SYSDATETIMEOFFSET());

OPEN adhoc_queries;
FETCH NEXT FROM adhoc_queries INTO @query_id;
WHILE @@FETCH_STATUS = 0
BEGIN
    EXEC sp_query_store_remove_query @query_id;
    FETCH NEXT FROM adhoc_queries INTO @query_id;
END;
CLOSE adhoc_queries;
DEALLOCATE adhoc_queries;
