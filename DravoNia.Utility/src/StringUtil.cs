/*
 * Extension and static helpers for strings: character and whitespace tests, trimming to a length
 * with an affix, predicate-based replacement, "{}" formatting, Python-style slicing, list and
 * dictionary formatting with matching parsers, time-stamp parsing, encoding into buffers, hex
 * colours, wildcard regexes and bracket-group skipping. The FormatList, FormatProps and
 * FormatCompact methods share two static fields, SkipValues and NullString, which decide which
 * entries are left out and what a null prints as. FormatSkipValues swaps SkipValues for the length
 * of a using block. FormatProps writes nested dictionaries between marker strings that
 * ParsePropsTableRecursive reads back, and Parse tries an XML reader, ParseProps and
 * ParsePropsTable in that order. With builds several exception messages, and ParseTime relies on
 * SplitByType and Slice.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Contracts;
using System.Reflection;
using System.Drawing;

namespace DravoNia.Utility
{
    /// <summary>
    ///     Static methods for common string operations unavailable to the
    ///     standard <see cref="System.String"/> class.
    /// </summary>
    public static class StringUtil
    {
        public const string DefaultNullString = "null";

        #region IsAscii

        /// <summary>
        /// Tests each UTF-16 code unit against 255, so a character such as 'é' (code 233) passes.
        /// An empty string yields true because All finds no character that fails.
        /// </summary>
        public static bool IsAscii(this string text)
        {
            return text.All(c => c <= 255);
        }

        #endregion
        #region WhitespaceUtil

        /// <summary>
        /// The set searched by both ContainsWhitespace overloads: space, the usual line and control
        /// breaks, and further Unicode space and separator code points. It is a shared mutable
        /// array, which is why GetWhitespaceChars hands out a copy.
        /// </summary>
        internal static char[] Whitespace = new char[] {
            ' ', '\n', '\r', '\t', '\f', '\v', '\x0085', '\x00A0', '\x1680',
            '\x2000', '\x2001', '\x2002', '\x2003', '\x2004', '\x2005', '\x2006',
            '\x2007', '\x2008', '\x2009', '\x200A', '\x200B', '\x2028', '\x2029',
            '\u3000', '\uFEFF'
        };

        /// <summary>
        /// Returns a clone, so a caller that edits the result cannot change the set used by
        /// ContainsWhitespace.
        /// </summary>
        public static char[] GetWhitespaceChars()
        {
            return (char[])Whitespace.Clone();
        }

        /// <summary>
        /// Null or empty input returns false before IndexOfAny runs. Otherwise the result is true
        /// as soon as any character of the Whitespace set appears.
        /// </summary>
        public static bool ContainsWhitespace(string text)
        {
            return
                !string.IsNullOrEmpty(text) &&
                text.IndexOfAny(StringUtil.Whitespace) != -1;
        }

        /// <summary>
        /// Same test starting at startIndex. IndexOfAny throws ArgumentOutOfRangeException if
        /// startIndex lies beyond the string, but null and empty text return false before it is
        /// called.
        /// </summary>
        public static bool ContainsWhitespace(this string text, int startIndex)
        {
            return
                !string.IsNullOrEmpty(text) &&
                text.IndexOfAny(StringUtil.Whitespace, startIndex) != -1;
        }

        #endregion
        #region ContainsOnce

        /// <summary>
        ///     Indicates if a character occurs once in a string.
        /// </summary>
        public static bool ContainsOnce(string text, char c)
        {
            // Null gives false. After the first hit, a second IndexOf from the next position must
            // find nothing. When the hit is the last character there is nothing left to search, so
            // the second call is skipped. Example: "a,b" with ',' gives true, "a,b,c" gives false.
            if (text == null) return false;
            int index = text.IndexOf(c);
            return
                index != -1 &&
                (index == text.Length - 1 || text.IndexOf(c, index + 1) == -1);
        }

        /// <summary>
        /// Finds count + 1 occurrences one after another and returns false as soon as a search
        /// comes up empty. Null or empty text is false for any count, and a negative count on
        /// non-empty text is true without searching. Example: "a,b,c" with ',' and count 1 needs
        /// two commas, finds them at 1 and 3, and returns true. With count 2 the third search
        /// fails, so the result is false.
        /// </summary>
        public static bool ContainsMoreThan(string text, char c, int count)
        {
            if (String.IsNullOrEmpty(text)) return false;
            if (count < 0) return true;

            int index = -1;
            for (int i = 0; i < count + 1; i++)
            {
                // A previous hit on the final character means no later occurrence can exist.
                if (index == text.Length - 1) return false;
                index = text.IndexOf(c, index + 1);
                if (index == -1) return false;
            }
            return true;
        }

        #endregion
        #region _FindNearest

        /// <summary>
        /// Orders candidates by sd.LevenshteinDistance against the pattern and takes the first.
        /// OrderBy is stable, so among equal distances the earliest candidate wins. An empty
        /// sequence returns null.
        /// </summary>
        public static string FindNearest(this string pattern, IEnumerable<string> candidates)
        {
            StringDistance sd = new StringDistance();
            return
                candidates.
                OrderBy(c => sd.LevenshteinDistance(c, pattern)).
                FirstOrDefault();
        }

        #endregion
        #region _TrimComment

        /// <summary>
        /// Markers that TrimComment cuts at; ';' is tested before "//".
        /// </summary>
        internal static string[] CommentMarkers = { ";", "//" };

        /// <summary>
        ///     Partial comment-removing functionality.
        /// </summary>
        /// <param name="text">Could be null</param>
        public static string TrimComment(this string text)
        {
            return TrimAt(text, CommentMarkers);
        }

        #endregion
        #region TrimAt

        /// <summary>
        /// Cuts the text at the first occurrence of each marker in turn. Each later marker is
        /// searched only in what the earlier cuts left, so the result ends just before the earliest
        /// occurrence of any marker. Example: "x=1 ; y // z" with ";" and "//" becomes "x=1 " after
        /// the first marker and stays that way. Whitespace before the marker is kept.
        /// </summary>
        public static string TrimAt(this string text, params string[] markers)
        {
            // Null and empty text come back as they were, before any marker is looked at.
            if (text == null || text.Length == 0) return text;

            int marker;
            foreach (string m in markers)
            {
                marker = text.IndexOf(m);
                if (marker >= 0) text = text.Substring(0, marker);
            }
            return text;
        }

        #endregion
        #region _Trim

        /// <summary>
        ///     Trims whitespace from both ends of the specified string.
        ///     This is equivalent to calling <c>s.Trim()</c> on a normal,
        ///     non-null String.
        /// </summary>
        /// 
        /// <param name="text">
        ///     The source string to trim.  This string can be null 
        ///     (i.e. nothing) in which case <c>null</c> will be returned.
        /// </param>
        /// 
        /// <returns>
        ///     The trimmed result or <c>null</c> if the input was null.
        /// </returns>

        public static string Trim(string text)
        {
            if (text == null) return null;

            return text.Trim();
        }

        #endregion
        #region _TrimStart

        /// <summary>
        ///     Trims whitespace from the start of the specified string.
        /// </summary>
        /// 
        /// <param name="text">
        ///     The source string to trim.  This string can be null 
        ///     (i.e. nothing) in which case <c>null</c> will be returned.
        /// </param>
        /// 
        /// <returns>
        ///     The trimmed result or <c>null</c> if the input was null.
        /// </returns>

        public static string TrimStart(string text)
        {
            if (text == null) return text;

            // String.TrimStart with an empty char array trims the characters char.IsWhiteSpace
            // accepts, the same set that Trim removes.
            return text.TrimStart(new char[0]/*IsWhiteSpace*/);
        }

        #endregion
        #region _TrimEnd

        /// <summary>
        ///     Trims whitespace from the end of the specified string.
        /// </summary>
        /// 
        /// <param name="text">
        ///     The source string to trim.  This string can be null 
        ///     (i.e. nothing) in which case <c>null</c> will be returned.
        /// </param>
        /// 
        /// <returns>
        ///     The trimmed result or <c>null</c> if the input was null.
        /// </returns>

        public static string TrimEnd(string text)
        {
            if (text == null) return text;

            // As in TrimStart above, an empty array means whitespace is trimmed, here from the end
            // only.
            return text.TrimEnd(new char[0]/*IsWhiteSpace*/);
        }

        #endregion
        #region TrimStart

        /// <remarks>support 'reserved' parameter.</remarks>
        public static string TrimStart(this string s,
            int maxLen, int reserved = 0, int required = 0, string affix = null)
        {
            // Shortens from the front so that the result, including any affix placed before it,
            // fits in maxLen - reserved characters. When shortening, the kept text is the tail of
            // s. A null s counts as length 0. Example: "abcdefghij" with maxLen 8 and affix "..."
            // gives maximum 8 and remaining 5, so the result is "...fghij".
            int len = s == null ? 0 : s.Length;
            // reserved lowers the budget: with maxLen 8 and reserved 2 the result may have at most
            // 6 characters.
            int maximum = maxLen - reserved;

            if (reserved < 0 || required < 0)
            {
                throw new ArgumentException(
                    "The reserved and required lengths cannot be negative.");
            }

            // required is the number of characters that must survive. A string already shorter
            // than that is rejected, even if it would fit.
            if (len < required)
            {
                throw new ArgumentException(
                    "The string length cannot be less than the required " +
                    "character count.");
            }

            // Strings that already fit are returned untouched, so the affix is only added when
            // something is cut.
            if (len > maximum)
            {
                int affixLen = ((affix == null) ? (0) : (affix.Length));
                int remaining = maximum - affixLen;

                // The affix leaves too little room for the required characters. For example,
                // maxLen 5, affix "..." and required 3 give remaining 2, which is below 3. With
                // fills the message's two {} placeholders in order.
                if (remaining < required)
                {
                    throw new ArgumentException(With(
                        "If the sum of the reserved and string lengths exceeds " +
                        "the maximum length then the sum of the reserved, " +
                        "required, and affix lengths must not exceed the " +
                        "maximum length ({} > {}).", 
                        reserved + required + affixLen, maxLen));
                }

                // The builder starts with the affix, then the last remaining characters of s are
                // appended.
                StringBuilder sb = new StringBuilder(affix, maximum);
                sb.Append(s, len - remaining, remaining);
                s = sb.ToString();
            }

            return s;
        }

        #endregion
        #region TrimEnd

        /// <remarks>support 'reserved' parameter.</remarks>
        public static string TrimEnd(this string s, 
            int maxLen, int reserved = 0, int required = 0, string affix = null)
        {
            // Mirror of the TrimStart overload above, with the same checks, but the head of s is
            // kept and the affix goes after it. Example: "abcdefghij" with maxLen 8 and affix
            // "..." keeps 5 characters and yields "abcde...".
            int len = s == null ? 0 : s.Length;
            int maximum = maxLen - reserved;

            if (reserved < 0 || required < 0)
            {
                throw new ArgumentException(
                    "The reserved and required lengths cannot be negative.");
            }

            if (len < required)
            {
                throw new ArgumentException(
                    "The string length cannot be less than the required " +
                    "character count.");
            }

            if (len > maximum)
            {
                int affixLen = affix == null ? 0 : affix.Length;
                int remaining = maximum - affixLen;

                if (remaining < required)
                {
                    throw new ArgumentException(With(
                        "If the sum of the reserved and string lengths exceeds " +
                        "the maximum length then the sum of the reserved, " +
                        "required, and affix lengths must not exceed the " +
                        "maximum length ({} > {}).",
                        reserved + required + affixLen, maxLen));
                }

                // Copies the first remaining characters into a builder sized to maximum, then adds
                // the affix. Appending a null string adds nothing.
                StringBuilder sb = new StringBuilder(s, 0, remaining, maximum);
                sb.Append(affix);
                s = sb.ToString();
            }

            return s;
        }

        #endregion
        #region RemoveSpaces

        /// <summary>
        /// Passing null selects the string overload of Replace, which drops every matching
        /// character, so "a b\tc" becomes "abc".
        /// </summary>
        public static string RemoveSpaces(this string s, bool collapse = false)
        {
            return s.Replace(c => char.IsWhiteSpace(c), null, collapse);
        }

        #endregion
        #region RemoveSeperators

        /// <summary>
        /// Same removal for every character that is neither a letter nor a digit, so "a-b, c"
        /// becomes "abc".
        /// </summary>
        public static string RemoveSeperators(this string s, bool collapse = false)
        {
            return s.Replace(c => !char.IsLetterOrDigit(c), null, collapse);
        }

        #endregion
        #region Replace

        /// <summary>
        /// Scans to the first match. With none, the original string is returned without building
        /// anything. Otherwise the builder starts with the unmatched prefix, and each later match
        /// is replaced by c; with collapse, a run of matches yields a single c. Example: "a  b"
        /// with spaces matched and '_' gives "a__b", or "a_b" with collapse. s must not be null.
        /// </summary>
        public static string Replace(this string s, 
            Predicate<char> match, char c, bool collapse = false)
        {
            s.ThrowIfNull();

            int pos = 0;
            while (pos < s.Length && !match(s[pos]))
            {
                pos++;
            }

            if (pos == s.Length) return s;

            StringBuilder sb = new StringBuilder(s, 0, pos, s.Length);

            // Holds sb.Length right after the last match was handled. If the next match finds the
            // length unchanged, no ordinary character came between, which is how a run is
            // detected. -1 never equals a length, so the first match always appends.
            int lastAppendPost = -1;
            for (; pos < s.Length; pos++)
            {
                if (match(s[pos]))
                {
                    if (!collapse || lastAppendPost != sb.Length)
                    {
                        sb.Append(c);
                    }
                    lastAppendPost = sb.Length;
                    continue;
                }

                sb.Append(s[pos]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same scan as the char overload, but a null replacement drops each match instead of
        /// substituting it. The collapse test is only reached when a replacement exists, and an
        /// empty replacement leaves sb.Length unchanged, so it acts like removal.
        /// </summary>
        public static string Replace(this string s, 
            Predicate<char> match, string replacement = null, bool collapse = false)
        {
            s.ThrowIfNull();

            int pos = 0;
            while (pos < s.Length && !match(s[pos]))
            {
                pos++;
            }

            if (pos == s.Length) return s;

            StringBuilder sb = new StringBuilder(s, 0, pos, s.Length);

            int lastAppendPost = -1;
            for (; pos < s.Length; pos++)
            {
                if (match(s[pos]))
                {
                    if (replacement != null)
                    {
                        if (!collapse || lastAppendPost != sb.Length)
                        {
                            sb.Append(replacement);
                        }
                    }
                    lastAppendPost = sb.Length;
                    continue;
                }

                sb.Append(s[pos]);
            }

            return sb.ToString();
        }

        #endregion
        #region Remove

        /// <summary>
        /// Routes to the string overload with a null replacement, so each character the predicate
        /// selects is removed.
        /// </summary>
        public static string Remove(this string s, Predicate<char> remove)
        {
            return s.Replace(remove, null);
        }

        #endregion
        #region With

        /// <summary>
        /// Fills "{}" placeholders from args by position: the format is split on "{}", and each
        /// piece is followed by the next argument. Example: "a {} b {}".With(1, 2) splits into "a
        /// ", " b ", "" and yields "a 1 b 2". A format without "{}" falls through to string.Format,
        /// so numbered placeholders such as "{0}" still work there.
        /// </summary>
        public static string With(this string format, params object[] args)
        {
            if (format == null) throw new ArgumentNullException("format");

            string[] parts = format.Split(new[] { "{}" }, StringSplitOptions.None);
            if (parts.Length > 1)
            {
                StringBuilder sb = new StringBuilder();
                
                // Only as many placeholders as there are arguments are filled, and extra arguments
                // are ignored. The piece after the last placeholder is appended only when every
                // placeholder got an argument, so "x{}y{}z".With(1) yields "x1".
                int argi = Math.Min(parts.Length - 1, args.Length);
                
                for (int i = 0; i < argi; i++)        
                    sb.Append(parts[i]).Append(args[i]);
                
                if (argi == parts.Length - 1) sb.Append(parts[argi]);

                return sb.ToString();
            }
            return string.Format(format, args);
        }

        #endregion
        #region _FormatList

        /// <summary>
        /// Text written in place of a null item or value by the FormatList, FormatProps and
        /// FormatCompact methods. Setting it to null makes those methods drop such entries, because
        /// each checks the substituted value against null before appending. It is static, so a
        /// change holds for every caller.
        /// </summary>
        public static string NullString = "null";
        /// <summary>
        ///     Values to omit from the list.
        /// </summary>
        static object[] SkipValues = new object[0];

        /// <summary>
        ///     Used to "omit" null values from the list, as 
        ///     applicable for its use.  For example: 
        ///     <code>
        ///     using (new StringUtil.FormatSkipValues(null)) {
        ///         /* FormatList will *not* display null strings */
        ///     }
        ///     </code>
        /// </summary>
        public class FormatSkipValues : IDisposable
        {
            /// <summary>
            /// The SkipValues array in force when this scope was created. It is put back on
            /// Dispose, so nested scopes unwind in reverse order.
            /// </summary>
            object[] prevSkip;
            bool isDisposed;

            /// <summary>
            /// Installs skipValues as StringUtil.SkipValues at once. The field is static, so every
            /// formatting call from any code sees the new values until this scope is disposed.
            /// </summary>
            public FormatSkipValues(params object[] skipValues)
            {
                prevSkip = StringUtil.SkipValues;
                StringUtil.SkipValues = skipValues;
            }

            #region IDisposable

            /// <summary>
            /// Runs the restore once. Later calls do nothing, because Dispose(bool) sets isDisposed
            /// in its finally block.
            /// </summary>
            public void Dispose()
            {
                if (!isDisposed)
                {
                    Dispose(true);
                    GC.SuppressFinalize(this);
                }
            }

            /// <summary>
            /// Only the explicit path restores SkipValues. When this is reached from the finalizer,
            /// disposing is false and the static field is left as it is.
            /// </summary>
            protected void Dispose(bool disposing)
            {
                if (!isDisposed)
                {
                    try
                    {
                        if (disposing)
                            StringUtil.SkipValues = prevSkip;
                    }
                    finally { isDisposed = true; }
                }
            }

            ~FormatSkipValues()
            {
                Dispose(false);
            }

            #endregion
        }

        public static string FormatList(IEnumerable src)
        {
            return FormatList(src, ", ");
        }

        public static string FormatList(IEnumerable src, MemberInfo member)
        {
            return FormatList(src, ", ", member);
        }

        /// <summary>
        /// Appends each item followed by the separator, then removes the final separator with the
        /// StringBuilder TrimEnd overload. Items equal to an entry of SkipValues are left out, and
        /// null items become NullString. Example: [1, null, 3] with ", " gives "1, null, 3". An
        /// empty sequence gives "".
        /// </summary>
        public static string FormatList(this IEnumerable src, string sep)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (sep == null) throw new ArgumentNullException("sep");

            StringBuilder sb = new StringBuilder();
            IEnumerator itr = src.GetEnumerator();
            while (itr.MoveNext())
            {
                // Array.IndexOf compares with Equals, so a boxed 0 in SkipValues skips every boxed
                // int 0.
                if (Array.IndexOf(SkipValues, itr.Current) > -1) continue;

                // If NullString has been set to null, val stays null here and the entry is dropped
                // together with its separator.
                object val = itr.Current ?? (object)StringUtil.NullString;
                if (val != null) sb.Append(val).Append(sep);
            }

            return TrimEnd(sb, sep).ToString();
        }
        
        /// <summary>
        /// Formats a member of each item rather than the item itself: a field value, a property
        /// value, or the result of a parameterless method. The member kind is tested once, before
        /// the loop. The skip test applies to the extracted value, and a null item gives a null
        /// value without touching the member.
        /// </summary>
        public static string FormatList(this IEnumerable src, string sep, MemberInfo member)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (sep == null) throw new ArgumentNullException("sep");
            if (member == null) throw new ArgumentNullException("member");

            StringBuilder sb = new StringBuilder();
            IEnumerator itr = src.GetEnumerator();

            if (member is FieldInfo)
            {
                FieldInfo field = (FieldInfo)member;
                while (itr.MoveNext())
                {
                    object val = itr.Current == null ? null : field.GetValue(itr.Current);
                    if (Array.IndexOf(SkipValues, val) > -1) continue;
                    val = val ?? (object)StringUtil.NullString;
                    if (val != null) sb.Append(val).Append(sep);
                }
            }
            else if (member is PropertyInfo)
            {
                PropertyInfo prop = (PropertyInfo)member;
                while (itr.MoveNext())
                {
                    object val = itr.Current == null ? null : prop.GetValue(itr.Current, null);
                    if (Array.IndexOf(SkipValues, val) > -1) continue;
                    val = val ?? (object)StringUtil.NullString;
                    if (val != null) sb.Append(val).Append(sep);
                }
            }
            else if (member is MethodInfo)
            {
                MethodInfo method = (MethodInfo)member;
                while (itr.MoveNext())
                {
                    object val = itr.Current == null ? null : method.Invoke(itr.Current, null);
                    if (Array.IndexOf(SkipValues, val) > -1) continue;
                    val = val ?? (object)StringUtil.NullString;
                    if (val != null) sb.Append(val).Append(sep);
                }
            }
            else
                {
                    // Any other MemberInfo, such as a ConstructorInfo or EventInfo, is rejected,
                    // with its type name put into the message by With.
                    throw new ApplicationException(
                        "MemberInfo argument must be FieldInfo, " +
                        "PropertyInfo, or MethodInfo; not {}.".With(member.GetType().Name));
                }

            return TrimEnd(sb, sep).ToString();
        }

        /// <summary>
        /// Each item is passed as {0} to fmt through AppendFormat, so "[{0}]" with [1, 2] and ", "
        /// gives "[1], [2]". NullString also goes through fmt here.
        /// </summary>
        public static string FormatList(this IEnumerable src, string sep, string fmt)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (sep == null) throw new ArgumentNullException("sep");
            if (fmt == null) throw new ArgumentNullException("fmt");

            StringBuilder sb = new StringBuilder();

            IEnumerator itr = src.GetEnumerator();
            while (itr.MoveNext())
            {
                if (Array.IndexOf(SkipValues, itr.Current) > -1) continue;
                object val = itr.Current ?? (object)StringUtil.NullString;
                if (val != null) sb.AppendFormat(fmt, val).Append(sep);
            }

            return TrimEnd(sb, sep).ToString();
        }

        /// <summary>
        /// Same member extraction as the three-argument MemberInfo overload, but each value is
        /// passed through string.Format with fmt. Unlike the fmt overload without a member, a null
        /// value is written as NullString directly, bypassing fmt.
        /// </summary>
        public static string FormatList(IEnumerable src, string sep, string fmt, MemberInfo member)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (sep == null) throw new ArgumentNullException("sep");
            if (fmt == null) throw new ArgumentNullException("fmt");
            if (member == null) throw new ArgumentNullException("member");

            StringBuilder sb = new StringBuilder();
            IEnumerator itr = src.GetEnumerator();

            if (member is FieldInfo)
            {
                FieldInfo field = (FieldInfo)member;
                while (itr.MoveNext())
                {
                    object val = itr.Current == null ? null : field.GetValue(itr.Current);
                    if (Array.IndexOf(SkipValues, val) > -1) continue;
                    // Appends only when there is something to write: a real value, or a null value
                    // while NullString is not null.
                    if ((val != null || StringUtil.NullString != null))
                        sb.Append(val == null ? StringUtil.NullString : string.Format(fmt, val)).Append(sep);
                }
            }
            else if (member is PropertyInfo)
            {
                PropertyInfo prop = (PropertyInfo)member;
                while (itr.MoveNext())
                {
                    object val = itr.Current == null ? null : prop.GetValue(itr.Current, null);
                    if (Array.IndexOf(SkipValues, val) > -1) continue;
                    if (val != null || StringUtil.NullString != null)
                        sb.Append(val == null ? StringUtil.NullString : string.Format(fmt, val)).Append(sep);
                }
            }
            else if (member is MethodInfo)
            {
                MethodInfo method = (MethodInfo)member;
                while (itr.MoveNext())
                {
                    object val = itr.Current == null ? null : method.Invoke(itr.Current, null);
                    if (Array.IndexOf(SkipValues, val) > -1) continue;
                    if (val != null || StringUtil.NullString != null)
                        sb.Append(val == null ? StringUtil.NullString : string.Format(fmt, val)).Append(sep);
                }
            }
            else
            {
                throw new ApplicationException(
                    "MemberInfo argument must be FieldInfo, " +
                    "PropertyInfo, or MethodInfo; not {}.".With(member.GetType().Name));
            }

            return TrimEnd(sb, sep).ToString();
        }

        /// <summary>
        /// Writes concat(item) with the separator only between items, so there is no trailing
        /// separator to trim. SkipValues and NullString are not consulted: nulls reach concat as
        /// they are. An empty sequence returns String.Empty.
        /// </summary>
        public static string FormatList<Source>(
            this IEnumerable<Source> src, string seperator, Func<Source, String> concat)
        {
            StringBuilder sb = new StringBuilder();

            var itr = src.GetEnumerator();

            if (itr.MoveNext())
            {
                sb.Append(concat(itr.Current));
            }
            else
            {
                return String.Empty;
            }
            
            while (itr.MoveNext())
            {
                sb.Append(seperator);
                sb.Append(concat(itr.Current));
            }

            return sb.ToString();
        }

        #endregion
        #region _FormatProps

        public static string FormatProps(IDictionary d)
        {
            return FormatProps(d, ", ");
        }

        public static string FormatProps(IDictionary d, string sep)
        {
            return FormatProps(d, sep, false);
        }

        /// <summary>
        /// Markers that bracket a nested dictionary in FormatProps output. ParsePropsTableRecursive
        /// looks for the same markers to rebuild nested tables.
        /// </summary>
        public const string DictValueBegMarker = "<<<<";
        public const string DictValueEndMarker = ">>>>";
        /// <summary>
        /// Writes key=value pairs joined by sep. A value that is itself an IDictionary is written
        /// recursively between DictValueBegMarker and DictValueEndMarker, with the same separator
        /// passed down. Example: {a=1, b={c=2}} with ", " gives "a=1,
        /// b=&lt;&lt;&lt;&lt;c=2&gt;&gt;&gt;&gt;", in whatever order the dictionary enumerates.
        /// wrap puts the same markers around the whole output.
        /// </summary>
        public static string FormatProps(IDictionary d, string sep, bool wrap)
        {
            if (d == null) throw new ArgumentNullException("d");
            if (sep == null) throw new ArgumentNullException("sep");

            StringBuilder sb = new StringBuilder();

            if (wrap) sb.Append(DictValueBegMarker);

            IDictionaryEnumerator itr = d.GetEnumerator();
            while (itr.MoveNext())
            {
                // Nested dictionaries are never skipped. Any other value found in SkipValues drops
                // the whole pair, key included.
                if (!(itr.Value is IDictionary) && Array.IndexOf(SkipValues, itr.Value) > -1) continue;

                sb.Append(itr.Key.ToString()).Append("=");

                if (itr.Value is IDictionary)
                {
                    sb.Append(DictValueBegMarker);
                    sb.Append(FormatProps(itr.Value as IDictionary, sep));
                    sb.Append(DictValueEndMarker);
                }
                else
                {
                    object val = itr.Value ?? (object)StringUtil.NullString;
                    if (val != null) sb.Append(val);
                }

                sb.Append(sep);
            }
            // Drops the separator after the last pair. The returned builder is not needed, since
            // sb is changed in place.
            TrimEnd(sb, sep);

            if (wrap) sb.Append(DictValueEndMarker);

            return sb.ToString();
        }

        /// <summary>
        /// Keys and values reach fmt as {0} and {1}, so "{0}: {1}" produces entries like "a: 1".
        /// Nested dictionaries get no special treatment here.
        /// </summary>
        public static string FormatProps(IDictionary d, string sep, string fmt)
        {
            if (d == null) throw new ArgumentNullException("d");
            if (sep == null) throw new ArgumentNullException("sep");
            if (fmt == null) throw new ArgumentNullException("fmt");

            StringBuilder sb = new StringBuilder();

            IDictionaryEnumerator itr = d.GetEnumerator();
            while (itr.MoveNext())
            {
                if (Array.IndexOf(SkipValues, itr.Value) > -1) continue;
                object val = itr.Value ?? (object)StringUtil.NullString;
                if (val != null) sb.AppendFormat(fmt, itr.Key, val).Append(sep);
            }

            return TrimEnd(sb, sep).ToString();
        }

        public static string FormatProps(IEnumerable keys, IEnumerable vals)
        {
            return FormatProps(keys, vals, ", ");
        }

        /// <summary>
        /// Pairs keys and values by position and stops at the end of the shorter sequence; because
        /// &amp;&amp; short-circuits, vals is not advanced once keys runs out. If either the key or
        /// its value is in SkipValues the pair is dropped, but both enumerators have already moved,
        /// so the two stay aligned.
        /// </summary>
        public static string FormatProps(IEnumerable keys, IEnumerable vals, string sep)
        {
            if (keys == null) throw new ArgumentNullException("keys");
            if (vals == null) throw new ArgumentNullException("vals");
            if (sep == null) throw new ArgumentNullException("sep");

            StringBuilder sb = new StringBuilder();

            IEnumerator ikeys = keys.GetEnumerator();
            IEnumerator ivals = vals.GetEnumerator();
            while (ikeys.MoveNext() && ivals.MoveNext())
            {
                if (Array.IndexOf(SkipValues, ikeys.Current) > -1) continue;
                if (Array.IndexOf(SkipValues, ivals.Current) > -1) continue;
                object key = ikeys.Current ?? (object)StringUtil.NullString;
                object val = ivals.Current ?? (object)StringUtil.NullString;
                if (key != null && val != null) sb.Append(key).Append("=").Append(val).Append(sep);
            }

            return TrimEnd(sb, sep).ToString();
        }

        /// <summary>
        /// Same walk as the three-argument overload, writing each pair through fmt with {0} as the
        /// key and {1} as the value.
        /// </summary>
        public static string FormatProps(IEnumerable keys, IEnumerable vals, string sep, string fmt)
        {
            if (keys == null) throw new ArgumentNullException("keys");
            if (vals == null) throw new ArgumentNullException("vals");
            if (sep == null) throw new ArgumentNullException("sep");
            if (fmt == null) throw new ArgumentNullException("fmt");

            StringBuilder sb = new StringBuilder();

            IEnumerator ikeys = keys.GetEnumerator();
            IEnumerator ivals = vals.GetEnumerator();
            while (ikeys.MoveNext() && ivals.MoveNext())
            {
                if (Array.IndexOf(SkipValues, ikeys.Current) > -1) continue;
                if (Array.IndexOf(SkipValues, ivals.Current) > -1) continue;
                object keyforma = ikeys.Current ?? (object)StringUtil.NullString;
                object valforma = ivals.Current ?? (object)StringUtil.NullString;
                if (keyforma != null && valforma != null)
                {
                    sb.AppendFormat(fmt, keyforma, valforma).Append(sep);
                }
            }

            return TrimEnd(sb, sep).ToString();
        }
        #endregion
        #region _ParseProps

        public static string[,] ParseProps(string list)
        {
            return ParseProps(list, ',');
        }

        /// <summary>
        /// Splits on sep and then on '=', returning a 2 × N array with one column per token: row 0
        /// holds the trimmed keys, row 1 the trimmed values. An empty token, as between the commas
        /// of "a=1,,b=2", leaves its column null. A token with no '=' or with more than one throws
        /// FormatException, so "a=b=c" is rejected. A blank list gives a 0 × 0 array.
        /// </summary>
        public static string[,] ParseProps(string list, char sep)
        {
            if (list == null) throw new ArgumentNullException("list");
            if (list.Trim().Length == 0) return new string[0, 0];

            string[] tokens = list.Split(sep);
            string[,] result = new string[2, tokens.Length];

            for (int i = 0; i < tokens.Length; i++)
            {
                if (tokens[i].Length == 0) continue;
                string[] pair = tokens[i].Split('=');
                if (pair.Length != 2) throw new FormatException("Malformed pair expression.");
                result[0, i] = pair[0].Trim();
                result[1, i] = pair[1].Trim();
            }

            return result;
        }
        public static Hashtable ParsePropsTable(string list)
        {
            return ParsePropsTable(list, ',');
        }

        /// <summary>
        /// Null throws and a blank list gives an empty table. Otherwise the whole string goes to
        /// ParsePropsTableRecursive, which consumes the local copy through the ref argument.
        /// </summary>
        public static Hashtable ParsePropsTable(string list, char sep)
        {
            if (list == null) throw new ArgumentNullException("list");
            if (list.Trim().Length == 0) return new Hashtable();

            return ParsePropsTableRecursive(ref list, sep);
        }

        /// <summary>
        /// Reads key=value entries from the front of list and removes what it consumes through the
        /// ref parameter, so a caller resumes right after a nested part. A value that begins with
        /// DictValueBegMarker starts a nested table, parsed by a recursive call. DictValueEndMarker
        /// ends the current table. Example: "a=1, b=&lt;&lt;&lt;&lt;c=2&gt;&gt;&gt;&gt;" yields a =
        /// "1" and b = a table holding c = "2".
        /// </summary>
        public static Hashtable ParsePropsTableRecursive(ref string list, char sep)
        {
            Hashtable result = new Hashtable();
            bool finished = false;

            // An immediately closing marker means an empty nested table. The marker is consumed
            // on this path as well.
            if (list.StartsWith(StringUtil.DictValueEndMarker))
            {
                list = list.Remove(0, StringUtil.DictValueEndMarker.Length);
                finished = true;
            }

            while (finished == false)
            {
                int index = list.IndexOf('=');
                // Each entry needs a key before '=': a missing '=' or one at position 0 throws
                // FormatException.
                if (index <= 0 || index >= list.Length) throw new FormatException("Malformed pair expression.");

                // The key is taken as written. Only whitespace before it has been removed, by the
                // Trim at the end of the previous pass.
                string key = list.Substring(0, index);
                list = list.Substring(index + 1);

                object val;
                // An '=' at the very end leaves no value text, which is stored as null.
                if (list.Length == 0)
                {
                    val = null;
                }
                else if (list.StartsWith(StringUtil.DictValueBegMarker))
                {
                    list = list.Remove(0, StringUtil.DictValueBegMarker.Length);
                    val = ParsePropsTableRecursive(ref list, sep);
                }
                else
                {
                    // A plain value ends at the next separator or closing marker, whichever comes
                    // first; with neither, it runs to the end and the loop stops. Example: "2>>>>"
                    // has no separator, so sepi becomes 5, endi is 1, the value is "2" and ">>>>"
                    // remains.
                    int sepi = list.IndexOf(sep);
                    if (sepi < 0) sepi = list.Length;
                    int endi = list.IndexOf(StringUtil.DictValueEndMarker);
                    if (endi < 0) endi = list.Length;
                    index = Math.Min(sepi, endi);
                    if (index >= list.Length) finished = true;

                    val = list.Substring(0, index);
                    list = list.Remove(0, index);
                }

                result[key] = val;

                while (list.Length > 0 && list[0] == sep) list = list.Remove(0, 1);

                // A closing marker after the separators ends this nested table. It is consumed
                // here, so the parent never sees it.
                if (list.StartsWith(StringUtil.DictValueEndMarker))
                {
                    list = list.Remove(0, StringUtil.DictValueEndMarker.Length);
                    finished = true;
                }

                while (list.Length > 0 && list[0] == sep) list = list.Remove(0, 1);

                // Removes whitespace between entries, such as the space after ", ", before the
                // next key is read.
                list = list.Trim();
                if (list.Length == 0) finished = true;
            }

            return result;
        }
        #endregion
        #region _Parse

        /// <summary>
        /// Tries three readers in turn and returns the first result. An XML document, one starting
        /// with "&lt;?xml", goes to XmlUtil.DeserializeDictionary, with the element names chosen by
        /// whether "&lt;Tags" or "&lt;tags" appears. Otherwise a flat ParseProps result is loaded
        /// into a table, and if that throws, ParsePropsTable is tried. Null yields an empty table.
        /// </summary>
        public static Hashtable Parse(string sheet)
        {
            if (sheet == null) return new Hashtable();

            // One slot per reader, so the failure report can show why each attempt failed.
            Exception[] errors = new Exception[3];

            try
            {
                if (sheet.StartsWith("<?xml"))
                {
                    if (sheet.Contains("<Tags"))
                        return XmlUtil.DeserializeDictionary(
                            sheet, "Tags", "Lookup", "Entry", true);

                    if (sheet.Contains("<tags"))
                        return XmlUtil.DeserializeDictionary(
                            sheet, "tags", "lookup", "entry", false);

                    return XmlUtil.DeserializeDictionary(sheet);
                }
            }
            catch (Exception ex) { errors[0] = ex; }

            try
            {
                // Nested input such as "b=<<<<c=2>>>>" splits into three pieces on '=', so
                // ParseProps throws and the nested reader gets its turn. An empty token leaves a
                // null key, which Hashtable refuses with an exception, so "a=1,,b=2" is also
                // passed on.
                string[,] pairs = ParseProps(sheet);
                Hashtable table = new Hashtable();
                for (int i = 0; i < pairs.GetLength(1); i++)
                    table[pairs[0, i]] = pairs[1, i];
                return table;
            }
            catch (Exception ex) { errors[1] = ex; }

            try
            {
                return ParsePropsTable(sheet);
            }
            catch (Exception ex) { errors[2] = ex; }

            // Every reader failed. The exceptions go into Data under the reader names; the XML
            // entry is present only when the XML branch was tried and threw.
            Exception master = new Exception(
                "Unable to parse. See Data property for more information.");

            if (errors[0] != null)
                master.Data["DeserializeDictionary"] = errors[0];

            master.Data["ParseProps"] = errors[1];
            master.Data["ParsePropsTable"] = errors[2];

            throw master;
        }

        #endregion
        #region Count

        /// <summary>
        /// Counts occurrences of pat by searching backward from the end, each search starting one
        /// index before the previous hit, so matches are counted without overlap from the right.
        /// Empty src or pat gives 0. Example: "abab" with "ab" finds 2, then 0, for a count of 2.
        /// For "aaa" with "aa", the hit at 1 leaves the next search at index 0, where "aa" cannot
        /// fit, so the result is 1.
        /// </summary>
        public static int Count(string src, string pat)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (pat == null) throw new ArgumentNullException("pat");
            if (src == "" || pat == "") return 0;

            int count = 0;
            int pos = src.Length;
            while (--pos >= 0)
            {
                pos = src.LastIndexOf(pat, pos);
                if (pos != -1) count++;
            }

            return count;
        }

        #endregion
        #region Slice

        /// <summary>
        /// Takes characters from 0 up to stop. stop follows the same negative and null rules as the
        /// full overload, so "abcdef".Slice(-2) gives "abcd".
        /// </summary>
        public static string Slice(this string s, int? stop)
        {
            return s.Slice(0, stop, 1);
        }

        public static string Slice(this string s, int? start, int? stop)
        {
            return s.Slice(start, stop, 1);
        }

        /// <summary>
        /// Python-style slice. A null start or stop means the natural end for the step's direction,
        /// negative indexes count from the end, and out-of-range values are clamped or give an
        /// empty result. Examples on "abcdef": (1, -1, 1) gives "bcde", (null, null, -1) gives
        /// "fedcba", and (0, null, 2) gives "ace". A step of 0 yields an empty string.
        /// </summary>
        public static string Slice(this string s, int? start, int? stop, int? step)
        {
            int length = s.Length;
            if (length < 1) return string.Empty;

            int _start = start ?? 0, _stop = stop ?? 0, _step = step ?? 1;

            if (start == null)
            {
                // With a negative step the walk starts at the last character, otherwise at the
                // first.
                _start = _step < 0 ? length - 1 : 0;
            }
            else if (_start < 0)
            {
                _start += length;
                if (_start < 0)
                {
                    // A negative start that is still below 0 after adding the length, e.g. -8 on
                    // length 6 giving -2: a backward walk has nothing to take, and a forward walk
                    // starts at 0.
                    if (_step < 0) return string.Empty;
                    _start = 0;
                }
            }
            else if (_start > length - 1)
            {
                if (_step > 0) return string.Empty;
                _start = length - 1;
            }

            if (stop == null)
            {
                // A stop of -1 lets a backward walk include index 0, because the loop ends on
                // reaching stop.
                _stop = _step < 0 ? -1 : length;
            }
            else if (_stop < 0)
            {
                _stop += length;
                if (_stop < 0)
                {
                    if (_step > 0) return string.Empty;
                    _stop = -1;
                }
            }
            else if (_stop > length)
            {
                if (_step < 0) return string.Empty;
                _stop = length;
            }

            if (_step == 0 ||
                (_step > 0 && _start >= _stop) ||
                (_step < 0 && _start <= _stop))
                return string.Empty;

            int range = Math.Abs(_stop - _start);
            if (range == 0) return string.Empty;

            int absStep = Math.Abs(_step);
            // Rounds range / step up: range 6 with step 2 needs 3 slots, and range 5 with step 2
            // also needs 3 (indexes 0, 2, 4).
            char[] chars = new char[(range + absStep - 1) / absStep];

            if (_step < 0)
            {
                int srci = _start;
                int dsti = 0;
                while (srci > _stop)
                {
                    chars[dsti++] = s[srci];
                    srci += _step;
                }
            }
            else
            {
                int srci = _start;
                int dsti = 0;
                while (srci < _stop)
                {
                    chars[dsti++] = s[srci];
                    srci += _step;
                }
            }

            return new string(chars);
        }

        #endregion
        #region Reverse

        /// <summary>
        /// Reverses the char array, so "abc" gives "cba". A null s throws at ToCharArray.
        /// </summary>
        public static string Reverse(this string s)
        {
            char[] chars = s.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        #endregion
        #region TabExtend

        /// <summary>
        /// Pads s with tabChar up to the next multiple of tabSize. A string already on a boundary
        /// gets a full tabSize of padding: with size 4, "abc" gets one character and "abcd" gets
        /// four. tabSize must be positive, or the % or the string constructor throws.
        /// </summary>
        public static string TabExtend(this string s, char tabChar, int tabSize)
        {
            return s + new string(tabChar, tabSize - s.Length % tabSize);
        }

        #endregion
        #region _FormatCompact

        /// <summary>
        /// Writes the items joined by sep, but a run of equal consecutive values is written once,
        /// followed by the ellipsis. The states are 0 before the first item, 1 after a written
        /// value, and 2 inside a run. Example: "a","a","a","b" with "," gives "a...b", or
        /// "a...[3]b" when index is set. For a string source sep defaults to "", so "aaab" also
        /// gives "a...b".
        /// </summary>
        public static string FormatCompact(
            IEnumerable src, string elipsis = "...", string sep = null, bool index = false)
        {
            if (src == null) throw new ArgumentNullException("src");

            if (elipsis == null) elipsis = "...";
            if (sep == null) sep = src is string ? "" : ",";

            int state = 0;
            string last = null;
            int current = 0;
            string val;
            StringBuilder sb = new StringBuilder();



            foreach (object ov in src)
            {
                // Skipped values never reach last or current, so they neither break a run nor
                // count toward the index.
                if (Array.IndexOf(SkipValues, ov) > -1) continue;
                // A null item becomes NullString. If NullString is null, the item is dropped like
                // a skipped one.
                val = ov == null ? StringUtil.NullString : ov.ToString();
                if (val == null) continue;

                switch (state)
                {
                    case 0: sb.Append(val); state = 1; break;
                    case 1:
                        if (val == last)
                        {
                            sb.Append(elipsis);
                            state = 2;
                        }
                        else sb.Append(sep).Append(val);
                        break;
                    // After a run, no sep is written before the next value; the ellipsis already
                    // stands between them.
                    case 2:
                        if (val != last)
                        {
                            // current is this value's position among the items that were not
                            // skipped, counting from 0.
                            if (index) sb.Append('[').Append(current).Append(']');
                            sb.Append(val);
                            state = 1;
                        }
                        break;
                }

                last = val;
                current++;
            }

            return sb.ToString();
        }

        #endregion
        #region _FormatRanges

        /// <summary>
        /// Compresses integers into runs. Three or more consecutive values rising or falling by 1
        /// become first..last, and everything else is listed with sep. Example: 1, 2, 3, 4, 7, 8,
        /// 10 gives "1..4,7,8,10"; a pair like 7, 8 stays as two entries. first holds the previous
        /// value and _step the direction of the pending run.
        /// </summary>
        public static string FormatRanges(
            IEnumerable<int> src, string elipsis = "..", string sep = ",")
        {
            if (src == null) throw new ArgumentNullException("src");
            if (elipsis == null) throw new ArgumentNullException("elipsis");
            if (sep == null) throw new ArgumentNullException("sep");

            int state = 0;
            int first = 0, _step = 0;

            StringBuilder sb = new StringBuilder();

            // Writes a value and records the new state. sep comes first unless the builder is
            // empty or the last thing written was the ellipsis (state 3).
            Proc<int, int> append = (val, new_state) =>
            {
                if (state < 3 && sb.Length > 0) sb.Append(sep);
                state = new_state;
                sb.Append(val);
            };

            int step;
            foreach (int val in src)
            {
                // Difference from the previous value. For the first value it is measured from 0
                // and means nothing, but state 0 ignores it.
                step = val - first;
                switch (state)
                {
                    case 0: append(val, 1); break;
                    // One value has been written. A ±1 step opens a possible run, but nothing is
                    // written yet; the held value stays in first.
                    case 1:
                        if (step == 1 || step == -1)
                        {
                            state = 2; _step = step;
                        }
                        else append(val, 1);
                        break;
                    // Two values lie in a run direction, but only the first has been written. A
                    // third in the same direction commits the run with the ellipsis. A reversed
                    // step writes the held value and starts a run the other way. Anything else
                    // writes both the held value and the new one.
                    case 2:
                        if (step == _step)
                        {
                            sb.Append(elipsis);
                            state = 3;
                        }
                        else if (step == -_step)
                        {
                            append(first, 2);
                            _step = -_step;
                        }
                        else // step is big
                        {
                            append(first, 1);
                            append(val, 1);
                        }
                        break;

                    // Inside a committed run, extending it writes nothing. A break writes the
                    // run's end right after the ellipsis, then the new value with sep.
                    case 3:
                        if (step != _step)
                        {
                            append(first, 1);
                            append(val, 1);
                        }
                        break;
                }
                first = val;
            }

            // A value still held at the end (state 2), or an open run (state 3), still needs its
            // last value written.
            if (state > 1) append(first, 1);

            return sb.ToString();
        }

        #endregion
        #region _Translate

        public static string Translate(string s, string src, string dst)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (src == null) throw new ArgumentNullException("src");
            if (dst == null) throw new ArgumentNullException("dst");

            return Translate(s, src.ToCharArray(), dst.ToCharArray());
        }

        /// <summary>
        /// Replaces src[i] with dst[i] for each index in order, each pass working on the output of
        /// the previous one. So pairs interact: "ab" with src "ab" and dst "ba" first becomes "bb"
        /// and then "aa". Items are compared through ToString, so whole strings can be given as
        /// well as chars.
        /// </summary>
        public static string Translate(string s, IList src, IList dst)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (src == null) throw new ArgumentNullException("src");
            if (dst == null) throw new ArgumentNullException("dst");

            if (src.Count != dst.Count) throw new ArgumentException(
                "Source and destination arrays do not match.");

            for (int i = 0; i < src.Count; i++)
                s = s.Replace(src[i].ToString(), dst[i].ToString());

            return s;
        }
        #endregion
        #region _Escapify

        /// <summary>
        /// Doubles each escape character: with '\\', "a\b" becomes "a\\b". Unescapify reverses this
        /// by collapsing each doubled pair back to one.
        /// </summary>
        public static string Escapify(this string s, char escapeChar)
        {
            string replacement = escapeChar.ToString();
            return s.Replace(replacement, replacement + replacement);
        }

        public static string Unescapify(this string s, char escapeChar)
        {
            string replacement = escapeChar.ToString();
            return s.Replace(replacement + replacement, replacement);
        }

        #endregion
        #region _Escape

        /// <summary>
        /// Replaces each character rejected by isValid with replacement, and returns s itself when
        /// every character is valid. The builder is created only at the first rejected index. After
        /// that, the inner loop copies the valid stretch since the previous rejection each time it
        /// finds another. Example: "a b c" accepting only letters, with '_', gives "a_b_c".
        /// </summary>
        public static string Escape(string s, Predicate<char> isValid, char replacement)
        {
            for (int i = 0; i < s.Length; i++)
            {
                if (!isValid(s[i]))
                {
                    StringBuilder sb = new StringBuilder(s, 0, i, s.Length);
                    sb.Append(replacement);
                    // From here on, i marks the start of the pending valid stretch, not a position
                    // to test. The break below leaves the outer loop.
                    i++;
                    for (int _i = i; _i < s.Length; _i++)
                    {
                        if (!isValid(s[_i]))
                        {
                            sb.Append(s, i, _i - i);
                            sb.Append(replacement);
                            i = _i + 1;
                        }
                    }
                    sb.Append(s, i, s.Length - i);
                    s = sb.ToString();
                    break;
                }
            }
            return s;
        }

        #endregion
        #region _EscapeForMenu

        /// <summary>
        /// Doubles each '&amp;', so "A&amp;B" becomes "A&amp;&amp;B".
        /// </summary>
        public static string EscapeForMenu(this string s)
        {
            return s.Replace("&", "&&");
        }

        #endregion
        #region GetCommonRoot

        /// <summary>
        ///     Pulls the string up until the first dissimilarity with
        ///     either source string.
        /// </summary>
        /// <param name="cases">If true, operate case-sensitive (the matching will take case into account).</param>
        public static string GetCommonRoot(string s1, string s2, bool cases)
        {
            // When cases is false the comparison uses uppercase copies, but the returned text
            // comes from the original s1, so "Hello" and "help" give "Hel". When one string is a
            // prefix of the other, the shorter one is returned whole: s2 if s1 is longer,
            // otherwise s1.
            if (s1 == null) throw new ArgumentNullException("s1");
            if (s2 == null) throw new ArgumentNullException("s2");

            string _s1 = cases ? s1 : s1.ToUpper();
            string _s2 = cases ? s2 : s2.ToUpper();

            int length = Math.Min(_s1.Length, _s2.Length);
            for (int i = 0; i < length; i++)
                if (_s1[i] != _s2[i]) return s1.Substring(0, i);

            if (_s1.Length > _s2.Length) return s2;

            return s1;
        }

        /// <summary>
        ///     Returns string overlap from start of <paramref name="s2"/> to
        ///     the end of <paramref name="s1"/>.
        /// </summary>
        public static string GetOverlap(string s1, string s2, bool cases)
        {
            // Tests each suffix length of s1, from 1 up to one less than the shorter length,
            // against the same-length prefix of s2, and keeps the longest match. Example: "abcde"
            // and "cdefg" match at length 3, giving "cde". The result is taken from s2, so its
            // casing follows s2 when cases is false.
            if (s1 == null) throw new ArgumentNullException("s1");
            if (s2 == null) throw new ArgumentNullException("s2");

            string _s1 = cases ? s1 : s1.ToUpper();
            string _s2 = cases ? s2 : s2.ToUpper();

            int length = Math.Min(_s1.Length, _s2.Length);
            int olen = -1;
            for (int i = 1; i < length; i++)
                if (_s1.Substring(_s1.Length - i) ==
                    _s2.Substring(0, i)) olen = i;

            if (olen != -1) return s2.Substring(0, olen);

            return "";
        }


        #endregion
        #region LetterLabelEncode

        /// <summary>
        /// Labels count from 0: 0 is "A", 25 is "Z", and 26 is "AA".
        /// </summary>
        public static string LetterLabelEncode(int val)
        {
            return LetterLabelEncode(val, "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
        }

        public static string LetterLabelEncodeLower(long val)
        {
            return LetterLabelEncode(val, "abcdefghijklmnopqrstuvwxyz");
        }

        /// <summary>
        /// Bijective base-letters encoding: every one-letter label comes first, then every
        /// two-letter label, and so on. A negative value gets a leading '-' before the label of its
        /// absolute value. Math.Abs throws OverflowException for long.MinValue.
        /// </summary>
        private static string LetterLabelEncode(long val, string letters)
        {
            bool neg = val < 0;
            val = Math.Abs(val);

            int radix = letters.Length;
            char first;
            if (val < radix)
            {
                first = letters[(int)val];
                if (!neg) return first.ToString();
                return "-" + first;
            }

            // Subtracts the number of labels of each shorter length (radix, radix², ...) until val
            // is an offset among labels of length letters. Example with 26 letters: 702 minus 26
            // is 676, which is not below 676, so subtracting 676 leaves 0 at length 3, giving
            // "AAA".
            int length = 0;
            long curr = 0;
            while (val >= curr)
            {
                val -= curr;
                curr = (long)Math.Pow(radix, ++length);
            }

            char[] results = new char[length];
            // Writes the offset as fixed-width base-radix digits, most significant first. For 27,
            // the offset is 1 at length 2, giving "AB".
            for (int i = 0; i < length; i++)
            {
                curr = (long)Math.Pow(radix, length - i - 1);
                long index = val / curr;
                results[i] = letters[(int)index];
                val -= index * curr;
            }

            if (!neg) return new string(results);
            return "-" + new string(results);
        }

        #endregion
        #region _ParseTime

        /// <summary>
        /// Converts a value to DateTimeOffset. A DateTimeOffset or DateTime passes through
        /// directly. Anything else is read from its ToString text by collecting six numeric tokens
        /// after splitting with SplitByType. Any failure inside, including a null val, ends in a
        /// single FormatException with a fixed message.
        /// </summary>
        public static DateTimeOffset ParseTime(this object val)
        {
            if (val is DateTimeOffset) return (DateTimeOffset)val;
            if (val is DateTime) return new DateTimeOffset((DateTime)val);

            try
            {
                string[] tokens;

                string s = val.ToString();
                // Records AM or PM before both markers are stripped; null means a 24-hour reading.
                bool? am = s.Contains(" AM") ? true : s.Contains(" PM") ? false : (bool?)null;
                s = s.Trim().Replace(" AM", "").Replace(" PM", "");

                // 2008-06-12 16:30-05:00
                //               09:39
                //
                //       6/11/2008 18:00:30 -5:00
                //       6/11/2008 18:00:30 -05:00 
                //
                //        2008 06 09 15:02:19 -05:00

                CharType[] types;
                tokens = SplitByType(s, out types);

                int[] digits = new int[6];

                int x = 0, y = 0, j = -1;
                // Non-digit tokens are skipped. Each number must have 2 digits, except one 4-digit
                // year, which must be either the first number (year, month, day) or the third
                // (month, day, year); j records which. Example: "2008 06 09 15:02:19" reads year
                // first, and "06 11 2008 18:00:30" reads year third.
                for (; x < tokens.Length && (y < 6); x++)
                {
                    if (types[x] == CharType.Digit)
                    {
                        if (tokens[x].Length == 4)
                        {
                            if (j != -1 || (y != 0 && y != 2))
                                throw new FormatException();
                            j = y;
                        }
                        else if (tokens[x].Length != 2)
                            throw new FormatException();

                        digits[y++] = int.Parse(tokens[x]);
                    }
                }

                if (y < 6 || j == -1) throw new FormatException();
                // Converts the 12-hour reading: 12 AM becomes 0, 3 PM becomes 15, and 12 PM stays
                // 12.
                if (am != null)
                    digits[3] = digits[3] % 12 + (am == true /*am*/ ? 0 : 12);

                DateTime result = j == 0 ?
                    new DateTime(digits[0], digits[1], digits[2], digits[3], digits[4], digits[5], DateTimeKind.Unspecified) :
                    new DateTime(digits[2], digits[0], digits[1], digits[3], digits[4], digits[5], DateTimeKind.Unspecified);

                TimeSpan offset = TimeSpan.Zero;
                // Anything after the sixth number is read as a zone: an optional whitespace token,
                // then either "Z" or "UTC", or a '+' or '-' sign followed by an offset.
                if (x < tokens.Length)
                {
                    if (types[x] == CharType.Whitespace) x++;

                    if (tokens[x] == "Z" || tokens[x] == "UTC")
                    {
                        result = DateTime.SpecifyKind(result, DateTimeKind.Utc);
                    }
                    else
                    {
                        int sign = tokens[x] == "+" ? 1 : tokens[x] == "-" ? -1 : 0;
                        if (sign == 0) throw new FormatException();
                        x++;

                        // The "hh:mm" form must be the last three tokens; "-05:00" splits into
                        // "-", "05", ":", "00". Otherwise a single digit token is read as "hh" or
                        // "hhmm", so "+0530" gives 5 hours and 30 minutes.
                        if (x == tokens.Length - 3 && tokens[x + 1] == ":")
                        {
                            offset = new TimeSpan(sign * int.Parse(tokens[x]), sign * int.Parse(tokens[x + 2]), 0);
                        }
                        else
                        {
                            offset = new TimeSpan(
                                sign * int.Parse(tokens[x].Slice(2)),
                                tokens[x].Length <= 2 ? 0 : sign * int.Parse(tokens[x].Substring(2)), 0);
                        }
                    }
                }

                return new DateTimeOffset(result, offset);
            }
            catch { }
            throw new FormatException("Unable to read time stamp.");
        }

        #endregion
        #region _Splitting

        #region SplitCamelCase

        /// <summary>
        /// Splits before an uppercase letter that follows a lowercase one, and before the last
        /// capital of an uppercase run that is followed by a lowercase letter. Example:
        /// "parseXMLFile" gives "parse", "XML" and "File". Digits and other characters never start
        /// a new part. An empty string gives one empty entry unless RemoveEmptyEntries is set.
        /// </summary>
        public static string[] SplitCamelCase(string s, StringSplitOptions options = StringSplitOptions.None)
        {
            if (s == null) throw new ArgumentNullException();
            if (options == StringSplitOptions.RemoveEmptyEntries && s == "")
                return new string[] { };

            List<string> result = new List<string>();
            int last = 0;
            for (int i = 1; i < s.Length; i++)
            {
                if (char.IsUpper(s[i]) && char.IsLower(s[i - 1]))
                {
                    result.Add(s.Substring(last, i - last));
                    last = i;
                }
                else if (i > 1 && char.IsLower(s[i]) && char.IsUpper(s[i - 1]) && char.IsUpper(s[i - 2]))
                {
                    result.Add(s.Substring(last, i - 1 - last));
                    last = i - 1;
                }
            }
            result.Add(s.Substring(last, s.Length - last));

            return result.ToArray();
        }

        #endregion
        #region Split (with quote support)

        /// <summary>
        /// Splits at delimiter only outside quotes. A quote opens on any char of quotes and closes
        /// only on the same char, and quote characters stay in the tokens. Example: a,"b,c",d with
        /// ',' and '"' gives a, "b,c" and d. Empty entries between delimiters are kept, but an
        /// empty final entry is not, so "a," gives just "a".
        /// </summary>
        public static string[] Split(string s, char delimiter, params char[] quotes)
        {
            List<string> result = new List<string>();
            StringBuilder sb = new StringBuilder();
            char inquote = '\0';

            foreach (char c in s)
            {
                if (c == delimiter && inquote == '\0')
                {
                    result.Add(sb.ToString());
                    sb.Length = 0;
                    continue;
                }

                if (Array.IndexOf(quotes, c) != -1)
                {
                    if (inquote == '\0') inquote = c;
                    else if (inquote == c) inquote = '\0';
                }

                sb.Append(c);
            }

            if (sb.Length > 0) result.Add(sb.ToString());

            return result.ToArray();
        }

        #endregion
        #region SplitByType

        public static string[] SplitByType(string text)
        {
            CharType[] types;
            return SplitByType(text, out types);
        }

        /// <summary>
        /// Groups consecutive characters of the same CharType into tokens, with each token's type
        /// in types at the same index. Example: "12:30 -05" gives "12", ":", "30", " ", "-", "05",
        /// typed Digit, Symbol, Digit, Whitespace, Symbol, Digit. Unknown is only the start value;
        /// the sb.Length check keeps it from being emitted.
        /// </summary>
        public static string[] SplitByType(string text, out CharType[] types)
        {
            text.ThrowIfNull("text");

            List<CharType> _types = new List<CharType>();
            List<string> tokens = new List<string>();
            StringBuilder sb = new StringBuilder();
            CharType current = CharType.Unknown;

            foreach (char c in text)
            {
                CharType next = GetCharType(c);
                if (next != current && sb.Length > 0)
                {
                    tokens.Add(sb.ToString());
                    _types.Add(current);
                    sb.Length = 0;
                }
                sb.Append(c);
                current = next;
            }

            if (sb.Length > 0)
            {
                tokens.Add(sb.ToString());
                _types.Add(current);
            }

            types = _types.ToArray();
            return tokens.ToArray();
        }

        /// <summary>
        /// The tests run in order, so a character in two categories gets the first one: tab and
        /// newline are control characters but come back as Whitespace, and digits are checked
        /// before symbols. Only Whitespace, Digit, Symbol, Control, Letter and Other are returned.
        /// </summary>
        public static CharType GetCharType(char c)
        {
            if (char.IsWhiteSpace(c)) return CharType.Whitespace;
            if (char.IsDigit(c)) return CharType.Digit;
            if (char.IsPunctuation(c) || char.IsSymbol(c)) return CharType.Symbol;
            if (char.IsControl(c)) return CharType.Control;
            if (char.IsLetter(c)) return CharType.Letter;

            return CharType.Other;
        }

        #endregion
        #endregion
        #region TextReader-Extensions

        #region TryExtractLine

        /// <summary>
        /// Re-reads line lineNumber (counted from 1) through a fresh reader rather than the given
        /// one. A StringReader is copied through its field named "_s". For a StreamReader, the base
        /// stream is moved to origPos and read by a new StreamReader, and its old position is
        /// restored afterwards when the stream can seek. Other reader types and any exception give
        /// false. Past the last line, true is returned with line null.
        /// </summary>
        public static bool TryExtractLine(
            TextReader reader, int lineNumber, long origPos, out string line)
        {
            line = null;

            long removePos = -1;
            StringReader strReader = reader as StringReader;
            StreamReader streamReader = reader as StreamReader;
            TextReader r = null;

            try
            {
                #region init r in this block only

                if (strReader != null)
                {
                    r = new StringReader(TypeUtil.GetFieldValue(strReader, "_s") as string);
                }

                else if (streamReader != null)
                {
                    // Saved before seeking. It stays -1 if reading Position throws, and then the
                    // finally block leaves the stream alone.
                    removePos = streamReader.BaseStream.Position;
                    streamReader.BaseStream.Position = origPos;
                    r = new StreamReader(streamReader.BaseStream);
                }

                #endregion

                if (r != null)
                {
                    // Skips lineNumber - 1 lines, so a lineNumber of 1 or less reads the first
                    // line.
                    for (int i = 1; i < lineNumber; i++) r.ReadLine();
                    line = r.ReadLine();
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

            finally
            {
                if (streamReader != null && removePos > -1)
                {
                    if (streamReader.BaseStream.CanSeek)
                        streamReader.BaseStream.Position = removePos;
                }
            }

            return true;
        }

        #endregion
        #region GetUtf8Bytes

        /// <summary>
        /// UTF-8 bytes of s; null gives null.
        /// </summary>
        public static byte[] GetUtf8Bytes(string s)
        {
            if (s == null) return null;

            bool encoderShouldEmitUTF8Identifier = true;

            return new UTF8Encoding(encoderShouldEmitUTF8Identifier).GetBytes(s);
        }

        #endregion
        #region GetUtf16Bytes

        /// <summary>
        /// UTF-16 little-endian bytes of s; null gives null.
        /// </summary>
        public static byte[] GetUtf16Bytes(string s)
        {
            if (s == null) return null;

            bool bigEndian = false;
            bool byteOrderMark = true;

            return new UnicodeEncoding(bigEndian, byteOrderMark).GetBytes(s);
        }

        #endregion
        #region WriteUtf8

        /// <summary>
        /// Encodes as many leading chars as fit in byteCount bytes. charCount is first capped at
        /// byteCount, since each char takes at least one byte, then reduced one at a time until
        /// GetByteCount fits. On return it holds the number of chars written, and the method
        /// returns the bytes written. Example: four 2-byte chars into 5 bytes, where 8 and 6 bytes
        /// are too many, so 2 chars and 4 bytes are written. A null pointer returns 0.
        /// </summary>
        public static unsafe int WriteUtf8(
            char* chars, ref int charCount, byte* buf, int byteCount,
            bool utf8Marker)
        {
            if (chars == null) return 0;
            UTF8Encoding enc = new UTF8Encoding(utf8Marker);
            charCount = Math.Min(charCount, byteCount);
            int reqBytes = enc.GetByteCount(chars, charCount);
            while (reqBytes > byteCount)
            {
                charCount--;
                reqBytes = enc.GetByteCount(chars, charCount);
            }
            return enc.GetBytes(chars, charCount, buf, reqBytes);
        }

        #endregion
        #region WriteUtf16

        /// <summary>
        /// Same fitting loop for UTF-16: charCount is capped at byteCount / 2, reduced until the
        /// encoding fits, and the bytes are written at byteIndex in buf. littleEndian is inverted
        /// into UnicodeEncoding's bigEndian argument. charIndex and the incoming charCount must lie
        /// inside s, because ToCharArray copies that range before the cap applies.
        /// </summary>
        public static int WriteUtf16(
            string s, int charIndex, ref int charCount, byte[] buf,
            int byteIndex, int byteCount, bool utf16Marker, bool littleEndian)
        {
            if (s == null) return 0;

            UnicodeEncoding enc = new UnicodeEncoding(!littleEndian, utf16Marker);
            char[] chars = s.ToCharArray(charIndex, charCount);

            charCount = Math.Min(charCount, byteCount / 2);
            int reqBytes = enc.GetByteCount(chars, 0, charCount);
            while (reqBytes > byteCount)
            {
                charCount--;
                reqBytes = enc.GetByteCount(chars, 0, charCount);
            }
            return enc.GetBytes(chars, 0, charCount, buf, byteIndex);
        }

        #endregion
        #region Color Conversion

        /// <summary>
        /// Two uppercase hex digits per component in alpha, red, green, blue order, so opaque red
        /// is "FFFF0000".
        /// </summary>
        public static string ToHexArgb(this Color c)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
        }

        public static string ToHexRgb(this Color c)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
        }

        /// <summary>
        /// Accepts RRGGBB or AARRGGBB, each optionally preceded by one character of any kind, which
        /// is skipped: lengths 7 and 9 start reading at index 1. Without an alpha pair, alpha is
        /// 255. Example: "#FF8000" gives red 255, green 128, blue 0. Non-hex digits make
        /// Convert.ToByte throw FormatException.
        /// </summary>
        public static Color DecodeHexColor(this string s)
        {
            if (s == null || s.Length < 6 || s.Length > 9)
            {
                throw new ArgumentException(
                    "Expected 6 or 8 character " +
                    "hexadecimal string plus optional leading character.");
            }

            int i = s.Length == 7 || s.Length == 9 ? 1 : 0;
            byte alpha = 255;
            byte red = 0;
            byte green = 0;
            byte blue = 0;

            if (s.Length > 7)
            {
                alpha = Convert.ToByte(s.Substring(i, 2), 16);
                i += 2;
            }

            red = Convert.ToByte(s.Substring(i, 2), 16);
            green = Convert.ToByte(s.Substring(i + 2, 2), 16);
            blue = Convert.ToByte(s.Substring(i + 4, 2), 16);

            return Color.FromArgb(alpha, red, green, blue);
        }

        #endregion
        #endregion
        #region AutoRename

        /// <summary>
        ///     Given a string, check if it's acceptable via a test function;
        ///     if the string is not acceptable, a suffix number is appended 
        ///     and incremented until a valid variation is found.  It is advised
        ///     that you use the <paramref name="startPos"/> parameter to skip 
        ///     passed a prefix that you don't want to alter.
        /// </summary>
        public static bool AutoRename(
            ref string name, ref int suffix, string fmt,
            Predicate<string> accept, int startPos = 0)
        {
            // The untrimmed name. Every return reports whether the final name differs from it, so
            // a name changed only by trimming still gives true.
            string o_name = name;

            name = name.Trim();
            if (accept(name)) return name != o_name;

            // Numbering starts at 2 at the lowest; a larger suffix passed in is kept.
            suffix = Math.Max(suffix, 2);

            bool def = fmt == null;

            string prefix;
            // With the default format, a name already ending in "(n)" is renumbered in place;
            // paren is the index just after the last '(' and must lie past startPos + 1. Example:
            // "Item (3)" keeps the prefix "Item (" and tries "Item (4)", "Item (5)" and so on,
            // starting no lower than the given suffix. If the text between the parentheses is not
            // an int, int.Parse throws and the general path below is used.
            int paren = name.LastIndexOf("(") + 1;
            if (def && name.EndsWith(")") && paren > startPos + 1)
            {
                try
                {
                    prefix = name.Slice(0, paren);
                    suffix = Math.Max(suffix, int.Parse(name.Slice(paren, -1)) + 1);
                    do
                    {
                        name = "{0}{1})".With(prefix, suffix++);
                    } while (!accept(name));

                    // suffix has moved one past the accepted number; stepping back leaves the
                    // number actually used.
                    suffix--;
                    return name != o_name;
                }
                catch { }
            }

            prefix = name;

            // The default format gets up to 1000 tries, and a caller's format gets 11 - suffix
            // tries, e.g. 9 (numbers 2 to 10) when suffix starts at 2. There is always at least
            // one try, since the loop tests afterwards. "{0} ({1})" has no "{}", so With hands it
            // to string.Format.
            int limit = def ? 1000 : 11 - suffix;
            if (def) fmt = "{0} ({1})";
            do
            {
                name = fmt.With(prefix, suffix++);
                if (accept(name))
                {
                    suffix--;
                    return name != o_name;
                }
            } while (--limit > 0);

            // Out of tries: suffix is rounded down to a multiple of ten, and every tenth number
            // from the next one on is tried. For example, 11 becomes 10, then 20, 30 and so on,
            // until accept agrees.
            suffix -= suffix % 10;
            do suffix += 10;
            while (!accept(name = fmt.With(prefix, suffix)));
            return name != o_name;
        }

        #endregion
        #region StringBuilderTrimming

        /// <summary>
        /// Removes trailing char.IsWhiteSpace characters in place and returns the same builder; an
        /// all-whitespace builder ends up empty.
        /// </summary>
        public static StringBuilder TrimEnd(this StringBuilder sb)
        {
            int pos = sb.Length - 1;
            while (pos > -1 && char.IsWhiteSpace(sb[pos])) pos--;
            pos++;
            return sb.Remove(pos, sb.Length - pos);
        }

        /// <summary>
        /// Removes one trailing copy of text when the builder ends with it, and returns the same
        /// builder. The formatting methods use this to drop the separator after their last entry.
        /// Null text, or a builder shorter than text, is left alone, and empty text removes
        /// nothing.
        /// </summary>
        public static StringBuilder TrimEnd(this StringBuilder sb, string text)
        {
            if (text == null || sb.Length < text.Length) return sb;

            for (int i = 1; i <= text.Length; i++)
                if (sb[sb.Length - i] != text[text.Length - i]) return sb;

            return sb.Remove(sb.Length - text.Length, text.Length);
        }

        /// <summary>
        /// Removes at most one trailing ',' in place.
        /// </summary>
        public static StringBuilder TrimEndComma(this StringBuilder sb)
        {
            int x = sb.Length - 1;
            if (x >= 0 && sb[x] == ',') sb.Remove(x, 1);
            return sb;
        }

        #endregion
        #region AppendRange

        public static StringBuilder AppendSlice(this StringBuilder sb, string text, int stop)
        {
            return AppendSlice(sb, text, 0, stop);
        }

        /// <summary>
        /// Appends text[start..stop) with Python-style negative indexes. On "abcdef", start -3
        /// becomes 3 and a null stop means the end, giving "def". After that adjustment, start is
        /// clamped by 0 and length - 1, and the stop by start and length, before Append.
        /// </summary>
        public static StringBuilder AppendSlice(this StringBuilder sb, string text, int start, int? stop)
        {
            int length = text == null ? 0 : text.Length;
            if (start < 0) start += length;
            int _stop = stop ?? length;
            if (_stop < 0) _stop += length;

            start = start.Clamp(0, length - 1);
            _stop = _stop.Clamp(start, length);

            return sb.Append(text, start, _stop - start);
        }


        #endregion
        #region GetWildcardMatcher

        /// <summary>
        /// Turns a pattern with '*' (any run, including an empty one) and '?' (one character) into
        /// an anchored Regex. Everything else is escaped first, so "*.txt" becomes ^.*\.txt$, which
        /// matches "a.txt" but not "a.txt.bak". Singleline lets '.' match newlines too.
        /// </summary>
        public static Regex GetWildcardMatcher(
            string pattern, bool caseSensitive, bool compiled)
        {
            RegexOptions options = RegexOptions.Singleline;

            if (!caseSensitive) options |= RegexOptions.IgnoreCase;
            if (compiled) options |= RegexOptions.Compiled;

            return new Regex(
                '^' +
                Regex.Escape(pattern).
                    Replace(@"\*", ".*").
                    Replace(@"\?", ".") +
                '$', options);
        }

        #endregion
        #region IsWildcardMatch

        /// <summary>
        /// Builds a new, non-compiled matcher on each call. Matching ignores case unless
        /// caseSensitive is set.
        /// </summary>
        public static bool IsWildcardMatch(
            this string s, string pattern, bool caseSensitive = false)
        {
            bool compiled = false;
            return GetWildcardMatcher(pattern, caseSensitive, compiled ).
                IsMatch(s);
        }

        #endregion
        #region Navigation

        #region class CharGroupNavigator
        /// <summary>
        /// Finds the end of one bracketed or quoted group that starts at pos. Bracket pairs start
        /// in Avail; opening one hands it (ExtractAt) to the end of Seen with a depth count, and
        /// when the depth of the top pair falls to 0, Seen.Pop() returns it to Avail. Only the top
        /// of Seen can be deepened or closed, so a kind already in Seen but not on top is neither
        /// reopened nor closed until it is on top again. Quoted text is jumped over, so brackets
        /// inside quotes do not count.
        /// </summary>
        private class CharGroupNavigator
        {
            string text;
            int pos, end;
            List<CharPair> Avail = new List<CharPair>();
            List<CharPair> Seen = new List<CharPair>();
            string quotes;

            private CharPair Top
            {
                get { return Seen[Seen.Count - 1]; }
            }

            public CharGroupNavigator(
                string s, int start, int stop, string scopeChars, string quoteChars)
            {
                // A null string leaves text null and end 0, so SkipAll returns -1 without reading
                // it.
                if (s == null) return;

                // Negative start and stop count from the end. Both are clamped to the string, so
                // int.MaxValue as stop means its end.
                pos = Math.Max(start < 0 ? start + s.Length : start, 0);
                end = Math.Min(stop < 0 ? stop + s.Length : stop, s.Length);

                text = s;

                quotes = quoteChars ?? "";

                // scopeChars lists pairs as left, right, left, right, so "()[]{}" makes three
                // pairs.
                if (scopeChars == null) { scopeChars = ""; }
                else if (scopeChars.Length % 2 != 0)
                {
                    throw new ArgumentException(
                        "The list of scope characters must be a list of matched pairs.");
                }

                for (int i = 0; i < scopeChars.Length; i += 2)
                {
                    Avail.Add(new CharPair
                    {
                        Left = scopeChars[i],
                        Right = scopeChars[i + 1]
                    });
                }

                if (Avail.Count == 0 && quotes.Length == 0)
                    throw new ArgumentException("No grouping characters provided.");
            }

            /// <summary>
            /// At a quote character, moves pos to the matching closing quote before end, or to end
            /// when there is none, and reports true.
            /// </summary>
            private bool Quote()
            {
                for (int i = 0; i < quotes.Length; i++)
                {
                    if (text[pos] == quotes[i])
                    {
                        pos++;
                        pos = text.IndexOf(quotes[i], pos, end - pos);
                        if (pos == -1) pos = end;
                        return true;
                    }
                }
                return false;
            }

            private bool InitScope()
            {
                for (int i = 0; i < Avail.Count; i++)
                {
                    if (text[pos] == Avail[i].Left)
                    {
                        Seen.Add(Avail.ExtractAt(i).Open());
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// A second opening of the top pair raises its depth; any other opening character must
            /// come from Avail.
            /// </summary>
            private bool OpenScope()
            {
                if (text[pos] == Top.Left)
                {
                    Top.Open();
                    return true;
                }
                return InitScope();
            }

            private bool CloseScope()
            {
                if (text[pos] == Top.Right)
                {
                    if (Top.Close() == 0)
                        Avail.Add(Seen.Pop());
                    return true;
                }
                return false;
            }

            private class CharPair
            {
                public char Left;
                public char Right;
                public int State;

                public CharPair Open()
                {
                    State++;
                    return this;
                }

                public int Close()
                {
                    return --State;
                }
            }

            /// <summary>
            /// Returns the index just after the group that starts at pos, or -1. The first
            /// character must be a quote or an opening bracket, and fewer than two characters
            /// before end always give -1. Example: "(a[b]c) d" from 0 opens '(' and then '[',
            /// closes ']' at 4 and ')' at 6, and returns 7. An unclosed group returns -1.
            /// </summary>
            public int SkipAll()
            {
                if (end <= pos + 1) return -1;

                if (Quote())
                {
                    return pos == end ? -1 : pos + 1;
                }
                else if (!InitScope()) return -1;

                while (++pos < end)
                {
                    // Closing is checked before opening at each character. Once Seen is empty, the
                    // outermost group has closed.
                    if (CloseScope() || OpenScope() || Quote())
                    {
                        if (Seen.Count == 0) return pos + 1;
                    }
                }

                return -1;
            }
        }
        #endregion
        #region SkipGroups

        /// <summary>
        /// Returns the index just after the group starting at pos, or -1 when there is no complete
        /// group there. By default the groups are round, square or curly brackets and single or
        /// double quotes.
        /// </summary>
        public static int SkipGroup(
            this string text, int pos = 0, int end = int.MaxValue,
            string scopeChars = "()[]{}", string quoteChars = "'\"")
        {
            return new CharGroupNavigator(
                text, pos, end, scopeChars, quoteChars).SkipAll();
        }

        #endregion
        #endregion
    }

    #region _Defs

    #region enum CharType
    /// <summary>
    /// Categories returned by GetCharType and recorded by SplitByType. Unknown is SplitByType's
    /// start value, and Null and NonPrinting are not produced by the methods here.
    /// </summary>
    public enum CharType
    {
        Unknown,
        Null,
        Letter,
        Digit,
        Whitespace,
        Symbol,
        Control,
        NonPrinting,
        Other
    }
    #endregion
    #endregion
}
