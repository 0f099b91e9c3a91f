/*
 * Supplies a Windows Installer custom action that writes a start message to the session log, plus
 * a path helper under the user's local application data folder.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using System.IO;


namespace SyneTo
{
	public class CustomActions
	{
		private static string ProfilesFolder
		{
			get
			{
				// The Create option only ensures the base local application data folder exists,
				// not the subfolder joined onto it.
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), @"Melretro\SQL Inventory Check");
			}
		}

        
		[CustomAction]
		public static ActionResult RemoveAppFolder(Session session)
		{
			try
			{
				session.Log("Begin RemoveAppFolder custom action");
			}
			catch (Exception e)
			{
				session.Log(string.Format("Failed RemoveAppFolder custom action due to {0}", e.Message));
			}
			// Success is returned even when logging throws, so this action never fails the
			// install.
			return ActionResult.Success;
		}
	}
}
