/*
 * Checks Utility.GetParameterString against a throwaway crawlconfig.xml: it returns the named
 * attribute of the node an XPath selects, decoding XML entities, and returns an empty string when
 * the node or the file is missing.
 */
using System.IO;
using CrawlSetting;
using Xunit;

namespace CrawlTests
{
    public class UtilityTests
    {
        [Fact]
        public void GetParameterString_ReadsAttributeOfMatchingNode()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "crawlconfig.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><server type=\"dest\" cnnstring=\"server=a;password=&amp;&quot;\"></server></root>");

            // The stored value "&amp;&quot;" comes back decoded as & followed by ".
            Assert.Equal("server=a;password=&\"", Utility.GetParameterString(folder, "//server[@type=\"dest\"]", "cnnstring"));
            Assert.Equal("", Utility.GetParameterString(folder, "//server[@type=\"source\"]", "cnnstring"));
            // A folder that does not exist yields an empty string rather than an exception.
            Assert.Equal("", Utility.GetParameterString(Path.Combine(folder, "missing"), "//server[@type=\"dest\"]", "cnnstring"));
            // Removal happens only if every assert passed.
            Directory.Delete(folder, true);
        }
    }
}
