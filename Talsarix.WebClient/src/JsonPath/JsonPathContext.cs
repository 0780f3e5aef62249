/*
 * Evaluates a path in stages: Parse turns the expression into steps, each holding one or more
 * selectors, and SelectTo carries a list of matches (a value plus the path steps that reached it)
 * from step to step, replacing it with what Apply finds. Recursive steps first widen each match to
 * itself and all its descendants. All reading of the data goes through ValueSystem, and scripts go
 * through Evaluate to ScriptEvaluator. The final matches are handed to a callback, which
 * SelectNodes uses to build JsonPathNode results with bracket-notation paths.
 */
namespace JsonPath
{
    #region Imports

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    #endregion

    /// <summary>
    /// Evaluates a JSONPath expression over any object model that ValueSystem can walk. Supported:
    /// the root "$", ".name" and "['name']" members, "[n]" indexes, "*" wildcards, ".." recursive
    /// descent, unions "[a,b]", slices "[start:end:step]", and the script forms "[(expr)]" and
    /// "[?(expr)]", which go to ScriptEvaluator. Each match is reported with its normalized path,
    /// e.g. "$['a'][0]".
    /// </summary>
    public sealed class JsonPathContext
    {
        /// <summary>
        /// Every check and read of the data (IsArray, IsObject, HasMember, GetMembers,
        /// GetMemberValue) goes through this, so it must be set before any selection.
        /// </summary>
        public IJsonPathValueSystem ValueSystem { get; set; }

        /// <summary>
        /// Evaluates the scripts of a path: "(expr)" must return the member to select, and
        /// "?(expr)" is run for each member and keeps those for which it returns true.
        /// </summary>
        public JsonPathScriptEvaluator ScriptEvaluator { get; set; }

        /// <summary>
        /// Results come back in the order they were found; a path that matches nothing gives an
        /// empty array, not an error.
        /// </summary>
        public JsonPathNode[] SelectNodes(object obj, string expr)
        {
            List<JsonPathNode> nodes = new List<JsonPathNode>();
            SelectTo(obj, expr, (value, indicies) => nodes.Add(new JsonPathNode(value, AsBracketNotation(indicies))));
            return nodes.ToArray();
        }

        /// <summary>
        /// Reports each match to output with the steps of its path, the first being "$".
        /// </summary>
        public void SelectTo(object obj, string expr, JsonPathResultAccumulator output)
        {
            // The checks run before the expression is parsed, so a null argument is reported even
            // when the expression is also malformed.
            if (obj == null) throw new ArgumentNullException("obj");
            if (expr == null) throw new ArgumentNullException("expr");
            if (output == null) throw new ArgumentNullException("output");
            if (ValueSystem == null) throw new InvalidOperationException("ValueSystem is not set.");

            // The list is replaced step by step rather than grown, so it holds exactly the matches
            // of the steps read so far. It is not de-duplicated, so "$[0,0]" reports the first
            // element twice.
            List<Match> current = new List<Match> { new Match(obj, new List<string> { "$" }) };
            foreach (Step step in Parse(expr))
            {
                List<Match> next = new List<Match>();
                foreach (Match match in current)
                {
                    // For a recursive step the selectors are applied to the match and to every
                    // node below it, parents before children, so "$..b" lists a b near the root
                    // before one nested deeper.
                    if (step.Recursive)
                    {
                        foreach (Match descendant in SelfAndDescendants(match))
                            Apply(step.Selectors, descendant, next);
                    }
                    else
                    {
                        Apply(step.Selectors, match, next);
                    }
                }
                // When a step finds nothing, next is empty and the remaining steps loop over
                // nothing, so a missing member ends with no results instead of throwing.
                current = next;
            }
            foreach (Match match in current)
                output(match.Value, match.Path.ToArray());
        }

