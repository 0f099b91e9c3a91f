using System.Security;
using System.Xml.Serialization;

namespace DorvaRel.Models
{
    /// <summary>
    /// How to reach one server. Saved with XmlSerializer: the password itself never is, only its
    /// encrypted bytes in EncryptedString.
    /// </summary>
    public class ConnectionInfo
    {
        public string ServerName { get; set; }

        public string UserName { get; set; }

        [XmlIgnore]
        public SecureString Password { get; set; }

        /// <summary>
        /// CryptoHelper.Encrypt's bytes of a remembered password
        /// </summary>
        public byte[] EncryptedString { get; set; }

        public AuthenticationType AuthType { get; set; }

        public bool RememberMe { get; set; }

        public bool IsAutoConnected { get; set; }
    }
}
