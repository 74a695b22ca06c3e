/*
 * Moves pixel frames between the managed Image model and FENDEVO's native SVImage and
 * SVRowWiseImage types, and caches native copies keyed by image, z slice and time point.
 * GetSVImage and GetSVRowWiseImage return the cached object itself, first writing back and
 * disposing a cached copy of the other kind, so changes made to it stay in the cache until written
 * back. Edits reach the Image only through Writeback, called from ConvertFromSVImage or
 * ClearCachedSVImage, and both drop the cache entry afterwards. The stack conversions that read
 * from an Image first flush its cached frames with write-back so they read current pixels.
 */
using DravoNia.Modeling;
using DravoNia.Utility;
using FENDEVO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Diagnostics;
namespace DravoNia.Imaging
{
    public static class FENDEVOManagedInterface
    {
        #region Native Image Cache

        /// <summary>
        /// Abstracts where native frames are kept, so that the static Cache field can use another
        /// storage scheme without changing the conversion methods.
        /// </summary>
        public interface INativeImageCache
        {
            /// <summary>
            /// Returns the total size of the cache. Reliable if we're caching more than 1 image. Depends on the image being attached to a Field.
            /// </summary>
            long Size { get; }

            /// <summary>
            /// Test for the existance of an image on the image.
            /// Should only return true if interface is in the target state.
            /// </summary>
            /// <param name="image"></param>
            /// <returns></returns>
            bool Contains(Image image);

            /// <summary>
            /// Returns the native cached version of specified image. This might be empty
            /// </summary>
            /// <param name="image"></param>
            /// <returns>
            /// A reference to an cached image, or null if the image wasn't located in the cache.
            /// </returns>
            IPixelRowSource Get(Image image, int z, int t);

            /// <summary>
            /// Set the cache content for a specified image. This removes any existing cache content.
            /// Should only do any work if interface is in the target state.
            /// </summary>
            /// <param name="image"></param>
            /// <param name="nativeImage"></param>
            void Set(Image image, int z, int t, IPixelRowSource nativeImage);

            /// <summary>
            /// Removes any existing cable content from the image.
            /// Should only do any work if interface is in the target state.
            /// </summary>
            /// <param name="image"></param>
            /// <returns>True if any content was removed.</returns>
            bool Remove(Image image, int z, int t);
        }

        /// <summary>
        /// Stores each native frame and its cost as model tags on the Image through ImagingUtility,
        /// keyed per z and t, and keeps a running byte total in Size.
        /// </summary>
        public class TagsNativeImageCache : INativeImageCache
        {
            /// <summary>
            /// Tag-key for our native-image-cache tag.
            /// </summary>
            public const string CACHED_IMAGE_TAG_KEY = "Cached_Image~";
            /// <summary>
            /// A second tag holds the cost recorded at Set time, so Remove subtracts exactly what
            /// was added even if the native object has changed since.
            /// </summary>
            public const string CACHED_IMAGE_COST_TAG_KEY = "Cached_Image_Cost~";

            /// <summary>
            /// Returns the total size of the cache.
            /// Reliable if we're caching more than 1 image.
            /// Depends on the image being attached to a Field.
            /// </summary>
            public long Size
            {
                get;
                private set;
            }

            public TagsNativeImageCache()
            {
                Size = 0L;
            }

            /// <summary>
            /// Checks only the plain key in the image's Tags, not a particular z and t, which is
            /// why CacheContains(Image) reports presence "at any location".
            /// </summary>
            public bool Contains(Image image)
            {
                return image.Tags.Contains(CACHED_IMAGE_TAG_KEY);
            }

            public IPixelRowSource Get(Image image, int z, int t)
            {
                IPixelRowSource nativeImage = ImagingUtility.GetModelTagObject(image, z, t, CACHED_IMAGE_TAG_KEY) as IPixelRowSource;
                return nativeImage;
            }

            /// <summary>
            /// Size grows by the new image's cost on every call; only Remove lowers it.
            /// </summary>
            public void Set(Image image, int z, int t, IPixelRowSource nativeImage)
            {
                ImagingUtility.SetModelTagObject(image, z, t, CACHED_IMAGE_TAG_KEY, nativeImage);
                long cost = nativeImage.Cost;
                ImagingUtility.SetModelTagObject(image, z, t, CACHED_IMAGE_COST_TAG_KEY, cost);
                Size += cost;
            }

