/*
 * Defines a message box's bindable message, icon path and button set, with positive and close
 * commands and a synchronization context for the view.
 */
namespace DorvaRel.Interfaces.ViewModels
{
    using System.Threading;
    using System.Windows.Input;

    using DorvaRel.Models;

    public interface IMelretroMessageBoxViewModel
    {
        string Message { get; set; }

        string IconPath { get; set; }

        MelretroMessageBoxButtonCaption ButtonCaption { get; set; }

        ICommand PositiveCommand { get; }

        ICommand CloseCommand { get; }

        /// <summary>
        /// Has no setter here, so binders can read the result but not set it.
        /// </summary>
        bool IsPositive { get; }

        SynchronizationContext ViewContext { get; set; }
    }
}
