/*
 * Decodes TIFF-style LZW data, a stream of codes read most significant bit first whose width
 * starts at 9 bits and grows to 12 as a 4096-entry string table fills. CustomDecode pulls one code
 * at a time from the source and copies that code's string into the destination. It resets the
 * table on the clear code and stops on the end code or when either cutoff is reached. NewSymbol
 * builds table entries by appending one byte to an existing string. Encode hands off to TiffLzwBM,
 * and Decode hands off to CustomDecode.
 */
using System;
using System.IO;

namespace DravoNia.Imaging.Readers
{
  // Code is updated according to www.libpng.org/pub/tiff/lzw.c
  public static class TiffLzw
  {
    const int CODE_CLEAR=256;      // code to clear string table
    const int CODE_EOI=257;        // end of information
    const int CODE_FIRST=258;      // first free code

    /// <summary>
    /// srcCutoff and dstCutoff are byte counts from the offsets, with zero or less meaning the rest
    /// of the array; below they become absolute end indices.
    /// </summary>
    public static void CustomDecode(byte[] src, long srcOffsetL,
      int srcCutoff, byte[] dst, int dstOffset, int dstCutoff)
    {
      int srcOffset=(int)srcOffsetL;
      if(src==null || dst==null || src.Length==0 || dst.Length==0)
        throw new ArgumentException();
      if(srcOffset<0 || srcOffset>=src.Length)
        throw new ArgumentException();
      if(dstOffset<0 || dstOffset>=dst.Length)
        throw new ArgumentException();

      if(srcCutoff<=0) srcCutoff=src.Length-srcOffset;
      if(dstCutoff<=0) dstCutoff=dst.Length-dstOffset;
      srcCutoff+=srcOffset;
      dstCutoff+=dstOffset;

      // initialize the symbol table. The symbol table is made up
      // of code words and their associated values. Words are
      // added to the symbol table.
      var string_table=new byte[4096][];

      // Codes 0 to 255 stand for themselves and are never stored in the table, so new entries
      // start at 258.
      int code_words=CODE_FIRST;
      int word_size=9, decode_mask=0x1ff;
      int decode_accum=0, decode_count=0, new_code=-1, old_code=-1;
      byte[] work_code=null;
      int symbol_len=0;

      // The LZW-compressed file always starts with the CODE_CLEAR code
      if((src[srcOffset] & 0xFF)!=0x80)
        throw new Exception("Invalid code at start of compressed data.");

      try
      {
        while(dstOffset<dstCutoff && srcOffset<srcCutoff)
        {
          // get the next code.  Words are 9 bits long at the beginning when
          // the symbol table is mostly empty, but get longer as more words
          // are added to the table.

          decode_accum=((decode_accum<<8)|(src[srcOffset++] & 0xFF));
          decode_count+=8;

          // One byte is always added, and a second only when fewer bits than the code width are
          // buffered; from 0 bits, 8 falls short of 9, so 16 are buffered, a 9-bit code is taken
          // and 7 bits remain.
          if(decode_count < word_size)
          {
            if(srcOffset >= srcCutoff)
            {
              break;
            }
            decode_accum=((decode_accum<<8)|(src[srcOffset++] & 0xFF));
            decode_count+=8;
          }
          decode_count-=word_size;
          // Bits shifted past the top of the int are lost, which does no harm because the mask
          // keeps only word_size bits.
          new_code=(decode_accum >> decode_count) & decode_mask;

          if(new_code==CODE_EOI)
            break;

          // After a clear, the first code must be a literal byte; it is written straight out and
          // becomes old_code, so the next code has a string to extend.
          if(new_code==CODE_CLEAR)
          {
            // clear code, start over
            code_words=CODE_FIRST;
            word_size=9;
            decode_mask=0x1ff;

            // READ THE FIRST CODE AFTER A CLEAR CODE
            if(srcOffset>=srcCutoff)
            {
              break;
            }
            decode_accum=((decode_accum<<8)|(src[srcOffset++] & 0xFF));
            decode_count+=8;
            if(decode_count < word_size)
            {
              if(srcOffset>=srcCutoff)
              {
                break;
              }
              decode_accum=((decode_accum<<8)|(src[srcOffset++] & 0xFF));
              decode_count+=8;
            }
            decode_count-=word_size;
            new_code=(decode_accum>>decode_count) & decode_mask;
            if(new_code==CODE_EOI)
              break;
            if(new_code>255)
              throw new Exception("Invalid code in compressed data.");
            dst[dstOffset++]=(byte)new_code;
          }
          else
          {
            // OUTPUT THE CODE
            if(new_code<CODE_CLEAR)
            {
              // A literal outputs itself and adds the previous string plus this byte; when
              // old_code is itself a literal, the entry is just the two bytes.
              symbol_len=1;
              if(old_code<CODE_CLEAR)
                string_table[code_words]=new byte[2] { (byte)old_code, (byte)new_code };
              else
                string_table[code_words]=NewSymbol(string_table[old_code], (byte)new_code);
              code_words++;
            }
            else if(new_code < code_words)
            {
              // A known code outputs its string, and the new entry is the previous string plus the
              // first byte of that string.
              work_code=string_table[new_code];
              symbol_len=work_code.Length;
              if(old_code<CODE_CLEAR)
                string_table[code_words]=new byte[2] { (byte)old_code, work_code[0] };
              else
                string_table[code_words]=NewSymbol(string_table[old_code], work_code[0]);
              code_words++;
            }
            else
            {
              // The code is not yet in the table, so its string must be the previous string plus
              // its own first byte; a previous string AB gives ABA.
              if(old_code<CODE_CLEAR)
              {
                work_code=new byte[2] { (byte)old_code, (byte)old_code };
                symbol_len=2;
              }
              else
              {
                work_code=NewSymbol(string_table[old_code]);
                symbol_len=work_code.Length;
              }
              string_table[code_words++]=work_code;
            }

            // update word_size if needed
            switch(code_words)
            {
              // The width grows one code early, at 511, 1023 and 2047 rather than at the powers of
              // two; there is no 13-bit step, so a table that reaches 4096 entries needs a clear
              // code.
              case 511:
                word_size=10; decode_mask=0x3ff;
                break;
              case 1023:
                word_size=11; decode_mask=0x7ff;
                break;
              case 2047:
                word_size=12; decode_mask=0xfff;
                break;
            }

            if(symbol_len==1)
              dst[dstOffset]=(byte)new_code;
            else
            {
              // A long string is cut at dstCutoff, so output stops at the end of the destination
              // range and the loop then exits.
              if(symbol_len>dstCutoff-dstOffset)
                symbol_len=dstCutoff-dstOffset;
              Buffer.BlockCopy(work_code, 0, dst, dstOffset, symbol_len);
            }
            dstOffset+=symbol_len;
          }

          old_code=new_code;
        }
      }
      catch(IndexOutOfRangeException)
      {
        // Index errors become clearer messages for running off the source or filling the 4096-code
        // table; any other index error is rethrown as is.
        if(srcOffset==src.Length)
          throw new Exception("Unexpected end of compressed data.");
        if(code_words>=string_table.Length)
          throw new Exception("Expected CLEAR code.  Symbol table is full.");

        throw;
      }
    }

    /// <summary>
    /// Builds a table entry as s followed by c, leaving s untouched.
    /// </summary>
    static byte[] NewSymbol(byte[] s, byte c)
    {
      int len=s.Length;
      var newSymbol=new byte[len+1];
      Buffer.BlockCopy(s, 0, newSymbol, 0, len);
      newSymbol[len]=c;
      return newSymbol;
    }

    /// <summary>
    /// Builds s followed by its own first byte, the string of a code that is used in the same step
    /// it is defined.
    /// </summary>
    static byte[] NewSymbol(byte[] s)
    {
      int len=s.Length;
      var newSymbol=new byte[len+1];
      Buffer.BlockCopy(s, 0, newSymbol, 0, len);
      newSymbol[len]=s[0];
      return newSymbol;
    }

    public static int Encode(byte[] src, int offset, int count, Stream dst)
    {
      return TiffLzwBM.Encode(src, offset, count, dst);
    }

    public static void Decode(byte[] src, long srcOffsetL,
      int srcCutoff, byte[] dst, int dstOffset, int dstCutoff)
    {
      CustomDecode(src, srcOffsetL, srcCutoff, dst, dstOffset, dstCutoff);
    }
  }
}
