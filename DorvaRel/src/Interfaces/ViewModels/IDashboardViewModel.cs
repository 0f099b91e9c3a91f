/*
 * Defines the dashboard's bindable state: a collection of QueryProperties with selected and
 * to-be-updated entries, progress, refresh and drag flags, three status strings, a data grid
 * column width and the view's synchronization context.
 */
namespace DorvaRel.Interfaces.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Windows.Controls;

    using DorvaRel.Models;

    public interface IDashboardViewModel
    {
        SynchronizationContext ViewContext { get; set; }

        bool IsDashboardEnabled { get; set; }

        bool IsProgressActive { get; set; }

        DataGridLength DataGridColWidth { get; set; }

        ObservableCollection<QueryProperties> QueryProperties { get; set; }

        QueryProperties SelectedQuery { get; set; }

        QueryProperties QueryTobeUpdated { get; set; }

        bool IsRefreshGoingOn { get; set; }

        bool IsDraged { get; set; }

        /// <summary>
        /// Declared as a property like the others despite its underscore prefix, so implementers
        /// expose it publicly with get and set.
        /// </summary>
        bool _isServerAdded { get; set; }

        string StatusText { get; set; }

        string ExecuteCommandStatus { get; set; }

        string ApplyChangeStatus { get; set; }
    }
}
