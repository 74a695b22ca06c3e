using System;
using System.Runtime.InteropServices; 
using System.Drawing; 
using System.Drawing.Imaging; 
using System.IO;

namespace DravoNia.Imaging.Readers
{
	/// <summary>
	/// Converts packed DIB bytes to a Bitmap that owns its own pixel memory, so the result stays
	/// valid after the input array is released.
	/// </summary>
	public static class DibToImage
	{
		#region Public Static Methods

		/// <summary>
		/// Creates a <see cref="System.Drawing.Bitmap"/> from a packed DIB (device-independent bitmap) 
		/// byte array--that is, one comprising a <see cref="Win32.BITMAPINFOHEADER"/> followed by a color 
		/// table and mapped image bits.
		/// </summary>
		/// <remarks>
		/// <para>This method tries <see cref="WithStreamCtor"/>, <see cref="WithScan0"/>, and 
		/// <see cref="WithHBitmap"/>, in order.</para>
		/// </remarks>
		public static Bitmap FromArray(byte[] data)
		{
			// Runs before pinning because the three routes read header, palette and pixels through
			// raw pointers and do no bounds checks of their own.
			CheckDibLength(data);

			unsafe
			{
				// Pinning keeps dibPtr valid across all three attempts. Each route returns a copy,
				// so nothing points into the array once the fixed block ends.
				fixed (Byte* unsafeaddr = data)
				{
					IntPtr dibPtr = new IntPtr(unsafeaddr);
					// One slot per route. Every route either returns or fills its slot, so all
					// three messages exist when the final throw runs.
					Exception[] exmgmt = new Exception[3];

					try
					{
						return WithStreamCtor(dibPtr);
					}
					catch(Exception ex)
					{
						exmgmt[0] = ex;

						// Move on.
					}

					try
					{
						return WithScan0(dibPtr);
					}
					catch(Exception ex)
					{
						exmgmt[1] = ex;

						// Move on.
					}

					try
					{
						return WithHBitmap(dibPtr);
					}
					catch(Exception ex)
					{
						exmgmt[2] = ex;

						// Move on.
					}

					// Only the first route's exception becomes the inner exception; the other two
					// appear only in the message.
					throw new Exception(
						String.Format(
							"Unable to read image. (\"{0}\", \"{1}\", and \"{2}\".)", 
							exmgmt[0].Message, 
							exmgmt[1].Message, 
							exmgmt[2].Message), 
						exmgmt[0]);
				}
			}
		}

		#endregion

		#region Internal Static Methods

		internal static Bitmap WithStreamCtor(IntPtr dibPtr)
		{
			Type t = typeof(Win32.BITMAPINFOHEADER);
			// The defaults below change only this local copy; the bytes copied from dibPtr keep
			// their original zero fields.
			Win32.BITMAPINFOHEADER info = (Win32.BITMAPINFOHEADER)
				System.Runtime.InteropServices.Marshal.PtrToStructure(dibPtr, t);

			// Derived 
			if (info.biSizeImage == 0)
				info.biSizeImage = (((info.biWidth*info.biBitCount+31)&~31)>>3) * Math.Abs(info.biHeight);

			// A zero count below 16 bits means a full palette of 2^bits entries. For example, 8
			// bits gives 256 entries, or 1024 bytes.
			if (info.biClrUsed == 0 && info.biBitCount < 16)
				info.biClrUsed = 1 << info.biBitCount;

			// bmpDataLength is the header, plus any bit-field masks, plus 4 bytes per palette entry,
			// plus the pixels, and is exactly what is copied from dibPtr. CheckDibLength has already
			// required at least that many bytes.
			int 
				bmpFileHeaderLen = 
				Marshal.SizeOf(typeof(Win32.BITMAPFILEHEADER)), 
				maskLen = 
				(info.biCompression == 3 && info.biSize == 40) ? 12 : 0, 
				bmpDataLength = 
				info.biSize+maskLen+info.biClrUsed*4+info.biSizeImage;

			// Pack=1 with one-byte ANSI chars gives the 14-byte BMP file header, so prefixing it
			// turns the packed DIB into a complete BMP file in memory.
			Win32.BITMAPFILEHEADER bmfHeader = new Win32.BITMAPFILEHEADER();

			bmfHeader.Type = new char[]{'B', 'M'};
			bmfHeader.Size = bmpFileHeaderLen + bmpDataLength;
			// Example: an 8-bit image with a 40-byte header and a default palette gives 14 + 40 +
			// 256*4 = 1078.
			bmfHeader.OffBits = bmpFileHeaderLen + info.biSize + maskLen + info.biClrUsed * 4;

			byte[] bmpDataArray = new byte[bmfHeader.Size];

			// Write file header to Byte space

			RawSerializeInto(bmfHeader, bmpDataArray);

			// Write data to byte space after file headers

			Marshal.Copy(dibPtr, bmpDataArray, bmpFileHeaderLen, bmpDataLength);

			// GDI+ needs the stream for the Bitmap's whole lifetime, so the copy is made before
			// the stream is closed.
			MemoryStream mstream = new MemoryStream(bmpDataArray);
			Bitmap bitmap = new Bitmap(mstream);
			Bitmap result = new Bitmap(bitmap);

			bitmap.Dispose();
			bitmap = null;

			mstream.Close();
			mstream = null;

			bmpDataArray = null;

			return result;
		}

