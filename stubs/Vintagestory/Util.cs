// Stand-in for the game's Vintagestory.API.Util: object cache and array helpers.
using System;
using Vintagestory.API.Common;

namespace Vintagestory.API.Util
{
    public static class ObjectCacheUtil
    {
        public static T GetOrCreate<T>(ICoreAPI api, string key, CreateCachableObjectDelegate<T> onRequireCreate)
        {
            if (!api.ObjectCache.TryGetValue(key, out object value))
            {
                value = onRequireCreate();
                api.ObjectCache[key] = value;
            }
            return (T)value;
        }
    }

    public static class ArrayExtensions
    {
        public static T[] Append<T>(this T[] array, params T[] values)
        {
            var result = new T[array.Length + values.Length];
            array.CopyTo(result, 0);
            values.CopyTo(result, array.Length);
            return result;
        }

        public static bool Contains<T>(this T[] array, T value) => Array.IndexOf(array, value) >= 0;

        public static T[] Fill<T>(this T[] array, T value)
        {
            Array.Fill(array, value);
            return array;
        }
    }
}
