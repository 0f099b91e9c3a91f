using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using System.Windows;
using Helpers = DorvaRel.Helper;
using DorvaRel.Models;

namespace DorvaRel.ViewModels
{
    public class ResourcesViewModel
    {
        private IDashboardViewModel _dashboardViewModel;
        private INotificationRoutine _notificationRountine;
        private IResourcesView _resourcesView;

        public ResourcesViewModel()
        {
            _dashboardViewModel = MelretroAppContainer.ResolveInstance(typeof(IDashboardViewModel)) as IDashboardViewModel;

            if (_dashboardViewModel != null)
            {
            }

            _notificationRountine = MelretroAppContainer.ResolveInstance(typeof(INotificationRoutine)) as INotificationRoutine;
            _resourcesView = MelretroAppContainer.ResolveInstance(typeof(IResourcesView)) as IResourcesView;
            BeginNotificationUpdateProcess();
        }

        private void BeginNotificationUpdateProcess()
        {
            if (_notificationRountine != null)
            {
                _notificationRountine.OnUpdateReceived += _notificationRoutine_OnUpdateReceived;
                _notificationRountine.CheckServerDataStatus(DynamicServerPageKeysEnum.ResourcesPage);
            }
        }

        private void _notificationRoutine_OnUpdateReceived(bool showNotification, bool isFirstRun, MainTabs notifyTo)
        {
            _notificationRountine.OnUpdateReceived -= _notificationRoutine_OnUpdateReceived;
            if (isFirstRun == false & showNotification == true && notifyTo == MainTabs.Resources)
            {
                _resourcesView.ReloadPage();
            }
        }
    }
}
