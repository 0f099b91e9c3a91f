/*
 * Runs the installer custom actions against files and registry values that the constructor
 * prepares in a unique temporary folder. Results are read from the session log and from a file
 * written by a shell script named regasm.exe. Each SetValue call records how to put its value
 * back, and Dispose replays those records newest first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The custom actions as Windows Installer calls them. Under Mono the registry is kept in files,
    /// so RegisterCOMInterop's whole path runs; every registry value a test sets is put back.
    /// </summary>
    public class CustomActionsTests : IDisposable
    {
        private const string NetFrameworkKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        private const string AppKey = @"SOFTWARE\MELRETRO\MELRETRO SQL QUERY STORE OPTIMIZER";

        private readonly List<Action> _restore = new List<Action>();
        private readonly string _folder = Path.Combine(TestEnvironment.Folder, Guid.NewGuid().ToString("N"));
        private readonly Session _session = new Session();

        public CustomActionsTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "app"));
            string regasm = Path.Combine(_folder, "regasm.exe");
            // The script writes its first two arguments, joined by '|', to regasm-arguments.txt in
            // its own folder, so a test can read back how regasm was called. chmod makes the
            // script executable.
            File.WriteAllText(regasm, "#!/bin/sh\nprintf '%s|%s' \"$1\" \"$2\" > \"$(dirname \"$0\")/regasm-arguments.txt\"\n");
            Process.Start("chmod", $"+x \"{regasm}\"").WaitForExit();
            SetValue(Registry.CurrentUser, AppKey, "APPPATH", Path.Combine(_folder, "app", "QueryStoreOptimizer.exe"));
            // InstallPath points at the folder holding the script. The register test expects the
            // add-in path inside the folder of APPPATH.
            SetValue(Registry.LocalMachine, NetFrameworkKey, "InstallPath", _folder);
        }

        public void Dispose()
        {
            // Replaying newest first means a value set twice gets its earliest saved state back
            // last. For example, setting Install to 0 and then to null restores 0 first and then
            // the original.
            _restore.Reverse();
            _restore.ForEach(restore => restore());
        }

        private string RegasmArguments => Path.Combine(_folder, "regasm-arguments.txt");

        private void SetValue(RegistryKey root, string path, string name, object value)
        {
            RegistryKey existing = root.OpenSubKey(path);
            // A key that was missing is removed whole on restore, along with any values set in it
            // later. DeleteSubKeyTree with false does not throw if the key is already gone.
            if (existing == null)
                _restore.Add(() => root.DeleteSubKeyTree(path, false));
            else
            {
                object old = existing.GetValue(name);
                _restore.Add(() =>
                {
                    using (RegistryKey key = root.CreateSubKey(path))
                    {
                        // A null old value means the value was absent, so restoring deletes it
                        // instead of writing null.
                        if (old == null)
                            key.DeleteValue(name, false);
                        else
                            key.SetValue(name, old);
                    }
                });
                existing.Dispose();
            }
            using (RegistryKey key = root.CreateSubKey(path))
            {
                // Null deletes the value, which is how a test makes Install absent.
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }

        [Fact]
        public void RemoveAppFolderLogsItsStart()
        {
            Assert.Equal(ActionResult.Success, SyneTo.CustomActions.RemoveAppFolder(_session));
            Assert.Equal(new[] { "Begin RemoveAppFolder custom action" }, _session.LogLines);
        }

        [Fact]
        public void RegisterCOMInteropRunsRegasmOnTheAddin()
        {
            SetValue(Registry.LocalMachine, NetFrameworkKey, "Install", 1);

            Assert.Equal(ActionResult.Success, LanvaDex.CustomActions.RegisterCOMInterop(_session));

            string addin = Path.Combine(_folder, "app", "MelretroSSMSSQLQueryStoreOptimizerAddin.dll");
            Assert.Equal(addin + "|/codebase", File.ReadAllText(RegasmArguments));
            Assert.Equal(new[] { "Begin Register for COM Interop", "Exit Register for COM Interop successfully." }, _session.LogLines);
        }

        [Fact]
        public void RegisterCOMInteropNeedsTheFrameworkInstalled()
        {
            // Install set to 0 and Install absent both still return Success but never run the
            // script. Only the absent case is checked for a failure line as the last log entry.
            SetValue(Registry.LocalMachine, NetFrameworkKey, "Install", 0);
            Assert.Equal(ActionResult.Success, LanvaDex.CustomActions.RegisterCOMInterop(_session));
            Assert.False(File.Exists(RegasmArguments));

            SetValue(Registry.LocalMachine, NetFrameworkKey, "Install", null);
            Assert.Equal(ActionResult.Success, LanvaDex.CustomActions.RegisterCOMInterop(_session));
            Assert.False(File.Exists(RegasmArguments));
            Assert.StartsWith("Failed to Register for COM Interop due to ", _session.LogLines[_session.LogLines.Count - 1]);
        }
    }
}
