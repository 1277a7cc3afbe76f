/*
 * Tests the small helpers one at a time: grid layout strings, string checks, enum descriptions,
 * HTML escaping, password rating in C# and in the generated JavaScript, compression, random
 * indexes, hex strings, paths, hashing and the equality of config elements. PageHelperTests sits
 * in its own class in the HttpRuntimeLast.NAME collection because its redirect strings are encoded
 * by HttpUtility, so it runs after the tests that read the config file.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Text;
using com.quadaro.commons.security.serviceprovider.config;
using Xunit;

namespace com.quadaro.commons.Tests
{
    public class HelperTests
    {
        private enum Colour
        {
            /// <summary>
            /// ToDescription is expected to return this attribute's text. Green has no attribute
            /// and is expected to fall back to its name.
            /// </summary>
            [Description("Bright red")]
            Red,
            Green
        }

        [Fact]
        public void GridLayoutPagingAndGrouping()
        {
            // The layout is a list of fields separated by "|". UpdatePage only swaps the number of
            // the "page" field, which here goes from 1 to 4.
            string layout = AspxGridLayoutHelper.UpdatePage("page1|sort1|a3", 4);
            Assert.Equal("page4|sort1|a3", layout);
            Assert.False(AspxGridLayoutHelper.isGrouped(layout));
            Assert.Empty(AspxGridLayoutHelper.GetGroupingColumnsIndex(layout));
            Assert.Equal(layout, AspxGridLayoutHelper.RemoveGroupingByColumn(layout, 3));

            // Grouping by column 2 ascending inserts "group1", raises the sort count from 1 to 2
            // and puts "a2" ahead of the existing "a3" sort.
            string grouped = AspxGridLayoutHelper.AddGroupByColumn(layout, AspxGridSort.SortAscending, 2);
            Assert.Equal("page4|group1|sort2|a2|a3", grouped);
            Assert.True(AspxGridLayoutHelper.isGrouped(grouped));
            Assert.Equal(new[] { 2 }, AspxGridLayoutHelper.GetGroupingColumnsIndex(grouped));

            grouped = AspxGridLayoutHelper.AddGroupByColumn(grouped, AspxGridSort.SortDescending, 5);
            // A second grouping adds "d5" after "a2", so grouped columns stay first in the order
            // they were added and the plain "a3" sort stays last, with group 2 and sort 3.
            Assert.Equal("page4|group2|sort3|a2|d5|a3", grouped);
            Assert.Equal(new[] { 2, 5 }, AspxGridLayoutHelper.GetGroupingColumnsIndex(grouped));
            // Column 3 is sorted but not grouped, so removing its grouping leaves the layout
            // unchanged.
            Assert.Equal(grouped, AspxGridLayoutHelper.RemoveGroupingByColumn(grouped, 3));
            grouped = AspxGridLayoutHelper.RemoveGroupingByColumn(grouped, 2);
            Assert.Equal("page4|group1|sort2|d5|a3", grouped);
            // Removing both groupings gives back exactly the ungrouped layout, including the
            // "group" field disappearing.
            Assert.Equal(layout, AspxGridLayoutHelper.RemoveGroupingByColumn(grouped, 5));
        }

        [Fact]
        public void StringChecks()
        {
            Assert.True(StringHelper.IsNullOrEmpty(null));
            // A string of only whitespace counts as empty, while a string with spaces around a
            // letter does not.
            Assert.True(StringHelper.IsNullOrEmpty(" \t"));
            Assert.False(StringHelper.IsNullOrEmpty(" a "));
            Assert.True(StringHelper.Contains("commons", "mon"));
            // Contains is case-sensitive: "Mon" is not found in "commons".
            Assert.False(StringHelper.Contains("commons", "Mon"));
        }

        [Fact]
        public void EnumDescriptions()
        {
            Assert.Equal("Bright red", Colour.Red.ToDescription());
            Assert.Equal("Green", Colour.Green.ToDescription());
        }

        [Fact]
        public void AsciiScape()
        {
            // Each of the characters < " ' > & is expected to become a numeric "&#" entity, and
            // null or blank input an empty string.
            Assert.Equal("&#060;a title=&#034;Tom&#039;s&#034;&#062;A &#038; B&#060;/a&#062;",
                HtmlSpecialCharsScapeHelper.AsciiScape("<a title=\"Tom's\">A & B</a>"));
            Assert.Equal(string.Empty, HtmlSpecialCharsScapeHelper.AsciiScape(null));
            Assert.Equal(string.Empty, HtmlSpecialCharsScapeHelper.AsciiScape("  "));
        }

        [Fact]
        public void PasswordLevelsAtTheirBounds()
        {
            // The pairs mark the level boundaries: 4 characters stay WEAK even with a digit and a
            // symbol; at 7 characters, adding a symbol to letters and digits moves STRONG to BEST;
            // and 11 letters alone are only MEDIUM, so length alone does not decide the level.
            Assert.Equal(PasswordStrength.NOT_RATED, PasswordHelper.getPasswordStrengthLevel(""));
            Assert.Equal(PasswordStrength.WEAK, PasswordHelper.getPasswordStrengthLevel("ab1!"));
            Assert.Equal(PasswordStrength.MEDIUM, PasswordHelper.getPasswordStrengthLevel("abcde"));
            Assert.Equal(PasswordStrength.MEDIUM, PasswordHelper.getPasswordStrengthLevel("abc123"));
            Assert.Equal(PasswordStrength.STRONG, PasswordHelper.getPasswordStrengthLevel("abc1234"));
            Assert.Equal(PasswordStrength.BEST, PasswordHelper.getPasswordStrengthLevel("abc12!x"));
            Assert.Equal(PasswordStrength.STRONG, PasswordHelper.getPasswordStrengthLevel("abcdefg1"));
            Assert.Equal(PasswordStrength.BEST, PasswordHelper.getPasswordStrengthLevel("abcdefgh1"));
            Assert.Equal(PasswordStrength.MEDIUM, PasswordHelper.getPasswordStrengthLevel("abcdefghijk"));
        }

        [Fact]
        public void JavaScriptPasswordLevelsAreTheSameNumbers()
        {
            // The script is expected to return 0 to 4 in the same order as PasswordStrength's
            // values. The expected fragments match the script's exact spacing and newlines, so
            // reformatting the generated script breaks this test.
            string script = PasswordHelper.getJSPasswordStrengthLevel();
            Assert.StartsWith("function checkpwd_phaseOne(password) {", script);
            Assert.Contains("if (length == 0) {\n        return 0; // not rated", script);
            Assert.Contains("if (length <= 4) {\n        return 1; // weak", script);
            Assert.Contains("return 4;//best", script);
            Assert.Contains("return 3//strong", script);
            Assert.Contains("return 2// medium", script);
        }

        [Fact]
        public void CompressionRoundTrip()
        {
            // 10000 copies of one character are highly repetitive, so the compressed form is
            // expected to be shorter. The string overload is checked separately with non-ASCII
            // text.
            byte[] bytes = Encoding.UTF8.GetBytes(new string('x', 10000));
            byte[] compressed = CompressionHelper.Compress(bytes);
            Assert.True(compressed.Length < bytes.Length);
            Assert.Equal(bytes, CompressionHelper.Decompress(compressed));

            const string TEXT = "hello hello, ñandú über Straße";
            Assert.Equal(TEXT, CompressionHelper.Decompress(CompressionHelper.Compress(TEXT)));
        }

        [Fact]
        public void RandomIndexOutsideTheGivenSet()
        {
            // The index is random, so the call is repeated. 2 is the only value below 5 that is
            // not in the excluded set, so every draw must return it.
            for (int i = 0; i < 20; i++)
            {
                Assert.Equal(2, GeneralHelper.getRandomIndex(5, new[] { 0, 1, 3, 4 }));
            }
        }

        [Fact]
        public void HexStrings()
        {
            // Hex output is expected in upper case, with a zero byte written as "00", while
            // lower-case input is still accepted when parsing.
            Assert.Equal("000AFF", HexStringHelper.BytesToHexString(new byte[] { 0, 10, 255 }));
            Assert.Equal(new byte[] { 0, 10, 255 }, HexStringHelper.HexStringToBytes("000aff"));
        }

        [Fact]
        public void ServerAndClientPaths()
        {
            // A relative name is expected to be joined to the application base directory, and a
            // rooted path to be returned unchanged.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml"), PathHelper.LocateServerPath("data.xml"));
            string rooted = Path.Combine(Path.GetTempPath(), "data.xml");
            Assert.Equal(rooted, PathHelper.LocateServerPath(rooted));
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "data.xml"),
                PathHelper.LocateClientPath("data.xml"));
        }

        [Fact]
        public void Sha256Hash()
        {
            // The second check needs the accented characters to change the hash, so encoding them
            // to '?', as ASCII encoding does, would make the two hashes equal and fail it.
            Assert.Equal("ungWv48Bz+pBQUDeXa4iI7ADYaOWF3qctBD/YfIAFa0=", Sha256Helper.DoHash("abc"));
            Assert.NotEqual(Sha256Helper.DoHash("año"), Sha256Helper.DoHash("aêo"));
        }

        [Fact]
        public void ServiceProviderConfigElementsAreEqualByName()
        {
            // Add and Remove elements are expected to be equal and to share a hash code when their
            // names match, whatever the type name. A ClearConfigElemnt never equals an Add
            // element.
            AddConfigElement add = new AddConfigElement("membership", "Provider, Assembly");
            Assert.Equal("Provider, Assembly", add.TypeName);
            Assert.True(add.Equals(new RemoveConfigElement("membership")));
            Assert.Equal(add.GetHashCode(), new RemoveConfigElement("membership").GetHashCode());
            Assert.False(add.Equals(new RemoveConfigElement("roles")));
            Assert.False(add.Equals(new ClearConfigElemnt()));
        }
    }

    /// <summary>
    /// The redirect strings are encoded by HttpUtility, whose encoder reads the HttpRuntime settings.
    /// </summary>
    [Collection(HttpRuntimeLast.NAME)]
    public class PageHelperTests
    {
        [Fact]
        public void PageCountAndRedirectStrings()
        {
            // 10 items at 3 per page need 4 pages, so the count rounds up. A page size of 0 gives
            // 0 instead of a division error.
            Assert.Equal(4, PageHelper.getPageNumber(10, 3));
            Assert.Equal(0, PageHelper.getPageNumber(9, 0));

            Assert.Equal("list.aspx?id=7", PageHelper.getRedirectString("list.aspx", "id", "7"));
            NameValueCollection values = new NameValueCollection();
            values.Add("id", "7");
            values.Add("q", "a&b c");
            // The pairs are joined with "&", with '&' in a value encoded as %26 and a space as
            // '+'. An empty collection gives the page alone, with no '?'.
            Assert.Equal("list.aspx?id=7&q=a%26b+c", PageHelper.getRedirectString("list.aspx", values));
            Assert.Equal("find.aspx?q=a%26b+c", PageHelper.getRedirectString("find.aspx", "q", "a&b c"));
            Assert.Equal("list.aspx", PageHelper.getRedirectString("list.aspx", new NameValueCollection()));
        }
    }
}
