/*
 * Turns image channels, masks and multi-channel fields into GDI+ bitmaps for display, icons,
 * grayscale tracking input and contrast setup. The public ToBitmap overloads check for missing
 * data, build an intensity lookup table and then pick a renderer by comparing the destination size
 * with the source rectangle: shrink in both directions, copy unchanged, or resample. Field
 * rendering collects the combined-channel members with their overlay colors. In Cutoff mode it
 * adds each channel's colorized LUT output into one bitmap with saturation; in the other modes it
 * renders each channel separately, sums the planes in 16-bit accumulators and windows the sums
 * back to 8 bits. Resampling and downsampling walk the source with fixed-point coordinates that
 * carry SHIFT fractional bits. The "Extended" variants first pull a plane along arbitrary right/up
 * axes through GetPlanePixels, then hand it to the frame-based renderers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using ValbeVio.MainGUI.Modeling;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging.Rendering;
using FENDEVO;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using UniColor = System.Drawing.Color;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Views.Imaging{
public static partial class ImageVis{
/// <summary>
///  Scanline shift for image resampling.
/// </summary>
const int SHIFT = 12;
    /// <summary>
    ///  Scanline multiplier for image resampling.
    /// </summary>
const int FACTOR = 1 << SHIFT;

#region Public Functions

// Raw Rendering --------------------------------------------------------

public static Bitmap ToBitmap(Image chan, int z, int t, OnMissing fallback){
    // Renders the whole frame at the channel's own size with no intensity map, so GetLutCurve
    // falls back to its identity curve.
    return ToBitmap(chan, z, t, chan.Size, null, fallback);
}
/// <summary>
/// Uses the full image as the source rectangle, so dst is only the requested output size; the
/// aspect-fit step below may still shrink one of its sides.
/// </summary>
public static Bitmap ToBitmap(Image chan, int z, int t, Size dst, IntensityMap eq, OnMissing fallback){
    return ToBitmap(chan, z, t, new Rectangle(0, 0, chan.Width, chan.Height), dst, eq, fallback);
}
/// <summary>
/// Core single-channel renderer. It first validates input and allocates the output, then renders
/// through the shared LUT, and finally applies the OnMissing policy if the renderer reports that
/// frame data was unavailable.
/// </summary>
public static Bitmap ToBitmap(Image chan, int z, int t, Rectangle src, Size dst,
                              IntensityMap eq, OnMissing fallback){
   // Validate arguments and allocate output bitmap.
    byte[] lut = null;
    Bitmap output = null;
    try{
        // A null or empty channel never reaches a renderer. ReturnNull yields null, Throw raises
        // an error, and any other policy returns a new blank bitmap of the requested size with
        // nothing drawn on it.
        if(chan == null || chan.IsEmpty){
            if(fallback == OnMissing.ReturnNull)
                return null;
            // This exception is thrown inside the try block, so the catch below wraps it: callers
            // receive the "Unable to create" message with this one as the inner exception.
            if(fallback == OnMissing.Throw)
                throw new DravoNiaException(string.Format("{0} is missing data at frame ({1},{2}) ZT.",
                    chan == null || string.IsNullOrEmpty(chan.Name) ? "Channel" : chan.Name, z, t), true);
            // Uses straight ARGB, unlike the premultiplied format of a rendered result.
            return new Bitmap(dst.Width, dst.Height, PixelFormat.Format32bppArgb);
        }
        int maxIndex; bool zeroed;
        // When zeroed is true, the map sends every input to zero and GetLut returns an empty
        // array, so the branch below returns solid black without reading any pixels.
        lut = GetLut(chan, z, t, eq, true, out maxIndex, out zeroed);
        if(zeroed)
            return ImageUtil.MakeBitmap(UniColor.Black, dst.Width, dst.Height);
        // Keeps the source aspect ratio by recomputing one side of dst. Example: src 200×100 into
        // dst 300×300 gives ratio 0.5, so height becomes round(300×100/200) = 150 and the output
        // is 300×150. A square source leaves dst unchanged.
        double srcRatio = (double)src.Height / src.Width;
        if(srcRatio > 1)
            dst.Width = (int)Math.Round(dst.Height * src.Width / (double)src.Height);
        else if(srcRatio < 1)
            dst.Height = (int)Math.Round(dst.Width * src.Height / (double)src.Width);
        // Premultiplied ARGB is safe here because every channel renderer writes alpha 0xFF, so the
        // premultiplied and straight values are identical.
        output = new Bitmap(dst.Width, dst.Height, PixelFormat.Format32bppPArgb);
    }catch(Exception e){
        // Any failure while choosing the LUT or allocating the bitmap, including the deliberate
        // throw above, is reported with the channel name and the already-adjusted output size.
        throw new DravoNiaException(string.Format("Unable to create {1}×{2} bitmap for rendering {0}.",
            chan == null || string.IsNullOrEmpty(chan.Name) ? "channel" : chan.Name, dst.Width, dst.Height),
            true ,e);
    }
    // Render appropriately.
    bool found = false;
    try{
        // Downsampling is used only when both sides shrink. An exact size match copies pixels
        // directly. Every other case, including one side growing while the other shrinks, goes to
        // the resampler.
        if(dst.Width < src.Width && dst.Height < src.Height)
            found = RenderDownsampled(chan, z, t, src, lut, output);
        else if(dst.Width == src.Width && dst.Height == src.Height)
            found = RenderUnscaled(chan, z, t, src, lut, output);
        else
            found = RenderResampled(chan, z, t, src, lut, output);
     }catch(Exception e){
        // Only access violations and null references get diagnostics. The log compares the frame
        // set's plane count and plane length with what the channel's own geometry implies, then
        // the error is rethrown with the channel description. Any other exception propagates
        // unchanged.
        if(e is AccessViolationException || e is NullReferenceException){
            MainForm.Debug(chan.Tags);
            FrameSet fs = chan.FrameSet;
            if(fs == null)
                MainForm.Debug("NULL frame set");
            else{
                // Example of the expected length: a 512×512 channel at 2 bytes per pixel should
                // report a frame area of 524,288.
                MainForm.Debug("Frames = {0} (should be {1})", fs.Dimensions.Planes, chan.ByteDims.Planes);
                MainForm.Debug("Frane Length = {0} (should be {1})",
                    fs.Dimensions.Area, chan.Width * chan.Height * chan.Bpp);
             }
            // A channel without a field, or with an empty ID, is described as temporary because
            // there is no parent field to name in the message.
            if(chan.Field == null || chan.ID == Guid.Empty)
                throw new DravoNiaException(string.Format(
                    "Unable to render temporary channel \"{0}\" ({1}×{2}×{3}×{4}, {5}bpp).\n\nSee the log for more info.",
                    chan.Name, chan.Width, chan.Height, chan.Depth, chan.Span, chan.Precision),
                    true, e);
            else
                throw new DravoNiaException(string.Format(
                    "Unable to render channel \"{0}\" ({1}×{2}×{3}×{4}, {5}bpp), position {6} of \"{7}\" ({8}×{9}×{10}×{11}, {12}bpp).\n\nSee the log for more info.",
                    chan.Name, chan.Width, chan.Height, chan.Depth, chan.Span, chan.Precision,
                    chan.Field.Channels.IndexOf(chan), chan.Field.Name,
                    chan.Field.BaseGrid.Width, chan.Field.BaseGrid.Height, chan.Field.BaseDepth, chan.Field.BaseSpan, chan.Field.BasePrecision),
                    true, e);
        }else
            throw;
    }
    // Fallback if data unavailable.
    if(!found){
        // Reached when the renderer returned false, meaning a source row or frame was unavailable.
        // ReturnNull and Throw dispose the bitmap first. Any other policy returns the bitmap as
        // partially drawn.
        if(fallback == OnMissing.ReturnNull){
            output.Dispose();
            return null;
        }
        if(fallback == OnMissing.Throw){
            output.Dispose();
            throw new DravoNiaException(string.Format("{0} is missing data at frame ({1},{2}) ZT.",
                string.IsNullOrEmpty(chan.Name) ? "Channel" : chan.Name, z, t), true);
        }
    }
    return output;
}

/// <summary>
/// Builds a 256-entry-or-larger ARGB table from a single color, passing 0xFF for 8-bit masks and -1
/// otherwise, then renders through the table-based overload below.
/// </summary>
public static Bitmap ToBitmap(Image mask, int z, int t, Rectangle roi, Size dst,
                              UniColor color, OnMissing fallback){
    return ToBitmap(mask, z, t, roi, dst, ImageUtil.GetColorLut(color,
        mask.Precision == 8 ? 0xFF : -1, true), fallback);
}
/// <summary>
/// Mask renderer: each source value indexes an int ARGB table, and the result is written as one
/// whole pixel.
/// </summary>
public static Bitmap ToBitmap(Image mask, int z, int t, Rectangle roi, Size dst,
                              int[] argbLut, OnMissing fallback){
     // Validate arguments and allocate output bitmap.
    Bitmap output = null;
    try{
        // Applies the same missing-data policy as the channel path, but names the object "Mask" in
        // messages.
        if(mask == null || mask.IsEmpty){
            if(fallback == OnMissing.ReturnNull)
                return null;
            if(fallback == OnMissing.Throw)
                throw new DravoNiaException(string.Format("{0} is missing data at frame ({1},{2}) ZT.",
                    mask == null || string.IsNullOrEmpty(mask.Name) ? "Mask" : mask.Name, z, t), true);
            return new Bitmap(dst.Width, dst.Height, PixelFormat.Format32bppArgb);
        }
        // A null table defaults to a white color LUT. A supplied table with fewer than 256 entries
        // is rejected, so every 8-bit value has an entry.
        if(argbLut == null)
            argbLut = ImageUtil.GetColorLut(UniColor.White, mask.Precision == 8 ? 0xFF : -1, true);
        else if(argbLut.Length < 256)
            throw new ArgumentException(string.Format("Invalid color LUT length ('{0}').", argbLut.Length));
        // Straight (non-premultiplied) ARGB, so each table entry's alpha is stored exactly as
        // given.
        output = new Bitmap(dst.Width, dst.Height, PixelFormat.Format32bppArgb);
    }catch(Exception e){
        throw new DravoNiaException(string.Format("Unable to create {1}×{2} bitmap for rendering {0}.",
            mask == null || string.IsNullOrEmpty(mask.Name) ? "mask" : mask.Name, dst.Width, dst.Height),
            true ,e);
    }
    // Render appropriately.
    bool found = false;
    try{
        // The selection order differs from the channel path. Any growing side sends the mask to
        // the resampler, and downsampling is left for sizes that shrink or match on each side
        // without being equal. Example: roi 100×100 into dst 50×200 is resampled.
        if(dst.Width == roi.Width && dst.Height == roi.Height)
            found = RenderMaskUnscaled(mask, z, t, roi, argbLut, output);
        else if(dst.Width > roi.Width || dst.Height > roi.Height)
            found = RenderMaskResampled(mask, z, t, roi, argbLut, output);
        else
            found = RenderMaskDownsampled(mask, z, t, roi, argbLut, output);
    }catch(Exception e){
        // Same diagnostic logging as the channel path.
        if(e is AccessViolationException || e is NullReferenceException){
            MainForm.Debug(mask.Tags);
            FrameSet fs = mask.FrameSet;
            if(fs == null)
                MainForm.Debug("NULL frame set");
            else{
                MainForm.Debug("Frames = {0} (should be {1})", fs.Dimensions.Planes, mask.ByteDims.Planes);
                MainForm.Debug("Frane Length = {0} (should be {1})",
                    fs.Dimensions.Area, mask.Width * mask.Height * mask.Bpp);
             }
            if(mask.Field == null || mask.ID == Guid.Empty)
                throw new DravoNiaException(string.Format(
                    "Unable to render temporary mask \"{0}\" ({1}×{2}×{3}×{4}, {5}bpp).\n\nSee the log for more info.",
                    mask.Name, mask.Width, mask.Height, mask.Depth, mask.Span, mask.Precision),
                    true, e);
            // Looks up the mask's channel and mask indices only to enrich the error message; they
            // stay -1 if the lookup leaves them untouched.
            int maskIndex = -1, channelIndex = -1;
            ImagingUtility.LookupChannelMaskIndices(mask.Field, mask, ref maskIndex, ref channelIndex);
            throw new DravoNiaException(string.Format(
                "Unable to render mask \"{0}\" ({1}×{2}×{3}×{4}, {5}bpp), position {6} (channel {13} mask {14}) of \"{7}\" ({8}×{9}×{10}×{11}, {12}bpp).\n\nSee the log for more info.",
                mask.Name, mask.Width, mask.Height, mask.Depth, mask.Span, mask.Precision,
                mask.Field.Masks.IndexOf(mask), mask.Field.Name,
                mask.Field.BaseGrid.Width, mask.Field.BaseGrid.Height, mask.Field.BaseDepth, mask.Field.BaseSpan, mask.Field.BasePrecision,
                maskIndex, channelIndex),
                true, e);
        }else
            throw;
    }
    // Fallback if data unavailable.
    if(!found){
        // Same OnMissing handling as the channel path: dispose before returning null or throwing.
        if(fallback == OnMissing.ReturnNull){
            output.Dispose();
            return null;
        }
        if(fallback == OnMissing.Throw){
            output.Dispose();
            throw new DravoNiaException(string.Format("{0} is missing data at frame ({1},{2}) ZT.",
                string.IsNullOrEmpty(mask.Name) ? "Mask" : mask.Name, z, t), true);
        }
    }
    return output;
}

#endregion

/****************************************************************************/

