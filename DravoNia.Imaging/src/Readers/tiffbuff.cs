/*
 * Groups a raw byte array with three integer fields, and holds no logic.
 */
namespace DravoNia.Imaging.Readers
{
	internal class tiffbuff
	{
	  internal byte[] m_rawdata;
	  internal int m_rawdatasize;
	  internal int m_rawcp;
	  internal int m_rawcc;

	  internal void flushData1()
	  {
	  }
	}
}
