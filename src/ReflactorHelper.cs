/*
 * Resolves types by name via Type.GetType and caches each result per name, including null for
 * names that do not resolve.
 */
using System;
using System.Collections.Concurrent;


namespace Kingdee.K3.Setup.Fx
{
    public class ReflactorHelper
    {
        private static readonly ConcurrentDictionary<string, Type> cache = new ConcurrentDictionary<string, Type>();

        public static Type GetType(string typename)
        {
            if (string.IsNullOrEmpty(typename))
                throw new ArgumentNullException("type name");

            return cache.GetOrAdd(typename, name => Type.GetType(name));

        }
    }
}
