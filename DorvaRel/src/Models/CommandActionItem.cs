/*
 * Holds the label, tooltip, confirmation text and command of one Query Store action on the
 * dashboard, and raises change notification for IsEnable so that a bound control follows it.
 */
using System.Windows.Input;
using DorvaRel.ViewModels;

namespace DorvaRel.Models
{
    /// <summary>
    /// One Query Store command of the dashboard's command list
    /// </summary>
    public class CommandActionItem : ViewModelBase
    {
        private bool _isEnable;

        public string CommandActionName { get; set; }

        public string CommandActionToolTip { get; set; }

        public string ConfirmationMessage { get; set; }

        public ICommand ActionCommand { get; set; }

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                // Raised on every set, even when the new value equals the old one.
                NotifyPropertyChanged(nameof(IsEnable));
            }
        }
    }
}
