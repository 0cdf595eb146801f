/*
 * Turns a parsed template script into a readable text report for debugging. ReportParsedScript
 * walks the items by index and appends one block per item from _ReportScriptItem, which picks a
 * label by exact runtime type and adds details. The static helpers format attributes, if-tag
 * operands and the links of else and endif tags. A null script or null item list gives an empty
 * string.
 */
using System.Collections;

namespace Evvilix.Sys.Lib.Template
{
    /// <summary>
    /// 模板引擎解析脚本的序列化
    /// </summary>
    public class ScriptSerialize
    {
        /// <summary>
        /// 报告脚本的内容
        /// </summary>
        public string ReportParsedScript(ParsedScript script)
        {
            string s = "";
            if (script != null && script.ScriptItems != null)
            {
                for (int i = 0; i < script.ScriptItems.Count; i++)
                {
                    // Always passes true for both flags, so item text is always reported in full
                    // and HTML-escaped.
                    s += _ReportScriptItem(i, script.GetItem(i), true, true);
                }
            }
            return s;
        }

        private string _ReportScriptItem(int iNo, ScriptItem item, bool bReportText, bool bReportAsHtml)
        {
            string sReport;
            // Stays UNKNOWN with "(no value)" when the item's type matches none of the checks
            // below.
            string sType = "UNKNOWN";
            string sName = string.Format("{0}:{1}", item.Namespace, item.Name);
            string sItems = "\t(no value)\n";

            #region

            // Exact type comparison, so a subclass of one of these item types is also reported as
            // UNKNOWN.
            if (item.GetType() == typeof(TextItem))
            {
                sType = "TEXT";
                if (bReportText)
                {
                    if (bReportAsHtml)
                    {
                        string s = ((TextItem)item).Text;
                        string local = "";
                        // Escapes < and > and turns \r followed by \f into <br>, consuming both
                        // characters; other characters are copied unchanged. For example,
                        // "a<b\r\f" becomes "a&lt;b<br>".
                        for (int i = 0; i < s.Length; i++)
                        {
                            if (s[i] == '<') { local += "&lt;"; }
                            else if (s[i] == '>') { local += "&gt;"; }
                            else if (s[i] == '\r' && i + 1 < s.Length && s[i + 1] == '\f') { i++; local += "<br>"; }
                            else { local += s[i]; }
                        }
                        // The length shown is that of the escaped text, so "a<b" is reported with
                        // length 6.
                        sItems = string.Format("---------- length={0} -----\n{1}\n--------------------\n", local.Length, local);
                    }
                    else
                    {
                        sItems = string.Format("---------- length={0} -----\n{1}\n--------------------\n", (((TextItem)item).Text).Length, (((TextItem)item).Text));
                    }
                }
                else
                {
                    sItems = string.Format("\tlength={0}\n", ((TextItem)item).Text.Length);
                }
            }
            else if (item.GetType() == typeof(EntityItem))
            {
                sType = "ENTITY";
                // When Specifier is null, the default "(no value)" line is kept.
                if (((EntityItem)item).Specifier != null)
                {
                    sItems = string.Format("\t{0}", ((EntityItem)item).Specifier);
                    // The left and right specifiers are added only when both are set.
                    if (((EntityItem)item).LeftSpecifier != null && ((EntityItem)item).RightSpecifier != null)
                    {
                        sItems += string.Format(" (left:{0}.right:{1})", ((EntityItem)item).LeftSpecifier, ((EntityItem)item).RightSpecifier);
                    }
                    sItems += "\n";
                }
            }
            else if (item.GetType() == typeof(TagItem))
            {
                sType = "TAG";
                sItems = string.Format("\tClose:{0}\n{1}", ((TagItem)item).ClosingTag, _ReportAttributes(((TagItem)item).Attributes));
            }
            else if (item.GetType() == typeof(ClosingTagItem))
            {
                sType = "CLOSINGTAG";
                sItems = string.Format("\tStart:{0}\n{1}", ((ClosingTagItem)item).StartTag, _ReportAttributes(((ClosingTagItem)item).Attributes));
            }
            else if (item.GetType() == typeof(IncludeTagItem))
            {
                sType = "INCLUDETAG";
                sItems = _ReportAttributes(((IncludeTagItem)item).Attributes);
            }
            else if (item.GetType() == typeof(IfTagItem))
            {
                sType = "IFTAG";
                sItems = _ReportIfTag((IfTagItem)item);
            }
            else if (item.GetType() == typeof(ElseTagItem))
            {
                sType = "ELSETAG";
                sItems = _ReportElseTag((ElseTagItem)item);
            }
            else if (item.GetType() == typeof(EndifTagItem))
            {
                sType = "ENDIFTAG";
                sItems = _ReportEndifTag((EndifTagItem)item);
            }
            #endregion

            // Each block starts with the index, type label and Namespace:Name header, for example
            // "[0] TEXT ns:name", followed by the detail lines.
            sReport = string.Format("[{0}] {1} {2}\n{3}", iNo, sType, sName, sItems);
            return sReport;
        }

