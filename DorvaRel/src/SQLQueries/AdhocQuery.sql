-- Ad-hoc queries of the current database's query store: executed once, last more than 24 hours ago.
-- First result set: the queries; second: their plans.
SELECT q.query_id
INTO #AdhocQueries
FROM sys.query_store_query AS q
JOIN sys.query_store_plan AS p ON p.query_id = q.query_id
JOIN sys.query_store_runtime_stats AS rs ON rs.plan_id = p.plan_id
GROUP BY q.query_id
HAVING SUM(rs.count_executions) = 1
   AND MAX(rs.last_execution_time) < DATEADD(HOUR, -24, SYSDATETIMEOFFSET());

SELECT query_id FROM #AdhocQueries;

SELECT p.plan_id, p.query_id
FROM sys.query_store_plan AS p
WHERE p.query_id IN (SELECT query_id FROM #AdhocQueries);

DROP TABLE #AdhocQueries;
