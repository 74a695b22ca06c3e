/*
 * Pairs an integer position with an opaque color. The color can be set from hex text, parsed from
 * "pos,hex" or whitespace-separated text, or packed into a long with the ARGB value in the high 32
 * bits and the position in the low 32 bits. Equality compares the position and the ARGB value.
 */
using System.Drawing;
using System.Linq;

namespace DravoNia.Utility
{

  public struct ColorStop
  {

    public int Pos;
    public Color Color;
    public string ColorString { get => StringUtil.ToHexRgb( Color ); set => Color = StringUtil.DecodeHexColor( value );  }

    public ColorStop( int pos, Color val ) : this( pos, val.R, val.G, val.B ) { }
    public ColorStop( int pos, int r, int g, int b )
    {
      this.Pos = pos;
      this.Color = Color.FromArgb( 255, r, g, b );
    }

    public override bool Equals( object other )
    {
      if ( other is ColorStop )
      {
        ColorStop cs = (ColorStop)other;
        return cs.Pos == this.Pos && cs.Color.ToArgb() == this.Color.ToArgb();
      }
      return false;
    }

    public override string ToString()
    {
      return string.Format( "{0,3} {1}", this.Pos, this.ColorString );
    }

    //// saving as 64-bit integer, just to be able to save it into DB, etc
    public long ToInt()
    {
      // Pos is cast to uint so a negative position fills only the low half instead of
      // sign-extending over the color bits.
      return ( ( (long)this.Color.ToArgb() << 32 ) & unchecked( (long)0xFFFFFFFF00000000 ) ) | ( ( (uint)this.Pos ) & 0x00000000FFFFFFFF );
    }

    //// retreive from 64-bit integer
    public static ColorStop From( long data )
    {
      Color c = Color.FromArgb( (int)( data >> 32 ) );
      // The low half cast back to int restores negative positions. The stored alpha is dropped
      // because the constructor forces 255.
      return new ColorStop( (int)( data & 0xffffffff ), c.R, c.G, c.B );
    }

    //// retreive from original 32-bit integer (adding stop position)
    internal static ColorStop FromArgb(int data)
    {
      Color c = Color.FromArgb( data );
      // The alpha byte becomes the position, so alpha 128 gives Pos 128 and an opaque color.
      return new ColorStop( c.A, c.R, c.G, c.B );
    }

    //// ------- Parsing -------------

    public static ColorStop Parse( string text )
    {
      ColorStop cc;
      if ( TryParse( text, out cc ) ) return cc;
      else throw new System.FormatException( "Input string was not in a correct format." );
    }

    public static bool TryParse( string text, out ColorStop stop )
    {
      stop = new ColorStop();
      try
      {
        // A comma takes priority. Otherwise splitting on whitespace and dropping empty entries
        // makes "10 FF0000" yield two parts.
        string[] sp = text.Contains( ',' ) ? text.Split( ',' ) : text.Split( new char[] { }, System.StringSplitOptions.RemoveEmptyEntries );
        // Pos is written before the length check, so a failed parse can still leave it set in
        // stop.
        if ( sp.Length == 2 && int.TryParse( sp[0], out stop.Pos ) && sp[1].Trim().Length.Between( 6, 8 ) )
        {
          stop.ColorString = sp[1].Trim();
          return true;
        }
      }
      catch { }
      // Reached on any mismatch or thrown exception, such as null text or an undecodable color
      // string.
      return false;
    }
    //// to use in 'if'
    public static bool operator ==( ColorStop left, ColorStop right ){ return left.Pos == right.Pos && left.Color.ToArgb() == right.Color.ToArgb(); }
    public static bool operator !=( ColorStop left, ColorStop right ){ return left.Pos != right.Pos || left.Color.ToArgb() != right.Color.ToArgb(); }
  }
}
