/*
 * A Windows Installer custom action that registers an add-in DLL for COM interop by running regasm
 * with /codebase. It finds regasm in the .NET Framework 4 folder read from the 32-bit machine
 * registry, and finds the add-in's folder from an APPPATH value under the current user's registry.
 * If either lookup finds nothing, registration is skipped. Exceptions are logged, and the action
 * reports success either way.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;

namespace LanvaDex
{
	public class CustomActions
    {
        [CustomAction]
        public static ActionResult RegisterCOMInterop(Session session)
        {            
            session.Log("Begin Register for COM Interop");

		    try
            {
				// Check .Net Installation Path
				var regasmPath = GetRegasmPathFromRegistry();
				// An empty result from the lookup gives plain "regasm.exe", which File.Exists
				// checks against the current directory.
				regasmPath = Path.Combine(regasmPath, "regasm.exe");
				
				if (File.Exists(regasmPath))
				{
					var appPath = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\MELRETRO\MELRETRO SQL QUERY STORE OPTIMIZER", "APPPATH", string.Empty).ToString();
					if (!string.IsNullOrEmpty(appPath))
					{
						// Removes the file name so only the folder remains, e.g. "C:\App\tool.exe"
						// becomes "C:\App\".
						appPath = appPath.Replace(Path.GetFileName(appPath), string.Empty);
						
						string AddinPath = Path.Combine (appPath ,"MelretroSSMSSQLQueryStoreOptimizerAddin.dll");

						// Execute DLL Registration
						var procInfo = new ProcessStartInfo()
						{
							Arguments = string.Format("\"{0}\" /codebase", AddinPath),
							FileName = regasmPath,
							CreateNoWindow = true,
							UseShellExecute = false,
							RedirectStandardOutput = true
						};

						using (var registerDllProc = new Process
						{
							StartInfo = procInfo
						})
						{
							registerDllProc.Start();
							// Waits up to 5000 ms. Output is read afterwards, and no exit code is
							// checked.
							registerDllProc.WaitForExit(5000);
							registerDllProc.StandardOutput.ReadToEnd();
							registerDllProc.Close();
						}
					}	
				}
				session.Log("Exit Register for COM Interop successfully.");
			}
            catch(Exception exe)
            {
                session.Log(string.Format("Failed to Register for COM Interop due to {0}", exe.Message));
            }            
			// Returned even after a caught failure, so the install is never stopped by this step.
			return ActionResult.Success;
        }

        private static string GetRegasmPathFromRegistry()
        {
            string regasmPath = string.Empty;
            string installed = string.Empty;
            using (var subkey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32)
                .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {

                if (subkey != null)
                {
                    installed = subkey.GetValue("Install").ToString();
                    regasmPath = subkey.GetValue("InstallPath").ToString();
                }
            }

            // The path is returned only when the Install value is "1"; otherwise the result is
            // empty.
            if (installed == "1")
                return regasmPath;
            else
                return string.Empty;
        }
              
    }   
}
