using System.IO;
using System.Runtime.InteropServices;

namespace Utility
{
    /// <summary>
    /// Details of the machine the program runs on, for the about box.
    /// </summary>
    public static class HardwareDetails
    {
        /// <summary>
        /// The running framework, then one line per shared framework and version installed beside
        /// it (found from the folder the core library was loaded from).
        /// </summary>
        public static string GetNetCoreVersions()
        {
            string versions = RuntimeInformation.FrameworkDescription + "\n";
            DirectoryInfo sharedDir = Directory.GetParent(Path.GetDirectoryName(typeof(object).Assembly.Location))?.Parent;
            if (sharedDir != null && sharedDir.Exists)
            {
                foreach (DirectoryInfo framework in sharedDir.GetDirectories())
                {
                    foreach (DirectoryInfo version in framework.GetDirectories())
                    {
                        versions += framework.Name + " " + version.Name + "\n";
                    }
                }
            }
            return versions;
        }
    }
}
