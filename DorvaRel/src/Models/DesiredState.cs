/*
 * Enumerates desired states with the same names and numbers as ActualState's first four, listed
 * out of order and without STARTING.
 */
namespace DorvaRel.Models
{
    public enum DesiredState
    {
        READ_ONLY = 1,

        READ_WRITE = 2,

        OFF = 0,

        ERROR = 3

    }
}
