/*
 * Reads localized strings for the current setup session. The base class picks a resource manager
 * from the session culture's LCID and looks up the key in that culture. ResourcesHelper supplies
 * the managers through one shared instance.
 */
using System.Resources;
using Kingdee.K3.Setup.Fx.Resourse;

namespace Kingdee.K3.Setup.Fx
{
    public abstract class ResourcesBaseHelper
    {
        public SetupSession CurrentSession
        {
            get
            {
                return SetupSession.Current;
            }
        }

        /// <summary>
        /// LCID 2052 goes to the simplified set, 3076 and 1028 to the traditional set, and every
        /// other LCID, 1033 included, to the English set. SetupSession.Current must be set, because
        /// each branch reads its culture.
        /// </summary>
        public virtual ResourceManager getResourceManager()
        {
            if (CurrentSession.CurrentCulture.LCID == 2052)
            {
                return GetCHSResourceManager();
            }
            else if (CurrentSession.CurrentCulture.LCID == 3076 || CurrentSession.CurrentCulture.LCID == 1028)
            {
                return GetCHTResourceManager();
            }
            else if (CurrentSession.CurrentCulture.LCID == 1033)
            {
                return GetENResourceManager();
            }
            else
            {
                return GetENResourceManager();
            }
        }

        protected abstract ResourceManager GetCHSResourceManager();
        protected abstract ResourceManager GetCHTResourceManager();
        protected abstract ResourceManager GetENResourceManager();

        public string ReadRes(string resKey)
        {
            return getResourceManager().GetString(resKey, CurrentSession.CurrentCulture);
        }
    }

    internal class ResourcesHelper : ResourcesBaseHelper
    {
        static ResourcesHelper helper;

        /// <summary>
        /// All three overrides set Strings.Culture to the session culture and return the same
        /// Strings.ResourceManager. The language therefore comes from the culture passed to
        /// GetString, not from the branch taken.
        /// </summary>
        protected override global::System.Resources.ResourceManager GetCHSResourceManager()
        {
            Strings.Culture = CurrentSession.CurrentCulture; 
            return Strings.ResourceManager;
        }

        protected override global::System.Resources.ResourceManager GetCHTResourceManager()
        {
            Strings.Culture = CurrentSession.CurrentCulture; 
            return Strings.ResourceManager;
        }

        protected override global::System.Resources.ResourceManager GetENResourceManager()
        {
            Strings.Culture = CurrentSession.CurrentCulture; 
            return Strings.ResourceManager;
        }

        public static ResourcesHelper getInstance()
        {
            if (helper == null)
                helper = new ResourcesHelper();
            return helper;
        }
    }
}