            public bool Remove(Image image, int z, int t)
            {
                // If no image tag was removed there is nothing to subtract, so Size and the cost
                // tag are left untouched.
                if (!ImagingUtility.RemoveModelTag(image, z, t, CACHED_IMAGE_TAG_KEY))
                {
                    return false;
                }
                
                // The cost is read after the image tag is gone but before its own tag is removed;
                // reversing the last two steps would lose the value.
                Size -= (long)ImagingUtility.GetModelTagObject(image, z, t, CACHED_IMAGE_COST_TAG_KEY);
                ImagingUtility.RemoveModelTag(image, z, t, CACHED_IMAGE_COST_TAG_KEY);
                return true;
            }
        }

        /// <summary>
        /// Interface defining how the managed interface handles the caching of native images.
        /// </summary>
        private static INativeImageCache Cache = new TagsNativeImageCache();

        #endregion

        /// <summary>
        /// Debug logger for this class, used for the null-image notice and for Writeback failures.
        /// </summary>
        private static LogMessenger Msg = new LogMessenger("FENDEVOManagedInterface");

        /// <summary>
        /// Running total of the costs of everything currently cached, as tracked by the cache
        /// implementation.
        /// </summary>
        public static long CacheSize
        {
            get { return Cache.Size; }
        }

        /// <summary>
        /// Converts a Image to a SVImage.
        /// </summary>
        /// <param name="image">The Image used to create/fill the SVImage.</param>
        /// <returns></returns>
        public static SVImage ConvertToSVImage(this Image image, int z = 0, int t = 0)
        {
            if (image == null)
                Msg.Debug("Passing a null image to ConvertToSVImage..");
            // The native frame takes the image's width, height and precision; FillSVImage then
            // copies pixels in.
            SVImage svImage = new SVImage(image.Width, image.Height, image.Precision);
            FillSVImage(image, z, t, svImage);
            return svImage;
        }

        public static SVRowWiseImage ConvertToSVRowWiseImage(this Image image, int z, int t)
        {
            if (image == null)
                return null;
           
            SVRowWiseImage svImage = null;
            // For an empty block at this z and t the native image is allocated but left unfilled,
            // skipping any read of pixel data.
            if (image.IsEmptyBlock(z, t))
            {
                svImage = new SVRowWiseImage(image.Width, image.Height, image.Precision);
            }
            else
            {
                svImage = new SVRowWiseImage(image.Width, image.Height, image.Precision);
                FillSVRowWiseImage(image, z, t, svImage);
            }
            
            return svImage;
        }
        
        /// <summary>
        /// Copies one frame into an SVImage, converting between 8 and 16 bits when precisions
        /// differ; any other mismatch leaves the target as allocated.
        /// </summary>
        private static void FillSVImage(Image image, int z, int t, SVImage svImage)
        {
            if (image.Precision == svImage.Precision)
            {
                byte[] pixels = image.GetPixels(z, t);
                if (pixels != null)
                    svImage.SetData(pixels);
            }
            else if (image.Precision == 8 && svImage.Precision == 16)
            {
                // The 8-to-16 path widens each byte into two bytes in machine byte order, e.g. 200
                // becomes bytes 200, 0 on a little-endian host; the value is not rescaled.
                byte[] srcPixels = image.GetPixels(z, t, true);
                byte[] destPixels = new byte[srcPixels.Length * 2];
                for (int row = 0; row < image.Height; ++row)
                {
                    for (int col = 0; col < image.Width; ++col)
                    {
                        // The destination row stride is twice the width because each 16-bit pixel
                        // takes two bytes.
                        int destIndex = row * (image.Width * 2) + col * 2;
                        int srcIndex = row * image.Width + col;
                        short val = srcPixels[srcIndex];
                        byte[] bytes = BitConverter.GetBytes(val);

                        destPixels[destIndex] = bytes[0];
                        destPixels[destIndex + 1] = bytes[1];
                    }
                }
                svImage.SetData(destPixels);
            }
            else if (image.Precision == 16 && svImage.Precision == 8)
            {
                // The 16-to-8 path reads each pixel as a 16-bit char and keeps only its low byte,
                // e.g. 0x0123 becomes 0x23, so values above 255 wrap rather than scale.
                byte[] srcPixels = image.GetPixels(z, t, true);
                byte[] destPixels = new byte[image.Width * image.Height];
                for (int row = 0; row < image.Height; ++row)
                {
                    for (int col = 0; col < image.Width; ++col)
                    {
                        int srcIndex = row * (image.Width * 2) + col * 2;
                        int destIndex = row * image.Width + col;
                        char val = BitConverter.ToChar(srcPixels, srcIndex);
                        destPixels[destIndex] = (byte)val;
                    }
                }
                svImage.SetData(destPixels);
            }
        }

      
        private static void FillSVRowWiseImage(Image image, int z, int t, SVRowWiseImage svImage)
        {
            // Row-based images are copied one row at a time inside a batch read scope; other
            // images are copied as a single frame buffer.
            if (image.RowBased)
            {
                using (new Image.BatchRwScope(image, false))
                {
                    byte[] pixels = image.GetPixels(0, z, t, false);
                    // A null first row is treated as no data and no row is copied; later null rows
                    // are skipped one by one.
                    if (pixels != null)
                    {
                        svImage.SetRow(0, pixels);

                        for (int row = 1; row < image.Height; ++row)
                        {
                            pixels = image.GetPixels(row, z, t, false);
                            if (pixels != null)
                                svImage.SetRow(row, pixels);
                        }
                    }
                }
            }
            else
            {
                byte[] pixels = image.GetPixels(z, t, false);
                if (pixels != null)
                    svImage.SetData(pixels);
            }
        }
        
