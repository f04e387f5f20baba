/*
 * Holds the registry subkey paths and value names that setup reads and writes. The subkeys are
 * relative paths with no hive; the caller chooses the hive. WebSiteSubkey sits beneath Subkey.
 */
namespace Kingdee.K3.Setup.Fx
{
    public static class ConstTable
    {
        /// <summary>
        /// 注册表键与值的名称
        /// </summary>
        public static class Registry
        {
            public const string Subkey = "SOFTWARE\\Kingdee\\K3Cloud";
            public const string InstallPath = "InstallPath";
            public const string ManagementUri = "ManagementUri";
            public const string UserNameKey = "UserName";
            public const string CompanyKey = "CompanyName";
            public const string SetupUsedLanguage = "SetupUsedLanguage";
            public const string WebSiteSubkey = "SOFTWARE\\Kingdee\\K3Cloud\\WebSite";
            public const string ManagerCenterWebSiteUrl = "ManagerCenterWebSiteUrl";
            /// <summary>
            /// The standard Windows key whose values RegisteredOwner and RegisteredOrganization
            /// name the machine's registered user and organisation.
            /// </summary>
            public const string NTVersionSubKey = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";
            public const string RegisteredOrganization = "RegisteredOrganization";
            public const string RegisteredOwner = "RegisteredOwner";
        }
    }
}
