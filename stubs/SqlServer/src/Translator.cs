// Stand-in for Microsoft SQL Server (which can't be had on these machines): turns the T-SQL the
// platform sends into MariaDB SQL (run with sql_mode MSSQL, so [bracketed] names stay valid).
// Covers what the platform's SQL uses: multi-part names, TOP, table variables, SET NOCOUNT,
// T-SQL functions, sysobjects, IS_SRVROLEMEMBER, SQL Server types and IDENTITY, and the
// CREATE DATABASE / TABLE / PROCEDURE / FUNCTION / VIEW statements; T-SQL control flow
// (IF, WHILE, BEGIN...END, RETURN) becomes MariaDB compound statements. Variables (@x) become
// MariaDB user variables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal enum TK { Word, Quoted, String, Number, Var, Op }

    internal sealed class Tok
    {
        public TK K;
        public string T;
        public string Ws = " ";
        public Tok(TK k, string t, string ws = " ") { K = k; T = t; Ws = ws; }
        public string U => K == TK.Word ? T.ToUpperInvariant() : null;
        public bool Is(params string[] words) => K == TK.Word && words.Any(w => string.Equals(T, w, StringComparison.OrdinalIgnoreCase));
        public bool IsOp(string op) => K == TK.Op && T == op;
        public bool IsName => K == TK.Word || K == TK.Quoted;
        public override string ToString() => K == TK.Quoted ? "`" + T.Replace("`", "``") + "`" : T;
    }

    internal enum SK { Sql, Use, NoCount, Skip, Return, Exec }

    internal sealed class Stmt
    {
        public SK Kind;
        public string Sql;
        public int CurCmd;
        public bool On;
        public string Db, Name, Capture;
        public List<(string Name, string Sql, bool Out)> Args;
        public const int Compound = 1; // control flow: counts what it changed
        public Stmt(SK kind, string sql = null, int curCmd = 0) { Kind = kind; Sql = sql; CurCmd = curCmd; }
    }

    /// <summary>What a translation needs to know of its surroundings.</summary>
    internal sealed class Ctx
    {
        public HashSet<string> StringVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public string User = "";
        public string Database = "";
        public string Mode = "batch"; // batch, proc, func
        public Stack<string> Loops = new Stack<string>();
        public int Labels;
        public bool UsesReturn;
        public int Depth;
    }

    internal static class Translator
    {
        #region Tokens
        public static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            var ws = new StringBuilder();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { ws.Append(c); i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    ws.Append(' ');
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { depth++; i += 2; }
                        else if (sql[i] == '*' && i + 1 < n && sql[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (i < n && depth > 0);
                    ws.Append(' ');
                    continue;
                }
                string w = ws.Length == 0 ? "" : ws.ToString();
                ws.Clear();
                int start = i;
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    i++;
                    while (i < n) { if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') i += 2; else break; } else i++; }
                    i++;
                    list.Add(new Tok(TK.String, sql.Substring(start, Math.Min(i, n) - start), w));
                }
                else if (c == '[' || c == '"' || c == '`')
                {
                    char close = c == '[' ? ']' : c;
                    var name = new StringBuilder();
                    i++;
                    while (i < n) { if (sql[i] == close) { if (i + 1 < n && sql[i + 1] == close) { name.Append(close); i += 2; } else break; } else name.Append(sql[i++]); }
                    i++;
                    list.Add(new Tok(TK.Quoted, name.ToString(), w));
                }
                else if (c == '@')
                {
                    i++;
                    if (i < n && sql[i] == '@') i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#' || sql[i] == '@')) i++;
                    list.Add(new Tok(TK.Var, sql.Substring(start, i - start), w));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#' || sql[i] == '@')) i++;
                    string word = sql.Substring(start, i - start);
                    // ##global and #local temporary tables both become the same session-only
                    // temporary table, so a ## table is not visible to other sessions as it is in
                    // SQL Server.
                    if (word.StartsWith("#")) list.Add(new Tok(TK.Quoted, "tmp_" + word.TrimStart('#'), w));
                    else list.Add(new Tok(TK.Word, word, w));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                    {
                        i += 2;
                        while (i < n && Uri.IsHexDigit(sql[i])) i++;
                    }
                    else
                    {
                        while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                        if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
                        {
                            i += 2;
                            while (i < n && char.IsDigit(sql[i])) i++;
                        }
                    }
                    list.Add(new Tok(TK.Number, sql.Substring(start, i - start), w));
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : "";
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "||"
                        || two == "+=" || two == "-=" || two == "*=" || two == "/=" || two == "::")
                    {
                        i += 2;
                        list.Add(new Tok(TK.Op, two, w));
                    }
                    else
                    {
                        i++;
                        list.Add(new Tok(TK.Op, c.ToString(), w));
                    }
                }
            }
            return list;
        }

        public static string Render(IEnumerable<Tok> toks)
        {
            var sb = new StringBuilder();
            foreach (var t in toks)
            {
                if (sb.Length > 0) sb.Append(t.Ws.Length == 0 && NeedsSpace(sb[sb.Length - 1], t) ? " " : t.Ws);
                sb.Append(t);
            }
            return sb.ToString();
        }

        private static bool NeedsSpace(char last, Tok t)
        {
            string s = t.ToString();
            return s.Length > 0 && (char.IsLetterOrDigit(last) || last == '_' || last == '`') && (char.IsLetterOrDigit(s[0]) || s[0] == '_' || s[0] == '`' || s[0] == '@');
        }

        private static Tok W(string t) => new Tok(TK.Word, t);
        private static Tok Op(string t) => new Tok(TK.Op, t, "");
        private static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
        private static string StrValue(Tok t)
        {
            string s = t.T;
            if (s.StartsWith("N") || s.StartsWith("n")) s = s.Substring(1);
            return s.Substring(1, s.Length - 2).Replace("''", "'");
        }

        private static int Match(List<Tok> s, int open)
        {
            int depth = 0;
            for (int i = open; i < s.Count; i++)
            {
                if (s[i].IsOp("(")) depth++;
                else if (s[i].IsOp(")") && --depth == 0) return i;
            }
            return s.Count - 1;
        }

        /// <summary>Splits s[from..to) at commas outside parentheses.</summary>
        private static List<List<Tok>> Split(List<Tok> s, int from, int to)
        {
            var parts = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (s[i].IsOp("(")) depth++;
                else if (s[i].IsOp(")")) depth--;
                if (depth == 0 && s[i].IsOp(",")) { parts.Add(new List<Tok>()); continue; }
                parts[parts.Count - 1].Add(s[i]);
            }
            return parts;
        }
        #endregion

        #region Statement splitting
        private static readonly HashSet<string> StmtStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "DECLARE", "IF", "ELSE", "WHILE", "BEGIN", "END", "RETURN",
            "EXEC", "EXECUTE", "PRINT", "CREATE", "DROP", "ALTER", "TRUNCATE", "USE", "COMMIT", "ROLLBACK", "BREAK",
            "CONTINUE", "RAISERROR", "THROW", "GRANT", "REVOKE", "DENY", "SAVE"
        };

        private abstract class Node { }
        private sealed class Simple : Node { public List<Tok> Toks; }
        private sealed class Block : Node { public List<Node> Body; }
        private sealed class IfNode : Node { public List<Tok> Cond; public Node Then, Else; }
        private sealed class WhileNode : Node { public List<Tok> Cond; public Node Body; }
        private sealed class ReturnNode : Node { public List<Tok> Expr; }
        private sealed class JumpNode : Node { public bool Break; }
        private sealed class TryNode : Node { public List<Node> Try, Catch; }

        private sealed class Parser
        {
            private readonly List<Tok> t;
            private int i;
            public Parser(List<Tok> toks) { t = toks; }
            public bool End { get { while (i < t.Count && t[i].IsOp(";")) i++; return i >= t.Count; } }
            private Tok Peek(int k) => i + k < t.Count ? t[i + k] : new Tok(TK.Op, "");

            public Node ReadStatement()
            {
                if (End) return null;
                var a = t[i];
                if (a.Is("BEGIN"))
                {
                    var b = Peek(1);
                    if (b.Is("TRAN", "TRANSACTION", "DISTRIBUTED")) return new Simple { Toks = ReadSimple() };
                    if (b.Is("TRY"))
                    {
                        i += 2;
                        var body = ReadUntilEnd();
                        if (Peek(0).Is("TRY")) i++;
                        List<Node> c = new List<Node>();
                        if (Peek(0).Is("BEGIN") && Peek(1).Is("CATCH")) { i += 2; c = ReadUntilEnd(); if (Peek(0).Is("CATCH")) i++; }
                        return new TryNode { Try = body, Catch = c };
                    }
                    i++;
                    return new Block { Body = ReadUntilEnd() };
                }
                if (a.Is("IF"))
                {
                    i++;
                    var node = new IfNode { Cond = ReadExpr() };
                    node.Then = ReadStatement();
                    while (i < t.Count && t[i].IsOp(";")) i++;
                    if (Peek(0).Is("ELSE")) { i++; node.Else = ReadStatement(); }
                    return node;
                }
                if (a.Is("WHILE"))
                {
                    i++;
                    var node = new WhileNode { Cond = ReadExpr() };
                    node.Body = ReadStatement();
                    return node;
                }
                if (a.Is("RETURN")) { i++; return new ReturnNode { Expr = ReadExpr() }; }
                if (a.Is("BREAK", "CONTINUE")) { i++; return new JumpNode { Break = a.Is("BREAK") }; }
                if (a.Is("ELSE", "END")) throw new SqlError(156, "Incorrect syntax near the keyword '" + a.T + "'.", 15);
                return new Simple { Toks = ReadSimple() };
            }

            private List<Node> ReadUntilEnd()
            {
                var list = new List<Node>();
                while (!End)
                {
                    if (t[i].Is("END")) { i++; return list; }
                    list.Add(ReadStatement());
                }
                return list;
            }

            private List<Tok> ReadExpr()
            {
                var list = new List<Tok>();
                int depth = 0, cases = 0;
                for (; i < t.Count; i++)
                {
                    var k = t[i];
                    if (k.IsOp("(")) depth++;
                    else if (k.IsOp(")")) depth--;
                    else if (depth == 0 && k.IsOp(";")) break;
                    else if (depth == 0 && k.K == TK.Word)
                    {
                        if (k.Is("CASE")) cases++;
                        else if (k.Is("END")) { if (cases > 0) cases--; else break; }
                        else if (cases == 0 && StmtStart.Contains(k.T)) break;
                    }
                    list.Add(k);
                }
                return list;
            }

            private List<Tok> ReadSimple()
            {
                int start = i;
                string first = t[i].U ?? "";
                bool sawSet = false, sawSelect = false, sawValues = false;
                int depth = 0, cases = 0;
                for (i++; i < t.Count; i++)
                {
                    var k = t[i];
                    if (k.IsOp("(")) { depth++; continue; }
                    if (k.IsOp(")")) { depth--; continue; }
                    if (depth > 0) continue;
                    if (k.IsOp(";")) { var r = t.GetRange(start, i - start); i++; return r; }
                    if (k.K != TK.Word) continue;
                    if (k.Is("VALUES")) sawValues = true;
                    if (k.Is("CASE")) { cases++; continue; }
                    if (k.Is("END")) { if (cases > 0) { cases--; continue; } break; }
                    if (cases > 0 || !StmtStart.Contains(k.T)) continue;
                    var prev = t[i - 1];
                    if (k.Is("SELECT") && (prev.Is("UNION", "ALL", "EXCEPT", "INTERSECT") || prev.IsOp("(")
                        || ((first == "INSERT" || first == "WITH") && !sawSelect && !sawValues)))
                    { sawSelect = true; continue; }
                    bool ddl = first == "CREATE" || first == "ALTER";
                    if (k.Is("SET") && ((first == "UPDATE" && !sawSet) || (ddl && prev.Is("DELETE", "UPDATE")))) { sawSet = true; continue; }
                    if (k.Is("DELETE", "UPDATE") && ddl && prev.Is("ON")) continue;
                    if (k.Is("DELETE", "UPDATE", "INSERT") && first == "WITH") continue;
                    if (k.Is("ALTER", "DROP") && first == "ALTER") continue;
                    if (k.Is("IF") && prev.Is("TABLE", "VIEW", "PROCEDURE", "PROC", "FUNCTION", "DATABASE", "INDEX", "USER", "LOGIN", "TRIGGER")) continue;
                    if (k.Is("EXEC", "EXECUTE") && first == "INSERT" && !sawSelect) continue;
                    if (k.Is("SET", "EXEC", "EXECUTE") && first == "GRANT") continue;
                    break;
                }
                return t.GetRange(start, i - start);
            }
        }
        #endregion

        #region Batches
        public static List<Stmt> TranslateBatch(string sql, Ctx ctx)
        {
            var toks = Tokenize(sql);
            Prepare(toks, ctx);
            var result = new List<Stmt>();
            if (toks.Count == 0) return result;
            int k = 0;
            if (toks[0].Is("CREATE", "ALTER"))
            {
                k = 1;
                if (toks.Count > 2 && toks[1].Is("OR") && toks[2].Is("ALTER")) k = 3;
                if (k < toks.Count && toks[k].Is("PROC", "PROCEDURE", "FUNCTION", "VIEW", "TRIGGER"))
                    return CreateRoutine(toks, k, toks[0].Is("ALTER") || k == 3, ctx);
            }
            var p = new Parser(toks);
            while (!p.End)
            {
                var node = p.ReadStatement();
                if (node is Simple simple) result.AddRange(TranslateSimple(simple.Toks, ctx));
                else if (node is ReturnNode) { result.Add(new Stmt(SK.Return)); break; }
                else
                {
                    ctx.UsesReturn = false;
                    string body = node is Block b ? string.Concat(b.Body.Select(x => Compound(x, ctx))) : Compound(node, ctx);
                    body = (ctx.UsesReturn ? "__batch: " : "") + "BEGIN NOT ATOMIC " + body + " END";
                    result.Add(new Stmt(SK.Sql, body.TrimEnd(';', ' '), Stmt.Compound));
                }
            }
            return result;
        }

        /// <summary>Renames table variables to temporary tables and notes string-typed variables.</summary>
        private static void Prepare(List<Tok> toks, Ctx ctx)
        {
            var tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < toks.Count; i++)
            {
                if (toks[i].K != TK.Var || i == 0 || !(toks[i - 1].Is("DECLARE") || toks[i - 1].IsOp(","))) continue;
                int j = i + 1;
                if (j < toks.Count && toks[j].Is("AS")) j++;
                if (j >= toks.Count) continue;
                if (toks[j].Is("TABLE")) tables.Add(toks[i].T);
                else if (toks[j].Is("VARCHAR", "NVARCHAR", "CHAR", "NCHAR", "TEXT", "NTEXT", "SYSNAME", "XML", "UNIQUEIDENTIFIER")) ctx.StringVars.Add(toks[i].T);
            }
            foreach (var t in toks)
            {
                if (t.K == TK.Var && tables.Contains(t.T)) { t.K = TK.Quoted; t.T = "tv_" + t.T.Substring(1); }
                else if (t.K == TK.Word && MariaDbReserved.Contains(t.T)) t.K = TK.Quoted;
            }
        }

        /// <summary>Words MariaDB reserves and T-SQL does not: in T-SQL they are names.</summary>
        private static readonly HashSet<string> MariaDbReserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ACCESSIBLE", "ANALYZE", "CHANGE", "CONDITION", "DELAYED", "DIV", "DUAL", "ENCLOSED", "ESCAPED", "FORCE",
            "GENERATED", "HIGH_PRIORITY", "IGNORE", "INFILE", "INTERVAL", "ITERATE", "KEYS", "KILL", "LEAVE", "LIMIT",
            "LINEAR", "LINES", "LOAD", "LOCK", "LONG", "LOOP", "LOW_PRIORITY", "MATCH", "MOD", "OPTIMIZE", "OPTIONALLY",
            "OUTFILE", "PURGE", "RANGE", "READS", "REGEXP", "RELEASE", "RENAME", "REPEAT", "REQUIRE", "RESIGNAL",
            "RETURNING", "RLIKE", "SENSITIVE", "SEPARATOR", "SHOW", "SIGNAL", "SPATIAL", "SQLEXCEPTION", "SQLSTATE",
            "SQLWARNING", "SSL", "STARTING", "STRAIGHT_JOIN", "TERMINATED", "UNDO", "UNLOCK", "UNSIGNED", "USAGE",
            "WRITE", "XOR", "ZEROFILL", "STORED", "VIRTUAL", "DATABASES", "SCHEMAS", "INT1", "INT2", "INT3", "INT4", "INT8"
        };

        private static string Compound(Node node, Ctx ctx)
        {
            ctx.Depth++;
            try { return CompoundText(node, ctx); }
            finally { ctx.Depth--; }
        }

        private static string CompoundText(Node node, Ctx ctx)
        {
            switch (node)
            {
                case Simple s:
                    return string.Concat(TranslateSimple(s.Toks, ctx).Where(x => x.Kind == SK.Sql).Select(x => x.Sql + "; "));
                case Block b:
                    return "BEGIN " + Body(b, ctx) + " END; ";
                case IfNode f:
                    return "IF " + Expr(f.Cond, ctx) + " THEN " + Body(f.Then, ctx) + (f.Else != null ? " ELSE " + Body(f.Else, ctx) : "") + " END IF; ";
                case WhileNode w:
                {
                    string label = "w" + (++ctx.Labels);
                    ctx.Loops.Push(label);
                    string body = Body(w.Body, ctx);
                    ctx.Loops.Pop();
                    return label + ": WHILE " + Expr(w.Cond, ctx) + " DO " + body + " END WHILE " + label + "; ";
                }
                case JumpNode j:
                    if (ctx.Loops.Count == 0) throw new SqlError(135, "Cannot use a BREAK statement outside the scope of a WHILE statement.", 15);
                    return (j.Break ? "LEAVE " : "ITERATE ") + ctx.Loops.Peek() + "; ";
                case ReturnNode r:
                    if (ctx.Mode == "func") return "RETURN " + Expr(r.Expr, ctx) + "; ";
                    if (ctx.Mode == "proc") return (r.Expr.Count > 0 ? "SET @__return = " + Expr(r.Expr, ctx) + "; " : "") + "LEAVE __proc; ";
                    ctx.UsesReturn = true;
                    return "LEAVE __batch; ";
                case TryNode t:
                    return "BEGIN DECLARE EXIT HANDLER FOR SQLEXCEPTION BEGIN " + Body(new Block { Body = t.Catch }, ctx) + " END; "
                        + Body(new Block { Body = t.Try }, ctx) + " END; ";
            }
            return "";
        }

        private static string Body(Node node, Ctx ctx)
        {
            string s = node is Block b ? string.Concat(b.Body.Select(x => Compound(x, ctx))) : node == null ? "" : Compound(node, ctx);
            return string.IsNullOrWhiteSpace(s) ? "DO 0; " : s;
        }
        #endregion

        #region Simple statements
        private static int CurCmd(string first)
        {
            switch (first)
            {
                case "SELECT": case "WITH": return 0xC1;
                case "INSERT": return 0xC3;
                case "DELETE": return 0xC4;
                case "UPDATE": return 0xC5;
                default: return 0;
            }
        }

        private static List<Stmt> One(SK kind, string sql = null, int curCmd = 0) => new List<Stmt> { new Stmt(kind, sql, curCmd) };

        private static List<Stmt> TranslateSimple(List<Tok> s, Ctx ctx)
        {
            if (s.Count == 0) return new List<Stmt>();
            string first = s[0].U ?? "";
            Tok at(int k) => k < s.Count ? s[k] : new Tok(TK.Op, "");
            switch (first)
            {
                case "USE":
                    return new List<Stmt> { new Stmt(SK.Use, at(1).T) };
                case "PRINT":
                    // PRINT output is dropped, so the client gets no informational message as it
                    // would from SQL Server.
                    return One(SK.Skip);
                case "SET":
                    if (at(1).K == TK.Var)
                    {
                        if (at(2).T.Length == 2 && at(2).T[1] == '=' && at(2).K == TK.Op)
                        {
                            var op = at(2).T[0].ToString();
                            var rest = new List<Tok> { s[0], s[1], Op("="), s[1], Op(op), Op("(") };
                            rest.AddRange(s.Skip(3));
                            rest.Add(Op(")"));
                            s = rest;
                        }
                        return One(SK.Sql, Expr(s, ctx));
                    }
                    if (at(1).Is("NOCOUNT")) return new List<Stmt> { new Stmt(SK.NoCount) { On = at(2).Is("ON") } };
                    if (at(1).Is("TRANSACTION")) return One(SK.Sql, Render(s).Replace("SNAPSHOT", "REPEATABLE READ"));
                    // Any other SET option (ANSI_NULLS, DATEFIRST and the like) is ignored, where
                    // SQL Server applies it.
                    return One(SK.Skip);
                case "DECLARE":
                    return Declare(s, ctx);
                case "BEGIN":
                    // In SQL Server a nested BEGIN TRAN only raises the count and COMMIT commits
                    // only at the outermost level. MariaDB's START TRANSACTION commits any open
                    // transaction, and COMMIT always commits.
                    return One(SK.Sql, "START TRANSACTION");
                case "COMMIT":
                    return One(SK.Sql, "COMMIT");
                case "ROLLBACK":
                    if (at(1).Is("TRAN", "TRANSACTION") && at(2).IsName) return One(SK.Sql, "ROLLBACK TO SAVEPOINT " + at(2));
                    return One(SK.Sql, "ROLLBACK");
                case "SAVE":
                    return One(SK.Sql, "SAVEPOINT " + at(2));
                case "RAISERROR":
                case "THROW":
                {
                    if (first == "THROW" && s.Count == 1) return One(SK.Sql, "RESIGNAL");
                    int open = first == "RAISERROR" ? 1 : 0;
                    var args = first == "RAISERROR" ? Split(s, 2, Match(s, 1)) : Split(s, 1, s.Count);
                    var msg = first == "RAISERROR" ? args[0] : args.Count > 1 ? args[1] : args[0];
                    // A RAISERROR of severity 10 or lower is only a message in SQL Server; this
                    // stub drops it entirely.
                    if (first == "RAISERROR" && args.Count > 1 && int.TryParse(Render(args[1]).Trim(), out int sev) && sev < 11) return One(SK.Skip);
                    // Only the message text is kept. SQL Server's error number, severity and state
                    // are lost, and every such error is raised as SQLSTATE 45000.
                    return new List<Stmt> { new Stmt(SK.Sql, "SET @__msg = " + Expr(msg, ctx)), new Stmt(SK.Sql, "SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = @__msg") };
                }
                case "EXEC":
                case "EXECUTE":
                    return Exec(s, ctx);
                case "CREATE":
                    if (at(1).Is("DATABASE")) return One(SK.Sql, "CREATE DATABASE " + at(2));
                    if (at(1).Is("TABLE")) return One(SK.Sql, CreateTable(s, ctx));
                    if (at(1).Is("LOGIN"))
                    {
                        int pw = s.FindIndex(x => x.Is("PASSWORD"));
                        string password = pw > 0 && pw + 2 < s.Count ? StrValue(s[pw + 2]) : "";
                        return One(SK.Sql, "CREATE USER " + Lit(at(2).T) + "@'%' IDENTIFIED BY " + Lit(password));
                    }
                    // CREATE USER and CREATE SCHEMA do nothing here, so a later grant or object
                    // placed in that schema does not see them as SQL Server would.
                    if (at(1).Is("USER", "SCHEMA")) return One(SK.Skip);
                    if (s.Any(x => x.Is("INDEX"))) return One(SK.Sql, CreateIndex(s, ctx));
                    break;
                case "ALTER":
                    if (at(1).Is("DATABASE")) return One(SK.Skip);
                    if (at(1).Is("ROLE") && at(3).Is("ADD") && at(4).Is("MEMBER")) return One(SK.Sql, "GRANT ALL PRIVILEGES ON * TO " + Lit(at(5).T) + "@'%'");
                    if (at(1).Is("TABLE")) return AlterTable(s, ctx);
                    break;
                case "DROP":
                    if (at(1).Is("LOGIN")) return One(SK.Sql, "DROP USER " + Lit(at(2).T) + "@'%'");
                    if (at(1).Is("USER", "SCHEMA")) return One(SK.Skip);
                    if (at(1).Is("PROC")) s[1] = W("PROCEDURE");
                    if (at(1).Is("TABLE") && at(2).K == TK.Quoted && at(2).T.StartsWith("tmp_")) s.Insert(1, W("TEMPORARY"));
                    break;
                case "SELECT":
                    return One(SK.Sql, SelectAssign(Passes(s, ctx)), 0xC1);
            }
            return One(SK.Sql, Expr(s, ctx), CurCmd(first));
        }

        private static string Expr(List<Tok> s, Ctx ctx) => Render(Passes(s, ctx));

        private static List<Tok> Passes(List<Tok> s, Ctx ctx)
        {
            s = Names(new List<Tok>(s), ctx);
            s = Hints(s);
            s = Top(s);
            ForXml(s);
            s = OuterUnion(s);
            s = Functions(s);
            Concat(s, ctx);
            Like(s);
            return s;
        }

        /// <summary>SELECT @a = x, @b = y FROM ... becomes SELECT x, y INTO @a, @b FROM ...</summary>
        private static string SelectAssign(List<Tok> s)
        {
            int j = 1;
            while (j < s.Count && s[j].Is("DISTINCT", "ALL")) j++;
            if (j + 1 >= s.Count || s[j].K != TK.Var || !s[j + 1].IsOp("=")) return Render(s);
            int end = j, depth = 0;
            for (; end < s.Count; end++)
            {
                if (s[end].IsOp("(")) depth++;
                else if (s[end].IsOp(")")) depth--;
                else if (depth == 0 && s[end].Is("FROM", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "LIMIT", "FOR")) break;
            }
            var vars = new List<string>();
            var exprs = new List<string>();
            foreach (var item in Split(s, j, end))
            {
                vars.Add(item[0].T);
                exprs.Add(Render(item.Skip(2)));
            }
            return Render(s.Take(j)) + " " + string.Join(", ", exprs) + " INTO " + string.Join(", ", vars) + " " + Render(s.Skip(end));
        }

        private static List<Stmt> Declare(List<Tok> s, Ctx ctx)
        {
            var result = new List<Stmt>();
            var sets = new List<string>();
            foreach (var item in Split(s, 1, s.Count))
            {
                if (item.Count == 0) continue;
                int j = 1;
                if (j < item.Count && item[j].Is("AS")) j++;
                if (j < item.Count && item[j].Is("TABLE"))
                {
                    result.Add(new Stmt(SK.Sql, "DROP TEMPORARY TABLE IF EXISTS " + item[0]));
                    var create = new List<Tok> { W("CREATE"), W("TABLE"), item[0] };
                    create.AddRange(item.Skip(j + 1));
                    result.Add(new Stmt(SK.Sql, "CREATE TEMPORARY TABLE " + item[0] + " " + ColumnList(create, 3, ctx, true)));
                    continue;
                }
                // Cursors, dynamic EXEC, triggers and table-valued functions all raise errors
                // here, though SQL Server accepts them.
                if (j < item.Count && item[j].Is("CURSOR")) throw new SqlError(50000, "Cursors are not supported by this SQL Server stand-in.");
                int eq = item.FindIndex(x => x.IsOp("="));
                sets.Add(item[0].T + " = " + (eq > 0 ? Expr(item.Skip(eq + 1).ToList(), ctx) : "NULL"));
            }
            if (sets.Count > 0) result.Add(new Stmt(SK.Sql, "SET " + string.Join(", ", sets)));
            return result;
        }

        private static List<Stmt> Exec(List<Tok> s, Ctx ctx)
        {
            int k = 1;
            string capture = null;
            if (k + 1 < s.Count && s[k].K == TK.Var && s[k + 1].IsOp("=")) { capture = s[k].T; k += 2; }
            if (k < s.Count && s[k].IsOp("(")) throw new SqlError(50000, "Dynamic EXEC is not supported by this SQL Server stand-in.");
            int nameEnd = k;
            while (nameEnd < s.Count && (s[nameEnd].IsName || s[nameEnd].IsOp("."))) nameEnd++;
            var nameToks = s.GetRange(k, nameEnd - k);
            string proc = nameToks.Count > 0 ? nameToks[nameToks.Count - 1].T : "";
            var args = nameEnd < s.Count ? Split(s, nameEnd, s.Count) : new List<List<Tok>>();
            if (proc.Equals("sp_addrolemember", StringComparison.OrdinalIgnoreCase) && args.Count == 2)
                return One(SK.Sql, "GRANT ALL PRIVILEGES ON * TO " + Lit(StrValue(args[1][0])) + "@'%'");
            var values = new List<string>();
            var named = new List<(string Name, string Sql, bool Out)>();
            foreach (var a in args)
            {
                var arg = a.ToList();
                string argName = "";
                if (arg.Count > 1 && arg[0].K == TK.Var && arg[1].IsOp("=")) { argName = arg[0].T; arg.RemoveRange(0, 2); }
                bool isOut = arg.Count > 0 && arg[arg.Count - 1].Is("OUT", "OUTPUT");
                if (isOut) arg.RemoveAt(arg.Count - 1);
                values.Add(Expr(arg, ctx));
                named.Add((argName, values[values.Count - 1], isOut));
            }
            if (ctx.Depth == 0)
            {
                // At the top of a batch the session matches the arguments to the procedure's parameters.
                var nameParts = nameToks.Where(x => x.IsName).ToList();
                return new List<Stmt> { new Stmt(SK.Exec) { Name = proc, Db = nameParts.Count >= 3 ? nameParts[nameParts.Count - 3].T : null, Args = named, Capture = capture } };
            }
            var result = new List<Stmt> { new Stmt(SK.Sql, "CALL " + Render(Names(nameToks, ctx, true)) + "(" + string.Join(", ", values) + ")") };
            if (capture != null) result.Add(new Stmt(SK.Sql, "SET " + capture + " = @__return"));
            return result;
        }
        #endregion

        #region Names, hints, TOP, functions
        private static readonly HashSet<string> TablePosition = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "FROM", "JOIN", "INTO", "UPDATE", "TABLE", "PROCEDURE", "PROC", "FUNCTION", "VIEW", "EXEC", "EXECUTE", "CALL", "REFERENCES", "INSERT", "DELETE" };

        private static readonly HashSet<string> NotAlias = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "WHERE", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "JOIN", "ON", "GROUP", "ORDER", "HAVING", "UNION",
            "EXCEPT", "INTERSECT", "WITH", "OPTION", "FOR", "SET", "LIMIT", "AND", "OR", "AS"
        };

        private static string SysObjects(string db)
        {
            string schema = db == null ? "DATABASE()" : Lit(db);
            return "(SELECT TABLE_NAME AS name, TABLE_NAME AS id, IF(TABLE_TYPE = 'VIEW', 'V', 'U') AS xtype, IF(TABLE_TYPE = 'VIEW', 'V', 'U') AS type"
                + " FROM information_schema.TABLES WHERE TABLE_SCHEMA = " + schema
                + " UNION ALL SELECT ROUTINE_NAME, ROUTINE_NAME, IF(ROUTINE_TYPE = 'PROCEDURE', 'P', 'FN'), IF(ROUTINE_TYPE = 'PROCEDURE', 'P', 'FN')"
                + " FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = " + schema
                + " UNION ALL SELECT CONSTRAINT_NAME, CONSTRAINT_NAME, IF(CONSTRAINT_TYPE = 'FOREIGN KEY', 'F', 'UQ'), IF(CONSTRAINT_TYPE = 'FOREIGN KEY', 'F', 'UQ')"
                + " FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = " + schema + " AND CONSTRAINT_TYPE IN ('FOREIGN KEY', 'UNIQUE'))";
        }

        /// <summary>db.owner.object and db..object become db.object; owner.object becomes object.
        /// A two-part name stays (alias.column) unless its first part is dbo or the login, it stands
        /// where a table goes, or it names a function; tableName makes every name a table's.</summary>
        private static List<Tok> Names(List<Tok> s, Ctx ctx, bool tableName = false)
        {
            var r = new List<Tok>();
            for (int i = 0; i < s.Count; i++)
            {
                var t = s[i];
                if (!t.IsName || (i > 0 && s[i - 1].IsOp(".")))
                {
                    r.Add(t);
                    continue;
                }
                var parts = new List<Tok> { t };
                int j = i;
                while (j + 2 < s.Count && s[j + 1].IsOp("."))
                {
                    if (s[j + 2].IsName) { parts.Add(s[j + 2]); j += 2; }
                    else if (s[j + 2].IsOp(".")) { parts.Add(null); j += 1; }
                    else break;
                }
                var prev = r.Count > 0 ? r[r.Count - 1] : null;
                var next = j + 1 < s.Count ? s[j + 1] : null;
                var last = parts[parts.Count - 1];
                int k = parts.Count;
                if (last == null) { r.Add(t); continue; }
                bool owner0 = parts[0] != null && (parts[0].T.Equals("dbo", StringComparison.OrdinalIgnoreCase)
                    || parts[0].T.Equals(ctx.User, StringComparison.OrdinalIgnoreCase));
                Tok db = null;
                if (k >= 4) db = parts[k - 3];
                else if (k == 3 && owner0) { parts[1].Ws = t.Ws; r.Add(parts[1]); r.Add(Op(".")); r.Add(parts[2]); i = j; continue; }
                else if (k == 3) db = parts[0];
                else if (k == 2 && !(owner0 || tableName || (prev != null && prev.K == TK.Word && TablePosition.Contains(prev.T)) || (next != null && next.IsOp("("))))
                {
                    r.Add(parts[0]); r.Add(Op(".")); r.Add(parts[1]);
                    i = j;
                    continue;
                }
                i = j;
                if (last.T.Equals("sysobjects", StringComparison.OrdinalIgnoreCase))
                {
                    r.Add(new Tok(TK.Word, SysObjects(db?.T), t.Ws));
                    if (next == null || !next.IsName || NotAlias.Contains(next.T) || StmtStart.Contains(next.T)) r.Add(W("sysobjects"));
                    continue;
                }
                if (db != null) { db.Ws = t.Ws; r.Add(db); r.Add(Op(".")); last.Ws = ""; }
                else last.Ws = t.Ws;
                r.Add(last);
            }
            // A lone sysobjects
            for (int i = 1; i < r.Count; i++)
            {
                if (r[i].K == TK.Word && r[i].T.Equals("sysobjects", StringComparison.OrdinalIgnoreCase) && r[i - 1].Is("FROM", "JOIN"))
                {
                    var next = i + 1 < r.Count ? r[i + 1] : null;
                    r[i] = new Tok(TK.Word, SysObjects(null), r[i].Ws);
                    if (next == null || !next.IsName || NotAlias.Contains(next.T) || StmtStart.Contains(next.T)) r.Insert(i + 1, W("sysobjects"));
                }
            }
            return r;
        }

        private static readonly HashSet<string> HintWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "READUNCOMMITTED", "READCOMMITTED", "REPEATABLEREAD",
            "SERIALIZABLE", "TABLOCK", "TABLOCKX", "PAGLOCK", "XLOCK", "NOWAIT", "INDEX", "FORCESEEK", "NOEXPAND"
        };

        /// <summary>Drops table hints and COLLATE clauses.</summary>
        private static List<Tok> Hints(List<Tok> s)
        {
            var r = new List<Tok>();
            for (int i = 0; i < s.Count; i++)
            {
                if (s[i].Is("COLLATE") && i + 1 < s.Count) { i++; continue; }
                int open = s[i].Is("WITH") ? i + 1 : i;
                if (open + 1 < s.Count && s[open].IsOp("(") && HintWords.Contains(s[open + 1].T) && s[open + 1].K == TK.Word
                    && (open > i || (r.Count > 0 && r[r.Count - 1].IsName)))
                {
                    i = Match(s, open);
                    continue;
                }
                r.Add(s[i]);
            }
            return r;
        }

        /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n, at the end of its (sub-)query.</summary>
        private static List<Tok> Top(List<Tok> s)
        {
            for (int i = 1; i < s.Count; i++)
            {
                if (!s[i].Is("TOP") || !s[i - 1].Is("SELECT", "DISTINCT", "ALL", "UPDATE", "DELETE")) continue;
                int k = i + 1;
                List<Tok> count;
                if (k < s.Count && s[k].IsOp("("))
                {
                    int close = Match(s, k);
                    count = s.GetRange(k + 1, close - k - 1);
                    k = close + 1;
                }
                else { count = new List<Tok> { s[k] }; k++; }
                bool percent = k < s.Count && s[k].Is("PERCENT");
                if (percent) k++;
                // WITH TIES is dropped, so the LIMIT cuts off rows that tie with the last one,
                // which SQL Server would return.
                if (k + 1 < s.Count && s[k].Is("WITH") && s[k + 1].Is("TIES")) k += 2;
                s.RemoveRange(i, k - i);
                // TOP n PERCENT is removed with no LIMIT, so every row comes back, where SQL
                // Server returns that share of the rows.
                if (percent) { i--; continue; }
                int depth = 0, at = i;
                for (; at < s.Count; at++)
                {
                    if (s[at].IsOp("(")) depth++;
                    else if (s[at].IsOp(")")) { if (depth == 0) break; depth--; }
                    else if (depth == 0 && s[at].Is("UNION", "EXCEPT", "INTERSECT", "FOR", "OPTION")) break;
                }
                var limit = new List<Tok> { W("LIMIT") };
                foreach (var c in count) limit.Add(new Tok(c.K, c.T));
                int sel = i - 1;
                while (sel > 0 && !s[sel].Is("SELECT")) sel--;
                if (sel >= 2 && s[sel - 1].IsOp("(") && s[sel - 2].Is("IN", "ANY", "ALL", "SOME"))
                {
                    // MariaDB takes no LIMIT in an IN sub-query, but does in a derived table inside it.
                    limit.Add(Op(")")); limit.Add(W("AS")); limit.Add(W("__in" + i));
                    s.InsertRange(at, limit);
                    s.InsertRange(sel, new List<Tok> { W("SELECT"), Op("*"), W("FROM"), Op("(") });
                    i += 4;
                    continue;
                }
                s.InsertRange(at, limit);
                i--;
            }
            return s;
        }

        /// <summary>
        /// SELECT sel FROM (SELECT e1 c UNION ALL SELECT e2 c ...) t WHERE cond, whose branches have no FROM
        /// and may name the outer query's columns (SQL Server allows that in a derived table, MariaDB does not),
        /// becomes SELECT sel1 WHERE cond1 UNION ALL SELECT sel2 WHERE cond2 ..., with c (or t.c) replaced by each e.
        /// </summary>
        private static List<Tok> OuterUnion(List<Tok> s)
        {
            for (int i = 1; i + 2 < s.Count; i++)
            {
                if (!s[i].Is("FROM") || !s[i + 1].IsOp("(") || !s[i + 2].Is("SELECT")) continue;
                int close = Match(s, i + 1), sel = i - 1, depth = 0;
                for (; sel >= 0; sel--)
                {
                    if (s[sel].IsOp(")")) depth++;
                    else if (s[sel].IsOp("(")) depth--;
                    else if (depth == 0 && s[sel].Is("SELECT")) break;
                }
                // The branches: SELECT expression [AS] name, nothing else at their top level.
                var branches = new List<List<Tok>>();
                var glue = new List<List<Tok>>();
                string col = null;
                bool plain = sel >= 0 && depth == 0;
                for (int k = i + 2; plain && k < close;)
                {
                    int end = k + 1, d = 0;
                    for (; end < close; end++)
                    {
                        if (s[end].IsOp("(")) d++;
                        else if (s[end].IsOp(")")) d--;
                        else if (d == 0 && (s[end].Is("UNION") || s[end].IsOp(",") || s[end].Is("FROM", "WHERE", "GROUP", "ORDER", "LIMIT"))) break;
                    }
                    var b = s.GetRange(k + 1, end - k - 1);
                    if (b.Count < 2 || !b[b.Count - 1].IsName || (col != null && !b[b.Count - 1].T.Equals(col, StringComparison.OrdinalIgnoreCase))
                        || (end < close && !s[end].Is("UNION"))) { plain = false; break; }
                    col = b[b.Count - 1].T;
                    b.RemoveAt(b.Count - 1);
                    if (b[b.Count - 1].Is("AS")) b.RemoveAt(b.Count - 1);
                    branches.Add(b);
                    if (end == close) break;
                    int next = s[end + 1].Is("ALL") ? end + 2 : end + 1;
                    if (next >= close || !s[next].Is("SELECT")) { plain = false; break; }
                    glue.Add(s.GetRange(end, next - end));
                    k = next;
                }
                var selList = s.GetRange(sel + 1, i - sel - 1);
                // Only where MariaDB needs it (a branch names an outer column) and the select list has no aggregate.
                if (!plain || branches.Count < 2 || selList.Any(t => t.IsOp("("))
                    || !branches.Any(b => b.Where((t, k) => t.IsName && (k + 1 == b.Count || !b[k + 1].IsOp("("))).Any())) continue;
                int at = close + 1;
                if (at < s.Count && s[at].Is("AS")) at++;
                string alias = at < s.Count && s[at].IsName && !NotAlias.Contains(s[at].T) ? s[at++].T : null;
                var cond = new List<Tok>();
                int tail = at;
                if (tail < s.Count && s[tail].Is("WHERE"))
                {
                    for (tail++, depth = 0; tail < s.Count; tail++)
                    {
                        if (s[tail].IsOp("(")) depth++;
                        else if (s[tail].IsOp(")")) { if (depth == 0) break; depth--; }
                        else if (depth == 0 && s[tail].Is("GROUP", "ORDER", "HAVING", "UNION", "LIMIT")) break;
                        cond.Add(s[tail]);
                    }
                }
                if (tail < s.Count && s[tail].Is("GROUP", "ORDER", "HAVING", "UNION")) continue;
                List<Tok> Put(List<Tok> part, List<Tok> e)
                {
                    var r = new List<Tok>();
                    for (int k = 0; k < part.Count; k++)
                    {
                        var t = part[k];
                        bool qualified = alias != null && k + 2 < part.Count && t.IsName && t.T.Equals(alias, StringComparison.OrdinalIgnoreCase)
                            && part[k + 1].IsOp(".") && part[k + 2].T.Equals(col, StringComparison.OrdinalIgnoreCase);
                        bool bare = t.IsName && t.T.Equals(col, StringComparison.OrdinalIgnoreCase) && (k == 0 || !part[k - 1].IsOp("."));
                        if (!qualified && !bare) { r.Add(new Tok(t.K, t.T, t.Ws)); continue; }
                        r.Add(new Tok(TK.Op, "(", t.Ws));
                        r.AddRange(e.Select(x => new Tok(x.K, x.T, x.Ws)));
                        r.Add(Op(")"));
                        if (qualified) k += 2;
                    }
                    return r;
                }
                var repl = new List<Tok>();
                for (int k = 0; k < branches.Count; k++)
                {
                    if (k > 0) repl.AddRange(glue[k - 1]);
                    repl.Add(W("SELECT"));
                    repl.AddRange(Put(selList, branches[k]));
                    if (cond.Count > 0) { repl.Add(W("WHERE")); repl.AddRange(Put(cond, branches[k])); }
                }
                s.RemoveRange(sel, tail - sel);
                s.InsertRange(sel, repl);
                i = sel;
            }
            return s;
        }

        /// <summary>
        /// SELECT e1 AS [@a], e2 AS [@b] FROM ... FOR XML PATH('x') (attribute-centric columns) becomes
        /// SELECT GROUP_CONCAT(CONCAT('&lt;x', ' a="e1"', ' b="e2"', '/&gt;') SEPARATOR '') FROM ...: one element a row,
        /// values escaped as SQL Server escapes them, a NULL leaving its attribute out.
        /// </summary>
        private static void ForXml(List<Tok> s)
        {
            for (int i = 1; i + 4 < s.Count; i++)
            {
                if (!s[i].Is("FOR") || !s[i + 1].Is("XML") || !s[i + 2].Is("PATH") || !s[i + 3].IsOp("(") || s[i + 4].K != TK.String) continue;
                int sel = i - 1, from = -1, depth = 0;
                for (; sel >= 0; sel--)
                {
                    if (s[sel].IsOp(")")) depth++;
                    else if (s[sel].IsOp("(") && --depth < 0) break;
                    else if (depth == 0 && s[sel].Is("FROM")) from = sel;
                    else if (depth == 0 && s[sel].Is("SELECT")) break;
                }
                if (sel < 0 || from < 0 || !s[sel].Is("SELECT")) continue;
                string element = StrValue(s[i + 4]);
                var xml = new List<Tok> { W("GROUP_CONCAT"), Op("("), W("CONCAT"), Op("("), new Tok(TK.String, Lit("<" + element)) };
                foreach (var item in Split(s, sel + 1, from))
                {
                    var name = item[item.Count - 1];
                    int end = item.Count - (item.Count > 2 && item[item.Count - 2].Is("AS") ? 2 : 1);
                    if (name.K != TK.Quoted || !name.T.StartsWith("@")) throw new NotSupportedException("FOR XML PATH takes attribute columns ([@name]) only");
                    xml.AddRange(new[] { Op(","), W("IFNULL"), Op("("), W("CONCAT"), Op("("), new Tok(TK.String, Lit(" " + name.T.Substring(1) + "=\"")), Op(",") });
                    for (int k = 0; k < 4; k++) { xml.Add(W("REPLACE")); xml.Add(Op("(")); }
                    xml.AddRange(item.Take(end));
                    foreach (var (c, entity) in new[] { ("&", "&amp;"), ("<", "&lt;"), (">", "&gt;"), ("\"", "&quot;") })
                        xml.AddRange(new[] { Op(","), new Tok(TK.String, Lit(c)), Op(","), new Tok(TK.String, Lit(entity)), Op(")") });
                    xml.AddRange(new[] { Op(","), new Tok(TK.String, Lit("\"")), Op(")"), Op(","), new Tok(TK.String, "''"), Op(")") });
                }
                xml.AddRange(new[] { Op(","), new Tok(TK.String, Lit("/>")), Op(")"), W("SEPARATOR"), new Tok(TK.String, "''"), Op(")") });
                s.RemoveRange(i, Match(s, i + 3) - i + 1);
                s.RemoveRange(sel + 1, from - sel - 1);
                s.InsertRange(sel + 1, xml);
                i = sel;
            }
        }

        private static string Unit(string part)
        {
            switch (part.ToLowerInvariant().Trim('\''))
            {
                case "year": case "yy": case "yyyy": return "YEAR";
                case "quarter": case "qq": case "q": return "QUARTER";
                case "month": case "mm": case "m": return "MONTH";
                case "week": case "wk": case "ww": return "WEEK";
                case "hour": case "hh": return "HOUR";
                case "minute": case "mi": case "n": return "MINUTE";
                case "second": case "ss": case "s": return "SECOND";
                case "millisecond": case "ms": return "MICROSECOND";
                default: return "DAY";
            }
        }

        /// <summary>
        /// LEN in SQL Server leaves out trailing spaces, but CHAR_LENGTH counts them.
        /// SCOPE_IDENTITY is scoped in SQL Server and gives the last id of a multi-row insert,
        /// whereas LAST_INSERT_ID is per connection and gives the first. CURRENT_USER returns
        /// user@host, not the bare name.
        /// </summary>
        private static readonly Dictionary<string, string> Renamed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ISNULL", "IFNULL" }, { "LEN", "CHAR_LENGTH" }, { "DATALENGTH", "OCTET_LENGTH" }, { "NEWID", "UUID" },
            { "SCOPE_IDENTITY", "LAST_INSERT_ID" }, { "CHARINDEX", "LOCATE" }, { "PATINDEX", "mssql.patindex" },
            { "IS_SRVROLEMEMBER", "mssql.is_srvrolemember" }, { "IIF", "IF" }, { "DB_NAME", "DATABASE" },
            { "SUSER_SNAME", "CURRENT_USER" }, { "SUSER_NAME", "CURRENT_USER" }, { "USER_NAME", "CURRENT_USER" },
            { "REPLICATE", "REPEAT" }, { "CEILING", "CEILING" }, { "GETDATE", "NOW" }, { "GETUTCDATE", "UTC_TIMESTAMP" },
            { "SYSDATETIME", "NOW" }, { "SYSUTCDATETIME", "UTC_TIMESTAMP" }
        };

        private static readonly Dictionary<string, string> SysVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "@@IDENTITY", "LAST_INSERT_ID()" }, { "@@ROWCOUNT", "ROW_COUNT()" }, { "@@TRANCOUNT", "@@in_transaction" },
            { "@@ERROR", "0" }, { "@@SPID", "CONNECTION_ID()" }, { "@@SERVERNAME", "@@hostname" }
        };

        private static List<Tok> Functions(List<Tok> s)
        {
            for (int i = 0; i < s.Count; i++)
            {
                var t = s[i];
                if (t.K == TK.Var && SysVars.TryGetValue(t.T, out var sv)) { s[i] = new Tok(TK.Word, sv, t.Ws); continue; }
                if (t.K != TK.Word || i + 1 >= s.Count || !s[i + 1].IsOp("(")) continue;
                string u = t.U;
                int close = Match(s, i + 1);
                if ((u == "GETDATE" || u == "GETUTCDATE" || u == "SYSDATETIME" || u == "SYSUTCDATETIME") && close == i + 2)
                    s.Insert(i + 2, new Tok(TK.Number, u.StartsWith("SYS") ? "6" : "3", ""));
                if (Renamed.TryGetValue(u, out var name)) { t.T = name; continue; }
                if ((u == "DATEADD" || u == "DATEDIFF") && i + 2 < s.Count)
                {
                    // SQL Server's DATEDIFF counts unit boundaries crossed, but TIMESTAMPDIFF
                    // counts only whole units. From the last day of one year to the first of the
                    // next, a year difference is 1 in SQL Server and 0 here.
                    t.T = u == "DATEADD" ? "TIMESTAMPADD" : "TIMESTAMPDIFF";
                    s[i + 2] = new Tok(TK.Word, Unit(s[i + 2].T), s[i + 2].Ws);
                }
                else if (u == "DATEPART" && i + 3 < s.Count && s[i + 3].IsOp(","))
                {
                    string part = s[i + 2].T.ToLowerInvariant().Trim('\'');
                    if (part == "dw" || part == "weekday" || part == "dy" || part == "dayofyear" || part == "y")
                    {
                        t.T = part.StartsWith("dw") || part == "weekday" ? "DAYOFWEEK" : "DAYOFYEAR";
                        s.RemoveRange(i + 2, 2);
                    }
                    else
                    {
                        t.T = "EXTRACT";
                        s[i + 2] = new Tok(TK.Word, Unit(part), s[i + 2].Ws);
                        s[i + 3] = W("FROM");
                    }
                }
                else if (u == "CAST")
                {
                    int depth = 0;
                    for (int k = i + 1; k < close; k++)
                    {
                        if (s[k].IsOp("(")) depth++;
                        else if (s[k].IsOp(")")) depth--;
                        else if (depth == 1 && s[k].Is("AS"))
                        {
                            var type = CastType(s.GetRange(k + 1, close - k - 1));
                            s.RemoveRange(k + 1, close - k - 1);
                            s.Insert(k + 1, W(type));
                            break;
                        }
                    }
                }
                else if (u == "CONVERT")
                {
                    var args = Split(s, i + 2, close);
                    if (args.Count < 2) continue;
                    string type = CastType(args[0]);
                    var expr = args[1];
                    var repl = new List<Tok> { new Tok(TK.Word, "CAST", t.Ws), Op("(") };
                    string fmt = null;
                    if (args.Count > 2 && type.StartsWith("CHAR"))
                        switch (Render(args[2]).Trim())
                        {
                            case "112": fmt = "%Y%m%d"; break;
                            case "104": fmt = "%d.%m.%Y"; break;
                            case "103": fmt = "%d/%m/%Y"; break;
                            case "101": fmt = "%m/%d/%Y"; break;
                            case "108": fmt = "%H:%i:%s"; break;
                            case "23": fmt = "%Y-%m-%d"; break;
                        }
                    if (fmt != null) { repl.Add(W("DATE_FORMAT")); repl.Add(Op("(")); }
                    repl.AddRange(expr);
                    if (fmt != null) { repl.Add(Op(",")); repl.Add(new Tok(TK.String, Lit(fmt))); repl.Add(Op(")")); }
                    repl.Add(W("AS"));
                    repl.Add(W(type));
                    repl.Add(Op(")"));
                    s.RemoveRange(i, close - i + 1);
                    s.InsertRange(i, repl);
                }
            }
            return s;
        }

        private static readonly HashSet<string> StringFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "LEFT", "RIGHT", "SUBSTRING", "REPLACE", "UPPER", "LOWER", "LTRIM", "RTRIM", "TRIM", "CONCAT", "CHAR", "NCHAR", "REPEAT", "SPACE", "DATE_FORMAT" };

        /// <summary>String + string becomes string || string (PIPES_AS_CONCAT) where an operand is known to be text.</summary>
        private static void Concat(List<Tok> s, Ctx ctx)
        {
            bool Text(int k, bool before)
            {
                if (k < 0 || k >= s.Count) return false;
                var t = s[k];
                if (t.K == TK.String) return true;
                if (t.K == TK.Var) return ctx.StringVars.Contains(t.T);
                if (before && t.IsOp(")"))
                {
                    int depth = 0, open = k;
                    for (; open >= 0; open--)
                    {
                        if (s[open].IsOp(")")) depth++;
                        else if (s[open].IsOp("(") && --depth == 0) break;
                    }
                    if (open < 1) return false;
                    if (StringFunctions.Contains(s[open - 1].T) && s[open - 1].K == TK.Word) return true;
                    return s[open - 1].Is("CAST") && s[k - 1].K == TK.Word && s[k - 1].T.StartsWith("CHAR", StringComparison.OrdinalIgnoreCase);
                }
                if (!before && t.K == TK.Word && StringFunctions.Contains(t.T) && k + 1 < s.Count && s[k + 1].IsOp("(")) return true;
                return false;
            }
            for (int i = 1; i < s.Count - 1; i++)
                if (s[i].IsOp("+") && (Text(i - 1, true) || Text(i + 1, false))) s[i].T = "||";
        }

        /// <summary>LIKE '[%]' escapes become LIKE '\%' ESCAPE '\'.</summary>
        private static void Like(List<Tok> s)
        {
            for (int i = 0; i + 1 < s.Count; i++)
            {
                if (!s[i].Is("LIKE") || s[i + 1].K != TK.String || !s[i + 1].T.Contains("[")) continue;
                string v = s[i + 1].T;
                string nv = v.Replace("[%]", "\\%").Replace("[_]", "\\_").Replace("[[]", "[");
                if (nv == v) continue;
                s[i + 1].T = nv;
                if (i + 2 >= s.Count || !s[i + 2].Is("ESCAPE")) { s.Insert(i + 2, W("ESCAPE")); s.Insert(i + 3, new Tok(TK.String, "'\\'")); }
            }
        }
        #endregion

        #region Types and DDL
        private static int Length(List<Tok> t, int def)
        {
            if (t.Count > 2 && t[1].IsOp("("))
            {
                if (t[2].Is("MAX")) return -1;
                if (int.TryParse(t[2].T, out int n)) return n;
            }
            return def;
        }

        private static string Args(List<Tok> t) => t.Count > 2 && t[1].IsOp("(") ? Render(t.Skip(1)).Replace(" ", "") : "";

        /// <summary>A SQL Server column or variable type as a MariaDB type.</summary>
        public static string MapType(List<Tok> t)
        {
            if (t.Count == 0) return "";
            string name = t[0].T.ToLowerInvariant();
            int len = Length(t, 0);
            switch (name)
            {
                case "int": case "integer": return "INT";
                case "bigint": return "BIGINT";
                case "smallint": return "SMALLINT";
                case "tinyint": return "TINYINT UNSIGNED";
                // SQL Server's bit turns any nonzero value into 1; TINYINT(1) stores the number as
                // given.
                case "bit": return "TINYINT(1)";
                case "decimal": case "numeric": case "dec": return "DECIMAL" + (Args(t) == "" ? "(18,0)" : Args(t));
                case "money": return "DECIMAL(19,4)";
                case "smallmoney": return "DECIMAL(10,4)";
                case "float": return len > 0 && len <= 24 ? "FLOAT" : "DOUBLE";
                case "real": return "FLOAT";
                case "char": case "nchar": return len > 255 ? "VARCHAR(" + len + ")" : "CHAR(" + (len == 0 ? 1 : len) + ")";
                case "varchar": case "nvarchar":
                    return len < 0 ? "LONGTEXT" : len > 1000 ? "TEXT" : "VARCHAR(" + (len == 0 ? 255 : len) + ")";
                case "text": case "ntext": case "xml": case "sql_variant": return "LONGTEXT";
                case "sysname": return "VARCHAR(128)";
                case "datetime": case "smalldatetime": return "DATETIME(3)";
                case "datetime2": case "datetimeoffset": return "DATETIME(" + Math.Min(len == 0 ? 6 : len, 6) + ")";
                case "date": return "DATE";
                case "time": return "TIME(" + Math.Min(len == 0 ? 6 : len, 6) + ")";
                case "uniqueidentifier": return "CHAR(36)";
                case "binary": return "BINARY(" + (len == 0 ? 1 : len) + ")";
                case "varbinary": return len < 0 ? "LONGBLOB" : "VARBINARY(" + (len == 0 ? 1 : len) + ")";
                case "image": return "LONGBLOB";
                // SQL Server fills a rowversion column itself on every insert and update; this
                // plain BINARY(8) column gets no value unless one is written.
                case "timestamp": case "rowversion": return "BINARY(8)";
                default: return Render(t);
            }
        }

        private static string CastType(List<Tok> t)
        {
            if (t.Count == 0) return "CHAR";
            string name = t[0].T.ToLowerInvariant();
            int len = Length(t, 0);
            switch (name)
            {
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname": case "xml":
                    return len > 0 ? "CHAR(" + len + ")" : "CHAR";
                case "int": case "integer": case "bigint": case "smallint": return "SIGNED";
                case "tinyint": case "bit": return "UNSIGNED";
                case "uniqueidentifier": return "CHAR(36)";
                case "binary": case "varbinary": case "image": return "BINARY";
                case "float": case "real": return "DOUBLE";
                default: return MapType(t);
            }
        }

        private static List<Tok> Clean(IEnumerable<Tok> item)
        {
            var r = new List<Tok>();
            var l = item.ToList();
            for (int i = 0; i < l.Count; i++)
            {
                if (l[i].Is("CLUSTERED", "NONCLUSTERED", "ROWGUIDCOL", "SPARSE")) continue;
                if (l[i].Is("COLLATE")) { i++; continue; }
                if (l[i].Is("WITH") && i + 1 < l.Count && l[i + 1].IsOp("(")) { i = Match(l, i + 1); continue; }
                if (l[i].Is("ON") && i + 1 < l.Count && l[i + 1].IsName && !l[i + 1].Is("DELETE", "UPDATE")) { i++; continue; }
                if (l[i].Is("NOT") && i + 2 < l.Count && l[i + 1].Is("FOR") && l[i + 2].Is("REPLICATION")) { i += 2; continue; }
                r.Add(l[i]);
            }
            return r;
        }

        /// <summary>Column definitions and constraints, from the token after the opening parenthesis.</summary>
        private static string ColumnList(List<Tok> s, int open, Ctx ctx, bool tableVariable)
        {
            int close = Match(s, open);
            return "(" + string.Join(", ", ColumnDefs(Split(s, open + 1, close), ctx, tableVariable)) + ")";
        }

        private static List<string> ColumnDefs(List<List<Tok>> items, Ctx ctx, bool tableVariable)
        {
            var defs = new List<string>();
            var keys = new List<string>();
            foreach (var raw in items)
            {
                if (raw.Count == 0) continue;
                var item = Clean(raw);
                if (item[0].Is("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX", "KEY"))
                {
                    // PRIMARY KEY and UNIQUE constraints on a table variable are dropped, so
                    // duplicates are accepted where SQL Server would reject them.
                    if (tableVariable && item.Any(x => x.Is("PRIMARY", "UNIQUE"))) continue;
                    defs.Add(Expr(item, ctx));
                    continue;
                }
                int typeEnd = 2;
                if (item.Count > 2 && item[2].IsOp("(")) typeEnd = Match(item, 2) + 1;
                var sb = new StringBuilder(item[0] + " " + MapType(item.GetRange(1, Math.Min(typeEnd, item.Count) - 1)));
                var rest = item.Skip(typeEnd).ToList();
                bool identity = false, keyed = false;
                for (int i = 0; i < rest.Count; i++)
                {
                    var t = rest[i];
                    if (t.Is("IDENTITY"))
                    {
                        identity = true;
                        sb.Append(" AUTO_INCREMENT");
                        if (i + 1 < rest.Count && rest[i + 1].IsOp("(")) i = Match(rest, i + 1);
                        continue;
                    }
                    if (t.Is("CONSTRAINT") && i + 2 < rest.Count && !rest[i + 2].Is("CHECK")) { i++; continue; }
                    if (t.Is("PRIMARY", "UNIQUE"))
                    {
                        keyed = true;
                        if (tableVariable) { if (i + 1 < rest.Count && rest[i + 1].Is("KEY")) i++; continue; }
                    }
                    if (t.Is("DEFAULT"))
                    {
                        int end = i + 1;
                        if (end < rest.Count && rest[end].IsOp("(")) end = Match(rest, end);
                        else if (end + 1 < rest.Count && rest[end + 1].IsOp("(")) end = Match(rest, end + 1);
                        sb.Append(" DEFAULT " + Expr(rest.GetRange(i + 1, end - i), ctx));
                        i = end;
                        continue;
                    }
                    sb.Append(" " + t);
                }
                if (identity && !keyed) keys.Add("KEY (" + item[0] + ")");
                defs.Add(sb.ToString());
            }
            defs.AddRange(keys);
            return defs;
        }

        private static string CreateTable(List<Tok> s, Ctx ctx)
        {
            int open = s.FindIndex(x => x.IsOp("("));
            var name = Names(s.GetRange(2, open - 2), ctx, true);
            bool temp = name.Count == 1 && name[0].K == TK.Quoted && name[0].T.StartsWith("tmp_");
            return "CREATE " + (temp ? "TEMPORARY " : "") + "TABLE " + Render(name) + " " + ColumnList(s, open, ctx, false);
        }

        private static string CreateIndex(List<Tok> s, Ctx ctx)
        {
            int on = s.FindIndex(x => x.Is("ON"));
            int open = s.FindIndex(on, x => x.IsOp("("));
            int close = Match(s, open);
            var head = s.Take(on).Where(x => !x.Is("CLUSTERED", "NONCLUSTERED")).ToList();
            return Render(head) + " ON " + Render(Names(s.GetRange(on + 1, open - on - 1), ctx, true)) + " " + Render(s.GetRange(open, close - open + 1));
        }

        private static List<Stmt> AlterTable(List<Tok> s, Ctx ctx)
        {
            int k = 2;
            while (k < s.Count && (s[k].IsName || s[k].IsOp(".")) && !s[k].Is("ADD", "ALTER", "DROP", "WITH", "CHECK", "NOCHECK")) k++;
            string table = Render(Names(s.GetRange(2, k - 2), ctx, true));
            if (k + 1 < s.Count && s[k].Is("WITH") && s[k + 1].Is("CHECK", "NOCHECK")) k += 2;
            if (k < s.Count && s[k].Is("CHECK", "NOCHECK")) return One(SK.Skip);
            if (k < s.Count && s[k].Is("ADD"))
                return One(SK.Sql, "ALTER TABLE " + table + " " + string.Join(", ", ColumnDefs(Split(s, k + 1, s.Count), ctx, false).Select(d => "ADD " + d)));
            if (k + 1 < s.Count && s[k].Is("ALTER") && s[k + 1].Is("COLUMN"))
                return One(SK.Sql, "ALTER TABLE " + table + " MODIFY COLUMN " + ColumnDefs(new List<List<Tok>> { s.Skip(k + 2).ToList() }, ctx, false)[0]);
            return One(SK.Sql, "ALTER TABLE " + table + " " + Expr(s.Skip(k).ToList(), ctx));
        }

        /// <summary>CREATE / ALTER PROCEDURE, FUNCTION and VIEW: the whole batch is the object.</summary>
        private static List<Stmt> CreateRoutine(List<Tok> s, int k, bool replace, Ctx ctx)
        {
            string kind = s[k].U;
            int i = k + 1;
            var parts = new List<Tok> { s[i++] };
            while (i + 1 < s.Count && s[i].IsOp("."))
            {
                i++;
                if (s[i].IsName) parts.Add(s[i++]);
                else parts.Add(null);
            }
            string name = (parts.Count >= 3 && parts[0] != null ? parts[0] + "." : "") + parts[parts.Count - 1];
            var result = new List<Stmt>();
            if (kind == "VIEW")
            {
                int asAt = s.FindIndex(i, x => x.Is("AS"));
                string cols = asAt > i && s[i].IsOp("(") ? Render(s.GetRange(i, Match(s, i) - i + 1)) + " " : "";
                var select = s.Skip(asAt + 1).Where(x => !x.IsOp(";")).ToList();
                result.Add(new Stmt(SK.Sql, "CREATE OR REPLACE VIEW " + name + " " + cols + "AS " + Expr(select, ctx)));
                return result;
            }
            if (kind == "TRIGGER") throw new SqlError(50000, "Triggers are not supported by this SQL Server stand-in.");
            // Parameters
            var ps = new List<(string Name, string Type, string Default, bool Out, bool Text)>();
            bool paren = i < s.Count && s[i].IsOp("(");
            int end = paren ? Match(s, i) : i;
            if (!paren)
            {
                int depth = 0;
                for (end = i; end < s.Count; end++)
                {
                    if (s[end].IsOp("(")) depth++;
                    else if (s[end].IsOp(")")) depth--;
                    else if (depth == 0 && s[end].Is("AS", "WITH", "RETURNS")) break;
                }
            }
            foreach (var p in Split(s, paren ? i + 1 : i, end))
            {
                if (p.Count == 0 || p[0].K != TK.Var) continue;
                int j = 1;
                if (p[j].Is("AS")) j++;
                int typeEnd = j + 1;
                if (typeEnd < p.Count && p[typeEnd].IsOp("(")) typeEnd = Match(p, typeEnd) + 1;
                var type = p.GetRange(j, typeEnd - j);
                int eq = p.FindIndex(x => x.IsOp("="));
                bool isOut = p.Any(x => x.Is("OUT", "OUTPUT"));
                string dflt = eq > 0 ? Expr(p.Skip(eq + 1).Where(x => !x.Is("OUT", "OUTPUT", "READONLY")).ToList(), ctx) : null;
                bool text = type[0].Is("VARCHAR", "NVARCHAR", "CHAR", "NCHAR", "TEXT", "NTEXT", "SYSNAME", "XML", "UNIQUEIDENTIFIER");
                if (text) ctx.StringVars.Add(p[0].T);
                ps.Add((p[0].T.Substring(1), MapType(type), dflt, isOut, text));
            }
            i = paren ? end + 1 : end;
            string returns = null;
            if (kind == "FUNCTION")
            {
                if (i < s.Count && s[i].Is("RETURNS")) i++;
                if (i < s.Count && (s[i].Is("TABLE") || s[i].K == TK.Var))
                    throw new SqlError(50000, "Table-valued functions are not supported by this SQL Server stand-in.");
                int typeEnd = i + 1;
                if (typeEnd < s.Count && s[typeEnd].IsOp("(")) typeEnd = Match(s, typeEnd) + 1;
                returns = MapType(s.GetRange(i, typeEnd - i));
                i = typeEnd;
            }
            while (i < s.Count && !s[i].Is("AS", "BEGIN")) i++;
            if (i < s.Count && s[i].Is("AS")) i++;
            var bodyToks = s.Skip(i).ToList();
            ctx.Mode = kind == "FUNCTION" ? "func" : "proc";
            var parser = new Parser(bodyToks);
            var body = new StringBuilder();
            while (!parser.End) body.Append(Compound(parser.ReadStatement(), ctx));
            string paramList = string.Join(", ", ps.Select(p => (kind == "FUNCTION" ? "" : p.Out ? "INOUT " : "IN ") + "`p_" + p.Name + "` " + p.Type));
            // Parameters are copied into session user variables, so a nested call overwrites the
            // caller's variables of the same name, unlike SQL Server's local parameters. A caller
            // that passes NULL explicitly gets the default here, not NULL.
            string prologue = ps.Count == 0 ? "" : "SET " + string.Join(", ", ps.Select(p => "@" + p.Name + " = " + (p.Default != null ? "COALESCE(`p_" + p.Name + "`, " + p.Default + ")" : "`p_" + p.Name + "`"))) + "; ";
            string objectType = kind == "FUNCTION" ? "FUNCTION" : "PROCEDURE";
            if (replace) result.Add(new Stmt(SK.Sql, "DROP " + objectType + " IF EXISTS " + name));
            if (kind == "FUNCTION")
            {
                string b = body.ToString().Trim();
                if (b.StartsWith("BEGIN ") && b.EndsWith("END;")) b = b.Substring(6, b.Length - 10);
                result.Add(new Stmt(SK.Sql, "CREATE FUNCTION " + name + "(" + paramList + ") RETURNS " + returns + " READS SQL DATA BEGIN " + prologue + b + " END"));
            }
            else
            {
                string epilogue = string.Concat(ps.Where(p => p.Out).Select(p => "SET `p_" + p.Name + "` = @" + p.Name + "; "));
                result.Add(new Stmt(SK.Sql, "CREATE PROCEDURE " + name + "(" + paramList + ") BEGIN SET @__return = 0; " + prologue
                    + "__proc: BEGIN " + (body.Length == 0 ? "DO 0; " : body.ToString()) + "END; " + epilogue + "END"));
            }
            return result;
        }
        #endregion

        /// <summary>Splits a script at lines holding only GO.</summary>
        public static IEnumerable<string> SplitGo(string sql) =>
            Regex.Split(sql, @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(x => x.Trim().Length > 0);
    }
}