        /// <summary>
        /// Gets the cached SVImage for the provided time, or if there is no cached SVImage, it will create one.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static SVImage GetSVImage(this Image image, int z = 0, int t = 0)
        {
            // A cached row-wise copy can't be returned as an SVImage, so its pixels are written
            // back to the Image, its cache entry is dropped and it is disposed before a fresh
            // SVImage is built from the updated Image.
            IPixelRowSource nativeImage = Cache.Get(image, z, t);
            if(nativeImage is SVRowWiseImage)
            {
                var svri = nativeImage as SVRowWiseImage;
                ConvertFromSVImage(svri, image, z, t);
                svri.Dispose();
                nativeImage = null;
            }
            // On a miss, or after the swap above, the new native frame is cached so later calls
            // with the same z and t return the same object.
            if (nativeImage == null)
            {
                nativeImage = ConvertToSVImage(image, z, t);
                Cache.Set(image, z, t, nativeImage);
            }
            return nativeImage as SVImage;
        }

        public static SVRowWiseImage GetSVRowWiseImage(this Image image, int z = 0, int t = 0)
        {
            IPixelRowSource nativeImage = Cache.Get(image, z, t);
            // Mirror of GetSVImage: a cached SVImage is written back and disposed so the row-wise
            // copy is rebuilt from current pixels.
            if (nativeImage is SVImage)
            {
                var svri = nativeImage as SVImage;
                ConvertFromSVImage(svri, image, z, t);
                svri.Dispose();
                nativeImage = null;
            }
            if (nativeImage == null)
            {
                nativeImage = ConvertToSVRowWiseImage(image, z, t);
                Cache.Set(image, z, t, nativeImage);
                
            }
            return nativeImage as SVRowWiseImage;
        }

        /// <summary>
        /// Determines whether the cache contains an image at the location idetified.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static bool CacheContains(Image image, int z, int t)
        {
            // Asks for one specific z and t, unlike the overload below, which only checks for the
            // image's cache tag.
            return null != Cache.Get(image, z, t);
        }


        /// <summary>
        /// Determines whether the cache contains an image at any location.
        /// </summary>
        /// <param name="image"></param>
        /// 
        /// <returns></returns>
        public static bool CacheContains(Image image)
        {
            return Cache.Contains(image);
        }

        /// <summary>
        /// Falls back to the Image's own precision when nothing is cached, so it reports the depth
        /// a native copy would have.
        /// </summary>
        public static int GetCachedDepth(Image image, int z, int t)
        {
            IPixelRowSource nativeImage = Cache.Get(image, z, t);
            return nativeImage != null ? nativeImage.Precision : image.Precision;
        }
        
        public static void EnsureCachedDepth(Image image, int bitDepth, int z, int t)
        {
            if (GetCachedDepth(image, z, t) != bitDepth)
            {
                // On a depth mismatch the cached frame is discarded without write-back, so unsaved
                // native edits at that z and t are lost before the precision changes.
                ClearCachedSVImage(image, z, t, false);
                image.Precision = bitDepth;
            }
        }

