/*
 * Maps the UIColor enum to concrete Colors and picks black or white text for a given background.
 * GetColorForUI and IsDark switch over the same enum members. OrangeGradient throws in both, and
 * numbers outside the listed members fall back to clear and not dark. Each static property builds
 * a new Color on every read. Several properties have no enum member, so they are reachable only by
 * property name.
 */
using System;
using General.Extensions;
using UnityEngine;

namespace UI.General
{
    public static class UIColors
    {
        /// <summary>
        /// Unity serializes enum fields by their numeric value, so renumbering a member changes
        /// what existing serialized data resolves to.
        /// </summary>
        public enum UIColor
        {
            None = 0,
            // Another name for None: a field left at its default draws nothing and overrides nothing.
            Transparent = None,
            White = 10,
            Black = 15,
            VeryLightGrey = 20,
            LightBlue = 30,
            MediumBlue = 40,
            VividBlue = 50,
            BlueGrey = 60,
            MediumBlueGrey = 65,
            Green = 70,
            Red = 75,
            LightRed = 76,
            OrangeGradient = 80,
            BorderGrey = 85,
            TextGrey = 86
        }

        /// <summary>
        /// Same value as Color.clear; GetColorForUI returns Color.clear for None rather than
        /// reading this property.
        /// </summary>
        public static Color Transparent => new Color(0f, 0f, 0f, 0f);
        public static Color LightBlue => new Color(0.19f, 0.5f, 0.86f);
        public static Color VividBlue => new Color(50f / 255f, 64f / 255f, 220f / 255f);
        public static Color MediumBlue => new Color(37f / 255f, 63f / 255f, 138f / 255f);
        public static Color DarkBlueText => new Color(0f / 255f, 1f / 255f, 86f / 255f);
        /// <summary>
        /// Channels run from 0 to 1, so byte values are divided by 255; for example, 253 becomes
        /// about 0.992.
        /// </summary>
        public static Color VeryLightGrey => new Color(253f / 255f, 253f / 255f, 1f);
        public static Color BlueGrey => new Color(239f / 255f, 244f / 255f, 1f);
        public static Color MediumBlueGrey => new Color(197f / 255f, 212f / 255f, 234f / 255f);
        public static Color Grey => new Color(0.9f, 0.9f, 0.9f);
        public static Color MediumGrey => new Color(0.7f, 0.7f, 0.7f);
        public static Color DarkGrey => new Color(0.5f, 0.5f, 0.5f);
        public static Color BorderGrey => new Color(140f / 255f, 140f / 255f, 140f / 255f);
        public static Color TextGrey => new Color(94f / 255f, 94f / 255f, 94f / 255f);
        public static Color LightOrange => new Color(1f, 0.6f, 0.25f);
        public static Color DarkOrange => new Color(0.9f, 0.4f, 0f);
        /// <summary>
        /// Derived from LightOrange on every read, so changing LightOrange changes this color too.
        /// </summary>
        public static Color LighterOrange => LightOrange.Darken(0.15f);
        public static Color LighterDarkOrange => DarkOrange.Darken(0.15f);
        public static Color Green => new Color(0.2039f, 0.6431f, 0.2196f);
        public static Color NicerGreen => new Color(28f / 255f, 169f / 255f, 74f / 255f);
        public static Color Red => new Color(0.8f, 0.23f, 0.27f);
        public static Color LightRed => Red.Lighten(0.15f);

        /// <summary>
        /// White and Black come from Unity's built-in colors, not from properties of this class.
        /// </summary>
        public static Color GetColorForUI(UIColor fillColor)
        {
            Color color;

            switch (fillColor)
            {
                case UIColor.None:
                    color = Color.clear;
                    break;
                case UIColor.White:
                    color = Color.white;
                    break;
                case UIColor.Black:
                    color = Color.black;
                    break;
                case UIColor.VeryLightGrey:
                    color = VeryLightGrey;
                    break;
                case UIColor.Green:
                    color = Green;
                    break;
                case UIColor.BlueGrey:
                    color = BlueGrey;
                    break;
                case UIColor.MediumBlueGrey:
                    color = MediumBlueGrey;
                    break;
                case UIColor.LightBlue:
                    color = LightBlue;
                    break;
                case UIColor.MediumBlue:
                    color = MediumBlue;
                    break;
                case UIColor.VividBlue:
                    color = VividBlue;
                    break;
                case UIColor.Red:
                    color = Red;
                    break;
                case UIColor.LightRed:
                    color = LightRed;
                    break;
                case UIColor.BorderGrey:
                    color = BorderGrey;
                    break;
                case UIColor.TextGrey:
                    color = TextGrey;
                    break;
                case UIColor.OrangeGradient:
                    throw new NotImplementedException("Orange gradient needs to be implemented seperately");
                default:
                    color = Color.clear;
                    break;
            }

            return color;
        }
        /// <summary>
        /// Decides text contrast: true where a background is dark enough to need white text.
        /// TextGrey counts as dark even though it is a grey at 94/255.
        /// </summary>
        static bool IsDark(UIColor color)
        {
            switch (color)
            {
                case UIColor.None:
                    return false;
                case UIColor.White:
                    return false;
                case UIColor.Black:
                    return true;
                case UIColor.VeryLightGrey:
                    return false;
                case UIColor.Green:
                    return true;
                case UIColor.BlueGrey:
                    return false;
                case UIColor.MediumBlueGrey:
                    return false;
                case UIColor.LightBlue:
                    return true;
                case UIColor.MediumBlue:
                    return true;
                case UIColor.VividBlue:
                    return true;
                case UIColor.Red:
                    return true;
                case UIColor.LightRed:
                    return true;
                case UIColor.BorderGrey:
                    return false;
                case UIColor.TextGrey:
                    return true;
                case UIColor.OrangeGradient:
                    throw new NotImplementedException("Orange gradient needs to be implemented seperately");
                default:
                    return false;
            }
        }
        /// <summary>
        /// Example: Green gives white text and BorderGrey gives black. None gives black, and
        /// OrangeGradient throws through IsDark.
        /// </summary>
        public static Color GetTextColor(UIColor color)
        {
            if (IsDark(color))
                return Color.white;

            return Color.black;
        }
    }
}
