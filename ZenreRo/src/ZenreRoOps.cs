/*
 * Wraps image-analysis backends as framework operators. Each public method carries Operator and
 * Input attributes and turns its DravoNia Image arguments into FENDEVO SVImage, SVRowWiseImage or
 * SVImageStack objects. It then calls a skeleton, neuron, segmentation or ITK routine and, where
 * it built stacks, writes results back with ConvertFromSVImageStack. Plane-level operators hand
 * the buffers from GetSVImage to the backend with no copy-back step. Several operators also turn
 * backend results into Bouton, Dendrite or Mitochondria features on the image's Field, register
 * their measurements with DataManager and enable RecognitionFrame views. The static processor ip
 * is shared by every operator that calls it.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.Drawing.Text;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Drawing.Imaging;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using ValbeVio;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility;
using SVCell.ZenreRo.Views;
using SVCell.ZenreRo.Mitochondria;
using SVCell.ZenreRo.Neuron;
using FENDEVO;
using SVImage = FENDEVO.SVImage; // Disambiguates with DravoNia.Imaging.SVImage.
using Image = DravoNia.Imaging.Image; // Disambiguates with System.Drawing.Image.
using AlgInterface_m;
using AlgNeuron_m;
using AlgSegmentation_m;
using GarraNor;
using System.Linq;

namespace SVCell.ZenreRo
{
	/// <summary>
	/// Operator methods are instance members but keep no instance state; the only shared values are
	/// the two static fields below and the constants.
	/// </summary>
	public class ZenreRoOps : OperatorBound
	{
		#region Members
		
		/// <summary>
		/// Created once when the type is first used and reused by every operator here that calls
		/// ip, so all of those calls, across every image, go through this single processor object.
		/// </summary>
		protected static SVRowWiseImageProcessor ip = new SVRowWiseImageProcessor();
		/// <summary>
		/// Logger named after this class; being static, it is shared by every instance.
		/// </summary>
		internal static LogMessenger Msg = new LogMessenger("ZenreRoOps");
		
		#endregion
		
		#region Constants
		
		/// <summary>
		/// Page name handed to the Help attribute on the skeleton and neuron operators that carry
		/// one.
		/// </summary>
		private const string HelpLocationSkeletonOps = "skeleton_operations.html";
		/// <summary>
		/// Operators in the skeleton, mitochondria and nuclei regions pass this constant as their
		/// Group, while the 3D operators further down pass the literal "3D" instead.
		/// </summary>
		[DocumentCategory("Skeleton Operations Group", Summary = "Operations designed for images taken using confocal microscopy.", Categories = "Operator Group")]
		[OpGroup(Name = "Confocal", Description = "Confocal Operations")]
		public const string ConfocalGroup = "Skeleton";
		
		#endregion
		
		#region Operators

		#region Skeleton Operators
		
		/// <summary>
		///  Determines number of branches crossing a point in the image
		/// </summary>
		[Operator("69107CF3-D3EE-427F-A13A-A577DDFB8489", Name = "Cross Point Detection", Group = ConfocalGroup,
		          Ignore = false, SupportOnly = false,
		          Description = "Determines the number of branches that are crossing in an image.  The number of crosses is equal to the pixel value of the output image.")]
		[Help(HelpLocationSkeletonOps)]
		public void CrossPointDetection([Input(Annotation = "The segmentation mask in which to determine the number of crossing points.", Name = "inputMask")] Image inputMask,
		                                [Input(Annotation = "The skeleton of the input mask that traces the center of the image.", Name = "centerBodyTrace")] Image centerBodyTrace,
		                                [Input(Name = "kernelSize", Annotation = "Tolerance for searching connections.", MinValueEquation = "0",MaxValueEquation = "0:Intensity", DefaultValueEquation = "5")] int kernelSize,
		                                [Input(Name = "type", Annotation = "The type of searching algorithm to use.")] CrossPointDetectionType type,
		                                [Input(Name = "numCrossBranches", Annotation = "The mask for the branches.  Pixel value is the number of branches crossing through the point.")] ref Image numCrossBranches)
		{
			// All three images are fetched as SVImage buffers, and the crossing counts are written
			// by the processor into im3; nothing is copied back afterwards.
			SVImage im1 = inputMask.GetSVImage();
			SVImage im2 = centerBodyTrace.GetSVImage();
			SVImage im3 = numCrossBranches.GetSVImage();
			// The cast sends the enum's numeric value, 0 for Square and 1 for Circle, together
			// with kernelSize unchanged, so the processor sees plain integers rather than the
			// enum.
			ip.CrossPointDetection(im1, im2, kernelSize, (int)type, im3);
		}
		
		/// <summary>
		/// The members have explicit values because CrossPointDetection casts the selection to int
		/// before passing it on; reordering the members keeps those numbers, but changing a value
		/// changes what reaches the processor.
		/// </summary>
		public enum CrossPointDetectionType
		{
			Circle = 1,
			Square = 0
		}
		
		/// <summary>
		///  Find endpoints from a skeleton.
		/// </summary>
		[Help(HelpLocationSkeletonOps)]
		[Operator("DA33CE19-382D-4BB4-822A-D55747DD12DD", Name = "Find Endpoints from Skeleton", Group = ConfocalGroup,
		          Ignore = false, SupportOnly = false,
		          Description = "Extracts the endpoints form the skeletonized image. ")]
		public void FindEndPointsFromSkeleton([Input(Name="skeleton", Annotation="Skeleton to extract the endpoints from")] Image skeleton, 
		                                      [Input(Name = "endPoints", Annotation = "The image that just contains the endpoints.  They should be the max intensity of the output image.")] ref Image endPoints)
		{
			// The skeleton is read from im1 and the endpoints are written into im2 by the
			// processor; there is no copy-back step, so the result is whatever the call leaves in
			// that buffer.
			SVImage im1 = skeleton.GetSVImage();
			SVImage im2 = endPoints.GetSVImage();
			ip.FindEndPointsFromSkeleton(im1, im2);
		}
		
		/// <summary>
		///  Detect 3D skeleton (time not supportable), using SV based operator based on ITK Thinning Filter
		/// </summary>
		[Operator("2a25714b-04a1-442a-bf4f-a0e331e55ff2", Name = "ITK Thinning 3D", Group = ConfocalGroup,
		          Ignore = false, SupportOnly = true, IterateDims="T",
		          Description = "Extracts the skeleton from a 3D image")]
		public void DetectSkeletonITK3D([Input(Name="Input", Annotation="Binary image to extract the skeleton from.", AliasRestriction=AliasRestriction.Unsupported)] 
		                                Image input, 
		                                [Input(Name="Output", Annotation="The skeleton created from the input image.", AliasRestriction=AliasRestriction.Unsupported)] ref Image output)
		{
			// Both images are converted to whole stacks because the thinning works in 3D; the
			// output stack is filled by ITKThin3D and not written back yet.
			SVImageStack im1 = input.ConvertToSVImageStack();
			SVImageStack im2 = output.ConvertToSVImageStack();
			// The result is copied back only when ITKThin3D returns true, so on failure the output
			// image keeps whatever it held before the call.
			if (ValbeVioAlgInterfaceWrapper.ITKThin3D(im1,im2))
			{
				output.ConvertFromSVImageStack(im2);
			}			
		}
		
		/// <summary>
		///  Detect 2D skeleton (z not supportable), using SV based operator based on ITK Thinning Filter
		/// </summary>
		[Operator("33468a6d-f5d9-4b9d-a613-021951b09cf8", Name = "ITK Thinning 2D", Group = ConfocalGroup,
		          Ignore = false, SupportOnly = true,
		          Description = "Extracts the skeleton from a 2D image")]
		public void DetectSkeletonITK2D([Input(Name="Input", Annotation="Binary image to extract the skeleton from.")] 
		                                Image input, 
		                                [Input(Name="Output", Annotation="The skeleton created from the input image. ")] ref Image output)
		{
			// The 2D variant uses plane buffers instead of stacks and writes straight into im2;
			// the boolean ITKThin2D returns is not checked, so there is no success branch as in
			// the 3D version.
			SVImage im1 = input.GetSVImage();
			SVImage im2 = output.GetSVImage();
			ValbeVioAlgInterfaceWrapper.ITKThin2D(im1, im2);
		}

		/// <summary>
		///  Detect skeleton using SVCxImageProcessor->DetectSkeleton as the backend
		/// </summary>
		[Operator("1BCAE21F-3DA8-454E-8180-F43628254073", Name = "Detect Skeleton", Group = ConfocalGroup,
		          Ignore = false, SupportOnly = false,
		          Description = "Extracts the skeleton from an image")]
		[Help(HelpLocationSkeletonOps)]
		public void DetectSkeleton([Input(Name="body", Annotation="The image to extract the skeleton from.")] Image body, 
		                               [Input(Name="smoothing", MinValue=-127,MaxValue=127,DefaultValue=0,Annotation="Smoothing amount to do on skeleton.  Greater than 0 inflates, less than 0 erodes, 0 leaves as is.")]
		                               int smoothing, 
		                               [Input(Name="skeleton", Annotation="The skeleton created from the body image. ")] ref Image skeleton)
		{
			// The body is read from im1 and the skeleton written into im2.
			SVImage im1 = body.GetSVImage();
			SVImage im2 = skeleton.GetSVImage();
			// smoothing (from -127 to 127) reaches the processor unchanged; by the annotation a
			// positive value inflates, a negative one erodes and 0 leaves the skeleton as traced.
			ip.DetectSkeleton(im1, im2, smoothing);
		}
		
		/// <summary>
		///  This DetectSkeleton operator runs much faster than the regular one
		/// with higher accuracy.
		/// </summary>		
		[Help(HelpLocationSkeletonOps)]
		[Operator("3949012d-938b-4b0d-98d0-abccea933511", Name="Detect Skeleton(speed)", Group=ConfocalGroup, 
		         Ignore=false, SupportOnly=true,
		         Description="Extracts the skeleton from an image")]		                 
		public void DetectSkeletonFast([Input(Name="body", Annotation="The image to extract the skeleton from.")] Image body, 
		                               [Input(Name="smoothing", MinValue=-127,MaxValue=127,DefaultValue=0,Annotation="Smoothing amount to do on skeleton.  Greater than 0 inflates, less than 0 erodes, 0 leaves as is.")]
		                               int smoothing, 
		                               [Input(Name="skeleton", Annotation="The skeleton created from the body image. ")] ref Image skeleton)
		{
			// Same inputs, range and output as DetectSkeleton, but routed to the processor's
			// DetectSkeletonFast entry point.
			SVImage im1 = body.GetSVImage();
			SVImage im2 = skeleton.GetSVImage();
			ip.DetectSkeletonFast(im1, im2, smoothing);
		}
		
		/// <summary>
		/// Unlike the skeleton operators, this one uses row-wise images and the segmentation
		/// wrapper rather than ip.
		/// </summary>
		[Help(HelpLocationSkeletonOps)]
		[Operator("fc381e9c-6162-44ef-bd54-532d41f82988", Name="Tube Structure Enhancement", Group=ConfocalGroup, 
		         Ignore=false, SupportOnly=true,
		         Description="Enhance the tube-like structures in an image")]		                 
		public void TubeEnhancement([Input(Name="input", Annotation="The image to enhance tube structures from.")] Image inputImg, 
		                            [Input(Name="output", Annotation="The output image after tube structure enhancement. ")] ref Image outputImg, 
		                            [Input(Name="minimum scale", MinValue = 1, MaxValue = 30, DefaultValue = 1, Annotation = "Minimum scale of tube structures to enhance.")]int scaleMin,
		                            [Input(Name="maximum scale", MinValue = 1, MaxValue = 30, DefaultValue = 1, Annotation = "Maximum scale of tube structures to enhance.")]int scaleMax,
		                            [Input(Name="iterations", MinValue = 1, MaxValue = 2, DefaultValue = 1, Annotation = "Number of iterations for enhancement.")]int iteration)
		{
			// scaleMin and scaleMax both range from 1 to 30 and default to 1; they are passed
			// through without being compared, so keeping the lower bound at or below the upper one
			// is left to the caller and the backend.
			SVRowWiseImage im1 = inputImg.GetSVRowWiseImage();
			SVRowWiseImage im2 = outputImg.GetSVRowWiseImage();
			AlgSegmentationWrapper.TubeEnhancement(im1, im2, scaleMin, scaleMax, iteration);
		}
		
		/// <summary>
		/// Shares the method name TubeEnhancement with the operator above but differs by signature
		/// (two ints instead of three), and it calls BranchRule rather than the tube filter.
		/// </summary>
		[Operator("901ab3cf-9e1f-420a-b983-ccbfe2b4f46c", Name="Mitochondria Skeleton Separation", Group=ConfocalGroup, 
		         Ignore=false, SupportOnly=true,
		         	Description="Separate connected mitochondria skeleton")]	
		[Help(HelpLocationSkeletonOps)]
		public void TubeEnhancement([Input(Name="input", Annotation="The input skeleton image.")] Image inputImg, 
		                            [Input(Name="output", Annotation="The output skeleton image. ")] ref Image outputImg, 
		                            [Input(Name="lower bound of mitochondria skeleton to cut", MinValue = 1, MaxValue = 100, DefaultValue = 20, Annotation = "mitochondria shorter than this value won't be cut")]int maxLen,
		                            [Input(Name="lowner bound of branch to cut", MinValue = 1, MaxValue = 100, DefaultValue = 50, Annotation = "branch shorter than this value won't be cut.")]int minLen)
		{
			// Plane buffers are used here; BranchRule reads im1 and writes the separated skeleton
			// into im2.
			SVImage im1 = inputImg.GetSVImage();
			SVImage im2 = outputImg.GetSVImage();
			// maxLen is passed before minLen; by the annotations, mitochondria skeletons shorter
			// than maxLen and branches shorter than minLen are not cut.
			AlgSegmentationWrapper.BranchRule(im1, im2,maxLen,minLen);
		}

		/// <summary>
		/// Detect 3D skeleton, removing all but the longest branch
		/// </summary>
		[Operator("425957a9-5d2b-4fb3-960e-7396105bc060", Name="Detect the longest 3D Skeleton", Group=ConfocalGroup,
		          Ignore=false, SupportOnly=true, IterateDims="T",
		          Description="Extract the longest 3D skeleton from an intensity image.")]
		public void DetectLongest3DSkeleton([Input(Name="input", Annotation="The intensity image to create the skeleton from.", AliasRestriction=AliasRestriction.Unsupported)]
		                                    Image input, 
		                                    [Input(Name="threshold", Annotation="Pixel threshold for inclusion in the body to skeletonize.  Pixel values above threshold will be traced.", MinValueEquation="0", MaxValueEquation="255", DefaultValueEquation="0")]
		                                    int threshold, 
		                                    [Input(Name="skeleton", Annotation="The detected skeleton", AliasRestriction=AliasRestriction.Unsupported)]
		                                    ref Image skeleton)
		{
			// Here im1 is the output skeleton and im2 the input, the reverse of Detect3DSkeleton
			// below, so the processor call lists im2 first to keep the input-then-output order.
			using (SVImageStack im1 = skeleton.ConvertToSVImageStack())
			using (SVImageStack im2 = input.ConvertToSVImageStack())
			{
				// threshold (0 to 255, default 0) selects which voxels count as body; by the
				// annotation only values above it are traced, so the default traces every non-zero
				// voxel.
				ip.DetectLongest3DSkeleton(im2, im1, threshold);
				// The copy-back must stay inside the using block, because both stacks are disposed
				// when it ends; it runs unconditionally, with no success check.
				skeleton.ConvertFromSVImageStack(im1);
			}
		}

		/// <summary>
		/// Detect 3D skeleton, extracting the entire skeleton.  May produce a fragmented skeleton
		/// </summary>
		[Operator("a1e9f806-774d-44ec-9cd2-33dbcda32b9e", Name="Detect 3D Skeleton", Group=ConfocalGroup, 
		          Ignore=false, SupportOnly=true, IterateDims="T",
		          Description="Extract the 3D skeleton from an intensity image.")]
		public void Detect3DSkeleton([Input(Name="input", Annotation="The intensity image to create the skeleton from.", AliasRestriction=AliasRestriction.Unsupported)]
		                             Image input, 
		                             [Input(Name="threshold", Annotation="Pixel threshold for inclusion in the body to skeletonize.  Pixel values above threshold will be traced.", MinValueEquation="0", MaxValueEquation="255", DefaultValueEquation="0")]
		                             int threshold, 
		                             [Input(Name="skeleton", Annotation="The detected skeleton",AliasRestriction=AliasRestriction.Unsupported)]
		                             ref Image skeleton)
		{
			// Same flow as the longest-skeleton operator, but im1 is the input and im2 the output,
			// and the processor keeps every branch instead of the longest one.
			using (SVImageStack im1 = input.ConvertToSVImageStack())
			using (SVImageStack im2 = skeleton.ConvertToSVImageStack())
			{
				ip.Detect3DSkeleton(im1, im2, threshold);
				// The result is copied back before the using block disposes the stacks.
				skeleton.ConvertFromSVImageStack(im2);
			}
		}

		#endregion
		#region Neuron Operator
		
		/// <summary>
		///  Analyze dendrite and spine in 2D.
		/// </summary>
		[Help(HelpLocationSkeletonOps)]
		[Operator("0f3b1735-db11-4732-8bf3-b637707558fd", Name="Analyze Dendrite Spine 2D", Group=ConfocalGroup, 
		         Ignore=false, SupportOnly=true,
		         Description="Analyzes dendrite and spines in 2D.")]		                 
		public void AnalyzeDendriteSpine2D([Input(Name="Input" , Annotation="The input image", AliasRestriction=AliasRestriction.Unsupported)] Image inputImage,
		                                   Image maskImage,
		                                    [Input(Name="Spine length threshold" , Annotation="Removes spines longer than the threshold", MinValueEquation="1", MaxValueEquation="300", DefaultValueEquation="100")] int spineThreshold)
		{
			// Only the intensity image goes to the 2D spine detection; maskImage is used
			// afterwards, when the dendrite is attached to the field.
			SVImage svImage = inputImage.GetSVImage();
			
			// The backend returns a wrapper describing the detected dendrite and spines; by the
			// annotation, spines longer than spineThreshold (1 to 300, default 100) are removed.
			DendriteWrapper4AlgNeuron dendriteWrapper = AlgNeuronWrapper.ApplySpineDetection2D(svImage, spineThreshold);
			// The wrapper is turned into a Dendrite model object, which is what the field code
			// below works with.
			Dendrite dendrite = new Dendrite(dendriteWrapper);
			
			// The dendrite is attached to the input image's Field together with the mask image.
			ZenreRo.addDendriteToFov2D(dendrite, inputImage.Field, maskImage);
			
			// This accomplishes an enable of the commands in skeletal editor.
			var forms = MainForm.Instance.MdiChildren;
			// Every open MDI child is visited, not only the frame that owns this image, so every
			// RecognitionFrame gets enabled and redrawn; the 3D dendrite operators below touch
			// only Field.Owner.
			foreach(var form in forms)
			{
				// A child that is not a RecognitionFrame yields null here and is skipped.
				var dendriteFrame = form as RecognitionFrame;
				if(dendriteFrame != null)
				{
					// Enabling comes before UpdateView, so the redraw already reflects the enabled
					// state.
					dendriteFrame.SetEnabled(true);
					((IView)dendriteFrame).UpdateView();
				}
			}
			
		}
		
		
		
		/// <summary>
		/// One intensity stack goes in, and two stacks come out, confidence and background mask;
		/// the four integer parameters are passed unchanged, in declaration order.
		/// </summary>
		[Operator("{92F34D7B-6CCD-4457-B2F2-57F99CC7827D}", Name="Z-Correction Preprocessing", Group="3D", 
		         SupportOnly=true, IterateDims="T")]
		public void ZCorrection_PreProcessing([Input(Name="Intensity Z-stack", IgnoreDepth=true, AliasRestriction=AliasRestriction.Unsupported)] Image inputImage,
		                                             [Input(Name="Background Removal Factor", MinValue=1, MaxValue=int.MaxValue, DefaultValue=37)] int backgroundRemovalFactor,
		                                             [Input(Name="Noise Filter Size", MinValue=1, MaxValue=int.MaxValue, DefaultValue=9)] int noiseFilterSize,
		                                             [Input(Name="Background Intensity Threshold", MinValue=0, MaxValue=255, DefaultValue=45)] int backgroundIntensityThreshold,
		                                             [Input(Name="Background Mask Edge Smoothing Factor", MinValue=1, MaxValue=int.MaxValue, DefaultValue=5)] int backgroundEdgeSmoothingFactor,
		                                             [Input(Name="Confidence Z-stack", IgnoreDepth=true, AliasRestriction=AliasRestriction.Unsupported)] ref Image confidenceOutputImage,
		                                             [Input(Name="Background Mask Z-stack", IgnoreDepth=true, AliasRestriction=AliasRestriction.Unsupported)] ref Image backgroundOutputMasks)
		{
			// All three stacks are disposed when the using block ends, including on the early
			// return below.
			using (SVImageStack im1 = inputImage.ConvertToSVImageStack())
			using (SVImageStack im2 = confidenceOutputImage.ConvertToSVImageStack())
			using (SVImageStack im3 = backgroundOutputMasks.ConvertToSVImageStack())
			{
				// A false result returns at once, so neither ref image is written and both keep
				// their earlier content.
				if(!AlgSegmentationWrapper.ZCorrection_Preprocessing(im1, backgroundRemovalFactor, noiseFilterSize, backgroundIntensityThreshold, backgroundEdgeSmoothingFactor, im2, im3))
					return;
				
				// Both outputs are written back only after a successful call, confidence first and
				// then the background masks.
				confidenceOutputImage.ConvertFromSVImageStack(im2);
				backgroundOutputMasks.ConvertFromSVImageStack(im3);
			}


		}
		
		/// <summary>
		/// Three input stacks (intensity, confidence, background) are read and two are written: the
		/// corrected intensity and the corrected partitions.
		/// </summary>
		[Operator("{C6026243-8A27-4E46-8420-CD8E15B8E817}", Name="Z-Correction", Group="3D", 
		         SupportOnly=true, IterateDims="T")]
		public void ZCorrection([Input(AliasRestriction=AliasRestriction.Unsupported, IgnoreDepth=true, Name="Intensity Z-stack")] Image inputImage,
		                               [Input(AliasRestriction=AliasRestriction.Unsupported, IgnoreDepth=true, Name="Confidence Z-stack")] Image confidenceImage,
		                               [Input(AliasRestriction=AliasRestriction.Unsupported, IgnoreDepth=true, Name="Background Z-stack")] Image backgroundMask,
		                               [Input(AliasRestriction=AliasRestriction.Unsupported, IgnoreDepth=true, Name="Corrected Intensity Z-stack")] ref Image inputImageZCorrected,
		                               [Input(AliasRestriction=AliasRestriction.Unsupported, IgnoreDepth=true, Name="Corrected Partitions Z-stack")] ref Image outputPartitionsZCorrected)
		{
			// The output images are also converted to stacks, because the wrapper fills existing
			// stacks rather than returning new ones.
			using (SVImageStack im1 = inputImage.ConvertToSVImageStack())
			using (SVImageStack im2 = confidenceImage.ConvertToSVImageStack())
			using (SVImageStack im3 = backgroundMask.ConvertToSVImageStack())
			using (SVImageStack im4 = inputImageZCorrected.ConvertToSVImageStack())
			using (SVImageStack im5 = outputPartitionsZCorrected.ConvertToSVImageStack())
			{			
				// On a false result both ref outputs are left as they were; the stacks are still
				// disposed by the using block.
				if(!AlgSegmentationWrapper.ZCorrection(im1, im2, im3, im4, im5))
					return;
				
				// Both outputs are copied back only after ZCorrection succeeds.
				inputImageZCorrected.ConvertFromSVImageStack(im4);
				outputPartitionsZCorrected.ConvertFromSVImageStack(im5);
			}
		}
		
		

		
		/// <summary>
		/// The flow is: reject empty planes, clear the fields' objects, collect resolution, reduce
		/// both inputs to 8 bits plane by plane, build a distance map of the active zones, run the
		/// backend, then turn each returned wrapper into a Bouton feature with measurements.
		/// </summary>
		[Operator("{eda1f82b-e9ee-4b78-9546-a216bf315899}", Name="Bouton Extraction", Group="3D", SupportOnly=true, IterateDims="T")]
		public void BoutonExtraction([Input(AliasRestriction=AliasRestriction.Unsupported)] Image activeZoneImg,
		                             [Input(AliasRestriction=AliasRestriction.Unsupported)] Image junctionImg,
		                             [Input(Name="Active Zone Density", MinValue=0, MaxValue=int.MaxValue, DefaultValue=45, Annotation="Active zone density parameter used for clustering active zones.")] int clusteringDensity,
		                             [Input(AliasRestriction=AliasRestriction.Unsupported)] ref Image activeZoneOutputImg,
		                             [Input(AliasRestriction=AliasRestriction.Unsupported)] ref Image junctionOutputImg)
		{			
						
			//Check to make sure none of the planes are empty
			for (int i=0; i < junctionImg.ZLen; ++i)
			{
				// The loop runs to junctionImg.ZLen and indexes activeZoneImg with the same plane
				// number, so both images need at least that many planes; a single empty plane at
				// time 0 in either image ends the operator before anything is changed.
				if (junctionImg.IsEmptyBlock(i,0) || activeZoneImg.IsEmptyBlock(i,0))
				{
					return;
				}
			}
			
			// Existing objects on both fields are removed before the backend runs, and therefore
			// before it is known whether any boutons will be found.
			activeZoneImg.Field.DeleteObjects();
			junctionImg.Field.DeleteObjects();
			
			// The three-element array is only kept when a Field exists; otherwise it is replaced
			// by null and the backend gets no resolution.
			float[] resolution = new float[3];
			if (junctionImg.Field != null)
			{
				// Resolution is passed as X, Y, Z in that order; slot 2 is filled from ZRes.
				resolution[0] = (float)junctionImg.Field.BaseRes.XRes;
				resolution[1] = (float)junctionImg.Field.BaseRes.YRes;
				resolution[2] = (float)junctionImg.Field.BaseRes.ZRes;
			} else {
				resolution = null;
			}
			
			// The two output images are converted to stacks now so BoutonExtraction can fill them;
			// they are written back only after a non-null result.
			SVImageStack file4_maskIn = activeZoneOutputImg.ConvertToSVImageStack();
			SVImageStack file5_maskIn = junctionOutputImg.ConvertToSVImageStack();
			
			// The 8-bit copies keep the width and height of their source images, and each plane is
			// filled in the loop below.
			Image file1_outOneByte = new Image () { Width = activeZoneImg.Width, Height = activeZoneImg.Height, Precision = 8 };
			Image file2_outOneByte = new Image () { Width = junctionImg.Width, Height = junctionImg.Height, Precision = 8 };
			
			
			// The two temporary images at source precision receive one plane at a time, and the
			// two 8-bit ones receive the converted plane; all four are disposed when the loop
			// ends.
			using (SVRowWiseImage file1_tempImg = new SVRowWiseImage (activeZoneImg.Width, activeZoneImg.Height, activeZoneImg.Precision))
			using (SVRowWiseImage file2_tempImg = new SVRowWiseImage (junctionImg.Width, junctionImg.Height, junctionImg.Precision))
			using (SVRowWiseImage file2_tempRW_1bit = new SVRowWiseImage (junctionImg.Width, junctionImg.Height, 8))
			using (SVRowWiseImage file1_tempRW_1bit = new SVRowWiseImage (activeZoneImg.Width, activeZoneImg.Height, 8))
			{
				// Each plane is culled down to 8 bits through a temporary row-wise image. The
				// active-zone plane goes through file1_tempRW_1bit and the junction plane through
				// file2_tempRW_1bit, so each buffer must match the size of the image it carries.
				for (int plane = 0; plane < activeZoneImg.ZLen; plane++)
				{
					// GetPixels(plane, 0) reads time index 0 only, matching the emptiness check
					// above.
					file1_tempImg.SetData(activeZoneImg.GetPixels(plane, 0));
					ip.ConvertImageDepths(file1_tempImg,FENDEVO.ImageMappingType.Culling, file1_tempRW_1bit);
					file1_outOneByte.SetPixels(plane, 0, file1_tempRW_1bit.GetData ());
					
					file2_tempImg.SetData(junctionImg.GetPixels(plane, 0));
					ip.ConvertImageDepths(file2_tempImg,FENDEVO.ImageMappingType.Culling, file2_tempRW_1bit);
					file2_outOneByte.SetPixels(plane, 0, file2_tempRW_1bit.GetData ());			
				}
			}
		
		
			// The backend works on stacks, so the freshly filled 8-bit images are converted here.
			SVImageStack file1_inOneByte = file1_outOneByte.ConvertToSVImageStack();
			SVImageStack file2_inOneByte = file2_outOneByte.ConvertToSVImageStack();
			

			
			
			// The distance map is sized to the active-zone image at 8 bits; GetHSEDFResult fills
			// it from the 8-bit active-zone stack, and 5 and 11 are fixed arguments of that call.
			FENDEVO.SVImage distMap = new FENDEVO.SVImage(activeZoneImg.Width, activeZoneImg.Height, 8);
			// Starts as null and is filled through ref by GetHSEDFResult, then passed by ref into
			// BoutonExtraction.
			float[] edge5Point = null;
			FENDEVO.SVRowWiseImageProcessor.Default.GetHSEDFResult(file1_inOneByte, 5, 11, distMap, ref edge5Point);
			
			// The backend receives the 8-bit active zones, the distance map and point array, the
			// 8-bit junctions, both output stacks, the density and the resolution (possibly null),
			// and returns one wrapper per bouton.
			BoutonWrapper[] ss = AlgSegmentationWrapper.BoutonExtraction(file1_inOneByte, distMap, ref edge5Point, file2_inOneByte, file4_maskIn, file5_maskIn, clusteringDensity, resolution);
			
			// A null result returns before the outputs are written back; by then the objects on
			// both fields have already been deleted.
			if (ss == null)
				return;
			
			// The output stacks filled by the backend are written into the ref images, active
			// zones first and then junctions.
			activeZoneOutputImg.ConvertFromSVImageStack(file4_maskIn);
			
			junctionOutputImg.ConvertFromSVImageStack(file5_maskIn);

			// Numbering starts at 1, so features are named "Bouton 1", "Bouton 2" and so on, in
			// the order the backend returned them.
			int count = 1;
			foreach (BoutonWrapper b in ss)
			{
				Bouton bo = new Bouton(b);
				// The tags tie each bouton to the junction output image as its mask, both by
				// reference and by ID.
				bo.Tags["PrimaryObject"] = true;		
				bo.Tags["Mask"] = junctionOutputImg;
				bo.Tags["MaskID"] = junctionOutputImg.ID;
				// The outline's bounding box becomes the position and size: Location takes its
				// corner with Z and T fixed at 0, and Extent takes its width and height with depth
				// and time span 1.
				var bounds = new Polygon(bo.GetOutline()).GetBounds();
				bo.Location = new FourCoord(bounds.X, bounds.Y, 0, 0);
				bo.Extent = new FourSpace(bounds.Width, bounds.Height, 1, 1);
				// The bouton belongs to the active-zone image's field even though its mask tags
				// point at the junction output.
				bo.Field = activeZoneImg.Field;
				bo.Name = string.Format("Bouton {0}", count.ToString());
				// The sample ID is acquired before the feature is added to the field, and every
				// measurement series below is recorded under that ID.
				int id = DataManager.Instance.AcquireSampleID(bo);
				bo.Field.AddFeature(bo);
				
				// Every entry in the bouton's Measurements dictionary becomes its own series named
				// by the key, at index 0 for this ID.
				Dictionary<string, double> measurements = bo.Measurements;
				foreach(string key in measurements.Keys)
				{
					DataManager.Instance.AddSeries(key, id, 0, measurements[key], false);
				}
				
				// Each wrapper is disposed at the end of its own iteration, after everything in
				// this loop that reads it.
				b.Dispose();
				count++;
			}
	
		}

		/// <summary>
		/// Three stacks are passed (median-filtered, threshold and output); IterateDims is empty
		/// here, unlike the "T" used by most other 3D operators.
		/// </summary>
		[Operator("61c8f70d-f972-4d77-96d7-b75060927a61", Name="3D Dendrite Analysis", Group="3D", Ignore=false, SupportOnly=true, IterateDims="",
		         Description="Analyzes dendrite in 3D.")]
		public void AnalyzeDendrite3D([Input(Name="Median Fitlered Image", AliasRestriction=AliasRestriction.Unsupported)] Image medianFitleredImage, 
		                                    [Input(Name="Threshold Image", AliasRestriction=AliasRestriction.Unsupported)] Image thresholdImage, 
		                                    [Input(Name="Output Image", AliasRestriction=AliasRestriction.Unsupported)] ref Image outputImage)
		{
			using (SVImageStack file1_inStack = medianFitleredImage.ConvertToSVImageStack())
			using (SVImageStack file2_inStack = thresholdImage.ConvertToSVImageStack())			
			using (SVImageStack file3_inStack = outputImage.ConvertToSVImageStack())
			{
				// The result is written into the third stack, which is copied back unconditionally
				// before the using block disposes all three.
				AlgNeuronWrapper.ApplyDendriteDetection3D(file1_inStack, file2_inStack, file3_inStack);
				outputImage.ConvertFromSVImageStack(file3_inStack);
			}
		}

		/// <summary>
		/// zFactor (0 to 10), maxRadius (0 to 20) and tolerance (0 to 1) are passed unchanged to
		/// the body segmentation.
		/// </summary>
		[Operator("ac6f6912-6aa1-420a-bb86-dcdfd9aaea58", Name="Dendrite Segmentation", Group="3D", Ignore=false, SupportOnly=true, IterateDims="T")]
		public void DendriteSegmentation([Input(Name="Input Image", Annotation="Input Image", AliasRestriction=AliasRestriction.Unsupported)]
		                                 Image input,
		                                 [Input(Name="Skeleton Image", Annotation="Skeleton Image", AliasRestriction=AliasRestriction.Unsupported)]
		                                 Image skeletonImg,
		                                 [Input(Name="Output Image", Annotation="Output", AliasRestriction=AliasRestriction.Unsupported)]
		                                 ref Image output,
		                                 [Input(MinValue=0, MaxValue=10, DefaultValue=3, Description="Z Factor.", Name="Z Factor")] int zFactor,
		                                 [Input(MinValue=0, MaxValue=20, DefaultValue=7, Description="Max Radius.", Name="Max Radius")] int maxRadius,
		                                 [Input(MinValue=0, MaxValue=1, DefaultValue=0.5, Description="Tolerance.", Name="Tolerance")] float tolerance)
		{		
			
			using (SVImageStack file1 = input.ConvertToSVImageStack())
			using (SVImageStack file2 = skeletonImg.ConvertToSVImageStack())
			{
				// The output stack is allocated fresh at 8 bits with the output's width, height
				// and plane count instead of being converted from output, so the backend starts
				// from an empty result, whatever output held before.
				SVImageStack file3 = new SVImageStack ();
				file3.Allocate (output.Width, output.Height, 8, output.NumPlanes);
				

				
				
				// The argument order is input, skeleton, result and then the three parameters,
				// which differs from the order of the method's own parameters.
				AlgNeuronWrapper.ApplyDendriteBodySegmentation(file1, file2, file3, zFactor, maxRadius, tolerance);
				
				// The backend's 8-bit result replaces the output image's content, whatever its
				// precision.
				output.ConvertFromSVImageStack (file3);
			}
			
		}		

				
		
		
		/// <summary>
		/// Unlike the other operators here, this one is declared with Ignore=true and without
		/// SupportOnly.
		/// </summary>
		[Operator("67421b84-e2a8-47b2-8e72-64bfd4f43c2b", Name="Smooth Trace", Group=ConfocalGroup, 
		         Ignore=true, IterateDims="T")]		                 
		public void SmoothTrace([Input(Name="Input Image", Annotation="Input Trace Image", AliasRestriction=AliasRestriction.Unsupported)]
		                                 Image input,
		                                 [Input(Name="Output Image", Annotation="Output", AliasRestriction=AliasRestriction.Unsupported)]
		                                 ref Image output,
		                                 [Input(MinValue=0, MaxValue=100, DefaultValue=1, Description="Tolerance.", Name="Tolerance")] float tolerance,
		                                 [Input(MinValue=0, MaxValue=1, DefaultValue=0.5, Description="Alpha.", Name="Alpha")] float alpha,
		                                 [Input(MinValue=0, MaxValue=1, DefaultValue=0.5, Description="Beta.", Name="Beta")] float beta,
		                                 [Input(MinValue=0, MaxValue=10, DefaultValue=3, Description="ZScale.", Name="ZScale")] int ZScale)
		{		
			
			using (SVImageStack file1 = input.ConvertToSVImageStack())
			using (SVImageStack file2 = output.ConvertToSVImageStack())
			{

				// The wrapper takes alpha and beta before tolerance, while the method declares
				// tolerance first, so reordering these arguments would silently swap their
				// meanings.
				AlgNeuronWrapper.SmoothTrace(file1, file2, alpha, beta, tolerance, ZScale);
				
				// The copy-back is unconditional, because the SmoothTrace result is not checked.
				output.ConvertFromSVImageStack (file2);
			}
			
		}


		[Operator("794d186e-3ef8-4659-bd51-ada31da06db5", Name="Thrombus Volume Measurement", Group="3D", Ignore=false, SupportOnly=true, IterateDims="T")]
		public void ThrombusSegmentation([Input( AliasRestriction=AliasRestriction.Unsupported)]
		                                 Image input,
		                                 [Input(Name="MinVolume", Annotation="Minimum volume to keep.",MinValue=1, MaxValue=int.MaxValue, DefaultValue=1000)]
		                                 int MinVolume,
		                                 [Input( AliasRestriction=AliasRestriction.Unsupported)]
		                                 ref Image output)
		{
			// -1 stays in place when either unit is not microns, so the backend then gets -1
			// instead of a voxel count.
			int minVoxelCount = -1;
			if (input.Field.BaseRes.XYUnit == DistanceUnit.Micron && input.Field.BaseRes.ZUnit == DistanceUnit.Micron)
			{
				// The volume in cubic microns is divided by one voxel's volume and truncated by
				// the int cast; for example, MinVolume 1000 with XRes 0.5, YRes 0.5 and ZRes 2
				// gives a voxel volume of 0.5 and a minVoxelCount of 2000.
				minVoxelCount = (int)(MinVolume / (input.Field.BaseRes.XRes * input.Field.BaseRes.YRes * input.Field.BaseRes.ZRes));
			}
			using (SVImageStack ssin = input.ConvertToSVImageStack())
			using (SVImageStack ssout = output.ConvertToSVImageStack())
			{
				// The segmented result is copied into output only when the wrapper reports
				// success.
				if (ValbeVioAlgInterfaceWrapper.ThrombusSegmentation(ssin, ssout, minVoxelCount))
				{
					output.ConvertFromSVImageStack(ssout);
				}
				// The counting runs whether or not segmentation succeeded, reading whatever output
				// now holds.
				double sum = 0;
				for (int z = 0; z < output.NumPlanes; z++)
				{
					// Each byte greater than zero adds one to the sum, so with an 8-bit output the
					// sum is the number of foreground voxels over all planes at time 0.
					byte[] ss = output.GetPixels(z, 0);
					sum += ss.Where(x => x > 0).Count();
				}
				// The count is scaled by ZRes/XRes; for example, 500 voxels with ZRes 2 and XRes
				// 0.5 give 2000.
				sum *= input.Field.BaseRes.ZRes / input.Field.BaseRes.XRes;
				// AliasRange.T.Min is passed in both time positions, whereas
				// BloodVessel_DetectionMeasurement passes T.Min and T.Max.
				ZTRange ztr = new ZTRange(0, input.AliasRange.T.Min, input.AliasRange.Z.Max, input.AliasRange.T.Min, 1, 1);
				var list = new List<double>();
				// The list holds the same total once per plane, so every plane reports the
				// whole-stack volume.
				for (int i = 0; i < output.NumPlanes; i++)
				{
					list.Add(sum);
				}
				// The series is registered under the field's sample ID and flagged ForFovs, making
				// it a per-field measurement rather than a per-object one.
				int id = DataManager.Instance.AcquireSampleID(output.Field);
				Measure m1 = DataManager.Instance.AddSeries(ScaleConverter.ThrombusVolumeName, id, ztr, list.ToArray(), false);
				m1.ForFovs = true;
			}
		}
		
		[Operator("4dabb059-f290-462b-85e6-3d3ca5660b18", Name="3D Dendrite and Spines Analysis", Group="3D", Ignore=false, SupportOnly=true, IterateDims="", 
		         Description="Analyzes dendrite and spines in 3D.")]
		[Help(HelpLocationSkeletonOps)]
		public void AnalyzeDendriteSpine3D([Input(Name="Median Fitlered Image", AliasRestriction=AliasRestriction.Unsupported)] Image medianFitleredImage, 
		                                    [Input(Name="Bright Spot Image", AliasRestriction=AliasRestriction.Unsupported)] Image brightSpotImage, 
		                                    [Input(Name="Dendrite Skeleton Image", AliasRestriction=AliasRestriction.Unsupported)] Image dendriteSkeletonImage, 
		                                    [Input(Name="Dendrite Segmentation Image", AliasRestriction=AliasRestriction.Unsupported)] Image dendriteSkegmentationImage, 
		                                    [Input(Name="Mask", Annotation="The output image", AliasRestriction=AliasRestriction.Unsupported)] ref Image maskImage, 
		                                    [Input(Name="Lambda", Annotation="Affects the weighting function.", MinValue=1, MaxValue=20, DefaultValue=1)] int labmda_I)
		{
			// The catch rethrows with throw;, so any exception reaches the caller with its
			// original stack trace after the using blocks have disposed every stack.
			try
			{
				// The four inputs and the mask are converted to stacks, and the mask stack is both
				// read and written by the spine detection.
				using (SVImageStack file1_inStack = medianFitleredImage.ConvertToSVImageStack())
				using (SVImageStack file2_inStack = brightSpotImage.ConvertToSVImageStack())
				using (SVImageStack file3_inStack = dendriteSkeletonImage.ConvertToSVImageStack())
				using (SVImageStack file4_inStack = dendriteSkegmentationImage.ConvertToSVImageStack())
				using (SVImageStack file5_inStack = maskImage.ConvertToSVImageStack())
				{
					// labmda_I (1 to 20, default 1) goes last; the wrapper returned describes the
					// dendrite and its spines.
					DendriteWrapper4AlgNeuron dendriteWrapper = AlgNeuronWrapper.ApplySpineDetection3D(file1_inStack, file2_inStack, file3_inStack, file4_inStack, file5_inStack, labmda_I);
					// The mask is copied back right after detection and before the dendrite is
					// built, unconditionally.
					maskImage.ConvertFromSVImageStack(file5_inStack);
					
					Dendrite dendrite = new Dendrite(dendriteWrapper);
					// The dendrite is attached to the median-filtered image's field along with the
					// updated mask.
					ZenreRo.addDendriteToFov(dendrite, medianFitleredImage.Field, maskImage);      

					// Only the frame that owns this field is enabled and redrawn; a field whose
					// owner is not a RecognitionFrame is left alone.
					RecognitionFrame rf = medianFitleredImage.Field.Owner as RecognitionFrame;
					if (rf != null)
					{
						rf.SetEnabled(true);
						((IView)rf).UpdateView();
					}
				}
			}
			catch(Exception)
			{
				throw;
			}
		}
		
		/// <summary>
		///  Analyze dendrite and spine in 3D for deconvolved image.
		/// </summary>
		[Help(HelpLocationSkeletonOps)]
		[Operator("c3fc7b2a-5f29-42c0-96b8-0fbeff571075", Name="3D Dendrite and Spines Analysis(Deconvolved)", Group="3D", Ignore=false, SupportOnly=true, IterateDims="", 
		         Description="Analyzes dendrite and spines in 3D for deconvolved image.")]
		public void AnalyzeDendriteSpine3DDeconvolved([Input(Name="Median Filtered Image", AliasRestriction=AliasRestriction.Unsupported)] Image medianFitleredImage, 
		                                              [Input(Name="Bright Spot Image", AliasRestriction=AliasRestriction.Unsupported)] Image brightSpotImage, 
		                                              [Input(Name="Dendrite Skeleton Image", AliasRestriction=AliasRestriction.Unsupported)] Image dendriteSkeletonImage, 
		                                              [Input(Name="Dendrite Segmentation Image", AliasRestriction=AliasRestriction.Unsupported)] Image dendriteSkegmentationImage, 
		                                              [Input(Name="Mask", Annotation="The output image", AliasRestriction=AliasRestriction.Unsupported)] ref Image maskImage, 
		                                              [Input(Name="Lambda", Annotation="Affects the weighting function.", MinValue=1, MaxValue=20, DefaultValue=1)] int labmda_I)
		{
			// Same flow as AnalyzeDendriteSpine3D, including the rethrowing catch, but it calls
			// the deconvolved detection.
			try
			{
				using (SVImageStack file1_inStack = medianFitleredImage.ConvertToSVImageStack())
				using (SVImageStack file2_inStack = brightSpotImage.ConvertToSVImageStack())
				using (SVImageStack file3_inStack = dendriteSkeletonImage.ConvertToSVImageStack())
				using (SVImageStack file4_inStack = dendriteSkegmentationImage.ConvertToSVImageStack())
				using (SVImageStack file5_inStack = maskImage.ConvertToSVImageStack())
				{
					// The field's X, Y and Z resolutions are narrowed to float and passed before
					// labmda_I, in that order.
					DendriteWrapper4AlgNeuron dendriteWrapper = AlgNeuronWrapper.ApplySpineDetection3DDeconvolved(file1_inStack, file2_inStack, file3_inStack, file4_inStack, file5_inStack, (float)medianFitleredImage.Field.BaseRes.XRes, (float)medianFitleredImage.Field.BaseRes.YRes, (float)medianFitleredImage.Field.BaseRes.ZRes, labmda_I);
					maskImage.ConvertFromSVImageStack(file5_inStack);
					
					Dendrite dendrite = new Dendrite(dendriteWrapper);
					// The dendrite is attached to the field with the mask just written back.
					ZenreRo.addDendriteToFov(dendrite, medianFitleredImage.Field, maskImage);      

					// As in the non-deconvolved variant, only the owning RecognitionFrame is
					// enabled and redrawn.
					RecognitionFrame rf = medianFitleredImage.Field.Owner as RecognitionFrame;
					if (rf != null)
					{
						rf.SetEnabled(true);
						((IView)rf).UpdateView();
					}
				}
			}
			catch(Exception)
			{
				throw;
			}
		}
		
		/// <summary>
		///  Analyze dendrite and spine in 3D for SIM image.
		/// </summary>
		[Operator("71d1f683-1e9a-4e99-85a3-81ba5cda161e", Name="3D Dendrite and Spines Analysis(SIM)", Group="3D", Ignore=false, SupportOnly=true, IterateDims="", 
		         Description="Analyzes dendrite and spines in 3D for SIM image.")]
		public void AnalyzeDendriteSpine3DMerge([Input(Name="SIM Image", AliasRestriction=AliasRestriction.Unsupported)] Image simImage,
		                                        [Input(Name="Mask", Annotation="The colored dendrite/spine segmentation mask.", AliasRestriction=AliasRestriction.Unsupported)] ref Image maskImage,
		                                        [Input(Name="Threshold", Annotation="Intensity threshold for dendrite/spine segmentation.", MinValue=1, MaxValue=UInt16.MaxValue, DefaultValue=10000)] int threshold,
		                                        [Input(Name="Lambda", Annotation="Spine tracing sensitivity parameter.", MinValue=1, MaxValue=20, DefaultValue=5)] int labmda_I)
		{
			// Structuring element size used for the dendrite dilation.
			int defaultDilationSize = 2;
			
			// The integer default of 2 becomes 2.0f here and is passed to the Dendrite constructor
			// below.
			float dendriteDilationStrelSize = defaultDilationSize;
			
			// The catch rethrows unchanged, so exceptions propagate with their original stack
			// trace after both stacks are disposed.
			try
			{
				// Only two stacks are used: the SIM intensity stack, and the mask stack, which the
				// detection writes into.
				using (SVImageStack file1_inStack = simImage.ConvertToSVImageStack())
				using (SVImageStack file2_inStack = maskImage.ConvertToSVImageStack())
				{
					// threshold (1 to 65535, default 10000) and labmda_I come before the three
					// resolutions here, the reverse of the deconvolved variant, and this call
					// returns a NeuronDendriteWrapper rather than a DendriteWrapper4AlgNeuron.
					NeuronDendriteWrapper dendriteWrapper = AlgNeuronWrapper.ApplySpineDetection3DSIM(file1_inStack, file2_inStack, threshold, labmda_I, (float)simImage.Field.BaseRes.XRes, (float)simImage.Field.BaseRes.YRes, (float)simImage.Field.BaseRes.ZRes);
					// The mask is copied back before the Dendrite is built, so the field receives
					// the updated mask.
					maskImage.ConvertFromSVImageStack(file2_inStack);
					
					Dendrite dendrite = new Dendrite(dendriteWrapper, dendriteDilationStrelSize);
					// This variant attaches the dendrite through addDendriteToFovSIM instead of
					// addDendriteToFov.
					ZenreRo.addDendriteToFovSIM(dendrite, simImage.Field, maskImage);      

					// Only the field's owning frame is enabled and redrawn.
					RecognitionFrame rf = simImage.Field.Owner as RecognitionFrame;
					if (rf != null)
					{
						rf.SetEnabled(true);
						((IView)rf).UpdateView();
					}
				}
			}
			catch(Exception)
			{
				throw;
			}
		}
		
		[Help(HelpLocationSkeletonOps)]
		[Operator("B16FE819-EDEB-4F1C-9F64-68BC0E33F2EB", Name="Analyze Branches", Group=ConfocalGroup, 
		         Ignore=false, SupportOnly=true,
		         Description="Analyzes branches in a skeleton, and tries to connect branches that cross each other.")]		                 
		public void AnalyzeBranches([Input(Annotation="Segmentation mask from which the skeleton was created.")] Image segmentationMask, 
		                                [Input(Annotation="The skeleton image to trace.")] Image skeleton, 
		                                [Input(Annotation="How much the angle of two branches can vary for them to be considered the same branch", MinValueEquation="1", MaxValueEquation="89", DefaultValueEquation="45")]
		                                int connectionAngleTolerance, 
		                                [Input(IgnoreDepth=true, Annotation="The labeled skeleton.  Connected branches will share a label, and any overlapping points will be values near the maximum intensity allowed for the image.")] ref Image labeledSkeleton)
		{
			// The labeled skeleton is written into im3 by the processor, and the six output arrays
			// receive per-branch values from the same call.
			SVImage im1 = segmentationMask.GetSVImage();
			SVImage im2 = skeleton.GetSVImage();
			SVImage im3 = labeledSkeleton.GetSVImage();
			int[] radius;
			float[] width, length;
			int[] x;
			float[] y, angle;
			// connectionAngleTolerance (1 to 89, default 45) is passed as a whole number of
			// degrees with no conversion, whereas BranchSeparation converts its angle to radians.
			ip.AnalyzeBranches(im1, im2, im3, out radius, out width, out length, out x, out y, out angle, connectionAngleTolerance);
		}
		

		
		[Help(HelpLocationSkeletonOps)]
		[Operator("2C23E6D4-9639-40FA-A120-8CF7EF6DF707", Name="Detect Intrinsic Structure", Group=ConfocalGroup, 
		         Ignore=false, SupportOnly=true,
		         Description="Extracts the underlying structure in an image, removing extraneous edges and offshoots.")]		                 
		public void DetectIntrinsicStructure([Input(Annotation="The mask to detect the structure of.")] Image source, 
		                                          [Input(Annotation="The underlying structure detected in the source image.")] ref Image destination, 
		                                          [Input(Annotation="Threshold value, under which intrinsic structure is not constructed.", MinValueEquation="1", MaxValueEquation="100", DefaultValueEquation="10")]
		                                          int heightThreshold,
		                                          [Input(Annotation="Threshold value specifying whether to apply operation iteratively, and if so, when to stop.  If value is < 0.0f,\r\n\t\t\t\t\t\t\t\tno iteration is done otherwise, iterate until the number of pixels that differ between previous and current result\r\n\t\t\t\t\t\t\t\tis less than iterativeThreshold*totalCount pixels, where totalCount is the number of non-zero pixels in the\r\n\t\t\t\t\t\t\t\tprevious result image", DefaultValueEquation="0 - 1",MaxValueEquation="1",MinValueEquation="0 - 1")]
		                                          float iterativeThreshold)
		{
			// The structure is written into im2 with no copy-back step.
			SVImage im1 = source.GetSVImage();
			SVImage im2 = destination.GetSVImage();
			// By the annotation, the default iterativeThreshold of 0 - 1, that is -1, means no
			// iteration; a value of 0.01 with 10,000 non-zero pixels in the previous result would
			// stop once fewer than 100 pixels change.
			ip.DetectIntrinsicStructure(im1, im2, heightThreshold, iterativeThreshold);
		}
		
		/// <summary>
		///  Separate two strongly connected regions(branches) to facilitate tracing
		/// </summary>
		[Help(HelpLocationSkeletonOps)]
		[Operator("D5CA9626-426F-48B9-B46D-3CAF1C5E8240", Name="Branch Separation", Group=ConfocalGroup, 
		         Ignore=false, SupportOnly=true,
		         Description="Separates crossing branches for mitochondrial tracing.")]		                 
		public void BranchSeparation([Input(Annotation="Segmentation mask of the objects to trace.")] Image segmentationMask, 
		                                  [Input(Annotation="The labeled skeleton.  Connected branches will share a label, and any overlapping points will be the maximum intensity allowed for the image.")] ref Image connectedSkeleton, 
		                                  [Input(Annotation="How much the angle of two branches can vary for them to be considered the same branch", DefaultValueEquation="45", MinValueEquation="1", MaxValueEquation="89")] int connectionThreshold)
		{
			// The labeled skeleton is updated in place in im2, and the number of connections comes
			// back through the out argument.
			SVImage im1 = segmentationMask.GetSVImage();
			SVImage im2 = connectedSkeleton.GetSVImage();
			int connections;
			// Degrees become radians before the call; for example, the default 45 gives 45 × π/180
			// ≈ 0.785.
			ip.BranchSeparation(im1, im2, out connections, (float)(connectionThreshold * (Math.PI / 180.0)));
		}
		
		/// <summary>
		///  Refine the segementation on crossing branches.
		/// </summary>
		[Help(HelpLocationSkeletonOps)]
		[Operator("AB675F59-5AB3-4476-960A-5AC153EAC361", Name="Enhance Spine Segmentation", Group=ConfocalGroup, 
		         Ignore=false, SupportOnly=true,
		         Description="Enhances the segmentation on an image of a dendrite branch with spines and heads, to make the segmentation more complete.")]		                 
		public void EnhanceSpineSegmentation([Input(Annotation="The intensity image of the spine.")] Image spineImage,
		                                     [Input(Annotation="The initial segmentation mask of the dendrite, spines, and heads.")] Image spineSegmentation, 
		                                     [Input(Annotation="The threshold for refinement", MinValueEquation="0", MaxValueEquation="255", DefaultValueEquation="5")] 
		                                     int threshold, 
		                                     [Input(Annotation="The improved segmentation.")] ref Image improvedSegmentation)
		{
			// The intensity and initial mask are read, and the improved segmentation is written
			// into im3.
			SVImage im1 = spineImage.GetSVImage();
			SVImage im2 = spineSegmentation.GetSVImage();
			SVImage im3 = improvedSegmentation.GetSVImage();
			// threshold (0 to 255, default 5) is passed unchanged to the refinement.
			ip.EnhanceSpineSegmentation(im1, im2, im3, threshold);
		}

		#endregion
		
		#region Mitochondria Analysis Operators
		
		/// <summary>
		///  Automated mitochondria analysis.
		/// </summary>
		[Help(HelpLocationSkeletonOps)]
		[Operator("1C53FB96-C9FE-4D65-A46E-818D89A1E43A", Name="Analyze Mitochondria", Group=ConfocalGroup, 
		          SupportOnly=true,
		         Description="Analyzes the image and picks out mitochondrial objects.")]		                 
		public void AnalyzeMitochondria([Input(Annotation="Mask of the mitochondria objects")] Image mitochondriaMask,
		                                [Input(Name="smoothing", MinValueEquation="0 - 127",MaxValueEquation="127", DefaultValueEquation="0", Annotation="Smoothing amount to do on skeleton.  Greater than 0 inflates, less than 0 erodes, 0 leaves as is.")]
		                                int skeletonSmoothing, 
		                                [Input(Annotation="The labeled skeleton mask.")] ref Image labeledSkeleton)
		{
			// The sign is flipped before DetectSkeleton, so a user value of 3 reaches the
			// processor as -3 and -3 reaches it as 3.
			skeletonSmoothing = -skeletonSmoothing;
			SVImage im1 = mitochondriaMask.GetSVImage();
			SVImage im2 = labeledSkeleton.GetSVImage();
			
			// A scratch skeleton with the same size and precision as the labeled output holds the
			// intermediate skeleton.
			SVImage skeleton = new SVImage(im2.Width, im2.Height, im2.Precision);
			// The skeleton step reads the mitochondria mask and writes only the scratch image.
			ip.DetectSkeleton(im1, skeleton, skeletonSmoothing);
			
			SVPolygon[] outlines = null;
			int numLabels;
			// The angle is fixed at 45 degrees (about 0.785 rad); the labeled branches go into im2
			// and their count into numLabels.
			ip.BranchSeparation(skeleton, im2, out numLabels, (float)(45 * (Math.PI / 180.0)));
			
			int[] rodLikeWidths = null;
			float[] rodLikeLengths = null;
			// outlines, widths and lengths start as null and are filled through ref, indexed by
			// label, for the numLabels labels in im2.
			ip.GetSegmentOutlines(im1, im2, numLabels, ref outlines, ref rodLikeWidths, ref rodLikeLengths);
			
			// For an alias image the objects are placed at the alias's first Z and T; otherwise at
			// 0, 0.
			int z = mitochondriaMask.IsAlias ? mitochondriaMask.AliasRange.Z.Min : 0;
			
			int t = mitochondriaMask.IsAlias ? mitochondriaMask.AliasRange.T.Min : 0;
			// When the mask is an alias, its source image, not the alias itself, is stored as the
			// features' mask.
			createMitochondriaObjects(mitochondriaMask.Field, mitochondriaMask.IsAlias ? mitochondriaMask.AliasSource : mitochondriaMask, z, t, outlines, rodLikeWidths, rodLikeLengths);
		}

		/// <summary>
		/// Builds one Mitochondria feature per entry of outlines from index 1 on, so entry 0 never
		/// becomes an object; rodLikeWidths and rodLikeLengths must be at least as long as
		/// outlines, because they are read at the same index.
		/// </summary>
		private static void createMitochondriaObjects(Field fov, Image mask, int z, int t, SVPolygon[] outlines, int[] rodLikeWidths, float[] rodLikeLengths)
		{
			for (int i = 1; i < outlines.Length; ++i)
			{
				SVPolygon poly = outlines[i];
				// The polygon's corner coordinates give the box; for example, X0 = 4, X1 = 9, Y0 =
				// 2 and Y1 = 2 give a width of 5 and a height of 0.
				RectangleF bounds = new RectangleF(poly.X0, poly.Y0, poly.X1 - poly.X0, poly.Y1- poly.Y0);
				ConfocalFeature feature = new Mitochondria.Mitochondria(fov, bounds, poly);
				
				// The label and the name both use the loop index, so "Mitochondria 3" is the
				// feature for label 3.
				feature.Label = i;
				feature.Name = "Mitochondria " + i.ToString();
				// The two FromXY and FromZT calls each start from the current Location, so X and Y
				// are set first and then Z and T, without overwriting each other.
				feature.Location = FourCoord.FromXY(bounds.X, bounds.Y, feature.Location);
				feature.Location = FourCoord.FromZT(z, t, feature.Location);
				// Math.Max keeps each side at least 1, so in the example above the height of 0
				// becomes 1.
				feature.Extent = new FourSpace(Math.Max(bounds.Width, 1), Math.Max(bounds.Height, 1), 1, 1);
				feature.Field = fov;
				fov.AddFeature(feature);
				feature.Tags["PrimaryObject"] = true;
				feature.Tags["Mask"] = mask;
				feature.Tags["MaskID"] = mask.ID;
				// GetRandomColor is given the label index.
				feature.Color = DrawUtil.GetRandomColor(i);
				// The sample ID is taken after the feature is on the field and tagged; both series
				// are stored under it at time t.
				int id = DataManager.Instance.AcquireSampleID(feature);
				// rodLikeWidths holds ints, while rodLikeLengths holds floats.
				DataManager.Instance.AddSeries("Rod Like Width", id, t, rodLikeWidths[i], false);
				DataManager.Instance.AddSeries("Rod Like Length", id, t, rodLikeLengths[i], false);
				// Every feature is also handed to the ObjectManager after its data series are
				// recorded.
				ObjectManager.Instance.Import(feature);
			}
			
			// After all features exist, the channel mask tag is set once for the field with
			// channel 0 and view channel -1.
			int chId = 0;
			int viewChId = -1;
			ImagingUtility.SetChannelMaskTagObject(fov, chId, viewChId, "SelectedCombinedChannel", true, false);
		}
		
		[Operator("5D7AB506-F857-4E87-9B19-7F29E13754F3", Name="Blood Vessel Detection and Measurement", Group=ConfocalGroup, 
		          SupportOnly=true, IterateDims="Z",
		         Description="Performs the elliptical fitting for blood vessel measurement.")]		                 
		public void BloodVessel_DetectionMeasurement([Input(Annotation="Input Image", AliasRestriction=AliasRestriction.None)] Image inputImage, 
		                                             [Input(Annotation="User-Defined Region Mask", AliasRestriction=AliasRestriction.None)] Image userDefinedMask,
		                                             [Input(Name="Ellipse Mask", Annotation="The ellipse overlay mask", IgnoreDepth=true, AliasRestriction=AliasRestriction.None)] ref Image ellipseMask)
		{
			// Set to true and never changed, so any failed time point shows a message box and ends
			// the operator before any series is recorded.
			bool showErrorMessage = true;
			// Holds one five-value fit result per time point and also sets the length of all six
			// result lists below.
			float[][] structFillUserMask = new float[inputImage.TLen][]; // Result will be copied to this variable.
			// The accumulation size starts at 3 and can only change to 15, during the first time
			// point.
			int userDefinedMaskAccumlationSize = 3;

			// Default values for function blood_diameter_fitting
			float[] userDefinedFitParam = { 0, 51, userDefinedMaskAccumlationSize, 0, 0 };
			
			// Mean intensity under the user mask above this value switches the accumulation size
			// to 15.
			byte userDefinedMaskThreshold = 130;

			// One SVRoi instance is passed to the measurement for every time point.
			SVRoi roi = new SVRoi();
			
			// Store all the parameters after elliptical fitting for all timepoints.       			
			double[] userDefinedFitWidthList = new double[structFillUserMask.Length]; 	// Width of fitting ellipse major axis;
			double[] userDefinedFitHeightList = new double[structFillUserMask.Length]; // Height of fitting ellipse minor axis;
			double[] userDefinedAngleList = new double[structFillUserMask.Length];		// the rotation angle of the fitting ellipse;
			double[] userDefinedFitCenterList_x = new double[structFillUserMask.Length];	// center of the blood vessel;
			double[] userDefinedFitCenterList_y = new double[structFillUserMask.Length];	// center of the blood vessel;
			double[] userDefinedFitArea = new double[structFillUserMask.Length];		// area of ellipse;
			
			
			// To access underlying object instead of DravoNia.Imaging.Image, we need to use GetSVImage.
			SVImage userDefinedMaskAccessor = userDefinedMask.GetSVImage();
			// The time loop runs inside the operator, while IterateDims is "Z", and each pass
			// reads plane 0 at the current time point.
			for(int tp_I = 0; tp_I < inputImage.TLen; tp_I++) // Iterate over time domain
			{
				// A fresh five-element array per time point receives the fit; the backend fills it
				// and it is stored below.
				float[] structFillUserFitRes= new float[5];
				SVImage inputImageAccessor = inputImage.GetSVImage(0, tp_I);
				SVImage ellipseMaskAccessor = ellipseMask.GetSVImage(0, tp_I);

				// Runs only for the first time point and only looks at plane 0, time 0, of both
				// images.
				if (tp_I == 0)
				{
					int sum=0, nonZeroPixels=0;
					
					for (int i=0; i<inputImage.Width; i++)
					{
						for (int j=0; j< inputImage.Height; j++)
						{
							if (userDefinedMask.GetPixel(i, j, 0, 0) > 0)
							{
								++nonZeroPixels;
								// Integer arithmetic throughout: 200 mask pixels summing 30,000
								// give a mean of 150, which exceeds 130 and selects 15.
								sum += inputImage.GetPixel(i, j, 0, 0);
							}
						}
					}
					// With an empty mask the sum stays 0 and the accumulation size stays 3.
					if (nonZeroPixels > 0)
						sum = sum / nonZeroPixels;
					if (sum > userDefinedMaskThreshold)
					{
						userDefinedMaskAccumlationSize = 15;
						// The size is updated both here and as its own argument, because both the
						// array slot and the separate parameter reach the backend.
						userDefinedFitParam[2] = userDefinedMaskAccumlationSize;
					}
				}
				

				// 0.05f is a fixed argument; the ellipse overlay is written into
				// ellipseMaskAccessor and the five fit values into structFillUserFitRes.
				var functionCallResult = AlgSegmentationWrapper.BloodVesselMeasurement(inputImageAccessor, userDefinedMaskAccessor, ellipseMaskAccessor, roi, 0.05f, userDefinedFitParam, structFillUserFitRes, tp_I, userDefinedMaskAccumlationSize);

				if (!functionCallResult.Success)
				{
					if (showErrorMessage == true)
					{
						MessageBox.Show("Function failed at " + tp_I + "th time frame. " + functionCallResult.Msg);
						return;
					}
				}
				
				structFillUserMask[tp_I] = structFillUserFitRes;
				// The overlay for this time point is copied into the ellipse mask at plane 0, time
				// tp_I.
				FENDEVOManagedInterface.ConvertFromSVImage(ellipseMaskAccessor, ellipseMask, 0, tp_I);				


				// The first two fit values are doubled; for example, 12.5 and 5 give a major
				// diameter of 25 and a minor one of 10.
				userDefinedFitWidthList[tp_I] = structFillUserMask[tp_I][0] * 2;
				userDefinedFitHeightList[tp_I] = structFillUserMask[tp_I][1] * 2;
				userDefinedAngleList[tp_I] = structFillUserMask[tp_I][2];
				userDefinedFitCenterList_x[tp_I] = structFillUserMask[tp_I][3];
				userDefinedFitCenterList_y[tp_I] = structFillUserMask[tp_I][4];
				// π·W·H/4 on the doubled values equals π times the two original values; with 25
				// and 10 the area is about 196.35.
				userDefinedFitArea[tp_I] = (Math.PI * userDefinedFitWidthList[tp_I] * userDefinedFitHeightList[tp_I])/4;
				
			}
			
			Field fov = inputImage.Field;
			// The range spans the input alias from T.Min to T.Max, so one value per time point
			// lines up with each series.
			ZTRange ztr = new ZTRange(0, inputImage.AliasRange.T.Min, inputImage.AliasRange.Z.Max, inputImage.AliasRange.T.Max, 1, 1);						

			// Six field-level series share one sample ID and range; Degree marks the diameters and
			// the center coordinates as lengths, the area as an area, and the angle as unitless.
			int fovId = DataManager.Instance.AcquireSampleID(fov);			
			Measure axis = DataManager.Instance.AddSeries("Major Axis Diameter", fovId, ztr, userDefinedFitWidthList,false);
			axis.ForFovs = true;
			axis.Degree = DegreeCombo.Length;
			Measure axisminor = DataManager.Instance.AddSeries("Minor Axis Diameter", fovId,  ztr, userDefinedFitHeightList, false);
			axisminor.ForFovs = true;
			axisminor.Degree = DegreeCombo.Length;
			Measure axisangle = DataManager.Instance.AddSeries("Rotation Angle (Degrees)", fovId, ztr, userDefinedAngleList, false);
			axisangle.ForFovs = true;
			axisangle.Degree = DegreeCombo.Empty;
			Measure axisarea = DataManager.Instance.AddSeries("Area", fovId, ztr, userDefinedFitArea, false);
			axisarea.ForFovs = true;
			axisarea.Degree = DegreeCombo.Area;
			Measure axisx = DataManager.Instance.AddSeries("X", fovId, ztr, userDefinedFitCenterList_x, false);
			axisx.ForFovs = true;
			axisx.Degree = DegreeCombo.Length;
			Measure axisy = DataManager.Instance.AddSeries("Y", fovId, ztr, userDefinedFitCenterList_y, false);
			axisy.ForFovs = true;
			axisy.Degree = DegreeCombo.Length;
		}



		#endregion

		#region Nuclei Tracking Tools
		
		/// <summary>
		/// Both branches below call the same preprocessing and copy both outputs back
		/// unconditionally; they differ only in where the mask stack comes from.
		/// </summary>
		[Operator("EBD72E3F-B37A-40C6-83C4-CE57A1BDA614", Name = "Nuclei Tracking Preprocessing 3D", Group = ConfocalGroup,
		          SupportOnly = true, IterateDims = "T",
		          Description = "Performs the necessary pre-processing required to make 3D nuclei trackable.")]
		public void NucleiPreprocessing([Input(Annotation = "Original Image", AliasRestriction = AliasRestriction.Unsupported)] Image originalImage, 
		                                [Input(Name = "Opening/Closing Kernel Size", MinValue = 0, MaxValue = 127, DefaultValue = 7, Annotation = "Amount of opening/closing to perform.")]int openingClosingKernel, 
		                                [Input(Name = "Smoothing Kernel Size", MinValue = 0, MaxValue = 127, DefaultValue = 13, Annotation = "Amount of smoothing to perform.")]int smoothingKernel, 
		                                [Input(Name = "Intensity Threshold", MinValue = 0, MaxValue = int.MaxValue, DefaultValue = 430, Annotation = "Minimum Intensity that should be considered non-background.")]int intensityThreshold, 
		                                [Input(Name = "Minimum Hole Size Threshold", MinValue = 0, MaxValue = int.MaxValue, DefaultValue = 5000, Annotation = "Minimum hole size that should be removed.")]int holeSizeThreshold, 
		                                [Input(Name = "Background Mask", Annotation = "The background detection mask.", IgnoreDepth = true, AliasRestriction = AliasRestriction.Unsupported)] ref Image backgroundDetectionMask, 
		                                [Input(Annotation = "The confidence image.", AliasRestriction = AliasRestriction.Unsupported)] ref Image confidenceImage)
		{
			// For a mask that is not 8-bit, a new 8-bit stack of the mask's width, height and
			// plane count is allocated instead of converting the existing image.
			if (backgroundDetectionMask.Precision != 8)
			{
				using (SVImageStack outputMask = new SVImageStack())
				{
					// outputMask holds only the allocation, with none of the existing mask's
					// content.
					outputMask.Allocate(backgroundDetectionMask.Width, backgroundDetectionMask.Height, 8, backgroundDetectionMask.NumPlanes);
					using (SVImageStack confidenceOutputImage = confidenceImage.ConvertToSVImageStack())
					using (SVImageStack inputImage = originalImage.ConvertToSVImageStack())
					{
						// The kernel sizes, intensity threshold and hole-size threshold are passed
						// unchanged, before the confidence and mask output stacks.
						MotilityTracking3D_common.MotilityTracking3D_CellFunctionWrapper.Mt3d_PreProcessing(inputImage, openingClosingKernel,smoothingKernel,intensityThreshold,holeSizeThreshold,confidenceOutputImage, outputMask);
						
						confidenceImage.ConvertFromSVImageStack(confidenceOutputImage);
						// The 8-bit result is written back into the mask image whatever its
						// precision.
						backgroundDetectionMask.ConvertFromSVImageStack(outputMask);
					}
				}
			}else
			{
				// An 8-bit mask is converted directly, so the preprocessing starts from the mask's
				// current stack.
				using (SVImageStack outputMask = backgroundDetectionMask.ConvertToSVImageStack())
				using (SVImageStack confidenceOutputImage = confidenceImage.ConvertToSVImageStack())
				using (SVImageStack inputImage = originalImage.ConvertToSVImageStack())
				{
					// Same call and argument order as in the other branch.
					MotilityTracking3D_common.MotilityTracking3D_CellFunctionWrapper.Mt3d_PreProcessing(inputImage, openingClosingKernel,smoothingKernel,intensityThreshold,holeSizeThreshold,confidenceOutputImage, outputMask);
					
					confidenceImage.ConvertFromSVImageStack(confidenceOutputImage);
					backgroundDetectionMask.ConvertFromSVImageStack(outputMask);
				}
			}
		}		

		#endregion

		#endregion		
	}
}
