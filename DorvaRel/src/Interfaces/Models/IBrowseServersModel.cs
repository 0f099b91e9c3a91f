/*
 * Model contract whose one method gathers information about server machines.
 */
using System.Management;
using System.Security.Principal;

namespace DorvaRel.Interfaces.Models
{
    public interface IBrowseServersModel
    {
        void GetServerMachinesInfo();
    }
}
