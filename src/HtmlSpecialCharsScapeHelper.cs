using System;
using System.Text;

namespace com.quadaro.commons
{
    /// <summary>
    /// Holds the escape sequences plus AsciiScape, which emits numeric character references rather
    /// than the named entities above.
    /// </summary>
    public class HtmlSpecialCharsScapeHelper
    {
        //Regular AND  Xhtml Scapes Sequences ***********************************
        
        
        public const string XHTML_AMPERSAND_SCAPE = @"&amp;";
        /// <summary>
        /// regualar Xhtml special char scape for character '<'
        /// </summary>
        public const string XHTML_LEFT_ANGLE_BRACKET = @"&lt;";
        /// <summary>
        /// regualar Xhtml special char scape for character '>'
        /// </summary>
        public const string XHTML_RIGHT_ANGLE_BRACKET = @"&gt;";
        /// <summary>
        /// regualar Xhtml special char scape for character '"'
        /// </summary>
        public const string XHTML_DOUBLE_CUOTE_SCAPE = @"&quot;";
        /// <summary>
        /// regualar Xhtml special char scape for character '''
        /// </summary>
        public const string XHTML_SINGLE_CUOTE_SCAPE = @"&apos;";

        //Original Special chars sequences ***************************************
        public const string AMPERSAND = @"&";

        /// <summary>
        /// original special character '<'
        /// </summary>
        public const string LEFT_ANGLE = @"<";
        /// <summary>
        /// original special character '>'
        /// </summary>
        public const string RIGHT_ANGLE = @">";

        /// <summary>
        /// original special character '"'
        /// </summary>
        public const string DOUBLE_CUOTE = @"""";
        /// <summary>
        /// original special character '''
        /// </summary>
        public const string SINGLE_CUOTE = @"'";



        //Ascii encoding Scape Sequences *****************************************
        /// <summary>
        /// ascii Xhtml special char scape for character '''
        /// </summary>
        public const string ASCII_SINGLE_CUOTE_SCAPE = @"&#039;";

        /// <summary>
        /// ascii Xhtml special char scape for character '"'
        /// </summary>
        public const string ASCII_DOUBLE_CUOTE_SCAPE = @"&#034;";

        /// <summary>
        /// ascii Xhtml special char scape for character '<'
        /// </summary>
        public const string ASCII_LEFT_ANGLE_SCAPE = @"&#060;";
        /// <summary>
        /// ascii Xhtml special char scape for character '>'
        /// </summary>
        public const string ASCII_RIGHT_ANGLE_SCAPE = @"&#062;";
        /// <summary>
        /// ascii Xhtml special char scape for character '&'
        /// </summary>
        public const string ASCII_AMPERSAND_SCAPE = @"&#038;";

        /// <summary>
        /// Escapes &amp;, ', ", &gt; and &lt; as numeric references, e.g. Tom &amp; 'Jerry' becomes
        /// Tom &amp;#038; &amp;#039;Jerry&amp;#039;. Input that is already escaped gets escaped
        /// again: &amp;lt; turns into &amp;#038;lt;.
        /// </summary>
        public static string AsciiScape(string str)
        {
            if (StringHelper.IsNullOrEmpty(str))
            {
                // Null and empty input both give an empty string, never null, unlike the lookups
                // in ApplicationSettings.
                return string.Empty;
            }

            // Ampersand must be replaced first, because every later replacement inserts an '&'.
            // Doing it last would turn "<" into &#038;#060; instead of &#060;. The other four
            // don't overlap, so their order is free.
            string rs = str.Replace(HtmlSpecialCharsScapeHelper.AMPERSAND, HtmlSpecialCharsScapeHelper.ASCII_AMPERSAND_SCAPE)
                .Replace(HtmlSpecialCharsScapeHelper.SINGLE_CUOTE, HtmlSpecialCharsScapeHelper.ASCII_SINGLE_CUOTE_SCAPE)
                .Replace(HtmlSpecialCharsScapeHelper.DOUBLE_CUOTE, HtmlSpecialCharsScapeHelper.ASCII_DOUBLE_CUOTE_SCAPE)
                .Replace(HtmlSpecialCharsScapeHelper.RIGHT_ANGLE, HtmlSpecialCharsScapeHelper.ASCII_RIGHT_ANGLE_SCAPE)
                .Replace(HtmlSpecialCharsScapeHelper.LEFT_ANGLE, HtmlSpecialCharsScapeHelper.ASCII_LEFT_ANGLE_SCAPE);
            return rs;

        }
    }
}
