/*
 * Enumerates connection statuses with an explicit int base, from Connecting at zero to
 * NotConnected at three.
 */
namespace DorvaRel.Models
{
    public enum ConnectionStatus : int
    {
        Connecting = 0,

        Connected = 1,

        Failed = 2,

        NotConnected = 3
    }
}
