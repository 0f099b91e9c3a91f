/*
 * Enumerates three query capture modes, All, Auto and None, numbered zero to two.
 */
namespace DorvaRel.Models
{
    public enum QueryCaptureMode
    {
        All = 0,

        Auto = 1,

        None = 2
    }
}