#region Internal Fast Rendering--Simple Scaling Only

private static byte[][][] GetAllPixels(Image image){
    // Reads every plane under one batch scope and returns the pixels indexed as [t][z], each entry
    // a whole plane's bytes. This is needed when the time axis is one of the displayed axes.
    using(new Image.BatchRwScope(image)){
        byte[][][] pixels = new byte[image.Extent.GetSpanCount()][][];
        for(int s = 0; s < image.Extent.Span; s++){
            pixels[s] = new byte[image.Extent.GetDepthCount()][];
            for(int d = 0; d < image.Extent.Depth; d++)
                pixels[s][d] = image.GetPixels(d, s, true);
        }
        return pixels;
    }
}
/// <summary>
/// Collects every depth plane at one time index under a batch scope, indexed by z. It serves plane
/// views where Z is a displayed axis but T is not.
/// </summary>
private static byte[][] GetTPixels(Image image, int t){
    using(new Image.BatchRwScope(image)){
        byte[][] pixels = new byte[image.Extent.GetDepthCount()][];
        for(int d = 0; d < image.Extent.Depth; d++)
            pixels[d] = image.GetPixels(d, t, true);
        return pixels;
    }
}
/// <summary>
/// Gets planar pixels for specified ROI (after axes and discretionary offsets applied).
/// </summary>
private unsafe static byte[] GetPlanePixels(Image image, Rectangle roi,
                                            int planeX, int planeY, int planeZ, int planeT,
                                            Axis rightAxis, Axis upAxis,
                                            out int outWidth, out int outHeight){
    // xe and ye point at whichever of the four local coordinates the right and up axes drive.
    // Writing through them moves the sample position along that axis, while the other coordinates
    // keep the supplied plane offsets.
    int* xe = rightAxis == Axis.X ? &planeX : (rightAxis == Axis.Y ? &planeY :
        (rightAxis == Axis.Z ? &planeZ : &planeT));
    int* ye = upAxis == Axis.X ? &planeX : (upAxis == Axis.Y ? &planeY :
        (upAxis == Axis.Z ? &planeZ : &planeT));
    int imgWid = image.Width, imgHgt = image.Height;
    // Repeats the pointer selection by switch; any axis value not listed falls back to X.
    switch(upAxis){
        case DravoNia.Imaging.Axis.X: ye = &planeX;
            break;
        case DravoNia.Imaging.Axis.Y: ye = &planeY;
            break;
        case DravoNia.Imaging.Axis.Z: ye = &planeZ;
            var sZ = image.Extent.GetDepthCount();
            break;
        case DravoNia.Imaging.Axis.T: ye = &planeT;
            int sT = image.Extent.GetSpanCount();
            break;
        default: ye = &planeX;
            break;
    }
    switch(rightAxis){
        case DravoNia.Imaging.Axis.X: xe = &planeX;
            break;
        case DravoNia.Imaging.Axis.Y: xe = &planeY;
            break;
        case DravoNia.Imaging.Axis.Z: xe = &planeZ;
            var sZ = image.Extent.GetDepthCount();
            break;
        case DravoNia.Imaging.Axis.T: xe = &planeT;
            var sT = image.Extent.GetSpanCount();
            break;
        default: xe = &planeX;
            break;
    }
    // The output holds roi.Width × roi.Height pixels at the image's bytes per pixel, packed with
    // no padding between rows.
    int wid = roi.Width, hgt = roi.Height;
    int bpp = image.Bpp;
    byte[] plane = new byte[wid * hgt * bpp];
    byte[][][] allPixels;
    // Fetches as little as the view needs. A T axis needs every frame. An X/Y view needs one
    // plane, so the Z and T indices reset to 0 because that array holds only that plane. Otherwise
    // Z is displayed, so all depth planes at planeT are loaded and T resets to 0.
    if(rightAxis == Axis.T || upAxis == Axis.T)
        allPixels = GetAllPixels(image);
    else if((rightAxis == Axis.X || rightAxis == Axis.Y) &&
            (upAxis == Axis.X || upAxis == Axis.Y))
    {
        allPixels = new byte[1][][];
        allPixels[0] = new byte[1][];
        allPixels[0][0] = image.GetPixels(planeZ, planeT, true);
        planeT = planeZ = 0;
    }else{
        allPixels = new byte[1][][];
        allPixels[0] = GetTPixels(image, planeT);
        planeT = 0;
    }
    // With X as the right axis, each output row is a contiguous run of one source row, so whole
    // rows are block-copied. The row is chosen by planeY, which the loop updates through ye when Y
    // is the up axis.
    if(rightAxis == Axis.X){
        int dst = 0;
        if(bpp == 1){
            // The only caller in this file passes an ROI at the origin, so rows run from 0 to hgt
            // - 1.
            for(int yd = roi.Y; yd < hgt; yd += 1){
                *ye = yd;
                // Example: with imgWid 512, planeY 3 and roi.X 0, the copy starts at byte 1536 and
                // takes wid bytes.
                Buffer.BlockCopy(allPixels[planeT][planeZ], planeY * imgWid + roi.X,
                    plane, dst, wid);
                dst += wid;
            }
        }else{
            // For multi-byte pixels, both the row offset and the column offset scale by bpp.
            int srcStride = imgWid * bpp;
            for(int yd = roi.Y; yd < hgt; yd += 1){
                *ye = yd;
                Buffer.BlockCopy(allPixels[planeT][planeZ], planeY * srcStride + roi.X * bpp,
                    plane, dst, wid * bpp);
                dst += wid * bpp;
            }
        }
    }else{
        // When the right axis is not X, consecutive output pixels are not adjacent in the source,
        // so each one is gathered individually through the axis pointers.
        fixed(byte* pPlane = plane){
            byte* dst = pPlane;
            switch(bpp){
                // 8-bit case: planeX and planeY index within the plane, while planeZ and planeT
                // pick the plane array.
                case 1:
                    for(int yd = roi.Y; yd < hgt; yd += 1){
                        *ye = yd;
                        for(int xd = roi.X; xd < wid; xd += 1){
                            *xe = xd;
                            *dst++ = allPixels[planeT][planeZ][planeY * imgWid + planeX];
                        }
                    }
                    break;
                // 16-bit case: copies both stored bytes in their original order, so downstream
                // 16-bit readers see the same layout.
                case 2:
                    int stride = imgWid * 2;
                    for(int yd = roi.Y; yd < hgt; yd += 1){
                        *ye = yd;
                        for(int xd = roi.X; xd < wid; xd += 1){
                            *xe = xd;
                            *dst++ = allPixels[planeT][planeZ][planeY * stride + planeX * 2];
                            *dst++ = allPixels[planeT][planeZ][planeY * stride + planeX * 2 + 1];
                        }
                    }
                    break;
                // Any other pixel size copies bpp bytes per pixel in order.
                default:
                    for(int yd = roi.Y; yd < hgt; yd += 1){
                        *ye = yd;
                        for(int xd = roi.X; xd < wid; xd += 1){
                            *xe = xd;
                            for(int i = 0; i < bpp; i++)
                                *dst++ = allPixels[planeT][planeZ][planeY * imgWid * bpp + planeX * bpp + i];
                        }
                    }
                    break;
            }
        }
    }
    // The reported size is the ROI size, which the frame renderers use as the source width and
    // height.
    outWidth = wid;
    outHeight = hgt;
    return plane;
}
/// <summary>
/// Gets planar pixels for specified plane (after axes and discretionary offsets applied).
/// </summary>
private unsafe static byte[] GetPlanePixels(Image image,
                                            int planeX, int planeY, int planeZ, int planeT,
                                            Axis rightAxis, Axis upAxis,
                                            out int outWidth, out int outHeight){
    // The plane size comes from the extent counts along the two chosen axes. Example: right Z and
    // up Y gives width = depth count and height = Y count.
    Rectangle roi = new Rectangle(Point.Empty, image.Extent.GetDimCounts(rightAxis, upAxis));
    return GetPlanePixels(image, roi, planeX, planeY, planeZ, planeT, rightAxis, upAxis,
        out outWidth, out outHeight);
}
#endregion

#region No Image and Icons

/// <summary>
///  Draws a message indicating that no image is available.
/// </summary>
public static void DrawNoImage(Graphics g, RectangleF clip, RectangleF bounds, Font font, bool cacheable){
    // Paints the clip black first, so both the message and the icon sit on a black background.
    g.FillRectangle(Brushes.Black, clip);
    string msg = "No Image";
    SizeF size = g.MeasureString(msg, font);
     // If not enough room to draw the message, draw the circle-and-slash instead.
    if(size.Width > clip.Width || size.Height > clip.Height){
        float dim = 8.0F;
        if(dim >= clip.Width - 1 || dim >= clip.Height - 1)
            return;
        RectangleF r = new RectangleF(bounds.X + (bounds.Width - dim) / 2, bounds.Y +
            (bounds.Height - dim) / 2, dim, dim);
        g.DrawEllipse(Pens.White, r);
        // Shrinks the rectangle by 2 pixels on each side so the slash ends inside the circle.
        r.Inflate(-2f, -2f);
        g.DrawLine(Pens.White, new PointF(r.Right, r.Y), new PointF(r.X, r.Bottom));
        return;
    }
     // Position message window.
    RectangleF window = new RectangleF(bounds.X + (bounds.Width - size.Width) / 2, bounds.Y +
        (bounds.Height - size.Height) / 2, size.Width, size.Height);
     // Opaque rendering (e.g. image tiles).
    if(cacheable){
        if(clip.IntersectsWith(window))
            g.DrawString(msg, font, Brushes.White, window);
        return;
     // Transparent rendering (e.g. mask overlays).
    }
    // Transparent rendering keeps the message visible by clamping it into the clip when it would
    // not fully fit, and draws it gray in that case to set it apart from the centered white text.
    if(!clip.Contains(window)){
        window.X = MathUtil.Clamp(window.X, clip.X, clip.Right - window.Width);
        window.Y = MathUtil.Clamp(window.Y, clip.Y, clip.Bottom - window.Height);
        g.DrawString(msg, font, Brushes.Gray, window);
    }else
        g.DrawString(msg, font, Brushes.White, window);
}

/// <summary>
/// Sizes the icon so its longer side equals largestDim, using integer division. Example: a 400×200
/// channel with largestDim 64 gives 64×32.
/// </summary>
public static Bitmap RenderImageIcon(Image channel, int largestDim, int t = 0, int z = 0){
     // Figure out minimal size.
    Size size = new Size();
    if(channel.Width > channel.Height){
        size.Width = largestDim;
        size.Height = (int)channel.Height * largestDim / channel.Width;
    }else{
        size.Width = (int)channel.Width * largestDim / channel.Height;
        size.Height = largestDim;
    }
     // Determine mapping from a planar alias of the channel.
    Rectangle roi = new Rectangle(0, 0, channel.Width, channel.Height);
    // The intensity mapping is computed from a planar alias at the requested z and t, so the
    // icon's contrast reflects that frame only.
    Image channel2d = channel.CreateAlias(z, t);
    IntensityMap eq = GlobalOperations.GetChannelMapping(channel2d, true);
     // Fitting!
    return ToBitmap(channel, z, t, roi, size, eq, OnMissing.Throw);
}

#endregion

#region Field Rendering

/// <summary>
/// Renders the whole base grid at native size with no intensity maps supplied.
/// </summary>
public static Bitmap ToBitmap(Field fov, int z, int t,  OnMissing fallback){
    var roi = new Rectangle(Point.Empty, fov.BaseGrid);
    return ToBitmap(fov, z, t, roi, roi.Size, null, fallback);
}
/// <summary>
/// Same as the previous overload but with per-channel maps, indexed like the field's channel list.
/// </summary>
public static Bitmap ToBitmap(Field fov, int z, int t, IntensityMap[] eq, OnMissing fallback){
    var roi = new Rectangle(Point.Empty, fov.BaseGrid);
    return ToBitmap(fov, z, t, roi, roi.Size, eq, fallback);
}
/// <summary>
/// Uses the default plane: offsets 0,0 with X to the right and Y up.
/// </summary>
public static Bitmap ToBitmap(Field fov, int z, int t, Rectangle roi, Size dst,
                              IntensityMap[] eq, OnMissing fallback){
    return ToBitmap(fov, z, t, 0, 0, Axis.X, Axis.Y, roi, dst, eq, fallback);
}

/// <summary>
/// 1 &lt;&lt; 26 is 67,108,864 pixels. Render compares image area against a quarter of this,
/// 16,777,216 pixels (for example 4096×4096), to force Cutoff merging and a full garbage
/// collection. The field is public and mutable, so changing it shifts both behaviors.
/// </summary>
public static int SizeThreshold = 1 << 26; // After that it gets really slow.

