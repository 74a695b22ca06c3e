using System;
using System.Runtime.InteropServices;

namespace DravoNia.Imaging.Readers
{
	/// <summary>
	/// Describes a 12-byte version of a Tiff Image File Directory (IFD) entry.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 12)]
	public struct TiffEntry32
	{
		/// <summary>
		/// Gets the ID or purpose of the data.
		/// </summary>
		[FieldOffset(0)]
		public TiffTag ID;

		/// <summary>
		/// Gets the data type of the tag value.
		/// </summary>
		[FieldOffset(2)]
		public TiffDataType Type;

		/// <summary>
		/// Gets the number of items of the given data type.
		/// </summary>
		[FieldOffset(4)]
		public int Count;

		/// <summary>
		/// Gets the value or offset of data associated with this entry.
		/// </summary>
		[FieldOffset(8)]
		public int Value;

		/// <summary>
		/// Value is shown both in hex and in decimal because it may be an inline value or a file
		/// offset.
		/// </summary>
		public override string ToString()
		{
			return string.Format("TiffEntry32 {0}: {1} x{2} 0x{3:X} ({3})",
				ID, Type, Count, Value);
		}
	}

	/// <summary>
	/// Describes a 20-byte version of a Tiff Image File Directory (IFD) entry.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 20)]
	public struct TiffEntry64
	{
		/// <summary>
		/// Gets the ID or purpose of the data.
		/// </summary>
		[FieldOffset(0)]
		public TiffTag ID;

		/// <summary>
		/// Gets the data type of the tag value.
		/// </summary>
		[FieldOffset(2)]
		public TiffDataType Type;

		/// <summary>
		/// Gets the number of items of the given data type.
		/// </summary>
		[FieldOffset(4)]
		public long Count;

		/// <summary>
		/// Gets the value or offset of data associated with this entry.
		/// </summary>
		[FieldOffset(12)]
		public long Value;

		/// <summary>
		/// Same layout as TiffEntry32, with the 64-bit count and value used by 20-byte entries.
		/// </summary>
		public override string ToString()
		{
			return string.Format("TiffEntry64 {0}: {1} x{2} 0x{3:X} ({3})",
				ID, Type, Count, Value);
		}
	}

	/// <summary>
	/// Provides Tiff file metadata an field code annotation.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum)]
	public sealed class TiffTagInfo : Attribute
	{
		/// <summary>
		/// The tag under which the annotated enum's values are meaningful.
		/// </summary>
		public TiffTag Context;

		public TiffTagInfo(TiffTag context)
		{
			Context = context;
		}
	}
}
