/*
 * Declares a browse-servers dialog that returns a string when shown, can be hidden, and can be
 * told a process completed.
 */
namespace DorvaRel.Interfaces.Views
{
    public interface IBrowseServers
    {
        string ShowBrowseServers();

        void HideDailog();

        void ProcessCompleted();
    }
}
