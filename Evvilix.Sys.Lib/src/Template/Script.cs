/*
 * Scans one template string with a cursor: Script holds the text, its fixed length and a current
 * offset, and each reader method takes a token starting at that offset and moves the offset past
 * whatever it consumed. Some readers put the offset back when they fail (GetName, GetEntity,
 * GetTag, GetParenthesisContent). Others leave it wherever scanning stopped, so callers must not
 * assume a failed read left the position unchanged. GetNameValue, GetEntity and GetTag store their
 * results in the shared Namespace, Name, Value and IsClosingTag properties, so read those right
 * after the call and before the next parse overwrites them. The attribute builders call the name
 * and value readers in a loop, and GetOperator and ParseOperator recognise the same operator
 * keywords. ScriptNameSpace only pairs a namespace string with a provider.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Web;
using System.Collections.Specialized;

namespace Evvilix.Sys.Lib.Template {
    public class Script : IDisposable {
	    /// <summary>
	    /// The length is taken once from the expression and never changes afterwards, because
	    /// Expression is only set here; a null expression throws at Expression.Length.
	    /// </summary>
	    public Script(string strExpression) {
            Name       = null;
            Expression = strExpression;
		    m_iOffset  = 0;
		    Length     = Expression.Length;
        }

        public string Expression { get; private set; }

        int m_iOffset;
        /// <summary>
        /// The setter silently ignores values outside 0..Length. Length itself is allowed and means
        /// end of input, so with Length 5, setting 5 works and setting 6 leaves the offset where it
        /// was.
        /// </summary>
        public int Offset {
            get 
            {
                return m_iOffset;
            }
            set 
            {
                if (value >= 0 && value <= Length) {
                    m_iOffset = value;
                }
            }
        }

        public int Length { get; private set; }

        public string Namespace { get; private set; }

        public string Name { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// Set only by GetTag; it is reset to false at the start of each GetTag call.
        /// </summary>
        bool m_bIsClosingTag;
        public bool IsClosingTag  {
            get {
                return m_bIsClosingTag;
            }
        }
        public bool More {
            get {
                return m_iOffset < Length;
            }
        }

        /// <summary>
        /// Returns '\0' at end of input, and GetWords, GetNumber and GetValue use that as their end
        /// marker, so a literal NUL in the expression also stops them.
        /// </summary>
        public char CurChar {
            get {
		        if (m_iOffset < Length)
			        return Expression[m_iOffset];
		        return '\0';
	        }
        }

        public char PeekChar {
            get {
                if (m_iOffset + 1 >= Length)
			        return '\0';
		        return Expression[m_iOffset + 1];
	        }
        }

        /// <summary>
        /// Only true when at least one more character follows the current one, so a lone '\n' as
        /// the last character gives false; a '\r' counts only as part of "\r\n".
        /// </summary>
        public bool IsNewline {
            get {
                if (m_iOffset + 1 < Length) {
			        if (Expression[m_iOffset] == '\r') {
				        if (Expression[m_iOffset + 1] == '\n')
					        return true;
                    } else if (Expression[m_iOffset] == '\n') {
				        return true;
                    }
                }
		        return false;
	        }
        }

        /// <summary>
        /// The base class holds nothing to release; the virtual overload is where a subclass would
        /// free resources.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
        }

        // Destructor
        ~Script() {
            Dispose(false);
        }

        /// <summary>
        /// Clamped at Length, so calling it at end of input does nothing.
        /// </summary>
        public void IncOffset() {
            if (m_iOffset < Length)
				m_iOffset++;
        }

        /// <summary>
        /// '-' and '@' count as word characters and digits do not, so "a-b@c" reads as one word but
        /// "a1" stops after "a".
        /// </summary>
        public static bool IsWordchar(char c) {
	        return char.IsLetter(c) || c == '_' || c == '-' || c == '@';
        }

        public static bool IsAlfanumeric(char c) {
	        return IsWordchar(c) || char.IsDigit(c);
        }

        /// <summary>
        /// Returns null rather than an empty string when no character matched, and in that case the
        /// offset does not move.
        /// </summary>
        public string GetWordcharWord() {
            int iPos = m_iOffset;
            while (m_iOffset < Length) {
                if (!IsWordchar(Expression[m_iOffset]))
					break;
				m_iOffset++;
            }
            if (m_iOffset > iPos)
				return Expression.Substring(iPos, m_iOffset - iPos);
            return null;
        }

        /// <summary>
        /// Every character except whitespace is taken, including punctuation, so "a=b;c d" yields
        /// "a=b;c".
        /// </summary>
        public string GetWord() {
            int iPos = m_iOffset;
	        while (m_iOffset < Length) {
                if (char.IsWhiteSpace(Expression[m_iOffset]))
				    break;
			    m_iOffset++;
		    }
		    if (m_iOffset > iPos)
			    return Expression.Substring(iPos,m_iOffset - iPos);
            return null;
        }

        /// <summary>
        /// Like GetWordcharWord but also accepts digits; it returns null when nothing matched.
        /// </summary>
        public string GetAlfanumericWord() {
            int iPos = m_iOffset;
            if (Expression != null) {
                while (m_iOffset < Length) {
			        if (!IsAlfanumeric(Expression[m_iOffset]))
					    break;
				    m_iOffset++;
		        }
		        if (m_iOffset > iPos)
					return Expression.Substring(iPos,m_iOffset - iPos);
	        }
            return null;
        }

        /// <summary>
        /// The opening quote, either ' or ", decides which character ends the string. A backslash
        /// turns 'n' into a newline and 't' into a tab and keeps any other following character
        /// literally, so 'a\'b' yields a'b. If the current character is not a quote, it returns
        /// null without moving; "" returns an empty string.
        /// </summary>
        public string GetQuotedString() {
            if (m_iOffset < Length) {
                char c = Expression[m_iOffset];
                if (c == '"' || c == '\'') {
                    m_iOffset++;
			        string strSub = "";
			        while (m_iOffset < Length) {
                        if (Expression[m_iOffset] == c)
							break;
						// A backslash that is the last character has nothing after it to escape,
						// so the else branch adds it literally.
						if (Expression[m_iOffset] == '\\' && m_iOffset + 1 < Length) {
							m_iOffset++;
							char n = Expression[m_iOffset];
							if (n == 'n') {
								strSub += "\n";
							} else if (n == 't') {
								strSub += "\t";
							} else {
								strSub += n.ToString();
							}
						} else {
							strSub += Expression[m_iOffset].ToString();
						}
                        m_iOffset++;
                    }
			        // The closing quote is consumed only if it exists; an unterminated string
			        // returns everything up to the end of input.
			        if (m_iOffset < Length)
						m_iOffset++;
			        return strSub;
		        }
	        }
            return null;
        }

        /// <summary>
        /// Does not handle nesting: it returns the text up to the first '}', so "{a{b}c}" yields
        /// "a{b" and leaves the offset at "c}".
        /// </summary>
        public string GetSubscript() {
            string retVal = null;
            if (m_iOffset < Length && Expression[m_iOffset] == '{') {
                m_iOffset++;
				int iPos = m_iOffset;
                while (m_iOffset < Length) {
				    if (Expression[m_iOffset] == '}')
                        break;
			        m_iOffset++;
                }
                // With no closing brace, the result is null but the offset stays at end of input
                // rather than going back.
                if (m_iOffset < Length) {
    		        retVal = Expression.Substring(iPos, m_iOffset - iPos);
    			    m_iOffset++;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads name, optional whitespace, '=', whitespace and a value into Name and Value. Value
        /// gets a prefix marking its kind: "Q" for quoted, "@" for braces, "A" for a bare
        /// alphanumeric word, or an entity rebuilt as "$ns:name[value]". The return value depends
        /// only on Name, so "key" with no '=' returns true with Value null.
        /// </summary>
        public bool GetNameValue() {
            Name  = GetAlfanumericWord();
            Value = null;
	        if (Name != null) {
                SkipWhiteSpaces();
                if (m_iOffset < Length && Expression[m_iOffset] == '=') {
                    m_iOffset++;
                    SkipWhiteSpaces();
                    if (m_iOffset < Length) {
                        if (Expression[m_iOffset] == '"' || Expression[m_iOffset] == '\'') {
                            string strVal = GetQuotedString();
                            // An empty quoted value such as "" is still consumed, but Value stays
                            // null instead of becoming "Q".
                            if (!string.IsNullOrEmpty(strVal))
                                Value = "Q" + strVal;
						} else if (Expression[m_iOffset] == '{') {
                            string strVal = GetSubscript();
                            if (!string.IsNullOrEmpty(strVal))
                                Value = "@" + strVal;
						} else if (Expression[m_iOffset] == '$') {
							// A child Script parses the rest of the text, so the child's Offset
							// after GetEntity is exactly the number of characters consumed. For
							// the rest "$db:user[id];x" that is 14, which includes the ';', and
							// the ';' is dropped from the rebuilt value.
							Script script = new Script(Expression.Substring(m_iOffset));
							if (script.GetEntity()) {
                                Value = string.Format("${0}:{1}[{2}]", script.Namespace, script.Name, script.Value);
								// On a failed entity, the child has reset its own offset, so this
								// offset stays on the '$' and Value stays null.
								m_iOffset += script.Offset;
							}
						} else {
                            string strVal = GetAlfanumericWord();
                            if (!string.IsNullOrEmpty(strVal))
                                Value = "A" + strVal;
                        }
                    }
                }
	        }
	        return Name != null;
        }

        /// <summary>
        /// Returns how many whitespace characters were skipped; most callers ignore the count.
        /// </summary>
        public int SkipWhiteSpaces() {
            int iChars = 0;
            while (m_iOffset < Length) {
                if (!char.IsWhiteSpace(Expression[m_iOffset]))
                    break;
			    m_iOffset++;
                iChars++;
            }
            return iChars;
        }

        /// <summary>
        /// Reads from the current offset to the end and returns a list that mixes strings with
        /// boxed chars. Each listed symbol becomes its own char element, and only the plain space
        /// splits words, so tabs and newlines stay inside words. For example, "$x:y+1 z" gives '$',
        /// "x", ':', "y", '+', "1", "z". Unlike IsWordchar, '-' and '@' separate words here.
        /// </summary>
        public ArrayList GetWords() {
            ArrayList words = new ArrayList();
            StringBuilder word = new StringBuilder();
            while (CurChar != '\0') {
                if (CurChar == '\"') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('\"');
                } else if (CurChar == '$') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('$');
                } else if (CurChar == '@') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('@');
                } else if (CurChar == ':') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add(':');
                } else if (CurChar == '*') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('*');
                } else if (CurChar == '/') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('/');
                } else if (CurChar == '+') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('+');
                } else if (CurChar == '-') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('-');
                } else if (CurChar == '=') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('=');
                } else if (CurChar == '%') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('%');
                } else if (CurChar == '#') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('#');
                } else if (CurChar == '£') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                    words.Add('£');
                } else if (CurChar == ' ') {
                    if (word.Length > 0) {
                        words.Add(word.ToString());
                        word.Length = 0;
                    }
                } else {
                    word.Append(CurChar);
                }
                m_iOffset++;
            }
            if (word.Length > 0)
                words.Add(word.ToString());
            return words;
        }

        /// <summary>
        /// Succeeds only for an alphanumeric word, optional whitespace and '=', and it consumes the
        /// '='. Otherwise it rewinds to where it started and returns null, which lets it serve as a
        /// lookahead in GetValue.
        /// </summary>
        public string GetName() {
            int iPos  = m_iOffset;
            string strWord = GetAlfanumericWord();
	        if (strWord != null) {
                SkipWhiteSpaces();
                if (CurChar == '=') {
			        m_iOffset++;
                } else {
			        m_iOffset = iPos;
			        strWord   = null;
                }
	        }
            return strWord;
        }

        /// <summary>
        /// Values are prefixed: "Q" for quoted, "S" for braces (GetNameValue uses "@" instead), and
        /// "E" for raw text. Raw text runs until the next position where GetName would succeed. For
        /// "a+b x=1" it returns "Ea+b " with the trailing space, and leaves the offset on "x".
        /// </summary>
        public string GetValue() {
            int iPos = m_iOffset;
            if (CurChar == '\"' || CurChar == '\'') {
		        string strVal  = GetQuotedString();
		        if (strVal != null)
		          return "Q" + strVal;
            }
            if (CurChar == '{') {
		        string strVal  = GetSubscript();
		        if (strVal != null)
			        return "S" + strVal;
            }
	        while (CurChar != '\0') {
                int pos = m_iOffset;
                // GetName consumes the next "name=" on success, so the offset is set back to let
                // the attribute loop read that name again.
                if (GetName() != null) {
                    m_iOffset = pos;
		            break;
                }
			    m_iOffset++;
            }
            // Returns null when a "name=" starts right at the value position, so nothing is
            // consumed.
            if (m_iOffset > iPos)
                return "E" + Expression.Substring(iPos, m_iOffset - iPos);
            return null;
        }

        /// <summary>
        /// Attribute keys keep their case, and a repeated name overwrites the earlier value. For
        /// "a= b=1", "a" gets no value and is left out, while "b" maps to "E1". The loop ends at
        /// the first spot where no "name=" follows.
        /// </summary>
        public IDictionary SeperateAttributes() {
            HybridDictionary attributes = new HybridDictionary();
            SkipWhiteSpaces();
            for (string strName = GetName(); strName != null; strName = GetName()) {
                SkipWhiteSpaces();
                string strVal = GetValue();
                if (strVal != null) {
                    attributes[strName] = strVal;
                    SkipWhiteSpaces();
                }
            }
            return attributes;
        }

        /// <summary>
        /// Keys are lowercased, so "Lang" and "lang" end up as one entry and the later one wins. A
        /// name without '=' is stored with a null value. Each successful GetNameValue consumes at
        /// least the name, so the loop always moves forward and stops at the first character that
        /// cannot begin an alphanumeric name.
        /// </summary>
        public IDictionary GetAttributes() {
            HybridDictionary attributes = new HybridDictionary();
            SkipWhiteSpaces();
            while (GetNameValue()) {
                try {
                    attributes[Name.ToLower()] = Value;
                } catch {
                }
                SkipWhiteSpaces();
            }
            return attributes;
        }

        /// <summary>
        /// Skips the leading marker without checking what it is, then reads a namespace of word
        /// characters, ':', an alphanumeric name, optional whitespace and a bracketed value. For
        /// "$M:a[x.y];" it sets Namespace "M", Name "a" and Value "x.y", and consumes the trailing
        /// ';'.
        /// </summary>
        public bool GetEntity() {
            int iPos = m_iOffset;
	        //M@note  Default@Search[Language]
            //'@'
            m_iOffset++;
            Namespace = GetWordcharWord();
            if (Namespace != null && m_iOffset < Length &&
                Expression[m_iOffset] == ':') {
                m_iOffset++;
                Name = GetAlfanumericWord();
		        if (Name != null) {
                    SkipWhiteSpaces();
			        if (m_iOffset < Length && Expression[m_iOffset] == '[') {
                        int iPos2 = ++m_iOffset;
                        while (m_iOffset < Length) {
				            if (Expression[m_iOffset] == ']') {
					            // Inside the brackets only alphanumerics and '.' are accepted; any
					            // other character aborts the whole entity. Empty brackets "[]"
					            // give a null Value but still succeed.
					            Value = m_iOffset > iPos2 ? Expression.Substring(iPos2,m_iOffset-iPos2) : null;
					            m_iOffset++;
						        if (m_iOffset < Length && Expression[m_iOffset] == ';')
						            m_iOffset++;
					            return true;
				            } else {
					            if (Expression[m_iOffset] == '.') {
						            m_iOffset++;
                                    continue;
                                }

					            if (!IsAlfanumeric(Expression[m_iOffset]))
						            break;
					            m_iOffset++;
				            }
			            }
		            }
                }
            }
	        // On failure the offset is restored, but Namespace and Name may already hold partly
	        // parsed results.
	        m_iOffset = iPos;
	        return false;
        }

        /// <summary>
        /// Skips the leading '&lt;' without checking it, then reads an optional '/', a namespace,
        /// ':' and a name. Everything up to the first unescaped '&gt;' is kept as raw attribute
        /// text in Value, including trailing whitespace and the '/' of a "/&gt;". For
        /// "&lt;/a:b&gt;" it sets IsClosingTag true and Value null.
        /// </summary>
        public bool GetTag() {
            int iPos = m_iOffset;
	        //<gds:Search Language="1">
	        //'<'
            m_iOffset++;
            m_bIsClosingTag = false;
	        if (m_iOffset < Length) {
		        if (Expression[m_iOffset] == '/') {
			        m_bIsClosingTag = true;
			        m_iOffset++;
		        }
		        Namespace = GetWordcharWord();
		        if (Namespace != null && m_iOffset < Length && Expression[m_iOffset] == ':') {
			        m_iOffset++;
			        Name = GetWordcharWord();
			        if (Name != null && m_iOffset < Length) {
				        SkipWhiteSpaces();
				        int iPos2 = m_iOffset;
				        while (m_iOffset < Length) {
					        // A backslash skips the next character, so "\>" inside attribute text
					        // does not end the tag.
					        if (Expression[m_iOffset] == '\\') {
						        m_iOffset++; //backslash;
					        } else if (Expression[m_iOffset] == '>') {
						        if (m_iOffset > iPos2)
							        Value = Expression.Substring(iPos2,m_iOffset-iPos2);
                                else
							        Value = null;
						        m_iOffset++;
						        return true;
					        }
					        m_iOffset++;
				        }
			        }
                }
	        }
	        // On failure the offset is restored, but IsClosingTag, Namespace and Name may keep
	        // what was partly parsed.
	        m_iOffset = iPos;
	        return false;
        }

        /// <summary>
        /// Returns a char code for the operator at the offset: '0' eq, '1' ge, '2' le, '3' lt, '4'
        /// gt, '5' ne, 'o' or, 'a' and, 'n' not, '6' has, 't' true, '?' null, 'f' false, '7'
        /// startwith, '8' endswith, the symbol itself for + - * / %, and ' ' with the offset
        /// unchanged when nothing matches. Matching ignores case. A trailing space is consumed, but
        /// $ ( " ' # £ are left in place as the start of the next operand.
        /// </summary>
        public char GetOperator()
        {
	        // The strict "<" means a keyword is matched only if at least one character follows the
	        // probed window, so "eq " at the very end of the text is not recognised.
	        if (m_iOffset + 3 < Length) {
		        string sub = Expression.Substring(m_iOffset,3).ToLower();
		        if (sub == "eq ") {
			        m_iOffset = m_iOffset + 3;
			        return '0';
		        } else if (sub == "eq$" || sub == "eq(" || sub == "eq\"" || sub == "eq'" || sub == "eq#" || sub == "eq£") {
			        m_iOffset = m_iOffset + 2;
			        return '0';
		        } else if (sub == "ge ") {
			        m_iOffset = m_iOffset + 3;
			        return '1';
		        } else if (sub == "ge$" || sub == "ge(" || sub == "ge\"" || sub == "ge'" || sub == "ge#" || sub == "ge£") {
			        m_iOffset = m_iOffset + 2;
			        return '1';
		        } else if (sub == "le ") {
			        m_iOffset = m_iOffset + 3;
			        return '2';
		        } else if (sub == "le$" || sub == "le(" || sub == "le\"" || sub == "le'" || sub == "le#" || sub == "le£") {
			        m_iOffset = m_iOffset + 2;
			        return '2';
		        } else if (sub == "lt ") {
			        m_iOffset = m_iOffset + 3;
			        return '3';
		        } else if (sub == "lt$" || sub == "lt(" || sub == "lt\"" || sub == "lt'" || sub == "lt#" || sub == "lt£") {
			        m_iOffset = m_iOffset + 2;
			        return '3';
		        } else if (sub == "gt ") {
			        m_iOffset = m_iOffset + 3;
			        return '4';
		        } else if (sub == "gt$" || sub == "gt(" || sub == "gt\"" || sub == "gt'" || sub == "gt#" || sub == "gt£") {
			        m_iOffset = m_iOffset + 2;
			        return '4';
		        } else if (sub == "ne ") {
			        m_iOffset = m_iOffset + 3;
			        return '5';
		        } else if (sub == "ne$" || sub == "ne(" || sub == "ne\"" || sub == "ne'" || sub == "ne#" || sub == "ne£") {
			        m_iOffset = m_iOffset + 2;
			        return '5';
		        } else if (sub == "or ") {
			        m_iOffset = m_iOffset + 3;
			        return 'o';
		        } else if (sub == "or$" || sub == "or(" || sub == "or\"" || sub == "or'" || sub == "or#" || sub == "or£") {
			        m_iOffset = m_iOffset + 2;
			        return 'o';
		        }
	        }

	        // "has" does not accept a following '(', unlike the other keywords.
	        if (m_iOffset + 4 < Length) {
		        string sub4 = Expression.Substring(m_iOffset,4).ToLower();
		        if (sub4 == "and ") {
			        m_iOffset = m_iOffset + 4;
			        return 'a';
		        } else if (sub4 == "and$" || sub4 == "and(" || sub4 == "and\"" || sub4 == "and'" || sub4 == "and#" || sub4 == "and£") {
			        m_iOffset = m_iOffset + 3;
			        return 'a';
		        } else if (sub4 == "not ") {
			        m_iOffset = m_iOffset + 4;
			        return 'n';
		        } else if (sub4 == "not$" || sub4 == "not(" || sub4 == "not\"" || sub4 == "not'" || sub4 == "not#" || sub4 == "not£") {
			        m_iOffset = m_iOffset + 3;
			        return 'n';
		        } else if (sub4 == "has ") {
			        m_iOffset = m_iOffset + 4;
			        return '6';
		        } else if (sub4 == "has$" || sub4 == "has\"" || sub4 == "has'" || sub4 == "has#" || sub4 == "has£") {
			        m_iOffset = m_iOffset + 3;
			        return '6';
		        }
	        }

	        // A ')' after true or null is not consumed, so the caller can still see the closing
	        // parenthesis.
	        if (m_iOffset + 5 < Length) {
		        string sub5 = Expression.Substring(m_iOffset,5).ToLower();
		        if (sub5 == "true ") {
			        m_iOffset = m_iOffset + 5;
			        return 't';
		        } else if (sub5 == "true)") {
			        m_iOffset = m_iOffset + 4;
			        return 't';
		        } else if (sub5 == "null ") {
			        m_iOffset = m_iOffset + 5;
			        return '?';
		        } else if (sub5 == "null)") {
			        m_iOffset = m_iOffset + 4;
			        return '?';
		        }
            }
	        if (m_iOffset + 6 < Length) {
		        string sub6 = Expression.Substring(m_iOffset,6).ToLower();
		        if (sub6 == "false ") {
			        m_iOffset = m_iOffset + 6;
			        return 'f';
                } else if (sub6 == "false)") {
			        m_iOffset = m_iOffset + 5;
			        return 'f';
		        }
	        }

            // A single-character operator is recognised only if another character follows it. The
            // text is checked for keywords first, so "-" is read here only after no keyword has
            // matched.
            if (m_iOffset + 1 < Length) {
		        char c = Expression[m_iOffset];
		        if (c == '+') {
			        m_iOffset++;
			        return '+';
                } else if (c == '-') {
			        m_iOffset++;
			        return '-';
                } else if (c == '*') {
			        m_iOffset++;
			        return '*';
                } else if (c == '/') {
			        m_iOffset++;
			        return '/';
                } else if (c == '%') {
			        m_iOffset++;
			        return '%';
		        }
	        }

            // These two keywords are accepted only when followed by a space or a double quote.
            if (m_iOffset + 10 < Length) {
		        string sub10 = Expression.Substring(m_iOffset,10).ToLower();
		        if (sub10 == "startwith ") {
			        m_iOffset = m_iOffset + 10;
			        return '7';
		        } else if (sub10 == "startwith\"") {
			        m_iOffset = m_iOffset + 9;
			        return '7';
		        }
	        }

            if (m_iOffset + 9 < Length) {
		        string sub9 = Expression.Substring(m_iOffset,9).ToLower();
		        if (sub9 == "endswith ") {
			        m_iOffset = m_iOffset + 9;
			        return '8';
                } else if (sub9 == "endswith\"") {
			        m_iOffset = m_iOffset + 8;
			        return '8';
                }
	        }
	        return ' ';
        }

        /// <summary>
        /// Reads an optional '-', digits, and at most one '.' or ',' separator followed by digits;
        /// for "-12,5x" it returns "-12,5" and stops at 'x'. It never fails: with no number at the
        /// offset it returns an empty string, and "-" or "5." are also possible results.
        /// </summary>
        public string GetNumber() {
            int iPos = m_iOffset;
		    if (CurChar == '-')
			    m_iOffset++;
		    while (CurChar >= '0' && CurChar <= '9')
				m_iOffset++;
		    if (CurChar == '.' || CurChar == ',') {
			    m_iOffset++;
		        while (CurChar >= '0' && CurChar <= '9')
				    m_iOffset++;
            }
	        return Expression.Substring(iPos, m_iOffset - iPos);
        }

        /// <summary>
        /// Recognises exactly the same keywords and symbols as GetOperator, in the same order and
        /// with the same offset moves, but returns ZOperator members; keep the two in step when
        /// adding an operator.
        /// </summary>
        public ZOperator ParseOperator() {
            if (m_iOffset + 3 < Length) {
		        string sub = Expression.Substring(m_iOffset,3).ToLower();
		        if (sub == "eq ") {
			        m_iOffset = m_iOffset + 3;
			        return ZOperator.ZOP_EQ;
		        } else if (sub == "eq$" || sub == "eq(" || sub == "eq\"" || sub == "eq'" || sub == "eq#" || sub == "eq£") {
			        m_iOffset = m_iOffset + 2;
			        return ZOperator.ZOP_EQ;
		        } else if (sub == "ge ") {
			        m_iOffset = m_iOffset + 3;
			        return ZOperator.ZOP_GE;
		        } else if (sub == "ge$" || sub == "ge(" || sub == "ge\"" || sub == "ge'" || sub == "ge#" || sub == "ge£") {
			        m_iOffset = m_iOffset + 2;
			        return ZOperator.ZOP_GE;
                } else if (sub == "le ") {
			        m_iOffset = m_iOffset + 3;
			        return ZOperator.ZOP_LE;
		        } else if (sub == "le$" || sub == "le(" || sub == "le\"" || sub == "le'" || sub == "le#" || sub == "le£") {
			        m_iOffset = m_iOffset + 2;
			        return ZOperator.ZOP_LE;
		        } else if (sub == "lt ") {
			        m_iOffset = m_iOffset + 3;
			        return ZOperator.ZOP_LT;
		        } else if (sub == "lt$" || sub == "lt(" || sub == "lt\"" || sub == "lt'" || sub == "lt#" || sub == "lt£") {
			        m_iOffset = m_iOffset + 2;
			        return ZOperator.ZOP_LT;
		        } else if (sub == "gt ") {
			        m_iOffset = m_iOffset + 3;
			        return ZOperator.ZOP_GT;
		        } else if (sub == "gt$" || sub == "gt(" || sub == "gt\"" || sub == "gt'" || sub == "gt#" || sub == "gt£") {
			        m_iOffset = m_iOffset + 2;
			        return ZOperator.ZOP_GT;
		        } else if (sub == "ne ") {
			        m_iOffset = m_iOffset + 3;
			        return ZOperator.ZOP_NE;
		        } else if (sub == "ne$" || sub == "ne(" || sub == "ne\"" || sub == "ne'" || sub == "ne#" || sub == "ne£") {
			        m_iOffset = m_iOffset + 2;
			        return ZOperator.ZOP_NE;
		        } else if (sub == "or ") {
			        m_iOffset = m_iOffset + 3;
			        return ZOperator.ZOP_OR;
		        } else if (sub == "or$" || sub == "or(" || sub == "or\"" || sub == "or'" || sub == "or#" || sub == "or£") {
			        m_iOffset = m_iOffset + 2;
			        return ZOperator.ZOP_OR;
		        }
	        }

	        if (m_iOffset + 4 < Length) {
		        string sub4 = Expression.Substring(m_iOffset,4).ToLower();
		        if (sub4 == "and ") {
			        m_iOffset = m_iOffset + 4;
			        return ZOperator.ZOP_AND;
		        } else if (sub4 == "and$" || sub4 == "and(" || sub4 == "and\"" || sub4 == "and'" || sub4 == "and#" || sub4 == "and£") {
			        m_iOffset = m_iOffset + 3;
			        return ZOperator.ZOP_AND;
		        } else if (sub4 == "not ") {
			        m_iOffset = m_iOffset + 4;
			        return ZOperator.ZOP_NOT;
		        } else if (sub4 == "not$" || sub4 == "not(" || sub4 == "not\"" || sub4 == "not'" || sub4 == "not#" || sub4 == "not£") {
			        m_iOffset = m_iOffset + 3;
			        return ZOperator.ZOP_NOT;
		        } else if (sub4 == "has ") {
			        m_iOffset = m_iOffset + 4;
			        return ZOperator.ZOP_CONTAINS;
		        } else if (sub4 == "has$" || sub4 == "has\"" || sub4 == "has'" || sub4 == "has#" || sub4 == "has£") {
			        m_iOffset = m_iOffset + 3;
			        return ZOperator.ZOP_CONTAINS;
		        }
	        }

	        if (m_iOffset + 5 < Length) {
		        string sub5 = Expression.Substring(m_iOffset,5).ToLower();
		        if (sub5 == "true ") {
			        m_iOffset = m_iOffset + 5;
			        return ZOperator.ZOP_TRUE;
		        } else if (sub5 == "true)") {
			        m_iOffset = m_iOffset + 4;
			        return ZOperator.ZOP_TRUE;
		        } else if (sub5 == "null ") {
			        m_iOffset = m_iOffset + 5;
			        return ZOperator.ZOP_NULL;
		        } else if (sub5 == "null)") {
			        m_iOffset = m_iOffset + 4;
			        return ZOperator.ZOP_NULL;
            }
	        }
	        if (m_iOffset + 6 < Length) {
		        string sub6 = Expression.Substring(m_iOffset,6).ToLower();
		        if (sub6 == "false ") {
			        m_iOffset = m_iOffset + 6;
			        return ZOperator.ZOP_FALSE;
                } else if (sub6 == "false)") {
			        m_iOffset = m_iOffset + 5;
			        return ZOperator.ZOP_FALSE;
		        }
	        }
	        if (m_iOffset + 1 < Length) {
		        char c = Expression[m_iOffset];
		        if (c == '+') {
			        m_iOffset++;
			        return ZOperator.ZOP_PLUS;
                } else if (c == '-') {
			        m_iOffset++;
			        return ZOperator.ZOP_MINUS;
                } else if (c == '*') {
			        m_iOffset++;
			        return ZOperator.ZOP_MULT;
                } else if (c == '/') {
			        m_iOffset++;
			        return ZOperator.ZOP_DIV;
                } else if (c == '%') {
			        m_iOffset++;
			        return ZOperator.ZOP_MOD;
		        }
	        }
	        if (m_iOffset + 10 < Length) {
		        string sub10 = Expression.Substring(m_iOffset,10).ToLower();
		        if (sub10 == "startwith ") {
			        m_iOffset = m_iOffset + 10;
			        return ZOperator.ZOP_STARTSWITH;
		        } else if (sub10 == "startwith\"") {
			        m_iOffset = m_iOffset + 9;
			        return ZOperator.ZOP_STARTSWITH;
		        }
	        }
            if (m_iOffset + 9 < Length) {
		        string sub9 = Expression.Substring(m_iOffset,9).ToLower();
		        if (sub9 == "endswith ") {
			        m_iOffset = m_iOffset + 9;
			        return ZOperator.ZOP_ENDSWITH;
                } else if (sub9 == "endswith\"") {
			        m_iOffset = m_iOffset + 8;
			        return ZOperator.ZOP_ENDSWITH;
                }
	        }
            return ZOperator.ZOP_UNDEF;
        }

        /// <summary>
        /// Takes the text between an opening (, [, { or &lt; at the offset and its matching closer.
        /// Only brackets of the same kind count for nesting, and quotes are not skipped. For
        /// "(a(b)c)d" it returns "a(b)c" and leaves the offset on 'd'.
        /// </summary>
        public string GetParenthesisContent() {
            char closeParenthes;
	        char startParenthes = this.CurChar;
	        int iCloseTags = 0;
	        int iPos       = this.m_iOffset;
		    if (this.CurChar == '(')
			    closeParenthes = ')';
		    else if (this.CurChar == '[')
			    closeParenthes = ']';
		    else if (this.CurChar == '{')
			    closeParenthes = '}';
		    else if (this.CurChar == '<')
			    closeParenthes = '>';
		    else
			    return null;
	        this.m_iOffset++;
	        while (this.More) {
		        if (this.CurChar == startParenthes) {
			        iCloseTags++;
		        } else if (this.CurChar == closeParenthes) {
				    if (iCloseTags == 0) {
					    this.m_iOffset++;
					    // By this point the offset is already past the closer, so subtracting 2
					    // removes both brackets; for "(ab)" the offset is 4 and the length is 4 -
					    // 0 - 2 = 2, which gives "ab".
					    return Expression.Substring(iPos + 1,this.m_iOffset - iPos - 2);
                    } else {
					    iCloseTags--;
                    }
                }
		        this.m_iOffset++;
	        }
		    // When there is no matching closer, the offset is put back on the opening bracket and
		    // null is returned.
		    this.m_iOffset = iPos;
            return null;
        }
    }

    /// <summary>
    /// Holds a namespace string together with its provider; the parameterless constructor leaves
    /// both null.
    /// </summary>
    public class ScriptNameSpace {
        public ScriptNameSpace() {}
        public ScriptNameSpace(string strNameSpace, IScriptProvider provider) {
            NameSpace = strNameSpace;
            Provider  = provider;
        }
        public string NameSpace { get; set; }

        public IScriptProvider Provider { get; set; }
    }
}
