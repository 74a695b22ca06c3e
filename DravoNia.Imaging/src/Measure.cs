using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Text;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
	/// <summary>
	/// Convenient wrapper class for measurement names, which helps with a lot of the uninteresting clerical work.
	/// </summary>
	[DebuggerDisplay("{ToDebugString()}")]
	public class Measure : IComparable, IComparable<Measure>
	{
		public string Name { get; internal set; }
		public bool IsStat { get; internal set; }
		public bool IsSeries { get; internal set; }
		public bool ForFovs { get; set; }
		public bool ForClassifying { get; set; }

		private DegreeCombo degree;
		public DegreeCombo Degree
		{
			get
			{
				// A null or empty degree is looked up from the name on every read until a
				// non-empty hint is found.
				if( degree == null || degree.IsEmpty )
				{
					degree = DataManager.GetDegreeHint( Name );
				}
				return degree;
			}
			set { this.degree = value; }
		}

		private Color color = Color.Empty;
		public Color Color
		{
			get
			{
				// A transparent colour means unset; the colour is derived from the name hash, so
				// the same name gives the same colour within one process.
				if( color.A == 0 && Name != null )
				{
					// Math.Abs throws on int.MinValue, so a name that hashes to it throws here.
					color = Utility.DrawUtil.GetContrastColor( Math.Abs( Name.GetHashCode() ), false );
				}
				return color;
			}
			set { color = value; }
		}
		
		public Measure( string name )
		{
			this.Name = name;
		}
		
		public Measure With( Measure merge )
		{
			if( merge == null ) return this;
			// Flags are combined with OR, so merging never clears a flag; degree and colour come
			// from the merge only when set there.
			IsStat |= merge.IsStat;
			IsSeries |= merge.IsSeries;
			ForFovs |= merge.ForFovs;
			ForClassifying |= merge.ForClassifying;
			if( merge.degree != null ) degree = merge.degree;
			if( merge.color.A != 0 ) color = merge.color;
			return this;
		}
		
		public override string ToString() => Name ?? "Unknown";
		
		public string ToDebugString()
		{
			StringBuilder sb = new StringBuilder( Name ?? "NULL" );
			if( IsStat )
				sb.Append( IsSeries ? " [stat|series]" : " [stat]" );
			else if( IsSeries )
                sb.Append( " [series]" );
			
			if( ForFovs )
				sb.Append( ForClassifying ? " [fovs|classifying]" : " [fovs]" );
			else if( ForClassifying )
                sb.Append( " [classifying]" );
			
			if( Degree != DegreeCombo.Empty )
				sb.AppendFormat( " [{0}]", Degree );

			sb.AppendFormat( " [#{0}]", StringUtil.ToHexRgb( Color ).ToLower() );
			return sb.ToString();
		}

		/// <summary>
		/// Marker values defined in MB3.3 and previous versions.
		/// </summary>
		[Flags]
		public enum LegacyMarkers
		{
			None = 0,
			Stat = 1,
			Field = 2,
			Classification = 4,
		}

		/// <summary>
		/// Special-symbols defined in MB3.3 as part of the measurement names which control the
		/// behavior of the ColumnView List object when adding measurements to modules.
		/// </summary>
		private const char LegacyStatChar = '%';
		private const char LegacyFieldChar = '#';
		private const char LegacyClassificationChar = '$';
		private const char LegacySpecialChar = '!';
		private const char LegacyEscapeChar = '^';
		private static readonly char[] LegacyChars = { LegacyStatChar, LegacyFieldChar, LegacyClassificationChar, LegacySpecialChar, LegacyEscapeChar };

		/// <summary>
		/// Finds the 'optional' offset of the first legacy marker.
		/// If the markers are escaped, returns the offset of the escape.
		/// Returns -1 for none.
		/// </summary>
		public static int LegacyOffset( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return -1;
			// Scans back from the end through the run of marker characters; an escape inside that
			// run returns at once, e.g. "a%^#" gives 2, while "ab%#" gives 2 for the marker run.
			int endMarkers = name.Length - 1;
			for( ; endMarkers >= 0; endMarkers-- )
			{
				char c = name[endMarkers];
				int ci = Array.IndexOf( LegacyChars, c );
				if( ci == -1 )
					break;
				if( c == LegacyEscapeChar )
					return endMarkers;
			}
			// No trailing markers gives -1; a name made only of markers gives 0.
			return endMarkers == name.Length - 1 ? -1 : endMarkers + 1;
		}

		public static Measure LegacyParse( string name )
		{
			int offset = LegacyOffset( name );
			if( offset == -1 )
			{
				return new Measure( name );
			}
			// The name keeps only the part before the markers; escape and special characters are
			// dropped from it.
			Measure m = new Measure( name.Slice( offset ) );
			for( int i = offset; i < name.Length; i++ )
			{
				switch( name[i] )
				{
					case LegacyStatChar:
						m.IsStat = true;
						break;
					case LegacyFieldChar:
						m.ForFovs = true;
						break;
					case LegacyClassificationChar:
						m.ForClassifying = true;
						break;
					case LegacySpecialChar:
						// A special marker anywhere in the suffix rejects the whole name with
						// null.
						return null;
				}
			}
			return m;
		}

		/// <summary>
		/// Format the measure into a string that MB can load.
		/// </summary>
		/// <param name="m"></param>
		/// <returns></returns>
		public static string LegacyFormat( Measure m )
		{
			string procName = m.Name;
			if( string.IsNullOrEmpty( procName ) )
			{
				throw new ArgumentException();
			}
			
			// look for escapes.
			if( Array.IndexOf( LegacyChars, procName[procName.Length - 1] ) != -1 )
			{
				// ends with a marker character, need an escape
				procName += LegacyEscapeChar;
			}

			// add markers.
			if( m.ForFovs )
				procName += LegacyFieldChar;
			if( m.ForClassifying )
				procName += LegacyClassificationChar;
			if( m.IsStat )
				procName += LegacyStatChar;
			
			return procName;
		}

		public Measure Clone()
		{
			return new Measure( Name ) { IsStat = IsStat, IsSeries = IsSeries, ForFovs = ForFovs, ForClassifying = ForClassifying, degree = degree, color = color };
		}

        public int CompareTo( Measure other )
        {
            // Ordering uses the name alone, so measures that Equals tells apart can still compare
            // as 0; a null name or a null other throws.
            int value = Name.CompareTo( other.Name );
            return value;
        }

        public int CompareTo( object other )
        {
            string otherString = other is Measure ? ( other as Measure ).Name : other.ToString();
            int value = Name.CompareTo( otherString );
            return value;
        }

        /// <summary>
        /// Equals is overridden but GetHashCode is not, so equal measures may hash differently in
        /// dictionaries and sets.
        /// </summary>
        public override bool Equals( object obj )
        {
            Measure m = obj as Measure;
            return m != null && m.Name == Name && m.IsSeries == IsSeries && m.IsStat == IsStat && m.ForFovs == ForFovs && m.ForClassifying == ForClassifying
                && m.degree == degree && m.color == color;
        }
	}
}
