/*
 * Contract for the dashboard model that reads and changes Query Store settings and state for each
 * database. It fetches query properties and plan counts, applies a command dictionary to a
 * QueryProperties object, and offers maintenance actions such as flushing, clearing, restarting,
 * recovering and resetting to defaults. Most actions take a database name.
 */
using System;
using System.Collections.Generic;
using DorvaRel.Models;

namespace DorvaRel.Interfaces.Models
{
    public interface IDashboardModel
    {
        List<QueryProperties> FetchQueryProperties();
        /// <summary>
        /// Shared state the implementation keeps between calls, alongside the currently selected
        /// database.
        /// </summary>
        bool IsErrorState { get; set; }
        string SelectedDB { get; set; }

        /// <summary>
        /// Refresh all required fields
        /// Update Statistics, Piechart data for all the database
        /// </summary>
        void UpdateQueryProperties(QueryProperties QueryProperties, Dictionary<string, object> Commands);

        void FlushToDisk(string Database);

        void ClearContents(string Database);

        void RestartQueryStore(string Database);

        void RecoverFromMemoryCorrpution(string Database);

        void RecoverFromDiskCorrpution(string Database);

        void SetToDefaults(string Database);

        void FindAndDeleteQueries(string Database);

        /// <summary>
        /// Holds count of query plans and distinct query plans
        /// </summary>
        QueryPlanCounter FetchQueryPlanCount(string Database);

        /// <summary>
        /// Settings tab data as per selected database(Capture Mode,Size Based Clean up)
        /// </summary>
        QueryProperties FetchDatabaseQueryProperties(string DatabaseName);

        void KeepOnlyMostRelaventData(string Database);

        /// <summary>
        /// Takes a connection string rather than a database name, unlike the other operations.
        /// </summary>
        bool IS2016(String ConnectionString);

    }
}
