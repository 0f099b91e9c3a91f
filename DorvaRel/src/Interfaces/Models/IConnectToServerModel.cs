/*
 * Contract for connecting to a server host, either with a user name and password or with the host
 * name and authentication type alone. It raises one event when connecting starts and another,
 * carrying HostInformation, when the connection completes.
 */
namespace DorvaRel.Interfaces.Models
{
    public delegate void ConnectionCompleteEventHandler(DorvaRel.Models.HostInformation hostInformation);
    public delegate void ConnectEventHandler();
    public interface IConnectToServerModel
    {
        event ConnectEventHandler OnConneting;

        event ConnectionCompleteEventHandler OnConnetionComplete;

        bool Connect(string userName, string password, string hostName, DorvaRel.Models.AuthenticationType authType);

        bool Connect(string hostName, DorvaRel.Models.AuthenticationType authType);
    }
}
