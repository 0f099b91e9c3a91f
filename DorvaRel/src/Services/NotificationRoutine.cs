/*
 * Checks whether a Level Up, Resources or More Free Tools page has changed since the last check.
 * CheckServerDataStatus reads the page's URL from appSettings under the key's name and derives a
 * version string from the response. It compares that string with the one stored under the key's
 * name plus "Version", then reports through OnUpdateReceived whether to show a notification. The
 * clicked flags of the tabs live on the shared HostInformation, so a new version clears that tab's
 * flag and the notification keeps showing while the flag stays false.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using DorvaRel.Exceptions;
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using DorvaRel.Models;

namespace DorvaRel.Services
{
    /// <summary>
    /// Tells whether a page of the Level Up, Resources or More Free Tools tab has new content: what
    /// identifies the page's version is kept in appSettings and compared on each check.
    /// </summary>
    public class NotificationRoutine : INotificationRoutine
    {
        /// <summary>
        /// Receives, in this order, whether to show the notification, whether no version had been
        /// stored before, and the tab the key belongs to.
        /// </summary>
        public event NotifyUpdate OnUpdateReceived;

        /// <summary>
        /// Asks for the page configured under the key's name and raises OnUpdateReceived; a page that
        /// can't be read raises nothing.
        /// </summary>
        public void CheckServerDataStatus(DynamicServerPageKeysEnum key)
        {
            TracerX.Logger log = MelretroAppContainer.ResolveInstance<TracerX.Logger>();
            log.Info("Enter Check Server Data Status for " + key);
            try
            {
                // The URL is configured under the enum member's name, such as LevelUpPage; a page
                // that can't be fetched throws here and skips everything up to the catch.
                string version = ReadPageVersion(Utility.ReadFromConfig(key.ToString()));
                string versionKey = key + "Version";
                string savedVersion = Utility.ReadFromConfig(versionKey);
                bool isFirstRun = string.IsNullOrEmpty(savedVersion);
                // A first run also counts as a change, since the fetched version is never empty
                // while the stored one is.
                bool isChanged = version != savedVersion;
                HostInformation host = MelretroAppContainer.ResolveInstance<HostInformation>();
                if (isChanged)
                {
                    // Storing the version first means the next check finds no change, and clearing
                    // the flag keeps the notification showing after that until the flag is set
                    // again.
                    Utility.WriteToConfig(versionKey, version);
                    ClearClicked(host, key);
                }
                // Example: the same version with IsLevelUpClicked false gives true, the same
                // version with it true gives false, and a changed version gives true whatever the
                // flag.
                bool showNotification = isChanged || !IsClicked(host, key);
                OnUpdateReceived?.Invoke(showNotification, isFirstRun, ToTab(key));
            }
            catch (Exception ex)
            {
                new NotificationRoutineException($"Failed to check {key} for new content. {ex.Message}", ex);
            }
            log.Info("Exit Check Server Data Status for " + key);
        }

        /// <summary>
        /// The page's Last-Modified header, else a hash of its body
        /// </summary>
        private static string ReadPageVersion(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                string lastModified = response.Headers[HttpResponseHeader.LastModified];
                // When the header is present the body is never read, so two fetches of an
                // unchanged page give the same string as long as the server reports the same date.
                if (!string.IsNullOrEmpty(lastModified))
                    return lastModified;
                using (Stream body = response.GetResponseStream())
                using (SHA256 sha = SHA256.Create())
                {
                    // Without the header, the SHA-256 of the whole body is the version, so a
                    // change of any byte counts as new content.
                    return Convert.ToBase64String(sha.ComputeHash(body));
                }
            }
        }

        private static bool IsClicked(HostInformation host, DynamicServerPageKeysEnum key)
        {
            // Any key other than LevelUpPage and ResourcesPage falls to More Free Tools, here and
            // in ClearClicked and ToTab alike.
            switch (key)
            {
                case DynamicServerPageKeysEnum.LevelUpPage:
                    return host.IsLevelUpClicked;
                case DynamicServerPageKeysEnum.ResourcesPage:
                    return host.IsResourceesClicked;
                default:
                    return host.IsMoreFreeToolsClicked;
            }
        }

        private static void ClearClicked(HostInformation host, DynamicServerPageKeysEnum key)
        {
            switch (key)
            {
                case DynamicServerPageKeysEnum.LevelUpPage:
                    host.IsLevelUpClicked = false;
                    break;
                case DynamicServerPageKeysEnum.ResourcesPage:
                    host.IsResourceesClicked = false;
                    break;
                default:
                    host.IsMoreFreeToolsClicked = false;
                    break;
            }
        }

        private static MainTabs ToTab(DynamicServerPageKeysEnum key)
        {
            switch (key)
            {
                case DynamicServerPageKeysEnum.LevelUpPage:
                    return MainTabs.LevelUp;
                case DynamicServerPageKeysEnum.ResourcesPage:
                    return MainTabs.Resources;
                default:
                    return MainTabs.MoreFreeTools;
            }
        }
    }
}