/// <summary>
/// Composite field renderer. It gathers the displayable channels, renders them with the configured
/// merge mode, and if that fails retries with up to the first three channels in fixed colors.
/// </summary>
public static Bitmap ToBitmap(Field fov, int z, int t, int x, int y, Axis rightAxis, Axis upAxis,
                              Rectangle roi, Size dst, IntensityMap[] inputEq, OnMissing fallback)
{
     // Collect list of displayable channels.
    List<Image> channels;
    List<UniColor> colors;
    List<IntensityMap> outputEq;
    Bitmap output = null;
    try{
        // Only combined-channel members whose plane size matches the field's extent along the
        // chosen axes are collected.
        GetColorChannelConfig(fov, rightAxis, upAxis, out channels, out colors, inputEq, out outputEq);
        // An empty channel list applies the fallback policy. Its ArgumentNullException is thrown
        // inside the try, so the catch below wraps it.
        if(channels.Count == 0){
            if(fallback == OnMissing.ReturnNull)
                return null;
            if(fallback == OnMissing.Throw)
                throw new ArgumentNullException("fov");
            return new Bitmap(dst.Width, dst.Height, PixelFormat.Format32bppArgb);
        }
        // The merge renderers write opaque pixels, so premultiplied storage matches straight ARGB.
        output = new Bitmap(dst.Width, dst.Height, PixelFormat.Format32bppPArgb);
    }catch(Exception e){
        throw new DravoNiaException(string.Format("Unable to create {1}×{2} bitmap for rendering {0}.",
            fov == null || string.IsNullOrEmpty(fov.Name) ? "FOV" : fov.Name,
            dst.Width, dst.Height),
            true ,e);
    }
    bool found = true;
    // When Render reports failure, the list is rebuilt from the field's first channels regardless
    // of combined membership. One channel gets black; two or more get red and lime, and a third
    // gets blue. This retry uses the default X/Y plane.
    if(!Render(channels.ToArray(), z, t, x, y, rightAxis, upAxis, roi, outputEq.ToArray(), colors.ToArray(), Settings.CombinedChannelMergeMode, output)){
        channels.Clear();
        colors.Clear();
        // A field with no channels at all returns null on this path, whatever the fallback policy.
        if(fov.Channels.Count == 0)
            return null;
        Image chan = (Image)fov.Channels[0];
        channels.Add(chan);
        if(fov.Channels.Count == 1)
            colors.Add(UniColor.Black);
        else{
            colors.Add(UniColor.Red);
            chan = (Image)fov.Channels[1];
            channels.Add(chan);
            colors.Add(UniColor.Lime);
        }
        if(fov.Channels.Count > 2){
            chan = (Image)fov.Channels[2];
            channels.Add(chan);
            colors.Add(UniColor.Blue);
        }
        found = Render(channels.ToArray(), z, t, roi, outputEq.ToArray(), colors.ToArray(), Settings.CombinedChannelMergeMode, output);
    }
    // Same OnMissing handling as the single-channel path.
    if(!found){
        if(fallback == OnMissing.ReturnNull){
            output.Dispose();
            return null;
        }
        if(fallback == OnMissing.Throw){
            output.Dispose();
            throw new DravoNiaException(string.Format("{0} is missing data at frame ({1},{2}) ZT.",
                string.IsNullOrEmpty(fov.Name) ? "FOV" : fov.Name, z, t), true);
        }
        return output;
    }
    return output;
}

/// <summary>
/// Builds three parallel outputs: channels, their overlay colors, and maps. A map is appended only
/// when inputEq has an entry at the channel's field index, so outputEq can be shorter than
/// channels. GetMapOrNull returns null for indices past its end.
/// </summary>
private static void GetColorChannelConfig(Field fov, Axis rightAxis, Axis upAxis,
                                          out List<Image> channels,
                                          out List<UniColor> colors,
                                          IntensityMap[] inputEq,
                                          out List<IntensityMap> outputEq)
{
    channels = new List<Image>();
    colors = new List<UniColor>();
    outputEq = new List<IntensityMap>();
    if(fov == null)
        return;
    Size picChanSize = fov.Extent.GetDimCounts(rightAxis, upAxis);
    for(int i = 0; i < fov.Channels.Count; ++i){
        Image channel = fov.Channels[i] as Image;
        if(ImagingUtility.IsCombinedChannelMember(channel)){
            // Channels whose plane dimensions along the chosen axes differ from the field's are
            // left out of the composite.
            if(channel.Extent.GetDimCounts(rightAxis, upAxis).Equals(picChanSize)){
                channels.Add(channel);
                // Color comes from the channel's overlay settings with mask index -1.
                colors.Add(ImagingUtility.GetChannelMaskOverlaySettings(fov, i, -1).Color);
                if(inputEq != null && inputEq.Length > i)
                    outputEq.Add(inputEq[i]);
            }
        }
    }
}

/// <summary>
/// Multi-channel composite. It clips the ROI to the largest channel size, then uses Cutoff (direct
/// saturating add) or renders each channel separately and merges the 16-bit sums under the chosen
/// mode. Returns false when nothing could be rendered.
/// </summary>
private static bool Render(Image[] channels, int z, int t, int x, int y,
                           Axis rightAxis, Axis upAxis, Rectangle roi, IntensityMap[] eq, UniColor[] colors, ColorMergeMode mode, Bitmap dst)
{
    if(channels == null)
        return false;
     // Get largest channel dims and prune axes to be consistently sized.
    int baseWid = 0, baseHgt = 0;
    // Null entries are skipped, so the base size is the largest width and largest height across
    // the present channels; they may come from different channels.
    foreach(var channel in channels)
        if(channel != null){
            baseWid = Math.Max(baseWid, channel.Width);
            baseHgt = Math.Max(baseHgt, channel.Height);
        }
    // Large images are forced into Cutoff mode, which avoids the per-channel bitmaps and 16-bit
    // accumulators of the other modes.
    bool doClip = baseWid * baseHgt >= SizeThreshold / 4;
    if(doClip && mode != ColorMergeMode.Cutoff){
        LogMessenger.Default.Note("Color merge mode restricted to Cutoff for large images. ({0} not supported)", mode);
        mode = ColorMergeMode.Cutoff;
    }
    // Clips the ROI to the base size; a ROI entirely outside it returns false.
    roi.Intersect(new Rectangle(0, 0, baseWid, baseHgt));
    if(roi.IsEmpty)
        return false;
     // Invent colors for channels if necessary.
    if(colors == null){
        colors = new UniColor[channels.Length];
        for(int i = 0; i < colors.Length; ++i)
            colors[i] = UniColor.White;
    }else if(colors.Length > channels.Length)
        colors = ArrayUtil.Slice(colors, channels.Length);
    else if(channels.Length > colors.Length)
        channels = ArrayUtil.Slice(channels, colors.Length);
     // Cut-off rendering (i.e. no merging).
    if(mode == ColorMergeMode.Cutoff)
        return MergeCutoff(channels, z, t, x, y, rightAxis, upAxis, roi, eq, colors, dst);

     // Render each channel.
    Rectangle baseRoi = new Rectangle(0, 0, baseWid, baseHgt);
    // Each non-null channel gets a full base-size bitmap. A failed render adds a null entry, so
    // the list keeps one slot per present channel.
    List<Bitmap> bitmaps = new List<Bitmap>();
    for(int i = 0; i < channels.Length; ++i){
        if(channels[i] != null){
            Bitmap bmp = new Bitmap(baseWid, baseHgt, PixelFormat.Format32bppPArgb);
            if(RenderColorized(channels[i], x, y, z, t, rightAxis, upAxis,
                baseRoi, GetMapOrNull(eq, i), colors[i], bmp))
                bitmaps.Add(bmp);
            else
                bitmaps.Add(null);
        }
    }
    if(bitmaps.Count == 0)
        return false;
    // A single slot needs no merging: it is either cleared or scaled from the ROI into dst.
    if(bitmaps.Count == 1){
        if(bitmaps[0] == null)
            ImageUtil.ClearBitmap(dst);
        else
            ImageUtil.Scale(bitmaps[0], roi, dst);
        return true;
    }
     // Accumulate channels additively.
    byte[][] rgb = new byte[3][];
    // Per color plane, h holds the histogram of the summed values and c its bin counts; both are
    // filled only in the best-fit modes.
    SVHistogram[] h = new SVHistogram[3];
    uint[][] c = new uint[3][];
    try{
        // The loop index i runs over the three color planes, with the cast to RGB selecting which
        // plane of each bitmap is extracted. Each plane is summed across bitmaps into a 16-bit
        // image, so three full 255 values give 765 without wrapping.
        for(int i = 0; i < 3; i++){
            // 16-bit accumulator.
            using(SVImage sum = new SVImage(baseWid, baseHgt, 16))
            // 8-bit channel copy.
            using(SVImage copy = new SVImage(baseWid, baseHgt, 8)){
                for(int j = 0; j < bitmaps.Count; j++)
                    if(bitmaps[j] != null){
                        byte[] channel = ImageUtil.GetChannel(bitmaps[j], (RGB)i);
                        if(mode == ColorMergeMode.NormalBestFit){
                            // NormalBestFit stretches each channel before adding it, using the
                            // curve {0, 0, max, 0xFF}, the same form GetLutCurve builds for its
                            // default mapping. A channel already reaching 255 is left as is.
                            int max = ImageUtil.FindMax(channel, 8);
                            if(max < 255)
                                ImageUtil.Convert(channel, new int[4]{0, 0, max, 0xFF});
                            copy.SetData(channel);
                        }else{
                            copy.SetData(channel);
                        }
                        SVImageProcessor.Default.Add(sum, copy, sum);
                    }
                // The summed 16-bit plane is kept as raw bytes for MakeBitmap below.
                rgb[i] = sum.GetData();
                 // Histogram for best-fit case.
                if(mode == ColorMergeMode.BestFit || mode == ColorMergeMode.SaturationBestFit){
                    h[i] = new SVHistogram();
                    SVImageProcessor.Default.Histogram(sum, h[i], 0, 65535, 0, 1.0F);
                    c[i] = h[i].GetCounts();
                }
            }
        }
    }finally{
        // Disposes the per-channel bitmaps even if summing fails. Entries are set to null but not
        // removed, so bitmaps.Count below still equals the number of channels that were present.
        for(int i = 0; i < bitmaps.Count; i++)
        if(bitmaps[i] != null){
            bitmaps[i].Dispose();
            bitmaps[i] = null;
        }
    }

    // Frees the large temporary images right away for big inputs.
    if(doClip)
        DravoNia.Utility.Runtime.GCFullCollect();

     // Scale appropriately.
     // Normal scaling just divides by the number of channels (brightest channel
     // gets pinned to 255).
    int[] windows = null;
    switch(mode){
        case ColorMergeMode.BestFit:
             // Brightest channel always saturates.
        {
            // The summed planes are passed to MakeBitmap in reverse index order, the same order as
            // the other modes. Each window tops out at a histogram maximum, so the brightest sum
            // maps to 255.
            byte[] b0 = rgb[2], b1 = rgb[1], b2 = rgb[0];
            int[] w0 = new int[4]{0, 0, (int)h[0].Maximum, 0xFF};
            int[] w1 = new int[4]{0, 0, (int)h[1].Maximum, 0xFF};
            int[] w2 = new int[4]{0, 0, (int)h[2].Maximum, 0xFF};
            ImageUtil.Scale(ImageUtil.MakeBitmap(baseWid, baseHgt, b0, b1, b2, w0, w1, w2), roi, dst);
            return true;
        }
        case ColorMergeMode.Normal:
        case ColorMergeMode.NormalBestFit:
             // Increment window clips and let over-saturation happen.
        {
            // The window top is the channel count × 255. Example: with 3 channels, a pixel full in
            // all three sums to 765 and maps to 255, while one full channel alone sums to 255 and
            // maps to about 85.
            windows = new int[4] {0, 0, bitmaps.Count * byte.MaxValue, 0xFF};
            ImageUtil.Scale(ImageUtil.MakeBitmap(baseWid, baseHgt,
                rgb[2], rgb[1], rgb[0], windows, windows, windows), roi, dst);
            return true;
        }
        case ColorMergeMode.SaturationBestFit:
             // Brightest possible replacement channel always saturates.
        {
            // total is 5% of pixel × channel samples; for example 100×100 pixels and 2 channels
            // gives 1000. Starting from the highest histogram maximum, bins of all three planes
            // are added downward until total is reached. Because index decrements after each
            // addition, the window top ends one bin below the last one added.
            uint total = (uint)(baseWid * baseHgt * bitmaps.Count) / 20, s = 0;
            int index = (int)Math.Max(h[0].Maximum, Math.Max(h[1].Maximum, h[2].Maximum));
            // A maximum of 0 means every sum is zero, so the output is cleared instead of
            // windowed.
            if(index == 0){
                ImageUtil.ClearBitmap(dst);
                return true;
            }
            for(; s < total; index--)
                for(int i = 0; i < 3; i++)
                    s += c[i][index];
            windows = new int[4] {0, 0, index, 0xFF};
            ImageUtil.Scale(ImageUtil.MakeBitmap(baseWid, baseHgt,
                rgb[2], rgb[1], rgb[0], windows, windows, windows), roi, dst);
            return true;
        }
    }
    // Any merge mode not handled above is rejected.
    throw new InvalidOperationException(mode.ToString() + " not implemented.");
}

