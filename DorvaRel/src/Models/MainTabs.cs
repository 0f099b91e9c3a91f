/*
 * Enumerates the four main tabs, numbered zero to three, with Dashboard as zero.
 */
namespace DorvaRel.Models
{
    public enum MainTabs
    {
        Dashboard = 0,

        LevelUp = 1,

        Resources = 2,

        MoreFreeTools = 3
    }
}
