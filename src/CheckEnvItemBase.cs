/*
 * Base for a single environment check. Subclasses implement Check, and the group base reads
 * isVaild, MustBeInstalled and ErrorProcessState afterward. New items start as UnProcess with
 * ExtendedInstall handling. Equality uses Name alone, so same-named items count as duplicates in
 * collections. A helper locates component files by session culture.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Kingdee.K3.Setup.Fx
{
    public abstract class CheckEnvItemBase : IGetUserInputData
    {
        protected SetupSession CurrentSession
        {
            get
            {
                return SetupSession.Current;
            }
        }

        protected SetupProcess CurrentProcess
        {
            get
            {
                return this.CurrentSession.workflow;
            }
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public bool MustBeInstalled
        {
            get;
            set;
        }

        public CheckErrorMessaage ErrorMessage
        {
            get;
            set;
        }

        public ErrorProcessType ErrorProcessType
        {
            get;
            set;
        }

        public IList<ResovleItem> SulotionItems
        {
            get;
            set;
        }

        public bool isVaild
        {
            get;
            set;
        }

        public bool isCheck
        {
            get;
            set;
        }

        public ErrorProcessState ErrorProcessState
        {
            get;
            set;
        }

        public CheckEnvItemBase()
        {
            this.ErrorProcessState = ErrorProcessState.UnProcess;
            this.ErrorProcessType = ErrorProcessType.ExtendedInstall;
        }

        public void RaiseTaskFinish()
        {
        }

        /// <summary>
        /// Only zh-CN and zh-TW, in any letter case, get their own folder name. Any other culture,
        /// such as zh-HK, maps to EN-US.
        /// </summary>
        private string getDefaultLanguage()
        {
            string name = this.CurrentSession.CurrentCulture.Name;
            string str = "";
            if (name.ToUpper().Equals("ZH-CN"))
            {
                str = "ZH-CN";
            }
            else if (name.ToUpper().Equals("ZH-TW"))
            {
                str = "ZH-TW";
            }
            else
            {
                str = "EN-US";
            }
            return str;
        }

        protected string getInstallPath(string filePath)
        {
            string defaultLanguage = this.getDefaultLanguage();
            // Components are looked up one directory level above the application's base directory.
            string fullName = (new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory)).Parent.FullName;
            string str = "";
            // With culture zh-CN and "x.msi", this first tries <parent>\Components\ZH-CN\x.msi,
            // then <parent>\Components\Default\x.msi. It returns null if neither exists, so
            // callers must handle null.
            str = Path.Combine(fullName, string.Concat("Components\\", defaultLanguage), filePath);
            if (File.Exists(str))
            {
                return str;
            }
            str = Path.Combine(fullName, "Components\\Default", filePath);
            if (File.Exists(str))
            {
                return str;
            }
            return null;
        }

        public abstract bool Check();

        /// <summary>
        /// The help button shows only when an error message exists and carries an install command
        /// or a help URL.
        /// </summary>
        public bool HelpButtonVisibled
        {
            get
            {
                if (this.ErrorMessage != null && (this.ErrorMessage.InstallCommand != null || !(this.ErrorMessage.HelpURL == null)))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Only Name is compared, so two items with null names are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            CheckEnvItemBase checkEnvItemBase = obj as CheckEnvItemBase;
            if (checkEnvItemBase != null)
            {
                if (checkEnvItemBase.Name == this.Name)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        public override int GetHashCode()
        {
            if (this.Name != null)
            {
                return this.Name.GetHashCode();
            }
            return base.GetHashCode();
        }

        /// <summary>
        /// Empty by default. Subclasses override it to read values the user entered.
        /// </summary>
        public virtual void GetUserInputData(object sender, ProcessPropertyCollection propertiesCollection)
        {
        }
    }
}
