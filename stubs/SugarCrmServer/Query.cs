// Stand-in for a SugarCRM server: evaluates the subset of SQL WHERE clauses that clients send as queries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SugarCrmServer
{
    /// <summary>
    /// Comparisons (= &lt;&gt; != &gt; &lt; &gt;= &lt;=), [NOT] LIKE, [NOT] IN (list), [NOT] BETWEEN, IS [NOT] NULL,
    /// AND/OR/NOT with parentheses, table prefixes on field names, the date and text functions that SQL
    /// dialects wrap values in, and the e-mail sub-select (id IN (SELECT ... email_address = 'x' ...)),
    /// which matches records whose email1/email2 equal the address. A field reads through a getter.
    /// </summary>
    public class Query
    {
        enum K { Word, Str, Num, Sym, End }

        class Tok
        {
            public K Kind;
            public string Text;
        }

        delegate string Operand(Func<string, string> get);

        static readonly string[] emailFields = { "email1", "email2", "email" };
        static readonly string[] compareOps = { "=", "<>", "!=", ">", "<", ">=", "<=" };
        static readonly string[] dateFormats = { "yyyy-M-d H:m:s", "yyyy-M-d H:m", "yyyy-M-d", "yyyy-M-d H:m:s.FFFFFFF", "yyyy-M-d'T'H:m:s", "yyyy-M-d'T'H:m:sK" };

        readonly string text;
        readonly List<Tok> toks = new List<Tok>();
        int pos;

        /// <summary>
        /// A real SugarCRM server splices the query text into the SQL it sends its database, so any
        /// clause that database accepts works there; this parser takes only the subset listed above
        /// and throws a SugarError (BadCall, Unsupported query) for anything else, including a
        /// token left over after a complete expression.
        /// </summary>
        public static Func<Func<string, string>, bool> Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return get => true;
            var q = new Query(text);
            var p = q.Or();
            if (q.Peek().Kind != K.End) throw q.Error("unexpected " + q.Peek().Text);
            return p;
        }

        /// <summary>Orders like the database would: dates as dates, numbers as numbers, text without case.</summary>
        public static int Compare(string a, string b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            DateTime da, db;
            if (TryDate(a, out da) && TryDate(b, out db)) return da.CompareTo(db);
            double x, y;
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return x.CompareTo(y);
            return string.Compare(a.TrimEnd(), b.TrimEnd(), StringComparison.OrdinalIgnoreCase);
        }

        static bool TryDate(string s, out DateTime d)
        {
            return DateTime.TryParseExact(s.Trim(), dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out d);
        }

        public static bool Like(string value, string pattern)
        {
            // Every % and _ is a wildcard and every other character is matched literally, so there
            // is no escape character, whereas SQL LIKE lets a backslash or an ESCAPE clause make %
            // and _ literal.
            string re = "^" + string.Concat(pattern.Select(c => c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()))) + "$";
            return Regex.IsMatch(value, re, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        Query(string s)
        {
            text = s;
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder();
                    for (i++; ; i++)
                    {
                        if (i >= s.Length) throw Error("unterminated string");
                        if (s[i] == '\\' && i + 1 < s.Length) { sb.Append(s[++i]); continue; }
                        if (s[i] == c)
                        {
                            if (i + 1 < s.Length && s[i + 1] == c) { sb.Append(c); i++; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i]);
                    }
                    Add(K.Str, sb.ToString());
                    continue;
                }
                int start = i;
                if (char.IsDigit(c))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    Add(K.Num, s.Substring(start, i - start));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '`' || c == '[')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || "_.`[]$".IndexOf(s[i]) >= 0)) i++;
                    Add(K.Word, s.Substring(start, i - start).Replace("`", "").Replace("[", "").Replace("]", ""));
                    continue;
                }
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "!=" || two == ">=" || two == "<=") { Add(K.Sym, two); i += 2; continue; }
                if ("=<>(),".IndexOf(c) >= 0) { Add(K.Sym, c.ToString()); i++; continue; }
                throw Error("unexpected character '" + c + "'");
            }
            Add(K.End, "end of query");
        }

        void Add(K kind, string t) { toks.Add(new Tok { Kind = kind, Text = t }); }
        Tok Peek() { return toks[pos]; }
        Tok Next() { return toks[pos < toks.Count - 1 ? pos++ : pos]; }
        bool IsWord(string w) { return Peek().Kind == K.Word && string.Equals(Peek().Text, w, StringComparison.OrdinalIgnoreCase); }
        bool IsSym(string s) { return Peek().Kind == K.Sym && Peek().Text == s; }
        bool Accept(string s) { if (!IsSym(s) && !IsWord(s)) return false; pos++; return true; }
        void Expect(string s) { if (!Accept(s)) throw Error("expected " + s + " at " + Peek().Text); }
        SugarError Error(string what) { return SugarError.BadCall("Unsupported query (" + what + "): " + text); }

        Func<Func<string, string>, bool> Or()
        {
            var l = And();
            while (Accept("OR")) { var a = l; var b = And(); l = g => a(g) || b(g); }
            return l;
        }

        Func<Func<string, string>, bool> And()
        {
            var l = Not();
            while (Accept("AND")) { var a = l; var b = Not(); l = g => a(g) && b(g); }
            return l;
        }

        Func<Func<string, string>, bool> Not()
        {
            if (Accept("NOT")) { var x = Not(); return g => !x(g); }
            return Predicate();
        }

        Func<Func<string, string>, bool> Predicate()
        {
            if (Accept("("))
            {
                var e = Or();
                Expect(")");
                return e;
            }
            var left = Value();
            if (Accept("IS"))
            {
                bool isNot = Accept("NOT");
                Expect("NULL");
                return g => (left(g) == null) != isNot;
            }
            bool not = Accept("NOT");
            if (Accept("LIKE"))
            {
                var right = Value();
                return g => { string a = left(g), b = right(g); return a != null && b != null && Like(a, b) != not; };
            }
            if (Accept("IN"))
            {
                Expect("(");
                if (IsWord("SELECT"))
                {
                    // The sub-select is never run against a table: only the addresses it compares
                    // with email_address or email_address_caps are kept and matched against the
                    // record's e-mail fields, and any other condition inside it is ignored.
                    var sub = EmailSubSelect();
                    return g => sub(g) != not;
                }
                var items = new List<Operand>();
                do items.Add(Value()); while (Accept(","));
                Expect(")");
                return g => { string a = left(g); return a != null && items.Any(it => Compare(a, it(g)) == 0 && it(g) != null) != not; };
            }
            if (Accept("BETWEEN"))
            {
                var lo = Value();
                Expect("AND");
                var hi = Value();
                return g => { string a = left(g); return a != null && (Compare(a, lo(g)) >= 0 && Compare(a, hi(g)) <= 0) != not; };
            }
            if (not || Peek().Kind != K.Sym || !compareOps.Contains(Peek().Text)) throw Error("comparison expected at " + Peek().Text);
            string op = Next().Text;
            var r = Value();
            return g =>
            {
                string a = left(g), b = r(g);
                if (a == null || b == null) return false;
                int c = Compare(a, b);
                switch (op)
                {
                    case "=": return c == 0;
                    case ">": return c > 0;
                    case "<": return c < 0;
                    case ">=": return c >= 0;
                    case "<=": return c <= 0;
                    default: return c != 0;
                }
            };
        }

        Operand Value()
        {
            var t = Next();
            if (t.Kind == K.Str || t.Kind == K.Num) { string v = t.Text; return g => v; }
            if (t.Kind == K.Sym && t.Text == "(") { var o = Value(); Expect(")"); return o; }
            if (t.Kind != K.Word) throw Error("value expected at " + t.Text);
            string name = t.Text, u = name.ToUpperInvariant();
            if (u == "NULL") return g => null;
            if (!Accept("(")) return g => g(name);
            // The target type and any style argument are skipped, so no conversion takes place,
            // unlike a database: CONVERT(varchar, date_modified, 120) skips varchar and the comma,
            // reads date_modified, then skips ", 120 )", giving the stored text unchanged.
            if (u == "CONVERT")
            {
                SkipTo(",");
                var o = Value();
                SkipTo(")");
                return o;
            }
            // The AS type is skipped without converting, so CAST(date_modified AS DATE) keeps the
            // time part here, where a database would drop it.
            if (u == "CAST")
            {
                var o = Value();
                SkipTo(")");
                return o;
            }
            var args = new List<Operand>();
            if (!IsSym(")")) do args.Add(Value()); while (Accept(","));
            Expect(")");
            switch (u)
            {
                // These return their first argument unchanged and ignore the format, unlike a
                // database: DATE_FORMAT(date_modified, '%Y') gives the whole stored value here,
                // not just the year.
                case "DATE_FORMAT": case "TO_DATE": case "TO_CHAR": case "STR_TO_DATE": case "TIMESTAMP": return args[0];
                case "DATE": return g => { string v = args[0](g); return v == null || v.Length < 10 ? v : v.Substring(0, 10); };
                case "UPPER": case "UCASE": return g => args[0](g)?.ToUpperInvariant();
                case "LOWER": case "LCASE": return g => args[0](g)?.ToLowerInvariant();
                case "TRIM": return g => args[0](g)?.Trim();
                case "LTRIM": return g => args[0](g)?.TrimStart();
                case "RTRIM": return g => args[0](g)?.TrimEnd();
                case "IFNULL": case "ISNULL": case "NVL": case "COALESCE": return g => args.Select(a => a(g)).FirstOrDefault(v => v != null);
                case "CONCAT": return g => { var vs = args.Select(a => a(g)).ToList(); return vs.Any(v => v == null) ? null : string.Concat(vs); };
                // Each of these gives the same Store.Now() value, whereas a database gives local
                // time for NOW, GETDATE and SYSDATE and UTC for UTC_TIMESTAMP and GETUTCDATE.
                case "NOW": case "UTC_TIMESTAMP": case "GETDATE": case "GETUTCDATE": case "SYSDATE": return g => Store.Now();
            }
            throw Error("function " + name);
        }

        /// <summary>Skips the tokens up to the given symbol at this nesting level, and the symbol itself.</summary>
        void SkipTo(string sym)
        {
            int depth = 0;
            while (true)
            {
                var t = Next();
                if (t.Kind == K.End) throw Error("expected " + sym);
                if (t.Kind == K.Sym && t.Text == sym && depth == 0) return;
                if (t.Kind == K.Sym && t.Text == "(") depth++;
                if (t.Kind == K.Sym && t.Text == ")") depth--;
            }
        }

        /// <summary>
        /// The e-mail address sub-select as SugarCRM writes it: the addresses compared with
        /// email_address or email_address_caps (=, LIKE or IN) are what the record's e-mail fields must match.
        /// </summary>
        Func<Func<string, string>, bool> EmailSubSelect()
        {
            var inner = new List<Tok>();
            for (int depth = 1; ;)
            {
                var t = Next();
                if (t.Kind == K.End) throw Error("unterminated sub-select");
                if (t.Kind == K.Sym && t.Text == "(") depth++;
                if (t.Kind == K.Sym && t.Text == ")" && --depth == 0) break;
                inner.Add(t);
            }
            var addresses = new List<Tuple<bool, string>>();
            Func<int, string, bool> sym = (j, s) => j < inner.Count && inner[j].Kind == K.Sym && inner[j].Text == s;
            Func<int, string, bool> word = (j, s) => j < inner.Count && inner[j].Kind == K.Word && string.Equals(inner[j].Text, s, StringComparison.OrdinalIgnoreCase);
            for (int i = 0; i < inner.Count; i++)
            {
                if (inner[i].Kind != K.Word) continue;
                string n = inner[i].Text.Substring(inner[i].Text.LastIndexOf('.') + 1).ToLowerInvariant();
                if (n != "email_address" && n != "email_address_caps") continue;
                int k = i + 1;
                while (sym(k, ")")) k++;
                bool like = word(k, "LIKE"), list = word(k, "IN");
                if (!like && !list && !sym(k, "=")) continue;
                for (k++; k < inner.Count && inner[k].Kind != K.Str; k++)
                    if (!sym(k, "(") && !word(k, "UPPER") && !word(k, "LOWER") && !word(k, "UCASE") && !word(k, "LCASE")) break;
                for (; k < inner.Count && inner[k].Kind == K.Str; k += list ? 2 : inner.Count)
                    addresses.Add(Tuple.Create(like, inner[k].Text));
            }
            if (addresses.Count == 0) throw Error("sub-select without an e-mail address");
            return g => emailFields.Any(f =>
            {
                string v = g(f);
                return !string.IsNullOrEmpty(v) && addresses.Any(a => a.Item1 ? Like(v, a.Item2) : string.Equals(v.Trim(), a.Item2.Trim(), StringComparison.OrdinalIgnoreCase));
            });
        }
    }
}
