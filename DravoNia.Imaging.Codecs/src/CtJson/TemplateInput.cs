/*
 * Reads and writes one template variable token, such as a padded index, a date part, a named field
 * or a bracketed expression. TryParse makes a fresh instance and calls Identify, which sets Var
 * from the leading characters and returns where the padding text begins, relative to start.
 * ParsePadding then reads a width from the rest of the range. Format turns Var and Pad back into
 * canonical token text, and the aliases collapse to one spelling. Compile prints the bound ValNum
 * or ValStr at that width, and falls back to Format when nothing is bound.
 */
using System;

using DravoNia.Utility;

using tc=DravoNia.Imaging.Codecs.CtJson.TVar;

namespace DravoNia.Imaging.Codecs.CtJson
{
	public class TemplateInput
	{
		public TVar Var;
		public string Expr= "";// user-specified expression for TVar.User and TVar.Formula
		/// <summary>
		/// Field width; values below 2 mean no padding in both Format and Compile.
		/// </summary>
		public int Pad;
		/// <summary>
		/// ValNum uses -1 and ValStr uses null to mean "no value", so a number of exactly -1 counts
		/// as unbound unless ValStr is set.
		/// </summary>
		public decimal ValNum= -1;
		public string ValStr;
		public bool IsBound
		{
			get
			{
				return ValNum != -1 || ValStr != null;
			}
		}
		
		public override string ToString()
		{
			return Format();
		}
		
		public static bool TryParse( string s, int start, int end, out TemplateInput result )
		{
			result= new TemplateInput();
			// Any exception is swallowed, including an index past the string, a malformed bracket
			// group or an int.Parse overflow. Success depends only on Var no longer being tc.None,
			// so a failure inside ParsePadding still returns true with Pad left at 0.
			try
			{
				int iEnd= result.Identify( s, start, end );
				result.Pad= ParsePadding( s, start + iEnd, end );
			}
			catch {}
			return result.Var != tc.None;
		}

		/// <summary>
		/// The return value is an offset from start. It is 0 for single letters, so the padding
		/// text includes the letter itself and "YYYY" can count its own copies. It is 1 for
		/// two-letter forms, where the padding starts at the second letter, and it is the full
		/// length for word names.
		/// </summary>
		int Identify( string s, int start, int end )
		{
			switch( s[ start ] )
			{
			case 'Y':
				Var= tc.TYr;
				return 0;
			case 'M':
				if( s[ start + 1 ] == 'g' )
				{
					Var= tc.Mg;
					return 1;
				}
				Var= tc.TMo;
				return 0;
			case 'D':
				Var= tc.TDay;
				return 0;
			case 'H':
				Var= tc.THr;
				return 0;
			case 'm':
				Var= tc.TMin;
				return 0;
			case 's':
				Var= tc.TSec;
				return 0;
			case 'P':
				switch( s[ start + 1 ] )
				{
				case 'x':
					Var= tc.Px;
					return 1;
				case 'y':
					Var= tc.Py;
					return 1;
				case 'z':
					Var= tc.Pz;
					return 1;
				}
				break;
			case 'I':
				switch( s[ start + 1 ] )
				{
				case 'x':
					Var= tc.Ix;
					return 1;
				case 'y':
					Var= tc.Iy;
					return 1;
				case 'z':
					Var= tc.Iz;
					return 1;
				case 't':
					Var= tc.It;
					return 1;
				case 'c':
					Var= tc.Ic;
					return 1;
				case 'p':
					Var= tc.Ip;
					return 1;
				}
				break;
			case 'J':
				switch( s[ start + 1 ] )
				{
				case 'x':
					Var= tc.Jx;
					return 1;
				case 'y':
					Var= tc.Jy;
					return 1;
				case 'z':
					Var= tc.Jz;
					return 1;
				case 't':
					Var= tc.Jt;
					return 1;
				case 'c':
					Var= tc.Jc;
					return 1;
				case 'p':
					Var= tc.Jp;
					return 1;
				}
				break;
			case 'R':
				if( s[ start + 1 ] == 'z' )
				{
					Var= tc.Rz;
					return 1;
				}
				if( s[ start + 1 ] == 'I' && s[ start + 2 ] == 'z' )
				{
					Var= tc.Obsolete_Rz;
					return 2;
				}
				break;
			case 'N':
				if( Match( s, start, end, "Name" ) )
				{
					Var= tc.TemplateLocalName;
					return "Name".Length;
				}
				switch( s[ start + 1 ] )
				{
				case 'x':
					Var= tc.Nx;
					return 1;
				case 'y':
					Var= tc.Ny;
					return 1;
				case 'z':
					Var= tc.Nz;
					return 1;
				case 't':
					Var= tc.Nt;
					return 1;
				case 'c':
					Var= tc.Nc;
					return 1;
				case 'p':
					Var= tc.Np;
					return 1;
				}
				break;
			case 'T':
				switch( s[ start + 1] )
				{
				case 'c':
					Var= tc.Nx;
					return 1;
				case 'r':
					Var= tc.Ny;
					return 1;
				case 'x':
					Var= tc.Jx;
					return 1;
				case 'y':
					Var= tc.Jy;
					return 1;
				}
				break;
				case '.':
					Var= tc.FreeForm;
					return 3;
				case '{':
					Var= tc.User;
					break;
				case '(':
					Var= tc.Formula;
					break;
			}
			// Only the '{' and '(' cases reach here with Var set. Letters that broke out of the
			// switch, or never matched it, fall through to the word checks below.
			if( Var == tc.User || Var == tc.Formula )
			{
				int iEnd= StringUtil.SkipGroup( s, start, end, "()[]{}", "'\"" );
				if( iEnd == -1 )
				{
					throw new FormatException( StringUtil.With( "Template variable '{}' not well formed (column {})", StringUtil.Slice( s, start, end ), start ) );
				}
				// Treats iEnd as just past the matching closer, so Expr is the text between the
				// brackets.
				Expr= StringUtil.Slice( s, start + 1, iEnd - 1 );
				return iEnd - start;
			}
			if( Match( s, start, end, "Channel" ) )
			{
				Var= tc.ChannelName;
				return "Channel".Length;
			}
			if( Match( s, start, end, "C" ) ) // Must come after the "Channel" case
			{
				Var= tc.ChannelName;
				return "C".Length;
			}
			if( Match( s, start, end, "FOV" ) ) // Aliases to account for past cXML format variation
			{
				Var= tc.FovName;
				return "FOV".Length;
			}
			if( Match( s, start, end, "Fov" ) )
			{
				Var= tc.FovName;
				return "Fov".Length;
			}
			if( Match( s, start, end, "Sample" ) )
			{
				Var= tc.SampleName;
				return "Sample".Length;
			}
			if( Match( s, start, end, "Experiment" ) )
			{
				Var= tc.ExpName;
				return "Experiment".Length;
			}
			if( Match( s, start, end, "Overlap" ) )
			{
				Var= tc.Overlap;
				return "Overlap".Length;
			}
			// ...if not a template var...
			return 0;
		}

