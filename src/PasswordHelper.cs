/*
 * Rates a password from its length and from which of three character classes it contains, and also
 * builds a JavaScript function applying the same thresholds in the browser. The two share only the
 * regex constants and the PasswordStrength values; the limits 4, 7, 9, 2 and 3 are written
 * separately in each, so a change to one must be copied to the other.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace com.quadaro.commons
{
    public class PasswordHelper
    {
        #region Singleton Lazy Innitialization With No Locking Double Catch
        /// <summary>
        /// An explicit static constructor, even an empty one, makes the static field initializers
        /// run just before the class is first used rather than at a time the runtime picks.
        /// </summary>
        static PasswordHelper() { }
        #endregion

        //Javascript Password Strength Logic constants
        private const String REGEX_LETTERS = "[a-zA-Z]";
        private const String REGEX_NUMBERS = "[0-9]";
        /// <summary>
        /// The commas in the class are literal, so a comma counts as a symbol; the trailing hyphen
        /// is literal because it sits right before the closing bracket.
        /// </summary>
        private const String REGEX_SYMBOLS = @"[!,@,#,$,%,^,*,?,_,~,-]";
        /// <summary>
        /// Holds the generated script after the first call; with no lock, two first calls at once
        /// may each build it, with identical text.
        /// </summary>
        private static string JSPasswordStrengthLevel = null;

        /// <summary>c
        /// Function to determine the password strengh based on differenter variables.
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static PasswordStrength getPasswordStrengthLevel(string password)
        {
            // The password must not be null, since Length is read without a check.
            int length = password.Length;
            if (length == 0)
            {
                return PasswordStrength.NOT_RATED;
            }
            if (length <= 4)
            {
                return PasswordStrength.WEAK;
            }

            //Symbols ,Numbers,Letters counter Miscered because its easier for the user to remeber pattern mythos aor cities only trying to get
            //Them odd and diffcult to predict it doesn't mean harder to crack, for example statistically is harder to crack foro example
            //teletransportador than #@$Rxa-c3as-... etc fo the funny symbols diceones
            Match letters = Regex.Match(password, REGEX_LETTERS);
            Match numbers = Regex.Match(password, REGEX_NUMBERS);
            Match symbols = Regex.Match(password, REGEX_SYMBOLS);

            // Each class adds 1 if it occurs at least once, so total runs from 0 to 3 however
            // often a class repeats.
            int total = Convert.ToInt32(letters.Success) + Convert.ToInt32(numbers.Success) + Convert.ToInt32(symbols.Success);

            // Example: "abcd123!" has length 8 and total 3, so it is BEST; "abcd1234" has length 8
            // and total 2 and falls through to STRONG; "abcdefghij" has total 1 and ends as MEDIUM
            // despite its length.
            if ((length >= 9 && total >= 2) || (length >= 7 && total == 3))
            {
                return PasswordStrength.BEST;
            }

            if ((length >= 7 && total == 2))
            {
                return PasswordStrength.STRONG;
            }
            return PasswordStrength.MEDIUM;
        }
        /// <summary>
        /// javascript funtion to measure the password strength
        /// </summary>
        /// <returns></returns>
        public static string getJSPasswordStrengthLevel()
        {
            if (JSPasswordStrengthLevel == null)
            {
                StringBuilder function = new StringBuilder();
                function.Append("function checkpwd_phaseOne(password) {\n");
                function.Append("    var length = password.length;\n");
                function.Append("        if (length == ");
                function.Append((int)PasswordStrength.NOT_RATED);
                function.Append(") {\n");
                function.Append("        return ");
                function.Append((int)PasswordStrength.NOT_RATED);
                function.Append("; // not rated\n");
                function.Append("    }\n");

                function.Append("    if (length <= ");
                function.Append(4);
                function.Append(") {\n");
                function.Append("        return ");
                function.Append((int)PasswordStrength.WEAK);
                function.Append("; // weak\n");
                function.Append("    }\n");

                function.Append("    // letters\n");
                function.Append("    var letters = password.match(/");
                function.Append(REGEX_LETTERS);
                function.Append("/);\n");
                function.Append("    //numbers\n");
                function.Append("    var numbers = password.match(/" + REGEX_NUMBERS + "/);\n");
                function.Append("    //symbols\n");
                function.Append("    var symbols = password.match(/" + REGEX_SYMBOLS + "/);\n");
                function.Append("    var total = (letters != null ? 1 : 0) + (numbers != null ? 1 : 0) + (symbols != null ? 1 : 0);\n");

                function.Append("    if ((length >= " + 9 + "&& total >= " + 2 + ") || (length >= " + 7 + " && total == " + 3 + ")) {\n");
                function.Append("        return " + (int)PasswordStrength.BEST + ";//best\n    }\n");

                function.Append("    if (length >= " + 7 + " && total == " + 2 + ") \n {\n");
                function.Append("        return " + (int)PasswordStrength.STRONG + "//strong \n   }\n");
                function.Append("    return " + (int)PasswordStrength.MEDIUM + "// medium\n}\n");

                JSPasswordStrengthLevel = function.ToString();
            }
            return JSPasswordStrengthLevel;
        }
    }
}
