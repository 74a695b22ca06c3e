using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using DravoNia.Utility;

[StructLayout(LayoutKind.Sequential, Size=168)]
internal struct IpImage
{
    private long storage;

    public static unsafe void CopyImage(IpImage* a, IpImage* b)
    {
        Module1.InitImage(a, b);
    }

    public static unsafe void FreeBuffers(IpImage* a)
    {
        Module1.ReleaseImage(a);
    }
}

namespace FENDEVO {

#region Image classes

#pragma warning disable 1591
[Serializable]
public partial class SVImage : WrapperType, IDisposable, ISerializable, IPixelRowSource
{
    private bool isDisposed;

    private bool isWrapping;

    private unsafe IpImage* ipImage;

    public override unsafe IntPtr Native
    {
        get
        {
            if (isDisposed) {
                throw new ObjectDisposedException(null);
            }
            return new IntPtr((void*)ipImage);
        }
        set
        {
            ipImage = (IpImage*)value.ToPointer();
        }
    }

    /// <summary>
    /// Gets the width of the image.
    /// </summary>
    [Category("Info")]
    public virtual unsafe int Width
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            // Width is read from the first int of the native structure, so that field must stay at
            // offset zero.
            return *(int*)ipImage;
        }
    }

    /// <summary>
    /// Gets the dimensions of the image.
    /// </summary>
    [Category("Info")]
    public virtual Size Size
    {
        get
        {
            return new Size(Width, Height);
        }
    }

    /// <summary>
    /// Gets whether the image is wrapping native image data.
    /// </summary>
    [Category("Info")]
    public bool IsWrapping
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return isWrapping;
        }
    }

    /// <summary>
    ///  Releases resources associated with the object.
    /// </summary>
    /// <param name=""disposing"">Whether to release managed resources.</param>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (isDisposed == false) {
            // A wrapping instance does not own its native data, so it never frees it; the owner
            // (for example a stack) does.
            if (isWrapping == false) {
                Deallocate();
            }
            // Suppressing finalization only on an explicit Dispose keeps the finalizer path free
            // of calls into other managed objects.
            if (disposing == true) {
                GC.SuppressFinalize(this);
            }
            isDisposed = true;
        }
    }

    /// <summary>
    /// Releases the resources associated with the object.
    /// </summary>
    public virtual void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Allocates native image data.
    /// </summary>
    /// <param name=""width"">The width of the image, in pixels.</param>
    /// <param name=""height"">The height of the image, in pixels.</param>
    /// <param name=""precision"">The number of bits per image pixel.</param>
    /// <exception cref=""ObjectDisposedException"">The image object has been disposed.</exception>
    /// <exception cref=""ArgumentException"">The image dimensions are invalid.</exception>
    public virtual unsafe void Allocate(int width, int height, int precision)
    {
        if (isDisposed == true)
            throw new ObjectDisposedException(null);

        // Any previous buffer is released first, so calling Allocate twice does not leak; if
        // construction then fails, the object is left unallocated rather than holding the old
        // image.
        Deallocate();
        try {
            // The native block is 168 bytes, matching the declared size of IpImage; changing one
            // without the other desynchronises managed and native layouts.
            IpImage* buffer = (IpImage*)Module1.@new(168ul);
            IpImage* created = null;
            bool constructed = false;
            try {
                if (buffer != null) {
                    created = Module1.InitImage(buffer, width, height, precision);
                }
                constructed = true;
            }
            finally {
                // If InitImage throws, the raw block from new is freed here so only a fully
                // constructed image is ever stored in ipImage.
                if (constructed == false) {
                    Module1.delete((void*)buffer);
                }
            }
            ipImage = created;
        }
        catch (NullReferenceException) {
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Deallocates native image data.
    /// </summary>
    public unsafe void Deallocate()
    {
        // Deallocate is idempotent: after the first call ipImage is null and later calls do
        // nothing.
        if (ipImage != null) {
            Module1.IsImageValid(ipImage);
            Module1.ReleaseImage(ipImage);
            Module1.delete((void*)ipImage);
            ipImage = null;
        }
    }

    /// <summary>
    /// Sets every pixel in the image to the given value.
    /// </summary>
    /// <param name=""val"">The value to set every pixel.</param>
    public void ConstFill(float val)
    {
        throw new NotImplementedException("Floating point constant fill not implemented yet.");
    }

    public unsafe void SetPixel(int x, int y, int val)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        // Native accessors take row before column, so y and x are swapped here relative to the
        // public signature.
        Module1.SetImagePixelValue(ipImage, y, x, val);
    }

    /// <summary>
    /// Gets the value of a pixel in the image.
    /// </summary>
    /// <param name=""p"">The point on the image.</param>
    /// <returns >The pixel value at the given point.</returns>
    public int GetPixel(Point p)
    {
        return GetPixel(p.X, p.Y);
    }

    public unsafe int GetPixel(int x, int y)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        // Row index is passed first, the reverse of the parameter order.
        return Module1.GetImagePixelValue(ipImage, y, x);
    }

    /// <summary>
    /// Gets the native data pointer.
    /// </summary>
    /// <returns >A pointer to the native image data.</returns>
    public unsafe IntPtr GetDataPtr()
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        return new IntPtr((void*)Module1.GetImageData(ipImage));
    }

    /// <summary>
    /// Sets the pixel data to the specified array.
    /// </summary>
    /// <param name=""pixelData"">The pixel data to write.</param>
    /// <exception cref=""InvalidOperationException"">The image is not allocated.</exception>
    public unsafe void SetData(uint[] pixelData)
    {
        if (pixelData == null){
            throw new ArgumentNullException();
        }
        if (IsAllocated == false) {
            throw new InvalidOperationException("Can't write to image. The image is not allocated.");
        }
        if (Precision != 32) {
            throw new ArgumentException("Can't write to image. The pixel data does not match image precision.");
        }
        // Length is in elements, not bytes: a 640 by 480 image needs exactly 307200 values.
        if (pixelData.Length != Width * Height) {
            throw new ArgumentException("Can't write to image. The pixel data does not match image dimensions.");
        }

        // The array is pinned so the garbage collector cannot move it while native code reads
        // through the raw pointer; the handle is always freed, even if the write throws.
        GCHandle handle = GCHandle.Alloc(pixelData, GCHandleType.Pinned);
        try {
            IntPtr handleAddr = handle.AddrOfPinnedObject();
            this.setData((uint*)handleAddr.ToPointer());
        }
        finally {
            handle.Free();
        }
    }

    /// <summary>
    /// Sets the pixel data to the specified array.
    /// </summary>
    /// <param name=""pixelData"">The pixel data to write.</param>
    /// <exception cref=""InvalidOperationException"">The image is not allocated.</exception>
    public unsafe void SetData(ushort[] pixelData)
    {
        if (pixelData == null){
            throw new ArgumentNullException();
        }
        if (IsAllocated == false) {
            throw new InvalidOperationException("Can't write to image. The image is not allocated.");
        }
        if (Precision != 16) {
            throw new ArgumentException("Can't write to image. The pixel data does not match image precision.");
        }
        if (pixelData.Length != Width * Height) {
            throw new ArgumentException("Can't write to image. The pixel data does not match image dimensions.");
        }

        GCHandle handle = GCHandle.Alloc(pixelData, GCHandleType.Pinned);
        try {
            IntPtr handleAddr = handle.AddrOfPinnedObject();
            this.setData((ushort*)handleAddr.ToPointer());
        }
        finally {
            handle.Free();
        }
    }

    /// <summary>
    /// Sets the pixel data to the specified array.
    /// </summary>
    /// <param name=""pixelData"">The pixel data to write.</param>
    /// <exception cref=""InvalidOperationException"">The image is not allocated.</exception>
    public unsafe void SetData(byte[] pixelData)
    {
        if (pixelData == null) {
            throw new ArgumentNullException();
        }
        if (IsAllocated == false) {
            throw new InvalidOperationException("Can't write to image. The image is not allocated.");
        }

        // Byte length depends on precision: at 16 bits a 100 by 10 image needs 2 bytes per pixel,
        // 200 bytes per row and 2000 bytes in all. Precisions below 8 give zero bytes per pixel,
        // so only an empty array would pass.
        int bytesPerPixel = Precision / 8;
        int rowStride = Width*bytesPerPixel;
        if (pixelData.Length != Height * rowStride) {
            throw new ArgumentException("Can't write to image. The pixel data does not match image dimensions.");
        }

        GCHandle handle = GCHandle.Alloc(pixelData, GCHandleType.Pinned);
        try {
            IntPtr handleAddr = handle.AddrOfPinnedObject();
            this.setData((byte*)handleAddr.ToPointer());
        }
        finally {
            handle.Free();
        }
    }

    /// <summary>
    /// Sets the image data from a Bitmap.
    /// </summary>
    /// <param name=""bmp"">The Bitmap containing the source image.</param>
    /// <exception cref=""ArgumentNullException""></exception>
    public void SetFrom(Bitmap bmp)
    {
        if (bmp == null) {
            throw new ArgumentNullException("bmp");
        }
        // The old buffer is dropped before the luminance channel is extracted; if extraction
        // throws, this image is left unallocated.
        Deallocate();
        byte[] data = ImageUtil.GetChannel(bmp, RGB.Luminance);
        // Luminance is one byte per pixel, so the image is always 8-bit and the byte array length
        // equals width times height.
        this.Allocate(bmp.Width, bmp.Height, 8);
        this.SetData(data);
    }

    /// <summary>
    /// Sets the image data from an SVImage.
    /// </summary>
    /// <param name=""image"">The SVImage source image.</param>
    /// <exception cref=""ArgumentException"">The source image is not allocated.</exception>
    public unsafe void SetFrom(SVImage image)
    {
        if (image.IsAllocated == false) {
            throw new ArgumentException("Image to copy is not allocated.");
        }
        // The source must be checked before this point because this image is released first;
        // copying an image into itself would read freed data.
        Deallocate();
        IpImage* buffer = (IpImage*)Module1.@new(168ul);
        IpImage* created = null;
        bool constructed = false;
        try {
            if (buffer != null) {
                created = Module1.InitImage(buffer, (IpImage*)image.Native.ToPointer());
            }
            constructed = true;
        }
        finally {
            if (constructed == false) {
                Module1.delete((void*)buffer);
            }
        }
        ipImage = created;
    }

    /// <summary>
    /// Saves the image to the specified location.
    /// </summary>
    /// <param name=""path"">The path to save the file including the filename.</param>
    /// <returns >True if the file was saved successfully, false otherwise.</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Save(string path)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }

        IntPtr pStr = IntPtr.Zero;
        // The path is marshalled as ANSI, so characters outside the current code page are not
        // preserved; the buffer is freed on both return paths.
        pStr = Marshal.StringToHGlobalAnsi(path);
        sbyte* psbyte = (sbyte*)pStr.ToPointer();
        if (Module1.SaveImage(ipImage, psbyte) == false) {
            Marshal.FreeHGlobal(pStr);
            return false;
        }
        Marshal.FreeHGlobal(pStr);
        return true;
    }

    /// <summary>
    /// Counts the number of non-zero pixels for binary images.
    /// </summary>
    /// <returns >The number of non-zero pixels.</returns>
    public unsafe int GetCount()
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        return Module1.GetImageBitDepth(ipImage);
    }

    /// <summary>
    /// Sums the pixel values in the image.
    /// </summary>
    /// <returns >The sum of the pixel values in the image.</returns>
    public unsafe int GetSum()
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        return (int)Module1.GetImageDataSize(ipImage);
    }

    /// <summary>
    /// Creates an image with native storage but no pixels yet, so it can receive a result.
    /// </summary>
    public unsafe SVImage()
    {
        ipImage = Module1.CreateImage((IpImage*)Module1.@new(168ul));
    }

    /// <summary>
    /// Wraps native image data; a wrapping instance never frees it.
    /// </summary>
    public unsafe SVImage(IntPtr native, [MarshalAs(UnmanagedType.U1)] bool wrapping)
    {
        ipImage = (IpImage*)native.ToPointer();
        isWrapping = wrapping;
    }

    public SVImage(int width, int height, int precision)
    {
        Allocate(width, height, precision);
    }

    public SVImage(Size size, int precision)
    {
        Allocate(size.Width, size.Height, precision);
    }

    /// <summary>
    /// Creates a copy of the given image.
    /// </summary>
    public SVImage(SVImage image)
    {
        SetFrom(image);
    }

    /// <summary>
    /// Creates an image from pixel bytes; the precision follows from the bytes per pixel.
    /// </summary>
    public SVImage(byte[] pixelData, int width, int height)
    {
        if (pixelData == null) {
            throw new ArgumentNullException("pixelData");
        }
        Allocate(width, height, width * height == 0 ? 8 : pixelData.Length / (width * height) * 8);
        SetData(pixelData);
    }

    protected SVImage(SerializationInfo info, StreamingContext context)
    {
        Allocate(info.GetInt32("Width"), info.GetInt32("Height"), info.GetInt32("Precision"));
        SetData((byte[])info.GetValue("Data", typeof(byte[])));
    }

    ~SVImage()
    {
        Dispose(false);
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("Width", Width);
        info.AddValue("Height", Height);
        info.AddValue("Precision", Precision);
        info.AddValue("Data", GetData());
    }

    /// <summary>
    /// Gets the height of the image.
    /// </summary>
    [Category("Info")]
    public virtual unsafe int Height
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            return Module1.GetImageHeight(ipImage);
        }
    }

    /// <summary>
    /// Gets the number of bits per pixel.
    /// </summary>
    [Category("Info")]
    public virtual unsafe int Precision
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            return Module1.GetImagePrecision(ipImage);
        }
    }

    /// <summary>
    /// Gets whether the image holds native pixel data.
    /// </summary>
    [Browsable(false)]
    public unsafe bool IsAllocated
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return ipImage != null && Module1.IsAllocated(ipImage);
        }
    }

    public override unsafe long Cost
    {
        get
        {
            return (IsAllocated == false ? 0 : (long)Module1.GetImageStride(ipImage) * Height);
        }
    }

    /// <summary>
    /// Gets a copy of the pixel data, row after row.
    /// </summary>
    public unsafe byte[] GetData()
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        byte[] data = new byte[Cost];
        Marshal.Copy(GetDataPtr(), data, 0, data.Length);
        return data;
    }

    public unsafe ushort[] GetDataAsShort()
    {
        if (Precision != 16) {
            throw new InvalidOperationException("Image precision is not 16 bits.");
        }
        ushort[] data = new ushort[Width * Height];
        byte[] bytes = GetData();
        Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
        return data;
    }

    /// <summary>
    /// Gets a copy of one row of pixel data.
    /// </summary>
    public unsafe byte[] GetRow(int index)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        if (index < 0 || index >= Height) {
            throw new ArgumentOutOfRangeException("index");
        }
        byte[] row = new byte[Module1.GetImageStride(ipImage)];
        Marshal.Copy(new IntPtr(Module1.GetRowData(ipImage, index)), row, 0, row.Length);
        return row;
    }

    /// <summary>
    /// Gets a new image holding the given region of this image.
    /// </summary>
    public unsafe SVImage GetCrop(int x, int y, int width, int height)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        SVImage crop = new SVImage(width, height, Precision);
        SVImageProcessor.Default.GetRoi(this, new SVRoi(x, y, x + width - 1, y + height - 1), crop, 0);
        return crop;
    }

    /// <summary>
    /// Writes the given image into this image with its top-left corner at (x, y).
    /// </summary>
    public unsafe void SetFromCrop(int x, int y, SVImage image)
    {
        if (IsAllocated == false || image.IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        SVImageProcessor.Default.CopyRoi(image, this, new SVRoi(x, y, x + image.Width - 1, y + image.Height - 1));
    }

    /// <summary>
    /// Sets the image data from a native row-wise image.
    /// </summary>
    public unsafe void SetFromRowWise(IntPtr rowWiseImage)
    {
        Deallocate();
        IpImage* buffer = (IpImage*)Module1.@new(168ul);
        ipImage = Module1.InitImage(buffer, (IpRowWiseImage*)rowWiseImage.ToPointer());
    }

    private unsafe void setData(uint* pixelData)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        bool ret = false;
        try {
            ret = Module1.WriteImageData(ipImage, pixelData, Width, Height);
        }
        catch (Exception e) {
            throw new FENDEVOException("Error writing image data.", e);
        }
        if (!ret) {
            throw new FENDEVOException("Error writing image data.");
        }
    }

    private unsafe void setData(ushort* pixelData)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        bool ret = false;
        try {
            ret = Module1.WriteImageData(ipImage, pixelData, Width, Height);
        }
        catch (Exception e) {
            throw new FENDEVOException("Error writing image data.", e);
        }
        if (!ret) {
            throw new FENDEVOException("Error writing image data.");
        }
    }

    private unsafe void setData(byte* pixelData)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        bool ret = false;
        try {
            ret = Module1.WriteImageData(ipImage, pixelData, Width, Height, Precision);
        }
        catch (Exception e) {
            throw new FENDEVOException("Error writing image data.", e);
        }
        if (!ret) {
            throw new FENDEVOException("Error writing image data.");
        }
    }
}

