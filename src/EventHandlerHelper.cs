using System;

namespace Kingdee.K3.Setup.Fx
{
    public static class EventHandlerHelper
    {
        /// <summary>
        /// Raises the event when it has subscribers.
        /// </summary>
        public static void Fire<T>(EventHandler<T> handler, object sender, T e)
        {
            if (handler != null)
                handler(sender, e);
        }
    }
}
