/*
 * Backs the message box dialog: it holds the text, icon and button set the box binds to, and the
 * answer that the caller reads afterwards through IsPositive. Setting ButtonCaption clears
 * IsPositive. Either command records the answer and then hides the box it resolves from the
 * container, so a caller sets the caption for each question and reads IsPositive once the box is
 * hidden.
 */
using System.Threading;
using System.Windows.Input;
using DorvaRel.Helper;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using DorvaRel.Models;

namespace DorvaRel.ViewModels
{
    /// <summary>
    /// View model of the message box: its text, icon and buttons, and the answer given
    /// </summary>
    public class MelretroMessageBoxViewModel : ViewModelBase, IMelretroMessageBoxViewModel
    {
        private string _message;
        private string _iconPath;
        private MelretroMessageBoxButtonCaption _buttonCaption;
        private ICommand _positiveCommand;
        private ICommand _closeCommand;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyPropertyChanged(nameof(Message));
            }
        }

        public string IconPath
        {
            get { return _iconPath; }
            set
            {
                _iconPath = value;
                NotifyPropertyChanged(nameof(IconPath));
            }
        }

        /// <summary>
        /// The buttons shown; a new question starts unanswered
        /// </summary>
        public MelretroMessageBoxButtonCaption ButtonCaption
        {
            get { return _buttonCaption; }
            set
            {
                _buttonCaption = value;
                // IsPositive is set only here and in Answer, so a box hidden without either
                // command reports false instead of the previous answer.
                IsPositive = false;
                NotifyPropertyChanged(nameof(ButtonCaption));
            }
        }

        /// <summary>
        /// OK, Delete or Yes
        /// </summary>
        public ICommand PositiveCommand
        {
            get { return _positiveCommand ?? (_positiveCommand = new RelayCommand(x => Answer(true))); }
        }

        /// <summary>
        /// Cancel, Ignore or No
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(x => Answer(false))); }
        }

        public bool IsPositive { get; private set; }

        public SynchronizationContext ViewContext { get; set; }

        private void Answer(bool isPositive)
        {
            // The answer is stored before HideWindow, so code that runs once the box is hidden
            // already sees it.
            IsPositive = isPositive;
            MelretroAppContainer.ResolveInstance<IMelretroMessageBox>().HideWindow();
        }
    }
}
