/*
 * Hosts a web browser control as the level-up tab view. The constructor attaches three navigation
 * handlers, loads the LevelUpPage key through WebBrowserExtension, and subscribes to the
 * container's OnDispose. Each handler forwards the event, along with this control's browser, to
 * the matching WebBrowserExtension method. MakeVisible maps true to Visible and false to
 * Collapsed, and ReloadPage loads the same page key again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using DorvaRel.Helper;
using DorvaRel.Interfaces.Views;
using DorvaRel.Models;


namespace DorvaRel
{
    /// <summary>
    /// Interaction logic for LevelUp.xaml
    /// </summary>
    public partial class LevelUp : UserControl, ILevelUpView, INotifyReloadPage
    {
        private bool _makeVisible;
        private WebBrowserExtension _webBrowserExtension;

        /// <summary>
        /// Collapsed rather than Hidden, so a view set to false takes no layout space; MainWindow
        /// sets this when switching tabs.
        /// </summary>
        public bool MakeVisible
        {
            get { return _makeVisible; }
            set
            {
                _makeVisible = value;
                this.Visibility = _makeVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public LevelUp()
        {
            InitializeComponent();
            _webBrowserExtension = new WebBrowserExtension();
            levelUpWebBrowser.Navigating += WebBrowser_Navigating;
            levelUpWebBrowser.LoadCompleted += WebBrowser_LoadCompleted;
            levelUpWebBrowser.Navigated += WebBrowser_Navigated;
            // Loaded after the handlers are attached, so the first navigation also passes through
            // the forwarders below.
            _webBrowserExtension.LoadDynamicPage(levelUpWebBrowser, DynamicServerPageKeysEnum.LevelUpPage);
            var container = MelretroAppContainer.ResolveInstance<MelretroAppContainer>();
            container.OnDispose += Instance_OnDispose;
        }

        /// <summary>
        /// Detaches the handlers before disposing the extension, so later browser events no longer
        /// reach the disposed instance.
        /// </summary>
        private void Instance_OnDispose()
        {
            levelUpWebBrowser.Navigating -= WebBrowser_Navigating;
            levelUpWebBrowser.LoadCompleted -= WebBrowser_LoadCompleted;
            levelUpWebBrowser.Navigated -= WebBrowser_Navigated;
            _webBrowserExtension.Dispose();
        }

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            _webBrowserExtension.WebBrowser_Navigated(levelUpWebBrowser, sender, e);
        }

        private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            _webBrowserExtension.WebBrowser_LoadCompleted(levelUpWebBrowser, sender, e);
        }

        private void WebBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            _webBrowserExtension.WebBrowser_Navigating(levelUpWebBrowser, sender, e);
        }

        /// <summary>
        /// Loads the same LevelUpPage key as the constructor, reusing the handlers that are already
        /// attached.
        /// </summary>
        public void ReloadPage()
        {
            _webBrowserExtension.LoadDynamicPage(levelUpWebBrowser, DynamicServerPageKeysEnum.LevelUpPage);
        }
    }
}
