using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The window, the engine controls and the console runs share one display and the static
// fixture and cases caches: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ADCUnit.Tests
{
    /// <summary>
    /// Paths to the example component and the built program, and lower-case temporary folders.
    /// </summary>
    internal static class Example
    {
        public static readonly string Root = FindRoot();

        public static string Folder => Path.Combine(Root, "example", "sampleadc");

        public static string ConfigFile => Path.Combine(Folder, "Config.xml");

        // The program is built beside the tests, in the same configuration.
        public static string Program => Path.Combine(Root, "src", "bin",
            new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "ADCUnit.exe");

        public static string Unit(string fileName) => Path.Combine(Folder, "Tests", "Units", fileName);

        public static string NewTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "adcunit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Copies the example into a new temporary folder, as "sampleadc", and returns its path.
        /// </summary>
        public static string Copy()
        {
            string copy = Path.Combine(NewTempFolder(), "sampleadc");
            foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                string target = copy + file.Substring(Folder.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T) parent.Controls.Find(name, true)[0];
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "example", "sampleadc")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
