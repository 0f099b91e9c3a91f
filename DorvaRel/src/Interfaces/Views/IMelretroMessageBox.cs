/*
 * Declares a message box view with two ShowWindow overloads; only the one that also takes a button
 * caption set returns a bool.
 */
namespace DorvaRel.Interfaces.Views
{
    using DorvaRel.Models;

    public interface IMelretroMessageBox
    {
        void ShowWindow(string message, MelretroMessageBoxIcon icon);

        bool ShowWindow(string message, MelretroMessageBoxIcon icon, MelretroMessageBoxButtonCaption buttonCaption);

        void HideWindow();

        void CloseWindow();
    }
}
