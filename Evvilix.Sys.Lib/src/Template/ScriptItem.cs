/*
 * Defines the node types a parsed template is built from: plain text, variables with specifiers,
 * tags with attribute maps, include tags that can carry a nested ParsedScript, if/else/endif
 * markers, and function calls with parameters. The tag and if/else/endif nodes refer to one
 * another through integer fields that callers fill in, and nothing here checks them.
 * ExpressionItem is not a ScriptItem; it only pairs expression text with its own ZExpression.
 */
using System.Collections;

namespace Evvilix.Sys.Lib.Template
{
    public class ScriptItem
    {
        public string Name { get; set; }
        public string Namespace { get; set; }
    }

    public class TextItem : ScriptItem
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Represents variable.
    /// </summary>
    public class EntityItem : ScriptItem
    {
        public string Specifier { get; set; }
        public string LeftSpecifier { get; set; }
        public string RightSpecifier { get; set; }
    }

    public class TagItem : ScriptItem
    {
        /// <summary>
        /// Stays null until Attributes is first assigned, so reading Attributes before then gives
        /// null.
        /// </summary>
        private System.Collections.Specialized.HybridDictionary m_attributes;
        public int ClosingTag
        {
            get; set;
        }

        /// <summary>
        /// Assignment never keeps the caller's dictionary. The field is created on first use or
        /// cleared, then filled by ScriptParser.CopyDictionary, so later changes to the passed
        /// dictionary do not show here.
        /// </summary>
        public IDictionary Attributes { get => m_attributes; set { if (m_attributes == null) m_attributes = new System.Collections.Specialized.HybridDictionary(); else m_attributes.Clear(); ScriptParser.CopyDictionary(m_attributes, value); } }
    }

    public class ClosingTagItem : ScriptItem
    {
        private System.Collections.Specialized.HybridDictionary m_attributes;

        public int StartTag
        {
            get; set;
        }

        public IDictionary Attributes { get => m_attributes; set { if (m_attributes == null) m_attributes = new System.Collections.Specialized.HybridDictionary(); else m_attributes.Clear(); ScriptParser.CopyDictionary(m_attributes, value); } }
    }

    public class IncludeTagItem : ScriptItem
    {
        private System.Collections.Specialized.HybridDictionary m_attributes;
        public IncludeTagItem()
        {
            this.IncludeScript = null;
        }

        /// <summary>
        /// Null until an included script is attached.
        /// </summary>
        public ParsedScript IncludeScript
        {
            get; set;
        }

        public IDictionary Attributes { get => m_attributes; set { if (m_attributes == null) m_attributes = new System.Collections.Specialized.HybridDictionary(); else m_attributes.Clear(); ScriptParser.CopyDictionary(m_attributes, value); } }
    }

    public class IfTagItem : ScriptItem
    {
        /// <summary>
        /// Operands, ConditionText and LogicString start as an empty list and empty strings rather
        /// than null.
        /// </summary>
        private System.Collections.ArrayList m_Operands = new System.Collections.ArrayList();
        private string m_strConditionText = "";
        private string m_strLogicString = "";

        public string LogicString
        {
            get => m_strLogicString;
            set => m_strLogicString = value;
        }

        public System.Collections.ArrayList Operands
        {
            get => m_Operands;
            set => m_Operands = value;
        }

        public int StartTag
        {
            get; set;
        }

        public int FalseTag
        {
            get; set;
        }

        public int ClosingTag
        {
            get; set;
        }

        public string ConditionText
        {
            get => m_strConditionText;
            set => m_strConditionText = value;
        }
    }

    public class ElseTagItem : ScriptItem
    {
        public int StartTag
        {
            get; set;
        }

        public int ClosingTag
        {
            get; set;
        }
    }

    public class EndifTagItem : ScriptItem
    {
        public int StartTag
        {
            get; set;
        }
    }

    public class FunctionItem : ScriptItem
    {
        public ArrayList Parameters { get; set; }
    }

    public class ExpressionItem
    {
        public string Expression { get; set; }
        /// <summary>
        /// Each ExpressionItem gets its own ZExpression instance, which the property can replace.
        /// </summary>
        private Lib.Collection.ZExpression m_expression = new Lib.Collection.ZExpression();

        public Lib.Collection.ZExpression ZExpression { get => m_expression; set => m_expression = value; }
    }
}