/// <summary>
/// Convenience overload for the default X/Y plane at offset 0,0.
/// </summary>
private static bool Render(Image[] channels, int z, int t, Rectangle roi, IntensityMap[] eq, UniColor[] colors, ColorMergeMode mode, Bitmap dst)
{
    return Render(channels, z, t, 0, 0, Axis.X, Axis.Y, roi, eq, colors, mode, dst);
}


/// <summary>
/// Returns null for a null array or an index past its end, meaning the channel has no map and gets
/// the default curve.
/// </summary>
private static IntensityMap GetMapOrNull(IntensityMap[] eq, int index){
    if(eq == null || index >= eq.Length)
        return null;
    return eq[index];
}

/// <summary>
/// Builds the 8-bit output LUT. A zeroed mapping yields an empty array, which callers test through
/// the zeroed flag. A null curve (8-bit identity) is passed on to ImageUtil.GetLut unchanged.
/// </summary>
public static byte[] GetLut(Image chan, int z, int t, IntensityMap eq,
                            bool useStatic, out int maxIndex, out bool zeroed)
{
    int[] curve = GetLutCurve(chan, z, t, eq, out maxIndex, out zeroed);
    return zeroed ? new byte[0] : ImageUtil.GetLut(curve, maxIndex, useStatic);
}

public static int[] GetLutCurve(Image chan, int z, int t, IntensityMap eq,
                            out int maxIndex, out bool zeroed)
{
    // The device maximum is guessed per frame; it bounds the input range that the curve and LUT
    // must cover.
    maxIndex = DataManager.Instance.GuessDeviceMax(chan, z, t);

    zeroed = false;
    // With no curve from the map, 8-bit data needs no LUT and returns null. Higher precision gets
    // a default curve from 0..maxIndex onto 0..255. Example: maxIndex 4095 gives {0, 0, 4095,
    // 255}.
    int[] curve = ImagingUtility.GetLutCurve(chan, eq);
    if(ArrayUtil.IsNullOrEmpty(curve)){
         // Identity map; no LUT needed.
        if(chan.Precision > 8)
            curve = new int[4] {0, 0, maxIndex, 0xFF};
        else
            return null;
    }else if(ImageUtil.IsZeroMapping(curve))
        zeroed = true;
    return curve;
}

/// <summary>
/// Produces one red, green and blue LUT per channel for the additive renderers. A zeroed channel
/// gets the same zero LUT for all three colors; any other channel has its intensity LUT split by
/// its color.
/// </summary>
private static void GetRgbLuts(Image[] channels, int z, int t, IntensityMap[] eq,
                               UniColor[] colors, ColorMergeMode mode,
                               out byte[][] rLuts, out byte[][] gLuts, out byte[][] bLuts)
{
    mode = ColorMergeMode.Cutoff;
    int count = channels.Length;
    rLuts = new byte[count][];
    gLuts = new byte[count][];
    bLuts = new byte[count][];
    byte[] rLut = null, gLut = null, bLut = null;
    for(int i = 0; i < count; i++){
        int maxIndex; bool zeroed;
        byte[] lut = GetLut(channels[i], z, t, GetMapOrNull(eq, i), false,
                            out maxIndex, out zeroed);
        if(zeroed){
            lut = ImageUtil.GetLutZeroed(maxIndex, true);
            rLuts[i] = lut;
            gLuts[i] = lut;
            bLuts[i] = lut;
        }else{
            ImageUtil.GetColorizingLuts(colors[i], lut, maxIndex, out rLut, out gLut, out bLut);
            rLuts[i] = rLut;
            gLuts[i] = gLut;
            bLuts[i] = bLut;
        }
    }
}

/// <summary>
/// Cutoff merge: every channel is added straight into dst through its color LUTs, with
/// checkOverflow true so each byte saturates at 255. The renderer is chosen by the same size rule
/// as single-channel ToBitmap.
/// </summary>
private static bool MergeCutoff(Image[] channels, int z, int t, int x, int y,
                                Axis rightAxis, Axis upAxis, Rectangle roi, IntensityMap[] eq,
                                UniColor[] colors, Bitmap dst)
{
    byte[][] rLut, gLut, bLut;
    GetRgbLuts(channels, z, t, eq, colors, ColorMergeMode.Cutoff, out rLut, out gLut, out bLut);
    if(dst.Width < roi.Width && dst.Height < roi.Height)
        return RenderDownsampled(channels, x, y, z, t, rightAxis, upAxis, roi, rLut, gLut, bLut, true, dst);
    if(dst.Width == roi.Width && dst.Height == roi.Height)
        return RenderUnscaled(channels, x, y, z, t, rightAxis, upAxis, roi, rLut, gLut, bLut, true, dst);
    return RenderResampled(channels, x, y, z, t, rightAxis, upAxis, roi, rLut, gLut, bLut, true, dst);
}

#endregion
#region Channel Similary

/// <summary>
/// Renders one channel tinted by one color: a single-color scale with that color for overflow,
/// black for underflow, and exclusive limits.
/// </summary>
public static bool RenderColorized(Image chan, int x, int y, int z, int t, Axis rightAxis, Axis upAxis,
                                   Rectangle roi, IntensityMap eq, UniColor color, Bitmap dst)
{
    return RenderPseudoCore(chan, x, y, z, t, rightAxis, upAxis, roi, eq, new ColorScale(new UniColor[]{ color }), color, UniColor.Black, false, dst);
}

/// <summary>
/// A null map is replaced by a default IntensityMap, and its coloring and over/under colors drive
/// the palette.
/// </summary>
public static bool RenderPseudo(Image chan, int x, int y, int z, int t, Axis rightAxis, Axis upAxis,
                                Rectangle roi, IntensityMap eq, Bitmap dst)
{
    if(eq == null)
        eq = new IntensityMap();
    return RenderPseudoCore(chan, x, y, z, t, rightAxis, upAxis, roi, eq,
        eq.Coloring, eq.ColorOver, eq.ColorUnder, eq.ColorInclusive, dst);
}
/// <summary>
/// Turns the channel's curve into three palette LUTs and wraps the single channel in one-element
/// arrays, so the additive multi-channel renderers (with overflow checking) can draw it. The
/// renderer is chosen by the usual size rule.
/// </summary>
private static bool RenderPseudoCore(Image chan, int x, int y, int z, int t, Axis rightAxis, Axis upAxis,
                                     Rectangle roi, IntensityMap eq, ColorScale coloring, UniColor colorOver, UniColor colorUnder,
                                     bool colorInclusive, Bitmap dst)
{
    int maxIndex; bool zeroed;
    int[] curve = GetLutCurve(chan, z, t, eq, out maxIndex, out zeroed);
    byte[]  rLut, gLut, bLut;
    ColorScale.GetLuts(coloring, curve, maxIndex, colorOver, colorUnder, colorInclusive, true, out rLut, out gLut, out bLut);
    byte[][] rLuts = { rLut };
    byte[][] gLuts = { gLut };
    byte[][] bLuts = { bLut };
    Image[] chans = { chan };
    if(dst.Width < roi.Width && dst.Height < roi.Height)
        return RenderDownsampled(chans, x, y, z, t, rightAxis, upAxis, roi, rLuts, gLuts, bLuts, true, dst);
    if(dst.Width == roi.Width && dst.Height == roi.Height)
        return RenderUnscaled(chans, x, y, z, t, rightAxis, upAxis, roi, rLuts, gLuts, bLuts, true, dst);
    return RenderResampled(chans, x, y, z, t, rightAxis, upAxis, roi, rLuts, gLuts, bLuts, true, dst);
}

/// <summary>
/// Thin pass-throughs to ImagingUtility for overlay and combined-channel settings.
/// </summary>
public static OverlayImageDrawingSettings GetChannelMaskOverlaySettings(Image image){
    return ImagingUtility.GetChannelMaskOverlaySettings(image);
}

public static OverlayImageDrawingSettings GetChannelMaskOverlaySettings(Field fov, int channelIndex, int maskIndex){
    return ImagingUtility.GetChannelMaskOverlaySettings(fov, channelIndex, maskIndex);
}

public static IDictionary GetCombinedChannelSettings(Field fov){
    return ImagingUtility.GetCombinedChannelSettings(fov);
}

public static bool ApplyCombinedChannelSettings(Field fov, IDictionary combinedSettings, int maskIndex){
    return ImagingUtility.ApplyCombinedChannelSettings(fov, combinedSettings, maskIndex);
}

#endregion
#region Grayscale for Tracking

/// <summary>
/// Produces a grayscale image with the first channel's layout. Each z,t frame of the field is
/// rendered as a color composite and collapsed to gray. Returns null when the first channel is
/// missing or empty.
/// </summary>
public static Image GetCombinedGrayscaleImage(Field fov, GrayscaleMethod method){
    Image firstChannel = ImagingUtility.GetChannel(fov, 0);
    if(firstChannel == null || firstChannel.IsEmpty)
        return null;

     // Begin output.
    Image output = null;
    // PrepOutput allocates the output to match the first channel, so every SetPixels call below
    // writes a frame of that size.
    FENDEVOManagedInterface.PrepOutput(firstChannel, ref output);

     // Render and collapse to grayscale fields of view.
    for(int z = 0; z < fov.BaseDepth; z++)
    for(int t = 0; t < fov.BaseSpan; t++){
        // Each frame is rendered at native size and disposed after its gray pixels are copied.
        using(Bitmap bmp = ToBitmap(fov, z, t, OnMissing.ReturnNull)){
             // ToBitmap() fails silently when the field views have no channels for this z-t frame.
             // In scripses, this can happen legitimately; ignore such cases.
            if(bmp == null)
                continue;
            // The conversion from color to gray depends on the method chosen by the caller.
            byte[] pixels = ImageUtil.GetGrayscale(bmp, method);
            output.SetPixels(z, t, pixels);
        }
    }

     // Pass out output.
    return output;
}

#endregion
#region Contrast

/// <summary>
/// Sets the initial intensity maps for every field unless faster display defaults are on. EqEnabled
/// ends up true if any field asks for its maps to be applied, which includes any field that
/// received auto maps.
/// </summary>
public static void InitEq(DisplayModel model){
    if(Settings.FasterDisplayDefaults)
        return;
    // Check for any manual contmaps.
    bool anyManual = false;
    // Fields are processed in order, and each one's maps are stored by field index.
    for(int i = 0; i < model.Fields.Count; i++){
        var fov = model.Fields[i];
        model.SetMappings(i, InitEq(fov, ref anyManual), false);
    }
    model.EqEnabled = anyManual;
}

/// <summary>
/// Pulls up any preview mapping objects as well as returning config info for the best-fit
/// case with default device maxima.  It is easier to update later.
/// </summary>
private static IntensityMap[] InitEq(Field fov, ref bool shouldApply){
    // Returns per-channel maps for one field. Existing manual preview maps take priority;
    // otherwise auto maps are built from pixel statistics, and channels that share a device
    // maximum are given a common window.
    IntensityMap[] contmaps = null;
    try{
         // Empty FOVs can have no contmaps.
        int count = fov.Channels.Count;
        if(count == 0)
            return null;

         // Pre-scan FOV for any existing contmaps.
        for(int c = 0; c < count; c++){
            // Only non-auto preview maps count as manual; a single one makes the field keep its
            // existing maps, and the other slots stay null.
            IntensityMap cm = ((Image)fov.Channels[c]).PreviewMapping;
            if(cm != null && !cm.Auto){
                if(contmaps == null)
                    contmaps = new IntensityMap[count];
                contmaps[c] = cm;
            }
        }
         // Apply extant contmaps if found.
        if(contmaps != null){
            // Manual maps are applied only if the field's preview mapping is on; the OR keeps a
            // true set by an earlier field.
            shouldApply |= fov.PreviewMappingOn;
            return contmaps;
        }
         // Skip automapping if not desired.
        if(!Settings.AutoEqIfMissing)
            return null;

         // Get device maxima and auto contrast configuration.
        AutoEq cnt = Settings.AutoEqOptions;
        contmaps = new IntensityMap[count];

         // Examine all image channels to build device maxima index.
        var lookups = new Dictionary<int, Range>();
        for(int i = 0; i < count; i++){
            // 8-bit channels use 255. Deeper channels use the recorded device maximum, or a guess
            // from the first frame when none is recorded.
            int maxIndex = 0xFF;
            var chan = fov.Channels[i] as Image;
            if(chan.Precision > 8){
                if(!ImagingUtility.GetDeviceMax(chan, ref maxIndex))
                    maxIndex = DataManager.Instance.GuessDeviceMax(chan, 0, 0);
            }
            if(!lookups.ContainsKey(maxIndex))
                lookups[maxIndex] = Range.Empty;
            // Without IncludeMin or IncludeMax, the window edges default to 0 and the device
            // maximum.
            int min = 0, max = maxIndex;
            var ps = DataManager.Instance.GetPixelStats(chan);
            if((cnt & AutoEq.IncludeMin) != 0){
                min = ps.GetMinIncluding(0, 0);
                lookups[maxIndex] = Range.GetUnion(lookups[maxIndex], min);
            }
            if((cnt & AutoEq.IncludeMax) != 0){
                max = ps.GetMaxIncluding(0, 0);
                // Rounded mode moves the observed maximum to a standard value before it is used.
                if((cnt & AutoEq.Rounded) != 0)
                    max = ImageUtil.RoundToStandardMax(max, 0);
                // A maximum of 0 is treated as having no data: the full device range is used and
                // the union is left unchanged.
                if(max == 0)
                    max = maxIndex;
                else
                    lookups[maxIndex] = Range.GetUnion(lookups[maxIndex], max);
            }
            // Auto marks these maps as generated, so a later pre-scan does not treat them as
            // manual.
            contmaps[i] = new IntensityMap(maxIndex, min, max, (PointD[])null){Auto = true};
        }
         // Coordinate windows by device maxima.
        if((cnt & AutoEq.PerChannel) == 0)
            for(int i = 0; i < count; i++){
                // Unless PerChannel is set, each channel's window takes the shared union for its
                // device maximum. Example: two 12-bit channels with maxima 1000 and 3000 both get
                // a window top of 3000.
                var match = lookups[contmaps[i].DeviceMax];
                if(!match.IsEmpty)
                    contmaps[i].Window = new Range((cnt & AutoEq.IncludeMin) != 0 ? match.Min :
                            contmaps[i].Window.Min, (cnt & AutoEq.IncludeMax) != 0 ?
                            match.Max : contmaps[i].Window.Max);
            }
        // Reached only when auto maps were built, which makes the caller enable them.
        shouldApply = true;
    }catch{} // Invocation may be unchecked.
    // Any exception above is swallowed, so the result can be null or partly filled.
    return contmaps;
}

