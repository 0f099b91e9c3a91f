/*
 * Reloads the resources page when the notification routine reports new data for it. The
 * constructor obtains its collaborators from the container. It then registers for update events
 * and requests a server check for the ResourcesPage key.
 */
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using System.Windows;
using DorvaRel.Models;

namespace DorvaRel.ViewModels
{
    public class ResourcesViewModel
    {
        private IDashboardViewModel _dashboardViewModel;
        private INotificationRoutine _notificationRoutine;
        private IResourcesView _resourcesView;

        public ResourcesViewModel()
        {
            _dashboardViewModel = MelretroAppContainer.ResolveInstance(typeof(IDashboardViewModel)) as IDashboardViewModel;

            if (_dashboardViewModel != null)
            {
            }

            _notificationRoutine = MelretroAppContainer.ResolveInstance(typeof(INotificationRoutine)) as INotificationRoutine;
            _resourcesView = MelretroAppContainer.ResolveInstance(typeof(IResourcesView)) as IResourcesView;
            BeginNotificationUpdateProcess();
        }

        private void BeginNotificationUpdateProcess()
        {
            if (_notificationRoutine != null)
            {
                // Registering before the check keeps an event raised inside CheckServerDataStatus
                // from being lost.
                _notificationRoutine.OnUpdateReceived += _notificationRoutine_OnUpdateReceived;
                _notificationRoutine.CheckServerDataStatus(DynamicServerPageKeysEnum.ResourcesPage);
            }
        }

        private void _notificationRoutine_OnUpdateReceived(bool showNotification, bool isFirstRun, MainTabs notifyTo)
        {
            // After this unsubscribe, further events are not handled, so each view model reacts to
            // a single update.
            _notificationRoutine.OnUpdateReceived -= _notificationRoutine_OnUpdateReceived;
            // For example, showNotification true, isFirstRun false and notifyTo Resources reloads
            // the view; any other combination skips the reload.
            if (isFirstRun == false & showNotification == true && notifyTo == MainTabs.Resources)
            {
                _resourcesView.ReloadPage();
            }
        }
    }
}
