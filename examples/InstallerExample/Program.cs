/*
 * Does Windows Installer's part for the two custom actions: creates a session, calls each action
 * with it, and prints what each returned and what each logged.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;

namespace InstallerExample
{
    public static class Program
    {
        public static void Main()
        {
            var session = new Session();
            Console.WriteLine("RemoveAppFolder: " + SyneTo.CustomActions.RemoveAppFolder(session));
            Console.WriteLine("RegisterCOMInterop: " + LanvaDex.CustomActions.RegisterCOMInterop(session));
            Console.WriteLine("Installer log:");
            session.LogLines.ForEach(line => Console.WriteLine("  " + line));
        }
    }
}