		internal static Bitmap WithScan0(IntPtr dibPtr)
		{
			Type t = typeof(Win32.BITMAPINFOHEADER);
			Win32.BITMAPINFOHEADER info = (Win32.BITMAPINFOHEADER)
				System.Runtime.InteropServices.Marshal.PtrToStructure(dibPtr, t);

			// This route maps the pixel rows in place, so compressed pixel data cannot be used.
			if (info.biCompression != 0)
				throw new ArgumentException(
					"Unsupported pixel encoding for requested operation (must be uncompressed).");

			PixelFormat pixelFormat;

			// Only direct-colour depths are accepted. 32 bits is read as Rgb, so the fourth byte
			// is not treated as alpha, and 16 bits is taken as 5-5-5.
			if (info.biBitCount == 32)
				pixelFormat = PixelFormat.Format32bppRgb;
			else if (info.biBitCount == 24)
				pixelFormat = PixelFormat.Format24bppRgb;
			else if (info.biBitCount == 16)
				pixelFormat = PixelFormat.Format16bppRgb555;
			else
				throw new ArgumentException(
					"Unsupported pixel depth for requested operation (must be 16 bit RGB or greater).");

			int headerLen = info.biSize + info.biClrUsed * 4;
			long dibScan0 = dibPtr.ToInt64() + headerLen;
			// Rows pad to 4 bytes. Width 100 at 24 bits is 2400 bits, which rounds to 2432, giving
			// 304 bytes.
			int scanLineLength = (((info.biWidth * info.biBitCount) + 31) & ~31) >> 3;

			// A positive height means rows are stored bottom-up. Scan0 therefore moves to the last
			// stored row, which is the top image row, and the stride becomes negative.
			if (info.biHeight > 0)
			{
				dibScan0 += (info.biHeight - 1) * scanLineLength;
				scanLineLength = -scanLineLength;
			}

			// interim wraps the pinned memory without copying; only result survives this method.
			Bitmap interim = new Bitmap(info.biWidth, Math.Abs(info.biHeight), 
				scanLineLength, pixelFormat, (IntPtr)dibScan0);

			Bitmap result = new Bitmap(interim);

			// Dispose of first storage location.
			interim.Dispose(); interim = null;

			return result;
		}

