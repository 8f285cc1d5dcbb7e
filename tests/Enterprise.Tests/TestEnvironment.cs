using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Enterprise.Tests
{
    /// <summary>
    /// Points AppData (XDG_CONFIG_HOME), LocalAppData (XDG_DATA_HOME) and HOME at one fresh temp folder
    /// before any service fixes its paths.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Root { get; private set; } = "";

        [ModuleInitializer]
        internal static void Initialize()
        {
            Root = Path.Combine(Path.GetTempPath(), "enterprise-tests-" + Guid.NewGuid().ToString("N"));
            string config = Path.Combine(Root, "config");
            string data = Path.Combine(Root, "data");
            Directory.CreateDirectory(config);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }

        /// <summary>A new empty folder under the test root.</summary>
        public static string NewFolder(string name)
        {
            string path = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
