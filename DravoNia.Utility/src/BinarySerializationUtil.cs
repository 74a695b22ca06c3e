using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace DravoNia.Utility
{
	/// <summary>
	/// Contains binary serialization code for arrays, string, flags,
	/// and various other primitives.  Also contains methods that write/read of
	/// IBinarySerialization objects.  Is called via BinaryWriter and BinaryReader extension methods.
	/// </summary>
	public static class BinarySerializationUtil
	{
		private const int BLOCK_SIZE = 4096;
		[ThreadStatic]
		private static byte[] temp;
		private static byte[] TEMP
		{
			get
			{
				if ( temp == null )
					temp = new byte[BLOCK_SIZE];
				return temp;
			}
		}

		private const long HeaderPreambleSize = 4 + // magic
			8 + //byteSize
			8 + //reserved long
			4; //key count

		// key + seek position
		private const long HeaderEntrySize = 4 + 8;

		// defines a callback to write a specific header value
		public delegate void WriteHeaderValueCallback( BinaryWriter writer, int key );

		// defines a callback to read a specific header key using the size
		public delegate void ReadHeaderValueCallback( BinaryReader reader, int key, long size, long reserved );

		public static void Write( this BinaryWriter writer, int[] array )
		{
			if ( array == null )
			{
				writer.Write( (uint)0 );
				return;
			}

			writer.Write( array.Length );
			for ( int i = 0 ; i < array.Length ; i++ )
			{
				writer.Write( array[i] );
			}
		}

		public static int[] ReadIntArray( this BinaryReader reader )
		{
			uint count = reader.ReadUInt32();
			int[] result;
			if ( count == 0 )
				result = null;
			else
			{
				CheckCount( reader, count, sizeof( int ) );
				result = new int[count];
				ReadByteArray( result, reader.BaseStream );
			}
			return result;
		}

		public static void Write( this BinaryWriter writer, uint[] array )
		{
			if ( array == null )
			{
				writer.Write( (uint)0 );
				return;
			}

			writer.Write( array.Length );
			for ( int i = 0 ; i < array.Length ; i++ )
			{
				writer.Write( array[i] );
			}
		}

		public static uint[] ReadUInt32Array( this BinaryReader reader )
		{
			uint count = reader.ReadUInt32();
			uint[] result;
			if ( count == 0 )
				result = null;
			else
			{
				CheckCount( reader, count, sizeof( uint ) );
				result = new uint[count];
				ReadByteArray( result, reader.BaseStream );
			}
			return result;
		}

		public static void Write( this BinaryWriter writer, long[] array )
		{
			if ( array == null )
			{
				writer.Write( (uint)0 );
				return;
			}

			writer.Write( array.Length );
			for ( int i = 0 ; i < array.Length ; i++ )
			{
				writer.Write( array[i] );
			}
		}

		public static long[] ReadInt64Array( this BinaryReader reader )
		{
			uint count = reader.ReadUInt32();
			long[] result;
			if ( count == 0 )
				result = null;
			else
			{
				CheckCount( reader, count, sizeof( long ) );
				result = new long[count];
				ReadByteArray( result, reader.BaseStream );
			}
			return result;
		}

		public static void Write( this BinaryWriter writer, ulong[] array )
		{
			if ( array == null )
			{
				writer.Write( (uint)0 );
				return;
			}

			writer.Write( array.Length );
			for ( int i = 0 ; i < array.Length ; i++ )
			{
				writer.Write( array[i] );
			}
		}

		public static ulong[] ReadUInt64Array( this BinaryReader reader )
		{
			uint count = reader.ReadUInt32();
			ulong[] result;
			if ( count == 0 )
				result = null;
			else
			{
				CheckCount( reader, count, sizeof( ulong ) );
				result = new ulong[count];
				ReadByteArray( result, reader.BaseStream );
			}
			return result;
		}

		public static void Write( this BinaryWriter writer, double[] array )
		{
			if ( array == null )
			{
				writer.Write( (uint)0 );
				return;
			}

			writer.Write( array.Length );
			for ( int i = 0 ; i < array.Length ; i++ )
			{
				writer.Write( array[i] );
			}
		}

		public static double[] ReadDoubleArray( this BinaryReader reader )
		{
			uint count = reader.ReadUInt32();
			double[] result;
			if ( count == 0 )
				result = null;
			else
			{
				CheckCount( reader, count, sizeof( double ) );
				result = new double[count];
				ReadByteArray( result, reader.BaseStream );
			}
			return result;
		}

		public static void Write( this BinaryWriter writer, string[] array )
		{
			if ( array == null )
			{
				writer.Write( (uint)0 );
				return;
			}

			writer.Write( array.Length );
			for ( int i = 0 ; i < array.Length ; i++ )
			{
				writer.Write( array[i] );
			}
		}

		public static string[] ReadStringArray( this BinaryReader reader )
		{
			uint count = reader.ReadUInt32();
			string[] result;
			if ( count == 0 )
				result = null;
			else
			{
				// each string carries at least a one byte length prefix
				CheckCount( reader, count, 1 );
				result = new string[count];
				for ( int i = 0 ; i < count ; i++ )
				{
					result[i] = reader.ReadString();
				}
			}
			return result;
		}
		
		public static void Write<T>( this BinaryWriter writer, T[] array ) where T : IBinarySerializable
		{
			if ( array == null )
			{
				writer.Write( 0U );
				return;
			}

			writer.Write( array.Length );
			for ( int i = 0 ; i < array.Length ; i++ )
			{
				array[i].Serialize( writer );
			}
		}

		public static T[] ReadArray<T>( this BinaryReader reader ) where T : IBinarySerializable, new()
		{
			uint count = reader.ReadUInt32();
			T[] result;
			if ( count == 0 )
				result = null;
			else
			{
				result = new T[count];
				for ( int i = 0 ; i < count ; i++ )
				{
					result[i] = new T();
					result[i].Deserialize( reader );
				}
			}
			return result;
		}

		public static void ReadArray<T>( this BinaryReader reader, BlockingCollection<T> dst ) where T : IBinarySerializable, new()
		{
			uint count = reader.ReadUInt32();
			if ( count > 0 )
			{
				for ( int i =0 ; i < count ; i++)
				{
					T value = new T();
					value.Deserialize(reader);
					dst.Add(value);
				}
			}
		}
		
		public static void Write<T>( this BinaryWriter writer, T[] array, Action<BinaryWriter, T> writeOne )
		{
			if ( array == null )
			{
				writer.Write( 0U );
				return;
			}

			writer.Write( array.Length );
			for ( int i = 0 ; i < array.Length ; i++ )
			{
				writeOne.Invoke( writer, array[i] );
			}
		}

		public static T[] ReadArray<T>( this BinaryReader reader, Func<BinaryReader, T> readOne )
		{
			uint count = reader.ReadUInt32();
			T[] result;
			if ( count == 0 )
				result = null;
			else
			{
				result = new T[count];
				for ( int i = 0 ; i < count ; i++ )
				{
					result[i] = readOne.Invoke( reader );
				}
			}
			return result;
		}

		private static void CheckCount( BinaryReader reader, uint count, long elementSize )
		{
			Stream stream = reader.BaseStream;
			if ( stream.CanSeek && count * elementSize > stream.Length - stream.Position )
				throw new EndOfStreamException();
		}

		public static void ReadByteArray( Array output, Stream inStream )
		{
			int byteLen = Buffer.ByteLength( output );

			int blocks = ( byteLen ) / BLOCK_SIZE;
			int i;
			for ( i = 0 ; i < blocks ; i++ )
			{
				StreamUtil.ReadAll( inStream, TEMP, 0, BLOCK_SIZE );
				Buffer.BlockCopy( TEMP, 0, output, i * BLOCK_SIZE, BLOCK_SIZE );
			}

			int remainder = byteLen - blocks * BLOCK_SIZE;
			StreamUtil.ReadAll( inStream, TEMP, 0, remainder );
			Buffer.BlockCopy( TEMP, 0, output, blocks * BLOCK_SIZE, remainder );
		}

		/// <summary>
		/// If the reading doesn't completely succeed, the underlying stream
		/// will be repositioned.
		/// </summary>
		public static bool TryRead<T>( this BinaryReader reader, out T result ) where T : IBinarySerializable, new()
		{
			long pos = reader.BaseStream.Position;
			try
			{
				result = new T();
				if ( result.Deserialize( reader ) )
					return true;
			}
			catch
			{ }

			result = default( T );
			if ( reader.BaseStream.CanSeek )
				reader.BaseStream.Position = pos;
			return false;
		}

		public static long Shift( this BinaryWriter writer, long offset )
		{
			long result = writer.BaseStream.Position;
			writer.BaseStream.Position += offset;
			return result;
		}

		#region write/read flags
		public static void WriteFlags8( this BinaryWriter writer, params bool[] flags )
		{
			byte[] bytes = new byte[1];
			if ( !ArrayUtil.IsNullOrEmpty( flags ) )
			{
				if ( flags.Length > 8 )
					throw new ArgumentOutOfRangeException();
				
				BitArray bits = new BitArray( flags );
				bits.CopyTo( bytes, 0 );
			}
			writer.Write( bytes[0] );
		}

		public static BitArray ReadFlags8( this BinaryReader reader )
		{
			byte b = reader.ReadByte();
			return new BitArray( new byte[] { b } );
		}

		public static void WriteFlags32( this BinaryWriter writer, params bool[] flags )
		{
			int[] bytes = new int[1];
			if ( !ArrayUtil.IsNullOrEmpty( flags ) )
			{
				if ( flags.Length > 32 )
					throw new ArgumentOutOfRangeException();

				BitArray bits = new BitArray( flags );
				bits.CopyTo( bytes, 0 );
			}
			writer.Write( bytes[0] );
		}

		public static BitArray ReadFlags32( this BinaryReader reader ) 
		{
			int i = reader.ReadInt32();
			return new BitArray( new int[] { i } );
		}
		#endregion

		#region writing/reading a version header
		/// <summary>
		/// An extension to encode major/minor version (16 bit) as a 32 bit integer
		/// with a BinaryWriter.
		/// </summary>
		public static void WriteVersion32( this BinaryWriter writer, int major, int minor )
		{
			minor |= ( major << 16 );
			writer.Write( minor );
		}

		/// <summary>
		/// Extension to decode a major/minor version (16 bit) from a 32 bit integer read
		/// from a BinaryReader.
		/// </summary>
		public static int ReadVersion32( this BinaryReader reader, out int major, out int minor )
		{
			int i = reader.ReadInt32();
			major = i >> 16;
			minor = i & 0xFFFF;
			return i;
		}

		#endregion

		#region write/read header

		/// <summary>
		/// Writes a header file.  A header file contains the ability to 'seek' to
		/// different parts of the file.
		/// HeaderPreambleSize + HeaderEntrySize * N are the first 
		/// few bytes of the file.
		/// 
		/// Header Preamble: [4 byte Magic] [8 byte Size] [8 byte Reserved Long] [4 byte Count]
		/// HeaderEntry: [4 byte Category] [8 byte position] x N 
		/// </summary>
		public static void WriteHeader( this BinaryWriter writer, int magic, long reserved, IList<int> keys, WriteHeaderValueCallback onWriteValue )
		{
			long headerPos = writer.BaseStream.Position;
			writer.BaseStream.Position += HeaderPreambleSize + ( (long)keys.Count * HeaderEntrySize );

			// arrays necessary because we don't know apriori how many
			// categories have values.
			List<int> keyList = new List<int>( keys.Count );
			List<long> offsetList = new List<long>( keys.Count );

			// set each piece of header data
			for ( int i = 0 ; i < keys.Count ; i++ )
			{
				long curPos = writer.BaseStream.Position;
				onWriteValue.Invoke( writer, keys [i] );
				if ( writer.BaseStream.Position > curPos )
				{
					keyList.Add( keys [i] );
					offsetList.Add( curPos - headerPos );
				}
			}
			long endPos = writer.BaseStream.Position;
			long byteSize = endPos - headerPos;

			// write value count
			writer.BaseStream.Position = headerPos;
			writer.Write( magic );
			writer.Write( byteSize );

			writer.Write( reserved );

			// write each value entry
			writer.Write( keyList.Count );
			for ( int i = 0 ; i < keyList.Count ; i++ )
			{
				writer.Write( keyList [i] );
				writer.Write( offsetList [i] );
			}

			// seek to the end of the data
			writer.BaseStream.Position = endPos;
		}

		public static bool ReadHeader( this BinaryReader reader, int magic, ReadHeaderValueCallback onReadValue )
		{
			long headerPos = reader.BaseStream.Position;

			// read preamble
			int mag = reader.ReadInt32();
			if ( magic != mag )
			{
				reader.BaseStream.Position = headerPos;
				return false;
			}
			long byteSize = reader.ReadInt64();
			if ( byteSize < HeaderPreambleSize )
			{
				reader.BaseStream.Position = headerPos;
				return false; // invalid header
			}
			if ( reader.BaseStream.CanSeek && byteSize > reader.BaseStream.Length - headerPos )
			{
				reader.BaseStream.Position = headerPos;
				return false; // invalid header
			}
			long reserved = reader.ReadInt64();

			// read key and offset for each value
			int keyCount = reader.ReadInt32();
			if ( keyCount < 0 || (long)keyCount * HeaderEntrySize > byteSize - HeaderPreambleSize )
			{
				reader.BaseStream.Position = headerPos;
				return false; // invalid header
			}
			int[] keys = new int[keyCount];
			long[] offsets = new long[keyCount + 1];
			for ( int i = 0 ; i < keyCount ; i++ )
			{
				keys [i] = reader.ReadInt32();
				offsets [i] = reader.ReadInt64();
				if ( offsets [i] < 0 || offsets [i] > byteSize )
				{
					reader.BaseStream.Position = headerPos;
					return false; // invalid header
				}
			}
			offsets [keyCount] = byteSize;

			// pass the stream off to read each key
			for ( int i = 0 ; i < keyCount ; i++ )
			{
				long offsetCountBytes = offsets [i + 1] - offsets [i];
				if ( offsetCountBytes > 0 )
				{
					reader.BaseStream.Position = headerPos + offsets [i];
					onReadValue.Invoke( reader, keys [i], offsetCountBytes, reserved );
				}
			}

			// position reader at the end of the data stream
			reader.BaseStream.Position = headerPos + byteSize;
			return true;
		}

		/// <summary>
		/// Skip past a header.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="magic"></param>
		/// <returns></returns>
		public static bool SkipHeader( this BinaryReader reader, int magic )
		{
			long headerPos = reader.BaseStream.Position;

			// read preamble
			int mag = reader.ReadInt32();
			if ( magic != mag )
			{
				reader.BaseStream.Position = headerPos;
				return false;
			}
			long byteSize = reader.ReadInt64();
			if ( byteSize < HeaderPreambleSize )
			{
				reader.BaseStream.Position = headerPos;
				return false; // invalid header
			}

			// position reader at the end of the data stream
			reader.BaseStream.Position = headerPos + byteSize;
			return true;
		}

		#endregion
	}
}
