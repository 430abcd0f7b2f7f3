// Stand-in for FluffyUnderware.DevTools.Extensions: the array and Color extension methods the game uses.
using System;
using UnityEngine;

namespace FluffyUnderware.DevTools.Extensions
{
    public static class ArrayExt
    {
        public static int IndexOf<T>(this T[] array, T item) => Array.IndexOf(array, item);
    }

    public static class ColorExt
    {
        public static string ToHtml(this Color color)
        {
            Color32 c = color;
            return $"#{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
        }
    }
}
