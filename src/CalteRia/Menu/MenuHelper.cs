/*
 * Static helpers shared by menus: default styles built on demand, a digit display spread over
 * animated child controls, and a timer text formatter. Each style getter builds its object on the
 * first call and returns that same instance afterwards, so a change one caller makes to a returned
 * style is seen by every later caller.
 */
using Microsoft.Xna.Framework;

using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using CalteRia.Stats;
using CalteRia.Utilities;

using System;

namespace CalteRia.Menu
{
    public static class MenuHelper
    {
        private static TextSelectionItem.TextSelectionStyle _textSelectionDefaultStyle;
        private static ButtonDisplay.ButtonDisplayStyle _buttonDisplayDefaultStyle;

        public static TextSelectionItem.TextSelectionStyle GetDefaultTextSelectionStyle()
        {
            if (_textSelectionDefaultStyle == null)
            {
                _textSelectionDefaultStyle = new TextSelectionItem.TextSelectionStyle
                {
                    Font = new FontID("Groundhog"),
                    SelectedColor = new Color(247, 211, 7),
                    UnselectedColor = new Color(247, 211, 7),
                    DisabledColor = new Color(147, 147, 147),
                    SelectedOutlineColor = Color.Black,
                    UnselectedOutlineColor = Color.Black,
                    DisabledOutlineColor = Color.Black,
                    SelectedDropShadowOffset = new Vector2(0, 1),
                    UnselectedDropShadowOffset = new Vector2(0, 1),
                    DisabledDropShadowOffset = new Vector2(0, 1),
                    Case = TextCase.Uppercase
                };
            }

            return _textSelectionDefaultStyle;
        }

        public static ButtonDisplay.ButtonDisplayStyle GetButtonDisplayStyle()
        {
            if (_buttonDisplayDefaultStyle == null)
            {
                _buttonDisplayDefaultStyle = new ButtonDisplay.ButtonDisplayStyle
                {
                    Font = new FontID("PommeTilt"),
                    TextColor = Color.White,
                    OutlineColor = Color.Black,
                    GradientColor = Color.Transparent,
                    DropShadowColor = Color.Black,
                    DropShadowOffset = new Vector2(0, 1),
                    Case = TextCase.Uppercase
                };
            }

            return _buttonDisplayDefaultStyle;
        }

        /// <summary>
        /// Every child must be an AnimatedObjectControl, ordered from most to least significant
        /// digit, and its frame index is set equal to the digit it shows.
        /// </summary>
        public static void SetupAnimatedObjectValueOnChildren(MenuObject parent, Int32 value, bool hideIfDigitNotActive = false)
        {
            // The digit count is floor(log10(value) + 1), so 1234 gives 4. If that exceeds the
            // number of children, every child shows frame 9; 12345 on four children reads 9999.
            if ((int)Math.Floor(Math.Log10(value) + 1d) > parent.Children.Count)
            {
                foreach (AnimatedObjectControl child in parent.Children)
                {
                    child.Animator.CurrentFrameID = 9;
                    child.Animator.Paused = true;
                    child.Visible = true;
                }
            }
            else
            {
                Int32 tempValue = value;
                // Walks the children from last to first, taking the lowest remaining digit at each
                // step. For example, 42 on four children shows 0042, or with hideIfDigitNotActive
                // just 42 with the two leading children hidden; the last child is shown in both
                // cases.
                for (Int32 i = 0; i < parent.Children.Count; ++i)
                {
                    AnimatedObjectControl child = (AnimatedObjectControl)(parent.Children[(parent.Children.Count - 1) - i]);
                    if (tempValue != 0 || i == 0 || !hideIfDigitNotActive)
                    {
                        int digit = tempValue % 10;
                        child.Animator.CurrentFrameID = digit;
                        child.Animator.Paused = true;
                        child.Visible = true;
                    }
                    else
                    {
                        child.Visible = false;
                    }
                    tempValue /= 10;
                }
            }
        }

        /// <summary>
        /// time is in seconds, and ff shows hundredths. The hours field appears only when the
        /// span's Hours component is nonzero, e.g. 75.5 gives 01:15.50 and 3725 gives 01:02:05.00.
        /// </summary>
        public static string GetTimeString(float time)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(time);

            if (timeSpan.Hours > 0)
            {
                return string.Format("{0:hh\\:mm\\:ss\\.ff}", timeSpan);
            }

            return string.Format("{0:mm\\:ss\\.ff}", timeSpan);
        }
    }
}
