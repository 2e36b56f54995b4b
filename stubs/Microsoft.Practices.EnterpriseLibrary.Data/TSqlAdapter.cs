// Stand-in helper for Enterprise Library Data: turns the T-SQL forms the project's own SQL uses into
// PostgreSQL with generic rules: [name] quoting, N'..' literals, a..b and db.schema.x names, @@NAME,
// ISNULL, CONVERT(type, x[, style]), CAST(x AS tsqltype), EXEC proc @a = v, IF [NOT] EXISTS (..) SELECT ..
// ELSE SELECT .., and TOP n / TOP(n). BIT is boolean; ORDER BY puts NULLs first ascending and last descending,
// as SQL Server does. String literals and quoted names are left untouched; comments go.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    internal static class TSqlAdapter
    {
        private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private static readonly Dictionary<string, string> Styles = new Dictionary<string, string>
        {
            { "101", "MM/DD/YYYY" }, { "103", "DD/MM/YYYY" }, { "108", "HH24:MI:SS" }, { "111", "YYYY/MM/DD" },
            { "112", "YYYYMMDD" }, { "120", "YYYY-MM-DD HH24:MI:SS" }, { "121", "YYYY-MM-DD HH24:MI:SS.MS" }
        };

        private const string TypeNames = "NVARCHAR|VARCHAR|NCHAR|CHAR|NTEXT|TEXT|UNIQUEIDENTIFIER|DATETIME2|DATETIME|SMALLDATETIME|DATE|TIME|BIT|TINYINT|SMALLINT|INT|BIGINT|DECIMAL|NUMERIC|MONEY|FLOAT|REAL|VARBINARY|XML";

        public static string Translate(string sql)
        {
            var saved = new List<string>();
            string text = Mask(sql, saved);
            text = Regex.Replace(text, @"(?<![\w])N(?=\u0001)", "", Opt);
            text = Regex.Replace(text, @"\[([A-Za-z_ ][^\]\u0001]*)\]", m => Regex.IsMatch(m.Groups[1].Value, @"^[A-Za-z_]\w*$") ? m.Groups[1].Value : "\"" + m.Groups[1].Value + "\"");
            text = Regex.Replace(text, @"(?<![\w.])([A-Za-z_]\w*)\.\.([A-Za-z_]\w*)", "$1.$2");
            text = Regex.Replace(text, @"(?<![\w.])[A-Za-z_]\w*\.([A-Za-z_]\w*\.[A-Za-z_]\w*)(?![\w.])", "$1");
            // SQL Server reads @@NAME as a built-in value. Here it becomes a call to a quoted
            // function, so @@ROWCOUNT turns into "@@rowcount"(), and the database must have a
            // function with that exact lower-case name.
            text = Regex.Replace(text, @"@@(\w+)", m => "\"@@" + m.Groups[1].Value.ToLowerInvariant() + "\"()");
            // SQL Server's ISNULL takes the type of its first argument, so a longer replacement
            // string can be cut short. PostgreSQL's COALESCE picks a common type for its
            // arguments, so the result here can differ in type and length.
            text = Regex.Replace(text, @"\bISNULL\s*\(", "COALESCE(", Opt);
            text = ReplaceCalls(text, "CONVERT", ConvertCall);
            text = ReplaceCalls(text, "CAST", args => "CAST(" + Regex.Replace(args[0], @"\bAS\s+(" + TypeNames + @")\b(\s*\(\s*MAX\s*\)|\s*\([^)]*\))?\s*$", m => "AS " + MapType(m.Value.Substring(2).Trim()), Opt) + ")");
            text = string.Join(";", text.Split(';').Select(Statement));
            return Unmask(text, saved);
        }

        // The spelling each name has in the command text, by its lower-case form: an alias (after AS) first,
        // else where the name first appears. PostgreSQL folds unquoted result column names; SQL Server keeps them.
        public static Dictionary<string, string> Spellings(string sql)
        {
            string text = Mask(sql, new List<string>());
            var spellings = new Dictionary<string, string>();
            foreach (string pattern in new[] { @"\bAS\s+\[?([A-Za-z_]\w*)", @"\b([A-Za-z_]\w*)" })
            {
                foreach (Match m in Regex.Matches(text, pattern, Opt))
                {
                    string key = m.Groups[1].Value.ToLowerInvariant();
                    if (!spellings.ContainsKey(key))
                        spellings.Add(key, m.Groups[1].Value);
                }
            }
            return spellings;
        }

        // Hides literals and quoted names behind \u0001index\u0002 so the rules cannot touch them; drops comments.
        private static string Mask(string sql, List<string> saved)
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                int end = -1;
                if (sql[i] == '\'' || sql[i] == '"')
                {
                    end = i + 1;
                    while (end < sql.Length && !(sql[end] == sql[i] && (end + 1 >= sql.Length || sql[end + 1] != sql[i])))
                        end += sql[end] == sql[i] ? 2 : 1;
                    end = System.Math.Min(end + 1, sql.Length);
                }
                else if (sql[i] == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    end = sql.IndexOf('\n', i);
                    end = end < 0 ? sql.Length : end;
                }
                else if (sql[i] == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    end = sql.IndexOf("*/", i + 2);
                    end = end < 0 ? sql.Length : end + 2;
                }
                if (end < 0)
                {
                    sb.Append(sql[i++]);
                    continue;
                }
                if (sql[i] == '-' || sql[i] == '/')
                {
                    sb.Append(' ');
                }
                else
                {
                    sb.Append('\u0001').Append(saved.Count).Append('\u0002');
                    saved.Add(sql.Substring(i, end - i));
                }
                i = end;
            }
            return sb.ToString();
        }

        private static string Unmask(string text, List<string> saved)
        {
            return Regex.Replace(text, @"\u0001(\d+)\u0002", m => saved[int.Parse(m.Groups[1].Value)]);
        }

        // Rewrites every NAME( ... ) call, innermost first, giving the rewrite its top-level arguments.
        private static string ReplaceCalls(string text, string name, System.Func<List<string>, string> rewrite)
        {
            var call = new Regex(@"(?<![\w.])" + name + @"\s*\(", Opt);
            for (Match m = call.Match(text); m.Success; m = call.Match(text, m.Index + 1))
            {
                int close = Close(text, m.Index + m.Length - 1);
                if (close < 0)
                    break;
                string inner = ReplaceCalls(text.Substring(m.Index + m.Length, close - m.Index - m.Length), name, rewrite);
                string result = rewrite(Split(inner, ","));
                text = text.Substring(0, m.Index) + result + text.Substring(close + 1);
            }
            return text;
        }

        private static string ConvertCall(List<string> args)
        {
            if (args.Count < 2)
                return "CONVERT(" + string.Join(",", args) + ")";
            string type = MapType(args[0].Trim());
            string value = args[1].Trim();
            // The style is only used when the target maps to varchar, char or text and the code is
            // in Styles. Any other style is dropped, so the value is cast in PostgreSQL's default
            // text form, not in the form SQL Server's style gives.
            if (args.Count > 2 && Styles.TryGetValue(args[2].Trim(), out string format) && Regex.IsMatch(type, "^(varchar|char|text)", Opt))
                value = "to_char(" + value + ", '" + format + "')";
            return "CAST(" + value + " AS " + type + ")";
        }

        private static string MapType(string type)
        {
            Match m = Regex.Match(type, @"^(\w+)\s*(\(.*\))?$", Opt);
            if (!m.Success)
                return type;
            string size = m.Groups[2].Value.Replace(" ", "");
            switch (m.Groups[1].Value.ToUpperInvariant())
            {
                case "NVARCHAR":
                case "VARCHAR":
                    // In SQL Server, CAST to VARCHAR with no length means 30 characters, and a
                    // declared VARCHAR with no length means 1. Here a missing length gives text,
                    // which never truncates.
                    return size == "" || size.ToUpperInvariant() == "(MAX)" ? "text" : "varchar" + size;
                case "NCHAR":
                case "CHAR": return "char" + size;
                case "NTEXT": return "text";
                case "UNIQUEIDENTIFIER": return "uuid";
                case "DATETIME2":
                case "DATETIME":
                case "SMALLDATETIME": return "timestamp";
                case "BIT": return "boolean";
                case "INT": return "integer";
                // SQL Server's TINYINT holds only 0 to 255. Mapped to smallint, negative values
                // and values over 255 are accepted where SQL Server would reject them.
                case "TINYINT": return "smallint";
                case "MONEY": return "numeric(19,4)";
                case "FLOAT": return "double precision";
                case "VARBINARY": return "bytea";
                default: return type;
            }
        }

        private static string Statement(string statement)
        {
            Match exec = Regex.Match(statement, @"^(\s*)EXEC(?:UTE)?\s+([A-Za-z_][\w.]*)(.*)$", Opt);
            if (exec.Success)
            {
                var args = Split(exec.Groups[3].Value, ",").Where(a => a.Trim() != "").Select(a =>
                {
                    Match named = Regex.Match(a, @"^\s*@(\w+)\s*=\s*(.*?)(\s+OUT(PUT)?)?\s*$", Opt);
                    return named.Success ? "\"" + named.Groups[1].Value.ToLowerInvariant() + "\" => " + named.Groups[2].Value : a.Trim();
                });
                statement = exec.Groups[1].Value + "SELECT * FROM " + exec.Groups[2].Value + "(" + string.Join(", ", args) + ") ";
            }

            Match ifExists = Regex.Match(statement, @"^(\s*)IF\s+(NOT\s+)?EXISTS\s*\(", Opt);
            if (ifExists.Success)
            {
                int close = Close(statement, ifExists.Index + ifExists.Length - 1);
                if (close > 0)
                {
                    string test = "EXISTS" + statement.Substring(ifExists.Index + ifExists.Length - 1, close - ifExists.Index - ifExists.Length + 2);
                    string rest = statement.Substring(close + 1);
                    List<string> branches = Split(rest, "ELSE");
                    if (branches.Count <= 2 && branches.All(b => Regex.IsMatch(b, @"^\s*SELECT\b", Opt)))
                    {
                        string yes = ifExists.Groups[2].Success ? "NOT " + test : test;
                        string no = ifExists.Groups[2].Success ? test : "NOT " + test;
                        statement = ifExists.Groups[1].Value + "SELECT * FROM (" + branches[0].Trim() + ") AS if_then WHERE " + yes;
                        if (branches.Count == 2)
                            statement += " UNION ALL SELECT * FROM (" + branches[1].Trim() + ") AS if_else WHERE " + no;
                    }
                }
            }

            var top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(\(\s*(\d+)\s*\)|(\d+))", Opt);
            for (Match m = top.Match(statement); m.Success; m = top.Match(statement))
            {
                int end = ClauseEnd(statement, m.Index + m.Length, null);
                string count = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
                string body = statement.Substring(m.Index + m.Length, end - m.Index - m.Length);
                statement = statement.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + body.TrimEnd() + " LIMIT " + count + statement.Substring(end);
            }

            var orderBy = new Regex(@"\bORDER\s+BY\b", Opt);
            var clauseEnd = new Regex(@"\G(?<!\w)(LIMIT|OFFSET|FETCH|FOR|UNION|EXCEPT|INTERSECT|ROWS|RANGE|GROUPS)\b", Opt);
            for (Match m = orderBy.Match(statement); m.Success; m = orderBy.Match(statement, m.Index + m.Length))
            {
                int end = ClauseEnd(statement, m.Index + m.Length, clauseEnd);
                var items = Split(statement.Substring(m.Index + m.Length, end - m.Index - m.Length), ",").Select(item =>
                    Regex.IsMatch(item, @"\bNULLS\s+(FIRST|LAST)\s*$", Opt) ? item
                    : item.TrimEnd() + (Regex.IsMatch(item, @"\bDESC\s*$", Opt) ? " NULLS LAST " : " NULLS FIRST "));
                statement = statement.Substring(0, m.Index + m.Length) + string.Join(",", items) + statement.Substring(end);
            }
            return statement;
        }

        // Where the clause starting at start ends: at the parenthesis closing the one it stands in, at a top-level
        // match of stop (when given), or at the end of the text.
        private static int ClauseEnd(string text, int start, Regex stop)
        {
            int depth = 0, end = start;
            for (; end < text.Length && depth >= 0 && !(depth == 0 && stop != null && stop.IsMatch(text, end)); end++)
                depth += text[end] == '(' ? 1 : text[end] == ')' ? -1 : 0;
            return depth < 0 ? end - 1 : end;
        }

        // Index of the parenthesis closing the one at open, or -1.
        private static int Close(string text, int open)
        {
            int depth = 0;
            for (int i = open; i < text.Length; i++)
            {
                depth += text[i] == '(' ? 1 : text[i] == ')' ? -1 : 0;
                if (depth == 0)
                    return i;
            }
            return -1;
        }

        // Splits at top-level (outside parentheses) occurrences of separator: "," or a keyword.
        private static List<string> Split(string text, string separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                depth += text[i] == '(' ? 1 : text[i] == ')' ? -1 : 0;
                bool hit = depth == 0 && string.Compare(text, i, separator, 0, separator.Length, true) == 0
                    && (separator == "," || ((i == 0 || !char.IsLetterOrDigit(text[i - 1])) && (i + separator.Length >= text.Length || !char.IsLetterOrDigit(text[i + separator.Length]))));
                if (hit)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + separator.Length;
                    i = start - 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }
    }
}