		internal static Bitmap WithHBitmap(IntPtr dibPtr)
		{
			Type t = typeof(Win32.BITMAPINFOHEADER);
			Win32.BITMAPINFOHEADER info = (Win32.BITMAPINFOHEADER)
				System.Runtime.InteropServices.Marshal.PtrToStructure(dibPtr, t);

			if (info.biSizeImage == 0)
				info.biSizeImage = (((info.biWidth * info.biBitCount + 31) & ~31) >> 3) * Math.Abs(info.biHeight);

			if (info.biClrUsed == 0 && info.biBitCount < 16)
				info.biClrUsed = 1 << info.biBitCount;

			IntPtr 
				dibDataPtr = new IntPtr(dibPtr.ToInt64() + info.biSize + ((info.biCompression == 3 && info.biSize == 40) ? 12 : 0) + info.biClrUsed * 4), 
				bitmapPtr = IntPtr.Zero;

			// GDI+ reads the header at dibPtr and the pixels at dibDataPtr. That pointer skips
			// header, any bit-field masks and palette using the same defaults as WithStreamCtor.
			Win32.GdiStatus status = 
				Win32.GdipCreateBitmapFromGdiDib(dibPtr, dibDataPtr, ref bitmapPtr);

			// Rejections of the input format surface as ArgumentException; other failures surface
			// as a general exception.
			if (bitmapPtr == IntPtr.Zero || 
				status == Win32.GdiStatus.InvalidParameter || 
				status == Win32.GdiStatus.UnknownImageFormat)
				throw new ArgumentException(
					"Unsupported image format for requested operation (must be GDI DIB).");
				
			if (status != Win32.GdiStatus.Ok)
				throw new Exception("Windows GDI error (" + status.ToString() + ").");

			IntPtr hbitmap;

			status = Win32.GdipCreateHBITMAPFromBitmap(bitmapPtr, out hbitmap, 0);

			if (status != Win32.GdiStatus.Ok || hbitmap == IntPtr.Zero)
			{
				Win32.GdippDisposeImage(bitmapPtr);

				throw new Exception("Windows GDI error (" + status.ToString() + ").");
			}

			// FromHbitmap copies the GDI bitmap, so the HBITMAP and the native image can be
			// released once result exists.
			Bitmap interim = Bitmap.FromHbitmap(hbitmap);
			Bitmap result = new Bitmap(interim);

			interim.Dispose(); interim = null;
			Win32.DeleteObject(hbitmap);
			hbitmap = IntPtr.Zero;
			
			status = Win32.GdippDisposeImage(bitmapPtr);
			bitmapPtr = IntPtr.Zero;

			return result;
		}

		#endregion

		#region Private Static Methods

		/// <summary>
		/// Fields are read at their fixed BITMAPINFOHEADER offsets into longs, so the size sum
		/// cannot overflow. Height is not range-checked because a negative height marks top-down
		/// rows.
		/// </summary>
		private static void CheckDibLength(byte[] data)
		{
			int infoLen = Marshal.SizeOf(typeof(Win32.BITMAPINFOHEADER));

			if (data == null || data.Length < infoLen)
				throw new ArgumentException("Insufficient DIB data");

			long biSize = BitConverter.ToInt32(data, 0);
			long biWidth = BitConverter.ToInt32(data, 4);
			long biHeight = BitConverter.ToInt32(data, 8);
			long biBitCount = BitConverter.ToInt16(data, 14);
			int biCompression = BitConverter.ToInt32(data, 16);
			long biSizeImage = BitConverter.ToInt32(data, 20);
			long biClrUsed = BitConverter.ToInt32(data, 32);

			if (biSize < 0 || biWidth < 0 || biBitCount < 0 || biSizeImage < 0 || biClrUsed < 0)
				throw new ArgumentException("Invalid DIB header");

			long colors = (biClrUsed == 0 && biBitCount < 16) ? (1L << (int)biBitCount) : biClrUsed;
			long masks = (biCompression == 3 && biSize == 40) ? 12 : 0;
			long row = ((biWidth * biBitCount + 31) & ~31L) >> 3;
			// A row longer than the data is capped just above data.Length, which still fails below.
			long image = (row <= data.Length || biHeight == 0) ? row * Math.Abs(biHeight) : data.Length + 1L;
			// For uncompressed (0) and bitfield (3) data, the larger of the computed and stated
			// sizes is required. For other compressions the stated size wins, since stride
			// arithmetic does not describe compressed data.
			long pixels = (biCompression == 0 || biCompression == 3)
				? Math.Max(image, biSizeImage)
				: (biSizeImage != 0 ? biSizeImage : image);

			// Example: a 100×100 24-bit image with no palette needs 40 + 0 + 304*100 = 30,440
			// bytes.
			if (biSize + masks + colors * 4 + pixels > data.Length)
				throw new ArgumentException("Insufficient DIB data");
		}

		/// <summary>
		/// Marshals a struct into the start of data, keeping the array pinned only for the copy.
		/// fDeleteOld is false because the target holds no earlier marshaled structure.
		/// </summary>
		private static void RawSerializeInto(object anything, byte[] data)
		{
			int 
				rawsize = Marshal.SizeOf(anything);

			if (rawsize > data.Length)
				throw new ArgumentException("Insufficient buffer");

			GCHandle 
				handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			IntPtr 
				buffer = handle.AddrOfPinnedObject();

			Marshal.StructureToPtr(anything, buffer, false);

			handle.Free();
		}