public partial class SVRowWiseImage : WrapperType, IDisposable, IPixelRowSource
{
    // Declarations
    private bool isDisposed;

    private bool isWrapping;

    private unsafe IpRowWiseImage* ipImage;

    public override unsafe IntPtr Native
    {
        get
        {
            if (isDisposed) {
                throw new ObjectDisposedException(null);
            }
            return new IntPtr((void*)ipImage);
        }
        set
        {
            ipImage = (IpRowWiseImage*)value.ToPointer();
        }
    }

    public virtual unsafe int Width
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            return *(int*)ipImage;
        }
    }

    [Category("Info")]
    public virtual Size Size
    {
        get
        {
            return new Size(Width, Height);
        }
    }

    [Category("Info")]
    public bool IsWrapping
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return isWrapping;
        }
    }

    public byte[] this[int index]
    {
        get
        {
            return GetRow(index);
        }
    }

    public override unsafe Int64 Cost
    {
        get
        {
            // Cost is zero when nothing is allocated, so an empty wrapper adds nothing to any
            // total built from it.
            return (ipImage == null ? 0 : Module1.GetRowWiseImageCost((RawRowWiseImage*)ipImage));
        }
    }

    // Methods
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (isDisposed == false) {
            if (isWrapping == false) {
                this.Deallocate();
            }
            if (disposing == true) {
                GC.SuppressFinalize(this);
            }
            isDisposed = true;
        }
    }

    public virtual void Dispose()
    {
        Dispose(true);
    }

    public virtual unsafe void Allocate(int width, int height, int precision)
    {
        if (isDisposed == true)
            throw new ObjectDisposedException(null);

        this.Deallocate();
        try {
            // When wrapping, the existing native object belongs to someone else, so only its
            // buffer is reset and reused rather than a new object being created.
            if (isWrapping == false) {
                // The row-wise native block is 112 bytes, distinct from the 168 bytes used for
                // IpImage.
                IpRowWiseImage* buffer = (IpRowWiseImage*)Module1.@new(112ul);
                IpRowWiseImage* created = null;
                bool constructed = false;
                try {
                    if (buffer != null) {
                        created = Module1.InitRowWiseImage(buffer, width, height, precision);
                    }
                    constructed = true;
                }
                finally {
                    if (constructed == false) {
                        Module1.delete((void*)buffer);
                    }
                }
                ipImage = created;
            }
            else {
                Module1.SetRowWiseImageBuffer(ipImage, width, height, precision);
                Module1.SetRowWiseImageSingleRow(ipImage, 0U);
            }
        }
        catch (NullReferenceException) {
            throw new ArgumentException();
        }
    }

    public unsafe void Deallocate()
    {
        if (ipImage != null) {
            // The native image is always uninitialised, but it is only released and the pointer
            // cleared when this instance owns it; a wrapping instance keeps its pointer.
            Module1.UninitializeRowWiseImage(ipImage);
            if (isWrapping == false) {
                if (ipImage != null) {
                    Module1.ReleaseRowWiseImage(ipImage);
                    Module1.delete((void*)ipImage);
                }
                ipImage = null;
            }
        }
    }

    public unsafe void SetPixel(int x, int y, int val)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        Module1.FillRowWiseImage(ipImage, y, x, val);
    }

    public unsafe int GetPixel(int x, int y)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        return Module1.GetRowWisePixel(ipImage, y, x);
    }

    public unsafe void SetData(uint[] pixelData)
    {
        if (pixelData == null) {
            throw new ArgumentNullException();
        }
        if (IsAllocated == false) {
            throw new InvalidOperationException("Can't write to image. The image is not allocated.");
        }
        if (Precision != 32) {
            throw new ArgumentException("Can't write to image. The pixel data does not match image precision.");
        }
        if (pixelData.Length != Width * Height) {
            throw new ArgumentException("Can't write to image. The pixel data does not match image dimensions.");
        }

        GCHandle handle = GCHandle.Alloc(pixelData, GCHandleType.Pinned);
        try {
            IntPtr handleAddr = handle.AddrOfPinnedObject();
            this.setData((uint*)handleAddr.ToPointer());
        }
        finally {
            handle.Free();
        }
    }

    public unsafe void SetData(ushort[] pixelData)
    {
        if (pixelData == null){
            throw new ArgumentNullException();
        }
        if (IsAllocated == false) {
            throw new InvalidOperationException("Can't write to image. The image is not allocated.");
        }
        if (Precision != 16) {
            throw new ArgumentException("Can't write to image. The pixel data does not match image precision.");
        }
        if (pixelData.Length != Width * Height) {
            throw new ArgumentException("Can't write to image. The pixel data does not match image dimensions.");
        }

        GCHandle handle = GCHandle.Alloc(pixelData, GCHandleType.Pinned);
        try {
            IntPtr handleAddr = handle.AddrOfPinnedObject();
            this.setData((ushort*)handleAddr.ToPointer());
        }
        finally {
            handle.Free();
        }
    }

    public unsafe void SetData(byte[] pixelData)
    {
        if (pixelData == null) {
            throw new ArgumentNullException();
        }
        if (IsAllocated == false) {
            throw new InvalidOperationException("Can't write to image. The image is not allocated.");
        }

        int bytesPerPixel = Precision / 8;
        int rowStride = Width*bytesPerPixel;
        if (pixelData.Length != Height * rowStride) {
            throw new ArgumentException("Can't write to image. The pixel data does not match image dimensions.");
        }

        GCHandle handle = GCHandle.Alloc(pixelData, GCHandleType.Pinned);
        try {
            IntPtr handleAddr = handle.AddrOfPinnedObject();
            this.setData((byte*)handleAddr.ToPointer());
        }
        finally {
            handle.Free();
        }
    }

    public void SetFrom(Bitmap bmp)
    {
        if (bmp == null) {
            throw new ArgumentNullException("bmp");
        }
        // Unlike SVImage.SetFrom, the buffer is not released first; Allocate does that itself,
        // after the channel has been extracted.
        byte[] data = ImageUtil.GetChannel(bmp, RGB.Luminance);
        this.Allocate(bmp.Width, bmp.Height, 8);
        this.SetData(data);
    }

    public unsafe void SetFrom(SVRowWiseImage image)
    {
        if (image.IsAllocated == false) {
            throw new ArgumentException("Image to copy is not allocated.");
        }
        // A wrapping instance lets go of the owner's native object, so the copy below gets a
        // native object of its own instead of reusing the owner's.
        if (isWrapping == true) {
            ipImage = null;
            isWrapping = false;
        }
        // Allocate must run before the copy so the destination buffer has the source dimensions
        // and precision.
        Allocate(image.Width, image.Height, image.Precision);
        Module1.CopyRowWiseImage(ipImage, (IpRowWiseImage*)image.Native.ToPointer());
        // After a copy this instance owns its data, so it will be freed on Dispose.
        isWrapping = false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Save(string path)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }

        IntPtr pStr = IntPtr.Zero;
        pStr = Marshal.StringToHGlobalAnsi(path);
        sbyte* psbyte = (sbyte*)pStr.ToPointer();
        if (Module1.SaveRowWiseImage(ipImage, psbyte) == false) {
            Marshal.FreeHGlobal(pStr);
            return false;
        }
        Marshal.FreeHGlobal(pStr);
        return true;
    }

    /// <summary>
    /// Creates an image with native storage but no pixels yet, so it can receive a result.
    /// </summary>
    public unsafe SVRowWiseImage()
    {
        ipImage = Module1.CreateRowWiseImage((IpRowWiseImage*)Module1.@new(112ul));
    }

    /// <summary>
    /// Wraps native row-wise image data; a wrapping instance never frees it.
    /// </summary>
    public unsafe SVRowWiseImage(IntPtr native, [MarshalAs(UnmanagedType.U1)] bool wrapping)
    {
        ipImage = (IpRowWiseImage*)native.ToPointer();
        isWrapping = wrapping;
    }

    public SVRowWiseImage(int width, int height, int precision)
    {
        Allocate(width, height, precision);
    }

    public SVRowWiseImage(Size size, int precision)
    {
        Allocate(size.Width, size.Height, precision);
    }

    /// <summary>
    /// Creates a copy of the given image.
    /// </summary>
    public SVRowWiseImage(SVRowWiseImage image)
    {
        SetFrom(image);
    }

    /// <summary>
    /// Creates an image from pixel bytes; the precision follows from the bytes per pixel.
    /// </summary>
    public SVRowWiseImage(byte[] pixelData, int width, int height)
    {
        if (pixelData == null) {
            throw new ArgumentNullException("pixelData");
        }
        Allocate(width, height, width * height == 0 ? 8 : pixelData.Length / (width * height) * 8);
        SetData(pixelData);
    }

    ~SVRowWiseImage()
    {
        Dispose(false);
    }

    [Category("Info")]
    public virtual unsafe int Height
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            return Module1.GetImageHeight(ipImage);
        }
    }

    [Category("Info")]
    public virtual unsafe int Precision
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            return Module1.GetImagePrecision(ipImage);
        }
    }

    [Browsable(false)]
    public unsafe bool IsAllocated
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return ipImage != null && Module1.IsAllocated(ipImage);
        }
    }

    /// <summary>
    /// Sets every pixel to the given value.
    /// </summary>
    public unsafe void ConstFill(int val)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        Module1.SetRowWiseImageSingleRow(ipImage, (uint)val);
    }

    /// <summary>
    /// Gets the native pointer to the pixels of a row.
    /// </summary>
    public unsafe IntPtr GetDataPtr(int row)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        if (row < 0 || row >= Height) {
            throw new ArgumentOutOfRangeException("row");
        }
        return new IntPtr((void*)Module1.GetRowData(ipImage, row));
    }

    /// <summary>
    /// Gets a copy of one row of pixel data.
    /// </summary>
    public unsafe byte[] GetRow(int index)
    {
        IntPtr ptr = GetDataPtr(index);
        byte[] row = new byte[Module1.GetImageStride(ipImage)];
        Marshal.Copy(ptr, row, 0, row.Length);
        return row;
    }

    public ushort[] GetRowAsShort(int index)
    {
        byte[] row = GetRow(index);
        ushort[] values = new ushort[row.Length / 2];
        Buffer.BlockCopy(row, 0, values, 0, values.Length * 2);
        return values;
    }

    public uint[] GetRowAsInt(int index)
    {
        byte[] row = GetRow(index);
        uint[] values = new uint[row.Length / 4];
        Buffer.BlockCopy(row, 0, values, 0, values.Length * 4);
        return values;
    }

    /// <summary>
    /// Writes one row of pixel data; the row must hold exactly one row of bytes.
    /// </summary>
    public unsafe void SetRow(int index, byte[] row)
    {
        IntPtr ptr = GetDataPtr(index);
        if (row == null || row.Length != Module1.GetImageStride(ipImage)) {
            throw new ArgumentException("Can't write to image. The row does not match image dimensions.");
        }
        Marshal.Copy(row, 0, ptr, row.Length);
    }

    /// <summary>
    /// Gets a copy of the pixel data, row after row.
    /// </summary>
    public byte[] GetData()
    {
        int height = Height;
        if (height == 0) {
            return new byte[0];
        }
        byte[] data = new byte[Cost];
        int stride = data.Length / height;
        for (int y = 0; y < height; ++y) {
            Buffer.BlockCopy(GetRow(y), 0, data, y * stride, stride);
        }
        return data;
    }

    private unsafe void setData(uint* pixelData)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        bool ret = false;
        try {
            ret = Module1.WriteRowWiseImageData(ipImage, pixelData, Width, Height);
        }
        catch (Exception e) {
            throw new FENDEVOException("Error writing image data.", e);
        }
        if (!ret) {
            throw new FENDEVOException("Error writing image data.");
        }
    }

    private unsafe void setData(ushort* pixelData)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        bool ret = false;
        try {
            ret = Module1.WriteRowWiseImageData(ipImage, pixelData, Width, Height);
        }
        catch (Exception e) {
            throw new FENDEVOException("Error writing image data.", e);
        }
        if (!ret) {
            throw new FENDEVOException("Error writing image data.");
        }
    }

    private unsafe void setData(byte* pixelData)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }
        bool ret = false;
        try {
            ret = Module1.WriteRowWiseImageData(ipImage, pixelData, Width, Height);
        }
        catch (Exception e) {
            throw new FENDEVOException("Error writing image data.", e);
        }
        if (!ret) {
            throw new FENDEVOException("Error writing image data.");
        }
    }
}
#pragma warning restore 1591

