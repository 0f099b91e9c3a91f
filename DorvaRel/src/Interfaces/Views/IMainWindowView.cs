/*
 * Declares main window operations: showing a given tab, showing, exiting and minimizing the
 * window, and maximizing or restoring it for a string result.
 */
namespace DorvaRel.Interfaces.Views
{
    using DorvaRel.Models;

    public interface IMainWindowView
    {
        void ShowTab(MainTabs maintab);

        void ShowWindow();

        void ExitWindow();

        void MinimizeWindow();

        string MaximizeWindow(bool isRestore);
    }
}
