/*
 * Enumerates three message box icons: Info at zero, then Warning and Error.
 */
namespace DorvaRel.Models
{
    public enum MelretroMessageBoxIcon
    {
        Info = 0,

        Warning = 1,

        Error = 2
    }
}
