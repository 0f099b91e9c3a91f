/*
 * Holds the host's connection settings and UI flags in a shape XmlSerializer can handle;
 * properties marked XmlIgnore are runtime state that is left out of the XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorvaRel.Models
{
    [Serializable]
    public class HostInformation
    {
         /// <summary>
         /// Server and user names start empty and the server list starts empty, so neither is null;
         /// ConnectionParametersList stays null until it is set.
         /// </summary>
         public HostInformation()
        {
            ConnectionParameters = new ConnectionInfo() { ServerName = string.Empty, UserName = string.Empty };
            ConnectedServers = new List<string>();
        }

        [XmlIgnore]
        public bool Is2016 { get; set; }
        [XmlIgnore]
        public ConnectionStatus Status { get; set; }
        public ConnectionInfo ConnectionParameters { get; set; }
        [XmlIgnore]
        public bool IsAutoConnected { get; set; }
        
        public List<string> ConnectedServers { get; set; }
        public List<ConnectionInfo> ConnectionParametersList { get; set; }

        /// <summary>
        /// Not serialized; DashboardModel reads it for every connection it builds.
        /// </summary>
        [XmlIgnore]
        public ConnectionInfo LastConnectedServer { get; set; }

        public bool IsLevelUpClicked { get; set; }
        public bool IsResourceesClicked { get; set; }
        public bool IsMoreFreeToolsClicked { get; set; }
    }
}
