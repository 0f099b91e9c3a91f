/*
 * Declares a dashboard view with a settable visibility flag, a column-resize operation and
 * scrolling the selected item into view.
 */
namespace DorvaRel.Interfaces.Views
{
    public interface IDashboardView
    {
        bool MakeVisible { get; set; }

        void ResizeDataGridColumn();

        void SelectedItemScrollIntoView();
    }
}
