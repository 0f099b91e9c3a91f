/*
 * Keys three pages; each value is one less than the MainTabs member of the same name.
 */
namespace DorvaRel.Models
{
    public enum DynamicServerPageKeysEnum
    {
        LevelUpPage = 0,

        ResourcesPage = 1,

        MoreFreeToolsPage = 2
    }
}
