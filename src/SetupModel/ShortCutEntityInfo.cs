using System;

namespace Kingdee.K3.Setup.Fx.SetupModel
{
    /// <summary>
    /// 快捷方式
    /// </summary>
    [Serializable]
    public class ShortCutEntityInfo
    {
    }
}