#endregion
#region Resampling and Fast Rendering--Simple Scaling Only

/// <summary>
/// Maps each destination index to a source index using fixed point with 12 fractional bits.
/// Example: srcLen 100, dstLen 40, src0 0 gives delta round(4096×100/40) = 10240 (2.5 px) and
/// entries 0, 2, 5, 7 and so on. Same length with origin 0 is the identity.
/// </summary>
private static int[] GetResampleTable(int src0, int srcLen, int dstLen){
    int[] resample = new int[dstLen];
    if(dstLen == srcLen && src0 == 0){
        for(int i = 0; i < dstLen; ++i)
            resample[i] = i;
    }else{
        int shift = SHIFT, factor = FACTOR;
        // delta is the source step per destination pixel scaled by 4096; it falls below 1 only
        // when the destination is more than 4096 times larger than the source.
        int delta = (int)Math.Round((double)(factor * srcLen) / dstLen);
        if(delta < 1)
            throw new ArgumentException(
                "The ratio between source and destination must be less than 4096.");
         // Just in case.
        if((delta * (dstLen - 1)) >> shift >= srcLen)
            delta = (int)Math.Floor((double)(factor * (srcLen - 1)) / (dstLen - 1));
        // Starting the accumulator at src0 × 4096 offsets every entry by the ROI origin, so
        // entries are absolute source coordinates.
        int acc = src0 * (1 << shift);
        for(int i = 0; i < dstLen; ++i){
            resample[i] = acc >> shift;
            acc += delta;
        }
    }
    return resample;
}

internal static void GetResampleTables(Rectangle src, Size dst,
                                       out int[] ytable, out int[] xtable)
{
    // Row table first; the column table may reuse it.
    ytable = GetResampleTable(src.Y, src.Height, dst.Height);
    // When the axes start at the same offset and both the source and the destination are square,
    // the row table is reused for columns.
    if(dst.Width == dst.Height && src.X == src.Y && src.Width == src.Height){
        xtable = ytable;
        return;
    }
    xtable = GetResampleTable(src.X, src.Width, dst.Width);
}

/// <summary>
/// The default plane (offsets 0,0, X right, Y up) takes the direct renderer; any other view is
/// extracted with GetPlanePixels and resampled as a raw frame of the extracted size.
/// </summary>
public unsafe static bool RenderResampledExtended(Image image,
                                                  int planeX, int planeY, int planeZ, int planeT,
                                                  Axis rightAxis, Axis upAxis,
                                                  Rectangle roi, byte[] lut, Bitmap dst){
    if(planeX == 0 && planeY == 0 &&
       rightAxis == Axis.X && upAxis == Axis.Y)
        return RenderResampled(image, planeZ, planeT, roi, lut, dst);
    int wid, hgt;
    var plane = GetPlanePixels(
        image, planeX, planeY, planeZ, planeT,
        rightAxis, upAxis, out wid, out hgt);
    return RenderResampledFrame(
        plane, wid, hgt, image.Precision,
        roi, lut, dst);
}

/// <summary>
/// Resamples a frame held as [t][z] plane arrays, moving along the displayed axes through xe and
/// ye. The stored pixel size is inferred from the first plane: 1 or 2 bytes, anything else is
/// rejected. Example: a 512×512 plane of 524,288 bytes gives 2.
/// </summary>
public unsafe static bool RenderResampledFrameExtended(byte[][][] pixels,
                                                       int srcWidth, int srcHeight,
                                                       int planeX, int planeY, int planeZ, int planeT,
                                                       Axis rightAxis, Axis upAxis,
                                                       Rectangle roi, byte[] lut, Bitmap dst)
{
    if(pixels == null || pixels[0] == null || pixels[0][0] == null)
        return false;
    int factor = pixels[0][0].Length / (srcWidth * srcHeight);
    if(factor < 1 || factor > 2)
        throw new ArgumentException(StringUtil.With("Unexpected image data length ({}×{} != {}).",
            srcWidth, srcHeight, pixels[0][0].Length));

     // Do nothing for unvisible ROIs.
    if(roi.Width < 1 || roi.Height < 1)
        return true;

     // Destination data.
    BitmapData data = dst.LockBits(new Rectangle(0, 0, dst.Width, dst.Height),
        ImageLockMode.WriteOnly, dst.PixelFormat);
    // srcStride is in bytes and is used for 2-byte data, while 1-byte data indexes by srcWidth
    // directly.
    int wid = roi.Width, srcStride = srcWidth * factor, dataStride = Math.Abs(data.Stride),
        y = 0, x;
    byte* p = (byte*)data.Scan0.ToPointer();

    int* xe, ye;
    // The axis pointers write into these copies, so the plane parameters themselves stay
    // unchanged.
    int xPlane = planeX, yPlane = planeY, zPlane = planeZ, tPlane = planeT; // Avoid side-effects..
    // Same pointer selection as GetPlanePixels: each pointer aims at the coordinate its axis
    // drives.
    ye = upAxis ==
        Axis.X ? &xPlane : (upAxis == Axis.Y ? &yPlane : (upAxis == Axis.Z ? &zPlane : &tPlane));
    xe = rightAxis ==
        Axis.X ? &xPlane : (rightAxis == Axis.Y ? &yPlane : (rightAxis == Axis.Z ? &zPlane : &tPlane));

    int[] rXTable, rYTable;
    // The tables start at the ROI origin, so each entry is an absolute coordinate along the right
    // or up axis.
    GetResampleTables(roi, dst.Size, out rYTable, out rXTable);

     // Render each row.
    int width = dst.Width, height = dst.Height;
    // The tables are pinned for the whole render, and the bitmap is unlocked in finally even if
    // indexing throws.
    fixed(int* xp = rXTable, yp = rYTable)
    try{
        // 8-bit data: the gray value goes to B, G and R with opaque alpha.
        if(factor == 1){
             // Raw expansion (no LUT).
            if(lut == null){
                for(; y < height; y++){
                    *ye = yp[y];
                    byte* rp = p;
                    for(x = 0; x < width; x++){
                        *xe = xp[x];
                        byte val = pixels[tPlane][zPlane][yPlane * srcWidth + xPlane];
                        *rp++ = val;
                        *rp++ = val;
                        *rp++ = val;
                        *rp++ = 0xFF;
                    }
                    p += dataStride;
                }
            }else{
                 // LUT expansion.
                for(; y < height; y++){
                    *ye = yp[y];
                    byte* rp = p;
                    for(x = 0; x < width; x++){
                        *xe = xp[x];
                        byte val = lut[pixels[tPlane][zPlane][yPlane * srcWidth + xPlane]];
                        *rp++ = val;
                        *rp++ = val;
                        *rp++ = val;
                        *rp++ = 0xFF;
                    }
                    p += dataStride;
                }
            }
             // Expand the particularly slow loop.
        }else{
            // 16-bit without a LUT keeps only the second stored byte, the high byte of a
            // little-endian value. Example: bytes 0x34 0x12 give 0x12.
            if(lut == null){
                for(; y < height; y++){
                    *ye = yp[y];
                    byte* rp = p;
                    for(x = 0; x < width; x++){
                        *xe = xp[x];
                        byte a = pixels[tPlane][zPlane][yPlane * srcStride + xPlane * 2 + 1];
                        *rp++ = a;
                        *rp++ = a;
                        *rp++ = a;
                        *rp++ = 0xFF;
                    }
                    p += dataStride;
                }
            }else{
                 // Resample and color correct.
                for(; y < height; y++){
                    *ye = yp[y];
                    byte* rp = p;
                    for(x = 0; x < width; x++){
                        *xe = xp[x];
                        // With a LUT, the second stored byte is the high byte of the index. For
                        // example, bytes 0x34 0x12 look up entry 0x1234, so the LUT needs 65536
                        // entries.
                        byte i = lut[(pixels[tPlane][zPlane][yPlane * srcStride + xPlane * 2 + 1] << 8) |
                                      pixels[tPlane][zPlane][yPlane * srcStride + xPlane * 2]];
                        *rp++ = i;
                        *rp++ = i;
                        *rp++ = i;
                        *rp++ = 0xFF;
                    }
                    p += dataStride;
                }
            }
        }
    }finally{
        // Unlocking is required before the bitmap can be drawn or locked again.
        dst.UnlockBits(data);
    }
    return true;
}


/// <summary>
/// Expands one row. px walks the column table (source offsets within the row) for len entries, and
/// each pixel is written as gray BGRA with opaque alpha, through the LUT when one is given.
/// </summary>
private unsafe static void RenderResampledRow(
    int len, int* px, byte* pRow, byte* pDst, byte[] lut)
{
    int* pxe = px + len;
    if(lut == null){
        while(px < pxe){
            byte val = *(pRow + *px++);
            *pDst++ = val;
            *pDst++ = val;
            *pDst++ = val;
            *pDst++ = 0xFF;
        }
    }else{
        while(px < pxe){
            byte val = lut[*(pRow + *px++)];
            *pDst++ = val;
            *pDst++ = val;
            *pDst++ = val;
            *pDst++ = 0xFF;
        }
    }
}
/// <summary>
/// 16-bit without a LUT: the second byte of each ushort (the high byte in little-endian) becomes
/// the gray value, so 0x1234 shows as 0x12.
/// </summary>
private unsafe static void RenderResampledRow16(
    int len, int* px, ushort* pRow, byte* pDst)
{
    int* pxe = px + len;
    while(px < pxe){
        byte val = *((byte*)(pRow + *px++) + 1);
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = 0xFF;
    }
}
/// <summary>
/// 16-bit with a LUT: the full 16-bit value is the index, so the LUT must cover every value present
/// in the data.
/// </summary>
private unsafe static void RenderResampledRow16(
    int len, int* px, ushort* pRow, byte* pDst, byte[] lut)
{
    int* pxe = px + len;
    while(px < pxe){
        byte val = lut[*(pRow + *px++)];
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = 0xFF;
    }
}

/// <summary>
/// Adds a colorized pixel onto the existing BGRA bytes, saturating at 255. Example: existing 100
/// plus 50 gives 150, while 200 plus 100 fails the test 200 &lt; 155 and is set to 255. Alpha is
/// forced to opaque.
/// </summary>
private unsafe static void RenderResampledRowAddChecked(
    int len, int* px, byte* pRow, byte* pDst, byte[] rLut, byte[] gLut, byte[] bLut)
{
    int* pxe = px + len;
    int temp;
    while(px < pxe){
        byte index = *(pRow + *px++);

        temp = bLut[index];
        // The comparison is done in int, so 0xFF - temp cannot wrap before the test.
        if(*pDst < 0xFF - temp)
            *pDst += (byte)temp;
        else
            *pDst = 0xFF;
        pDst++;

        temp = gLut[index];
        if(*pDst < 0xFF - temp)
            *pDst += (byte)temp;
        else
            *pDst = 0xFF;
        pDst++;

        temp = rLut[index];
        if(*pDst < 0xFF - temp)
            *pDst += (byte)temp;
        else
            *pDst = 0xFF;
        pDst++;

        *pDst++ = 0xFF; //Alpha.
    }
}
/// <summary>
/// Same saturating add, indexing the color LUTs with the full 16-bit value.
/// </summary>
private unsafe static void RenderResampledRowAddChecked16(
    int len, int* px, ushort* pRow, byte* pDst, byte[] rLut, byte[] gLut, byte[] bLut)
{
    int* pxe = px + len;
    int temp;
    while(px < pxe){
        int index = *(pRow + *px++);

        temp = bLut[index];
        if(*pDst < 0xFF - temp)
            *pDst += (byte)temp;
        else
            *pDst = 0xFF;
        pDst++;

        temp = gLut[index];
        if(*pDst < 0xFF - temp)
            *pDst += (byte)temp;
        else
            *pDst = 0xFF;
        pDst++;

        temp = rLut[index];
        if(*pDst < 0xFF - temp)
            *pDst += (byte)temp;
        else
            *pDst = 0xFF;
        pDst++;

        *pDst++ = 0xFF; //Alpha.
    }
}
/// <summary>
/// Adds without a saturation check, so byte sums wrap modulo 256. Example: 200 + 100 gives 44. The
/// calls in this file request the checked form.
/// </summary>
private unsafe static void RenderResampledRowAddUnchecked(
    int len, int* px, byte* pRow, byte* pDst, byte[] rLut, byte[] gLut, byte[] bLut)
{
    int* pxe = px + len;
    byte index;
    while(px < pxe){
        index = *(pRow + *px++);
        *pDst++ += bLut[index];
        *pDst++ += gLut[index];
        *pDst++ += rLut[index];
        *pDst++ = 0xFF; //Alpha.
    }
}
/// <summary>
/// 16-bit form of the wrapping add.
/// </summary>
private unsafe static void RenderResampledRowAddUnchecked16(
    int len, int* px, ushort* pRow, byte* pDst, byte[] rLut, byte[] gLut, byte[] bLut)
{
    int* pxe = px + len;
    int index;
    while(px < pxe){
        index = *(pRow + *px++);
        *pDst++ += bLut[index];
        *pDst++ += gLut[index];
        *pDst++ += rLut[index];
        *pDst++ = 0xFF; //Alpha.
    }
}

