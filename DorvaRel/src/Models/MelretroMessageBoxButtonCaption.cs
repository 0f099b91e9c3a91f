/*
 * Enumerates four button sets a message box can show, from OK alone at zero to YesNo at three.
 */
namespace DorvaRel.Models
{
    public enum MelretroMessageBoxButtonCaption
    {
        OK = 0,

        OKCancel = 1,

        DeleteIgnore = 2,

        YesNo = 3
    }
}
