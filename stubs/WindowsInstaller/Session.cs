// Stand-in for the Windows Installer engine (msi.dll and its managed API), which needs a Windows host.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.WindowsInstaller
{
    /// <summary>
    /// A session on a package, or on the recorded package of an installed product.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private readonly string installDirectory;

        internal Session(Database database, string installDirectory)
        {
            this.Database = database;
            this.installDirectory = installDirectory;
        }

        public Database Database { get; private set; }

        /// <summary>
        /// The bytes of the package's File table, charged to the volume of the install directory
        /// (the package's own folder when none is recorded).
        /// </summary>
        public InstallCost[] GetTotalCost()
        {
            long cost = this.Database.ReadView("select * from File").Sum(r => long.Parse(r["FileSize"].ToString()));
            string directory = string.IsNullOrEmpty(this.installDirectory) ? Path.GetDirectoryName(Path.GetFullPath(this.Database.FilePath)) : this.installDirectory;
            return new[] { new InstallCost(Path.GetPathRoot(directory), cost) };
        }

        public void Dispose()
        {
            this.Database.Dispose();
        }
    }

    public struct InstallCost
    {
        internal InstallCost(string volumeName, long cost)
            : this()
        {
            this.VolumeName = volumeName;
            this.Cost = cost;
        }

        public string VolumeName { get; private set; }

        public long Cost { get; private set; }
    }
}
