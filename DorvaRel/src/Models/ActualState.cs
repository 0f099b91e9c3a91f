/*
 * Enumerates five actual states, numbered explicitly from OFF at zero to STARTING at four.
 */
namespace DorvaRel.Models
{
    public enum ActualState
    {
        OFF = 0,

        READ_ONLY = 1,

        READ_WRITE = 2,

        ERROR = 3,

        STARTING = 4
    }
}
