/*
 * Stand-in for Microsoft.Deployment.WindowsInstaller, the Windows Installer API that hosts the
 * custom actions. Windows Installer does not run here: Session only keeps the lines it is given,
 * so a caller can read the installer log back.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success = 0
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class Session
    {
        /// <summary>
        /// Every line logged to this session, in order.
        /// </summary>
        public List<string> LogLines { get; } = new List<string>();

        public void Log(string msg)
        {
            LogLines.Add(msg);
        }
    }
}
