namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// MSIFile定义
    /// </summary>
    class MSIFile
    {
        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName;

        /// <summary>
        /// 文件包含的Component
        /// </summary>
        public string ComponentName;

        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize;
    }
}
