/*
 * Hands out per-type labels such as Foo[1], then Foo[2], from one static dictionary keyed on the
 * type's short name. Same-named types in different namespaces therefore share a counter. The count
 * changes only under Locker; if the lock is not obtained within FactorySettings.LockTimeout, the
 * label is Foo[???] and no number is used.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using Jalmetor.NovaScope.General;

namespace Jalmetor.NovaScope.Debug
{
    public static class ObjectIdMap
    {
        private static readonly Dictionary<string, int> TheMap = new Dictionary<string, int>();
        private static readonly object Locker = new object();

        public static string GetId(object obj)
        {
            string result;
            string objectType = obj.GetType().Name;

            if (Monitor.TryEnter(Locker, FactorySettings.LockTimeout))
            {
                try
                {
                    // TryAdd seeds 0 only for a new type name, so the pre-increment yields 1
                    // first.
                    _ = TheMap.TryAdd(objectType, 0);
                    result = string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", objectType, ++TheMap[objectType]);
                }
                finally
                {
                    Monitor.Exit(Locker);
                }
            }
            else
            {
                result = string.Format(CultureInfo.InvariantCulture, "{0}[???]", objectType);
            }

            return result;
        }
    }
}