/// <summary>
/// Same dispatch as RenderResampledExtended, but the mask path also receives the image precision
/// and an ARGB table.
/// </summary>
public unsafe static bool RenderMaskResampledExtended(Image image,
                                                      int planeX, int planeY, int planeZ, int planeT,
                                                      Axis rightAxis, Axis upAxis,
                                                      Rectangle roi, int[] argbLut, Bitmap dst){
    if(planeX == 0 && planeY == 0 &&
       rightAxis == Axis.X && upAxis == Axis.Y)
        return RenderMaskResampled(image, planeZ, planeT, roi, argbLut, dst);
    int wid, hgt;
    var plane = GetPlanePixels(
        image, planeX, planeY, planeZ, planeT,
        rightAxis, upAxis, out wid, out hgt);
    return RenderMaskResampledFrame(plane, wid, hgt, image.Precision, roi,
        argbLut, dst);
}

/// <summary>
/// Each mask value selects a complete ARGB int, so colors and alpha come straight from the table.
/// </summary>
private unsafe static void RenderMaskResampledRow(
    int len, int* px, byte* pRow, int* pDst, int[] color)
{
    int* pxe = px + len;
    while(px < pxe)
        *pDst++ = color[*(pRow + *px++)];
}
/// <summary>
/// 16-bit masks index the table with the full value, so it must have an entry for every value
/// present.
/// </summary>
private unsafe static void RenderMaskResampledRow16(
    int len, int* px, ushort* pRow, int* pDst, int[] color)
{
    int* pxe = px + len;
    while(px < pxe)
        *pDst++ = color[*(pRow + *px++)];
}
#endregion
#region Downsampling and Fast Rendering--Simple Scaling Only

/// <summary>
///  Rescales a destination bitmap size to a larger source rectangle.
/// </summary>
public unsafe static bool RenderDownsampled(Image chan, int z, int t, Rectangle roi, byte[] lut, Bitmap dst){
     // Avoid divide by zero errors.
    if(roi.Width < 1 || roi.Height < 1)
        return true;

     // Hand raw images off to simpler routine.
    if(!chan.RowBased) return RenderDownsampledRaw(
        chan.GetPixels(z, t, false), chan.Width, chan.Height,
        roi, lut, dst);

     // Get ROI and destination bounds (with the latter expanded for superresolution).
    int baseX = FACTOR * roi.X, baseY = FACTOR * roi.Y,
        right = FACTOR * roi.Right, bottom = FACTOR * roi.Bottom,
        shufX = (right - baseX) / dst.Width, shufY = (bottom - baseY) / dst.Height;
    // shufX and shufY are the source size of one destination pixel in fixed point. Four rows are
    // sampled at 1/2, 0, 3/4 and 1/4 of that block; paired with the column offsets 0, 1/4, 1/2 and
    // 3/4 passed below, this gives four samples spread across the block. Example: shrinking 1000
    // to 250 gives shufX 16384 (4 source pixels).
    int y1 = baseY + shufY / 2, y2 = baseY, y3 = baseY + (shufY >> 1) + (shufY >> 2), y4 = baseY + shufY / 4;

     // Get output bitmap and other fidgety details.
    BitmapData output = dst.LockBits(new Rectangle(0, 0, dst.Width, dst.Height),
        ImageLockMode.WriteOnly, dst.PixelFormat);
    int rowStride = chan.Width * chan.Precision / 8,
        dstStride = Math.Abs(output.Stride),
        y = 0;
    // Rows are written one stride apart; the absolute value handles a bitmap whose rows are stored
    // bottom-up.
    byte* pOut = (byte*)output.Scan0.ToPointer();

     // Get the source rows.
    Image.BatchRwScope scope = new Image.BatchRwScope(chan);
    try{
        // Runs once per destination row. A missing source row stops rendering with false, and the
        // finally block still unlocks the bitmap.
        while(y++ < dst.Height){
            var pRow1 = chan.GetPixels(y1 >> SHIFT, z, t, false);
            var pRow2 = chan.GetPixels(y2 >> SHIFT, z, t, false);
            var pRow3 = chan.GetPixels(y3 >> SHIFT, z, t, false);
            var pRow4 = chan.GetPixels(y4 >> SHIFT, z, t, false);
            if(pRow1 == null || pRow2 == null || pRow3 == null || pRow4 == null)
                return false;

             // Expand the appropriate rows.
            fixed(byte* pRow1_ = pRow1)
            fixed(byte* pRow2_ = pRow2)
            fixed(byte* pRow3_ = pRow3)
            fixed(byte* pRow4_ = pRow4){
                // 8-bit rows use the byte routine. 16-bit rows without a LUT average high bytes,
                // and with a LUT they index it by the full value.
                if(chan.Precision == 8)
                    RenderDownsampledRow(
                        baseX, baseX + (shufX >> 2), baseX + (shufX >> 1), baseX + (shufX >> 1) + (shufX >> 2),
                        right, shufX,
                        pRow1_, pRow2_, pRow3_, pRow4_,
                        pOut, lut);
                else{
                    if(lut == null)
                        RenderDownsampledRow16(
                            baseX, baseX + (shufX >> 2), baseX + (shufX >> 1), baseX + (shufX >> 1) + (shufX >> 2),
                            right, shufX,
                            (ushort*)pRow1_, (ushort*)pRow2_, (ushort*)pRow3_, (ushort*)pRow4_,
                            pOut);
                    else
                        RenderDownsampledRow16(
                            baseX, baseX + (shufX >> 2), baseX + (shufX >> 1), baseX + (shufX >> 1) + (shufX >> 2),
                            right, shufX,
                            (ushort*)pRow1_, (ushort*)pRow2_, (ushort*)pRow3_, (ushort*)pRow4_,
                            pOut, lut);
                }
            }
             // Next scanline.
            y1 += shufY; y2 += shufY; y3 += shufY; y4 += shufY;
            pOut += dstStride;
        }
    }finally{
    // Unlocks the bitmap and ends the batch read even on early return or error.
    dst.UnlockBits(output);
        scope.Dispose();
    }
    return true;
}

/// <summary>
///  Fast downsampled rendering routine in raw 8-bit RGBA format.
///
///  All speed is gained via integral arithmetic.
/// </summary>
private unsafe static void RenderDownsampledRow(int x1, int x2, int x3, int x4, int xEnd, int xStep,
        byte* pRow1, byte* pRow2, byte* pRow3, byte* pRow4,
        byte* pDst, byte[] lut)
{
    // Each destination pixel is the rounded average of four samples; the loop ends when the last
    // sample column reaches xEnd. Example: 10, 20, 30, 41 gives (101 + 2) >> 2 = 25.
    if(lut == null)
        for(; x4 < xEnd; x4 += xStep){
            byte v1, v2, v3, v4, v;
            v1 = *(pRow1 + (x1 >> SHIFT));
            v2 = *(pRow2 + (x2 >> SHIFT));
            v3 = *(pRow3 + (x3 >> SHIFT));
            v4 = *(pRow4 + (x4 >> SHIFT));
            v = (byte)((v1 + v2 + v3 + v4 + 2) >> 2);
            *pDst++ = v;
            *pDst++ = v;
            *pDst++ = v;
            *pDst++ = 0xFF;
             // Next pixel block.
            x1 += xStep; x2 += xStep; x3 += xStep;
        }
    else
        for(; x4 < xEnd; x4 += xStep){
            byte v1, v2, v3, v4, v;
            v1 = *(pRow1 + (x1 >> SHIFT));
            v2 = *(pRow2 + (x2 >> SHIFT));
            v3 = *(pRow3 + (x3 >> SHIFT));
            v4 = *(pRow4 + (x4 >> SHIFT));
            // The LUT is applied to each sample before averaging, so the average is taken over
            // display values.
            v = (byte)((lut[v1] + lut[v2] + lut[v3] + lut[v4] + 2) >> 2);
            *pDst++ = v;
            *pDst++ = v;
            *pDst++ = v;
            *pDst++ = 0xFF;
             // Next pixel block.
            x1 += xStep; x2 += xStep; x3 += xStep;
        }
}
/// <summary>
/// Averages the high bytes of four 16-bit samples, the same reduction as the unscaled 16-bit path.
/// </summary>
private unsafe static void RenderDownsampledRow16(int x1, int x2, int x3, int x4, int xEnd, int xStep,
        ushort* pRow1, ushort* pRow2, ushort* pRow3, ushort* pRow4,
        byte* pDst)
{
    for(; x4 < xEnd; x4 += xStep){
        byte v1, v2, v3, v4, v;
        v1 = *((byte*)(pRow1 + (x1 >> SHIFT)) + 1);
        v2 = *((byte*)(pRow2 + (x2 >> SHIFT)) + 1);
        v3 = *((byte*)(pRow3 + (x3 >> SHIFT)) + 1);
        v4 = *((byte*)(pRow4 + (x4 >> SHIFT)) + 1);
        v = (byte)((v1 + v2 + v3 + v4 + 2) >> 2);
        *pDst++ = v;
        *pDst++ = v;
        *pDst++ = v;
        *pDst++ = 0xFF;
         // Next pixel block.
        x1 += xStep; x2 += xStep; x3 += xStep;
    }
}
/// <summary>
/// Full 16-bit LUT lookup per sample, then a rounded average of the four results.
/// </summary>
private unsafe static void RenderDownsampledRow16(int x1, int x2, int x3, int x4, int xEnd, int xStep,
        ushort* pRow1, ushort* pRow2, ushort* pRow3, ushort* pRow4,
        byte* pDst, byte[] lut)
{
    for(; x4 < xEnd; x4 += xStep){
        ushort v1, v2, v3, v4;
        byte v;
        v1 = *(pRow1 + (x1 >> SHIFT));
        v2 = *(pRow2 + (x2 >> SHIFT));
        v3 = *(pRow3 + (x3 >> SHIFT));
        v4 = *(pRow4 + (x4 >> SHIFT));
        v = (byte)((lut[v1] + lut[v2] + lut[v3] + lut[v4] + 2) >> 2);
        *pDst++ = v;
        *pDst++ = v;
        *pDst++ = v;
        *pDst++ = 0xFF;
         // Next pixel block.
        x1 += xStep; x2 += xStep; x3 += xStep;
    }
}

/// <summary>
/// Dispatch for downsampling: the direct renderer for the default plane, otherwise an extracted
/// plane passed to the raw downsampler.
/// </summary>
public unsafe static bool RenderDownsampledExtended(Image image,
                                                    int planeX, int planeY, int planeZ, int planeT,
                                                    Axis rightAxis, Axis upAxis,
                                                    Rectangle roi, byte[] lut, Bitmap dst){
    if(planeX == 0 && planeY == 0 &&
       rightAxis == Axis.X && upAxis == Axis.Y)
        return RenderDownsampled(image, planeZ, planeT, roi, lut, dst);
    int wid, hgt;
    var plane = GetPlanePixels(
        image, planeX, planeY, planeZ, planeT,
        rightAxis, upAxis, out wid, out hgt);
    return RenderDownsampledRaw(plane, wid, hgt,
        roi, lut, dst);
}

