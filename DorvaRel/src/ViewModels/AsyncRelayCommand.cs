using System;
using System.ComponentModel;
using System.Windows.Input;
using DorvaRel.Helper;
using TracerX;

namespace DorvaRel.ViewModels
{
    /// <summary>
    /// Defines a command which maps UI actions to view model operations. 
    /// An asynchronous call invokes the specified action, 
    /// and the delegates respectively.
    /// </summary>
    public class AsyncRelayCommand : ICommand
    {
        /// <summary>
        /// Predicate deciding whether the action can be executed
        /// </summary>
        private Predicate<Object> _canExecute;

        /// <summary>
        /// The generated worker object
        /// </summary>
        private BackgroundWorker _worker = new BackgroundWorker();

        /// <summary>
        /// Defines a delegate which is run upon completion of a task
        /// </summary>
        /// <param name="action"> The executable action</param>
        /// <param name="canExecute">Indication of whether this action can be executed now </param>
        /// <param name="completed">Provide this delegate with a method to call on successful completion</param>
        /// <param name="error">Provide this delegate with a method to call if there was an error</param>
        /// <param name="progress">
        /// Provide this delegate with a method to call when you want to report progress. 
        /// Make sure you also call ShouldReportProgress = true;
        /// </param>
        public AsyncRelayCommand(Action<Object> action, Predicate<Object> canExecute = null, Action<Object> completed = null, Action<Exception> error = null, Action<Object> progress = null)
        {
            _worker.DoWork += (s, e) =>
            {                
                // Run the action in the background
                action(e.Argument);
            };

            _worker.RunWorkerCompleted += (s, e) =>
            {
                // On completion, if successful, fire the completed event
                if (completed != null && e.Error == null) completed(e.Result);

                // If error, fire error event
                if (error != null && e.Error != null) error(e.Error);
                // Without an error delegate the error is at least logged
                else if (e.Error != null) MelretroAppContainer.ResolveInstance<Logger>().Error(e.Error.Message);
                
                CommandManager.InvalidateRequerySuggested();

            };

            _canExecute = canExecute;

            var currentInstance = MelretroAppContainer.ResolveInstance<MelretroAppContainer>();
            currentInstance.OnDispose += Instance_OnDispose;
        }

        /// <summary>
        /// Instance_OnDispose event handler
        /// </summary>
        private void Instance_OnDispose()
        {
            _worker.Dispose();
        }

        /// <summary>
        /// Release any BackgroundWorker, which related with UI thread
        /// </summary>
        public void Cancel()
        {
            if (_worker.IsBusy) _worker.Dispose();
        }

        /// <summary>
        /// Standard implentation of ICommand.CanExecute
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return (_canExecute == null) ? (_worker.IsBusy == false) : (!_worker.IsBusy && _canExecute(parameter));
        }

        /// <summary>
        /// Standard implementation of ICommand.CanExecuteChanged
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Standard implementation of ICommand.Execute
        /// </summary>
        public void Execute(object parameter)
        {
            _worker.RunWorkerAsync(parameter);
            CommandManager.InvalidateRequerySuggested();
        }

    }
}
