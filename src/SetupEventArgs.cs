using System;
using System.Windows;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 安装向导状态改变参数
    /// </summary>
    public class BusyStateEventArgs : EventArgs
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public BusyStateEventArgs()
        {

        }
    }


    /// <summary>
    /// 导航按钮状态变化参数
    /// </summary>
    public class NavCommandEventArgs : EventArgs
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="command"></param>
        public NavCommandEventArgs(NavCommands command)
        {
            // Holds the navigation command the window's buttons should react to.
            Command = command;
        }

        /// <summary>
        /// 获取命令
        /// </summary>
        public NavCommands Command { get; private set; }
    }

    /// <summary>
    /// 安装类型改变
    /// </summary>
    public class SetupTypeEventArgs:EventArgs
    {

        ///<summary>
        ///初始化
        ///</summary>
        public SetupTypeEventArgs(ProcessType type)
	    {
            // The process type chosen in the wizard, which a listener can pass to
            // SetupProcess.InitSetupType.
            this.SetupType = type;
	    }

        /// <summary>
        /// 获取安装类型
        /// </summary>
        public ProcessType SetupType
        {
            get; 
            private set;
        }
    }

    /// <summary>
    /// 语言改变
    /// </summary>
    public class LanguageEventArgs : EventArgs
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="localeId"></param>
        public LanguageEventArgs(int localeId)
        {
            // A Windows locale id such as 2052, 1033 or 1028, in the same form that
            // SetupProcess.GetRealLCID returns.
            this.LocaleId = localeId;
        }
        /// <summary>
        /// 区域Id
        /// </summary>
        public int LocaleId
        {
            get;
            private set;
        }
    }
}
