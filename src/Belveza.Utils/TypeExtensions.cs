using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.Utils
{
    public static class TypeExtensions
    {
        /// <summary>The IList&lt;T&gt; that the type implements, or null (also for arrays when excludeArray is set).</summary>
        public static Type GetGenericListType(this Type type, bool excludeArray = false)
        {
            if (type == null || (excludeArray && type.IsArray)) return null;
            return new[] { type }.Concat(type.GetInterfaces())
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
        }

        /// <summary>The item type T of the IList&lt;T&gt; that the type implements, or null.</summary>
        public static Type GetGenericListItemType(this Type type, bool excludeArray = false)
        {
            return type.GetGenericListType(excludeArray)?.GetGenericArguments()[0];
        }
    }
}
