// Stand-in for the Windows Installer engine (msi.dll and its managed API), which needs a Windows host.
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.WindowsInstaller
{
    /// <summary>
    /// An installed product in one install context.
    /// </summary>
    public class Product
    {
        private readonly string productCode;
        private readonly InstallContext context;

        public Product(string productCode, string userSid, InstallContext context)
        {
            this.productCode = productCode;
            this.context = context;
        }

        /// <summary>
        /// Adds a source to the product's source list; a product not recorded in this context
        /// throws error 1605.
        /// </summary>
        public void SourceListAddSource(string source, SourceType type, int index)
        {
            using (RegistryKey key = Installer.OpenProduct(this.productCode, true))
            {
                if ((string)key.GetValue("Context") != this.context.ToString())
                    throw new InstallerException(1605, "The product is not installed in context " + this.context + ": " + this.productCode);
                string[] sources = (string[])key.GetValue("Sources");
                if (!sources.Contains(source))
                    key.SetValue("Sources", sources.Concat(new[] { source }).ToArray(), RegistryValueKind.MultiString);
            }
        }
    }
}