/// <summary>
/// For each color, the four samples' LUT outputs are averaged with rounding and then added with
/// saturation onto the existing byte, in memory order B, G, R, then opaque alpha.
/// </summary>
private unsafe static void RenderDownsampledRowAddChecked(int x1, int x2, int x3, int x4, int xEnd, int xStep,
        byte* pRow1, byte* pRow2, byte* pRow3, byte* pRow4,
        byte* pDst, byte[] rLut, byte[] gLut, byte[] bLut)
{
    for(; x4 < xEnd; x4 += xStep){
        byte v1, v2, v3, v4, r, g, b, temp;
        v1 = *(pRow1 + (x1 >> SHIFT));
        v2 = *(pRow2 + (x2 >> SHIFT));
        v3 = *(pRow3 + (x3 >> SHIFT));
        v4 = *(pRow4 + (x4 >> SHIFT));

        b = (byte)((bLut[v1] + bLut[v2] + bLut[v3] + bLut[v4] + 2) >> 2);
        temp = b;
        // temp is promoted to int, so 0xFF - temp is exact.
        if(*pDst < 0xFF - temp)
            *pDst += temp;
        else
            *pDst = 0xFF;
        pDst++;

        g = (byte)((gLut[v1] + gLut[v2] + gLut[v3] + gLut[v4] + 2) >> 2);
        temp = g;
        if(*pDst < 0xFF - temp)
            *pDst += temp;
        else
            *pDst = 0xFF;
        pDst++;

        r = (byte)((rLut[v1] + rLut[v2] + rLut[v3] + rLut[v4] + 2) >> 2);
        temp = r;
        if(*pDst < 0xFF - temp)
            *pDst += temp;
        else
            *pDst = 0xFF;
        pDst++;

        *pDst++ = 0xFF; //Alpha.
         // Next pixel block.
        x1 += xStep; x2 += xStep; x3 += xStep;
    }
}
/// <summary>
/// 16-bit form: the samples index the color LUTs by full value.
/// </summary>
private unsafe static void RenderDownsampledRowAddChecked16(int x1, int x2, int x3, int x4, int xEnd, int xStep,
        ushort* pRow1, ushort* pRow2, ushort* pRow3, ushort* pRow4,
        byte* pDst, byte[] rLut, byte[] gLut, byte[] bLut)
{
    for(; x4 < xEnd; x4 += xStep){
        ushort v1, v2, v3, v4;
        byte r, g, b, temp;
        v1 = *(pRow1 + (x1 >> SHIFT));
        v2 = *(pRow2 + (x2 >> SHIFT));
        v3 = *(pRow3 + (x3 >> SHIFT));
        v4 = *(pRow4 + (x4 >> SHIFT));

        b = (byte)((bLut[v1] + bLut[v2] + bLut[v3] + bLut[v4] + 2) >> 2);
        temp = b;
        if(*pDst < 0xFF - temp)
            *pDst += temp;
        else
            *pDst = 0xFF;
        pDst++;

        g = (byte)((gLut[v1] + gLut[v2] + gLut[v3] + gLut[v4] + 2) >> 2);
        temp = g;
        if(*pDst < 0xFF - temp)
            *pDst += temp;
        else
            *pDst = 0xFF;
        pDst++;

        r = (byte)((rLut[v1] + rLut[v2] + rLut[v3] + rLut[v4] + 2) >> 2);
        temp = r;
        if(*pDst < 0xFF - temp)
            *pDst += temp;
        else
            *pDst = 0xFF;
        pDst++;

        *pDst++ = 0xFF; //Alpha.
         // Next pixel block.
        x1 += xStep; x2 += xStep; x3 += xStep;
    }
}
/// <summary>
/// Averaged color is added without saturation, so sums above 255 wrap.
/// </summary>
private unsafe static void RenderDownsampledRowAddUnchecked(int x1, int x2, int x3, int x4, int xEnd, int xStep,
        byte* pRow1, byte* pRow2, byte* pRow3, byte* pRow4,
        byte* pDst, byte[] rLut, byte[] gLut, byte[] bLut)
{
    for(; x4 < xEnd; x4 += xStep){
        byte v1, v2, v3, v4;
        v1 = *(pRow1 + (x1 >> SHIFT));
        v2 = *(pRow2 + (x2 >> SHIFT));
        v3 = *(pRow3 + (x3 >> SHIFT));
        v4 = *(pRow4 + (x4 >> SHIFT));

         //Blue.
        *pDst++ += (byte)((bLut[v1] + bLut[v2] + bLut[v3] + bLut[v4] + 2) >> 2);
         //Green.
        *pDst++ += (byte)((gLut[v1] + gLut[v2] + gLut[v3] + gLut[v4] + 2) >> 2);
         //Red.
        *pDst++ += (byte)((rLut[v1] + rLut[v2] + rLut[v3] + rLut[v4] + 2) >> 2);

        *pDst++ = 0xFF; //Alpha.
         // Next pixel block.
        x1 += xStep; x2 += xStep; x3 += xStep;
    }
}

/// <summary>
/// 16-bit form of the wrapping averaged add.
/// </summary>
private unsafe static void RenderDownsampledRowAddUnchecked16(int x1, int x2, int x3, int x4, int xEnd, int xStep,
        ushort* pRow1, ushort* pRow2, ushort* pRow3, ushort* pRow4,
        byte* pDst, byte[] rLut, byte[] gLut, byte[] bLut)
{
    for(; x4 < xEnd; x4 += xStep){
        ushort v1, v2, v3, v4;
        v1 = *(pRow1 + (x1 >> SHIFT));
        v2 = *(pRow2 + (x2 >> SHIFT));
        v3 = *(pRow3 + (x3 >> SHIFT));
        v4 = *(pRow4 + (x4 >> SHIFT));

         //Blue.
        *pDst++ += (byte)((bLut[v1] + bLut[v2] + bLut[v3] + bLut[v4] + 2) >> 2);
         //Green.
        *pDst++ += (byte)((gLut[v1] + gLut[v2] + gLut[v3] + gLut[v4] + 2) >> 2);
         //Red.
        *pDst++ += (byte)((rLut[v1] + rLut[v2] + rLut[v3] + rLut[v4] + 2) >> 2);

        *pDst++ = 0xFF; //Alpha.
         // Next pixel block.
        x1 += xStep; x2 += xStep; x3 += xStep;
    }
}

/// <summary>
/// Mask dispatch for downsampling; the extracted plane's precision is passed on.
/// </summary>
public unsafe static bool RenderMaskDownsampledExtended(Image mask,
                                                        int planeX, int planeY, int planeZ, int planeT,
                                                        Axis rightAxis, Axis upAxis,
                                                        Rectangle roi, int[] lut, Bitmap dst){
    if(planeX == 0 && planeY == 0 &&
       rightAxis == Axis.X && upAxis == Axis.Y)
        return RenderMaskDownsampled(mask, planeZ, planeT, roi, lut, dst);
    int wid, hgt;
    var plane = GetPlanePixels(
        mask, planeX, planeY, planeZ, planeT,
        rightAxis, upAxis, out wid, out hgt);
    return RenderMaskDownsampledRaw(plane, wid, hgt, mask.Precision,
        roi, lut, dst);
}

/// <summary>
/// Mask samples are ORed, not averaged, so any set bit in the four samples survives into the index.
/// Example: samples 0, 0, 4, 1 select color[5].
/// </summary>
private unsafe static void RenderMaskDownsampledRow(int x1, int x2, int x3, int x4, int xEnd, int xStep,
        byte* pRow1, byte* pRow2, byte* pRow3, byte* pRow4,
        int* pDst, int[] color)
{
    for(; x4 < xEnd; x4 += xStep){
        *pDst++ = color[*(pRow1 + (x1 >> SHIFT)) | *(pRow2 + (x2 >> SHIFT)) |
                        *(pRow3 + (x3 >> SHIFT)) | *(pRow4 + (x4 >> SHIFT))];
         // Next pixel block.
        x1 += xStep; x2 += xStep; x3 += xStep;
    }
}
/// <summary>
/// 16-bit OR of four samples; the table must cover the combined value.
/// </summary>
private unsafe static void RenderMaskDownsampledRow16(int x1, int x2, int x3, int x4, int xEnd, int xStep,
        ushort* pRow1, ushort* pRow2, ushort* pRow3, ushort* pRow4,
        int* pDst, int[] color)
{
    for(; x4 < xEnd; x4 += xStep){
        *pDst++ = color[*(pRow1 + (x1 >> SHIFT)) | *(pRow2 + (x2 >> SHIFT)) |
                        *(pRow3 + (x3 >> SHIFT)) | *(pRow4 + (x4 >> SHIFT))];
         // Next pixel block.
        x1 += xStep; x2 += xStep; x3 += xStep;
    }
}


#endregion
#region Unscaled Fast Rendering--Simple Copy Only

/// <summary>
///  Fast rendering routine in raw 8-bit RGBA format.
///
///  All speed is gained via integral arithmetic.
/// </summary>
public unsafe static bool RenderUnscaled(Image chan, int z, int t, Rectangle roi, byte[] lut, Bitmap dst){
     // Hand raw images off to simpler routine.
    if(!chan.RowBased) return RenderUnscaledFrame(
        chan.GetPixels(z, t, false), chan.Width, chan.Height,
        roi, lut, dst);

     // Validate destination bounds.
    if(dst.Width != roi.Width || dst.Height != roi.Height)
        throw new ArgumentException(StringUtil.With(
            "Destination bitmap dimensions do not match source rectangle ({}×{} != {}×{}).",
            dst.Width, dst.Height, roi.Width, roi.Height));

     // Do nothing for unvisible ROIs.
    if(roi.Width < 1 || roi.Height < 1)
        return true;

     // Get data and renderer ready.
    BitmapData output = dst.LockBits(new Rectangle(0, 0, dst.Width, dst.Height),
        ImageLockMode.WriteOnly, dst.PixelFormat);
    // Created inside try so the finally block disposes it only if construction succeeded.
    Image.BatchRwScope scope = null;
    try{
        scope = new Image.BatchRwScope(chan);
        // Each output row is roi.Width × 4 bytes; the row loop stops when the destination pointer
        // reaches that end.
        int length = roi.Width * 4;
        int dstStride = Math.Abs(output.Stride), y = roi.Y;
        byte* pOut = (byte*)output.Scan0.ToPointer();
        // Reads source rows from roi.Y to roi.Bottom; a missing row returns false after the
        // finally block unlocks.
        while(y < roi.Bottom){
            var row = chan.GetPixels(y++, z, t, false);
            if(row == null)
                return false;
            fixed(byte* pRow = row) {
                // The source pointer is offset by roi.X elements, bytes for 8-bit and shorts for
                // 16-bit, so reading starts at the ROI's left edge.
                if(chan.Precision == 8){
                    if(lut == null)
                        RenderUnscaledRow(pRow + roi.X, pOut, pOut + length);
                    else
                        RenderUnscaledRow(pRow + roi.X, pOut, pOut + length, lut);
                }else{
                    // Without a LUT, the 16-bit row is passed as bytes so RenderUnscaledRow16 can
                    // read only high bytes; with a LUT it is passed as ushort for full-value
                    // lookup.
                    if(lut == null)
                        RenderUnscaledRow16((byte*)(((short*)pRow) + roi.X), pOut, pOut + length);
                    else
                        RenderUnscaledRow16((ushort*)(((short*)pRow) + roi.X), pOut, pOut + length, lut);
                }
             // Next line.
            }
            pOut += dstStride;
        }
    }finally{
        dst.UnlockBits(output);
        if(scope != null)
            scope.Dispose();
    }
    return true;
}

/// <summary>
/// Dispatch for unscaled rendering: the direct renderer for the default plane, otherwise an
/// extracted plane copied one to one.
/// </summary>
public unsafe static bool RenderUnscaledExtended(Image image,
                                                 int planeX, int planeY, int planeZ, int planeT,
                                                 Axis rightAxis, Axis upAxis,
                                                 Rectangle roi, byte[] lut, Bitmap dst){
    if(planeX == 0 && planeY == 0 &&
       rightAxis == Axis.X && upAxis == Axis.Y)
        return RenderUnscaled(image, planeZ, planeT, roi, lut, dst);
    int wid, hgt;
    var plane = GetPlanePixels(
        image, planeX, planeY, planeZ, planeT,
        rightAxis, upAxis, out wid, out hgt);
    return RenderUnscaledFrame(
        plane, wid, hgt,
        roi, lut, dst);
}