        /// <summary>
        /// ["$", "a", "0"] gives "$['a'][0]". Only a leading "$" stays bare; any all-digit step is
        /// shown as an index, even when it is an object key, and anything else is quoted.
        /// </summary>
        public static string AsBracketNotation(string[] indicies)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string index in indicies)
            {
                if (sb.Length == 0 && index == "$")
                    sb.Append('$');
                else if (IsIndex(index))
                    sb.Append('[').Append(index).Append(']');
                else
                    sb.Append("['").Append(index).Append("']");
            }
            return sb.ToString();
        }

        /// <summary>
        /// One selection result. Each match owns its path list, because Child copies the parent's
        /// steps before adding one, so sibling matches never share or change each other's paths.
        /// </summary>
        private sealed class Match
        {
            public readonly object Value;
            public readonly List<string> Path;

            public Match(object value, List<string> path)
            {
                Value = value;
                Path = path;
            }

            public Match Child(object value, string member)
            {
                return new Match(value, new List<string>(Path) { member });
            }
        }

        /// <summary>
        /// Selectors holds one name for the dot form or every item of a bracket union, already
        /// unquoted; Recursive is set when the step began with "..".
        /// </summary>
        private sealed class Step
        {
            public bool Recursive;
            public readonly List<string> Selectors = new List<string>();
        }

        /// <summary>
        /// Each selector is tried against the forms in a fixed order: wildcard, filter script,
        /// member script, slice (only on arrays), then plain member. A selector that fits none of
        /// these and names no member adds nothing.
        /// </summary>
        private void Apply(List<string> selectors, Match match, List<Match> output)
        {
            foreach (string selector in selectors)
            {
                if (selector == "*")
                {
                    foreach (string member in Members(match.Value))
                        output.Add(match.Child(ValueSystem.GetMemberValue(match.Value, member), member));
                }
                else if (selector.StartsWith("?(") && selector.EndsWith(")"))
                {
                    // Strips "?(" and the final ")", so "?(@.x>1)" becomes "@.x>1".
                    string script = selector.Substring(2, selector.Length - 3);
                    foreach (string member in Members(match.Value))
                    {
                        object value = ValueSystem.GetMemberValue(match.Value, member);
                        // The filter gets each member's value with the member name as context. Its
                        // result passes through Convert.ToBoolean, so null counts as false and a
                        // result that does not convert throws.
                        if (Convert.ToBoolean(Evaluate(script, value, member)))
                            output.Add(match.Child(value, member));
                    }
                }
                else if (selector.StartsWith("(") && selector.EndsWith(")"))
                {
                    // The member script gets the current value itself with its bracket-notation
                    // path as context, and its result is turned into a name in the invariant
                    // culture, so a number 2 selects member "2".
                    object member = Evaluate(selector.Substring(1, selector.Length - 2), match.Value, AsBracketNotation(match.Path.ToArray()));
                    string name = Convert.ToString(member, CultureInfo.InvariantCulture);
                    if (name != null && ValueSystem.HasMember(match.Value, name))
                        output.Add(match.Child(ValueSystem.GetMemberValue(match.Value, name), name));
                }
                else if (selector.IndexOf(':') >= 0 && ValueSystem.IsArray(match.Value))
                {
                    // A colon only means a slice when the value is an array; on an object the same
                    // text is looked up as a member name.
                    ApplySlice(selector, match, output);
                }
                else if (ValueSystem.HasMember(match.Value, selector))
                {
                    // Array elements are reached here too, since indexes are member names such as
                    // "0".
                    output.Add(match.Child(ValueSystem.GetMemberValue(match.Value, selector), selector));
                }
            }
        }

        /// <summary>
        /// Works like a Python slice over the array's length. For length 5: "1:4" gives 1, 2, 3;
        /// "-2:" gives 3, 4; "::-1" defaults start to 4 and end to -1 and gives 4, 3, 2, 1, 0.
        /// </summary>
        private void ApplySlice(string selector, Match match, List<Match> output)
        {
            // The selector holds at least one colon, so parts always has a start and an end; text
            // that is not an integer makes int.Parse throw.
            string[] parts = selector.Split(':');
            int length = Members(match.Value).Count;
            int step = parts.Length > 2 && parts[2].Trim().Length > 0 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : 1;
            // A zero step would never move i, so the loop would not end.
            if (step == 0) throw new ArgumentException("A slice step cannot be 0.");
            int start = SliceBound(parts[0], step > 0 ? 0 : length - 1, length);
            int end = SliceBound(parts[1], step > 0 ? length : -1, length);
            for (int i = start; step > 0 ? i < end : i > end; i += step)
            {
                // Clamped bounds can still be -1 or length, for example an explicit start of 10
                // with step -1 on five elements starts at 5; such indexes are skipped.
                if (i < 0 || i >= length) continue;
                string member = i.ToString(CultureInfo.InvariantCulture);
                output.Add(match.Child(ValueSystem.GetMemberValue(match.Value, member), member));
            }
        }

        /// <summary>
        /// Blank text takes the direction-dependent default; a number is clamped into -1..length,
        /// so "9" on five elements gives 5 and "-7" gives -1.
        /// </summary>
        private static int SliceBound(string text, int defaultValue, int length)
        {
            text = text.Trim();
            if (text.Length == 0) return defaultValue;
            int bound = int.Parse(text, CultureInfo.InvariantCulture);
            // Negative bounds count from the end: -1 is the last element.
            return bound < 0 ? Math.Max(bound + length, -1) : Math.Min(bound, length);
        }

        /// <summary>
        /// A script only needs an evaluator once it is actually reached, so a script step that
        /// receives no matches does not throw.
        /// </summary>
        private object Evaluate(string script, object value, string context)
        {
            if (ScriptEvaluator == null)
                throw new InvalidOperationException("The path holds a script but no ScriptEvaluator is set: " + script);
            return ScriptEvaluator(script, value, context);
        }

        /// <summary>
        /// Member names of an object, or the indexes "0", "1", ... of an array; none for a
        /// primitive.
        /// </summary>
        private List<string> Members(object value)
        {
            List<string> members = new List<string>();
            if (value == null) return members;
            if (ValueSystem.IsArray(value))
            {
                for (int i = 0; ValueSystem.HasMember(value, i.ToString(CultureInfo.InvariantCulture)); i++)
                    members.Add(i.ToString(CultureInfo.InvariantCulture));
            }
            else if (ValueSystem.IsObject(value))
            {
                foreach (object member in ValueSystem.GetMembers(value))
                    members.Add((string)member);
            }
            return members;
        }

        /// <summary>
        /// Lazy and depth-first: the match comes first, then each member's subtree in member order,
        /// each value read again through GetMemberValue.
        /// </summary>
        private IEnumerable<Match> SelfAndDescendants(Match match)
        {
            yield return match;
            foreach (string member in Members(match.Value))
            {
                foreach (Match descendant in SelfAndDescendants(match.Child(ValueSystem.GetMemberValue(match.Value, member), member)))
                    yield return descendant;
            }
        }

        /// <summary>
        /// NumberStyles.None accepts digits only, so "12" is an index but "-1", "+1" and " 1" are
        /// not.
        /// </summary>
        private static bool IsIndex(string text)
        {
            int index;
            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out index);
        }

        /// <summary>
        /// Splits an expression into steps. "$.a..b[0,'c']" gives: a; recursive b; 0 and c.
        /// </summary>
        private static List<Step> Parse(string expr)
        {
            // A leading "$" is optional, so "a.b" selects the same as "$.a.b"; whitespace around
            // the whole expression is trimmed.
            List<Step> steps = new List<Step>();
            int i = 0;
            expr = expr.Trim();
            if (expr.StartsWith("$")) i = 1;
            while (i < expr.Length)
            {
                Step step = new Step();
                // ".." is tested before "." so that a recursive step is not read as an empty dot
                // step.
                if (string.CompareOrdinal(expr, i, "..", 0, 2) == 0)
                {
                    step.Recursive = true;
                    i += 2;
                }
                else if (expr[i] == '.')
                {
                    i++;
                }
                // Brackets may follow a name directly, as in "a[0]", or a dot or "..", as in
                // "$..[0]".
                if (i < expr.Length && expr[i] == '[')
                {
                    // The bracket's content may itself hold brackets, parentheses and quotes, as
                    // in "[?(@['x']>1)]", so the matching bracket is found by scanning rather than
                    // by the next "]".
                    int end = FindClosingBracket(expr, i);
                    foreach (string item in SplitUnion(expr.Substring(i + 1, end - i - 1)))
                        step.Selectors.Add(Unquote(item.Trim()));
                    i = end + 1;
                }
                else
                {
                    int start = i;
                    while (i < expr.Length && expr[i] != '.' && expr[i] != '[') i++;
                    // Reached for a trailing dot or two dots in a row, as in "$.a." or "a..", so
                    // such paths throw instead of giving an empty name.
                    if (i == start) throw new ArgumentException("Empty step in path: " + expr);
                    step.Selectors.Add(expr.Substring(start, i - start));
                }
                steps.Add(step);
            }
            return steps;
        }

        /// <summary>
        /// Square brackets and parentheses share one depth counter, and characters inside single or
        /// double quotes are ignored, so "['a]b']" closes at the last bracket. Only a "]" that
        /// brings the depth back to zero ends the scan.
        /// </summary>
        private static int FindClosingBracket(string expr, int open)
        {
            int depth = 0;
            char quote = '\0';
            for (int i = open; i < expr.Length; i++)
            {
                char c = expr[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[' || c == '(') depth++;
                else if (c == ']' || c == ')')
                {
                    depth--;
                    if (depth == 0 && c == ']') return i;
                }
            }
            throw new ArgumentException("Unclosed bracket in path: " + expr);
        }

        /// <summary>
        /// Splits the inside of a bracket on the commas that are outside quotes and parentheses.
        /// </summary>
        private static List<string> SplitUnion(string text)
        {
            List<string> items = new List<string>();
            int depth = 0, start = 0;
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0)
                {
                    items.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            items.Add(text.Substring(start));
            return items;
        }

        /// <summary>
        /// Quotes are removed only when both ends carry the same quote character: "'a'" gives a,
        /// while "'a\"" is left as it is.
        /// </summary>
        private static string Unquote(string text)
        {
            if (text.Length >= 2 && (text[0] == '\'' || text[0] == '"') && text[text.Length - 1] == text[0])
                return text.Substring(1, text.Length - 2);
            return text;
        }
    }
}
