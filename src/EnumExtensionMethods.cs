/*
 * Turns an enum value into display text, using its member's DescriptionAttribute text when present
 * and the member name otherwise, and caches each result statically across threads so reflection
 * runs about once per value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace com.quadaro.commons
{
    public static class EnumExtensionMethods
    {
        private static ConcurrentDictionary<String, String> enumDescriptionCache = new ConcurrentDictionary<string, string>();
        private static Object _enumDescriptionCacheLock = new object();
        private const String enumDescriptionCacheKeyTemplate = "{0}_{1}";

        public static String ToDescription(this Enum en)
        {
            Type type = en.GetType();
            String typeName = type.FullName;
            String simpleEnumName = en.ToString();
            String description = simpleEnumName;
            // The key joins full type name and value name, so Red of enum Color in namespace X
            // becomes "X.Color_Red" and equal names in different enums stay apart.
            String cacheKey = String.Format(enumDescriptionCacheKeyTemplate,
                                            typeName,
                                            simpleEnumName);

            if (enumDescriptionCache.ContainsKey(cacheKey))
            {
                return enumDescriptionCache[cacheKey];
            }

            // A combined flags value or an undefined number has no member of that name, so the
            // array is empty and the ToString text is kept.
            MemberInfo[] memberInfo = type.GetMember(simpleEnumName);
            if (memberInfo != null && memberInfo.Length > 0)
            {
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes != null && attributes.Length > 0)
                {
                    description = ((DescriptionAttribute)attributes[0]).Description;
                }
            }

            lock (_enumDescriptionCacheLock)
            {
                enumDescriptionCache[cacheKey] = description;
            }

            return description;
        }
    }
}
