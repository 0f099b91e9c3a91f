/*
 * Refreshes the more-free-tools page when the server reports a change. The constructor pulls the
 * dashboard view model, the notification routine and the page's view from the container. It then
 * hooks the update event and asks for a status check on the MoreFreeToolsPage key.
 */
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using DorvaRel.Models;
using System.Windows;

namespace DorvaRel.ViewModels
{
    public class MoreFreeToolsViewModel
    {
        private IDashboardViewModel _dashboardViewModel;
        private INotificationRoutine _notificationRoutine;
        private IMoreFreeToolsView _moreFreeToolsView;

        public MoreFreeToolsViewModel()
        {
            _dashboardViewModel = MelretroAppContainer.ResolveInstance(typeof(IDashboardViewModel)) as IDashboardViewModel;

            if (_dashboardViewModel != null)
            {
            }

            _notificationRoutine = MelretroAppContainer.ResolveInstance(typeof(INotificationRoutine)) as INotificationRoutine;
            _moreFreeToolsView = MelretroAppContainer.ResolveInstance(typeof(IMoreFreeToolsView)) as IMoreFreeToolsView;
            BeginNotificationUpdateProcess();
        }

        private void BeginNotificationUpdateProcess()
        {
            if (_notificationRoutine != null)
            {
                // The handler is attached before CheckServerDataStatus so that an update raised
                // during that call is not missed.
                _notificationRoutine.OnUpdateReceived += _notificationRoutine_OnUpdateReceived;
                _notificationRoutine.CheckServerDataStatus(DynamicServerPageKeysEnum.MoreFreeToolsPage);
            }
        }

        private void _notificationRoutine_OnUpdateReceived(bool showNotification, bool isFirstRun, MainTabs notifyTo)
        {
            // Removing the subscription here means only the first update after construction is
            // handled.
            _notificationRoutine.OnUpdateReceived -= _notificationRoutine_OnUpdateReceived;
            // All three conditions must hold: a non-first run, showNotification true, and notifyTo
            // equal to MoreFreeTools; an update aimed at another tab just ends the subscription.
            if (isFirstRun == false & showNotification == true && notifyTo == MainTabs.MoreFreeTools)
            {
                _moreFreeToolsView.ReloadPage();
            }
        }
    }
}
