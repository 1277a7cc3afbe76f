/*
 * Computes page counts and builds redirect URLs with URL-encoded query strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

namespace com.quadaro.commons
{
    public class PageHelper
    {
        public static int getPageNumber(int itemCount, int pageSize)
        {
            double pageNumber = 0;
            if (pageSize > 0)
            {
                // The division is done in double so that Ceiling rounds partial pages up: 25 items
                // with pageSize 10 give 2.5 and so 3 pages; a pageSize of zero or less yields 0.
                pageNumber = (double)itemCount / pageSize;
            }

            int page= (int)Math.Ceiling(pageNumber);
            return page;
        }

        public static string getRedirectString(string pageURL, string parameter, string value)
        {
            return String.Format("{0}?{1}={2}", pageURL, HttpUtility.UrlEncode(parameter), HttpUtility.UrlEncode(value));
        }

        public static string getRedirectString(string pageURL, NameValueCollection values)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(pageURL);
            sb.Append("?");
            foreach(String key in values.Keys)
            {
                sb.Append(String.Format("{0}={1}&", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(values[key])));
            }
            // Drops the trailing '&' after the last pair; with an empty collection it drops the
            // '?' instead, leaving just pageURL.
            sb.Remove(sb.Length-1, 1);
            return sb.ToString();
        }

    }
}
