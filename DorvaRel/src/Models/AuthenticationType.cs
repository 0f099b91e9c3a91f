/*
 * Enumerates two authentication types, Windows at zero and SQLServer at one.
 */
namespace DorvaRel.Models
{
    public enum AuthenticationType
    {
        Windows = 0,

        SQLServer = 1
    }
}
