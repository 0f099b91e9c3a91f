/*
 * Contract for checking the status of server data for one page key, with OnUpdateReceived raised
 * to announce an update.
 */
namespace DorvaRel.Interfaces.Models
{
    public interface INotificationRoutine
    {

        event NotifyUpdate OnUpdateReceived;

        void CheckServerDataStatus(DorvaRel.Models.DynamicServerPageKeysEnum key);
    }
}
