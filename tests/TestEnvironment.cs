using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using DorvaRel.Helper;
using DorvaRel.Models;
using TracerX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Registers what the program's parts resolve and the tests need: a logger in a temporary folder
    /// and a fresh HostInformation.
    /// </summary>
    internal static class TestEnvironment
    {
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Mono reads appSettings once and its RefreshSection does nothing: drop what it read, so the
        /// next read sees what Utility.WriteToConfig saved, as RefreshSection does on Windows.
        /// </summary>
        internal static void ReloadAppSettings()
        {
            const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
            object configSystem = typeof(ConfigurationManager).GetFields(Static).Single(f => f.FieldType.Name == "IInternalConfigSystem").GetValue(null);
            configSystem.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(configSystem, null);
        }

        internal static HostInformation Reset()
        {
            if (MelretroAppContainer.ResolveInstance<Logger>() == null)
                MelretroAppContainer.Context.Add(typeof(Logger), new Logger(Path.Combine(Folder, "test.log")));
            var host = new HostInformation();
            MelretroAppContainer.Context[typeof(HostInformation)] = host;
            return host;
        }
    }
}
