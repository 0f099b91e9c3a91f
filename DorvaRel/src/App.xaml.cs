/*
 * Runs the WPF application as a single instance: the first launch builds and shows the main
 * window, while a later launch only signals the running instance and then runs the container's
 * disposal path. The constructor subscribes the unhandled-exception handler, creates the app
 * container and resolves the logger. StartApp registers the main window in the container context
 * before calling BeginNotification, then shows the window modally. Closing the window calls
 * OnDisposeApp on the container, and SingleInstance.Stop runs only after the modal window has
 * closed.
 */
using System;
using System.Linq;
using System.Windows;
using DorvaRel.Helper;
using DorvaRel.Interfaces.Views;
using TracerX;
using System.Diagnostics;

namespace DorvaRel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private MainWindow _mainWindow;
        private Logger _log;
        private const int MINIMUM_SPLASH_TIME = 1000; // Miliseconds  
        private const int SPLASH_FADE_TIME = 0;    // Miliseconds
        private MelretroAppContainer _melretroAppContainer;

        public App()
        {
            // Subscribed before the container is created, so exceptions the dispatcher reports
            // from startup onward reach the handler below.
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            _melretroAppContainer = new MelretroAppContainer();
            // The "as" cast gives null if the container returns something other than a Logger; the
            // exception handler checks for this, but StartApp does not.
            _log = MelretroAppContainer.ResolveInstance(typeof(Logger)) as Logger;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // A true result takes the first-instance path; the finally block releases the
            // single-instance state even if StartApp throws.
            if (SingleInstance.Start())
            {
                try
                {
                    StartApp(e);
                }
                finally
                {
                    SingleInstance.Stop();
                }
            }
            else
            {
                // In a second launch no window is created, but MainWindow_Closed is still called
                // so the container's OnDisposeApp runs; StartupEventArgs is passed as its
                // EventArgs.
                SingleInstance.ShowFirstInstance();
                MainWindow_Closed(null, e);
            }

        }

        private void StartApp(StartupEventArgs e)
        {
            try
            {
                _log.Debug("Application Start-up Begins");
                _mainWindow = new MainWindow();
                // Registering before BeginNotification means anything that resolves
                // IMainWindowView from the context after this point gets this window.
                MelretroAppContainer.Context.Add(typeof(IMainWindowView), _mainWindow);
                _melretroAppContainer.BeginNotification();

                this.MainWindow = _mainWindow;
                this.MainWindow.Closed += MainWindow_Closed;

                base.OnStartup(e);

                _log.Debug("Application Start-up Ends");
                // ShowDialog blocks until the window closes, so StartApp returns, and
                // SingleInstance.Stop runs, only after that.
                this.MainWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace, and the application shuts down.
                _log.Error(ex.Message);
                Shutdown();
            }
        }

        void MainWindow_Closed(object sender, EventArgs e)
        {
           
            if(_melretroAppContainer!=null)
            _melretroAppContainer.OnDisposeApp();
            
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Process unhandled exception 
            if (_log != null)
            {
                // Logging is skipped when the logger could not be resolved, but the message box is
                // still shown.
                _log.Error(e.Exception.Message, e.Exception.StackTrace);
            }
            System.Windows.MessageBox.Show(e.Exception.Message, "MELRETRO SQL Query Store Optimizer", MessageBoxButton.OK, MessageBoxImage.Error); // Prompting user to confirm the error message occured to him

            // Preventing tool from crashing 
            e.Handled = true;
        }
    }
}
