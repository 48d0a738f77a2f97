/*
 * Static text helpers for matching and rewriting log lines: regex patterns for dates, times and
 * numbers, quote-aware splitting, a small search language, and literal or regex replacement.
 * MatchString is the centre; in plain mode it splits the query with SplitQuoted and combines terms
 * with and/or logic, or tracks a start-to-end range across calls through the caller's matchCount.
 * ReplaceString and ReplaceCaseInsensitiveFind perform replacements, while EscapeString and Escape
 * turn user text into regex source that keeps chosen tokens unescaped. The remaining helpers edit
 * one regex match by position, convert text to hex, or drop a character.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace TailExpert
{
    class StringUtils
    {
        /// <summary>
        /// Alternation of date layouts made of one- to four-digit groups and letter runs joined by
        /// slash, dash, space or colon separators; each layout sits in its own capture group.
        /// </summary>
        public const string cRegExDate = @"(((\d{1,2})[\/\- ]+^:(\d{1,2})[\/\- ^:]*(\d{2,4}))|((\d{4})[\/\- ]^:(\d{1,2})[\/\- ]^:(\d{1,2}))|(([a-zA-Z]+)[\/\- ^:]*(\d{1,2})[\/\- ]^:(\d{2,4}))|((\d{4})[\/\- ^:]*([a-zA-Z]+)[\/\- ^:]*(\d{1,2}))|((\d{1,2})[\/\- ^:]*([a-zA-Z]+)[\/\- ^:]*(\d{2,4})|(\d{1,2})[\/\- ^:]*([a-zA-Z]+))|(([a-zA-Z]+)[\/\- ^:]*(\d{1,2})|((\d{2,4})[\/\- ^:]*(\d{2,4})[\/\- ^:]*(\d{2,4}))))";
        /// <summary>
        /// Optional sign, optional "digits." prefix, optional "digits:" group, then three
        /// colon-separated fields of one or two digits and an optional fraction of up to seven
        /// digits, e.g. "1.02:03:04.5" or "12:30:00".
        /// </summary>
        public const string cRegExTimeStamp = @"([-+]?(\d{1,7}\.)?(\d+\:)?(\d{1,2}\:\d{1,2}\:\d{1,2})(\.\d{1,7})?)";
        /// <summary>
        /// Combines the date layouts with an optional time part, which may be preceded by 'T' or a
        /// space and uses the same colon fields and fraction as cRegExTimeStamp, without its sign.
        /// </summary>
        public const string cRegExDateTime = @"((\d{1,2})[\/\- ]+^:(\d{1,2})[\/\- ^:]*(\d{2,4})?|(\d{4})[\/\- ]^:(\d{1,2})[\/\- ]^:(\d{1,2})|([a-zA-Z]+)[\/\- ^:]*(\d{1,2})[\/\- ]^:(\d{2,4})|(\d{4})[\/\- ^:]*([a-zA-Z]+)[\/\- ^:]*(\d{1,2})|(\d{1,2})[\/\- ^:]*([a-zA-Z]+)[\/\- ^:]*(\d{2,4})|(\d{1,2})[\/\- ^:]*([a-zA-Z]+)|([a-zA-Z]+)[\/\- ^:]*(\d{1,2})|((\d{2,4})[\/\- ^:]*(\d{2,4})[\/\- ^:]*(\d{2,4}))?)(([T ])?(\d{1,7}\.)?(\d+\:)?(\d{1,2}\:\d{1,2}\:\d{1,2})(\.\d{1,7})?)?";
        /// <summary>
        /// Signed number with optional decimals and exponent; e.g. "-3.5e+2" matches as "-3", ".",
        /// "5", "e", "+", "2" through the successive pieces.
        /// </summary>
        public const string cRegExValue = @"([+-]?\d+[\.]?\d*[+-]?[eE]?[+-]?\d*)";

        /// <summary>
        /// Which combination MatchString applies to the next plain-text term; eBetween switches it
        /// to range tracking.
        /// </summary>
        private enum eOperator
        {
            eNone = 0,
            eAnd,
            eOr,
            eXor,
            eBetween
        }


        /// <summary>
        /// Splits text on any separator character, except that a double-quoted run stays one item
        /// with its quotes removed; e.g. a "b c" d with the default space gives ["a", "b c", "d"].
        /// A null or empty separator list means a single space.
        /// </summary>
        public static string[] SplitQuoted(string text, string seperators)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text", @"text is null.");
            }
            if (String.IsNullOrEmpty(seperators))
            {
                seperators = " ";
            }
            System.Collections.ArrayList tempList = new ArrayList();
            // The separators are placed inside a regex character class, so each character of
            // seperators acts as one separator; group 1 captures quoted content and group 2 an
            // unquoted run.
            string regExpattern = "\"([^\"\\\\]*[\\\\.[^\"\\\\]*]*)\"" + "|([^" + seperators + "]+)";

            foreach (System.Text.RegularExpressions.Match mtch in System.Text.RegularExpressions.Regex.Matches(text, regExpattern))
            {
                string quotedm = mtch.Groups[1].Value;
                string normalm = mtch.Groups[2].Value;
                // Only one group is filled per match; an empty pair of quotes yields an empty item
                // because both groups are empty.
                tempList.Add((normalm.Length > 0) ? normalm : quotedm);

            }

            return ((string[])(tempList.ToArray(typeof(string))));

        }

        /// <summary>
        /// Tests whether line first satisfies query second. With regEx the query is a pattern,
        /// matchedString gets the whole match and an invalid pattern gives false. Otherwise the
        /// query is split into terms and operator tokens, and matchedString collects the terms that
        /// matched. Null or empty input returns false without touching matchCount.
        /// </summary>
        public static bool MatchString(string first, string second, bool matchCase, bool regEx, ref int matchCount, out string matchedString)
        {
            eOperator nextOperator = eOperator.eNone;
            bool match = false;
            matchedString = string.Empty;
            if (first == null || second == null ||
                first.Length <= 0 || second.Length <= 0)
            {
                return false;
            }
            if (regEx)
            {
                try
                {
                    Match m = Regex.Match(first, second, matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                    match = m.Success;
                    if (match)
                    {
                        matchedString = m.Groups[0].Value;
                    }

                }
                catch (ArgumentException)
                {

                }
            }
            else
            {
                // "&&" and "||" are widened to separate "&" and "|" tokens so the split puts
                // operators at odd indices; e.g. "error&&disk" becomes ["error", "&", "disk"].
                string[] searchStrings = SplitQuoted(second.Replace("&&", " & ").Replace("||", " | "), null);
                
                if (searchStrings.Length == 0)
                {
                    return match;
                }

                bool exclude = false;
                match = false;

                // Chooses the start value and mode: an and-query starts from true so each term can
                // only keep it true, an or-query starts from false. searchStrings.Contains
                // compares whole tokens, so only a token that is exactly -, +, & or | counts here.
                if (searchStrings.Count() > 1)
                {
                    if (searchStrings.Contains("-") || searchStrings.Contains("+") || searchStrings.Contains("&") || searchStrings.Contains("|"))
                    {
                        string str1 = searchStrings[0];
                        string str2 = searchStrings[1];

                        // This exclude value is used by the range branch to strip a leading ^ from
                        // the start term; the loop below sets it again for each term.
                        exclude = str1.StartsWith("^");
                        if (str1.Contains("+") || str1.Contains("&") || str2.Contains("+") || str2.Contains("&"))
                        {
                            match = true;
                            nextOperator = eOperator.eAnd;
                        }
                        else if (str1.StartsWith("|") || str2.StartsWith("|"))
                        {
                            match = false;
                            nextOperator = eOperator.eOr;
                        }
                        else if (str1.StartsWith("-") || str2.StartsWith("-"))
                        {
                            match = false;
                            nextOperator = eOperator.eBetween;
                        }
                    }
                    else
                    {
                        // Several terms without any operator token are ORed, so any one present is
                        // enough.
                        match = false;
                        nextOperator = eOperator.eOr;
                    }
                }
                else
                {
                    match = false;
                    nextOperator = eOperator.eOr;
                }

                // Even indices are terms, odd indices operators. An odd operator sets nextOperator
                // for the following term, and an even term looks ahead so it is combined with that
                // operator too. Trace for "error & disk" against "disk error": i=0 sees "&" ahead
                // and true && contains "error" stays true; i=1 hits continue; i=2 applies AND with
                // "disk", giving true and matchedString "errordisk".
                if (nextOperator != eOperator.eBetween)
                {
                    for (int i = 0; i < searchStrings.Count(); i++)
                    {
                        string str1 = searchStrings[i];
                        string next = ((i + 1) < searchStrings.Count()) ? searchStrings[i + 1] : "";

                        if (searchStrings[i].Length > 0)
                        {
                            // A leading ^ turns the term into a must-not-contain test on the text
                            // after the ^.
                            exclude = str1.StartsWith("^");

                            if ((i % 2) == 1)
                            {
                                if (str1.Contains("+") || str1.Contains("&"))
                                {
                                    nextOperator = eOperator.eAnd;
                                    continue;
                                }
                            }

                            if ((i % 2) == 1 && str1.Contains("|"))
                            {
                                nextOperator = eOperator.eOr;
                            }
                            else
                            {
                                if ((i % 2) == 0)
                                {
                                    if (next.Contains("+") || next.Contains("&"))
                                    {
                                        nextOperator = eOperator.eAnd;
                                    }
                                    else if ((i % 2) == 0 && next.Contains("|"))
                                    {
                                        match = match ? true : false;
                                        nextOperator = eOperator.eOr;
                                    }
                                }

                                // After an AND term is applied the operator drops to eNone, so a
                                // later term with no operator token before it is not evaluated.
                                if (nextOperator == eOperator.eAnd)
                                {
                                    // Requiring Length > 1 means a lone "^" is tested as an
                                    // ordinary term that must appear.
                                    if (exclude && str1.Length > 1)
                                    {
                                        string tmp = str1.Substring(1);
                                        if (matchCase)
                                        {
                                            match = match && !first.Contains(tmp);
                                        }
                                        else
                                        {
                                            match = match && !first.ToLower().Contains(tmp.ToLower());
                                        }
                                        if (match)
                                        {
                                            matchedString += str1;
                                        }
                                    }
                                    else
                                    {
                                        if (matchCase)
                                        {
                                            match = match && first.Contains(str1);
                                        }
                                        else
                                        {
                                            match = match && first.ToLower().Contains(str1.ToLower());
                                        }
                                        if (match)
                                        {
                                            matchedString += str1;
                                        }
                                    }
                                    nextOperator = eOperator.eNone;
                                }
                                else if (nextOperator == eOperator.eOr)
                                {
                                    // OR with an excluded term succeeds when the line lacks the
                                    // text after ^, and matchedString then receives that text
                                    // without the ^.
                                    if (exclude)
                                    {
                                        string tmp = str1.Substring(1);

                                        if (matchCase)
                                        {
                                            match = match || !first.Contains(tmp);
                                        }
                                        else
                                        {
                                            match = match || !first.ToLower().Contains(tmp.ToLower());
                                        }
                                        if (match)
                                        {
                                            matchedString += tmp;
                                        }

                                    }
                                    else
                                    {
                                        if (matchCase)
                                        {
                                            match = match || first.Contains(str1);
                                        }
                                        else
                                        {
                                            match = match || first.ToLower().Contains(str1.ToLower());
                                        }

                                        if (match)
                                        {
                                            matchedString += str1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Range mode: matchStr1 opens and matchStr2 closes the range; with fewer than
                    // three tokens both are the first token. matchCount is the caller's state
                    // carried across successive lines and must persist between calls.
                    string matchStr1 = searchStrings[0];
                    string matchStr2 = searchStrings[0];
                    if(searchStrings.Count() > 2)
                    {
                        matchStr1 = searchStrings[0];
                        matchStr2 = searchStrings[2];
                    }

                    if (exclude)
                    {
                        matchStr1 = searchStrings[0].Substring(1);
                    }
                    if (matchCase)
                    {
                        // matchCount 0 means outside the range, so look for the start term;
                        // otherwise count down on the end term. The terms are plain text, so they
                        // are escaped before they feed Regex.
                        if (matchCount == 0)
                        {
                            match = first.Contains(matchStr1);
                            // Captures of a single Match holds one capture on success and none
                            // otherwise, so the counter moves by at most one per line. Trace for
                            // "begin - end": a line with begin takes 0 to 1 and is matched; later
                            // lines keep 1 and match; a line with end takes 1 to 0 and is not
                            // matched.
                            matchCount += Regex.Match(first, Regex.Escape(matchStr1)).Captures.Count;
                        }
                        else
                        {
                            match = first.Contains(matchStr2);
                            matchCount -= Regex.Match(first, Regex.Escape(matchStr2)).Captures.Count;
                        }
                    }
                    else
                    {
                        // The text and term are lowered only for the counter; the match computed
                        // in this branch is overwritten below.
                        if (matchCount == 0)
                        {
                            match = first.Contains(matchStr1);
                            matchCount += Regex.Match(first.ToLower(), Regex.Escape(matchStr1.ToLower())).Captures.Count;
                        }
                        else
                        {
                            match = first.Contains(matchStr2);
                            matchCount -= Regex.Match(first.ToLower(), Regex.Escape(matchStr2.ToLower())).Captures.Count;
                        }

                        match = matchCount > 0;
                    }

                    // Whichever branch ran, the counter alone decides the result, and the whole
                    // line is appended to matchedString.
                    match = matchCount > 0;
                    if (match)
                    {
                        matchedString += first;
                    }
                }
            }

            return match;
        }

        /// <summary>
        /// findMe is escaped so it matches as plain text, case-insensitively, and each $ followed
        /// by digits in newValue is doubled so it is written literally instead of naming a group;
        /// e.g. "cost $1" becomes the replacement "cost $$1", which writes "cost $1".
        /// </summary>
        public static string ReplaceCaseInsensitiveFind(string str, string findMe, string newValue)
        {
            return Regex.Replace(str, Regex.Escape(findMe), Regex.Replace(newValue,@"\$[0-9]+",@"$$$0"), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns the replaced text, or an empty string when any argument is null or empty or a
        /// regex pattern is invalid; an empty replace therefore yields an empty result rather than
        /// deleting matches.
        /// </summary>
        public static string ReplaceString(string first, string pattern, string replace, bool matchCase, bool regEx)
        {
            string replacedStr = string.Empty;
            if (first == null ||
                pattern == null ||
                replace == null ||
                first.Length <= 0 ||
                pattern.Length <= 0 ||
                replace.Length <= 0)
            {
                return replacedStr;
            }
            if (regEx)
            {
                try
                {
                    replacedStr = Regex.Replace(first, pattern, replace, matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                }
                catch (ArgumentException)
                {

                }
            }
            else
            {
                // Plain mode: case-sensitive uses String.Replace, otherwise the escaped-regex
                // helper above.
                replacedStr = matchCase ? first.Replace(pattern, replace) : ReplaceCaseInsensitiveFind(first, pattern, replace);
            }

            return replacedStr;

        }

        /// <summary>
        /// Adds each match's start index with its length, ordered by index, to the list passed in
        /// without clearing it. SortedList.Add throws ArgumentException when two entries share an
        /// Index.
        /// </summary>
        public static void MatchCollectionToSortedList(Dictionary<Match, KeyValuePair<Preferences.MyMatch, string>>.ValueCollection matches, ref SortedList<int, int> indices)
        {
            foreach (KeyValuePair<Preferences.MyMatch, string> entry in matches)
            {
                indices.Add(entry.Key.Index, entry.Key.Length);
            }
        }

        /// <summary>
        /// Regex-escapes the text between occurrences of the exclusions, leaving the exclusions as
        /// they are. The text after the last exclusion is escaped too.
        /// </summary>
        public static string EscapeString(string source, List<string> exclusions)
        {
            // Example: "a.b{X}c.d" with exclusions ["{X}"]: the first pass escapes "a.b" to "a\.b"
            // and appends "{X}", moving start to 6; the next pass finds nothing and the tail "c.d"
            // is escaped, giving "a\.b{X}c\.d".
            int start = 0;
            int index = 0;

            string result = string.Empty;

            do
            {
                // The nearest exclusion at or after start comes next.
                index = -1;
                string exclusion = null;
                foreach (string candidate in exclusions)
                {
                    int found = source.IndexOf(candidate, start);
                    // The earliest position wins; on a tie the exclusion listed first is kept
                    // because the comparison is strict.
                    if (found >= 0 && (index < 0 || found < index))
                    {
                        index = found;
                        exclusion = candidate;
                    }
                }

                if (index >= 0)
                {
                    result += Regex.Escape(source.Substring(start, index - start)) + exclusion;
                    start = index + exclusion.Length;
                }
            } while (index >= 0 && start < source.Length);

            // An exclusion that ends the source leaves start at Length, so the escaped tail is
            // empty; an empty source returns an empty string.
            return result + Regex.Escape(source.Substring(start));
        }

        /// <summary>
        /// find is a regex. Only the match starting exactly at index is replaced, and delta
        /// receives the old length minus the new one, left unchanged when no match starts there.
        /// E.g. "aXbX", find "X", replace "YY", index 3 gives "aXbYY" and delta -1.
        /// </summary>
        public static string ReplaceAt(string source, string find, string replace, int index, ref int delta)
        {
            foreach (Match m in Regex.Matches(source, find))
            {
                if (m.Index == index)
                {
                    source = source.Remove(m.Index, m.Length);
                    source = source.Insert(m.Index, replace);
                    delta = (m.Length - replace.Length);
                    break;
                }
            }

            return source;
        }

        /// <summary>
        /// instance is zero-based over the regex matches of find; an instance at or past the match
        /// count returns source unchanged. The replacement is spliced in as plain text, so $ groups
        /// are not expanded; e.g. ("a-b-c", "-", "+", 1) gives "a-b+c".
        /// </summary>
        public static string ReplaceNthInstance(string source, string find, string replace, int instance)
        {
            MatchCollection mc = Regex.Matches(source, find);

            if (mc.Count > instance)
            {
                return source.Substring(0, mc[instance].Index) + replace + source.Substring(mc[instance].Index + mc[instance].Length);
            }
            else
            {
                return source;
            }
        }

        /// <summary>
        /// Writes each byte of the text, encoded with Encoding.Default, as two uppercase hex digits
        /// and a space, three characters per byte including a trailing space.
        /// </summary>
        public static string ConvertStringToHex(string asciiString)
        {
            byte[] bytes = Encoding.Default.GetBytes(asciiString);
            int length = bytes.Length;

            char[] charArray = new char[length * 3];

            int b = 0;
            for (int i = 0; i < length; ++i)
            {
                b = bytes[i] >> 4;
                // Nibble to digit without branches: for b < 10, (b - 10) >> 31 is -1 and & -7
                // gives -7, so 55 + b - 7 = 48 + b, '0' to '9'; for b >= 10 the term is 0 and 55 +
                // b gives 'A' to 'F'. E.g. byte 0x4F yields '4' and 'F'.
                charArray[i * 3] = (char)(55 + b + (((b - 10) >> 31) & -7));
                b = bytes[i] & 0xF;
                charArray[i * 3 + 1] = (char)(55 + b + (((b - 10) >> 31) & -7));

                charArray[i * 3 + 2] = ' ';
            }

            return new string(charArray);
        }

        /// <summary>
        /// Backslash-escapes the listed symbols so user text can serve as regex source, while the
        /// {VALUE}, {TIMESTAMP} and {DATETIME} tokens survive as written; e.g. "a.b {VALUE}"
        /// becomes "a\.b {VALUE}".
        /// </summary>
        public static string Escape(string s)
        {
            string result = string.Empty;

            // The tokens are swapped for markers holding none of the listed symbols, since the
            // loop would otherwise put a backslash before each brace; they are restored after the
            // loop.
            string replaced = s.Replace("{VALUE}", "\0xa0\0x01");
            replaced = replaced.Replace("{TIMESTAMP}", "\0xa0\0x02");
            replaced = replaced.Replace("{DATETIME}", "\0xa0\0x03");

            string simpleSymbols = "(){}[]\"',.\\-+^$#?*|";

            foreach (char c in replaced)
            {
                if (simpleSymbols.Contains(c))
                {
                    result = result + "\\" + c.ToString();
                }
                else
                {
                    result += c.ToString();
                }
            }

            result = result.Replace("\0xa0\0x01", "{VALUE}");
            result = result.Replace("\0xa0\0x02", "{TIMESTAMP}");
            result = result.Replace("\0xa0\0x03", "{DATETIME}");
            
            return result;
        }

        /// <summary>
        /// Returns s with every occurrence of c removed, e.g. ("a-b-c", '-') gives "abc"; an empty
        /// s gives an empty string.
        /// </summary>
        public static string RemoveChar(string s, char c)
        {
            string result = string.Empty;

            foreach (char item in s)
            {
                if (item != c)
                {
                    result += item.ToString();
                }
            }

            return result;
        }
    }
}
