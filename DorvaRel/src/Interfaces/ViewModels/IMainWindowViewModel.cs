/*
 * Defines the main window's commands for its four tabs and for minimize, maximize and exit, with a
 * notification flag for each tab except the dashboard and a bindable image path for the maximize
 * button.
 */
namespace DorvaRel.Interfaces.ViewModels
{
    using System.Windows;
    using System.Windows.Input;

    public interface IMainWindowViewModel
    {
        bool LevelUpNotification { get; set; }

        bool ResourcesNotification { get; set; }

        bool MoreFreeToolsNotification { get; set; }

        ICommand DashBoardCommand { get; }

        ICommand LevelUpCommand { get; }

        ICommand ResourcesCommand { get; }

        ICommand MoreFreeToolsCommand { get; }

        string MaxButtonImagePath { get; set; }

        ICommand MinimizeCommand { get; }

        ICommand MaximizeCommand { get; }

        ICommand ExitCommand { get; }
    }
}
