// Stand-in for the I2 Localization plugin (not its code): no translation tables, a term reads as itself.
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        /// <summary>Returns the term itself (there are no translation tables here).</summary>
        public static string Get(string Term, bool FixForRTL = false, int maxLineLengthForRTL = 0)
        {
            return Term;
        }
    }

    public static class LocalizationManager
    {
        /// <summary>Language name as I2 spells it ("English", "French"...); tests may set it.</summary>
        public static string CurrentLanguage { get; set; } = "English";
    }
}
