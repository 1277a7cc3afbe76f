using System;

namespace com.quadaro.commons
{
    public class StringHelper
    {
        /// <summary>
        /// Protected so the helper cannot be created directly but can still be subclassed.
        /// </summary>
        protected StringHelper()
        {
        }

        /// <summary>
        /// Returns true if the string is null or has only blanks.
        /// </summary>
        /// <param name="str">The string to be tested</param>
        /// <returns>Boolean telling if the string is null or empty</returns>
        public static bool IsNullOrEmpty(String str)
        {
            // Trim makes whitespace-only strings count as empty, unlike string.IsNullOrEmpty.
            return (str == null || str.Trim().Length == 0);
        }

        /// <summary>
        /// Tests if a token is contained in a given string.
        /// </summary>
        /// <param name="str">
        /// The string you want to search for the token.
        /// </param>
        /// <param name="token">
        /// The token to search.
        /// </param>
        /// <returns>
        /// Whether the token was found or not.
        /// </returns>
        public static bool Contains(String str, String token)
        {
            // Throws if str is null. An empty token is found at index 0, so the result is true.
            int index = str.IndexOf(token);
            return (index >= 0);
        }

    }
}
