/*
 * Declares a callback carrying two notification flags and the main tab to notify.
 */
namespace DorvaRel.Interfaces.Models
{
    using DorvaRel.Models;

    public delegate void NotifyUpdate(bool showNotification, bool isFirstRun, MainTabs notifyTo);
}
