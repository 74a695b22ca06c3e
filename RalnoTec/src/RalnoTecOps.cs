/*
 * Registers image-level operators for downsampling, 8-bit conversion, resampling, restoring,
 * cropping and swapping or reversing Z/T, all in the "Image" operator group. Each operator returns
 * silently when its required image is null. Most resampling operators clear the destination's
 * original-image info before writing and then save the input's FrameSet. Aliased images have their
 * cached display image cleared around the work. Percentage operators turn percentages into pixel
 * sizes through ComputeSize. In-place operators either resample the whole Field and delete its
 * objects, or resample only the one image.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Image = DravoNia.Imaging.Image;
using Field = DravoNia.Imaging.Field;
using ImagingUtility = DravoNia.Imaging.ImagingUtility;

using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

using ValbeVio.RalnoTec;
using MainGUI = ValbeVio.MainGUI;
#endregion

namespace ValbeVio.RalnoTec
{
	public class RalnoTecOps : OperatorBound
	{
		#region Group definitions

		/// <summary>
		/// Every Operator attribute in this class names this constant as its Group.
		/// </summary>
		[OpGroup( Name = "Image", Description = "Image Operations" )]
		[DocumentCategory( "Image Operations Group", Categories = "Operator Group", Summary = "Group of operations used to affect the image itself, not it's content" )]
		public const string UtilityGroup = "Image";

		#endregion


		#region Image Operations

		/// <summary>
		/// Help page shared by the downsample, 8-bit, resample and restore operators; the crop and
		/// Z/T operators carry no Help attribute.
		/// </summary>
		private const string HelpLocationImageOps = "downsamplingandrestore.html";

		/// <summary>
		/// Resamples the input image to the given percentage of its size into the output image.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="percentWidth"></param>
		/// <param name="percentHeight"></param>
		/// <param name="output"></param>
		[Help( HelpLocationImageOps )]
        [Operator( "81754506-180E-4e97-A3E7-1642BD7D9AEF",
			Name = "Downsample", SubName = "Default", Group = UtilityGroup, Ignore = false )]
		public void DownsamplePercent(Image input,
			[Input( MinValue = 0.5, MaxValue = 100, DefaultValue = 50 )]
            float percentWidth,
			[Input( MinValue = 0.5, MaxValue = 100, DefaultValue = 50 )]
            float percentHeight,
			ref Image output)
        {
			// The method returns before touching output, so output keeps its previous contents.
			if (input == null || output == null)
				return;
		
			output.ClearRSOrigImgInfo();

			// The target size is derived from input.Field's extent, not from the image. For
			// example, 50% of a 640x480 field gives 320x240. The -1 and null are passed to
			// Resample as given.
			input.Resample( ComputeSize( percentWidth, percentHeight, input.Field), -1, null, output );

			// Records the input's FrameSet on the output after the resample.
			output.SaveRSOrigImgInfo( input.FrameSet );

			// Clear the aliased cache after resample to update display.
			if (output.IsAlias)
				FENDEVOManagedInterface.ClearCachedSVImage(output, 0, 0);
        }

		/// <summary>
		/// the presentation width and height are expected to be percentage. This method will
		/// use the row-based processing routine to decrease resample time
		/// </summary>
		/// <param name="input"></param>
		/// <param name="percentWidth"></param>
		/// <param name="percentHeight"></param>
		/// <param name="output"></param>
		[Help( HelpLocationImageOps )]
        [Operator( "D1316E43-DC35-4A16-9DE9-F8DDD5F23EB3",
			Name = "Downsample", SubName = "Fast", Group = UtilityGroup, Ignore = false, SupportOnly = true )]
		public void DownsamplePercentFast(Image input,
			[Input( MinValue = 0.5, MaxValue = 100, DefaultValue = 50 )]
		float percentWidth,
			[Input( MinValue = 0.5, MaxValue = 100, DefaultValue = 50 )]
		float percentHeight,
			ref Image output)
        {
			// The method returns before touching output, so output keeps its previous contents.
			if (input == null || output == null)
				return;

            // Clears the output's stored original-image info before the scaled data is written, as
            // in the default variant.
            output.ClearRSOrigImgInfo();

			// The processor takes fractions, not percentages: 50 becomes 0.5, and the 0.5 minimum
			// becomes 0.005.
			float probW = percentWidth / 100.0f;
			float probH = percentHeight/100.0f;
			// Output is passed by ref, so the processor may replace the reference the caller
			// holds. This variant does not clear any alias cache afterwards.
			DravoNia.Imaging.Processors.FendevoRowWiseProcessor.Default.Scale(input, probW, probH, ref output);

            output.SaveRSOrigImgInfo(input.FrameSet);
        }

		/// <summary>
		/// transform an image with percentage resample, retaining original information
		/// </summary>
		/// <param name="input"></param>
		/// <param name="percentWidth"></param>
		/// <param name="percentHeight"></param>
		/// <param name="saveOriginal"></param>
		/// <param name="applyToAll"></param>
		[Help( HelpLocationImageOps )]
        [Operator( "68B29E6C-6750-481e-9154-81DADCFBE40F",
			Name = "Downsample", SubName = "In-place", Group = UtilityGroup, IterateDims = "None", Ignore = false )]
		public void DownsamplePercent(
			[Input(AliasRestriction=AliasRestriction.Immutable)]
			ref Image input, 
			[Input( MinValue = 0.5, MaxValue = 100, DefaultValue = 50 )]
			float percentWidth,
			[Input( MinValue = 0.5, MaxValue = 100, DefaultValue = 50 )]
			float percentHeight,
			[Input(DefaultValue=1)]
			bool saveOriginal,
			[Input(DefaultValue=1)]
			bool applyToAll )
        {
			// Null input is left untouched.
			if (input == null)
				return;

			// The frame set is read before any resampling, so the one saved at the end is the
			// image's frame set on entry.
			FrameSet originalFrameSet = input.FrameSet;

			// With applyToAll the whole Field is resampled and its objects deleted. Otherwise only
			// this image is resampled, after its original-image info is cleared.
			if (applyToAll)
			{
				// Without a Field, nothing is resampled and no info is saved.
				if (input.Field == null)
					return;

				// The saveOriginal flag is forwarded to the Field's Resample. The size comes from
				// ComputeSize; for example, 25% of a 1000x800 field gives 250x200.
				input.Field.Resample(ComputeSize(percentWidth, percentHeight, input.Field), saveOriginal );
				// Objects on the field are removed after a whole-field resample.
				input.Field.DeleteObjects();
			}
			else
			{
				// Clearing happens only in the single-image branch; the Field branch calls
				// Field.Resample directly.
				input.ClearRSOrigImgInfo();

				// The image's Resample receives the same ComputeSize result and saveOriginal flag.
				input.Resample(ComputeSize(percentWidth, percentHeight, input.Field), saveOriginal);
			}

			// Both branches finish by recording the frame set captured on entry.
			input.SaveRSOrigImgInfo( originalFrameSet );
		}

        /// <summary>
        /// Resize image using average filter without lossing too many information (see SoftMatching_m.cs for more detail)
        /// </summary>
        /// <param name="input">input image</param>
        /// <param name="percentFactor">downsample factor</param>
		[Operator( "89599107-AEE4-429a-9482-E537CAFD52AA",
			Name = "Downsample", SubName = "Using average filter", Group = UtilityGroup, Ignore = false )]
		[Help( HelpLocationImageOps )]
		public void DownsamplePercentByAvg(Image input,
			[Input( MinValue = 0.5, MaxValue = 100, DefaultValue = 50 )]
            float percentFactor,
			ref Image output
            )
        {
			// Also returns when input and output are the same image, so the average filter never
			// writes into the image it reads.
			if (input == null || output == null || input == output)
				return;

            // Checking to make sure if this is still a valid operation.
            if (input.Width * (percentFactor/100f) < 1)
            {
                // Raises the factor so the width cannot drop below one pixel. For example, width
                // 150 at 0.5% gives 0.75, so the factor becomes 100/150 ≈ 0.667 and the width
                // becomes 1.
                percentFactor = 1f / input.Width  * 100;
            }

            // The height test uses the factor after the width test. Each test only raises the
            // factor. For example, 150x50 at 1% gives a height of 0.5, so the factor becomes 2%,
            // and the width grows to 3.
            if (input.Height * (percentFactor / 100f) < 1)
            {
                percentFactor = 1f / input.Height * 100;
            }

            // Clears the output's original-image info before any plane is written.
            output.ClearRSOrigImgInfo();

            // Every Z/T plane is averaged separately. The factor stays a percentage here, unlike
            // the Fast variant, which divides by 100.
            int numZs = input.Depth;
            int numTs = input.Span;
			for (int z = 0; z < numZs; z++)
			{
                for (int t = 0; t < numTs; t++ )
                {
                    // Row-wise wrappers for input and output are fetched for the same z and t, so
                    // each output plane comes from its matching input plane.
                    FENDEVO.SVRowWiseImage _input = FENDEVOManagedInterface.GetSVRowWiseImage(input, z, t);
                    FENDEVO.SVRowWiseImage _output = FENDEVOManagedInterface.GetSVRowWiseImage(output, z, t);
                    SoftMatching_m.InteractiveSegWrapper.DownsampleQuickAvg(_input, percentFactor, _output);
                }
			}

			// Records the input's frame set once, after all planes are done.
			output.SaveRSOrigImgInfo( input.FrameSet );
		}

		/// <summary>
		/// Marked NoInPlace; the body also returns when input and output are the same object.
		/// </summary>
		[Operator("10C087EA-49AB-4c8c-A39E-31B5C13C206B", 
			Name="Convert To 8-bit", Group = UtilityGroup, Ignore = false, NoInPlace=true )]
		[Help( HelpLocationImageOps )]
		public void Downsample8Bit(Image input,
			[Input( MinValue = 0.0, MaxValue = 100, DefaultValue = 5 )]
			float lowerPercentile,
			[Input( MinValue = 0.0, MaxValue = 100, DefaultValue = 95 )]
			float upperPercentile,
			[Input( MinValue = 0.0, MaxValue = 100, DefaultValue = 1 )]
			float lowerScale,
			[Input( MinValue = 0.0, MaxValue = 100, DefaultValue = 1 )]
			float upperScale,
			[Input( IgnoreDepth = true, Annotation = "16-bit output of input image." )]
			ref Image output)
		{
			// Returns when either image is null or both are the same object.
			if (input == null || output == null || input == output)
				return;

			// Update the cache (if there is one) since we are about to change it.
			if (input.IsAlias && input.Modified)
				FENDEVOManagedInterface.ClearCachedSVImage(input, 0, 0, input.Modified);

            // The percentiles and scales are forwarded unchanged; their defaults are 5 and 95,
            // with scales of 1. A modified aliased input has its cache refreshed before this call,
            // and an aliased output is cleared after it.
            ImagingUtility.Downsample(lowerPercentile, upperPercentile, lowerScale, upperScale, input, ref output);

			// Clear the aliased cache after resample to update display.
			if (output.IsAlias)
				FENDEVOManagedInterface.ClearCachedSVImage(output, 0, 0);

		}

		/// <summary>
		/// Resizes to explicit pixel dimensions, either in place on the image or across its whole
		/// Field.
		/// </summary>
		[Help( HelpLocationImageOps )]
        [Operator( "67FE4F25-6986-41d2-BCCE-6E9B50D4F713", Name = "Downsample", SubName = "By size",
			Group = UtilityGroup, Ignore = false )]
		public void Downsample(Image input,
			[Input( MinValue = 1, MaxValue = 0, DefaultValue = 2, Description="#MaxValue=+0:W#DefaultValue=/0:W" )] int
			newWidth,
			[Input( MinValue = 1, MaxValue = 0, DefaultValue = 2, Description="#MaxValue=+0:H#DefaultValue=/0:H" )] int
			newHeight,
			[Input(DefaultValue=1)]
			bool saveOriginal,
			[Input(DefaultValue=1)]
			bool applyToAll )
        {
			if (input == null)
				return;

			// Returns only when neither dimension would shrink. For 640x480, a target of 800x600
			// returns early, while 320x600 proceeds even though the height grows.
			if (input.Width <= newWidth && input.Height <= newHeight)
				return;

			// Captured before resampling so the frame set saved at the end is the image's frame
			// set on entry.
			FrameSet microscopeFrames = input.FrameSet;

			if (applyToAll)
			{
				if (input.Field == null)
					return;

				// The requested size is used directly; no percentage conversion is done.
				input.Field.Resample(new Size( newWidth, newHeight), saveOriginal );

				// Objects on the field are removed after a whole-field resample, as in the
				// percentage in-place operator.
				input.Field.DeleteObjects();
			}
			else
			{
				input.ClearRSOrigImgInfo();

				input.Resample(new Size( newWidth, newHeight), saveOriginal);
			}

			// Both branches record the frame set captured on entry.
			input.SaveRSOrigImgInfo( microscopeFrames );
        }
        #endregion

		#region Group Resample

		/// <summary>
		/// The target size is taken from the output image itself.
		/// </summary>
		[Help( HelpLocationImageOps )]
        [Operator( "129F9544-E3A9-4d48-A96E-93900DDE967A", 
			Name = "Resample", SubName = "Resample1", Group = UtilityGroup, ClearCache = true, Ignore = false )]
		public void Resample(Image input, ref Image output )
		{
			if (input == null || output == null)
				return;

			// Update the cache (if there is one.)
			if (input.IsAlias && input.Modified)
				FENDEVOManagedInterface.ClearCachedSVImage(input, 0, 0, input.Modified);

			output.ClearRSOrigImgInfo();

			// For example, an output already 200x100 receives the input resampled to 200x100.
			// Unlike the downsample operators, no SaveRSOrigImgInfo follows.
			input.Resample( output.Size, -1, null, output);

			// Clear the aliased cache after resample to update display.
			if (output.IsAlias)
				FENDEVOManagedInterface.ClearCachedSVImage(output, 0, 0);
			
		}

		/// <summary>
		/// Same as Resample1, but the size comes from the parameters, each limited to 1–20000.
		/// </summary>
		[Operator( "B2F0EC59-113F-44b2-AEC8-8EC520D3AE42", 
			Name = "Resample", SubName = "Resample2", Group = UtilityGroup, ClearCache = true, Ignore = false )]
		[Help( HelpLocationImageOps )]
		public void Resample(Image input,
			[Input( MinValue = 1, MaxValue = 20000)]
			int newWidth, 
			[Input( MinValue = 1, MaxValue = 20000)]
			int newHeight, ref Image output )
		{
			if (input == null || output == null)
				return;

            // Update the cache (if there is one.)
            if (input.IsAlias && input.Modified)
                FENDEVOManagedInterface.ClearCachedSVImage(input, 0, 0, input.Modified);

            output.ClearRSOrigImgInfo();

            // The output's original-image info was cleared just before, and nothing is saved
            // afterwards.
            input.Resample( new Size( newWidth, newHeight), -1, null, output );

			// Clear the aliased cache after resample to update display.
			if (output.IsAlias)
				FENDEVOManagedInterface.ClearCachedSVImage(output, 0, 0);
			
		}

		/// <summary>
		/// Scales input into output using the overload without scale factors. Afterwards it neither
		/// clears the output's alias cache nor saves original-image info.
		/// </summary>
		[Operator( "3FE3C92A-1508-4430-87E6-60FEE7CDCE4E", 
			Name = "Resample", SubName = "Resample1 (Fast)", 
			Group = UtilityGroup, ClearCache = true, Ignore = false, SupportOnly=true )]
		[Help( HelpLocationImageOps )]
		public void Resample1Fast(Image input, ref Image output )
		{
			if (input == null || output == null)
				return;

			// Update the cache (if there is one.)
			if (input.IsAlias && input.Modified)
				FENDEVOManagedInterface.ClearCachedSVImage(input, 0, 0, input.Modified);

			output.ClearRSOrigImgInfo();

			DravoNia.Imaging.Processors.FendevoRowWiseProcessor.Default.Scale(input, ref output);
			
		}

		/// <summary>
		/// Row-wise variant of Resample2; explicit pixel sizes are turned into scale factors.
		/// </summary>
		[Operator( "92312A51-0F55-4AD3-B337-C06476A1595D", 
			Name = "Resample", SubName = "Resample2 (Fast)",
			Group = UtilityGroup, ClearCache = true, Ignore = false, SupportOnly=true )]
		[Help( HelpLocationImageOps )]
		public void Resample2Fast(Image input,
			[Input( MinValue = 1, MaxValue = 20000)]
			int newWidth, 
			[Input( MinValue = 1, MaxValue = 20000)]
			int newHeight, ref Image output )
		{
			if (input == null || output == null)
				return;

			// Update the cache (if there is one.)
			if (input.IsAlias && input.Modified)
				FENDEVOManagedInterface.ClearCachedSVImage(input, 0, 0, input.Modified);

			output.ClearRSOrigImgInfo();

			// The float casts avoid integer division. For example, 320/640 gives 0.5, where
			// integer division would give 0.
			float xScale = (float)newWidth/(float)input.Width;
			float yScale = (float)newHeight/(float)input.Height;
			DravoNia.Imaging.Processors.FendevoRowWiseProcessor.Default.Scale(input, xScale, yScale, ref output);
			
		}
		#endregion

		#region Group Transform

		/// <summary>
		/// Restores images resampled earlier, either field-wide or for just this image.
		/// </summary>
		[Help( HelpLocationImageOps )]
        [Operator( "E0E389F4-B68A-407a-9B6B-3D215C9F67F4", Name = "Restore", Group = UtilityGroup, IterateDims = "None", Ignore = false)]
		public void Upsample(
			[Input(AliasRestriction=AliasRestriction.Immutable)]
            Image input,
			[Input(DefaultValue=1)]
			bool applyToAll
            )
        {
            if (input == null)
                return;

			if (applyToAll)
			{
				if (input.Field == null)
					return;
				
				// The current extent is recorded, truncated to ints, before the restore so the
				// size change can be measured.
				Size originalSize = new Size((int)input.Field.Extent.Size.Width, (int)input.Field.Extent.Size.Height);

				// If the field restore fails, the method returns and objects are left unscaled.
				if (!input.Field.RestoreOriginalImg())
					return;


				// Features are scaled by the restored size over the old size. For example, 320x240
				// restored to 640x480 scales each feature by 2 on both axes.
				double xScale = (double)input.Field.Extent.Size.Width/originalSize.Width;
				double yScale = (double)input.Field.Extent.Size.Height/originalSize.Height;
				foreach (Feature obj in input.Field.Objects)
				{
					obj.Scale(xScale, yScale, true);
				}
			}
			else
			{
				// The single-image branch ignores the result and does not scale any objects.
				input.RestoreOriginalImg();
			}
        }

		/// <summary>
		/// Trims the field to the chosen Z and T ranges, inclusive of both ends.
		/// </summary>
		[Operator( "2311B688-BC81-468B-879C-97CC50D559FF", 
			Name = "Crop Z/T", Group = UtilityGroup, IterateDims = "None", SupportOnly=true )]
		public void CropZT(
			[Input(AliasRestriction=AliasRestriction.Immutable)]
			Image input,
			[Input( MinValue = 0, MaxValue = 1, DefaultValue = 0, Description="#MaxValue=-0:Z")] Range<int> Z_Range,
			[Input( MinValue = 0, MaxValue = 1, DefaultValue = 0, Description="#MaxValue=-0:T")] Range<int> T_Range)
		{
			if (input == null || input.Field == null)
				return;

			// Create a range that goes from the specified low, low to high, high.
			ZTRange extent = new ZTRange(Z_Range.Min, T_Range.Min, Z_Range.Max, T_Range.Max, 1, 1);
			
			// The trim runs with a new DummyJobController.
			input.Field.TrimTo(extent, new DummyJobController());
		}


		/// <summary>
		/// Copies a rectangular region of the field into a new named Field, returned through
		/// cropField.
		/// </summary>
		[Operator( "34D95CF8-99BF-457D-AB5F-47D129C7FC0E",
			 Name = "Crop X/Y", Group = UtilityGroup, IterateDims = "None", SupportOnly=true )]
		public void CropXY(
			[Input(AliasRestriction=AliasRestriction.Immutable)]
			Image input,
			[Input( MinValue = 0, MaxValue = 1, DefaultValue = 0.25, Description="#MaxValue=-0:W#DefaultValue=*0:W")] int Left,
			[Input( MinValue = 0, MaxValue = 1, DefaultValue = 0.25, Description="#MaxValue=-0:H#DefaultValue=*0:H")] int Top,
			[Input( MinValue = 0, MaxValue = 1, DefaultValue = 0.75, Description="#MaxValue=-0:W#DefaultValue=*0:W")] int Right,
			[Input( MinValue = 0, MaxValue = 1, DefaultValue = 0.75, Description="#MaxValue=-0:H#DefaultValue=*0:H")] int Bottom,
			[Output] out Field cropField)
		{
			if (input == null || input.Field == null)
			{
				// An out parameter must be assigned on every return path, so null is set before
				// the early return.
				cropField = null;
				return;
			}
			// Right and Bottom are inclusive. For example, Left 25 and Right 74 give a width of
			// 50.
			Rectangle outputRect = new Rectangle (Left, Top, Right-Left+1, Bottom-Top+1 );
			Field field = input.Field;
		
			Dictionary<Guid,Guid> mapIDs;
			Dictionary<Guid,IModel> existingModelSharing;

			cropField = field.Clone(ZTRange.Infinite, false, 
				outputRect,		
				true,
				true, true, true, true,
				true,
				out mapIDs, out existingModelSharing, null);

            // These two tags are removed from the clone only; the source field keeps them.
            cropField.Tags.Remove("Recipe Apply Range");
            cropField.Tags.Remove("Display Prefs~");
   
            // For example, a field named "Cells" yields "Cells_Crop". GetValidName then checks the
            // name before it is assigned.
            string cropName = String.Format("{0}_Crop", field.Name);
            cropName = MainGUI.ObjectManager.Instance.GetValidName(cropName, cropField.GetType(), String.Empty);
            MainGUI.ObjectManager.Instance.AssignName(cropField, cropName);

            // Measurements are copied using the source field, its full Z/T range and the ID and
            // model maps from Clone.
            MainGUI.GlobalOperations.CloneMeasurements(field, ZTRange.GetRange(field), mapIDs, existingModelSharing);
		}

		/// <summary>
		/// Unlike the neighbouring Z/T operators, this one is not SupportOnly.
		/// </summary>
		[Operator( "80E04BCD-5DFA-4DE8-98F5-60850AB2561E", 
			 Name = "Swap Z/T", Group = UtilityGroup, IterateDims = "None", SupportOnly=false )]
		public void SwapZT(
			[Input(AliasRestriction=AliasRestriction.Immutable)]
			Image input
			)
		{
			if (input == null || input.Field == null)
				return;

			Field field = input.Field;			
			// Objects are deleted before the dimensions are swapped.
			field.DeleteObjects();
			field.FlipZT();
		}

		[Operator( "A9E48C00-7FB5-4B05-9EB8-BF1471E3679C", 
			 Name = "Reverse Z/T", Group = UtilityGroup, IterateDims = "None", SupportOnly=true )]
		public void ReverseZT(
			[Input(AliasRestriction=AliasRestriction.Immutable)]
			Image input, 
			FrameDimsZT Dimension
			)
		{
			if (input == null || input.Field == null)
				return;

			Field field = input.Field;			
			// Objects are deleted before the chosen dimension is reversed, as in SwapZT.
			field.DeleteObjects();
			field.ReverseDim(Dimension);
		}
		#endregion
		
		/// <summary>
		/// Converts percentages of the field's extent into pixel sizes of at least 1. For example,
		/// 50% of 640 gives 320. Math.Round rounds halves to even, so 0.5% of 100 gives round(0.5)
		/// = 0, which is then lifted to 1.
		/// </summary>
		private Size ComputeSize(double percWidth, double percHeight, Field origField)
		{
			int w = Math.Max(1, (int)Math.Round(percWidth * origField.Extent.Width/100.0));
			int h = Math.Max(1, (int)Math.Round(percHeight * origField.Extent.Height/100.0));

			return new Size(w, h);
		}
	}
}