		/// <summary>
		/// The pattern must start exactly at pos inside [pos, end), and the next character must not
		/// be a letter. For example, "C" does not match "Channel" and "Name" does not match
		/// "Names".
		/// </summary>
		static bool Match( string s, int pos, int end, string pat )
		{
			int slen= end - pos;
			return s.IndexOf( pat, pos, slen ) == pos && ( pat.Length == slen || !char.IsLetter( s[ pos + pat.Length ] ) );
		}

		/// <summary>
		/// Works on the half-open range [pos, end). An empty range or an all-whitespace range gives
		/// 0. A run of one repeated character gives its count when that count is 2 or more.
		/// Otherwise the trailing digits are parsed, or 0 if there are none. For example, "x3"
		/// stops the repeat scan at '3' and yields 3, and ":5" yields 5.
		/// </summary>
		public static int ParsePadding( string s, int pos, int end )
		{
			if( pos >= end )
			{
				return 0;// special case... omitted is just 0
			}
			// trim trailing spaces
			while( char.IsWhiteSpace( s[ end - 1 ] ) )
			{
				if( -- end == pos )
				{
					return 0;//special case, all spaces
				}
			}
			// If it starts with neither a space nor a digit, the padding may be given as
			// repeated copies of the variable's character.
			int i= pos;
			if( !char.IsWhiteSpace( s[ i ] ) && !char.IsNumber( s[ i ] ) )
			{
				while( s[ i ] == s[ pos ] )
				{
					if( ++ i == end )
					{// the padding was N copies of the same character, so its count is the padding length.
						// A lone letter, as in "Y", has length 1 and gives 0 rather than 1.
						return end - pos >= 2 ? end - pos : 0;
					}
				}
			}
			int last= i= end;
			while( i > pos && char.IsNumber( s[ i - 1 ] ) )
			{
				last= -- i;
			}
			return last == end ? 0 : int.Parse( StringUtil.Slice( s, last, end ) );
		}
		
