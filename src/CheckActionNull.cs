/*
 * A check group with no items: it nulls the list, so Check returns an empty list and stays valid.
 */
using System.Collections.Generic;

namespace Kingdee.K3.Setup.Fx
{
    public class CheckActionNull : CheckEnvBase
    {
        public CheckActionNull()
        {
        }

        public override void RegisterCheckItems(ref List<CheckEnvItemBase> items)
        {
            items = null;
        }
    }
}
