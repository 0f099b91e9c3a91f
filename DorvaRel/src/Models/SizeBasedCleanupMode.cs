/*
 * Enumerates two size-based cleanup modes; Auto is zero and so is the enum's default value.
 */
namespace DorvaRel.Models
{
    public enum SizeBasedCleanupMode
    {
        Auto = 0,

        Off = 1
    }
}
