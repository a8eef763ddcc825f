/*
 * Static helpers for the screens: they set text, enabled state, focus and visibility on a control,
 * convert numbers by culture, and play the system sound that a BeepType picks.
 */
using System;
using System.Globalization;
using System.Media;
using System.Windows.Forms;

namespace KTCommon
{
    public enum BeepType
    {
        None,
        Asterisk,
        Exclamation,
        Question
    }

    /// <summary>
    /// Helpers the screens use for every change of their controls.
    /// </summary>
    public static class Utils
    {
        public static void SetText(Control control, object value)
        {
            // Numbers follow the current culture, so 2.5m shows as "2,5" where the decimal
            // separator is a comma; null shows as an empty string.
            control.Text = Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public static void SetText(Control control)
        {
            SetText(control, string.Empty);
        }

        public static string GetText(Control control)
        {
            return control.Text;
        }

        public static void Enable(Control control, bool enabled)
        {
            control.Enabled = enabled;
        }

        public static void Focus(Control control)
        {
            control.Focus();
        }

        public static void VisibleControl(Control control, bool visible)
        {
            control.Visible = visible;
        }

        public static decimal StrToDecimal(string text)
        {
            // Text that does not parse, including empty text, gives 0.
            return StrToDecimal(text, 0m);
        }

        /// <summary>
        /// The text as a decimal in the current culture, or the default when it does not parse.
        /// </summary>
        public static decimal StrToDecimal(string text, decimal defaultValue)
        {
            decimal value;
            // NumberStyles.Number accepts a sign, spaces around the number, group separators and
            // one decimal separator, but no currency sign or exponent; null fails like any bad
            // text.
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public static void Beep(BeepType beepType)
        {
            // None, or any value outside the enum, plays nothing.
            switch (beepType)
            {
                case BeepType.Asterisk:
                    SystemSounds.Asterisk.Play();
                    break;
                case BeepType.Exclamation:
                    SystemSounds.Exclamation.Play();
                    break;
                case BeepType.Question:
                    SystemSounds.Question.Play();
                    break;
            }
        }
    }
}
