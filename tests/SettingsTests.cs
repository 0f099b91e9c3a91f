/*
 * Round-trips HostInformation through MelretroAppContainer's save and load in a settings folder
 * under a unique XDG_DATA_HOME. The tests check what is written and what comes back, including for
 * a missing file and a broken one.
 */
using System;
using System.IO;
using DorvaRel.Common;
using DorvaRel.Helper;
using DorvaRel.Models;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The settings that the container saves on exit and loads on the next start, in a temporary
    /// local application data folder
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public SettingsTests()
        {
            TestEnvironment.Reset();
            // A new folder per test means no settings file exists at the start. Dispose puts the
            // earlier value back, or removes the variable if it was unset.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TestEnvironment.Folder, Guid.NewGuid().ToString("N")));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        }

        [Fact]
        public void SavedSettingsLoadOnTheNextStart()
        {
            var host = new HostInformation { IsLevelUpClicked = true };
            host.ConnectedServers.Add("SQL01");
            host.ConnectionParametersList = new System.Collections.Generic.List<ConnectionInfo>
            {
                new ConnectionInfo { ServerName = "SQL01", UserName = "sa", Password = "Pa55word".ConvertToSecureString(), AuthType = AuthenticationType.SQLServer, RememberMe = true, IsAutoConnected = true },
                new ConnectionInfo { ServerName = "SQL02", UserName = "sa", Password = "forgotten".ConvertToSecureString(), AuthType = AuthenticationType.SQLServer }
            };

            MelretroAppContainer.SaveHostInformation(host);
            string saved = File.ReadAllText(Path.Combine(MelretroAppContainer.SettingsFolder, MelretroConstants.SettingFile));
            HostInformation loaded = MelretroAppContainer.LoadHostInformation();

            // Neither password appears as plain text in the file. Only the remembered connection
            // gets its password back, while the other loads with none.
            Assert.DoesNotContain("Pa55word", saved);
            Assert.DoesNotContain("forgotten", saved);
            Assert.Equal(new[] { "SQL01" }, loaded.ConnectedServers);
            Assert.True(loaded.IsLevelUpClicked);
            Assert.False(loaded.IsResourceesClicked);
            Assert.Equal("Pa55word", loaded.ConnectionParametersList[0].Password.ConvertToUnsecureString());
            Assert.True(loaded.ConnectionParametersList[0].IsAutoConnected);
            Assert.Null(loaded.ConnectionParametersList[1].Password);
        }

        [Fact]
        public void MissingOrUnreadableSettingsGiveFreshOnes()
        {
            Assert.Empty(MelretroAppContainer.LoadHostInformation().ConnectedServers);

            Directory.CreateDirectory(MelretroAppContainer.SettingsFolder);
            // The unclosed XML cannot be read, so loading falls back to a new HostInformation with
            // an empty server list and no connection list, as it does when no file exists.
            File.WriteAllText(Path.Combine(MelretroAppContainer.SettingsFolder, MelretroConstants.SettingFile), "<HostInformation><ConnectedServers>");
            HostInformation loaded = MelretroAppContainer.LoadHostInformation();

            Assert.Empty(loaded.ConnectedServers);
            Assert.Null(loaded.ConnectionParametersList);
        }
    }
}
