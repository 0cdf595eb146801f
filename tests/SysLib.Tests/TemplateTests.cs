/*
 * Parses small templates with ScriptParser and runs them with ScriptProcessor, using TinyProvider
 * as the handler for the "z" namespace. Run parses the template, registers the provider, executes
 * the script into an output string and returns it. The facts check entity and tag replacement,
 * if/elseif/else branches, block tags that loop, skip or jump, and an include that looks up the
 * including script's open tag.
 */
using System.Collections;
using Evvilix.Sys.Lib.Template;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SysLib.Tests
{
    /// <summary>
    /// A provider as 036's: $z:value[x]; reads a run value, &lt;z:hello name=".."&gt; writes, &lt;z:repeat times=".."&gt;
    /// runs its body again from the closing tag, &lt;z:skip&gt; skips its body, &lt;z:jump&gt; goes on at its closing tag,
    /// &lt;z:parent&gt; writes the name of the innermost open block tag; an include runs "&lt;z:parent&gt;".
    /// </summary>
    class TinyProvider : IScriptProvider
    {
        /// <summary>
        /// Counts every closing tag the processor hands to this provider, so a test can see which
        /// closing tags ran.
        /// </summary>
        public int ClosingCalls;

        public ProviderRetval ProcessEntity(EntityItem item, ScriptRunContext runContext)
        {
            // The value comes from the properties passed to the run; in the first fact,
            // $z:value[user]; gives "Ann".
            runContext.Result = runContext.GetValue(item.Specifier);
            return ProviderRetval.Ok;
        }

        public ProviderRetval ProcessTag(TagItem item, IDictionary attributes, ScriptRunContext runContext)
        {
            switch (item.Name)
            {
                case "hello":
                    runContext.Result = "Hello " + attributes["name"];
                    return ProviderRetval.Ok;
                case "repeat":
                    // Stores the loop count in the run context, where the closing tag reads it
                    // back.
                    runContext.SetValue("left", int.Parse((string)attributes["times"]));
                    return ProviderRetval.Ok;
                case "jump":
                    return ProviderRetval.SkipToClosing;
                case "parent":
                    // GetParentItem(0) gives the innermost open block tag; with no tag open, the
                    // ?. writes null.
                    runContext.Result = runContext.GetParentItem(0)?.Name;
                    return ProviderRetval.Ok;
                default:
                    // skip and any other unknown tag return SkipAll, so the body is dropped and
                    // the closing tag is never called.
                    return ProviderRetval.SkipAll;
            }
        }

        public ProviderRetval ProcessClosingTag(ClosingTagItem item, IDictionary hAttributes, ScriptRunContext runContext)
        {
            ClosingCalls++;
            if (item.Name == "repeat")
            {
                // With times="3", left goes 3→2 and 2→1, each returning Ok, then 1→0 returns
                // SkipAll, so "ab" is written three times.
                var left = (int)runContext.GetValue("left") - 1;
                runContext.SetValue("left", left);
                return left > 0 ? ProviderRetval.Ok : ProviderRetval.SkipAll;
            }
            return ProviderRetval.SkipAll;
        }

        public ProviderRetval GetIncludeScript(IncludeTagItem item, IDictionary hAttributes, ScriptRunContext runContext, IDictionary props)
        {
            // A fresh script is parsed for each include. Its <z:parent> runs inside the including
            // script's repeat, so it writes "repeat".
            item.IncludeScript = new ScriptParser("<z:parent>").ParseScript();
            return ProviderRetval.Ok;
        }
        public ProviderRetval ProcessFunction(FunctionItem item, ArrayList arrParams, ScriptRunContext runContext) => ProviderRetval.ContinuePage;
        public void NotifyEndInclude(IncludeTagItem includeItem, ScriptRunContext runContext, ParsedScript parentScript) { }
    }

    public class TemplateTests
    {
        /// <summary>
        /// The provider is optional so that a caller can pass its own instance and read
        /// ClosingCalls afterwards. The output string starts as null and is filled through ref.
        /// </summary>
        static string Run(string template, IDictionary props, TinyProvider provider = null)
        {
            var parsed = new ScriptParser(template).ParseScript();
            Assert.NotNull(parsed);
            var processor = new ScriptProcessor();
            processor.Namespaces.Add(new ScriptNameSpace("z", provider ?? new TinyProvider()));
            string output = null;
            processor.ExecuteScript(parsed, ref output, props);
            return output;
        }

        [Fact]
        public void EntitiesAndTagsAreReplacedByTheProvider()
        {
            var output = Run("Hi $z:value[user]; <z:hello name=\"World\">!", new Hashtable { ["user"] = "Ann" });
            Assert.Equal("Hi Ann Hello World!", output);
        }

        [Theory]
        [InlineData(1, "[one]")]
        [InlineData(2, "[two]")]
        [InlineData(3, "[other]")]
        public void IfElseIfElseTakesOneBranch(int x, string expected)
        {
            // With x=3 neither comparison holds, so only the else branch writes, giving "[other]".
            var output = Run("[<z:if $z:value[x]; eq 1>one<z:elseif $z:value[x]; eq 2>two<z:else>other</z:if>]", new Hashtable { ["x"] = x });
            Assert.Equal(expected, output);
        }

        [Fact]
        public void BlockTagsLoopSkipAndJumpToClosing()
        {
            var provider = new TinyProvider();
            // jump's body is dropped like skip's, but its closing tag is still called.
            var output = Run("<z:repeat times=\"3\">ab</z:repeat>|<z:skip>hidden</z:skip>|<z:jump>hidden</z:jump>|", new Hashtable(), provider);
            Assert.Equal("ababab|||", output);
            // repeat's closing tag runs 3 times, skip's never, jump's once.
            Assert.Equal(4, provider.ClosingCalls);
        }

        [Fact]
        public void IncludedScriptFindsTheOpenBlockTagOfTheIncludingScript()
        {
            // The hello tag writes "Hello b". The include inside the repeat writes "repeat"
            // between the brackets, and repeat with times="1" stops after one pass.
            Assert.Equal("a Hello b, [repeat]", Run("a <z:hello name=\"b\">, <z:repeat times=\"1\">[<z:include name=\"x\">]</z:repeat>", new Hashtable()));
        }
    }
}