        /// <summary>
        /// Write-back must happen before Dispose, since it reads pixels from the native object; the
        /// entry is removed last.
        /// </summary>
        public static void ClearCachedSVImage(this Image image, int z, int t, bool writeBack = true)
        {
            IPixelRowSource nativeImage = Cache.Get(image, z, t);
            if (nativeImage == null) return;

            if (writeBack)
                Writeback(nativeImage, image, z, t);
            
            if(nativeImage is IDisposable)
                (nativeImage as IDisposable).Dispose();
            
            Cache.Remove(image, z, t);
        }

        public static void ClearCachedSVImage(this Image output, bool writeBack = true)
        {
           
            // Walks every time span and z slice of the extent, so all cached frames of the image
            // are flushed or dropped.
            for(int t = 0; t < output.Extent.GetSpanCount(); t++)
            {
                for(int z = 0; z < output.Extent.GetDepthCount(); z++)
                {
                    ClearCachedSVImage(output, z, t, writeBack);
                }
            }
        }
        
        /// <summary>
        /// Clears the same z and t on each image given; images with nothing cached there are
        /// skipped by the null check in ClearCachedSVImage.
        /// </summary>
        public static void ClearCachedSVImages(int z, int t, bool writeBack, params Image[] images)
        {
            foreach (Image image in images)
                ClearCachedSVImage(image, z, t, writeBack);
        }
        
        public static SVImage ConvertToSVImage(Image image, Rectangle region, int z, int t)
        {
            // An empty rectangle means the whole frame, via the full-frame conversion.
            if (region.IsEmpty)
                return ConvertToSVImage(image, z, t);
           
            byte[] pixels = image.GetPixels(region, z, t);
            // When no pixels come back for the region, an unfilled native image of the region's
            // size is returned instead of null.
            if (pixels != null)
            {
                SVImage svImage = new SVImage(region.Width, region.Height, image.Precision);
                svImage.SetData(pixels);
                return svImage;
            }
            return new SVImage(region.Width, region.Height, image.Precision);
        }

        public static SVRowWiseImage ConvertToSVRowWiseImage(Image image, Rectangle region, int z, int t)
        {
            if (region.IsEmpty)
                return ConvertToSVRowWiseImage(image, z, t);

            byte[] pixels = image.GetPixels(region, z, t);
            if (pixels != null)
            {
                SVRowWiseImage svImage = new SVRowWiseImage(region.Width, region.Height, image.Precision);
                svImage.SetData(pixels);
                return svImage;
            }
            return new SVRowWiseImage(region.Width, region.Height, image.Precision);
        }

        /// <summary>
        /// The native stack takes the image's own precision, one slice per depth, all filled at
        /// time t.
        /// </summary>
        public static SVImageStack ConvertToSVImageStack(this Image stackedImage, int t = 0)
        {
            SVImageStack svStack = new SVImageStack();
            svStack.Allocate(stackedImage.Width, stackedImage.Height, stackedImage.Precision, stackedImage.Depth);
            // Flushes cached edits back to the Image first, since FillSVImage reads straight from
            // the Image and would otherwise miss them.
            ClearCachedSVImage(stackedImage, true);
            for (int i = 0; i < stackedImage.Depth; ++i)
                FillSVImage(stackedImage, i, t, svStack.GetImage(i));
            return svStack;
        }

        /// <summary>
        /// The stack is allocated at the requested precision, so FillSVImage converts each slice
        /// when it is 8 or 16 bits and the source is the other.
        /// </summary>
        public static SVImageStack ConvertToSVImageStack(Image stackedImage, int t, int precision)
        {
            SVImageStack svStack = new SVImageStack();
            svStack.Allocate(stackedImage.Width, stackedImage.Height, precision, stackedImage.Depth);
            ClearCachedSVImage(stackedImage, true);
            for (int i = 0; i < stackedImage.Depth; ++i) 
                FillSVImage(stackedImage, i, t, svStack.GetImage(i));
            return svStack;
        }

        /// <summary>Extension form: fills the destination image's frames at time t from the stack.</summary>
        public static void ConvertFromSVImageStack(this Image destination, SVImageStack stackImage, int t = 0)
            => ConvertFromSVImageStack(stackImage, destination, t);

