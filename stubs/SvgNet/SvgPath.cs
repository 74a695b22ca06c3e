// Stands in for SvgNet's path data types (SvgPath, PathSeg, SvgPathSegType); see SvgElement.cs.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SvgNet.SvgTypes
{
	public enum SvgPathSegType
	{
		SVG_SEGTYPE_UNKNOWN,
		SVG_SEGTYPE_MOVETO,
		SVG_SEGTYPE_CLOSEPATH,
		SVG_SEGTYPE_LINETO,
		SVG_SEGTYPE_HLINETO,
		SVG_SEGTYPE_VLINETO,
		SVG_SEGTYPE_CURVETO,
		SVG_SEGTYPE_SMOOTHCURVETO,
		SVG_SEGTYPE_BEZIERTO,
		SVG_SEGTYPE_SMOOTHBEZIERTO,
		SVG_SEGTYPE_ARCTO,
	}

	/// <summary>One path command with its numbers as written (relative when Abs is false).</summary>
	public class PathSeg
	{
		public PathSeg(SvgPathSegType type, bool abs, float[] data)
		{
			Type = type;
			Abs = abs;
			Data = data;
		}

		public SvgPathSegType Type { get; private set; }
		public bool Abs { get; private set; }
		public float[] Data { get; private set; }

		public char Char
		{
			get
			{
				string s = "?MZLHVCSQTA";
				char c = s[(int)Type];
				return Abs ? c : char.ToLowerInvariant(c);
			}
		}
	}

	/// <summary>Parsed SVG path data.</summary>
	public class SvgPath
	{
		readonly List<PathSeg> segs = new List<PathSeg>();

		public SvgPath(string s)
		{
			Parse(s ?? "");
		}

		public int Count { get { return segs.Count; } }
		public PathSeg this[int index] { get { return segs[index]; } }

		static int ArgCount(char cmd)
		{
			switch (char.ToUpperInvariant(cmd))
			{
				case 'Z': return 0;
				case 'H': case 'V': return 1;
				case 'M': case 'L': case 'T': return 2;
				case 'S': case 'Q': return 4;
				case 'C': return 6;
				case 'A': return 7;
				default: return -1;
			}
		}

		static SvgPathSegType TypeOf(char cmd)
		{
			int i = "?MZLHVCSQTA".IndexOf(char.ToUpperInvariant(cmd));
			return i < 0 ? SvgPathSegType.SVG_SEGTYPE_UNKNOWN : (SvgPathSegType)i;
		}

		void Parse(string s)
		{
			int pos = 0;
			char cmd = '\0';
			while (true)
			{
				SkipSeparators(s, ref pos);
				if (pos >= s.Length) break;
				char c = s[pos];
				if (char.IsLetter(c))
				{
					if (ArgCount(c) < 0) throw new FormatException("Unknown path command '" + c + "'.");
					cmd = c;
					pos++;
				}
				else if (cmd == '\0')
					throw new FormatException("Path data must start with a command.");

				int n = ArgCount(cmd);
				var data = new float[n];
				for (int i = 0; i < n; i++)
				{
					SkipSeparators(s, ref pos);
					data[i] = ReadNumber(s, ref pos);
				}
				segs.Add(new PathSeg(TypeOf(cmd), char.IsUpper(cmd), data));
				if (n == 0) cmd = '\0';
				// Further coordinate pairs after a moveto are linetos.
				else if (cmd == 'M') cmd = 'L';
				else if (cmd == 'm') cmd = 'l';
			}
		}

		static void SkipSeparators(string s, ref int pos)
		{
			while (pos < s.Length && (char.IsWhiteSpace(s[pos]) || s[pos] == ',')) pos++;
		}

		static float ReadNumber(string s, ref int pos)
		{
			int start = pos;
			if (pos < s.Length && (s[pos] == '-' || s[pos] == '+')) pos++;
			bool dot = false, exp = false;
			while (pos < s.Length)
			{
				char c = s[pos];
				if (char.IsDigit(c)) pos++;
				else if (c == '.' && !dot && !exp) { dot = true; pos++; }
				else if ((c == 'e' || c == 'E') && !exp && pos > start)
				{
					exp = true; pos++;
					if (pos < s.Length && (s[pos] == '-' || s[pos] == '+')) pos++;
				}
				else break;
			}
			float v;
			if (pos == start || !float.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
				throw new FormatException("Number expected in path data at " + start + ".");
			return v;
		}

		public override string ToString()
		{
			var parts = new List<string>();
			foreach (var seg in segs)
			{
				parts.Add(seg.Char.ToString());
				foreach (var f in seg.Data) parts.Add(f.ToString(CultureInfo.InvariantCulture));
			}
			return string.Join(" ", parts);
		}
	}
}
