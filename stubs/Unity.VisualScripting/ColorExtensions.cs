// Stand-in for the one Visual Scripting member the scripts use.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ColorExtensions
    {
        /// <summary>The colour as RRGGBB hex digits, for rich-text tags.</summary>
        public static string ToHexString(this Color color)
        {
            return $"{Mathf.RoundToInt(color.r * 255):X2}{Mathf.RoundToInt(color.g * 255):X2}{Mathf.RoundToInt(color.b * 255):X2}";
        }
    }
}
