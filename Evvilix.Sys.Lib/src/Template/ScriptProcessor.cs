/*
 * Renders a parsed template by walking its item list with an index that can jump. Text items go
 * straight into the run context's output builder. Entities, tags, closing tags, functions and
 * includes go to the IScriptProvider registered for the item's namespace, and its ProviderRetval
 * answer decides whether the index advances, skips to a closing tag, loops back after a start tag
 * or ends the page. If-chains are resolved here: their operands are evaluated through the
 * provider, then a compact logic string is reduced step by step to '+' or '-'. That string is made
 * of operand letters, arithmetic symbols, comparison digits, 'a'/'n'/'o' connectives and
 * parentheses. One ScriptRunContext serves the whole run, including included scripts, so output,
 * named values and the stack of open block tags carry across includes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;

namespace Evvilix.Sys.Lib.Template
{
    /// <summary>
    /// Holds no unmanaged state. Its only configuration is the namespace list, which must be filled
    /// before ExecuteScript because provider lookups read it during the run.
    /// </summary>
    public class ScriptProcessor : IDisposable
    {
        public ScriptProcessor()
        {
            Namespaces = new List<ScriptNameSpace>();
        }

        /// <summary>
        /// Maps a namespace string to its provider. Lookups take the first entry whose NameSpace
        /// matches exactly, so a later duplicate namespace is never used. Nested processors created
        /// for ParsedScript attribute values share this same list instance.
        /// </summary>
        public List<ScriptNameSpace> Namespaces { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing is released here. Being virtual, it lets a derived class add cleanup, and both
        /// Dispose and the finalizer route through it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        ~ScriptProcessor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Uses ordinal string equality (the == operator), so namespace matching is case-sensitive.
        /// Returns null when no entry matches, and the executor then skips every non-text item of
        /// that namespace.
        /// </summary>
        public IScriptProvider GetProviderForNamespace(string @namespace)
        {
            return (from t in Namespaces where t.NameSpace == @namespace select t.Provider).FirstOrDefault();
        }

        /// <summary>
        /// Starts a run with a fresh context whose CurrentScript is the given script.
        /// _DoExecuteScript leaves the whole rendered text in runctx.Result, so outText receives
        /// everything rendered, or an empty string if Result is null.
        /// </summary>
        public int ExecuteScript(ParsedScript script, ref string outText)
        {
            var runctx = new ScriptRunContext { CurrentScript = script };
            var iRetVal = _DoExecuteScript(script, runctx);
            outText = runctx.Result != null ? runctx.Result.ToString() : "";
            return iRetVal;
        }

        /// <summary>
        /// Same as the two-argument form, but each dictionary entry is first stored as a named
        /// value in the context, so providers can read it through GetValue. A null dictionary is
        /// accepted and seeds nothing.
        /// </summary>
        public int ExecuteScript(ParsedScript script, ref string outText, IDictionary hProperties)
        {
            var runctx = new ScriptRunContext { CurrentScript = script };
            if (hProperties != null)
            {
                foreach (DictionaryEntry objProperty in hProperties)
                {
                    runctx.SetValue(objProperty.Key, objProperty.Value);
                }
            }
            var iRetVal = _DoExecuteScript(script, runctx);
            outText = runctx.Result != null ? runctx.Result.ToString() : "";
            return iRetVal;
        }

        /// <summary>
        /// Interpreter loop. Every branch sets i and ends with continue, so control can advance by
        /// one, jump to a closing tag, jump back after a start tag, or be set to Count to stop.
        /// Provider calls see the item's position through runctx.CurrentIndex and hand back output
        /// through runctx.Result, which is reset to null before each call so leftover text from an
        /// earlier item is not appended twice. Null items are skipped. The method returns 0 on
        /// every path.
        /// </summary>
        private int _DoExecuteScript(ParsedScript script, ScriptRunContext runctx)
        {
            int iRetVal = 0, i = 0;
            var sb = runctx.OutputBuilder;

            // The provider for namespace "z" is looked up once, before the loop, and "z" items
            // reuse it instead of scanning Namespaces each time. Changes to Namespaces during the
            // run therefore do not affect "z" items.
            var zprovider = GetProviderForNamespace("z");
            while (i < script.ScriptItems.Count)
            {
                var objScriptItem = script.ScriptItems[i];
                if (objScriptItem == null)
                {
                    i++;
                    continue;
                }
                //get the script provider for this namespace


                IScriptProvider objProvider;

                if (objScriptItem.Namespace == "z")
                {
                    objProvider = zprovider;
                }
                else
                {
                    objProvider = GetProviderForNamespace(objScriptItem.Namespace);
                }
                // Exact type checks are used throughout, so a subclass of one of these item types
                // matches no branch and reaches the final line that stops the run. Text is copied
                // to the output even when its namespace has no provider.
                if (objScriptItem.GetType() == typeof(TextItem))
                {
                    if (((TextItem)objScriptItem).Text != null)
                    {
                        sb.Append(((TextItem)objScriptItem).Text);
                    }
                    i++;
                    continue;
                }
                // An entity's Result is emitted only when the provider answers ContinueModified.
                // Any other answer except AbortPage discards whatever the provider put in Result
                // and moves to the next item.
                if (objScriptItem.GetType() == typeof(EntityItem))
                {
                    if (objProvider != null)
                    {
                        runctx.Result = null;
                        runctx.CurrentIndex = i;
                        var ret = objProvider.ProcessEntity((EntityItem)objScriptItem, runctx);
                        if (ret == ProviderRetval.ContinueModified)
                        {
                            if (runctx.Result != null)
                            {
                                sb.Append(runctx.Result);
                            }
                        }
                        else if (ret == ProviderRetval.AbortPage)
                        {
                            i = script.ScriptItems.Count;
                            continue;
                        }
                    }
                    i++;
                    continue;
                }
                // Opening tag. When the tag has a matching closing item (ClosingTag > 0), an entry
                // pairing this script with the tag's index is pushed before the provider runs. The
                // provider can therefore already see this tag as the innermost open block through
                // GetParentIndex(0).
                if (objScriptItem.GetType() == typeof(TagItem))
                {
                    if (objProvider != null)
                    {
                        runctx.CurrentIndex = i;
                        runctx.Result = null;
                        if (((TagItem)objScriptItem).ClosingTag > 0)
                        {
                            runctx.TagStack.Push(new DictionaryEntry(script, runctx.CurrentIndex));
                        }
                        // _EvalAttributes clears Result again after evaluating, so values computed
                        // for attributes never reach the output. Only what ProcessTag itself
                        // leaves in Result is appended, and it is appended whatever the return
                        // value.
                        var attr = _EvalAttributes(((TagItem)objScriptItem).Attributes, objProvider, runctx);
                        var ret = objProvider.ProcessTag((TagItem)objScriptItem, attr, runctx);
                        if (runctx.Result != null)
                        {
                            sb.Append(runctx.Result);
                        }
                        if (ret == ProviderRetval.AbortPage)
                        {
                            i = script.ScriptItems.Count;
                            continue;
                        }
                        // A tag with no closing item has nothing to skip or pop, so every
                        // remaining return value just advances.
                        if (((TagItem)objScriptItem).ClosingTag == 0)
                        {
                            i++;
                            continue;
                        }
                        // SkipToClosing lands on the closing item itself rather than past it.
                        // ProcessClosingTag therefore still runs for this block, and the block's
                        // stack entry is popped there.
                        if (ret == ProviderRetval.SkipToClosing)
                        {
                            i = ((TagItem)objScriptItem).ClosingTag;
                            continue;
                        }
                        // AbortTag jumps past the closing item without calling ProcessClosingTag,
                        // so the entry pushed above is popped here instead. Example: a tag at 4
                        // with ClosingTag 9 resumes at 10.
                        if (ret == ProviderRetval.AbortTag)
                        {
                            i = ((TagItem)objScriptItem).ClosingTag + 1;
                            runctx.TagStack.Pop();
                            continue;
                        }
                        if (ret == ProviderRetval.ContinueModified)
                        {
                            i++;
                            continue;
                        }
                    }
                    i++;
                    continue;
                }
                // Closing tag of a block. Attribute evaluation and the provider call mirror the
                // opening tag, and any Result is appended regardless of the return value.
                if (objScriptItem.GetType() == typeof(ClosingTagItem))
                {
                    if (objProvider != null)
                    {
                        runctx.Result = null;
                        runctx.CurrentIndex = i;
                        var attr = _EvalAttributes(((ClosingTagItem)objScriptItem).Attributes, objProvider, runctx);
                        var ret = objProvider.ProcessClosingTag((ClosingTagItem)objScriptItem, attr, runctx);
                        if (runctx.Result != null)
                        {
                            sb.Append(runctx.Result);
                        }
                        if (ret == ProviderRetval.AbortPage)
                        {
                            i = script.ScriptItems.Count;
                            continue;
                        }
                        // Either answer closes the block: the open-tag entry is popped and
                        // execution continues after the closing item.
                        if (ret == ProviderRetval.AbortTag || ret == ProviderRetval.SkipToClosing)
                        {
                            runctx.TagStack.Pop();
                            i++;
                            continue;
                        }
                        // ContinueModified repeats the block body. Execution resumes at the item
                        // after the start tag without popping and without calling ProcessTag
                        // again, so the opening tag's stack entry stays for the next pass.
                        // Example: StartTag 4 sends control back to item 5.
                        if (ret == ProviderRetval.ContinueModified)
                        {
                            i = ((ClosingTagItem)objScriptItem).StartTag + 1;
                            continue;
                        }
                    }
                    i++;
                    continue;
                }
                // If-chains. An item with StartTag 0 opens a chain and has its condition
                // evaluated. An item with a nonzero StartTag is handled as a later branch of a
                // chain whose taken branch has just ended, so it jumps past its ClosingTag.
                if (objScriptItem.GetType() == typeof(IfTagItem))
                {
                    if (((IfTagItem)objScriptItem).StartTag == 0)
                    {
                        if (objProvider != null)
                        {
                            // While the condition is false (-1), control moves to the item at
                            // FalseTag. If that item is another IfTagItem, its condition is tested
                            // in turn with the first branch's provider; otherwise the loop stops
                            // there. The i++ below then enters the body after whichever item was
                            // chosen. Results of 1 and 0 both keep the current branch. Example: an
                            // if at 2 is false and its FalseTag 6 is a true else-if, so execution
                            // resumes at 7.
                            while ((_EvalCondition((IfTagItem)objScriptItem, objProvider, runctx)) < 0)
                            {
                                i = ((IfTagItem)objScriptItem).FalseTag;
                                objScriptItem = script.ScriptItems[i];
                                if (objScriptItem.GetType() != typeof(IfTagItem))
                                {
                                    break;
                                }
                            }
                        }
                        i++;
                    }
                    else
                    {
                        // Example: a later branch at 6 whose ClosingTag is 12 sends control to 13.
                        i = ((IfTagItem)objScriptItem).ClosingTag+1;
                    }
                    continue;
                }
                // When the false path selects an else item, the i++ above steps past it. Flow that
                // arrives at an else item directly skips the else body by jumping past ClosingTag.
                if (objScriptItem.GetType() == typeof(ElseTagItem))
                {
                    i = ((ElseTagItem)objScriptItem).ClosingTag + 1;
                    continue;
                }
                if (objScriptItem.GetType() == typeof(EndifTagItem))
                {
                    i++;
                    continue;
                }
                // Include. The provider receives the evaluated attributes and a copy of the
                // current named values. On ContinueModified, the item's IncludeScript, when not
                // null, is run inline.
                if (objScriptItem.GetType() == typeof(IncludeTagItem))
                {
                    if (objProvider != null)
                    {
                        var objAttributes = _EvalAttributes(((IncludeTagItem)objScriptItem).Attributes, objProvider, runctx);
                        // The Hashtable copy lets the provider change the values passed to the
                        // included script without altering the caller's dictionary.
                        IDictionary oldAttributes = runctx.Attributes != null
                            ? new Hashtable(runctx.Attributes)
                            : new Hashtable();
                        var ret = objProvider.GetIncludeScript((IncludeTagItem)objScriptItem, objAttributes, runctx, oldAttributes);
                        if (ret == ProviderRetval.ContinueModified)
                        {
                            if (((IncludeTagItem)objScriptItem).IncludeScript != null)
                            {
                                var htOldAttributes = runctx.Attributes;
                                // The included script runs with the copied values, its own
                                // CurrentScript and this same context, so its output goes into the
                                // same builder and its block tags share the tag stack. The
                                // recursive call ends by setting Result to the whole builder text,
                                // which the next provider call or the final assignment overwrites.
                                // CurrentScript and Attributes are restored afterwards, so GetItem
                                // and GetValue again refer to the including script.
                                runctx.Attributes = oldAttributes;
                                runctx.CurrentScript = ((IncludeTagItem)objScriptItem).IncludeScript;
                                _DoExecuteScript(((IncludeTagItem)objScriptItem).IncludeScript, runctx);
                                objProvider.NotifyEndInclude(((IncludeTagItem)objScriptItem), runctx, script);
                                runctx.CurrentScript = script;
                                runctx.Attributes = htOldAttributes;
                            }
                        }
                        else if (ret == ProviderRetval.AbortPage)
                        {
                            i = script.ScriptItems.Count;
                            continue;
                        }
                    }
                    i++;
                    continue;
                }
                // Function call. Parameters are evaluated in order into a list. As with entities,
                // the provider's Result is emitted only on ContinueModified.
                if (objScriptItem.GetType() == typeof(FunctionItem))
                {
                    if (objProvider != null)
                    {
                        runctx.Result = null;
                        runctx.CurrentIndex = i;
                        var parms = _EvalAttributes(((FunctionItem)objScriptItem).Parameters, objProvider, runctx);
                        var ret = objProvider.ProcessFunction((FunctionItem)objScriptItem, parms, runctx);
                        if (ret == ProviderRetval.ContinueModified)
                        {
                            if (runctx.Result != null)
                            {
                                sb.Append(runctx.Result);
                            }
                        }
                        else if (ret == ProviderRetval.AbortPage)
                        {
                            i = script.ScriptItems.Count;
                            continue;
                        }
                    }
                    i++;
                    continue;
                }
                // An item whose exact type matches none of the branches above ends the run, and
                // items after it are not rendered.
                i = script.ScriptItems.Count;
            }

            // Result receives all output built so far, which ExecuteScript copies into outText. In
            // an included run this is the shared builder's text for the whole outer run up to that
            // point.
            runctx.Result = sb.ToString();
            return iRetVal;
        }

        /// <summary>
        /// Evaluates a single item to a value rather than to output. Text yields its string,
        /// entities and functions yield what the provider leaves in Result (their return value is
        /// ignored), and expressions are reduced through their tree. Any other object is returned
        /// as given, which is how literal operands pass through unchanged. So are text with a null
        /// Text and an entity or function without a provider.
        /// </summary>
        public object ExecuteScriptItem(object currentItem, IScriptProvider currentProvider,
            ScriptRunContext runctx)
        {
            object result = currentItem;

            if (currentItem.GetType() == typeof(TextItem))
            {
                if (((TextItem)currentItem).Text != null)
                {
                    result = ((TextItem)currentItem).Text;
                }
            }
            else if (currentItem.GetType() == typeof(EntityItem))
            {
                if (currentProvider != null)
                {
                    currentProvider.ProcessEntity((EntityItem)currentItem, runctx);
                    result = runctx.Result;
                }

            }
            else if (currentItem.GetType() == typeof(FunctionItem))
            {
                if (currentProvider != null)
                {
                    var parms = _EvalAttributes(((FunctionItem)currentItem).Parameters, currentProvider, runctx);
                    currentProvider.ProcessFunction((FunctionItem)currentItem, parms, runctx);
                    result = runctx.Result;
                }
            }
            else if (currentItem.GetType() == typeof(ExpressionItem))
            {
                result = _ExecuteExpressionItem((ExpressionItem)currentItem, currentProvider, runctx);
            }
            return result;
        }

        /// <summary>
        /// Parses a numeric operand after dropping one leading '#' marker, following the current
        /// culture. A null string, or text that double.Parse rejects, gives 0 because the exception
        /// is swallowed. Example: "#12.5" gives 12.5 and "#x" gives 0. The first character is read
        /// before the length check, so the string must not be empty; _CompareStrings calls it only
        /// with non-empty text.
        /// </summary>
        private static double _GetNumber(string str)
        {
            double result = 0;
            if (str != null)
            {
                if (str[0] == '#' && str.Length > 1)
                {
                    str = str.Substring(1);
                }
                try
                {
                    result = double.Parse(str);
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Parses a date operand after dropping one leading '£' marker. Null, or "today" in any
        /// case, gives the current date. Anything else goes to DateTime.Parse, whose exception on
        /// unparseable text is not caught here and propagates out of condition evaluation. The same
        /// non-empty precondition as _GetNumber applies.
        /// </summary>
        private static DateTime _GetDate(string str)
        {
            var result = DateTime.Today;
            if (str != null)
            {
                if (str[0] == '£' && str.Length > 1)
                {
                    str = str.Substring(1);
                }
                if (str.Equals("today", StringComparison.OrdinalIgnoreCase))
                {
                    result = DateTime.Today;
                }
                else
                {
                    result = DateTime.Parse(str);
                }
            }
            return result;
        }

        /// <summary>
        /// Null, the empty string and the word "null" in any case all count as missing values in
        /// comparisons.
        /// </summary>
        private static bool _IsNullString(string value)
        {
            return string.IsNullOrEmpty(value) || value.Equals("null", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Missing values sort before everything else and equal each other. If either side starts
        /// with '#', both are compared as numbers; otherwise, if either starts with '£', both are
        /// compared as dates; otherwise string.CompareTo is used, which is culture-sensitive.
        /// Example: "#10" against "9" compares 10 with 9 and gives 1, while "10" against "9"
        /// compares as text and gives a negative value.
        /// </summary>
        private static int _CompareStrings(string left, string right)
        {
            int result;
            if (_IsNullString(left))
            {
                if (!_IsNullString(right))
                {
                    result = -1;
                }
                else
                {
                    result = 0;
                }
            }
            else if (_IsNullString(right))
            {
                result = 1;
            }
            else if (left[0] == '#' || right[0] == '#')
            {
                double objValLeft = _GetNumber(left);
                double objValRight = _GetNumber(right);
                result = objValLeft.CompareTo(objValRight);
            }
            else if (left[0] == '£' || right[0] == '£')
            {
                DateTime objValLeft = _GetDate(left);
                DateTime objValRight = _GetDate(right);
                result = objValLeft.CompareTo(objValRight);
            }
            else
            {
                result = left.CompareTo(right);
            }
            return result;
        }

        /// <summary>
        /// Picks the comparison domain from the runtime types. If either side is an int, both go
        /// through Convert(0) and compare as integers. Otherwise, if either is a double, both
        /// compare as doubles. Otherwise both become strings and go to _CompareStrings. The int
        /// check comes first, so an int against a double is compared through the integer path.
        /// </summary>
        private static int _CompareObjects(object objLeft, object objRight)
        {
            int result;
            if ((objLeft != null && objLeft.GetType() == typeof(int))
                || ((objRight != null && objRight.GetType() == typeof(int))))
            {
                int valLeft = objLeft.Convert(0);
                int valRight = objRight.Convert(0);
                result = valLeft.CompareTo(valRight);
            }
            else if ((objLeft != null && objLeft.GetType() == typeof(double))
                     || (objRight != null && objRight.GetType() == typeof(double)))
            {
                double valLeft = objLeft.Convert(0D);
                double valRight = objRight.Convert(0D);
                result = valLeft.CompareTo(valRight);
            }
            else
            {
                var left = objLeft.Convert<string>(null);
                var right = objRight.Convert<string>(null);
                result = _CompareStrings(left, right);
            }
            return result;
        }

        /// <summary>
        /// A null needle counts as found, even in a null haystack, while a null haystack never
        /// contains a non-null needle. Matching is ordinal and ignores case. The same rules apply
        /// to _StartsWith and _EndsWith below.
        /// </summary>
        private static bool _ContainsString(string left, string right)
        {
            bool result;
            if (right == null)
            {
                result = true;
            }
            else
            {
                result = !(left == null) && left.IndexOf(right, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return result;
        }

        private static bool _StartsWith(string left, string right)
        {
            bool result;
            if (right == null)
            {
                result = true;
            }
            else
            {
                result = (left != null) && left.StartsWith(right, StringComparison.OrdinalIgnoreCase);
            }
            return result;
        }

        private static bool _EndsWith(string left, string right)
        {
            bool result;
            if (right == null)
            {
                result = true;
            }
            else
            {
                result = !(left == null) && left.EndsWith(right, StringComparison.OrdinalIgnoreCase);
            }
            return result;
        }

        /// <summary>
        /// Applies one comparison code from the logic string. Read from the branches: '0' is equal,
        /// '1' greater or equal, '2' less or equal, '3' less than, '4' greater than and '5' not
        /// equal. '6' is contains, '7' starts with and '8' ends with, and these three compare
        /// ToString forms. Any other code yields false.
        /// </summary>
        private static bool _EvalExpression(object left, char @operator, object right)
        {
            bool result;
            switch (@operator)
            {
                case '0':
                    if (_CompareObjects(left, right) != 0)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    break;
                case '1':
                    if (_CompareObjects(left, right) < 0)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    break;
                case '2':
                    if (_CompareObjects(left, right) > 0)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    break;
                case '3':
                    if (_CompareObjects(left, right) >= 0)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    break;
                case '4':
                    if (_CompareObjects(left, right) <= 0)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    break;
                case '5':
                    if (_CompareObjects(left, right) == 0)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    break;
                case '6':
                    result = _ContainsString(left != null ? left.ToString() : null, right != null ? right.ToString() : null);
                    break;
                case '7':
                    result = _StartsWith(left != null ? left.ToString() : null, right != null ? right.ToString() : null);
                    break;
                case '8':
                    result = _EndsWith(left != null ? left.ToString() : null, right != null ? right.ToString() : null);
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reduces a flat run of truth values ('+' true, '-' false) joined by connectives to one
        /// character. Each connective and its two neighbours become one value: 'a' gives '-' if the
        /// right side is '-', else the left; 'n' gives '-' if the right side is '+', else the left;
        /// 'o' gives '+' if the right side is '+', else the left. All 'a' fold first, then 'n',
        /// then 'o'. Example: "+o-a-" becomes "+o-", then "+". A connective at either end returns
        /// 'e'.
        /// </summary>
        private static char _ProcessLogicPart(string logicStringPart)
        {
            char myresult = '+';

            int index = logicStringPart.IndexOf('a');
            while (index >= 0)
            {
                char eVal;
                if (index > 0 && index + 1 < logicStringPart.Length)
                {
                    if (logicStringPart[index + 1] == '-')
                    {
                        eVal = '-';
                    }
                    else
                    {
                        eVal = logicStringPart[index - 1];
                    }
                    logicStringPart = logicStringPart.Substring(0, index - 1) + eVal
                                      + logicStringPart.Substring(index + 2);
                }
                else
                {
                    return 'e';
                }
                index = logicStringPart.IndexOf('a');
            }
            index = logicStringPart.IndexOf('n');
            while (index >= 0)
            {
                char eVal;
                if (index > 0 && index + 1 < logicStringPart.Length)
                {
                    if (logicStringPart[index + 1] == '+')
                    {
                        eVal = '-';
                    }
                    else
                    {
                        eVal = logicStringPart[index - 1];
                    }
                    logicStringPart = logicStringPart.Substring(0, index - 1) + eVal
                                      + logicStringPart.Substring(index + 2);
                }
                else
                {
                    return 'e';
                }
                index = logicStringPart.IndexOf('n');
            }
            index = logicStringPart.IndexOf('o');
            while (index >= 0)
            {
                char eVal;
                if (index > 0 && index + 1 < logicStringPart.Length)
                {
                    if (logicStringPart[index + 1] == '+')
                    {
                        eVal = '+';
                    }
                    else
                    {
                        eVal = logicStringPart[index - 1];
                    }
                    logicStringPart = logicStringPart.Substring(0, index - 1) + eVal
                                      + logicStringPart.Substring(index + 2);
                }
                else
                {
                    return 'e';
                }
                index = logicStringPart.IndexOf('o');
            }
            // The first remaining character is the result; an empty string keeps the initial '+'.
            if (logicStringPart.Length > 0)
                myresult = logicStringPart[0];
            return myresult;
        }

        /// <summary>
        /// Replaces the inclusive span iIndex..jIndex with one character, which is how a group such
        /// as "A1B" or "(X)" collapses to its value. Example: ("A1BaC0D", 0, 2, '+') gives "+aC0D".
        /// A null string yields just the character, and a negative iIndex yields null.
        /// </summary>
        private static string _LogicReplaceChar(string logicString, int iIndex, int jIndex, char cReplace)
        {
            string result = null;
            if (logicString != null)
            {
                if (iIndex > 0)
                {
                    if (jIndex + 1 < logicString.Length)
                    {
                        result = logicString.Substring(0, iIndex) + cReplace + logicString.Substring(jIndex + 1);
                    }
                    else
                    {
                        result = logicString.Substring(0, iIndex) + cReplace;
                    }
                }
                else if (iIndex == 0)
                {
                    if (jIndex + 1 < logicString.Length)
                    {
                        result = cReplace + logicString.Substring(jIndex + 1);
                    }
                    else
                    {
                        result = cReplace.ToString();
                    }
                }
            }
            else
            {
                result = cReplace.ToString();
            }
            return result;
        }

        /// <summary>
        /// Arithmetic for the logic-string path. If either side is a double or a string, both are
        /// converted to double; otherwise both are converted to int. A null side does not select
        /// the double path. ',', '.' and unknown operators give 0. Integer division or modulo by
        /// zero throws DivideByZeroException, which the catch turns into 0, while double division
        /// by zero yields infinity or NaN.
        /// </summary>
        private static object _EvalMathematical(object left, char @operator, object right)
        {
            if (left?.GetType() == typeof(double) || right?.GetType() == typeof(double) || left?.GetType() == typeof(string) || right?.GetType() == typeof(string) )
            {
                double dResult = 0;
                var valLeft = left.Convert(0D);
                var valRight = right.Convert(0D);

                try
                {
                    switch (@operator)
                    {
                        case '*':
                            dResult = valLeft * valRight;
                            break;
                        case '/':
                            dResult = valLeft / valRight;
                            break;
                        case '+':
                            dResult = valLeft + valRight;
                            break;
                        case '-':
                            dResult = valLeft - valRight;
                            break;
                        case ',':
                            break;
                        case '.':
                            break;
                        case '%':
                            dResult = valLeft % valRight;
                            break;
                    }
                }
                catch (Exception)
                {
                    dResult = 0;
                }

                return dResult;
            }
            else
            {
                int iResult = 0;
                var valLeft = left.Convert(0);
                var valRight = right.Convert(0);

                try
                {
                    switch (@operator)
                    {
                        case '*':
                            iResult = valLeft * valRight;
                            break;
                        case '/':
                            iResult = valLeft / valRight;
                            break;
                        case '+':
                            iResult = valLeft + valRight;
                            break;
                        case '-':
                            iResult = valLeft - valRight;
                            break;
                        case ',':
                            break;
                        case '.':
                            break;
                        case '%':
                            iResult = valLeft % valRight;
                            break;
                    }
                }
                catch
                {
                    iResult = 0;
                }
                return iResult;
            }
        }

        /// <summary>
        /// Arithmetic for expression trees, keyed by ZOperator. A null side returns the other side
        /// unchanged. Multiplication and division always use doubles, as do double or string
        /// operands, so int 7 ZOP_DIV int 2 gives 3.5 rather than 3. The remaining int operations
        /// return an int. A modulo-by-zero exception in that path returns 0, and an operator
        /// outside the five handled ones also gives 0.
        /// </summary>
        private static object _EvalMathematical_1(object left, ZOperator @operator, object right)
        {
            if (left == null)
            {
                return right;
            }
            if (right == null)
            {
                return left;
            }
            if (left.GetType() == typeof(double) || right.GetType() == typeof(double) || left.GetType() == typeof(string) || right.GetType() == typeof(string) || @operator == ZOperator.ZOP_MULT || @operator == ZOperator.ZOP_DIV)
            {
                double dResult = 0;
                var valLeft = left.Convert(0D);
                var valRight = right.Convert(0D);
                try
                {
                    switch (@operator)
                    {
                        case ZOperator.ZOP_MULT:
                            dResult = valLeft * valRight;
                            break;
                        case ZOperator.ZOP_DIV:
                            dResult = valLeft / valRight;
                            break;
                        case ZOperator.ZOP_PLUS:
                            dResult = valLeft + valRight;
                            break;
                        case ZOperator.ZOP_MINUS:
                            dResult = valLeft - valRight;
                            break;
                        case ZOperator.ZOP_MOD:
                            dResult = valLeft % valRight;
                            break;
                    }
                }
                catch (Exception)
                {
                    dResult = 0;
                }
                return dResult;
            }
            else
            {
                int valLeft = left.Convert(0);
                int valRight = right.Convert(0);
                try
                {
                    switch (@operator)
                    {
                        case ZOperator.ZOP_MULT:
                            return valLeft * valRight;
                        case ZOperator.ZOP_DIV:
                            return valLeft / valRight;
                        case ZOperator.ZOP_PLUS:
                            return valLeft + valRight;
                        case ZOperator.ZOP_MINUS:
                            return valLeft - valRight;
                        case ZOperator.ZOP_MOD:
                            return valLeft % valRight;
                    }
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Folds every occurrence of one arithmetic operator in the logic string. Uppercase letters
        /// name operands by position, with 'A' being operandResult[0]. Each "X op Y" is computed,
        /// the result is appended to operandResult, and the three characters become the letter for
        /// the new position. Stepping i back re-examines the new letter, so chains fold left to
        /// right. Example: operands [2, 3, 4] and "A*B*C" become D=6 with "D*C", then E=24 with
        /// "E". Always returns true.
        /// </summary>
        private static bool _DoMathematical(char cMath, ref string logicString, IList operandResult)
        {
            int size = logicString.Length;
            for (int i = 0;  i< size; i++)
            {
                if (logicString[i] >= 'A' && logicString[i] <= 'Z')
                {
                    if (i + 2 < logicString.Length)
                    {
                        if (logicString[i + 1] == cMath && logicString[i + 2] >= 'A' && logicString[i + 2] <= 'Z')
                        {
                            int iValueLeft = logicString[i] - 'A';
                            int iValueRight = logicString[i + 2] - 'A';
                            var objRes = _EvalMathematical(operandResult[iValueLeft], logicString[i + 1], operandResult[iValueRight]);
                            // The letter comes from the list length before the Add, so it names
                            // the value about to be appended.
                            var cRes = (char)(operandResult.Count + 'A');
                            operandResult.Add(objRes);

                            logicString = _LogicReplaceChar(logicString, i, i + 2, cRes);

                            size = logicString.Length;
                            i--;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes parentheses around a single character, such as the "(D)" left by arithmetic
        /// inside brackets, so the second round of arithmetic can combine it with its neighbours.
        /// Returns false when a '(' sits within the last two characters and so cannot enclose a
        /// value.
        /// </summary>
        private static bool _ClearSingleParenthesis(ref string logicString)
        {
            for (int index = 0; index < logicString.Length; index++)
            {
                if (logicString[index] == '(')
                {
                    if (index + 2 < logicString.Length)
                    {
                        if (logicString[index + 2] == ')')
                        {
                            char replacement = logicString[index + 1];
                            logicString = _LogicReplaceChar(logicString, index, index + 2, replacement);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Evaluates an if condition. Operands become a lettered list, then LogicString is
        /// rewritten in stages: arithmetic, removal of single-value parentheses, arithmetic again,
        /// comparisons to '+'/'-', bracketed connectives from the innermost out, then the remaining
        /// string. Returns 1 for true, -1 for false, and 0 when the string is malformed at any
        /// stage. Example: operands evaluating to 1, 2 and 3 with "(A+B)0C" become "(D)0C", then
        /// "D0C", then "+" because 3 equals 3, giving 1.
        /// </summary>
        private int _EvalCondition(IfTagItem ifTag, IScriptProvider currentProvider, ScriptRunContext runctx)
        {
            var operandResult = new ArrayList();

            int myresult = 0;

            // Operands are evaluated in order, so provider side effects happen in that order. Each
            // operand's position becomes its letter.
            for (int i = 0; i < ifTag.Operands.Count; i++)
            {
                object operand = ifTag.Operands[i];
                object objResult = this.ExecuteScriptItem(operand, currentProvider, runctx);
                operandResult.Add(objResult);
            }
            string logicString = ifTag.LogicString;
            // Each operator gets its own full pass in this fixed order, so all '*' groups are
            // folded before any '/', and so on.
            if (_DoMathematical('*', ref logicString, operandResult) != true)
            {
                return 0;
            }
            if (_DoMathematical('/', ref logicString, operandResult) != true)
            {
                return 0;
            }
            if (_DoMathematical('%', ref logicString, operandResult) != true)
            {
                return 0;
            }
            if (_DoMathematical('+', ref logicString, operandResult) != true)
            {
                return 0;
            }
            if (_DoMathematical('-', ref logicString, operandResult) !=  true)
            {
                return 0;
            }
            // The second round combines values that stayed enclosed in parentheses until the
            // single-character brackets were removed. Example: "(D)*C" only becomes foldable as
            // "D*C".
            if (_ClearSingleParenthesis(ref logicString) != true)
            {
                return 0;
            }
            if (_DoMathematical('*', ref logicString, operandResult) != true)
            {
                return 0;
            }
            if (_DoMathematical('/', ref logicString, operandResult) != true)
            {
                return 0;
            }
            if (_DoMathematical('%', ref logicString, operandResult) != true)
            {
                return 0;
            }
            if (_DoMathematical('+', ref logicString, operandResult) != true)
            {
                return 0;
            }
            if (_DoMathematical('-', ref logicString, operandResult) != true)
            {
                return 0;
            }
            // Every remaining letter must start a "letter digit letter" comparison, which becomes
            // '+' or '-'. A lone letter, or a letter followed by anything else, makes the
            // condition malformed (0). What remains is a string of truth values, connectives and
            // brackets.
            for (int i = 0; i < logicString.Length; i++)
            {
                if (logicString[i] >= 'A' && logicString[i] <= 'Z')
                {
                    if (i + 2 < logicString.Length)
                    {
                        if (logicString[i + 1] >= '0' && logicString[i + 1] <= '9' && logicString[i + 2] >= 'A' && logicString[i + 2] <= 'Z')
                        {
                            int iValueLeft = logicString[i] - 'A';
                            int iValueRight =  logicString[i + 2] - 'A';
                            bool bExpressionResult = _EvalExpression(operandResult[iValueLeft], logicString[i + 1], operandResult[iValueRight]);
                            char eVal;
                            if (bExpressionResult == true)
                            {
                                eVal = '+';
                            }
                            else
                            {
                                eVal = '-';
                            }

                            logicString = _LogicReplaceChar(logicString, i, i + 2, eVal);
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            // Resolves brackets innermost first. The first ')' is paired with the nearest '('
            // before it, the content is folded by _ProcessLogicPart and the whole bracket is
            // replaced by its value, then the search restarts. Example: "+a(-o+)" becomes "+a+". A
            // ')' with no '(' before it gives 0.
            int index = logicString.IndexOf(')');
            while (index >= 0)
            {
                int iLeftBracket;
                for (iLeftBracket = index - 1; iLeftBracket >= 0; iLeftBracket--)
                {
                    if (logicString[iLeftBracket] == '(')
                    {
                        break;
                    }
                }
                if (iLeftBracket >= 0)
                {
                    var logicstringpart = logicString.Substring(iLeftBracket + 1, index - iLeftBracket - 1);
                    char stringValues = _ProcessLogicPart(logicstringpart);
                    if (stringValues == 'e')
                    {
                        return 0;
                    }
                    logicString = _LogicReplaceChar(logicString, iLeftBracket, index, stringValues);
                    index = logicString.IndexOf(')');
                }
                else
                {
                    return 0;
                }
            }
            // An 'e', or any character other than '+' or '-', leaves the result 0.
            var logicResult = _ProcessLogicPart(logicString);
            if (logicResult == '+')
            {
                myresult = 1;
            }
            else if (logicResult == '-')
            {
                myresult = -1;
            }

            return  myresult;
        }

        /// <summary>
        /// Evaluates each tag attribute value into a new HybridDictionary under the same key. If
        /// storing a key fails, the exception is swallowed and that attribute is dropped. Result is
        /// cleared afterwards because entity and function evaluation leave values there, and
        /// callers append any non-null Result as output. Empty or null input gives null, not an
        /// empty dictionary.
        /// </summary>
        private IDictionary _EvalAttributes(IDictionary hAttributes, IScriptProvider provider,
            ScriptRunContext runctx)
        {
            var evaluatedAttributes = new HybridDictionary();
            if (hAttributes != null)
            {
                IDictionaryEnumerator objEnum = hAttributes.GetEnumerator();
                while (objEnum.MoveNext())
                {
                    var objVal = _EvalAttribute(objEnum.Value, provider, runctx);
                    try
                    {
                        evaluatedAttributes[objEnum.Key] = objVal;
                    }
                    catch
                    {
                    }
                }
            }
            runctx.Result = null;
            if (evaluatedAttributes.Count > 0)
            {
                return evaluatedAttributes;
            }
            return null;
        }

        /// <summary>
        /// List form used for function parameters. It keeps order and position, including null
        /// values. Returns null for a null or empty list.
        /// </summary>
        private ArrayList _EvalAttributes(IList attributes, IScriptProvider provider, ScriptRunContext runctx)
        {
            if (attributes != null)
            {
                var evaluatedAttributes = new ArrayList(attributes.Count);
                foreach (var objAttrib in attributes)
                {
                    var objVal = _EvalAttribute(objAttrib, provider, runctx);
                    evaluatedAttributes.Add(objVal);
                }
                runctx.Result = null;
                if (evaluatedAttributes.Count > 0)
                {
                    return evaluatedAttributes;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns one stored attribute or parameter into its value. Entities and functions go
        /// through ExecuteScriptItem, expressions through their tree, and nested parsed scripts are
        /// rendered to a string. Anything else is a literal returned as is, and null stays null.
        /// </summary>
        private object _EvalAttribute(object objValue, IScriptProvider provider, ScriptRunContext runctx)
        {
            object result = null;
            if (objValue != null)
            {
                if (objValue is EntityItem)
                {
                    result = ExecuteScriptItem(objValue, provider, runctx);
                }
                else if (objValue is ParsedScript)
                {
                    // The nested script runs in a separate processor that shares the namespace
                    // list but gets a fresh context from ExecuteScript. It therefore renders into
                    // its own builder and does not see this run's named values or open-tag stack.
                    using (var scriptParse = new ScriptProcessor())
                    {
                        scriptParse.Namespaces = Namespaces;
                        string strOut = null;
                        scriptParse.ExecuteScript((ParsedScript)objValue, ref strOut);
                        result = strOut;
                    }
                }
                else if (objValue is FunctionItem)
                {
                    result = ExecuteScriptItem(objValue, provider, runctx);
                }
                else if (objValue is ExpressionItem)
                {
                    result = _ExecuteExpressionItem((ExpressionItem)objValue, provider, runctx);
                }
                else if (objValue != null)
                {
                    result = objValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Evaluates an expression tree depth-first. An operator node evaluates its left subtree,
        /// then its right, then combines them with _EvalMathematical_1 using the ZOperator in Data;
        /// any other node's Data is evaluated as a script item. A missing child yields null.
        /// Example: a PLUS node over a leaf 2 and a MULT node over 3 and 4 gives 2 + 12.0 = 14.0, a
        /// double because multiplication uses doubles.
        /// </summary>
        private object _GetOperand(ZExpressionNode node, IScriptProvider currentProvider, ScriptRunContext runctx)
        {
            if (node == null)
            {
                return null;
            }
            if (node.NodeType == NodeType.NODEOPERATOR)
            {
                var valleft = _GetOperand((ZExpressionNode)node.Left, currentProvider, runctx);
                var valright = _GetOperand((ZExpressionNode)node.Right, currentProvider, runctx);
                return _EvalMathematical_1(valleft, (ZOperator)node.Data, valright);
            }
            return ExecuteScriptItem(node.Data, currentProvider, runctx);
        }

        
        /// <summary>
        /// The result can be an int, a double, or whatever a lone leaf evaluates to.
        /// </summary>
        private object _ExecuteExpressionItem(ExpressionItem item, IScriptProvider currentProvider,
            ScriptRunContext runctx)
        {
            return _GetOperand(item.ZExpression.Root, currentProvider, runctx);
        }
    }
}
