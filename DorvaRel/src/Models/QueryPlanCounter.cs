namespace DorvaRel.Models
{
    /// <summary>
    /// Counts of the ad-hoc queries and of their plans in a database's query store
    /// </summary>
    public class QueryPlanCounter
    {
        public int QueryCounter { get; set; }

        public int PlanCounter { get; set; }
    }
}
