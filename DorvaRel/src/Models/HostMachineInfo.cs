using DorvaRel.ViewModels;

namespace DorvaRel.Models
{
    /// <summary>
    /// Information about a host machine for analysis
    /// </summary>
    public class HostMachineInfo
        : ViewModelBase
    {
        private string _machineName;
        private string _domain;
        
        /// <summary>
        /// FQDN of the host machine
        /// </summary>
        public string MachineName
        {
            get { return _machineName; }
            set
            {
                _machineName = value;
                NotifyPropertyChanged(nameof(MachineName));
            }
        }

        /// <summary>
        /// Domain this machine is a member of
        /// </summary>
        public string Domain
        {
            get { return _domain; }
            set
            {
                _domain = value;
                NotifyPropertyChanged(nameof(Domain));
            }
        }
    }
}
