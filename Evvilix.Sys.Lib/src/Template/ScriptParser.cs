/*
 * Turns template text into a flat ParsedScript list of text, entity and tag items, and links
 * paired tags to each other by list index. ParseScript walks the text with a Script cursor: '$'
 * starts an entity, '<' starts a tag, '##' starts a line comment, and everything in between
 * becomes text items. Conditional tags are linked through _AppendToIfChain and _CloseIfChain, and
 * other closing tags through _CloseTag, so each opening item learns its partner's index and the
 * partner learns the opening item's index. Tag attributes are decoded by a marker prefix and may
 * recurse into a new ScriptParser or into the expression builder that feeds ZExpression. A bad
 * entity, a bad condition, or an unmatched endif, elseif, else or closing tag makes ParseScript
 * return null.
 */
namespace Evvilix.Sys.Lib.Template
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using Evvilix.Sys.Lib.Collection;
    using Evvilix.Sys.Lib.Convert;
    using Evvilix.Sys.Lib.Utils;

    /// <summary>
    /// Represents the ScriptParser class.
    /// </summary>
    public class ScriptParser
    {
        /// <summary>
        /// Template text passed to the constructor; only the parameterless ParseScript reads it.
        /// </summary>
        private readonly string m_strScriptText;

        /// <summary>Constructor</summary>
        /// <param name="strScriptText">The script text.</param>
        public ScriptParser(string strScriptText)
        {
            // Nothing is parsed here; ParsedScript stays null until the parameterless ParseScript
            // is called.
            ParsedScript = null;
            m_strScriptText = strScriptText;
        }

        /// <summary>Parsed Script</summary>
        public ParsedScript ParsedScript { get; private set; }

        /// <summary>Parses the script.</summary>
        /// <returns>A ParsedScript object.</returns>
        public ParsedScript ParseScript()
        {
            // The result is cached in ParsedScript, so a failed parse replaces any earlier result
            // with null.
            ParsedScript = ParseScript(m_strScriptText);
            return ParsedScript;
        }

        /// <summary>Parses the script.</summary>
        /// <param name="strExpression">The expression.</param>
        /// <returns>A ParsedScript object.</returns>
        public ParsedScript ParseScript(string strExpression)
        {
            // Items are appended in document order, and the index AddItem returns is what the
            // if-chain and closing-tag helpers store to link partners. iStartText marks where the
            // pending run of plain text began, and each recognised construct first flushes the
            // text from there up to its own start.
            var pScript = new ParsedScript();
            var vScript = new Script(strExpression);
            var iStartText = 0;
            vScript.SkipWhiteSpaces();

            while (vScript.More)
            {
                // A '$' that does not form an entity is passed over by one character and stays
                // part of the surrounding text.
                if (vScript.CurChar == '$')
                {
                    var iEntity = vScript.Offset;
                    if (vScript.GetEntity())
                    {
                        _AddText(pScript, vScript.Expression, iStartText, iEntity);
                        iStartText = vScript.Offset;
                        // After GetEntity the cursor sits past the entity, so the next text run
                        // starts there. An entity without a namespace or name aborts the whole
                        // parse.
                        var vEntity = _MakeEntityItem(vScript.Namespace, vScript.Name, vScript.Value);
                        if (vEntity != null)
                        {
                            pScript.AddItem(vEntity);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        vScript.IncOffset();
                    }
                }
                else
                    if (vScript.CurChar == '@')
                {
                    // '@' is passed over like any other text character at this level.
                    vScript.IncOffset();
                }
                else
                        if (vScript.CurChar == '<')
                {
                    // As with entities, a '<' that GetTag does not accept is kept as text.
                    var iTag = vScript.Offset;
                    if (vScript.GetTag())
                    {
                        _AddText(pScript, vScript.Expression, iStartText, iTag);

                        // Whitespace right after a tag is skipped before the next text run starts,
                        // so it never reaches a text item.
                        vScript.SkipWhiteSpaces();
                        iStartText = vScript.Offset;

                        // The if family is checked before the generic closing-tag case, so a
                        // closing 'if' tag becomes an EndifTagItem rather than a ClosingTagItem.
                        if (vScript.Name == "if")
                        {
                            if (vScript.IsClosingTag)
                            {
                                // The endif is added first so that its index exists. _CloseIfChain
                                // then links the open members of the chain to it, and fails when
                                // no opening if in the same namespace is found.
                                var vEndifTag = _MakeEndifTagItem(vScript.Namespace);
                                var iEndifTag = pScript.AddItem(vEndifTag);
                                if (!_CloseIfChain(pScript, iEndifTag))
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                // An if without condition text gets null from _MakeIfTagItem, and
                                // the parse is aborted.
                                var vIfTag = _MakeIfTagItem("if", vScript.Namespace, vScript.Value);
                                if (vIfTag != null)
                                {
                                    pScript.AddItem(vIfTag);
                                }
                                else
                                {
                                    return null;
                                }
                            }
                        }
                        else
                                    if (vScript.Name == "elseif")
                        {
                            // elseif is parsed like if, then attached after the last open
                            // condition of the nearest unfinished chain; if there is no such
                            // chain, the parse fails.
                            var vElseifTag = _MakeIfTagItem("elseif", vScript.Namespace, vScript.Value);
                            if (vElseifTag != null)
                            {
                                var iElseif = pScript.AddItem(vElseifTag);
                                if (!_AppendToIfChain(pScript, iElseif))
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                                        if (vScript.Name == "else")
                        {
                            // else carries no condition and is linked into the chain the same way
                            // as elseif.
                            var vElseTag = _MakeElseTagItem(vScript.Namespace);
                            var iElseTag = pScript.AddItem(vElseTag);
                            if (!_AppendToIfChain(pScript, iElseTag))
                            {
                                return null;
                            }
                        }
                        else
                                            if (vScript.Name == "include")
                        {
                            // An include without attribute text produces no item and is dropped
                            // without failing the parse.
                            var vIncludeTag = _MakeIncludeTagItem(vScript.Namespace, vScript.Value);
                            if (vIncludeTag != null)
                            {
                                pScript.AddItem(vIncludeTag);
                            }
                        }
                        else
                                                if (vScript.IsClosingTag)
                        {
                            // Any other closing tag must match an earlier unclosed tag of the same
                            // name and namespace, otherwise the parse fails.
                            var vClosingTag = _MakeClosingTagItem(vScript.Namespace, vScript.Name, vScript.Value);
                            var iCloseTag = pScript.AddItem(vClosingTag);
                            if (!_CloseTag(pScript, iCloseTag))
                            {
                                return null;
                            }
                        }
                        else
                        {
                            // TAG
                            var vTag = _MakeTagItem(vScript.Namespace, vScript.Name, vScript.Value);
                            // Generic opening tags are not checked for a partner here; one that is
                            // never closed keeps ClosingTag 0.
                            if (vTag != null)
                            {
                                pScript.AddItem(vTag);
                            }
                        }
                    }
                    else
                    {
                        vScript.IncOffset();
                    }
                }
                else
                            if (vScript.CurChar == '#')
                {
                    // A single '#' is plain text; only '##' starts a comment.
                    vScript.IncOffset();
                    if (vScript.CurChar == '#')
                    {
                        // Offset is on the second '#', so Offset - 1 ends the text just before the
                        // first one.
                        _AddText(pScript, vScript.Expression, iStartText, vScript.Offset - 1);
                        vScript.IncOffset(); // go past the second comment indicator
                        // The comment runs to the newline, and whitespace is then skipped before
                        // the next text run starts.
                        while (vScript.More && !vScript.IsNewline)
                        {
                            vScript.IncOffset();
                        }
                        vScript.SkipWhiteSpaces();
                        iStartText = vScript.Offset;
                    }
                }
                else
                {
                    vScript.IncOffset();
                }
            }
            // Flushes the trailing text. Because _MakeTextItem always returns an item, an empty
            // text item is added even when the script ends with a tag.
            _AddText(pScript, vScript.Expression, iStartText, vScript.Offset);

            return pScript;
        }

        /// <summary>Makes the Text Item.</summary>
        /// <param name="strExpression">The expression.</param>
        /// <param name="iStart">The start position.</param>
        /// <param name="iEnd">The end position.</param>
        /// <returns>A Text Script Item.</returns>
        private static TextItem _MakeTextItem(string strExpression, int iStart, int iEnd)
        {
            // The end is clamped to the string length, and an empty or inverted range yields empty
            // text, so callers may pass any offsets. For example, 'ab$x' with start 0 and end 2
            // gives 'ab', while start 3 and end 1 gives ''.
            if (iEnd > strExpression.Length)
            {
                iEnd = strExpression.Length;
            }
            var vText = new TextItem
            {
                Name = "text",
                Namespace = "z"
            };
            if ((iEnd > iStart) && (iStart < strExpression.Length))
            {
                vText.Text = strExpression.Substring(iStart, iEnd - iStart);
            }
            else
            {
                vText.Text = "";
            }
            return vText;
        }

        /// <summary>Make the Entity Item.</summary>
        /// <param name="nameSpace">The namespace.</param>
        /// <param name="name">The name.</param>
        /// <param name="specifier">The specifier.</param>
        /// <returns>A Entity Script Item.</returns>
        private static EntityItem _MakeEntityItem(string nameSpace, string name, string specifier)
        {
            // Returns null unless both namespace and name are set. ParseScript treats that null as
            // fatal, while _MakeIfTagItem marks it with '?'.
            EntityItem vEntity = null;
            if ((nameSpace != null) && (name != null))
            {
                vEntity = new EntityItem
                {
                    Name = name,
                    Namespace = nameSpace,
                    Specifier = specifier
                };
                // The full specifier is always kept. The left and right parts are filled only when
                // SplitKeyword returns a result, and the code then reads that result's first two
                // elements.
                var s = Utilities.SplitKeyword(specifier);
                if (s != null)
                {
                    vEntity.LeftSpecifier = s[0];
                    vEntity.RightSpecifier = s[1];
                }
            }
            return vEntity;
        }

        /// <summary>Makes the Tag Item.</summary>
        /// <param name="strNamespace">The namespace.</param>
        /// <param name="strName">The name.</param>
        /// <param name="strSpecifier">The specifier.</param>
        /// <returns>A Tag Script Item.</returns>
        private TagItem _MakeTagItem(string strNamespace, string strName, string strSpecifier)
        {
            // Opening tags decode attributes with _EvalTagAttributes, whose markers differ from
            // the ones _EvalAttributes reads for closing and include tags.
            TagItem vTag = null;
            if ((strNamespace != null) && (strName != null))
            {
                vTag = new TagItem
                {
                    Name = strName,
                    Namespace = strNamespace
                };

                if (strSpecifier != null)
                {
                    vTag.Attributes = _EvalTagAttributes(strSpecifier);
                }
            }
            return vTag;
        }

        /// <summary>Makes the Closing Tag Item.</summary>
        /// <param name="strNamespace">The namespace.</param>
        /// <param name="strName">The name.</param>
        /// <param name="strSpecifier">The specifier.</param>
        /// <returns>A Closing Tag Script Item.</returns>
        private ClosingTagItem _MakeClosingTagItem(string strNamespace, string strName, string strSpecifier)
        {
            // Returns null without a namespace or name; attributes are decoded with
            // _EvalAttributes.
            ClosingTagItem vTag = null;
            if ((strNamespace != null) && (strName != null))
            {
                vTag = new ClosingTagItem
                {
                    Name = strName,
                    Namespace = strNamespace
                };
                if (strSpecifier != null)
                {
                    vTag.Attributes = _EvalAttributes(strSpecifier);
                }
            }
            return vTag;
        }

        /// <summary>Makes the Include Tag Item.</summary>
        /// <param name="strNamespace">The namespace.</param>
        /// <param name="strSpecifier">The specifier.</param>
        /// <returns>A Include Tag Script Item.</returns>
        private IncludeTagItem _MakeIncludeTagItem(string strNamespace, string strSpecifier)
        {
            // Both the namespace and the attribute text are required; IncludeScript is left null
            // here.
            IncludeTagItem vIncludeTag = null;
            if ((strNamespace != null) && (strSpecifier != null))
            {
                vIncludeTag = new IncludeTagItem
                {
                    Name = "include",
                    Namespace = strNamespace,
                    IncludeScript = null,
                    Attributes = _EvalAttributes(strSpecifier)
                };
            }
            return vIncludeTag;
        }

        /// <summary>Makes the If Tag Item.</summary>
        /// <param name="strName">The name.</param>
        /// <param name="strNamespace">The namespace.</param>
        /// <param name="strSpecifier">The specifier.</param>
        /// <returns>A If Tag Script Item.</returns>
        private static IfTagItem _MakeIfTagItem(string strName, string strNamespace, string strSpecifier)
        {
            // Besides keeping the raw ConditionText, the condition is split into Operands and a
            // LogicString. In the LogicString each operand is replaced by a letter ('A' for the
            // first, 'B' for the second and so on), while parentheses and operator characters are
            // copied. For example, parentheses around an entity, an operator and the number 5 give
            // '(A' + operator + 'B)', with Operands holding the EntityItem and the int 5.
            IfTagItem vIfTag = null;
            if ((strNamespace != null) && (strSpecifier != null))
            {
                vIfTag = new IfTagItem
                {
                    Namespace = strNamespace,
                    Name = strName,
                    ConditionText = strSpecifier
                };
                var alOperands = new ArrayList();
                var sLogic = "";
                var cOperator = 'A';
                var vScript = new Script(strSpecifier);
                while (vScript.Offset < vScript.Length)
                {
                    if (vScript.CurChar == '(')
                    {
                        sLogic += "(";
                        vScript.IncOffset();
                    }
                    else
                        if (vScript.CurChar == ')')
                    {
                        sLogic += ")";
                        vScript.IncOffset();
                    }
                    else
                            if (vScript.CurChar == '$')
                    {
                        // A '$' that does not form an entity makes the whole condition invalid. An
                        // entity lacking a namespace or name becomes '?' and adds no operand, and
                        // the letter is not advanced, so letters still match positions in
                        // Operands.
                        if (vScript.GetEntity())
                        {
                            ScriptItem vItem = _MakeEntityItem(vScript.Namespace, vScript.Name, vScript.Value);
                            if (vItem != null)
                            {
                                alOperands.Add(vItem);
                                sLogic += cOperator;
                                cOperator++;
                            }
                            else
                            {
                                sLogic += "?";
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                                if ((vScript.CurChar == '"') ||
                             (vScript.CurChar == '\''))
                    {
                        // Quoted strings become TextItem operands holding what GetQuotedString
                        // returns; a null from it invalidates the condition.
                        var strQt = vScript.GetQuotedString();
                        if (strQt != null)
                        {
                            ScriptItem vItem = _MakeTextItem(strQt, 0, strQt.Length);
                            if (vItem != null)
                            {
                                alOperands.Add(vItem);
                                sLogic += cOperator;
                                cOperator++;
                            }
                            else
                            {
                                sLogic += "?";
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                                    if (((vScript.CurChar >= '0') &&
                               (vScript.CurChar <= '9')) ||
                             ((vScript.CurChar == '-') &&
                              (vScript.PeekChar >= '0') &&
                              (vScript.PeekChar <= '9')))
                    {
                        // A digit, or a '-' directly followed by a digit, starts a number. Values
                        // containing '.' or ',' or longer than four characters are stored as
                        // double, others as int. So '12' and '-123' give ints, while '12345',
                        // '-1234' and '1.5' give doubles.
                        var strDigit = vScript.GetNumber();
                        if ((strDigit.IndexOf('.') >= 0) ||
                            (strDigit.IndexOf(',') >= 0) ||
                            (strDigit.Length > 4))
                        {
                            alOperands.Add(strDigit.Convert(0.0));
                        }
                        else
                        {
                            int iNr = strDigit.Convert(0);
                            alOperands.Add(iNr);
                        }
                        sLogic += cOperator;
                        cOperator++;
                    }
                    else
                    {
                        // Anything else must be an operator character. GetOperator returns ' '
                        // when there is none, which invalidates the condition.
                        var chLogic = vScript.GetOperator();
                        if (chLogic != ' ')
                        {
                            sLogic += chLogic;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    // Whitespace between tokens is skipped after each token.
                    vScript.SkipWhiteSpaces();
                }
                vIfTag.LogicString = sLogic;
                vIfTag.Operands = alOperands;
            }
            return vIfTag;
        }

        /// <summary>Makes the Else Tag Script Item.</summary>
        /// <param name="strNamespace">The namespace.</param>
        /// <returns>An Else Tag Script Item.</returns>
        private static ElseTagItem _MakeElseTagItem(string strNamespace)
        {
            // else and endif carry no condition, so they are always built; their namespace is what
            // the chain helpers match on.
            return new ElseTagItem
            {
                Name = "else",
                Namespace = strNamespace
            };
        }

        /// <summary>Makes the Endif Tag Script Item.</summary>
        /// <param name="strNamespace">The namespace.</param>
        /// <returns>An Endif Tag Script Item.</returns>
        private static EndifTagItem _MakeEndifTagItem(string strNamespace)
        {
            // StartTag is filled later by _CloseIfChain once the head of the chain is found.
            return new EndifTagItem
            {
                Name = "endif",
                Namespace = strNamespace
            };
        }

        /// <summary>Makes the Expression Script Item.</summary>
        /// <param name="strExpression">The expression.</param>
        /// <returns>An Execute Script Item.</returns>
        private ExpressionItem _MakeExpressionItem(string strExpression)
        {
            // Returns null when the text yields no expression tree, which leaves the attribute out
            // of the tag's dictionary.
            var vExp = new ExpressionItem {Expression = strExpression};
            if (!_ParseExpression(strExpression, vExp.ZExpression))
            {
                return null;
            }
            return vExp;
        }

        /// <summary>Close the IfChain, Closing Tag.</summary>
        /// <param name="pscript">The parsed script.</param>
        /// <param name="iEndifTag">The endif tag.</param>
        /// <returns>true, if success</returns>
        private static bool _CloseIfChain(ParsedScript pscript, int iEndifTag)
        {
            ScriptItem vItem;
            // Scans backwards from the endif, skipping items of other namespaces and chains that
            // are already closed (ClosingTag not 0). Each open if, elseif and else met on the way
            // gets ClosingTag set to the endif, and conditions without a FalseTag jump to it. The
            // scan stops at the chain head, recognised by StartTag 0, whose index is stored in the
            // endif. Example: if at 3, elseif at 7, else at 10 and endif at 12 give all three
            // ClosingTag 12 and give the endif StartTag 3.
            var ns = pscript.GetItem(iEndifTag).Namespace;
            for (var i = iEndifTag - 1; i >= 0; i--)
            {
                vItem = pscript.GetItem(i);
                if (vItem.GetType() == typeof(IfTagItem))
                {
                    if (((IfTagItem)vItem).ClosingTag == 0 &&
                        vItem.Namespace == ns)
                    {
                        ((IfTagItem)vItem).ClosingTag = iEndifTag;
                        // Setting FalseTag on the last condition also marks it as finished, so
                        // _AppendToIfChain will not attach a later elseif or else to this closed
                        // chain.
                        if (((IfTagItem)vItem).FalseTag == 0)
                        {
                            ((IfTagItem)vItem).FalseTag = iEndifTag;
                        }
                        // Index 0 can mean 'not set' because ParseScript adds a text item before
                        // every tag, so no tag sits at index 0 in a script it builds.
                        if (((IfTagItem)vItem).StartTag == 0)
                        {
                            vItem = pscript.GetItem(iEndifTag);
                            ((EndifTagItem)vItem).StartTag = i;
                            return true;
                        }
                    }
                }
                else
                    if (vItem.GetType() == typeof(ElseTagItem))
                {
                    if (((ElseTagItem)vItem).ClosingTag == 0 &&
                        vItem.Namespace == ns)
                    {
                        ((ElseTagItem)vItem).ClosingTag = iEndifTag;
                    }
                }
            }
            // No open if was found in the namespace, so the endif is unmatched.
            return false;
        }

        /// <summary>Appends to the If Chain.</summary>
        /// <param name="pscript">The parsed script.</param>
        /// <param name="iChainTag">The chain tag.</param>
        /// <returns>true, if success</returns>
        private static bool _AppendToIfChain(ParsedScript pscript, int iChainTag)
        {
            ScriptItem vItem = null;
            // Finds the nearest earlier if or elseif of the same namespace whose FalseTag is still
            // 0. That is the last condition of the open chain, because earlier conditions already
            // point at their successors. Its FalseTag becomes the new item, and the new item's
            // StartTag is set to the chain head. With if at 3 and elseif at 7, an else at 10 sets
            // the elseif's FalseTag to 10 and its own StartTag to 3.
            var ns = pscript.GetItem(iChainTag).Namespace;
            for (var i = iChainTag - 1; i >= 0; i--)
            {
                vItem = pscript.GetItem(i);
                if (vItem.GetType() == typeof(IfTagItem) &&
                    ((IfTagItem)vItem).FalseTag == 0 &&
                    vItem.Namespace == ns)
                {
                    var first_condition = i;
                    ((IfTagItem)vItem).FalseTag = iChainTag;
                    // A head has StartTag 0 and is its own head, whereas an elseif carries the
                    // head's index.
                    if (((IfTagItem)vItem).StartTag > 0)
                    {
                        first_condition = ((IfTagItem)vItem).StartTag;
                    }
                    vItem = pscript.GetItem(iChainTag);
                    // ParseScript passes in only two kinds here: an elseif, which is an IfTagItem,
                    // or an ElseTagItem.
                    if (vItem.GetType() == typeof(IfTagItem))
                    {
                        ((IfTagItem)vItem).StartTag = first_condition;
                    }
                    else
                    {
                        ((ElseTagItem)vItem).StartTag = first_condition;
                    }
                    return true;
                }
            }
            // No open condition exists, so an elseif or else without a preceding if fails the
            // parse.
            return false;
        }

        /// <summary>Close the Closing Tag.</summary>
        /// <param name="pscript">The parsed script.</param>
        /// <param name="iCloseTag">The close tag.</param>
        /// <returns>true, if success</returns>
        private static bool _CloseTag(ParsedScript pscript, int iCloseTag)
        {
            // Pairs the closing tag with the nearest earlier unclosed TagItem of the same name and
            // namespace, so nested tags with the same name close innermost first. GetType() must
            // equal TagItem exactly, which excludes derived item types. Both sides are then
            // linked: the tag's ClosingTag and the closing tag's StartTag.
            var i = iCloseTag - 1;
            var strName = pscript.GetItem(iCloseTag).Name;
            var strNamespace = pscript.GetItem(iCloseTag).Namespace;
            ScriptItem vTag;
            while (i >= 0)
            {
                vTag = pscript.GetItem(i);
                if (vTag.Name == strName && vTag.Namespace == strNamespace &&
                    vTag.GetType() == typeof(TagItem) &&
                    ((TagItem)vTag).ClosingTag == 0)
                {
                    ((TagItem)vTag).ClosingTag = iCloseTag;
                    ((ClosingTagItem)pscript.GetItem(iCloseTag)).StartTag = i;
                    return true;
                }
                i--;
            }
            return false;
        }

        /// <summary>Add the Expression Text Item.</summary>
        /// <param name="pscript">The parsed script.</param>
        /// <param name="strExpression">The expression.</param>
        /// <param name="iStartText">The start position.</param>
        /// <param name="iEndText">The end position.</param>
        private static void _AddText(ParsedScript pscript, string strExpression, int iStartText, int iEndText)
        {
            // Always adds an item, possibly with empty text, because _MakeTextItem never returns
            // null.
            var vTextItem = _MakeTextItem(strExpression, iStartText, iEndText);
            if (vTextItem != null)
            {
                pscript.AddItem(vTextItem);
            }
        }

        /// <summary>Eval the attributes.</summary>
        /// <param name="strExpression">The expression.</param>
        /// <returns>An Hashtable of the attributes.</returns>
        private static Hashtable _EvalAttributes(string strExpression)
        {
            // Each raw value from GetAttributes starts with a marker character. 'Q' and 'A' keep
            // the rest as a string, '@' parses the rest as a nested template, and '$' parses the
            // whole value, marker included, as an entity. Any other marker, a null value, or an
            // entity that fails to parse stores null under the key, unlike _EvalTagAttributes,
            // which leaves such keys out.
            var vScript = new Script(strExpression);
            var vAttr = vScript.GetAttributes();
            var vAttrList = new Hashtable();

            if ((vAttr != null) && (vAttr.Count > 0))
            {
                IDictionaryEnumerator vEnum = vAttr.GetEnumerator();
                while (vEnum.MoveNext())
                {
                    var  key        = (string)vEnum.Key;
                    var  strAttrVal = (string)vEnum.Value;
                    object objValue = null;
                    if (strAttrVal != null)
                    {
                        if (strAttrVal[0] == 'Q')
                        {
                            objValue = strAttrVal.Substring(1);
                        }
                        else
                        {
                            if (strAttrVal[0] == '@')
                            {
                                // The nested parse uses a fresh ScriptParser, so the value is a
                                // ParsedScript, or null if that parse fails.
                                var vSP = new ScriptParser(strAttrVal.Substring(1));
                                objValue = vSP.ParseScript();
                            }
                            else
                            {
                                if (strAttrVal[0] == '$')
                                {
                                    var vScr = new Script(strAttrVal);
                                    if (vScr.GetEntity())
                                    {
                                        objValue = _MakeEntityItem(vScr.Namespace, vScr.Name,
                                            vScr.Value);
                                    }
                                }
                                else
                                {
                                    if (strAttrVal[0] == 'A')
                                    {
                                        objValue = strAttrVal.Substring(1);
                                    }
                                }
                            }
                        }
                    }
                    // Storing into a Hashtable throws for a null key; such a failure is swallowed
                    // and that entry is lost.
                    try
                    {
                        vAttrList[key] = objValue;
                    }
                    catch
                    {
                    }
                }
            }
            // An empty result is returned as null rather than as an empty table.
            return vAttrList.Count > 0 ? vAttrList : null;
        }

        /// <summary>Eval the tag attributes.</summary>
        /// <param name="strExpression">The expression.</param>
        /// <returns>A dictionary of the attributes.</returns>
        private IDictionary _EvalTagAttributes(string strExpression)
        {
            // Values from SeperateAttributes use other markers: 'Q' for quoted text, 'S' for a
            // nested script, and 'E' for an expression compiled into an ExpressionItem. Null or
            // empty values, unknown markers and values that fail to build are left out, so every
            // stored value is non-null.
            var vScript = new Script(strExpression);
            var vAttr = vScript.SeperateAttributes();
            var vAttrList = new HybridDictionary();

            if ((vAttr != null) && (vAttr.Count > 0))
            {
                IDictionaryEnumerator vEnum = vAttr.GetEnumerator();
                while (vEnum.MoveNext())
                {
                    var key         = (string)vEnum.Key;
                    var strAttrVal  = (string)vEnum.Value;
                    object objValue = null;
                    if (!string.IsNullOrEmpty( strAttrVal))
                    {
                        if (strAttrVal[0] == 'Q' )     // Quoted text
                        {
                            objValue = strAttrVal.Substring(1);
                        }
                        else
                        {
                            if (strAttrVal[0] == 'S')   // Script
                            {
                                var vSP = new ScriptParser(strAttrVal.Substring(1));
                                var op1 = vSP.ParseScript();
                                objValue = op1;
                            }
                            else
                            {
                                if (strAttrVal[0] == 'E')   // Expression
                                {
                                    objValue = _MakeExpressionItem(strAttrVal.Substring(1));
                                }
                            }
                        }
                    }
                    if (objValue != null)
                    {
                        vAttrList.Add(key, objValue);
                    }
                }
            }
            // An empty result is returned as null rather than as an empty dictionary.
            return vAttrList.Count > 0 ? vAttrList : null;
        }

        /// <summary>
        /// Builds an expression tree by feeding tokens left to right into a ZExpression, which
        /// takes operator precedence from ZPrecedence. A parenthesised part is parsed recursively
        /// into its own node and added as one subtree. Entities, quoted strings and numbers become
        /// operands as in conditions. Returns null when GetParenthesisContent, GetEntity or
        /// GetQuotedString fails, when an entity lacks a namespace or name, or when a nested part
        /// fails.
        /// </summary>
        private static ZExpressionNode
            _GetExpressionNode(string strExpression)
        {
            var vScript = new Script(strExpression);
            var posOriginalStart = vScript.Offset;

            var vExpress = new ZExpression();
            while (vScript.Offset < vScript.Length)
            {
                if (vScript.CurChar == '(')
                {
                    var strParanthesisContent = vScript.GetParenthesisContent();
                    if (strParanthesisContent != null)
                    {
                        var vSubTree = _GetExpressionNode(strParanthesisContent);
                        if (vSubTree != null)
                        {
                            vExpress.AddSubtree(vSubTree);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        vScript.Offset = posOriginalStart;
                        return null;
                    }
                }
                else
                    if (vScript.CurChar == '$')
                {
                    if (vScript.GetEntity())
                    {
                        var vNewEntity =
                            _MakeEntityItem(vScript.Namespace,
                                vScript.Name,
                                vScript.Value);
                        if (vNewEntity != null)
                        {
                            vExpress.AddOperand(vNewEntity);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                            if ((vScript.CurChar == '"') ||
                         (vScript.CurChar == '\''))
                {
                    var strQuotedString = vScript.GetQuotedString();
                    if (strQuotedString != null)
                    {
                        var vTextItem =
                            _MakeTextItem(
                                strQuotedString, 0,
                                strQuotedString.Length);

                        if (vTextItem != null)
                        {
                            vExpress.AddOperand(vTextItem);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                                if (((vScript.CurChar >= '0') &&
                           (vScript.CurChar <= '9')) ||
                         ((vScript.CurChar == '-') &&
                          (vScript.PeekChar >= '0') &&
                          (vScript.PeekChar <= '9')))
                {
                    // Same rule as in conditions: '.' or ',' or more than four characters gives a
                    // double, otherwise an int.
                    var strNumber = vScript.GetNumber();
                    if ((strNumber.IndexOf('.') >= 0) ||
                        (strNumber.IndexOf(',') >= 0) ||
                        (strNumber.Length > 4))
                    {
                        vExpress.AddOperand(strNumber.Convert(0.0));
                    }
                    else
                    {
                        vExpress.AddOperand(strNumber.Convert(0));
                    }
                }
                else
                {
                    // A token that ParseOperator does not recognise becomes a word operand rather
                    // than an error, so unknown names do not fail the parse.
                    var vOp = vScript.ParseOperator();
                    if (vOp != ZOperator.ZOP_UNDEF)
                    {
                        vExpress.AddOperator(vOp, ZPrecedence.GetOperatorPrecedence(vOp));
                    }
                    else
                    {
                        vExpress.AddOperand(vScript.GetWord());
                    }
                }
                vScript.SkipWhiteSpaces();
            }

            vScript.Dispose();
            return vExpress.Root;
        }

        private static bool
            _ParseExpression(string strExpression, ZExpression zex)
        {
            // The target expression is cleared first so that it holds only the new tree; success
            // is judged by whether a root was produced.
            zex.Clear();
            zex.AddSubtree(_GetExpressionNode(strExpression));
            return zex.Root != null;
        }

        /// <summary>
        /// Copies every entry of source into destination, overwriting existing keys. A null
        /// dictionary on either side does nothing. Any exception, for example from a read-only
        /// destination, ends the copy silently and keeps the entries copied so far.
        /// </summary>
        internal static void CopyDictionary(IDictionary destination, IDictionary source)
        {
            try
            {
                if (source != null && destination != null)
                {
                    foreach (DictionaryEntry entry in source)
                    {
                        destination[entry.Key] = entry.Value;
                    }
                }
            }
            catch
            {
                return;
            }
        }
    }
}
