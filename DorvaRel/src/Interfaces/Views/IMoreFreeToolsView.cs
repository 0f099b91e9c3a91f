/*
 * Adds a settable visibility flag to the ReloadPage method inherited from INotifyReloadPage.
 */
namespace DorvaRel.Interfaces.Views
{
    public interface IMoreFreeToolsView : INotifyReloadPage
    {
        bool MakeVisible { get; set; }
    }
}
