/*
 * Builds a product from a setup manifest. Only LoadProduct can create one, because the constructor
 * is private. LoadProduct creates each package listed in the config, in ascending Seq order, and
 * skips any that fail to load. MSIPackages and KDPackages filter Packages into new lists on every
 * read, so adding to either list leaves the product unchanged. Setting InstallDirectory copies the
 * value into every package that is loaded at that moment. ChangeCulture passes the culture's LCID
 * to each MSI package.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 产品: the packages a manifest lists, loaded in Seq order.
    /// </summary>
    public class KDProduct : IChangeCulture
    {
        private string installDirectory;

        private KDProduct()
        {
            Packages = new List<AbstractPackage>();
        }

        public string ProductName { get; private set; }

        /// <summary>
        /// 所有安装包
        /// </summary>
        public List<AbstractPackage> Packages { get; private set; }

        /// <summary>
        /// Each get builds a new list, so it is cheap only for small manifests and never reflects
        /// later edits to the list it returned.
        /// </summary>
        public List<MSIPackage> MSIPackages
        {
            get { return Packages.OfType<MSIPackage>().ToList(); }
        }

        /// <summary>
        /// The packages that are not MSI packages.
        /// </summary>
        public List<AbstractPackage> KDPackages
        {
            get { return Packages.Where(p => !(p is MSIPackage)).ToList(); }
        }

        /// <summary>
        /// Setting it gives every package this install directory.
        /// </summary>
        public string InstallDirectory
        {
            get { return installDirectory; }
            // Only packages already in Packages receive the directory, so it must be set after
            // LoadProduct; packages added later keep their own.
            set
            {
                installDirectory = value;
                foreach (AbstractPackage package in Packages)
                {
                    package.SetInstallDirectory(value);
                }
            }
        }

        public List<SetupType> GetSetupTypes()
        {
            return Packages.SelectMany(p => p.SetupTypes).ToList();
        }

        public void ChangeCulture(CultureInfo culture)
        {
            foreach (MSIPackage package in MSIPackages)
            {
                package.TranslateTo(culture.LCID);
            }
        }

        /// <summary>
        /// 加载清单中的所有安装包; an extension package that cannot be found is logged and skipped.
        /// </summary>
        public static KDProduct LoadProduct(SetupConfig config, SetupSession session)
        {
            var product = new KDProduct { ProductName = config.ProductName };
            // config.MSIPackages holds both package kinds. OrderBy is stable, so packages with
            // equal Seq keep their manifest order.
            foreach (PackageConfig packageConfig in config.MSIPackages.OrderBy(c => c.Seq))
            {
                AbstractPackage package = packageConfig is MSIPackageConfig
                    ? (AbstractPackage)MSIPackage.LoadFrom((MSIPackageConfig)packageConfig, session)
                    : KDPackage.LoadFrom((KDPackageConfig)packageConfig, session);
                // A package that does not load leaves no entry, so Packages can be shorter than
                // the manifest list.
                if (package == null)
                {
                    session.Loger.Write(LogEntryReason.Warning, string.Format("Package {0} is not found", packageConfig.File));
                    continue;
                }
                package.Seq = packageConfig.Seq;
                // Seq is copied from the config before the package is added, so the list and each
                // package's Seq agree.
                product.Packages.Add(package);
            }
            return product;
        }
    }
}
