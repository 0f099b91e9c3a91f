/*
 * Code-behind for a WPF user control that pairs a collapsible server tree pane with a data grid of
 * properties. The view model is resolved from a container, and the UI thread's synchronization
 * context is handed to it. Three toggle handlers switch the layout between a hidden pane, a pane
 * overlaying the content that appears on hover, and a docked pane. They do this by changing grid
 * columns and spans and by adding or removing two hover triggers. Ten grid columns share the width
 * that the content border has left over. Shared fields (rowcount, _isSorting,
 * isverticalscrollvisible) and the view model's IsDraged flag decide when sizing runs and how much
 * width it subtracts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using DorvaRel.Helper;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.ViewModels;
using DorvaRel.Models;
using TracerX;
using System.Windows.Input;
using System.Text.RegularExpressions;
using DorvaRel.Interfaces.Views;

namespace DorvaRel
{
/// <summary>
/// Interaction logic for Dashboard.xaml
/// </summary>
public partial class Dashboard : UserControl, IDashboardView
{
    #region Fields

    /// <summary>
    /// Resolved from the container in the constructor; the pin/unpin, context menu and row-loading
    /// handlers log through it.
    /// </summary>
    private Logger _log;
    private readonly Stopwatch _watch = new Stopwatch();
    /// <summary>
    /// Backing field for MakeVisible; the setter also updates Visibility.
    /// </summary>
    bool _makeVisible;
    /// <summary>
    /// Set by DataGrid_Sorting and cleared in queystoredatagrid_LoadingRow once rowcount reaches
    /// the item count; while it is set, loading rows do not queue a column resize.
    /// </summary>
    private bool _isSorting = false;
    /// <summary>
    /// Holds the last "FlashMe" storyboard started by StartStoryboard.
    /// </summary>
    Storyboard storyboard;
    #endregion
    /// <summary>
    /// Counts rows loaded since the last reset; reset by sorting, by each resize pass, and when it
    /// reaches the QueryProperties count.
    /// </summary>
    int rowcount = 0;
    /// <summary>
    /// Set true by the scrollbar visibility handler and cleared on every content size change;
    /// ResizeDataGridColumn subtracts 17 from the width only while it is true.
    /// </summary>
    bool isverticalscrollvisible = false;
    /// <summary>
    /// Captured from the vertical scrollbar when it becomes visible.
    /// </summary>
    double vscrollactualWidth = 0;
    #region Constructor

    /// <summary>
    /// Constructs a new instance of the Dashboard class.
    /// </summary>
    public Dashboard()
    {
        this.InitializeComponent();
        // The next line casts DataContext to IDashboardViewModel directly, so it relies on this
        // resolve returning that interface.
        this.DataContext = MelretroAppContainer.ResolveInstance(typeof(IDashboardViewModel)) as IDashboardViewModel;
        ((IDashboardViewModel)this.DataContext).ViewContext = this.Dispatcher.Invoke(() => SynchronizationContext.Current);
        this._log = MelretroAppContainer.ResolveInstance(typeof(Logger)) as Logger;
        this.Togglebtn.ToolTip = "Dock or undock Server Explorer pane to left side.";
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Make the Dashboard visible
    /// </summary>
    public bool MakeVisible
    {
        get { return _makeVisible; }
        set
        {
            _makeVisible = value;
            // Collapsed rather than Hidden, so the control takes no layout space when not visible.
            this.Visibility = _makeVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

   public void StartStoryboard()
    {
         // Looked up through the element's resource tree on every call, then started immediately.
         storyboard = this.TryFindResource("FlashMe") as Storyboard;
        storyboard.Begin();
    }

    #endregion

   

    private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
    {
        // A sort reloads rows, so the count restarts and row loading skips resizing until every
        // reloaded row has been counted.
        rowcount = 0;
        _isSorting = true; 
    }

     public void ScanCompleted()
      {
      }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (this.DataContext != null)
            ((IDashboardViewModel)this.DataContext).ViewContext = this.Dispatcher.Invoke(() => SynchronizationContext.Current);
    }
    
    private void ServerExplorer_Click(object sender, RoutedEventArgs e)
    {
        ArrangeServerExplorer();
    }

    /// <summary>
    /// Picks one of three layouts. With ServerExplorer checked, the content spans both columns and
    /// the pane is collapsed. With Togglebtn checked, both span both columns and hover triggers are
    /// attached, so the pane overlays the content. Otherwise the pane stays in column 0 and the
    /// content moves to column 1.
    /// </summary>
    private void ArrangeServerExplorer()
    {
        // Arrange Server Explorer Current Instance Detail Box on MainGrid.
        if (ServerExplorer.IsChecked == true)
        {
            Grid.SetColumn(brMaincontent, 0);
            Grid.SetColumnSpan(brMaincontent, 2);
            Mainstk.Visibility = Visibility.Collapsed;
            // The guards on Triggers.Count() keep the MouseEnter/MouseLeave pair from being
            // removed from an empty collection or added twice.
            if (Mainstk.Triggers.Count() > 0)
            {
                Mainstk.Triggers.Remove(Mainstk.Resources["MouseEnter"] as EventTrigger);
                Mainstk.Triggers.Remove(Mainstk.Resources["MouseLeave"] as EventTrigger);
            }
        }
        else
        {
            if (Togglebtn.IsChecked == true)
            {
                Grid.SetColumn(brMaincontent, 0);
                Grid.SetColumnSpan(brMaincontent, 2);
                Grid.SetColumnSpan(Mainstk, 2);
                if (Mainstk.Triggers.Count() == 0)
                {
                    Mainstk.Triggers.Add(Mainstk.Resources["MouseEnter"] as EventTrigger);
                    Mainstk.Triggers.Add(Mainstk.Resources["MouseLeave"] as EventTrigger);
                }
            }
            else
            {
                Grid.SetColumn(brMaincontent, 1);
                Grid.SetColumnSpan(Mainstk, 1);
                Grid.SetColumnSpan(brMaincontent, 1);
                if (Mainstk.Triggers.Count() > 0)
                {
                    Mainstk.Triggers.Remove(Mainstk.Resources["MouseEnter"] as EventTrigger);
                    Mainstk.Triggers.Remove(Mainstk.Resources["MouseLeave"] as EventTrigger);
                }
            }
            // Both unchecked branches end with the pane visible again.
            Mainstk.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Applies the same Togglebtn layouts as ArrangeServerExplorer and also sets the content
    /// margin: 20 on the left when overlaid, 0 when docked. Any exception is logged by message
    /// only, and the exit log still runs.
    /// </summary>
    private void OnPinUnpinServerExplorerClick(object sender, RoutedEventArgs e)
    {
        _log.Info("Enter In Pin/Unpin Click");
        try
        {
            Togglebtn.ToolTip = "Dock or undock Server Explorer pane to left side.";
            if (Togglebtn.IsChecked == true)
            {
                Grid.SetColumn(brMaincontent, 0);
                Grid.SetColumnSpan(brMaincontent, 2);
                Grid.SetColumnSpan(Mainstk, 2);
                brMaincontent.Margin = new Thickness(20, 10, 10, 10);
                if (Mainstk.Triggers.Count() == 0)
                {
                    Mainstk.Triggers.Add(Mainstk.Resources["MouseEnter"] as EventTrigger);
                    Mainstk.Triggers.Add(Mainstk.Resources["MouseLeave"] as EventTrigger);
                }
            }
            else
            {
                Grid.SetColumnSpan(Mainstk, 1);
                Grid.SetColumn(brMaincontent, 1);
                brMaincontent.Margin = new Thickness(0, 10, 10, 10);
                Grid.SetColumnSpan(brMaincontent, 1);
                // These removes run without a count check; TriggerCollection.Remove returns false
                // rather than throwing when the trigger is absent.
                Mainstk.Triggers.Remove(Mainstk.Resources["MouseEnter"] as EventTrigger); Mainstk.Triggers.Remove(Mainstk.Resources["MouseLeave"] as EventTrigger);
            }
        }
        catch (Exception ex)
        {
            _log.Error(ex.Message);
        }
        _log.Info("Exit From Pin/Unpin Click");
    }

    /// <summary>
    /// Hides the pane by setting the layout directly rather than through ArrangeServerExplorer, so
    /// the hover triggers are left as they are.
    /// </summary>
    private void OnRestartButtonClick(object sender, RoutedEventArgs e)
    {
        Grid.SetColumn(brMaincontent, 0);
        Grid.SetColumnSpan(brMaincontent, 2);
        Mainstk.Visibility = Visibility.Collapsed;
        ServerExplorer.IsChecked = true;
    }

    /// <summary>
    /// Once IsDraged is true, content size changes and row loads stop recomputing column widths.
    /// </summary>
    private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
        ((IDashboardViewModel)this.DataContext).IsDraged = true;
    }

    /// <summary>
    /// Builds a fresh context menu from the node's ParentId. For ParentId 1, a node with children
    /// gets optimizer, disconnect, remove and refresh items, and one without children gets connect
    /// and remove. A null ParentId gets add and clear. Any other ParentId gets an empty menu with
    /// opacity 0, so nothing shows.
    /// </summary>
    private void ONContextMenuClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        try
        {
            _log.Info("Enter In ContextMenu Click");
            TreeViewItem item = (sender as TreeViewItem);
            //uNDERLYING Data
            TreeviewItemSource dataobj = item.DataContext as TreeviewItemSource;
            ContextMenu contextMenu = new ContextMenu();
            if (dataobj.ParentId == 1)
            {
                // Whether a server node has children decides between the connected menu and the
                // Connect menu.
                if (dataobj.Children != null && dataobj.Children.Count() > 0)
                {
                    contextMenu.Items.Add(new MenuItem()
                    {
                        Header = "SQLQSOptimizer",
                        Command = (this.DataContext as DashboardViewModel).SelectServerCommand,
                        CommandParameter = dataobj
                    });
                    contextMenu.Items.Add(new Separator());
                    contextMenu.Items.Add(new MenuItem()
                    {
                        Header = "Disconnect",
                        Command = (this.DataContext as DashboardViewModel).DisConnectServerCommand,
                        CommandParameter = dataobj
                    });
                    contextMenu.Items.Add(new MenuItem()
                    {
                        Header = "Remove from list",
                        Command = (this.DataContext as DashboardViewModel).RemoveServerCommand,
                        CommandParameter = dataobj

                    });
                    contextMenu.Items.Add(new MenuItem()
                    {
                        Header = "Refresh",
                        Command = (this.DataContext as DashboardViewModel).RefreshCommand,
                        CommandParameter = dataobj
                    });
                }
                else
                {
                    contextMenu.Items.Add(new MenuItem()
                    {
                        Header = "Connect",
                        Command = (this.DataContext as DashboardViewModel).LaunchCommand,
                        CommandParameter = dataobj
                    });
                    contextMenu.Items.Add(new MenuItem()
                    {
                        Header = "Remove from list",
                        Command = (this.DataContext as DashboardViewModel).RemoveServerCommand,
                        CommandParameter = dataobj
                    });
                }
                item.ContextMenu = contextMenu;
                item.ContextMenu.Opacity = 1;
            }
            else if (dataobj.ParentId == null)
            {
                contextMenu.Items.Add(new MenuItem()
                {
                    Header = "Add Server",
                    Command = (this.DataContext as DashboardViewModel).AddServerCommand,
                    CommandParameter = dataobj
                });
                // This item reuses RemoveServerCommand with no CommandParameter, so the command
                // receives null; it is enabled only when the root has children.
                contextMenu.Items.Add(new MenuItem()
                {
                    Header = "Clear Servers list",
                    Command = (this.DataContext as DashboardViewModel).RemoveServerCommand,
                    IsEnabled = dataobj.Children.Count() > 0,

                });
                item.ContextMenu = contextMenu;
                item.ContextMenu.Opacity = 1;
            }
            else
            {
                item.ContextMenu = contextMenu;
                // An empty menu is still assigned, but at zero opacity it is invisible.
                item.ContextMenu.Opacity = 0.0;
            }
        }
        catch (Exception ex)
        {
            _log.Error(ex.Message);
        }
        _log.Info("Exit From ContextMenu Click");
    }

    private void brMaincontent_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
        // Cleared here so this resize subtracts no scrollbar width until the visibility handler
        // sets the flag again.
        isverticalscrollvisible = false;
        if (((IDashboardViewModel)this.DataContext).IsDraged == false)
            ResizeDataGridColumn();
        // Re-scrolls the selected query into view after the size change.
        SelectedItemScrollIntoView();
    }

    /// <summary>
    /// Divides the width left after the name and reason columns' ActualWidth by 10.18, then adds 5.
    /// Example: border 1200, columns 200 and 150 gives 850 / 10.18 ≈ 83.5, plus 5 ≈ 88.5 for each
    /// of the ten columns.
    /// </summary>
    private void UserResizeDataGridColumn()
    {
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
            IDashboardViewModel dbviewmodel = MelretroAppContainer.ResolveInstance<IDashboardViewModel>();
            dbviewmodel.DataGridColWidth = (DataGridLength)((((brMaincontent.ActualWidth - (DatabaseNametxtcol.ActualWidth + ReadOnlyReasontxtcol.ActualWidth)) / (10.18)) + 5));
            DesiredStatetxtcol.Width = dbviewmodel.DataGridColWidth;
            ActualStatetxtcol.Width = dbviewmodel.DataGridColWidth;
            MaxSizeOnDiskMBtxtcol.Width = dbviewmodel.DataGridColWidth;
            CurrentSizeOnDiskMBtxtcol.Width = dbviewmodel.DataGridColWidth;
            DataFlushIntervalMintxtcol.Width = dbviewmodel.DataGridColWidth;
            QueryCaptureModetxtcol.Width = dbviewmodel.DataGridColWidth;
            StatisticsAggregationIntervaltxtcol.Width = dbviewmodel.DataGridColWidth;
            MaxPlansPerQuerytxtcol.Width = dbviewmodel.DataGridColWidth;
            QueryRetentionIntervalDaystxtcol.Width = dbviewmodel.DataGridColWidth;
            SizeBasedCleanupModetxtcol.Width = dbviewmodel.DataGridColWidth;
            rowcount = 0;
        }));
    }

    /// <summary>
    /// Posted with BeginInvoke, so it runs after the current event and layout work. Because of
    /// this, rowcount is reset when the queued pass runs, not when it is queued.
    /// </summary>
    public void ResizeDataGridColumn()
    {
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
            if (!isverticalscrollvisible)
            {
                IDashboardViewModel dbviewmodel = MelretroAppContainer.ResolveInstance<IDashboardViewModel>();
                // Both descriptive columns go back to Auto before their DesiredValue is read for
                // the subtraction.
                this.DatabaseNametxtcol.Width=
                    this.ReadOnlyReasontxtcol.Width = DataGridLength.Auto;
                // The ten columns below get equal shares, which together fill 10/10.18 of the
                // remaining width.
                dbviewmodel.DataGridColWidth = (DataGridLength)((brMaincontent.ActualWidth - (DatabaseNametxtcol.Width.DesiredValue + ReadOnlyReasontxtcol.Width.DesiredValue)) / 10.18);

                DesiredStatetxtcol.Width= dbviewmodel.DataGridColWidth;
                ActualStatetxtcol.Width = dbviewmodel.DataGridColWidth;
                MaxSizeOnDiskMBtxtcol.Width = dbviewmodel.DataGridColWidth;
                CurrentSizeOnDiskMBtxtcol.Width = dbviewmodel.DataGridColWidth;
                DataFlushIntervalMintxtcol.Width = dbviewmodel.DataGridColWidth;
                QueryCaptureModetxtcol.Width = dbviewmodel.DataGridColWidth;
                StatisticsAggregationIntervaltxtcol.Width = dbviewmodel.DataGridColWidth;
                MaxPlansPerQuerytxtcol.Width = dbviewmodel.DataGridColWidth;
                QueryRetentionIntervalDaystxtcol.Width = dbviewmodel.DataGridColWidth;
                SizeBasedCleanupModetxtcol.Width = dbviewmodel.DataGridColWidth;
                rowcount = 0;
            }
            else
            {
                IDashboardViewModel dbviewmodel = MelretroAppContainer.ResolveInstance<IDashboardViewModel>();

              
                this.DatabaseNametxtcol.Width =
                    this.ReadOnlyReasontxtcol.Width = DataGridLength.Auto;

                // Same as the other branch, except that 17 is subtracted from the border width
                // first.
                dbviewmodel.DataGridColWidth = (DataGridLength)((brMaincontent.ActualWidth - 17 - (DatabaseNametxtcol.Width.DesiredValue + ReadOnlyReasontxtcol.Width.DesiredValue)) / 10.18);

                DesiredStatetxtcol.Width = dbviewmodel.DataGridColWidth;
                ActualStatetxtcol.Width = dbviewmodel.DataGridColWidth;
                MaxSizeOnDiskMBtxtcol.Width = dbviewmodel.DataGridColWidth;
                CurrentSizeOnDiskMBtxtcol.Width = dbviewmodel.DataGridColWidth;
                DataFlushIntervalMintxtcol.Width = dbviewmodel.DataGridColWidth;
                QueryCaptureModetxtcol.Width = dbviewmodel.DataGridColWidth;
                StatisticsAggregationIntervaltxtcol.Width = dbviewmodel.DataGridColWidth;
                MaxPlansPerQuerytxtcol.Width = dbviewmodel.DataGridColWidth;
                QueryRetentionIntervalDaystxtcol.Width = dbviewmodel.DataGridColWidth;
                SizeBasedCleanupModetxtcol.Width = dbviewmodel.DataGridColWidth;
                rowcount = 0;
            }
        }));
    }

    private void queystoredatagrid_LoadingRow(object sender, DataGridRowEventArgs e)
    {
        // The count is compared below with the number of QueryProperties items, to detect that a
        // full reload has finished.
        rowcount++;
        // Outside a sort and before any splitter drag, every loaded row queues its own resize
        // pass.
        if(!_isSorting && ((IDashboardViewModel)this.DataContext).IsDraged == false)
        ResizeDataGridColumn();
        try
        {
            // Example: after a sort over 5 items, rows 1 to 4 skip resizing, and row 5 clears
            // _isSorting and resets the count.
            if (((IDashboardViewModel)this.DataContext).QueryProperties != null && rowcount == ((IDashboardViewModel)this.DataContext).QueryProperties.Count())
            {
                _isSorting = false;
                rowcount = 0;
            }
        }
        catch (Exception ex)
        {
            _log.Error(ex.Message);
        }
        SelectedItemScrollIntoView();
    }
    
    /// <summary>
    /// Event is Raised when scroll viewer vertical scroll is visible or changes.
    /// </summary>
    private void PART_VerticalScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        
        // Posted so the scrollbar's ActualWidth reflects layout. Only a visible scrollbar sets the
        // flag; hiding it does not clear the flag, which is left to brMaincontent_SizeChanged.
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
            System.Windows.Controls.Primitives.ScrollBar _scrollbar = (System.Windows.Controls.Primitives.ScrollBar)sender;
            if (_scrollbar.Visibility == Visibility.Visible)
            {
                isverticalscrollvisible = true;
                vscrollactualWidth = _scrollbar.ActualWidth;
            }
        }));
    }

    private void Expander_Expanded(object sender, RoutedEventArgs e)
    {
        // Keeps the selected query visible after an expander opens.
        SelectedItemScrollIntoView();       
    }

    public void SelectedItemScrollIntoView()
    {
        // Skipped when there is no DataContext or no selected query.
        if (this.DataContext != null && ((IDashboardViewModel)this.DataContext).SelectedQuery != null)
        {
            queystoredatagrid.ScrollIntoView(((IDashboardViewModel)this.DataContext).SelectedQuery);
        }
    }

    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
       
        // Rejects any typed text containing a non-digit; the pattern also accepts an empty string.
        if (!Regex.IsMatch(e.Text, @"^[0-9]*$"))
        {
            e.Handled = true;
        }
    }

     void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        // Cancels clipboard commands, so text cannot enter the box through copy, cut or paste and
        // bypass the digit filter above.
        if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
        {
            e.Handled = true;
        }
    }
   
   
}
}
