/*
 * Hosts a web browser control as the resources tab view. The constructor attaches three navigation
 * handlers, loads the ResourcesPage key through WebBrowserExtension, and subscribes to the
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
    /// Interaction logic for Resources.xaml
    /// </summary>
    public partial class Resources : UserControl, IResourcesView, INotifyReloadPage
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

        public Resources()
        {
            InitializeComponent();
            _webBrowserExtension = new WebBrowserExtension();
            resourcesWebBrowser.Navigating += WebBrowser_Navigating;
            resourcesWebBrowser.LoadCompleted += WebBrowser_LoadCompleted;
            resourcesWebBrowser.Navigated += WebBrowser_Navigated;
            // Loaded after the handlers are attached, so the first navigation also passes through
            // the forwarders below.
            _webBrowserExtension.LoadDynamicPage(resourcesWebBrowser, DynamicServerPageKeysEnum.ResourcesPage);
            var container = MelretroAppContainer.ResolveInstance<MelretroAppContainer>();
            container.OnDispose += Instance_OnDispose;
        }

        /// <summary>
        /// Detaches the handlers before disposing the extension, so later browser events no longer
        /// reach the disposed instance.
        /// </summary>
        private void Instance_OnDispose()
        {
            resourcesWebBrowser.Navigating -= WebBrowser_Navigating;
            resourcesWebBrowser.LoadCompleted -= WebBrowser_LoadCompleted;
            resourcesWebBrowser.Navigated -= WebBrowser_Navigated;
            _webBrowserExtension.Dispose();
        }

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            _webBrowserExtension.WebBrowser_Navigated(resourcesWebBrowser, sender, e);
        }

        private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            _webBrowserExtension.WebBrowser_LoadCompleted(resourcesWebBrowser, sender, e);
        }

        private void WebBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            _webBrowserExtension.WebBrowser_Navigating(resourcesWebBrowser, sender, e);
        }

        /// <summary>
        /// Loads the same ResourcesPage key as the constructor, reusing the handlers that are
        /// already attached.
        /// </summary>
        public void ReloadPage()
        {
            _webBrowserExtension.LoadDynamicPage(resourcesWebBrowser, DynamicServerPageKeysEnum.ResourcesPage);
        }
    }
}