        public static void ConvertFromSVImageStack(SVImageStack stackImage, Image destination, int t)
        {
            // Copies only as many slices as both stacks share; each slice is written back through
            // ConvertFromSVImage, which also drops any cache entry at that z.
            for (int i = 0; i < stackImage.NumImages && i < destination.Depth; ++i)
                ConvertFromSVImage(stackImage.GetImage(i), destination, i, t);
        }

        public static SVRowWiseImageStack ConvertToSVRowWiseImageStack(Image stackedImage, int t)
        {
            var stack = new SVRowWiseImageStack();
            stack.Allocate(stackedImage.Width, stackedImage.Height, stackedImage.Precision, stackedImage.Depth);
            ClearCachedSVImage(stackedImage, true);
            for (int i = 0; i < stackedImage.Depth; ++i)
                FillSVRowWiseImage(stackedImage, i, t, stack.GetRowWiseImage(i));
            return stack;
        }

        public static SVRowWiseImageStack ConvertToSVRowWiseImageStack(Image stackedImage, Range zRange, int t)
        {
            var stack = new SVRowWiseImageStack();
            stack.Allocate(stackedImage.Width, stackedImage.Height, stackedImage.Precision, zRange.Count);
            ClearCachedSVImage(stackedImage, true);
            // Slot i receives slice j, e.g. Min 2, Max 6, Interval 2 fill slots 0, 1 and 2 from
            // slices 2, 4 and 6.
            for (int i = 0, j = zRange.Min; j <= zRange.Max; j += zRange.Interval, ++i)
                FillSVRowWiseImage(stackedImage, j, t, stack.GetRowWiseImage(i));
            return stack;
        }

        /// <summary>
        /// Converts the given stack of 16-bit images to a stack of 8-bit images.
        /// </summary>
        public static void ConvertSVImageStack16bTo8b(SVImageStack base16b, SVImageStack to8b)
        {
            // Both stacks must already report the expected depths, 16 for the source and 8 for the
            // target, or an ArgumentException is thrown.
            if (base16b.Depth != 16 || to8b == null || to8b.Depth != 8)
            {
                throw new ArgumentException();
            }

            to8b.Allocate(base16b.Width, base16b.Height, 8, base16b.NumImages);
            for (int i = 0; i < base16b.NumImages; ++i)
            {
                var new8b = new SVImage(base16b.Width, base16b.Height, 8);
                // Each slice is reduced to 8 bits using the Voting mapping into a new image that
                // then goes into the target stack at the same index.
                SVImageProcessor.Default.ConvertImageDepths(base16b.GetImage(i), ImageMappingType.Voting, new8b);
                to8b.SetImage(new8b, i);
            }
        }

        public static void ConvertFromSVRowWiseImageStack(SVRowWiseImageStack stackImage, Image destination, int t)
        {
            for (int i = 0; i < stackImage.NumImages && i < destination.Depth; ++i)
                ConvertFromSVImage(stackImage.GetRowWiseImage(i), destination, i, t);
        }

        public static SVRowWiseImageStack ConvertToSVRowWiseImageStack(List<SVRowWiseImage> stackedImage)
        {
            var stack = new SVRowWiseImageStack();
            // The stack is sized to the list, and each list image is placed at its own index.
            stack.Allocate(stackedImage.Count);
            for (int i = 0; i < stack.NumImages; ++i)
                stack.SetRowWiseImage(stackedImage[i], i);
            return stack;
        }

        /// <summary>
        /// Reverts SVImage to working image and clears cache. 
        /// Use this whenever any persistent changes should be made to the cache content.
        /// </summary>
        /// <param name="svImage"></param>
        /// <param name="image"></param>
        public static void ConvertFromSVImage(this IPixelRowSource svImage, Image image, int z, int t )
        {
            // Writes the native pixels into the Image and then drops the cache entry; the native
            // object itself is not disposed here.
            Writeback(svImage, image, z, t);
            Cache.Remove(image, z, t);
        }

        public static void ConvertFromSVRowWiseImage(this IPixelRowSource svImage, Image image, int z, int t)
        {
            ConvertFromSVImage(svImage, image, z, t);
        }

