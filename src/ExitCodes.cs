namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 自定义安装结果退出代码
    /// </summary>
    public class ExitCodes
    {
        /// <summary>
        /// MSIService正被其他进程占用
        /// </summary>
        public const uint MSIServiceIsBusy = 18001;

        /// <summary>
        /// 必需安装.NET FX
        /// </summary>
        public const uint RequiredDotNetFx = 18002;

        /// <summary>
        /// 必需安MSI
        /// </summary>
        public const uint RequiredMSI = 18003;
    }
}