		#endregion

		#region Nested Class Win32
		/// <summary>
		/// Provides various structures and unmanaged methods required by the other methods of 
		/// <see cref="DibToImage"/>.
		/// </summary>
		public class Win32
		{
			#region Public Unmanaged Methods

			/// <summary> 
			/// Deletes a GDI object such as a bitmap.
			/// </summary> 
			[DllImport("gdi32.dll", 
				 CallingConvention=CallingConvention.Winapi, 
				 SetLastError=true, 
				 ExactSpelling=true)]
			public static extern bool DeleteObject(IntPtr obj);

			/// <summary> 
			/// Initializes a <see cref="System.Drawing.Bitmap"/> object from a pointer to an GDI DIB.
			/// </summary> 
			[DllImport("gdiplus.dll", 
				 CallingConvention=CallingConvention.Winapi, 
				 SetLastError=true, 
				 ExactSpelling=true)]
			public static extern DibToImage.Win32.GdiStatus GdipCreateBitmapFromGdiDib(
				IntPtr bminfo, IntPtr pixdat, ref IntPtr image);

			/// <summary> 
			/// Creates an HBITMAP object from a <see cref="System.Drawing.Bitmap"/>.
			/// </summary> 
			[DllImport("gdiplus.dll", 
				 CallingConvention=CallingConvention.Winapi, 
				 SetLastError=true, 
				 ExactSpelling=true)]
			public static extern DibToImage.Win32.GdiStatus GdipCreateHBITMAPFromBitmap(
				IntPtr image, out IntPtr hbitmap, int bkg);

			/// <summary> 
			/// Deletes a <see cref="System.Drawing.Bitmap"/> or <see cref="System.Drawing.Imaging.Metafile"/> 
			/// object and frees associated resources.
			/// </summary> 
			[DllImport("gdiplus.dll", 
				 EntryPoint="GdipDisposeImage", 
				 CallingConvention=CallingConvention.Winapi, 
				 SetLastError=true, 
				 ExactSpelling=true)]
			public static extern DibToImage.Win32.GdiStatus GdippDisposeImage(IntPtr image);

			#endregion

			#region Nested Struct BITMAPFILEHEADER (?Packed)
			/// <summary>
			/// From MSDN:  The BITMAPFILEHEADER structure contains information about the type, size, 
			/// and layout of a device-independent bitmap (DIB) file.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack=1)]
			public struct BITMAPFILEHEADER
			{
				[MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
				public char[] Type;

				public int Size;

				public short reserved1;

				public short reserved2;

				public int OffBits;
			}
			#endregion

			#region Nested Struct BITMAPINFOHEADER (Packed)
			/// <summary>
			/// From MSDN:  The BITMAPINFOHEADER structure contains information about the dimensions and 
			/// color format of a device-independent bitmap (DIB).
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack=2)]
			public struct BITMAPINFOHEADER
			{
				public int biSize;

				public int biWidth;

				public int biHeight;

				public short biPlanes;

				public short biBitCount;

				public int biCompression;

				public int biSizeImage;

				public int biXPelsPerMeter;

				public int biYPelsPerMeter;

				public int biClrUsed;

				public int biClrImportant;
			}
			#endregion

			#region Nested Enum GdiStatus
			/// <summary>
			/// Specifies error conditions that may occur during operation of <see cref="DibToImage.Win32"/> 
			/// methods.
			/// </summary>
			public enum GdiStatus
			{
				/// <summary>
				/// Numbering follows GDI+ Status, since native return codes are read directly into
				/// this enum.
				/// </summary>
				Ok = 0,
				GenericError = 1,
				InvalidParameter = 2,
				OutOfMemory = 3,
				ObjectBusy = 4,
				InsufficientBuffer = 5,
				NotImplemented = 6,
				Win32Error = 7,
				WrongState = 8,
				Aborted = 9,
				FileNotFound = 10,
				ValueOverflow = 11,
				AccessDenied = 12,
				UnknownImageFormat = 13,
				FontFamilyNotFound = 14,
				FontStyleNotFound = 15,
				NotTrueTypeFont = 16,
				UnsupportedGdiplusVersion = 17,
				GdiplusNotInitialized = 18,
				PropertyNotFound = 19,
				PropertyNotSupported = 20,
				ProfileNotFound = 21
			}
			#endregion
		}
		#endregion

	}
}