        private static void Writeback(IPixelRowSource svImage, Image image, int z, int t)
        {
            try
            {
                // Precision and size are set before the pixels so the Image matches the native
                // frame's layout; failures are logged and rethrown.
                image.Precision = svImage.Precision;
                image.Size = svImage.Size;
                image.SetPixels(z, t, svImage, true);
            }
            catch(Exception e)
            {
                Msg.Debug(e);
                throw;
            }
        }

        /// <summary>
        /// Like ConvertFromSVImage, but upscales the image by a factor of 2 in X and Y dimensions (nearest neighbor).
        /// </summary>
        public static void ConvertFromSVImageUpSampledXY(SVImage svImage, Image image, int z, int t)
        {
            // if the upscale isn't available, quit
            if ((image.Width / 2 != svImage.Width) ||
                (image.Height / 2 != svImage.Height))
            {
                // Only an exact 2× relation (by integer division) is accepted; any other size
                // returns without changing the image.
                return;
            }
    
            // get the image data and create the upscaled versions
            byte[] svImageData = svImage.GetData();
            // One byte per target pixel: the buffer holds 8-bit data.
            byte[] imgDataUpscaled = new byte[image.Width * image.Height];
            int currIdx = 0;

            // Each source pixel fills a 2×2 block, e.g. with a 2-pixel-wide source into a
            // 4-pixel-wide image, source pixel 0 goes to indices 0, 1, 4 and 5.
            for (int row = 0; row < svImage.Height * 2; row += 2)
            {
                int currRowIdx = row * image.Width;
                for (int col = 0; col < svImage.Width * 2; col += 2)
                {
                    imgDataUpscaled[currRowIdx + col] = svImageData[currIdx];
                    imgDataUpscaled[currRowIdx + col + 1] = svImageData[currIdx];
                    imgDataUpscaled[currRowIdx + image.Width + col] = svImageData[currIdx];
                    imgDataUpscaled[currRowIdx + image.Width + col + 1] = svImageData[currIdx];
                    currIdx++;
                }
            }

            // write back the pixel data
            image.Precision = svImage.Precision;
            image.SetPixels(z, t, imgDataUpscaled);
        }

        /// <summary>
        /// Does nothing when there is no template or the output already is the template; otherwise
        /// the output ends up 8-bit with the template's shape and name.
        /// </summary>
        public static void PrepOutput(this Image template, ref Image output)
        {
            if (template == null || template == output)
                return;

            int bitDepth = 8;
            if( output == null)
            {
                // A new output copies the template's field, fixed flags, location, extent, units
                // and type, and gets a fresh ID and the field's owner.
                output = new Image(template.Field, template.IsFixedZ, template.IsFixedT, template.Location, template.Extent, template.Units, bitDepth, template.ImageType);
                output.ID = Guid.NewGuid();
                output.Owner = template.Field != null ? template.Field.Owner : null;
            }
            else
            {
                // An existing output keeps its identity and location but takes the template's
                // extent, units and type and is set to 8 bits.
                output.Extent = template.Extent;
                output.Units = template.Units;
                output.ImageType = template.ImageType;
                output.Precision = bitDepth;
            }
            output.Name = template.Name;
        }

        /// <summary>
        /// Same as PrepOutput but the output is set to 16 bits.
        /// </summary>
        public static void PrepOutput16(Image template, ref Image output)
        {
            if (template == null || template == output)
                return;

            int bitDepth = 16;
            if(output == null)
            {
                output = new Image(template.Field, template.IsFixedZ, template.IsFixedT, template.Location, template.Extent, template.Units, bitDepth, template.ImageType);
                output.ID = Guid.NewGuid();
                output.Owner = template.Field != null ? template.Field.Owner : null;
            }
            else
            {
                output.Extent = template.Extent;
                output.Units = template.Units;
                output.ImageType = template.ImageType;
                output.Precision = bitDepth;
            }
            output.Name = template.Name;
        }

        public static void SaveAsNative(Image toSave, int z, int t, string path)
        {
            // Any other extension is replaced with "bmp", so the file is always written as a
            // bitmap.
            if (Path.GetExtension(path) != ".bmp")
                path = Path.ChangeExtension(path, "bmp");

            // The native copy is made fresh from the Image, not from the cache, and is disposed
            // after saving; a failed save throws.
            using (SVImage nativeImage = ConvertToSVImage(toSave, z, t))
                if (!nativeImage.Save(path))
                    throw new Exception("Unable to save image");
        }
    }
}
