/*
 * A NameValueCollection that adds no members and is constructed empty.
 */
using System.Collections.Specialized;

namespace Kingdee.K3.Setup.Fx
{
    public class CheckItemLib : NameValueCollection
    {
        public CheckItemLib()
            : base()
        {
        }
    }
}
