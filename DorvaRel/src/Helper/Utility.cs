/*
 * Static helpers used across the app for several jobs: reading and writing appSettings in the
 * executable's config, saving and loading objects as XML files, reading SQL scripts embedded in
 * the assembly, IPv4 lookup, parsing and validation, and exporting lists to the clipboard as
 * tab-separated text. Most methods resolve the TracerX logger from MelretroAppContainer on each
 * call. They log failures and swallow them, so callers get an empty string, null or a default
 * value instead of an exception. The IP helpers turn dotted text into a 32-bit value held in a
 * long (Parse, IPToLong) and turn it back (GetOctet, LongToIP).
 */
using DorvaRel.Common;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using DorvaRel.ViewModels;
using DorvaRel.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace DorvaRel.Helper
{
    public static class Utility
    {

        /// <summary>
        /// Backing field for TracerXLogger, filled on first access.
        /// </summary>
        private static TracerX.Logger _logger;
        public static TracerX.Logger TracerXLogger
        {
            get
            {
                // The logger is resolved and cached on first use; if the container returns null,
                // the next access tries again because ?? sees null once more.
                return _logger ?? (_logger = MelretroAppContainer.ResolveInstance<TracerX.Logger>());
            }
        }


        /// <summary>
        /// Adds the key when absent or overwrites its value, then saves only modified sections of
        /// the executable's config. Configuration errors are logged and dropped, so the caller
        /// cannot tell that a write failed.
        /// </summary>
        public static void WriteToConfig(string key, string value)
        {
            TracerX.Logger log = MelretroAppContainer.ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;
            try
            {
                System.Configuration.Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                System.Configuration.KeyValueConfigurationCollection appSettingCollection = configuration.AppSettings.Settings;

                if (appSettingCollection[key] == null)
                {
                    appSettingCollection.Add(key, value);
                }
                else
                {
                    appSettingCollection[key].Value = value;
                }

                configuration.Save(System.Configuration.ConfigurationSaveMode.Modified);
                // ConfigurationManager caches appSettings; refreshing the section makes later
                // reads, such as ReadFromConfig, see the value just saved instead of the old one.
                System.Configuration.ConfigurationManager.RefreshSection(configuration.AppSettings.SectionInformation.Name);
            }
            catch (System.Configuration.ConfigurationErrorsException ex)
            {
                log.Error(ex.Message, ex.StackTrace);
                return;
            }
        }

        /// <summary>
        /// Scans appSettings keys with a case-sensitive comparison and logs the key and value it
        /// finds. It returns string.Empty when the key is missing or appSettings has no entries.
        /// keyToFetch must not be null whenever appSettings has entries, because Equals is called
        /// on it.
        /// </summary>
        public static string ReadFromConfig(string keyToFetch)
        {
            string keyValue = string.Empty;
            TracerX.Logger log = MelretroAppContainer.ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;

            if (System.Configuration.ConfigurationManager.AppSettings.Count > 0)
            {
                foreach (string key in System.Configuration.ConfigurationManager.AppSettings)
                {
                    if (keyToFetch.Equals(key))
                    {
                        keyValue = System.Configuration.ConfigurationManager.AppSettings[key];
                        log.Info("ReadConfig - Key: {0}, Value: {1}", key, keyValue);

                        break;
                    }
                }
            }
            else
            {
                log.Info("No data in AppSettings for Key = " + keyToFetch);
            }
            return keyValue;
        }

        /// <summary>
        /// Load Browse server view and view model if required and return the instance 
        /// </summary>
        public static IBrowseServers GetBrowseServer()
        {
            // Both registrations are replaced on every call, so afterwards the container resolves
            // the new view model and the window returned here.
            if (MelretroAppContainer.ResolveInstance(typeof(IBrowseServersViewModel)) != null)
            {
                MelretroAppContainer.Context.Remove(typeof(IBrowseServersViewModel));
            }
            // The view model is registered before the window is built, so anything that resolves
            // IBrowseServersViewModel while the window is being constructed gets the new instance.
            MelretroAppContainer.Context.Add(typeof(IBrowseServersViewModel), new BrowseServersViewModel());

            if (MelretroAppContainer.ResolveInstance(typeof(IBrowseServers)) != null)
            {
                MelretroAppContainer.Context.Remove(typeof(IBrowseServers));
            }
            BrowseServersWindow bs = new BrowseServersWindow();
            MelretroAppContainer.Context.Add(typeof(IBrowseServers), bs);

            return bs;

        }


        /// <summary>
        /// Combines folder and file name, then writes through the single-path overload below.
        /// </summary>
        public static void SaveData<T>(string filePath, string fileName, T objectToBeSerialized)
        {
            string fullFileName = System.IO.Path.Combine(filePath, fileName);
            SaveData<T>(fullFileName, objectToBeSerialized);
        }

        /// <summary>
        /// Serializes T with XmlSerializer under an empty default namespace and replaces any
        /// existing file. T needs a public parameterless constructor and public members. Any
        /// exception, for example a missing folder, is logged and swallowed.
        /// </summary>
        public static void SaveData<T>(string fullFileName, T objectToBeSerialized)
        {
            TracerX.Logger log = MelretroAppContainer.ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;
            try
            {

                XmlSerializer xmlSerializerObject = new XmlSerializer(typeof(T), string.Empty);

                // Create the XmlWriter object and write some content.
                using (XmlWriter writer = XmlWriter.Create(fullFileName))
                {
                    xmlSerializerObject.Serialize(writer, objectToBeSerialized);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        public static T LoadData<T>(string filePath, string fileName) where T : class
        {
            string fullFilePath = System.IO.Path.Combine(filePath, fileName);

            return LoadData<T>(fullFilePath);
        }


        /// <summary>
        /// Returns null, the default for class T, when the file is missing or unreadable or its XML
        /// does not match T. The error is logged, so callers must check for null.
        /// </summary>
        public static T LoadData<T>(string fullFilePath) where T : class
        {
            T objectToReturn = default(T);
            TracerX.Logger log = MelretroAppContainer.ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;
            try
            {
                XmlSerializer xmlSerializerObject = new XmlSerializer(typeof(T), string.Empty);


                //Create the XmlStream object and read some content. 
                using (XmlReader reader = XmlReader.Create(fullFilePath))
                {
                    objectToReturn = xmlSerializerObject.Deserialize(reader) as T;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
            return objectToReturn;
        }

        /// <summary>
        /// Reads a script embedded in this assembly under the DorvaRel.SQLQueries prefix; for
        /// example, resourcePath "Foo.sql" reads resource "DorvaRel.SQLQueries.Foo.sql". An unknown
        /// name makes GetManifestResourceStream return null, StreamReader then throws, and the
        /// method returns null, as it does for any other read failure.
        /// </summary>
        public static string ReadResourceFile(String resourcePath)
        {
            try
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

                using (Stream stream = assembly.GetManifestResourceStream($"DorvaRel.SQLQueries.{resourcePath}"))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves ipAddress back to a host name. If GetHostEntry throws or yields an empty name,
        /// it retries with Dns.GetHostByAddress, whose exceptions are not caught and reach the
        /// caller.
        /// </summary>
        public static string GetHostFromIP(string ipAddress)
        {
            String name = "";
            try
            {
                name = Dns.GetHostEntry(ipAddress).HostName;
            }
            catch
            {
                name = "";
            }
            if (name == "")
            {
                name = Dns.GetHostByAddress(ipAddress).HostName;
            }
            return name;
        }

        public static string GetIP4AddressString()
        {
            return GetIP4AddressString(null);
        }

        /// <summary>
        /// Throws NullReferenceException when the host has no IPv4 address, because GetIP4Address
        /// then returns null; GetLocalIP and GetLocalSubnet turn that into error text.
        /// </summary>
        public static string GetIP4AddressString(string host)
        {
            IPAddress ipaddress = GetIP4Address(host);
            return ipaddress.ToString();
        }

        public static IPAddress GetIP4Address()
        {
            return GetIP4Address(null);
        }

        /// <summary>
        /// Returns the first IPv4 address of host, or of the local machine when host is null or
        /// empty, and null when there is none.
        /// </summary>
        public static IPAddress GetIP4Address(string host)
        {
            IPAddress ipaddress = null;
            if (string.IsNullOrEmpty(host)) host = Dns.GetHostName();
            foreach (IPAddress ip in Dns.GetHostAddresses(host))
            {
                // Comparing the enum name picks AddressFamily.InterNetwork only, so IPv6 addresses
                // (InterNetworkV6) are skipped.
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    ipaddress = ip;
                    break;
                }
            }
            return ipaddress;
        }

        internal static void WriteDebug(string message)
        {
            TracerXLogger.Debug(message);
        }

        public static void WriteDebug(string ip, string debugInfo)
        {
            WriteDebug($"IP: {ip}  Details: {debugInfo}");
        }

        /// <summary>
        /// Always returns a string: any lookup failure becomes "Error - " followed by the exception
        /// message, so callers test the text instead of catching.
        /// </summary>
        public static string GetLocalIP()
        {
            string LocalIP = string.Empty;
            try
            {
                LocalIP = GetIP4AddressString();
                if (LocalIP.Length <= 0)
                {
                    throw new Exception("Failed to get local IP address.");
                }
            }
            catch (Exception ex)
            {
                LocalIP = $"Error - {ex.Message}";
            }
            return LocalIP;
        }

        public static string GetLocalSubnet()
        {
            string LocalSubnet = string.Empty;

            try
            {
                LocalSubnet = GetIP4AddressString();
                if (LocalSubnet.Length <= 0)
                {
                    throw new Exception("Failed to get local subnet address.");
                }
                else
                {
                    string firstAddress = $"{LocalSubnet.Substring(0, LocalSubnet.LastIndexOf(".") + 1)}1"; // Get first 3 octets of local address and add .1 to end
                    string lastAddress = $"{LocalSubnet.Substring(0, LocalSubnet.LastIndexOf(".") + 1)}254"; // Get first 3 octets of local address and add .254 to end
                    LocalSubnet = $"{firstAddress} - {lastAddress}";
                }
            }
            catch (Exception ex)
            {
                LocalSubnet = $"Error - {ex.Message}";
            }
            return LocalSubnet;
        }

        public static bool ValidateIPAddress(string ipAddress)
        {
            String[] IPBlocks = ipAddress.Split('.');
            bool Valid;
            for (int i = 0; i < IPBlocks.Length; i++)     // trim any spaces user put in adddress
                IPBlocks[i] = IPBlocks[i].Trim();

            Valid = IPBlocks.Length == 4; // if number of octets isn't 4 then it's not valid
            // Valid in the loop condition stops checking at the first bad octet; the length test
            // above ensures indexes 0..3 exist.
            for (int i = 0; Valid && (i < 4); i++)
            {
                try
                {
                    if (IPBlocks[i].Length == 0)
                    {
                        Valid = false;
                    }
                    else
                    {
                        int iOctet = Convert.ToInt32(IPBlocks[i]);
                        if ((iOctet < 0) || (iOctet > 255)) // make sure octet is between o and 255
                            Valid = false;
                    }
                }
                catch
                {
                    Valid = false;
                }
            }

            return Valid;
        }

        /// <summary>
        /// Calls Parse only for its exceptions, so the result is true just for four groups of 1 to
        /// 3 digits, each 0..255. Unlike ValidateIPAddress, no spaces are allowed. A null argument
        /// makes Regex.Match throw ArgumentNullException, which is not caught here.
        /// </summary>
        public static bool IsValid(String sIP)
        {
            try
            {
                Parse(sIP);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        public static long Parse(
            String sIPAddress)
        {
            String RegexPattern = @"^(\d{1,3})\.(\d{1,3})\.(\d{1,3})\.(\d{1,3})$";
            Match Result = Regex.Match(sIPAddress, RegexPattern);
            long lIPAddress = 0;
            long Octet1 = 0;
            long Octet2 = 0;
            long Octet3 = 0;
            long Octet4 = 0;

            if (Result.Success)
            {
                try
                {
                    Octet1 = Convert.ToInt64(Result.Groups[1].ToString());
                    Octet2 = Convert.ToInt64(Result.Groups[2].ToString());
                    Octet3 = Convert.ToInt64(Result.Groups[3].ToString());
                    Octet4 = Convert.ToInt64(Result.Groups[4].ToString());
                }
                catch (FormatException FE)
                {
                    throw FE;
                }
                catch (OverflowException oe)
                {
                    throw oe;
                }
                catch
                {
                }

                // The pattern admits only digits, so in practice only the upper bound can fail;
                // "999" matches the pattern and is rejected here.
                if ((Octet1 < 0 || Octet1 > 255) ||
                    (Octet2 < 0 || Octet2 > 255) ||
                    (Octet3 < 0 || Octet3 > 255) ||
                    (Octet4 < 0 || Octet4 > 255))
                {
                    throw new OverflowException("Invalid Octet range for " + sIPAddress);
                }
                else
                {
                    // The octets are longs, so the shifts run in 64 bits and 192<<24 stays
                    // positive instead of wrapping into a negative int.
                    lIPAddress = (Octet1 << 24) + (Octet2 << 16) + (Octet3 << 8) + Octet4;
                }
                return lIPAddress;
            }
            else
                throw new FormatException("Invalid IPAddress: " + sIPAddress);
        }

        public static bool ValidateSameSubnet(string startingIp, string endingIp)
        {
            String[] firstIpBlocks = startingIp.Split('.');
            String[] secondIpBlocks = endingIp.Split('.');
            for (int i = 0; i < firstIpBlocks.Length; i++)     // trim any spaces user put in adddress
                firstIpBlocks[i] = firstIpBlocks[i].Trim();

            for (int i = 0; i < secondIpBlocks.Length; i++)     // trim any spaces user put in adddress
                secondIpBlocks[i] = secondIpBlocks[i].Trim();

            // if number of octets isn't 4 then it's not valid
            if (firstIpBlocks.Length != 4 || secondIpBlocks.Length != 4)
                return false;


            var sameSubnet = true;
            for (var i = 0; i < 3; i++)
            {
                if (firstIpBlocks[i] != secondIpBlocks[i])
                {
                    sameSubnet = false;
                    break;
                }
            }

            return sameSubnet;
        }

        /// <summary>
        /// Extracts octet nOctet, where 0 is the most significant, by masking and shifting. For
        /// 3232235786 and nOctet 1, the mask is 0xff&lt;&lt;16 and the result is 168. For nOctet 0,
        /// the int mask is negative and sign-extends to a long, which still yields the top octet
        /// for values below 2^32. nOctet outside 0..3 throws ArgumentException.
        /// </summary>
        public static int GetOctet(long lIP, int nOctet)
        {
            if (nOctet < 0 || nOctet > 3)
                throw new ArgumentException("Octet out of range, only valid from 1-4");

            int nOctetVal = (int)((lIP & (0xff << (3 - nOctet) * 8)) >> (3 - nOctet) * 8);
            return nOctetVal;
        }

        public static String LongToIP(long lIP)
        {
            return GetOctet(lIP, 0) + "."
                    + GetOctet(lIP, 1) + "."
                    + GetOctet(lIP, 2) + "."
                    + GetOctet(lIP, 3);
        }

        public static long IPToLong(
          String sIPAddress)
        {
            String RegexPattern = @"^(\d{1,3})\.(\d{1,3})\.(\d{1,3})\.(\d{1,3})$";
            Match Result = Regex.Match(sIPAddress, RegexPattern);
            long lIPAddress = 0;
            long Octet1 = 0;
            long Octet2 = 0;
            long Octet3 = 0;
            long Octet4 = 0;

            if (Result.Success)
            {
                try
                {
                    Octet1 = Convert.ToInt64(Result.Groups[1].ToString());
                    Octet2 = Convert.ToInt64(Result.Groups[2].ToString());
                    Octet3 = Convert.ToInt64(Result.Groups[3].ToString());
                    Octet4 = Convert.ToInt64(Result.Groups[4].ToString());
                }
                catch (FormatException FE)
                {
                    throw FE;
                }
                catch (OverflowException oe)
                {
                    throw oe;
                }
                catch
                {
                }

                if ((Octet1 < 0 || Octet1 > 255) ||
                    (Octet2 < 0 || Octet2 > 255) ||
                    (Octet3 < 0 || Octet3 > 255) ||
                    (Octet4 < 0 || Octet4 > 255))
                {
                    throw new OverflowException("Invalid Octet range for " + sIPAddress);
                }
                else
                {
                    lIPAddress = (Octet1 << 24) + (Octet2 << 16) + (Octet3 << 8) + Octet4;
                }
                return lIPAddress;
            }
            else
                throw new FormatException("Invalid IPAddress: " + sIPAddress);
        }


        /// <summary>
        /// Builds tab-separated text, a header row and then one row per item, and puts it on the
        /// WPF clipboard, which needs an STA thread. The header lists every public property of T
        /// not named in filterProperties, in GetProperties order, renamed by RenameHeaders. Each
        /// data row lists values in requiredPropertiesOrder order, so columns only line up when
        /// that array names the same unfiltered properties in the header's order. A name that is
        /// filtered out or absent makes First throw InvalidOperationException.
        /// </summary>
        internal static void CopyToClipboard<T>(IEnumerable<T> list, string[] requiredPropertiesOrder, string[] filterProperties = null) where T : class
        {
            var copyToClipBoard = new StringBuilder();
            var filteredElements = new List<System.Reflection.PropertyInfo>();

            var properties = typeof(T).GetProperties();
            foreach (var property in properties)
            {
                if (filterProperties != null && filterProperties.Any(x => x == property.Name))
                    continue;

                filteredElements.Add(property);
                // A tab goes before every header except the first.
                if (copyToClipBoard.Length > 0)
                {
                    copyToClipBoard.Append("\t");
                }
                RenameHeaders(copyToClipBoard, property.Name);
            }

            copyToClipBoard.Append("\r\n");

            foreach (var item in list)
            {
                // The flag starts false so the first cell of a row gets no leading tab; after that
                // cell it is true, and every later cell is preceded by a tab.
                var firstElement = false;
                foreach (var validPropertyName in requiredPropertiesOrder)
                {
                    if (firstElement)
                    {
                        copyToClipBoard.Append("\t");
                    }
                    else
                    {
                        firstElement = !firstElement;
                    }

                    var objectToCopy = filteredElements.First(x => x.Name == validPropertyName).GetValue(item);

                    // A null value leaves an empty cell; other values are written through
                    // ToString.
                    if (objectToCopy != null)
                    {
                        copyToClipBoard.Append(objectToCopy);
                    }
                }
                copyToClipBoard.Append("\r\n");
            }

            if (copyToClipBoard.Length > 0)
                System.Windows.Clipboard.SetText(copyToClipBoard.ToString());
        }


        /// <summary>
        /// Maps known property names to readable column headers; any other name is written
        /// unchanged.
        /// </summary>
        private static void RenameHeaders(StringBuilder copyToClipBoardBuilder, string property)
        {
            switch (property)
            {
                case "ServerName":
                    copyToClipBoardBuilder.Append("SQL Server");
                    break;
                case "ServerIP":
                    copyToClipBoardBuilder.Append("IP");
                    break;
                case "CurrentVersion":
                    copyToClipBoardBuilder.Append("Current Version");
                    break;
                case "LatestVersion":
                    copyToClipBoardBuilder.Append("Latest Version");
                    break;
                case "ProbeType":
                    copyToClipBoardBuilder.Append("Detected by Probes");
                    break;
                case "IsClustered":
                    copyToClipBoardBuilder.Append("Clustered");
                    break;

                case "Title":
                    copyToClipBoardBuilder.Append("Description");
                    break;
                case "Url":
                    copyToClipBoardBuilder.Append("KB Address");
                    break;

                case "Status":
                    copyToClipBoardBuilder.Append("Support Status");
                    break;

                default:
                    copyToClipBoardBuilder.Append(property);
                    break;
            }
        }
    }
}
