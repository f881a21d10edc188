namespace com.garrarel.snowstorm.communication.codec.http.tilde
{
    /// <summary>
    /// This class serializes and deserializes fields to/from Tilde-separated pairs of strings.
    /// </summary>
    public class TildeSeparatedStringHelper
    {
        #region Constants

        private const char TILDE = '~';

        #endregion

        #region Methods

        /// <summary>
        /// Splits a Tilde-separated string.
        /// </summary>
        /// <param name="toSplit">The string to split.</param>
        /// <returns>The splitted Tilde-separated string.</returns>
        public static string[] Split(string toSplit)
        {
            // Empty fields are kept, so "a~~b" gives three entries with an empty middle one, and a
            // null input throws.
            return toSplit.Split(TILDE);
        }

        #endregion
    }
}
