/*
 * Shared names and locations: relative folders for logs and settings, the settings and
 * version-list file names, download addresses for the version list, and display texts for missing
 * versions.
 */
using System;

namespace DorvaRel.Common
{
    public static class MelretroConstants
    {
        public const string LogsFolder = "Melretro\\SQL Query Store Optimizer\\Logs";

        public const string SettingFolder = "Melretro\\SQL Query Store Optimizer\\";

        public const string SettingFile = "AppSetting.xml";

        public const string SQLServerVersionFile = "SQLServerVersions.xml";

        /// <summary>
        /// The only mutable member here, a static field shared by every reader; it holds
        /// DateTime.MinValue until assigned.
        /// </summary>
        public static DateTime SqlServerVersionDate;

        public const string TempSQLServerVersionFile = "Temp_SQLServerVersions.xml";



        public const string BuildListURL = "http://downloads.example/sqlvs/SQLServerVersions.xml";
        public const string ManualDownloadURL = "http://downloads.example/SQLvs/";

        public const string NA = "N/A";

        public const string ConnectToGetVersion = "Connect to get Version";

    }
}