        /// <summary>
        /// Lists each entry as "[index]key=value" and tags the value's kind; entries appear in the
        /// dictionary's enumeration order, and a null dictionary gives an empty string.
        /// </summary>
        private static string _ReportAttributes(IDictionary hAttributes)
        {
            string sReport = "";
            if (hAttributes != null)
            {
                IDictionaryEnumerator oEnumerator = hAttributes.GetEnumerator();
                int i = 0;
                while (oEnumerator.MoveNext())
                {
                    string sKeyVal = oEnumerator.Key.ToString();
                    string sValueVal;
                    if (oEnumerator.Value != null)
                    {
                        // Exact type checks: any value type not listed is printed with ToString
                        // after "(UNKNOWN)".
                        if (oEnumerator.Value.GetType() == typeof(string))
                        {
                            sValueVal = "(string)\"" + oEnumerator.Value + "\"";
                        }
                        else if (oEnumerator.Value.GetType() == typeof(EntityItem))
                        {
                            EntityItem e = ((EntityItem)oEnumerator.Value);
                            sValueVal = string.Format("(ENTITY)${0}:{1}[{2}]", e.Namespace, e.Name, e.Specifier);
                        }
                        else if (oEnumerator.Value.GetType() == typeof(TextItem))
                        {
                            TextItem t = ((TextItem)oEnumerator.Value);
                            sValueVal = string.Format("(TEXT)\"{0}\"", t.Text);
                        }
                        else
                        {
                            sValueVal = "(UNKNOWN)" + oEnumerator.Value;
                        }
                    }
                    else
                    {
                        sValueVal =  "(null)";
                    }
                    sReport += string.Format("\t[{0}]{1}={2}\n", i, sKeyVal, sValueVal);
                    i++;
                }
            }
            return sReport;
        }

        /// <summary>
        /// operands must not be null, since Count is read without a check; null entries in the list
        /// are reported as NULL OPERAND.
        /// </summary>
        private static string _ReportOperands(IList operands)
        {
            string sResult = "";
            for (int i = 0; i < operands.Count; i++)
            {
                if (operands[i] == null)
                {
                    sResult += string.Format("\t[{0}](NULL OPERAND)", i);
                }
                else if (operands[i].GetType() == typeof(TextItem))
                {
                    TextItem t = (TextItem)operands[i];
                    sResult += string.Format("\t[{0}](TEXT)\"{1}\"\n", i, t.Text);
                }
                else if (operands[i].GetType() == typeof(EntityItem))
                {
                    EntityItem o = (EntityItem)operands[i];
                    // An entity without a specifier prints empty brackets, so every entity line
                    // has the same shape.
                    if (o.Specifier != null)
                    {
                        sResult += string.Format("\t[{0}](ENTITY)${1}:{2}[{3}]\n", i, o.Namespace, o.Name, o.Specifier);
                    }
                    else
                    {
                        sResult += string.Format("\t[{0}](ENTITY)${1}:{2}[]\n", i, o.Namespace, o.Name);
                    }
                }
                else if (operands[i].GetType() == typeof(string))
                {
                    string s = (string)operands[i];
                    sResult += string.Format("\t[{0}](string)\"{1}\"\n", i, s);
                }
                else
                {
                    sResult += string.Format("\t[{0}](UNKNOWN:{1})\"{2}\"", i, operands[i], operands[i].GetType());
                }
            }
            return sResult;
        }

        private static string _ReportIfTag(IfTagItem item)
        {
            // One summary line with the linked start, closing and false tags and the logic string,
            // followed by one line per operand.
            string sResult = string.Format("start:{0} close:{1} false:{2} Logic:{3}", item.StartTag, item.ClosingTag, item.FalseTag, item.LogicString);
            string sOperands = _ReportOperands(item.Operands);
            return (string.Format("\t{0}\n{1}", sResult, sOperands));
        }

        private static string _ReportElseTag(ElseTagItem item)
        {
            // Else tags report only the start and closing tags they link to.
            string sResult = string.Format("\tstart:{0} close:{1}\n", item.StartTag, item.ClosingTag);
            return (sResult);
        }

        private static string _ReportEndifTag(EndifTagItem item)
        {
            // Endif tags report only the start tag they close.
            string sResult = string.Format("\tstart:{0}\n", item.StartTag);
            return (sResult);
        }
    }
}