/// <summary>
/// Copies a ROI from a [t][z] frame without scaling, driving the displayed-axis coordinates
/// directly through xe and ye instead of through tables. The pixel size is inferred as in the
/// resampled variant.
/// </summary>
public unsafe static bool RenderUnscaledFrameExtended(byte[][][] pixels,
                                                      int srcWidth, int srcHeight,
                                                      int planeX, int planeY, int planeZ, int planeT,
                                                      Axis rightAxis, Axis upAxis,
                                                      Rectangle roi, byte[] lut, Bitmap dst)
{
    if(pixels == null || pixels[0] == null || pixels[0][0] == null)
        return false;
    int factor = pixels[0][0].Length / (srcWidth * srcHeight);
    if(factor < 1 || factor > 2)
        throw new ArgumentException(StringUtil.With("Unexpected image data length ({}×{} != {}).",
            srcWidth, srcHeight, pixels.Length));

     // Validate destination bounds.
    if(dst.Width != roi.Width || dst.Height != roi.Height)
        throw new ArgumentException(StringUtil.With(
            "Destination bitmap dimensions do not match source rectangle ({}×{} != {}×{}).",
            dst.Width, dst.Height, roi.Width, roi.Height));
     // Do nothing for unvisible ROIs.
    if(roi.Width < 1 || roi.Height < 1)
        return true;

     // Destination data.
    BitmapData data = dst.LockBits(new Rectangle(0, 0, roi.Width, roi.Height),
        ImageLockMode.WriteOnly, dst.PixelFormat);
    // Only a ROI-sized region at the bitmap origin is locked, which matches the whole bitmap
    // because the sizes are checked equal above.
    int wid = roi.Width, srcStride = srcWidth * factor, dataStride = Math.Abs(data.Stride);
    byte* p = (byte*)data.Scan0.ToPointer();

    int* xe, ye;
    // Local copies keep the caller's plane indices unchanged while the pointers step through them.
    int xPlane = planeX, yPlane = planeY, zPlane = planeZ, tPlane = planeT; // Avoid side-effects..
    ye = upAxis ==
        Axis.X ? &xPlane : (upAxis == Axis.Y ? &yPlane : (upAxis == Axis.Z ? &zPlane : &tPlane));
    *ye = roi.Top;
    xe = rightAxis ==
        Axis.X ? &xPlane : (rightAxis == Axis.Y ? &yPlane : (rightAxis == Axis.Z ? &zPlane : &tPlane));
    *xe = roi.Left;

     // Render each row.
    try{
        if(factor == 1){
             // Raw expansion (no LUT).
            if(lut == null){
                // The row loop advances the up-axis coordinate and the column loop resets and
                // advances the right-axis coordinate, so every ROI pixel is visited once in row
                // order.
                while(*ye < roi.Bottom){
                    byte* rp = p;
                    for(*xe = roi.Left; *xe < roi.Right; (*xe)++){
                        byte val = pixels[tPlane][zPlane][yPlane * srcWidth + xPlane];
                        *rp++ = val;
                        *rp++ = val;
                        *rp++ = val;
                        *rp++ = 0xFF;
                    }
                    p += dataStride;
                    (*ye)++;
                }
            }else{
                 // LUT expansion.
                while(*ye < roi.Bottom){
                    byte* rp = p;
                    for(*xe = roi.Left; *xe < roi.Right; (*xe)++){
                        byte val = lut[pixels[tPlane][zPlane][yPlane * srcWidth + xPlane]];
                        *rp++ = val;
                        *rp++ = val;
                        *rp++ = val;
                        *rp++ = 0xFF;
                    }
                    p += dataStride;
                    (*ye)++;
                }
            }
             // Expand the particularly slow loop.
        }else{
            if(lut == null){
                while(*ye < roi.Bottom){
                    byte* rp = p;
                    for(*xe = roi.Left; *xe < roi.Right; (*xe)++){
                        // 16-bit without a LUT uses the high byte, as in the other 16-bit paths.
                        byte a = pixels[tPlane][zPlane][yPlane * srcStride + xPlane * 2 + 1];
                        *rp++ = a;
                        *rp++ = a;
                        *rp++ = a;
                        *rp++ = 0xFF;
                    }
                    p += dataStride;
                    (*ye)++;
                }
            }else{
                 // Resample and color correct.
                while(*ye < roi.Bottom){
                    byte* rp = p;
                    for(*xe = roi.Left; *xe < roi.Right; (*xe)++){
                        // With a LUT, the two stored bytes are combined little-endian into a full
                        // 16-bit index.
                        byte i = lut[(pixels[tPlane][zPlane][yPlane * srcStride + xPlane * 2 + 1] << 8) |
                                      pixels[tPlane][zPlane][yPlane * srcStride + xPlane * 2]];
                        *rp++ = i;
                        *rp++ = i;
                        *rp++ = i;
                        *rp++ = 0xFF;
                    }
                    p += dataStride;
                    (*ye)++;
                }
            }
        }
    }finally{
        // Unlocked in finally so the bitmap stays usable after an indexing error.
        dst.UnlockBits(data);
    }
    return true;
}

/// <summary>
/// Writes each byte as gray BGRA with opaque alpha until pDst reaches pEnd, so the source must hold
/// at least (pEnd - pDst) / 4 bytes.
/// </summary>
private unsafe static void RenderUnscaledRow(byte* pSrc, byte* pDst, byte* pEnd){
    while(pDst < pEnd){
        byte val = *pSrc++;
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = 0xFF;
    }
}
/// <summary>
/// Same expansion through an 8-bit LUT.
/// </summary>
private unsafe static void RenderUnscaledRow(byte* pSrc, byte* pDst, byte* pEnd, byte[] lut){
    while(pDst < pEnd){
        byte val = lut[*pSrc++];
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = 0xFF;
    }
}
/// <summary>
/// Skips the first byte and then steps by 2, reading only the high byte of each little-endian
/// 16-bit value.
/// </summary>
private unsafe static void RenderUnscaledRow16(byte* pSrc, byte* pDst, byte* pEnd){
    pSrc++;
    while(pDst < pEnd){
        byte val = *pSrc;
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = 0xFF;
        pSrc += 2;
    }
}
/// <summary>
/// Full 16-bit values index the LUT.
/// </summary>
private unsafe static void RenderUnscaledRow16(ushort* pSrc, byte* pDst, byte* pEnd, byte[] lut){
    while(pDst < pEnd){
        byte val = lut[*pSrc++];
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = val;
        *pDst++ = 0xFF;
    }
}

/// <summary>
///  Adds the colorized channels into the destination bitmap without scaling.
/// </summary>
public unsafe static bool RenderUnscaled(Image[] chans, int x, int y, int z, int t, Axis rightAxis, Axis upAxis,
                                         Rectangle roi, byte[][] rLuts, byte[][] gLuts, byte[][] bLuts,
                                         bool checkOverflow, Bitmap dst)
{
     // Hand raw images and other planes off to the frame routine.
    Image chan = chans[0];
    // The first channel decides the path: non-row-based data or a non-default plane sends all
    // channels to the frame routine.
    if(!chan.RowBased || rightAxis != Axis.X || upAxis != Axis.Y)
        return RenderUnscaledFrame(chans, x, y, z, t, rightAxis, upAxis, roi, rLuts, gLuts, bLuts, checkOverflow, dst);

     // Validate destination bounds.
    if(dst.Width != roi.Width || dst.Height != roi.Height)
        throw new ArgumentException(StringUtil.With(
            "Destination bitmap dimensions do not match source rectangle ({}×{} != {}×{}).",
            dst.Width, dst.Height, roi.Width, roi.Height));

     // Do nothing for unvisible ROIs.
    if(roi.Width < 1 || roi.Height < 1)
        return true;

     // Get data and renderer ready.
    BitmapData output = dst.LockBits(new Rectangle(0, 0, roi.Width, roi.Height),
        ImageLockMode.WriteOnly, dst.PixelFormat);
    // Every channel is added over the same output rows, so results accumulate onto whatever dst
    // already holds, in channel order.
    int length = roi.Width * 4, dstStride = Math.Abs(output.Stride), index = 0;
    Image.BatchRwScope scope = null;
    try{
        for(; index < chans.Length; index++){
            chan = chans[index];
            // Each channel gets its own batch scope, disposed before the next channel starts.
            scope = new Image.BatchRwScope(chan);
            int line = roi.Y;
            // The output pointer resets to the top for each channel, so each channel covers the
            // whole ROI.
            byte* pOut = (byte*)output.Scan0.ToPointer();
            while(line < roi.Bottom){
                var row = chan.GetPixels(line++, z, t, false);
                if(row == null)
                    return false;
                fixed(byte* pRow = row){
                    // Checked adds saturate at 255; unchecked adds wrap. 8-bit and 16-bit rows
                    // each have their own routine.
                    if(checkOverflow){
                        if(chan.Precision == 8)
                            RenderUnscaledRowAddChecked(pRow + roi.X, pOut, pOut + length,
                                rLuts[index], gLuts[index], bLuts[index]);
                        else
                            RenderUnscaledRowAddChecked16((ushort*)(((short*)pRow) + roi.X), pOut, pOut + length,
                                rLuts[index], gLuts[index], bLuts[index]);
                    }else{
                        if(chan.Precision == 8)
                            RenderUnscaledRowAddUnchecked(pRow + roi.X, pOut, pOut + length,
                                rLuts[index], gLuts[index], bLuts[index]);
                        else
                            RenderUnscaledRowAddUnchecked16((ushort*)(((short*)pRow) + roi.X), pOut, pOut + length,
                                rLuts[index], gLuts[index], bLuts[index]);
                    }
                }
                 // Next line.
                pOut += dstStride;
            }
            scope.Dispose();
        }
    }finally{
        dst.UnlockBits(output);
        // Disposes the scope in finally only when the loop ended early; after a complete pass
        // every scope has already been disposed inside the loop.
        if(index < chans.Length && scope != null)
            scope.Dispose();
    }
    return true;
}

/// <summary>
/// Adds one channel's colorized bytes in memory order B, G, R, saturating each at 255, and sets
/// alpha to opaque.
/// </summary>
private unsafe static void RenderUnscaledRowAddChecked(byte* pSrc, byte* pDst, byte* pEnd,
    byte[] rLut, byte[] gLut, byte[] bLut)
{
    byte data;
    while(pDst < pEnd){
        byte index = *pSrc++;

         //Blue.
        data = bLut[index];
        // data is promoted to int in 0xFF - data, so the test cannot wrap; a sum that would reach
        // 255 or more becomes 255.
        if(*pDst < 0xFF - data)
            *pDst += data;
        else
            *pDst = 0xFF;
        pDst++;

         //Green.
        data = gLut[index];
        if(*pDst < 0xFF - data)
            *pDst += data;
        else
            *pDst = 0xFF;
        pDst++;

         //Red.
        data = rLut[index];
        if(*pDst < 0xFF - data)
            *pDst += data;
        else
            *pDst = 0xFF;
        pDst++;

        *pDst++ = 0xFF; //Alpha.
    }
}
/// <summary>
/// 16-bit form: the full value indexes the color LUTs.
/// </summary>
private unsafe static void RenderUnscaledRowAddChecked16(ushort* pSrc, byte* pDst, byte* pEnd,
    byte[] rLut, byte[] gLut, byte[] bLut)
{
    byte data;
    while(pDst < pEnd){
        int index = *pSrc++;

         //Blue.
        data = bLut[index];
        if(*pDst < 0xFF - data)
            *pDst += data;
        else
            *pDst = 0xFF;
        pDst++;

         //Green.
        data = gLut[index];
        if(*pDst < 0xFF - data)
            *pDst += data;
        else
            *pDst = 0xFF;
        pDst++;

         //Red.
        data = rLut[index];
        if(*pDst < 0xFF - data)
            *pDst += data;
        else
            *pDst = 0xFF;
        pDst++;

        *pDst++ = 0xFF; //Alpha.
    }
}
/// <summary>
/// Wrapping add: byte sums above 255 are taken modulo 256.
/// </summary>
private unsafe static void RenderUnscaledRowAddUnchecked(byte* pSrc, byte* pDst, byte* pEnd,
    byte[] rLut, byte[] gLut, byte[] bLut)
{
    byte index;
    while(pDst < pEnd){
        index = *pSrc++;
        *pDst++ += bLut[index];
        *pDst++ += gLut[index];
        *pDst++ += rLut[index];
        *pDst++ = 0xFF; //Alpha.
    }
}
/// <summary>
/// 16-bit wrapping add.
/// </summary>
private unsafe static void RenderUnscaledRowAddUnchecked16(ushort* pSrc, byte* pDst, byte* pEnd,
    byte[] rLut, byte[] gLut, byte[] bLut)
{
    while(pDst < pEnd){
        int index = *pSrc++;
        *pDst++ += bLut[index];
        *pDst++ += gLut[index];
        *pDst++ += rLut[index];
        *pDst++ = 0xFF; //Alpha.
    }
}

/// <summary>
/// Mask dispatch for unscaled copies: the direct renderer for the default plane, otherwise the
/// extracted plane with its precision.
/// </summary>
public unsafe static bool RenderMaskUnscaledExtended(Image image,
                                                      int planeX, int planeY, int planeZ, int planeT,
                                                      Axis rightAxis, Axis upAxis,
                                                      Rectangle roi, int[] argbLut, Bitmap dst){
    if(planeX == 0 && planeY == 0 &&
       rightAxis == Axis.X && upAxis == Axis.Y)
        return RenderMaskUnscaled(image, planeZ, planeT, roi,
            argbLut, dst);
    int wid, hgt;
    var plane = GetPlanePixels(
        image, planeX, planeY, planeZ, planeT,
        rightAxis, upAxis, out wid, out hgt);
    return RenderMaskUnscaledFrame(plane, wid, hgt, image.Precision, roi,
        argbLut, dst);
}

/// <summary>
/// Writes one ARGB int per mask byte straight from the table.
/// </summary>
private unsafe static void RenderMaskUnscaledRow(byte* pSrc, int* pDst, int* pEnd, int[] argbLut){
    while(pDst < pEnd)
        *pDst++ = argbLut[*pSrc++];
}
/// <summary>
/// 16-bit mask values index the table directly, so it must cover every value present.
/// </summary>
private unsafe static void RenderMaskUnscaledRow16(ushort* pSrc, int* pDst, int* pEnd, int[] argbLut){
    while(pDst < pEnd)
        *pDst++ = argbLut[*pSrc++];
}
#endregion
}

}
