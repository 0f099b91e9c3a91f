/*
 * Declares show, hide and close operations for the connect-to-server window, plus a read-only
 * launched flag.
 */
namespace DorvaRel.Interfaces.Views
{
    public interface IConnectToServer
    {
        void ShowWindow();

        void HideWindow();

        void CloseWindow();

        bool IsConnectToServerLaunched { get; }
    }
}