		/// <summary>
		/// Writes what Identify reads back. For example, Ix with Pad 3 gives "Ixxx", which parses
		/// to Pad 3 again, and Jx or Jy come out with the 'T' prefix that Identify maps to them.
		/// </summary>
		public string Format()
		{
			switch( Var )
			{
			case tc.FreeForm:
				return FormatPadding( "...", Pad );
			case tc.User:
				return FormatPadding( "{" + Expr + '}', Pad );
			case tc.Formula:
				return FormatPadding( "(" + Expr + ')', Pad );
			case tc.Ix:
				return 'I' + FormatPadding( 'x', Pad );
			case tc.Iy:
				return 'I' + FormatPadding( 'y', Pad );
			case tc.Iz:
				return 'I' + FormatPadding( 'z', Pad );
			case tc.It:
				return 'I' + FormatPadding( 't', Pad );
			case tc.Ic:
				return 'I' + FormatPadding( 'c', Pad );
			case tc.Ip:
				return 'I' + FormatPadding( 'p', Pad );
			case tc.Jx:
				return "T" + FormatPadding( 'x', Pad );
			case tc.Jy:
				return "T" + FormatPadding( 'y', Pad );
			case tc.Jz:
				return 'J' + FormatPadding( 'z', Pad );
			case tc.Jt:
				return 'J' + FormatPadding( 't', Pad );
			case tc.Jc:
				return 'J' + FormatPadding( 'c', Pad );
			case tc.Jp:
				return 'J' + FormatPadding( 'p', Pad );
			case tc.Rz:
				return 'R' + FormatPadding( 'z', Pad );
			case tc.Obsolete_Rz:
				return "RI" + FormatPadding( 'z', Pad );
			case tc.Nx:
				return 'N' + FormatPadding( 'x', Pad );
			case tc.Ny:
				return 'N' + FormatPadding( 'y', Pad );
			case tc.Nz:
				return 'N' + FormatPadding( 'z', Pad );
			case tc.Nt:
				return 'N' + FormatPadding( 't', Pad );
			case tc.Nc:
				return 'N' + FormatPadding( 'c', Pad );
			case tc.Np:
				return 'N' + FormatPadding( 'p', Pad );
			case tc.Px:
				return 'P' + FormatPadding( 'x', Pad );
			case tc.Py:
				return 'P' + FormatPadding( 'y', Pad );
			case tc.Pz:
				return 'P' + FormatPadding( 'z', Pad );
			case tc.TYr:
				return FormatPadding( 'Y', Pad );
			case tc.TMo:
				return FormatPadding( 'M', Pad );
			case tc.TDay:
				return FormatPadding( 'D', Pad );
			case tc.THr:
				return FormatPadding( 'H', Pad );
			case tc.TMin:
				return FormatPadding( 'm', Pad );
			case tc.TSec:
				return FormatPadding( 's', Pad );
			case tc.ChannelName:
				return FormatPadding( "Channel", Pad );
			case tc.FovName:
				return FormatPadding( "FOV", Pad );
			case tc.SampleName:
				return FormatPadding( "Sample", Pad );
			case tc.ExpName:
				return FormatPadding( "Experiment", Pad );
			case tc.TemplateLocalName:
				return FormatPadding( "Name", Pad );
			case tc.Overlap:
				return FormatPadding( "Overlap", Pad );
			case tc.Mg:
				return 'M' + FormatPadding( 'g', Pad );
			default:
				return "";
			}
		}
		
		public static string FormatPadding( string s, int pad )
		{
			// Words take a ":width" suffix, so ChannelName with Pad 5 gives "Channel:5".
			return pad < 2 ? s : s + ':' + pad;
		}
		
		public static string FormatPadding( char c, int pad )
		{
			// Pad 2 to 4 repeats the character, so pad 3 on 'x' gives "xxx". Pad 5 and up appends
			// the number, so pad 7 gives "x7".
			return pad < 2 ? c.ToString() : pad < 5 ? "".PadRight( pad, c ) : c + pad.ToString();
		}
		
		public string Compile()
		{
			if( ValNum != -1 )
			{
				switch( Var )
				{
				case tc.Rz:
				case tc.Px:
				case tc.Py:
				case tc.Pz:
					// Only Rz and the P coordinates keep a fraction. Every other number is cast to
					// long, which drops any fraction toward zero.
					return Template.Format( (double)ValNum, Pad );
				case tc.TYr:
					// With Pad 2 the year is cut from its decimal text through Slice(-2) instead
					// of going through Template.Format.
					return Pad == 2 ? ValNum.ToString().Slice( -2 ) : Template.Format( (long)ValNum, Pad );
				default:
					return Template.Format( (long)ValNum, Pad );
				}
			}
			else if( ValStr != null )
			{
				// PadLeft fills with spaces on the left, and leaves strings already at least Pad
				// long unchanged.
				return Pad <= 1 ? ValStr : ValStr.PadLeft( Pad );
			}
			else
			{
				return Format();
			}
		}
	}
}
