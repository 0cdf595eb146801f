using System.Collections;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Template;
using Xunit;

namespace WebBase.Tests
{
    /// <summary>
    /// The z: template language as the shop runs it: a ScriptProcessor with the "z" namespace handled by
    /// EvvilixScriptProvider (the tags and entities that need no data class or session).
    /// </summary>
    public class TemplateLanguageTests
    {
        /// <summary>
        /// The output is passed by ref and starts as null. Without props the run gets an empty
        /// Hashtable, so $z:config finds no property.
        /// </summary>
        private static string Run(string template, IDictionary props = null)
        {
            var processor = new ScriptProcessor { Namespaces = { new ScriptNameSpace("z", new EvvilixScriptProvider(null)) } };
            var parsed = new ScriptParser(template).ParseScript();
            string result = null;
            processor.ExecuteScript(parsed, ref result, props ?? new Hashtable());
            return result;
        }

        /// <summary>
        /// The until bound is inclusive: 1 to 3 gives three bodies, and 10 stepping by −3 ends
        /// exactly on 1. When start lies past until and no step is given, the body runs zero times
        /// and only the text after the tag remains.
        /// </summary>
        [Theory]
        [InlineData("<z:loop alias=\"i\" until=\"3\">[$z:index[i];]</z:loop>", "[1][2][3]")]
        [InlineData("<z:loop alias=\"i\" start=\"10\" until=\"1\" step=\"-3\">$z:index[i];,</z:loop>", "10,7,4,1,")]
        [InlineData("<z:loop alias=\"i\" start=\"5\" until=\"1\">x</z:loop>done", "done")]
        public void LoopRepeatsItsBodyAndIndexGivesTheCounter(string template, string expected)
        {
            Assert.Equal(expected, Run(template));
        }

        /// <summary>
        /// The row order is mode, expected, value. The "can" mode gives the same slug as
        /// Linkifyer.CanonicalizeString.
        /// </summary>
        [Theory]
        [InlineData("html", "a &amp; b", "a & b")]
        [InlineData("url", "a+b%26c", "a b&c")]
        [InlineData("js", "it\\u0027s", "it's")]
        [InlineData("can", "blaabaer-oel", "Blåbær & Øl")]
        public void EscapeEncodesByMode(string mode, string expected, string value)
        {
            Assert.Equal(expected, Run("<z:escape mode=\"" + mode + "\" value=\"" + value + "\" />"));
        }

        [Fact]
        public void ConfigEntityReadsTheIncludedModuleProperties()
        {
            var props = new Hashtable { ["color"] = "red" };
            // A ".exists" suffix yields "T" or "F", and the bare name yields the property's value.
            Assert.Equal("T|F|red", Run("$z:config[color.exists];|$z:config[size.exists];|$z:config[color];", props));
        }
    }
}
