using System.Globalization;
using I2.Loc;
using TMPro;

namespace toa
{
    /// <summary>
    /// Localized text helpers: numbers with the current language's thousands separator, and texts
    /// set from a localization term.
    /// </summary>
    public static class LocUtils
    {
        /// <summary>
        /// aValue with its thousands separated as the current language writes them (1,234 in
        /// English, 1 234 in French, 1.234 in German, Italian and Spanish).
        /// </summary>
        public static string FormatDigitSeparation(long aValue)
        {
            NumberFormatInfo lFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            lFormat.NumberGroupSeparator = GetGroupSeparator(LocalizationManager.CurrentLanguage);
            return aValue.ToString("#,0", lFormat);
        }

        public static void FormatDigitSeparation(TextMeshProUGUI aText, long aValue, string aPrefix = "", string aSuffix = "")
        {
            if (aText == null)
            {
                return;
            }
            aText.text = aPrefix + FormatDigitSeparation(aValue) + aSuffix;
        }

        /// <summary>
        /// Sets aText to the term's translation, or to aFallback (the term itself when none is
        /// given) when the term has none.
        /// </summary>
        public static void SetTextFromLoc(TextMeshProUGUI aText, string aTerm, string aFallback = null)
        {
            if (aText == null)
            {
                return;
            }

            string lText = ScriptLocalization.Get(aTerm);
            if (string.IsNullOrEmpty(lText))
            {
                lText = aFallback ?? aTerm;
            }
            aText.text = lText;
        }

        private static string GetGroupSeparator(string aLanguage)
        {
            switch (aLanguage)
            {
                case "French":
                    return "\u00A0";
                case "German":
                case "Italian":
                case "Spanish":
                    return ".";
                default:
                    return ",";
            }
        }
    }
}
