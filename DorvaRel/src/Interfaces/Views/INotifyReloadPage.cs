/*
 * Declares a single ReloadPage method that the page views inherit.
 */
namespace DorvaRel.Interfaces.Views
{
    public interface INotifyReloadPage
    {
        void ReloadPage();
    }
}