/// <summary>
/// Represents the one-dimensional projection of an image through a single axis.
/// </summary>
public class SV1DProjection : WrapperType
{
    #pragma warning disable 1591
    public enum SV1DProjectionType : ushort
    {
        Vertical = 1,
        Horizontal = 0,
        SV_1D_PROJECTION_TYPE_VERTICAL = 1,
        SV_1D_PROJECTION_TYPE_HORIZONTAL = 0
    }

    private unsafe Ip1DProjection* projResult;

    public unsafe SV1DProjection()
    {
        projResult = (Ip1DProjection*)Module1.@new((ulong)sizeof(Ip1DProjection));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool computeProjection(SVRowWiseImage img, SV1DProjection.SV1DProjectionType type, SV1DProjection @out)
    {
        // Horizontal maps to native axis 0 and any other value to axis 1, matching the enum
        // values.
        if (type == SV1DProjection.SV1DProjectionType.Horizontal)
        {
            return Module1.ComputeRowWiseProjection((RawRowWiseImage*)img.Native.ToPointer(), 0, (Ip1DProjection*)@out.Native.ToPointer(), false);
        }
        return Module1.ComputeRowWiseProjection((RawRowWiseImage*)img.Native.ToPointer(), 1, (Ip1DProjection*)@out.Native.ToPointer(), false);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool computeProjection(SVImage img, SV1DProjection.SV1DProjectionType type, SV1DProjection @out)
    {
        if (type == SV1DProjection.SV1DProjectionType.Horizontal)
        {
            return Module1.ComputeImageProjection((NativeImage*)img.Native.ToPointer(), 0, (Ip1DProjection*)@out.Native.ToPointer(), false);
        }
        return Module1.ComputeImageProjection((NativeImage*)img.Native.ToPointer(), 1, (Ip1DProjection*)@out.Native.ToPointer(), false);
    }
    #pragma warning restore 1591

    /// <summary>
    /// Gets and sets the native representation.
    /// </summary>
    public override unsafe IntPtr Native
    {
        get
        {
            return new IntPtr((void*)projResult);
        }
        set
        {
            projResult = (Ip1DProjection*)value.ToPointer();
        }
    }

    /// <summary>
    /// Gets the projection type (vertical, or horizontal).
    /// </summary>
    [Category("Info")]
    public unsafe SV1DProjection.SV1DProjectionType Type
    {
        get
        {
            // Any non-zero leading int is reported as Vertical, not just 1.
            if (*(int*)projResult != 0)
            {
                return SV1DProjectionType.Vertical;
            }
            return SV1DProjectionType.Horizontal;
        }
    }
}
#endregion
#region Stack Classes

/// <summary>
/// Represents the base class for a stack of SVImage instances.
/// </summary>
public partial class SVImageStack : WrapperType, IDisposable
{
    private bool isDisposed;

    private unsafe NativeImageStack* ipStack;

    public unsafe SVImageStack()
    {
        ipStack = (NativeImageStack*)Module1.@new((ulong)sizeof(NativeImageStack));
    }

    public SVImageStack(int numImages) : this()
    {
        Allocate(numImages);
    }

    ~SVImageStack()
    {
        Dispose(false);
    }

    /// <summary>
    /// Gets the number of images in the stack.
    /// </summary>
    [Category("Info")]
    public unsafe int NumImages
    {
        get
        {
            return ipStack == null ? 0 : Module1.GetStackCount(ipStack);
        }
    }

    protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (isDisposed == false) {
            if (ipStack != null) {
                Module1.ClearStack(ipStack);
                Module1.delete(ipStack);
                ipStack = null;
            }
            if (disposing == true) {
                GC.SuppressFinalize(this);
            }
            isDisposed = true;
        }
    }

    /// <summary>
    /// Gets and sets the native data. 
    /// </summary>
    public override unsafe IntPtr Native
    {
        get
        {
            if (isDisposed) {
                throw new ObjectDisposedException(null);
            }
            return new IntPtr((void*)ipStack);
        }
        set
        {
            ipStack = (NativeImageStack*)value.ToPointer();
        }
    }

    /// <summary>
    /// Gets the depth (bits per pixel) of images in the image stack.
    /// </summary>
    [Category("Info")]
    public virtual unsafe int Depth
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            // Depth, width and height are read from image 0, so all images in the stack are taken
            // to share them.
            return Module1.GetStackDepth(ipStack, 0);
        }
    }
    /// <summary>
    /// Gets width of the images in the image stack.
    /// </summary>
    [Category("Info")]
    public unsafe int Width
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            return Module1.GetStackWidth(ipStack, 0);
        }
    }

    /// <summary>
    /// Gets image stack height.
    /// </summary>
    [Category("Info")]
    public unsafe int Height
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            return Module1.GetStackHeight(ipStack, 0);
        }
    }

    /// <summary>
    /// Gets the image stack dimensions.
    /// </summary>
    [Category("Info")]
    public Size Size
    {
        get
        {
            return new Size(Width, Height);
        }
    }

    /// <summary>
    /// Gets whether the image is allocated.
    /// </summary>
    [Browsable(false)]
    public unsafe bool IsAllocated
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            // The stack counts as allocated only when the native object exists and holds images;
            // an allocated but empty stack reports all dimensions as zero.
            return ipStack != null && Module1.StackHasImages(ipStack);
        }
    }

    /// <summary>
    /// Releases the resources associated with the image stack object.
    /// </summary>
    public virtual void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Allocates the native image stack and initializes the images and dimensions.
    /// </summary>
    /// <param name=""width"">Images width.</param>
    /// <param name=""height"">Images height.</param>
    /// <param name=""depth"">Images depth.</param>
    /// <param name=""numImages"">Number of images in the stack.</param>
    /// <exception cref=""ArgumentException"">The dimensions are invalid.</exception>
    /// <exception cref=""ObjectDisposedException"">The image stack has been disposed of.</exception>
    public virtual unsafe void Allocate(int width, int height, int depth, int numImages)
    {
        if (Module1.AllocateStack(ipStack, width, height, depth, numImages) == false) {
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Allocates the native image stack and initializes the number of Images in the stack, the Images must be empty.
    /// </summary>
    /// <param name=""numImages"">Number of images in the stack.</param>
    /// <exception cref=""ArgumentException"">The dimensions are invalid, or images exist in the stack.</exception>
    /// <exception cref=""ObjectDisposedException"">The image stack has been disposed of.</exception>
    public virtual unsafe void Allocate(int numImages)
    {
        if (Module1.AllocateStack(ipStack, numImages) == false) {
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Deallocates the native image stack and clears the images and dimensions.
    /// </summary>
    public unsafe void Deallocate()
    {
        if (Module1.ClearStack(ipStack) == false) {
            throw new SystemException();
        }
    }

    /// <summary>
    /// Gets the image at the specified index.
    /// </summary>
    /// <param name=""imageIndex"">The index of the image.</param>
    /// <returns >The image at the specified index as an Image object.</returns>
    public unsafe SVImage GetImage(int imageIndex)
    {
        // The returned image wraps memory owned by the stack: disposing it frees nothing, and it
        // must not be used after the stack is deallocated.
        return new SVImage(new IntPtr((void*)Module1.GetStackImage(ipStack, imageIndex)), true);
    }

    /// <summary>
    /// Gets the pixel value at a pixel in a specific image in the image stack.
    /// </summary>
    /// <param name=""imageIndex"">The index of the image. </param>
    /// <param name=""x"">The column index of the image pixel. </param>
    /// <param name=""y"">The row index of the image pixel. </param>
    /// <returns >The pixel value.</returns>
    public unsafe int GetPixel(int imageIndex, int x, int y)
    {
        return Module1.GetImagePixelValue(Module1.GetStackImage(ipStack, imageIndex), y, x);
    }

    /// <summary>
    /// Gets the data pointer for a specific image in the image stack.
    /// </summary>
    /// <param name=""imageIndex"">The index of the image. </param>
    /// <returns >A pointer to the image data.</returns>
    public unsafe byte* GetData(int imageIndex)
    {
        return Module1.GetImageData(Module1.GetStackImage(ipStack, imageIndex));
    }

    /// <summary>
    /// Sets the image at a specified index within the image stack.
    /// </summary>
    /// <param name=""sourceData"">The source image.</param>
    /// <param name=""imageIndex"">The destination image index.</param>
    public unsafe void SetImage(SVImage sourceData, int imageIndex)
    {
        Module1.AddImages(Module1.GetStackImage(ipStack, imageIndex), (IpImage*)sourceData.Native.ToPointer());
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Save(string path)
    {
        if (IsAllocated == false) {
            throw new InvalidOperationException("Image is not allocated.");
        }

        IntPtr pStr = IntPtr.Zero;
        pStr = Marshal.StringToHGlobalAnsi(path);
        sbyte* psbyte = (sbyte*)pStr.ToPointer();
        if (Module1.SaveStack(ipStack, psbyte) == false) {
            Marshal.FreeHGlobal(pStr);
            return false;
        }
        Marshal.FreeHGlobal(pStr);
        return true;
    }

    /// <summary>
    /// Gets cropped SVImageStack ROI
    /// </summary>
    /// <param name=""startX"">The column index of the first image pixel. </param>
    /// <param name=""startY"">The row index of the first image pixel. </param>
    /// <param name=""startZ"">The index of the first image. </param>
    /// <param name=""width"">The width of the ROI. </param>
    /// <param name=""height"">The height of the ROI. </param>
    /// <param name=""zDepth"">The number of the images in ROI stack. </param>
    /// <returns >The cropped SVImageStack from original SVImageStack.</returns>
    public SVImageStack GetCroppedSVImageStack(int startX, int startY, int startZ, int width, int height, int zDepth)
    {
        int i;

        if (IsAllocated == false) {
            return null;
        }
        // Returns null rather than throwing when the region runs past the stack. Only the upper
        // bounds are checked, so negative starts are not rejected here.
        if (startX + width > Width || startY + height > Height || startZ + zDepth > NumImages) {
            return null;
        }

        SVImageStack croppedStack = new SVImageStack();
        // The crop keeps the source bit depth so every cropped image can be stored in the new
        // stack.
        croppedStack.Allocate(width, height, Depth, zDepth);

        for (i = 0; i < zDepth; ++i) {
            SVImage inputCurrentImage = GetImage(i + startZ);
            croppedStack.SetImage(inputCurrentImage.GetCrop(startX, startY, width, height), i);
        }
        return croppedStack;
    }

    /// <summary>
    /// Sets cropped SVImageStack to original SVImageStack ROI
    /// </summary>
    /// <param name=""startX"">The column index of the first image pixel. </param>
    /// <param name=""startY"">The row index of the first image pixel. </param>
    /// <param name=""startZ"">The index of the first image. </param>
    /// <param name=""smallerStack"">The source cropped SVImageStack. </param>
    /// <returns >Returns true if processed/converted as expected otherwise false.</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool SetSVImageStackFromROI(int startX, int startY, int startZ, SVImageStack smallerStack)
    {
        int i;

        // The bounds check is the same as for cropping: for example, a 50-wide smaller stack at
        // startX 60 needs a width of at least 110.
        if (smallerStack.Width + startX > Width || smallerStack.Height + startY > Height || smallerStack.NumImages + startZ > NumImages) {
            return false;
        }

        for (i = 0; i < smallerStack.NumImages; ++i) {
            SVImage currentImage = smallerStack.GetImage(i);
            // Each wrapped slice of this stack is written in place, so changes show in this stack
            // directly.
            GetImage(i + startZ).SetFromCrop(startX, startY, currentImage);
        }
        return true;
    }
}

public partial class SVRowWiseImageStack : WrapperType, IDisposable
{
    #pragma warning disable 1591
    private bool isDisposed;

    private unsafe RawRowWiseImageStack* ipStack;

    public unsafe SVRowWiseImageStack()
    {
        ipStack = (RawRowWiseImageStack*)Module1.@new((ulong)sizeof(RawRowWiseImageStack));
    }

    ~SVRowWiseImageStack()
    {
        Dispose(false);
    }

    /// <summary>
    /// Gets the number of images in the stack.
    /// </summary>
    [Category("Info")]
    public unsafe int NumImages
    {
        get
        {
            return ipStack == null ? 0 : Module1.GetStackCount(ipStack);
        }
    }

    protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (isDisposed == false) {
            if (ipStack != null) {
                Module1.ClearStack(ipStack);
                Module1.delete(ipStack);
                ipStack = null;
            }
            if (disposing == true) {
                GC.SuppressFinalize(this);
            }
            isDisposed = true;
        }
    }
    #pragma warning restore 1591

    /// <summary>
    /// Gets and sets the native data. 
    /// </summary>
    public override unsafe IntPtr Native
    {
        get
        {
            if (isDisposed) {
                throw new ObjectDisposedException(null);
            }
            return new IntPtr((void*)ipStack);
        }
        set
        {
            ipStack = (RawRowWiseImageStack*)value.ToPointer();
        }
    }

    /// <summary>
    /// Gets the depth (bits per pixel) of images in the image stack.
    /// </summary>
    [Category("Info")]
    public virtual unsafe int Depth
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            return Module1.GetRowWiseStackDepth(ipStack, 0);
        }
    }
    /// <summary>
    /// Gets width of the images in the image stack.
    /// </summary>
    [Category("Info")]
    public unsafe int Width
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            return Module1.GetRowWiseStackWidth(ipStack, 0);
        }
    }

    /// <summary>
    /// Gets image stack height.
    /// </summary>
    [Category("Info")]
    public unsafe int Height
    {
        get
        {
            if (IsAllocated == false) {
                return 0;
            }
            return Module1.GetRowWiseStackHeight(ipStack, 0);
        }
    }

    /// <summary>
    /// Gets the image stack dimensions.
    /// </summary>
    [Category("Info")]
    public Size Size
    {
        get
        {
            return new Size(Width, Height);
        }
    }

    /// <summary>
    /// Gets whether the image is allocated.
    /// </summary>
    [Browsable(false)]
    public unsafe bool IsAllocated
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return ipStack != null && Module1.IsGzEmpty(ipStack);
        }
    }

    /// <summary>
    /// Releases the resources associated with the image stack object.
    /// </summary>
    public virtual void Dispose()
    {
        // Unlike SVImageStack, this passes false, so finalization is not suppressed here.
        Dispose(false);
    }

    /// <summary>
    /// Allocates the native row wise image stack and initializes the images and dimensions.
    /// </summary>
    /// <param name=""width"">Images width.</param>
    /// <param name=""height"">Images height.</param>
    /// <param name=""depth"">Images depth.</param>
    /// <param name=""numImages"">Number of images in the image stack.</param>
    /// <exception cref=""ArgumentException"">The dimensions are invalid.</exception>
    /// <exception cref=""ObjectDisposedException"">The image stack has been disposed of.</exception>
    public virtual unsafe void Allocate(int width, int height, int depth, int numImages)
    {
        if (Module1.AllocateRowWiseStack(ipStack, width, height, depth, numImages) == false) {
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Allocates the native row wise image stack and initializes the images and dimensions.
    /// </summary>
    /// <param name=""numImages"">Number of images in the image stack.</param>
    /// <exception cref=""ArgumentException"">The dimensions are invalid.</exception>
    /// <exception cref=""ObjectDisposedException"">The image stack has been disposed of.</exception>
    public virtual unsafe void Allocate(int numImages)
    {
        if (Module1.AllocateRowWiseStack(ipStack, numImages) == false) {
            throw new ArgumentException();
        }
    }

    public unsafe void Clear(int value)
    {
        Module1.IsGzValid(ipStack, value);
    }

    /// <summary>
    /// Deallocates the native image stack and clears the images and dimensions.
    /// </summary>
    public unsafe void Deallocate()
    {
        if (Module1.IsGzNonEmpty(ipStack) == false) {
            throw new SystemException();
        }
    }

    /// <summary>
    /// Gets the row wise image at the specified index.
    /// </summary>
    /// <param name=""imageIndex"">The index of the image.</param>
    /// <returns >The image at the specified index as an Image object.</returns>
    public unsafe SVRowWiseImage GetRowWiseImage(int imageIndex)
    {
        return new SVRowWiseImage(new IntPtr((void*)Module1.GetRowWiseStackImage(ipStack, imageIndex)), true);
    }

    /// <summary>
    /// Sets the image at a specified index within the image stack.
    /// </summary>
    /// <param name=""sourceData"">The source image.</param>
    /// <param name=""imageIndex"">The destination image index.</param>
    public unsafe void SetRowWiseImage(SVRowWiseImage sourceData, int imageIndex)
    {
        Module1.CopyRowWiseImage(Module1.GetRowWiseStackImage(ipStack, imageIndex), (IpRowWiseImage*)sourceData.Native.ToPointer());
    }
}

/// <summary>
/// Contains the definitions for the 3D projection operators.
/// </summary>
public class SV3DProjection
{
    #pragma warning disable 3001, 3002, 3010
    /// <summary>
    /// Contains the possible 3D projections.
    /// </summary>
    public enum SV3DProjectionFunction : ushort
    {
        Min = 0,
        Max = 1,
        Median = 2,
        Mean = 3,
        Mask = 4,
        HSEdf = 5,
        SV3DPROJ_MIN = 0,
        SV3DPROJ_MAX = 1,
        SV3DPROJ_MEDIAN = 2,
        SV3DPROJ_MEAN = 3,
        MinIP = 0,
        MaxIP = 1,
        MaximumIntensity = 1,
        MedianIP = 2,
        AverageIP = 3
    }
    #pragma warning restore 3001, 3002, 3010

    private SV3DProjection()
    {
    }

    [Group("Util")]
    private static void CheckInput(SVRowWiseImageStack input)
    {
        // A null stack and an empty stack are both reported as missing data.
        if (input == null || input.IsAllocated == false) {
            throw new ArgumentException("Missing image data");
        }
    }

    [Group("Util")]
    private static void CheckOutput(SVRowWiseImage output)
    {
        if (output == null) {
            throw new ArgumentNullException();
        }
    }

    [Group("3D")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool Projection(SVRowWiseImageStack input, SV3DProjection.SV3DProjectionFunction func, [Result] SVRowWiseImage output)
    {
        // Input must be allocated and output non-null before any native call; both throw rather
        // than return false.
        CheckInput(input);
        CheckOutput(output);
        int @function;
        // Function codes match the enum values 0 to 4. HSEdf has no case, so it falls to the
        // default and returns false without calling native code.
        switch (func)
        {
            case SV3DProjection.SV3DProjectionFunction.Min:
            {
                @function = 0;
                break;
            }
            case SV3DProjection.SV3DProjectionFunction.Max:
            {
                @function = 1;
                break;
            }
            case SV3DProjection.SV3DProjectionFunction.Median:
            {
                @function = 2;
                break;
            }
            case SV3DProjection.SV3DProjectionFunction.Mean:
            {
                @function = 3;
                break;
            }
            case SV3DProjection.SV3DProjectionFunction.Mask:
            {
                @function = 4;
                break;
            }
            default:
            {
                return false;
            }
        }
        return Module1.Compute3DProjection((RawRowWiseImageStack*)input.Native.ToPointer(), (IpRowWiseImage*)output.Native.ToPointer(), @function);
    }
}
#endregion
#region Components

public class SVArc : WrapperType
{
    private unsafe IpArc* arc;

    public override unsafe IntPtr Native
    {
        get
        {
            return new IntPtr((void*)arc);
        }
        set
        {
            arc = (IpArc*)value.ToPointer();
        }
    }

    /// <summary>
    /// The x-coordinate of the arc's center, in pixels.
    /// </summary>
    [Category("Components")]
    [Description("The x-coordinate of the arc's center, in pixels")]
    public unsafe int XCenter
    {
        get
        {
            // XCenter is the first int of the native arc structure; reading and writing go
            // straight to that offset with no null check.
            return *(int*)arc;
        }
        set
        {
            *(int*)arc = value;
        }
    }
}
#endregion
}
