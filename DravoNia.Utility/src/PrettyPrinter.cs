/*
 * Turns arbitrary objects into indented, human-readable text for diagnostics. Write picks a
 * rendering by runtime type and sends collections through WriteContents. When ExpandState is set,
 * other objects go through FormatState and FormatMembers, which call back into Format for each
 * member value, so nesting recurses. Indentation, the collection header, item limits and depth
 * limits come from public static settings that SettingsScope swaps in and restores around a using
 * block. A thread-static list of objects being formatted stops reflection cycles, and the
 * remaining methods are standalone formatters for durations, stopwatch ticks, transactions, window
 * messages, date pairs, bit arrays and a condensed call stack.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Transactions;
using System.Windows.Forms;

namespace DravoNia.Utility {
  public static class PrettyPrinter {

    /// <summary>
    /// WriteContents prints a single "..." line instead of a collection's items once the item
    /// indent level would exceed this value.
    /// </summary>
    public static int MaxIndent = 7;
    /// <summary>
    /// Repeated once per indent level by Indent, so level 2 with the default gives an 8-space
    /// prefix.
    /// </summary>
    public static string IndentString = "    "; // 4 spaces
    /// <summary>
    /// The first item is written before the counting loop, so with 1024 exactly 1024 items print
    /// and a 1025th item produces the closing "..." line instead.
    /// </summary>
    public static int MaxCount = 1024; // after 1024 items, it ends
    /// <summary>
    /// When true, objects without a dedicated branch in Write (DateTime excepted) are dumped member
    /// by member through FormatState instead of ToString.
    /// </summary>
    public static bool ExpandState = false;
    /// <summary>
    /// Controls the line above a collection's items: null writes the runtime type and item count,
    /// other text writes that text, and the empty string writes no header and leaves the items at
    /// the caller's indent.
    /// </summary>
    public static string ContentHeader = null;

    // use to create temporary settings in a using() statement.
    public class SettingsScope : IDisposable {
      /// <summary>
      /// Values the five statics had at construction; Dispose writes them back, so nested scopes
      /// must be disposed innermost first to unwind correctly. The settings are plain statics, so
      /// every thread sees a scope's values until it is disposed.
      /// </summary>
      public int AmbientMaxIndent;
      public string AmbientIndentString;
      public string AmbientContentHeader;
      public int AmbientMaxCount;
      public bool AmbientExpandState;

      /// <summary>
      /// Snapshots the current settings without changing them, so direct assignments to the statics
      /// inside the using block are undone on Dispose.
      /// </summary>
      public SettingsScope() : this(MaxIndent, IndentString, ContentHeader, MaxCount, ExpandState) { }
      public SettingsScope(int newMaxIndent, string newIndentString, string newContentHeader) : 
        this(newMaxIndent, newIndentString, newContentHeader, MaxCount, ExpandState) { }
      /// <summary>
      /// Saving must come before overwriting, or Dispose would restore the new values rather than
      /// the old ones.
      /// </summary>
      public SettingsScope(int newMaxIndent, string newIndentString, string newContentHeader, int newMaxCount, bool newExpandState) {
        AmbientMaxIndent = MaxIndent;
        AmbientIndentString = IndentString;
        AmbientContentHeader = ContentHeader;
        AmbientMaxCount = MaxCount;
        AmbientExpandState = ExpandState;
        MaxIndent = newMaxIndent;
        IndentString = newIndentString;
        ContentHeader = newContentHeader;
        MaxCount = newMaxCount;
        ExpandState = newExpandState;
      }

      public void Dispose() {
        MaxIndent = AmbientMaxIndent;
        IndentString = AmbientIndentString;
        ContentHeader = AmbientContentHeader;
        MaxCount = AmbientMaxCount;
        ExpandState = AmbientExpandState;
      }
    }

    /// <summary>
    /// Placeholders: one for null values, one for a member that refers back to an object already
    /// being formatted.
    /// </summary>
    public const string NullString = "<NULL>";
    public const string SelfString = "<SELF>";

    // objects whose members are being formatted on this thread, outermost first.
    [ThreadStatic] static List<object> formatting;

    /// <summary>
    /// Entry points return the writer they were given so calls can be chained; the WriteLine forms
    /// end a single-line rendering with a newline, and the Write forms leave the line open.
    /// </summary>
    public static TextWriter WriteLine(object data, TextWriter writer) {
      Write(data, 0, writer, true);
      return writer;
    }
    public static TextWriter WriteLine(object data, int indent, TextWriter writer) {
      Write(data, indent, writer, true);
      return writer;
    }
    public static TextWriter Write(object data, TextWriter writer) {
      Write(data, 0, writer, false);
      return writer;
    }
    public static TextWriter Write(object data, int indent, TextWriter writer) {
      Write(data, indent, writer, false);
      return writer;
    }

    /// <summary>
    /// Branch order matters: string is tested before IEnumerable so text is not listed character by
    /// character, and the ExpandState branch follows every specialised type. Exceptions,
    /// DictionaryEntry and collections always end with a newline whatever endline says.
    /// </summary>
    static void Write(object data, int indent, TextWriter writer, bool endline) {

      if (data == null) {
        Indent(NullString, indent, writer);
        if (endline) writer.Write('\n');

      } else if (data is string) {
        Indent(FormatChars((string)data), indent, writer);
        if (endline) writer.Write('\n');

      } else if (data is Exception) {
        // The exception's ToString is followed, when its Data dictionary is non-empty, by that
        // dictionary listed as a collection at the same level.
        Indent(data.ToString(), indent, writer);
        writer.Write('\n');
        IDictionary dict = ((Exception)data).Data; //get exception-information
        if (dict != null && dict.Count > 0) {
          WriteLine(dict, indent, writer); //debug the info-dictionary
        }
      } else if (data is Message) {
        Indent(FormatWm((Message)data), indent, writer);
        if (endline) writer.Write('\n');

      } else if (data is BitArray) {
        // Set bit positions come from ToIndices and are handed to StringUtil.FormatRanges with "-"
        // and "," as separators.
        Indent(StringUtil.FormatRanges(((BitArray)data).ToIndices(), "-", ","), indent, writer);
        if (endline) writer.Write('\n');

      } else if (data is Transaction) {
        Indent(FormatTx((Transaction) data), indent, writer);
        if(endline) writer.Write('\n');

      } else if (data is DictionaryEntry) {
        // A DictionaryEntry, such as a Hashtable item, prints Key: and Value: labels with each
        // part nested one level deeper.
        DictionaryEntry entry = (DictionaryEntry)data;
        Indent("Key:", indent, writer);
        writer.Write('\n');
        WriteLine(entry.Key, indent + 1, writer);
        Indent("Value:", indent, writer);
        writer.Write('\n');
        WriteLine(entry.Value, indent + 1, writer);

      } else if (data is IEnumerable) {
        WriteContents((IEnumerable)data, indent, writer);

      } else if (data is Form) {
        Indent(string.Format(@"{0} ""{1}""", data, ((Form)data).Text), indent, writer);
        if (endline) writer.Write('\n');

      } else if (data is Stopwatch) {
        // Stopwatch and TimeSpan values use the compact unit formatters further down.
        Indent(FormatStopwatch(((Stopwatch)data).ElapsedTicks), indent, writer);
        if (endline) writer.Write('\n');

      } else if (data is TimeSpan) {
        Indent(FormatTimeSpan(((TimeSpan)data).Ticks), indent, writer);
        if (endline) writer.Write('\n');

      } else if (ExpandState && !(data is DateTime)) {
        Indent(FormatState(data), indent, writer);
        if (endline) writer.Write('\n');

      } else {
        Indent(data.ToString(), indent, writer);
        if (endline) writer.Write('\n');
      }
    }

    static void WriteContents(IEnumerable data, int indent, TextWriter writer) {

      if (data == null) {
        Indent(NullString, indent, writer);
        return;
      }

      if (ContentHeader != "") {
        if (data is ICollection || data is Array) {
          // Only collections and arrays give a count; other enumerables get just the header. With
          // a null ContentHeader, an int[3] gets the header "System.Int32[] (3 items)".
          int counter = data is ICollection ? ((ICollection)data).Count : ((Array)data).Length;
          // An empty counted collection ends here: a custom header is followed by a lone "." line,
          // and otherwise the type name is followed by "(empty)".
          if (counter == 0) 
            if (ContentHeader != null) {
              Indent(ContentHeader, indent, writer);
              writer.Write('\n');
              Indent(".", indent + 1, writer);
              writer.Write('\n');
              return;
            } else {
              Indent(data.GetType().ToString() + " (empty)", indent, writer);
              writer.Write('\n');
              return;
            }
          if (ContentHeader != null) {
            Indent(ContentHeader, indent, writer);
            writer.Write('\n');
          } else {
            Indent(string.Format("{0} ({1} items)", data.GetType(), counter), indent, writer);
            writer.Write('\n');
          }
      
        } else {
          Indent(ContentHeader ?? data.GetType().ToString(), indent, writer);
          writer.Write('\n');
        }
        // Items sit one level below the header; when ContentHeader is empty this is skipped and
        // items line up with the caller.
        indent++;
     }

      // The depth check comes after the header, so a collection that is too deep still shows its
      // header followed by "...".
      if (indent > MaxIndent) {
        Indent("...", indent, writer);
        writer.Write('\n');
        return;
      }

      IEnumerator enumerator = data.GetEnumerator();

      try {

        // Empty counted collections have already returned unless ContentHeader is empty, so this
        // mostly catches enumerables without a count.
        if (!enumerator.MoveNext()) {
          Indent("<empty>", indent, writer);
          writer.Write('\n');

        } else {

          WriteLine(enumerator.Current, indent, writer);
        }

        // With MaxCount 3, items one to three print: item 2 sees 1, item 3 sees 2, and item 4 sees
        // 3, which is not below the limit and prints "...".
        int first = 1;
        while (enumerator.MoveNext()) {
          if (first >= MaxCount) {
            Indent("...", indent, writer);
            writer.Write('\n');
            break;
          }
          WriteLine(enumerator.Current, indent, writer);
          first++;
        }
      } catch (InvalidOperationException) {
        // Standard collection enumerators throw this when their source changes mid-enumeration;
        // the listing then ends with a note instead of propagating.
        Indent("<enumerator source modified - aborting>", indent, writer);
        writer.Write('\n');
      }
    }


    // indent all lines of s.
    public static TextWriter Indent(string s, int indent, TextWriter writer) {

      if (writer == null)
        throw new ArgumentNullException("writer");

      // Levels of 0 or below write s unchanged.
      if (indent < 1) {
        writer.Write(s);
        return writer;
      }

      string indents = "";
      for(int i = 0; i < indent; i++) indents += IndentString;

      int linebreak = s.IndexOf('\n');

      // Text with no break, or only a trailing one, needs the prefix just once: "a\n" at level 2
      // becomes eight spaces followed by "a\n".
      if (linebreak ==  -1 || linebreak == s.Length - 1) {
        writer.Write(indents);
        writer.Write(s);
        return writer;
      }

      // ReadLine drops line terminators, so breaks are written back between lines and once more at
      // the end when s ended with one. At level 1, "a\nb\n" becomes "    a\n    b\n", and "\r\n"
      // pairs come out as "\n".
      StringReader sr = new StringReader(s);
      string line = sr.ReadLine();

      if (line != null) {
        writer.Write(indents);
        writer.Write(line);
        while ((line = sr.ReadLine()) != null) {
          writer.Write('\n');
          writer.Write(indents);
          writer.Write(line);
        }
        if (s.EndsWith("\n"))
          writer.Write('\n');
      }

      return writer;
    }

    // indent all lines of s.
    public static string Indent(string s, int indent) {
      if (indent < 1)
        return s;
      StringWriter writer = new StringWriter();
      Indent(s, indent, writer);
      return writer.ToString();
    }

    public static string Format(object data) {
      return Format(data, 0);
    }

    /// <summary>
    /// Uses the non-line-ending Write, so single-line values come back without a trailing newline,
    /// while collections and exceptions end with one.
    /// </summary>
    public static string Format(object data, int indent) {
      StringWriter sw = new StringWriter();
      Write(data, indent, sw);
      return sw.ToString();
    }

    // encode unprintable chars
    static string FormatChars(string s) {
      if (s.Length > 1000)
        s = s.Replace('\a', '?');
      return s;
    }

    /// <summary>
    /// Goes straight to WriteContents, so any enumerable is listed item by item, including a
    /// string, whose characters become the items.
    /// </summary>
    public static string FormatContents(IEnumerable data, int indent=0) {
      StringWriter sw = new StringWriter();
      WriteContents(data, indent, sw);
      return sw.ToString();
    }

    public static string FormatState(object obj) {

      if (obj == null)
        return NullString;

      // Types judged simple by TypeUtil.IsSimple return their ToString. Other types get a title
      // line, quoting the name from TypeUtil.GetName when there is one, followed by properties and
      // fields of every visibility aligned on a tab stop of 4.
      if (TypeUtil.IsSimple(obj.GetType()))
        return obj.ToString();

      StringBuilder sb = new StringBuilder();

      string name = TypeUtil.GetName(obj, null);
      if (name != null) {
        sb.AppendFormat("'{0}' ({1})\n", name, obj.GetType());

      } else {
        sb.AppendFormat("{0} object\n", obj.GetType());
      }

      // Members named name in any letter case are left out of both lists; when GetName finds a
      // name, it is already in the title line.
      Predicate<string> notName = member => member.ToUpper() != "NAME";

      sb.Append("--properties--\n");

      FormatMembers(
        obj,
        TypeUtil.GetPropertyValues(obj, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
        notName, 4, sb);

      sb.Append("--fields--\n");

      FormatMembers(
        obj,
        TypeUtil.GetFieldValues(obj, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
        notName, 4, sb);

      return sb.ToString();
    }


    public static string FormatStatics(Type type) {
      return FormatStatics(type, BindingFlags.Default, null, 4);
    }

    public static string FormatStatics(Type type, BindingFlags flags) {
      return FormatStatics(type, flags, null, 4);
    }

    public static string FormatStatics(Type type, BindingFlags flags, Predicate<string> allowMember, int tabStop) {
      if (type == null)
        return NullString;

      // Passing 0 (BindingFlags.Default) selects static members of every visibility.
      if ((flags == 0))
        flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

      StringBuilder sb = new StringBuilder();
      sb.Append(type.ToString()).Append('\n');

      // GetProperty and GetField choose the sections: with neither or both set, properties and
      // fields are listed; with only one set, only that section is listed.
      if ((flags & BindingFlags.GetProperty) != 0 || (flags & BindingFlags.GetField) == 0) {
        sb.Append("--properties--\n");
        FormatMembers(null, TypeUtil.GetPropertyValues(type, flags), allowMember, tabStop, sb);
      }

      if ((flags & BindingFlags.GetField) != 0 || (flags & BindingFlags.GetProperty) == 0) {
        sb.Append("--fields--\n");
        FormatMembers(null, TypeUtil.GetFieldValues(type, flags), allowMember, tabStop, sb);
      }

      return sb.ToString();
    }

    static void FormatMembers(
      object instance, Dictionary<string, object> members, 
      Predicate<string> allow, int tabStop, 
      StringBuilder sb) {

      // Created lazily per thread. Each call pushes its instance before formatting a value and
      // pops it in finally, so the list holds the chain of objects currently being expanded, even
      // if formatting a member throws.
      List<object> active = formatting ?? (formatting = new List<object>());

      foreach (KeyValuePair<string, object> kvp in members) {

        if (allow != null && !allow(kvp.Key))
          continue;

        sb.Append(kvp.Key).Append(": ");

        // Remains the placeholder unless the value is neither the instance nor an object already
        // on the chain; null values always go through Format and come back as <NULL>.
        string vs = SelfString;

        // A member whose value equals the object itself, or an object still being formatted
        // further out, prints as <SELF>, which avoids infinite recursion through cycles.
        if (kvp.Value == null || !kvp.Value.Equals(instance) && !active.Contains(kvp.Value)) {
          active.Add(instance);
          try {
            vs = Format(kvp.Value);
          } finally {
            active.RemoveAt(active.Count - 1);
          }
        }

        int linebreak = vs.IndexOf('\n');

        if (linebreak == -1) {   // single-line

          // Pads "key: " out to the next multiple of tabStop. Key "Count" gives 5+2=7 and rest 3,
          // so one space is added and the value starts at column 8; a two-letter key gives rest 0
          // and no padding.
          int rest = (kvp.Key.Length + 2) % tabStop;

          if (rest != 0)
            sb.Append(' ', tabStop - rest);

          sb.Append(vs).Append('\n');

        } else if (linebreak == vs.Length - 1) {  // single-line with break at end

          int rest = (kvp.Key.Length + 2) % tabStop;

          if (rest != 0) 
            sb.Append(' ', tabStop - rest);

          // The value's own trailing newline ends the entry.
          sb.Append(vs);

        } else {                  // indent it.
          // Multi-line values start on a fresh line with every line indented by one IndentString.
          sb.Append('\n').Append(PrettyPrinter.Indent(vs, 1));
        }
      }
    }

    /// <summary>
    /// Character i reflects bit i, so true,false,true gives "101"; a null array gives the text
    /// "null".
    /// </summary>
    public static string ToBinaryString(this BitArray arr) {

      if (arr == null)
        return "null";

      char[] bits = new char[arr.Length];

      for (int i = 0; i < arr.Length; i++)
        if (arr[i])
          bits[i] = '1';
        else
          bits[i] = '0';

      return new string(bits);
    }

    /// <summary>
    /// Set positions in ascending order: true,false,true gives [0, 2]. A null array gives an empty
    /// list.
    /// </summary>
    public static List<int> ToIndices(this BitArray arr) {

      if (arr == null)
        return new List<int>();

      List<int> indices = new List<int>();
      for (int i = 0; i < arr.Length; i++)
        if (arr[i])
          indices.Add(i);

      return indices;
    }

    /// <summary>
    /// Reads bytes 12 to 15 of the 16-byte ToByteArray result as an int, in the platform's byte
    /// order.
    /// </summary>
    public static int GetLast32(this Guid uid) {
      byte[] bytes = uid.ToByteArray();
      return BitConverter.ToInt32(bytes, 12);
    }

    /// <summary>
    /// Reads bytes 14 and 15 as a short, in the platform's byte order.
    /// </summary>
    public static short GetLast16(this Guid uid) {
      byte[] bytes = uid.ToByteArray();
      return BitConverter.ToInt16(bytes, 14);
    }

    public static string FormatTx(System.Transactions.Transaction tx) {

      if (tx == null)
        return "null";

      TransactionInformation ti = tx.TransactionInformation;
      
      // Doubled braces are literal, so the identifiers appear as L{...} and D{...}, and an empty
      // distributed identifier prints as 0.
      return string.Format("{0:yy-MM-dd HH:mm:ss} L{{{1}}} D{{{2}}} {3}", 
        ti.CreationTime,
        ti.LocalIdentifier,
        ti.DistributedIdentifier == Guid.Empty ? "0" : ti.DistributedIdentifier.ToString(),
        ti.Status
      );
    }

    //Windows.Forms.Message.ToString() misses out WParam and LParam. 
    //This assumes a standard MSWindows message.
    public static string FormatWm(Message m) {

      // wParam and lParam in hex, appended to most of the results below.
      string wh = string.Format("[w=0x{0:X} l=0x{1:X}]", m.WParam.ToInt64(), m.LParam.ToInt64());
      Native.WM wm = (Native.WM)(uint)m.Msg;

      // SYSCOMMAND is named by its wParam command when Native.SC defines it.
      switch (wm) {
        case Native.WM.SYSCOMMAND:
          Native.SC sc = (Native.SC)(uint)m.WParam.ToInt32();
          if (!Enum.IsDefined(typeof(Native.SC), sc))
            return string.Format("SYSCOMMAND = 0x{0:X} {1}", m.WParam.ToInt64(), m.WParam.ToInt64());
          return string.Format("SYSCOMMAND = {0}", sc);
      }

      // For numbers Native.WM does not define, values up to 0x400 use Message.ToString. Larger
      // ones split into the low 12 bits and the remainder, and each part is named if defined:
      // 0x2111 splits into 0x111 and 0x2000 and, with both defined, prints "0x2111 8465 [w=...
      // l=...] BASE+LOW" using the enum names.
      if (!Enum.IsDefined(typeof(Native.WM), (uint)m.Msg)) {
        if (m.Msg < 0x400 + 1) {
          return m.ToString();
        }
        int lo = m.Msg & 0xFFF;
        if (Enum.IsDefined(typeof(Native.WM), (uint)lo)) {
          if (Enum.IsDefined(typeof(Native.WM), (uint)(m.Msg - lo))) {
            return string.Format("0x{2:X2} {3,3} {4} {0}+{1}", (Native.WM)(uint)(m.Msg - lo), (Native.WM)(uint)lo, m.Msg, m.Msg, wh);
          }
          return string.Format("0x{0:X2} {1,3} {2}", m.Msg, m.Msg, wh);
        }
        if (Enum.IsDefined(typeof(Native.WM), (uint)(m.Msg - lo))) {
          return string.Format("0x{2:X2} {3,3} {4} {0}+0x{1:X}", (Native.WM)(uint)(m.Msg - lo), lo, m.Msg, m.Msg, wh); 
        }
        return string.Format("0x{0:X2} {1,3} {2}", m.Msg, m.Msg, wh);
      }

      // Defined messages print hex, decimal padded to width 3, the parameters, then the name.
      return string.Format("0x{1:X2} {2,3} {3} {0}", wm, m.Msg, m.Msg, wh);
    }

    public static string FormatTimeSpan(long ticks) {
      long abs = Math.Abs(ticks);

      // The unit follows the magnitude and the sign is kept. Math.Round on decimal rounds halves
      // to even, so 5,000 ticks gives "500µs" and 25,000,000 ticks (2.5 s) gives "2s".
      if (abs < TimeSpan.TicksPerMillisecond) {
        return string.Format("{0}µs", Math.Round((decimal)(ticks * 1000) / TimeSpan.TicksPerMillisecond));
      }

      if (abs < TimeSpan.TicksPerSecond) {
        return string.Format("{0}ms", Math.Round((decimal)ticks / TimeSpan.TicksPerMillisecond));
      }

      if (abs < TimeSpan.TicksPerHour) {
        return string.Format("{0}s", Math.Round((decimal)ticks / TimeSpan.TicksPerSecond));
      }

      // From one hour upward, TimeSpan parts are used and only the leading part keeps a minus
      // sign; 1.5 hours gives "01:30", and 26 hours gives "1.02:00".
      TimeSpan ts = TimeSpan.FromTicks(ticks);
      if (abs < TimeSpan.TicksPerDay) {
        return string.Format("{0:00}:{1:00}", ts.Hours, Math.Abs(ts.Minutes));
      }

      return string.Format("{0}.{1:00}:{2:00}", ts.Days, Math.Abs(ts.Hours), Math.Abs(ts.Minutes));
    }

    /// <summary>
    /// Always whole milliseconds, rounded half to even: 15,000 ticks gives "2 ms".
    /// </summary>
    public static string FormatTimeSpanInMilliseconds(long ticks) {
      return string.Format("{0} ms", Math.Round((decimal)ticks / (TimeSpan.TicksPerMillisecond)));
    }

    /// <summary>
    /// The same scheme for Stopwatch ticks at Stopwatch.Frequency per second. At a frequency of
    /// 10,000,000, 5,000 ticks is "500µs", 15,000,000 is "1.5s", and 5,400 seconds' worth is
    /// "01:30" (whole hours, then minutes rounded from the remainder).
    /// </summary>
    public static string FormatStopwatch(long hpTicks) {
      long abs = Math.Abs(hpTicks);

      if (abs < Stopwatch.Frequency / 1000) {
        return string.Format("{0}µs", Math.Round((decimal)(hpTicks * 1000 * 1000) / Stopwatch.Frequency));
      }

      if (abs < Stopwatch.Frequency) {
        return string.Format("{0}ms", Math.Round((decimal)(hpTicks * 1000) / Stopwatch.Frequency));
      }

      if (abs < Stopwatch.Frequency * 3600) {
        return string.Format("{0:0.##}s", (decimal)hpTicks / Stopwatch.Frequency);
      }

      long hs = hpTicks / (Stopwatch.Frequency * 3600);
      return string.Format("{0:00}:{1:00}", hs, Math.Abs(Math.Round((decimal)(hpTicks - hs * Stopwatch.Frequency * 3600) / (decimal)(Stopwatch.Frequency * 60))));
    }

    public static string FormatDuration(TimeSpan span) {
      return FormatTimeSpan(span.Ticks);
    }
    
    public static string FormatElapsed(Stopwatch timer) {
      return FormatStopwatch(timer.ElapsedTicks);
    }

    /// <summary>
    /// Shows both times at the coarsest granularity that tells them apart: yyyy for different
    /// years, MM/dd for different days, HH:mm:ss for different seconds, and HH:mm:ss.fff when equal
    /// to the second. MIN or MAX ends the comparison and leaves the other value in the full time
    /// format.
    /// </summary>
    public static void FormatMinDistinct(DateTime a, DateTime b, out string astr, out string bstr) {
      astr = a == DateTime.MinValue ? "MIN" : a == DateTime.MaxValue ? "MAX" : a.ToString("HH:mm:ss.fff");
      bstr = b == DateTime.MinValue ? "MIN" : b == DateTime.MaxValue ? "MAX" : b.ToString("HH:mm:ss.fff");

      // Only MIN or MAX can start with M, since the time formats begin with digits.
      if (astr.StartsWith("M") || bstr.StartsWith("M"))
        return;

      if (a.Year != b.Year) {
        astr = a.ToString("yyyy");
        bstr = b.ToString("yyyy");
        return;
      }

      if (a.Month != b.Month || a.Day != b.Day) {
        astr = a.ToString("MM/dd");
        bstr = b.ToString("MM/dd");
        return;
      }

      if (a.Hour != b.Hour || a.Minute != b.Minute || a.Second != b.Second) {
        astr = a.ToString("HH:mm:ss");
        bstr = b.ToString("HH:mm:ss");
        return;
      }
    }

    /// <summary>
    /// Trims the indent off the stackframes
    /// <param name="lineNumbers">If specified, adds the (filename:line-nr) after 
    /// every method</param>
    /// </summary>
    public static string FormatStackMethodNamesWinFiltered(bool lineNumbers=false) {
      // Stops at the first frame named DebuggableCallback or starting with Call or Invoke, drops
      // names beginning with a digit, folds runs of names containing Layout or Bounds, and
      // collapses repeats of OnSizeChanged and WndProc.
      Fun<bool, string> isCallingDebug = n => n == "DebuggableCallback" || n.StartsWith("Call") || n.StartsWith("Invoke");
      Fun<bool, string> isIinnerMethod = n => char.IsNumber(n, 0);
      string[] skipMatchers = new[] { "Layout", "Bounds" };
      return FormatStackMethodNames(isCallingDebug, null, isIinnerMethod, skipMatchers, new[] { "OnSizeChanged", "WndProc" }, lineNumbers);
    }

    /// <summary>
    /// Lists callers up to, but not including, the nearest frame named Dispatch.
    /// </summary>
    public static string FormatStackMethodNamesOpFiltered(bool lineNumbers = false) {
      Fun<bool, string> startAfter = n => n == "Dispatch";
      return FormatStackMethodNames(startAfter, null, null, null, null, lineNumbers);
    }

    /// <summary>
    /// Small algorithms operating string buffer.
    /// </summary>
    public static string FormatStackMethodNames(Fun<bool, string> startAfter = null, Fun<bool, string> stopBefore=null, 
      Fun<bool, string> skip=null, string[] matchers=null, string[] crunchers=null, bool lineNumbers=false) {

      // Frames run innermost to outermost and each kept name is inserted at the front, so frames
      // Inner, Middle, Outer give "Outer > Middle > Inner". The flag requests the file information
      // that line numbers need.
      StackFrame[] frames = new StackTrace(lineNumbers).GetFrames();
      StringBuilder sb = new StringBuilder();

      // Missing filters become never-matching delegates and missing lists become empty arrays, so
      // nothing below needs null checks.
      if (startAfter == null) startAfter = n => false;
      if (stopBefore == null) stopBefore = n => false;
      if (skip == null) skip = n => false;

      if (matchers == null) matchers = new string[0];
      if (crunchers == null) crunchers = new string[0];

      string last = null;     // all fully-qualified method names are unique so no methods repeated
      // matchrun counts consecutive matcher frames. For each cruncher, crunchlev counts its
      // occurrences, crunchlen is the length of text at the front of sb since its first entry, and
      // crunched counts other entries written since then.
      int matchrun = 0;
      int[] crunchlen = new int[crunchers.Length];
      int[] crunchlev = new int[crunchers.Length];
      int[] crunched = new int[crunchers.Length];

      // convenience for skipping already some names
      Fun<bool, string> _crunch = delegate(string name) {

        // The first name in a consecutive run that contains a matcher is inserted, the second
        // inserts "..." right after that entry's leading " > ", and later ones add nothing, so the
        // run shows as one "...Name" entry. A non-matching name resets the run.
        for (int i = 0; i < matchers.Length; i++)

          if (name.Contains(matchers[i])) {

            int newlen = 0;

            if (matchrun++ > 0) {
              if (matchrun == 2) {
                sb.Insert(3, "...");
                newlen = 3;
              }
            } else {
              sb.Insert(0, " > " + name);
              newlen = name.Length + 3;
            }

            last = name;

            // Inserted text also extends every active cruncher's tracked region.
            for (int cn = 0; cn < crunchers.Length; cn++)
              if (crunchlev[cn] > 0) {
                crunchlen[cn] += newlen;
                crunched[cn]++;
              }

            return true;
          }

        matchrun = 0;
        return false;
      };

      // For a name equal to a cruncher, the first occurrence is inserted normally. Each later one
      // removes crunchlen characters and writes one "Name ×count +folded" entry: with frames
      // WndProc, A, B, WndProc, sb reaches " > B > A > WndProc", and those 18 characters become "
      // > WndProc ×2 +2".
      Fun<bool, string> _cruncher_start = delegate(string name) {

        // is there a cruncher for this?
        for (int i = 0; i < crunchers.Length; i++)

          if (name == crunchers[i]) {
          
            crunchlev[i]++;

            if (crunchlev[i] == 1) {
              sb.Insert(0, " > " + name);

            } else {
              sb.Remove(0, crunchlen[i]);

              //remove all those we just covered
              for (int n = 0; n < crunchers.Length; n++) {
                // Other crunchers whose regions reach past the removed text shrink by its length;
                // those lying wholly inside it are reset, since their entries are gone.
                if (n == i)
                  continue;
                if (crunchlen[n] > crunchlen[i])
                  crunchlen[n] -= crunchlen[i];
                else
                  crunchlen[n] = crunchlev[n] = crunched[n] = 0;
              }
              crunchlen[i] = 0;
              name = string.Format("{0} ×{1} +{2}", crunchers[i], crunchlev[i], crunched[i]);
              sb.Insert(0, " > " + name);
            }

            // The new entry restarts this cruncher's region and is added to each other active
            // cruncher as one more folded entry.
            crunchlen[i] += name.Length + 3;
            for (int n = 0; n < crunchers.Length; n++)
              if (n != i && crunchlev[n] > 0) {
                crunchlen[n] += name.Length + 3;
                crunched[n]++;
              }

            matchrun = 0;
            last = crunchers[i];

            return true;
          }

          return false;
      };

      // Frame 0 is this method; later frames whose names contain FormatStack are the filtered
      // wrappers and are skipped as well.
      int index = 1;

      // skip own invocation
      while (index < frames.Length && frames[index].GetMethod().Name.Contains("FormatStack"))
        index++;

      for ( ; index < frames.Length; index++) {

        string name = frames[index].GetMethod().Name;

        // remove namespace and type
        int lio = name.LastIndexOf('.');
        // An explicit interface implementation such as System.IDisposable.Dispose becomes Dispose.
        if (lio != -1) name = name.Substring(lio+1);

        // A name equal to the previous entry, as in direct recursion, is shown once.
        if (name != last) {

          // Crunchers, then matchers, then skip get first refusal. Because _crunch runs before
          // skip, a skipped name still ends a matcher run.
          if (name.Length > 0 && !_cruncher_start(name) && !_crunch(name) && !skip(name)) {

            // Everything collected so far is discarded, so this frame becomes the innermost entry
            // shown.
            if (stopBefore(name))
              sb.Clear(); // start over

            // The matching frame and every outer caller are left out.
            if (startAfter(name))
              break;

            if (lineNumbers) {
              // Frames without line information are dropped entirely and do not update last.
              if (frames[index].GetFileLineNumber() == 0)
                continue;
              sb.Insert(0, string.Format(" > {0}({1}:{2})", name, FileUtil.GetBaseName(frames[index].GetFileName()), frames[index].GetFileLineNumber()));
            } else 
              sb.Insert(0, " > " + name);
            last = name;
            for (int i = 0; i < crunchers.Length; i++)
              if (crunchlev[i] > 0) {
                crunchlen[i] += name.Length + 3;
                crunched[i]++;
              }
          }
        }
      }

      if (sb.Length > 2)
        // remove leading > and space
        sb.Remove(0, 3);

      return sb.ToString();
    }
  }
}
