/*
 * Exposes ZOI, guided partition, distance transform, polygon and pixel comparison routines as
 * operators of the processor. Each operator carries an OperatorAttribute with an identifier,
 * display name, group and Ignore flag, and most also carry a HelpAttribute page. Every operator
 * turns each Image argument into an SVRowWiseImage with GetSVRowWiseImage and hands those, along
 * with its scalar settings, to the ip field or to AlgInterface_m.SVCellAlgInterfaceWrapper; the
 * image taken from output is the destination. The output parameters are declared ref, but no
 * method here assigns them, so the caller keeps its own Image object. The 8-connected and
 * Euclidian ZOI operators and the three distance transforms each come in a pair sharing a display
 * name: the Ignore = true form has no output depth, and the Ignore = false form takes an
 * OutputImageDepth.
 */
using System;
using System.Drawing;
using System.Collections;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using FENDEVO;
using Image = DravoNia.Imaging.Image;


namespace DravoNia.Imaging.Processors
{
    public partial class FendevoRowWiseProcessor : OperatorBound
    {
        //*****************************************************************
        // ZOI
        //*****************************************************************

        [
        OperatorAttribute
        (
            "aaf2e8c0-43b1-11db-9e0c-001111211d25",
            Name = "Compute ZOI (8-Connected)",
            Group = "ZOI",
            Ignore = true
        ),
        HelpAttribute("zoioperations.html")
        ]
        public void ComputeZoi8(Image input, [InputAttribute(IgnoreDepth = true)] ref Image output, bool bounded)
        {
            // Marked Ignore = true and without an output depth, this form calls ip.ComputeZoi8
            // directly rather than the shared ip.ComputeZoi that the depth-aware overload reaches
            // with ConnectType.EIGHT_CONNECT.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            // bounded is forwarded unchanged, unlike the distance transforms further down, which
            // negate their unbounded flag before passing it.
            ip.ComputeZoi8(a, b, bounded);

        }


        /// <summary>
        /// Euclidian ZOI marked Ignore = true and without an output depth. It forwards bounded and
        /// doNotLabel in their declared order to the four-argument ip.ComputeZoiEuclidian, not the
        /// five-argument one used by the depth-aware overload.
        /// </summary>
        [
        OperatorAttribute
        (
            "ab1dc94f-43b1-11db-af13-001111211d25",
            Name = "Compute ZOI (Euclidian)",
            Group = "ZOI",
            Ignore = true
         ),
        HelpAttribute("zoioperations.html")
        ]
        public void ComputeZoiEuclidian(Image input, [InputAttribute(IgnoreDepth = true)] ref Image output, bool bounded, bool doNotLabel)
        {
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.ComputeZoiEuclidian(a, b, bounded, doNotLabel);
        }


        /// <summary>
        /// The only 4-connected ZOI operator in this file; it has no Ignore = true twin. It reaches
        /// the same ip.ComputeZoi as the depth-aware 8-connected operator, and
        /// ConnectType.FOUR_CONNECT alone selects the connectivity.
        /// </summary>
        [
        OperatorAttribute
        (
            "7FD3E1C4-B734-4ABA-BB63-46D3667EABE2",
            Name = "Compute ZOI (4-Connected)",
            Group = "ZOI", Ignore = false
        ),
        HelpAttribute("zoioperations.html")
        ]
        public void ComputeZoi4(Image input,
                                [InputAttribute(IgnoreDepth = true, Annotation = "The output labeled zoi image")] 
                                 ref Image output, 
                                 bool bounded, 
                                 [InputAttribute(Name = "Output Depth", 
                                                 IgnoreDepth = true,
                                                 Annotation = "The output depth of the Zoi Mask")] 
                                                 OutputImageDepth outputDepth)
        {
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            // outputDepth is passed as the enum value itself, not cast to int as the depth-aware
            // distance transforms below do.
            ip.ComputeZoi(a, b, bounded, ConnectType.FOUR_CONNECT, outputDepth);
        }


        /// <summary>
        /// Shares its display name with the Ignore = true overload above but has its own
        /// identifier, and C# tells the two apart only by the extra OutputImageDepth parameter.
        /// Unlike the 4-connected and Euclidian ZOI operators, its Output Depth input does not set
        /// IgnoreDepth.
        /// </summary>
        [
        OperatorAttribute
        (
            "2F077870-F343-4C7C-B8F1-C94AC55F3D4E",
            Name = "Compute ZOI (8-Connected)",
            Group = "ZOI",
            Ignore = false
        ),
        HelpAttribute("zoioperations.html")
        ]
        public void ComputeZoi8(Image input,
                                 [InputAttribute(IgnoreDepth = true, Annotation = "The output labeled zoi image")]  
                                 ref Image output, 
                                 bool bounded, 
                                 [InputAttribute(Name = "Output Depth",
                                                 Annotation = "The output depth of the Zoi Mask")] 
                                                 OutputImageDepth outputDepth)
        {
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            // This call is identical to the one in ComputeZoi4 apart from
            // ConnectType.EIGHT_CONNECT, so any change to the shared ip.ComputeZoi argument list
            // has to be made in both places.
            ip.ComputeZoi(a, b, bounded, ConnectType.EIGHT_CONNECT, outputDepth);

        }


        /// <summary>
        /// Depth-aware Euclidian ZOI with its own identifier, sharing its display name with the
        /// Ignore = true overload above; it adds an OutputImageDepth after doNotLabel.
        /// </summary>
        [
        OperatorAttribute
        (
            "E4681969-629C-471F-83B4-30C1CB717553",
            Name = "Compute ZOI (Euclidian)",
            Group = "ZOI", Ignore = false
         ),
        HelpAttribute("zoioperations.html")
        ]
        public void ComputeZoiEuclidian(Image input,
                                         [InputAttribute(IgnoreDepth = true, Annotation = "The output labeled zoi image")]
                                         ref Image output, 
                                         bool bounded, 
                                         bool doNotLabel, 
                                         [InputAttribute(Name = "Output Depth",
                                                         IgnoreDepth = true,
                                                         Annotation = "The output depth of the Zoi Mask")] 
                                                         OutputImageDepth outputDepth)
        {
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            // The callee receives outputDepth before doNotLabel, the reverse of this method's
            // parameter order; keep that order if either parameter is moved.
            ip.ComputeZoiEuclidian(a, b, bounded, outputDepth, doNotLabel);
        }

        /// <summary>
        /// Reads the pixels at offsets zOff and tOff through GetPixels, with true as its third
        /// argument. It rewrites the returned data with ByteUtil.SpliceInNullMsb and stores the
        /// result back at the same offsets, so the image passed in is changed in place.
        /// </summary>
        private void Force16UpTo(Image image, int zOff, int tOff)
        {
            image.SetPixels(zOff, tOff, ByteUtil.SpliceInNullMsb(image.GetPixels(zOff, tOff, true)));
        }

        /// <summary>
        /// Returns the widest depth that OutputImageDepth offers.
        /// </summary>
        private static int WidestOutputDepth()
        {
            // Starting from 0 means an enum with no values, or only negative ones, yields 0.
            // Convert.ToInt32 turns each boxed enum value into its number, and the maximum is
            // kept, so members numbered 1, 3 and 2 would give 3. The enum is scanned on every
            // call, so a new, larger OutputImageDepth member widens the scratch images of the
            // distance transforms with no other change.
            int widest = 0;
            foreach (object depth in Enum.GetValues(typeof(OutputImageDepth)))
                widest = Math.Max(widest, Convert.ToInt32(depth));
            return widest;
        }

        /// <summary>
        /// Adaptive ZOI marked Ignore = true, taking a background image alongside the input; the
        /// three images are passed as input, background, output.
        /// </summary>
        [
        OperatorAttribute
        (
            "ab48d0f0-43b1-11db-a525-001111211d25",
            Name = "Compute ZOI (Adaptive)",
            Group = "ZOI",
            Ignore = true
         ),
        HelpAttribute("zoioperations.html")
        ]
        public void ComputeZoiAdaptive(Image input, Image background, ref Image output, float minWeight, float maxWeight, bool bounded)
        {
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = background.GetSVRowWiseImage();
            SVRowWiseImage c = output.GetSVRowWiseImage();

            // minWeight, maxWeight and bounded are forwarded as given; nothing here checks that
            // minWeight is not above maxWeight.
            ip.ComputeZoiAdaptive(a, b, c, minWeight, maxWeight, bounded);
        }


        /// <summary>
        /// Same operation as the overload above plus a distXForm image, passed between the
        /// background and the output. Both distXForm and output are declared ref, yet neither is
        /// reassigned here.
        /// </summary>
        [
        OperatorAttribute
        (
            "ab73b180-43b1-11db-b306-001111211d25",
            Name = "Compute ZOI (Adaptive)",
            Group = "ZOI",
            Ignore = true
         ),
        HelpAttribute("zoioperations.html")
        ]
        public void ComputeZoiAdaptive(Image input, Image background, ref Image distXForm, ref Image output, float minWeight, float maxWeight, bool bounded)
        {
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = background.GetSVRowWiseImage();
            SVRowWiseImage c = distXForm.GetSVRowWiseImage();
            SVRowWiseImage d = output.GetSVRowWiseImage();

            ip.ComputeZoiAdaptive(a, b, c, d, minWeight, maxWeight, bounded);
        }


        /// <summary>
        /// The only operator in this file with a Category, PostProcessingCategory, and with the
        /// mask refinement help page rather than the ZOI page.
        /// </summary>
        [
        OperatorAttribute
        (
            "49D69984-00D4-4102-98FC-0876690C0AA6",
            Name = "Guided Partition",
            Group = "ZOI",
            Category = "PostProcessingCategory",
            Ignore = false
         ),
        HelpAttribute("maskrefinementfunctiondefinitions.html")
        ]
        public void GuidedPartition(Image input, Image seed, bool fourConnected, ref Image output)
        {
            // Maps the flag onto the neighbour count the wrapper takes: true gives 4, false gives
            // 8.
            int connectedness = fourConnected ? 4 : 8;

            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = seed.GetSVRowWiseImage();
            SVRowWiseImage c = output.GetSVRowWiseImage();

            // The wrapper receives the seed image first and the input second, the reverse of this
            // method's parameter order, then the neighbour count and the output.
            AlgInterface_m.SVCellAlgInterfaceWrapper.AZOIPartitionXL(b, a, connectedness, c);
        }


        /// <summary>
        /// Guided ZOI partition with separate minimum and maximum sizes. It shares its display name
        /// with the Range&lt;int&gt; overload below, and both call the same wrapper method with the
        /// bounds as plain ints.
        /// </summary>
        [OperatorAttribute
         (
             "2D953F0F-8A09-4BFA-A2EA-F79224C4116D",
             Name = "Guided ZOI Partition",
             Group = "ZOI", 
             Ignore = false
         ),
        HelpAttribute("zoioperations.html")
        ]
        public void GuidedPartitionUsingGZOI(
                    [InputAttribute(Annotation = "The input mask to partition.")]
                    Image input, 
                    [InputAttribute(Annotation = "The confidence image generated to describe the algorithms confidence in which objects to cut.")] 
                    Image confidenceImage,
                    [InputAttribute(Annotation = "The seed mask.")]
                    Image seedMask,
                    [InputAttribute(MinValueEquation = "0", MaxValueEquation = ".10 * 0:Area",
                                    Annotation = "The minimum size of the objects being partitioned.")]
                    int minSize,
                    [InputAttribute(MinValueEquation = "0", MaxValueEquation = ".10 * 0:Area",
                                    Annotation = "The maximum size of the objects being partitioned.")]
                    int maxSize,
                    [InputAttribute( Annotation = "Turn on to use a four-connected algorithm, rather than an eight-connected alogrithm.")]
                    bool fourConnected, 
                    [InputAttribute(Annotation = "The output partitioned mask.")]
                    ref Image output)
        {
            SVRowWiseImage image = input.GetSVRowWiseImage();
            SVRowWiseImage confIm = confidenceImage.GetSVRowWiseImage();
            SVRowWiseImage seed = seedMask.GetSVRowWiseImage();
            SVRowWiseImage ret = output.GetSVRowWiseImage();

            // minSize and maxSize go through with no check that minSize is not above maxSize.
            // fourConnected stays a bool here instead of being turned into 4 or 8 as in
            // GuidedPartition.
            AlgInterface_m.SVCellAlgInterfaceWrapper.GuidedPartitionUsingGZOI(image, confIm, seed, minSize, maxSize, fourConnected, ret);
        }
        
        /// <summary>
        /// Range-based form of the operator above with its own identifier. It unpacks sizeRange
        /// into the same two size slots, so a range of 50 to 400 makes the same wrapper call as
        /// minSize 50 and maxSize 400.
        /// </summary>
        [OperatorAttribute
         (
             "10B8C24B-7334-4FCE-B5A5-BA698993FCE3",
             Name = "Guided ZOI Partition",
             Group = "ZOI", Ignore = false
         ),
        HelpAttribute("zoioperations.html")
        ]
        public void GuidedPartitionUsingGZOI(
                    [InputAttribute(Annotation = "The input mask to partition.")]
                    Image input, 
                    [InputAttribute(Annotation = "The confidence image generated to describe the algorithms confidence in which objects to cut.")] 
                    Image confidenceImage,
                    [InputAttribute(Annotation = "The seed mask.")]
                    Image seedMask,
                    [InputAttribute(MinValueEquation = "0", MaxValueEquation = ".10 * 0:Area",
                                    Annotation = "The range of the sizes for the objects being partitioned.")]
                    DravoNia.Utility.Range<int> sizeRange,
                    [InputAttribute( Annotation = "Turn on to use a four-connected algorithm, rather than an eight-connected alogrithm.")]
                    bool fourConnected, 
                    [InputAttribute(Annotation = "The output partitioned mask.")]
                    ref Image output)
        {
            SVRowWiseImage image = input.GetSVRowWiseImage();
            SVRowWiseImage confIm = confidenceImage.GetSVRowWiseImage();
            SVRowWiseImage seed = seedMask.GetSVRowWiseImage();
            SVRowWiseImage ret = output.GetSVRowWiseImage();

            AlgInterface_m.SVCellAlgInterfaceWrapper.GuidedPartitionUsingGZOI(image, confIm, seed, sizeRange.Min, sizeRange.Max, fourConnected, ret);
        }
        
        /// <summary>
        /// Partitions with three seed masks and no confidence image; the seeds reach the wrapper in
        /// the order large, small, adaptive, followed by sizeRange.Min, sizeRange.Max, the
        /// connectivity flag and the output.
        /// </summary>
        [OperatorAttribute
         (
             "24DEE50A-2C48-4b8b-B371-08FD3F552054",
             Name = "Multi-Guided Partition",
             Group = "ZOI", Ignore = false
         ),
        HelpAttribute("zoioperations.html")
        ]
        public void MultiGuidedPartition(Image input, Image largeSeed, Image smallSeed, Image adaptiveSeed, 
                                         [InputAttribute(MinValue=0, MaxValue=.10, Description = "#MaxValue=*0:A")] Range<int> sizeRange, 
                                         bool fourConnected, ref Image output)
        {
            SVRowWiseImage image = input.GetSVRowWiseImage();
            SVRowWiseImage large = largeSeed.GetSVRowWiseImage();
            SVRowWiseImage small = smallSeed.GetSVRowWiseImage();
            SVRowWiseImage adapt = adaptiveSeed.GetSVRowWiseImage();
            SVRowWiseImage ret = output.GetSVRowWiseImage();

            AlgInterface_m.SVCellAlgInterfaceWrapper.MultiGuidedPartition(image, large, small, adapt, sizeRange.Min, sizeRange.Max, fourConnected, ret);
        }

        /// <summary>
        /// Multi-seed counterpart of Guided ZOI Partition, marked SupportOnly. It passes the
        /// confidence image right after the input and ahead of the three seeds.
        /// </summary>
        [OperatorAttribute
         (
             "0F7DDA7F-4528-4096-AA3B-5A0ECD10AD8A",
             Name = "Multi-Guided ZOI Partition",
             Group = "ZOI", 
             Ignore = false,
             SupportOnly = true,
             Description = "Partitions an image using ZOI and seed masks as a guide."
         ),
        HelpAttribute("zoioperations.html")
        ]
        public void MultiGuidedPartitionUsingGZOI(
                    [InputAttribute(Annotation = "The input mask to partition.")]
                    Image input, 
                    [InputAttribute(Annotation = "The confidence image generated to describe the algorithms confidence in which objects to cut.")] 
                    Image confidenceImage,
                    [InputAttribute(Annotation = "The larger seed mask.")]
                    Image largeSeed,
                    [InputAttribute(Annotation = "The smaller seed mask.")]
                    Image smallSeed,
                    [InputAttribute(Annotation = "The adaptive seed mask.")]
                    Image adaptiveSeed,
                    [InputAttribute(MinValueEquation = "0", MaxValueEquation = ".10 * 0:Area",
                                    Annotation = "The range of the sizes for the objects being partitioned.")]
                    DravoNia.Utility.Range<int> sizeRange,
                    [InputAttribute( Annotation = "Turn on to use a four-connected algorithm, rather than an eight-connected alogrithm.")]
                    bool fourConnected, 
                    [InputAttribute(Annotation = "The output partitioned mask.")]
                    ref Image output)
        {
            SVRowWiseImage image = input.GetSVRowWiseImage();
            SVRowWiseImage confIm = confidenceImage.GetSVRowWiseImage();
            SVRowWiseImage large = largeSeed.GetSVRowWiseImage();
            SVRowWiseImage small = smallSeed.GetSVRowWiseImage();
            SVRowWiseImage adapt = adaptiveSeed.GetSVRowWiseImage();
            SVRowWiseImage ret = output.GetSVRowWiseImage();

            // The order input, confidence, large, small, adaptive, Min, Max, connectivity, output
            // must match the wrapper. All six images share one type, so swapping two of them still
            // compiles.
            AlgInterface_m.SVCellAlgInterfaceWrapper.MultiGuidedPartitionUsingGZOI(image, confIm, large, small, adapt, sizeRange.Min, sizeRange.Max, fourConnected, ret);
        }

        //*****************************************************************
        // Distance transform
        //*****************************************************************

        [
        OperatorAttribute
        (
            "ab9e920f-43b1-11db-b032-001111211d25",
            Name = "Distance Transform (4-Connected)",
            Group = "Distance Transform",
            Ignore = true
         ),
        HelpAttribute("distancetransformoperations.html")
        ]
        public void DistanceXform4(Image input, ref Image output, bool unbounded)
        {
            // Marked Ignore = true, this form writes the transform straight into the output. It
            // passes -1 as the last argument, in the slot where the depth-aware Euclidian overload
            // passes the output depth.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            // unbounded is negated before it is passed, so unbounded = true sends false and
            // unbounded = false sends true; the same inversion appears in every distance transform
            // here.
            ip.DistanceXform4(a, b, !unbounded, -1);
        }


        [
        OperatorAttribute
        (
            "abc9729e-43b1-11db-8905-001111211d25",
            Name = "Distance Transform (8-Connected)",
            Group = "Distance Transform",
            Ignore =true
         ),
        HelpAttribute("distancetransformoperations.html")
        ]
        public void DistanceXform8(Image input, ref Image output, bool unbounded)
        {
            // Same shape as the Ignore = true 4-connected form: negated flag, -1 as the last
            // argument, and the output as the destination, but calling ip.DistanceXform8.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.DistanceXform8(a, b, !unbounded, -1);
        }


        [
        OperatorAttribute
        (
            "abf47a40-43b1-11db-8a33-001111211d25",
            Name = "Distance Transform (Euclidian)",
            Group = "Distance Transform",
            Ignore = true
         ),
        HelpAttribute("distancetransformoperations.html")
        ]
        public void DistanceXformEuclidian(Image input, ref Image output, bool unbounded)
        {
            // Same shape again, calling ip.DistanceXformEuclidian with the negated flag and -1,
            // and no depth handling.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.DistanceXformEuclidian(a, b, !unbounded, -1);
        }


        [
        OperatorAttribute
        (
            "7174266A-0218-4A7F-A88D-52DCEB00CAC2",
            Name = "Distance Transform (4-Connected)",
            Group = "Distance Transform", 
            Ignore = false
         ),
        HelpAttribute("distancetransformoperations.html")
        ]
        public void DistanceXform4(Image input, [InputAttribute(IgnoreDepth = true, Annotation = "Output Image")]ref Image output, bool unbounded, [InputAttribute(Name = "Output Depth")]OutputImageDepth outputDepth)
        {
            // Depth-aware 4-connected transform. It sets the output's size itself, calling
            // Allocate with the input's width and height and the chosen depth, so the output
            // image's previous size and depth play no part.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            // The distance is computed into a scratch image at the widest output depth instead of
            // straight into the output, so it can be clamped before it reaches the output. The
            // using block disposes the scratch image even if a later call throws.
            using (SVRowWiseImage temp = new SVRowWiseImage(a.Width, a.Height, WidestOutputDepth()))
            {
                // The transform runs before Allocate is called on the output, so if it throws, the
                // output has not been resized yet.
                ip.DistanceXform4(a, temp, !unbounded, -1);
                b.Allocate(a.Width, a.Height, (int)outputDepth);
                // The cap is the largest value the chosen number of bits can hold: if outputDepth
                // converts to 8, it is (1 << 8) - 1 = 255, and for 16 it is 65535.
                ip.Minimum(temp, (1 << (int)outputDepth) - 1 , b);
            }
        }


        [
        OperatorAttribute
        (
            "5F057F40-955E-4EBF-A472-BD1F7E29B00E",
            Name = "Distance Transform (8-Connected)",
            Group = "Distance Transform",
            Ignore = false
         ),
        HelpAttribute("distancetransformoperations.html")
        ]
        public void DistanceXform8(Image input,[InputAttribute(IgnoreDepth = true, Annotation = "Output Image")] ref Image output, bool unbounded, [InputAttribute(Name = "Output Depth")]OutputImageDepth outputDepth)
        {
            // Same scratch-then-cap sequence as the depth-aware 4-connected operator, with
            // ip.DistanceXform8 filling the scratch image.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            using (SVRowWiseImage temp = new SVRowWiseImage(a.Width, a.Height, WidestOutputDepth()))
            {
                ip.DistanceXform8(a, temp, !unbounded, -1);
                // As in the 4-connected form, the output is sized from the input after the scratch
                // image is filled and before the cap is applied.
                b.Allocate(a.Width, a.Height, (int)outputDepth);
                int maxDepthValue = (1 << (int)outputDepth) - 1;
                Console.WriteLine("what is: " + maxDepthValue);
                ip.Minimum(temp, (1 << (int)outputDepth) - 1 , b);
            }
        }


        [
        OperatorAttribute
        (
            "6AB1E1EE-A216-4769-9501-81BBF956780E",
            Name = "Distance Transform (Euclidian)",
            Group = "Distance Transform",
            Ignore = false
         ),
        HelpAttribute("distancetransformoperations.html")
        ]
        public void DistanceXformEuclidian(Image input, [InputAttribute(IgnoreDepth = true, Annotation = "Output Image")] ref Image output, bool unbounded, [InputAttribute(Name = "Output Depth")]OutputImageDepth outputDepth)
        {
            // Unlike the depth-aware 4- and 8-connected operators, this one makes no scratch image
            // and calls neither Allocate nor Minimum here. It passes the output directly, with the
            // depth cast to int in the slot where the Ignore = true overload passes -1.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.DistanceXformEuclidian(a, b, !unbounded, (int)outputDepth);
        }

        //*****************************************************************
        // Polygon extraction
        //*****************************************************************

        [
        OperatorAttribute
        (
            "f1f9ce9c-acda-11db-876c-001111211d25",
            Name = "Get Objects Polygons",
            Group = "Polygon",
            Ignore = true
         )
        ]
        public void GetObjectsPolygons(Image input, ArrayList polygons)
        {
            // Marked Ignore = true and carrying no HelpAttribute.
            SVRowWiseImage a = input.GetSVRowWiseImage();

            // polygons is a by-value parameter handed on by ref. If the callee assigns a new list
            // to it, the caller never sees that list; only changes made to the ArrayList the
            // caller supplied reach the caller.
            ip.GetObjectsPolygons(a, ref polygons);
        }

        //*****************************************************************
        // Comparison operations
        //*****************************************************************

        ///<summary>
        ///Creates a binary image indicating the pixels in the first image that are greater than the threshold.
        ///</summary>
        [
        OperatorAttribute
        (
            "ad4ba5cf-43b1-11db-b405-001111211d25",
            Name = "Upper Threshold",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void UpperThreshold(Image input, [InputAttribute(MaxValue = 0, Description = "#MaxValue=+0:I")] int threshold, ref Image output)
        {
            // threshold goes through as given between input and output, with no clamp to the
            // input's depth here.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.UpperThreshold(a, threshold, b);
        }

        ///<summary>
        ///Creates a binary image indicating the pixels in the first image that are less than the threshold.
        ///</summary>
        [
        OperatorAttribute
        (
            "ad76ad70-43b1-11db-a73a-001111211d25",
            Name = "Lower Threshold",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void LowerThreshold(Image input, [InputAttribute(MaxValue = 0, Description = "#MaxValue=+0:I")] int threshold, ref Image output)
        {
            // Mirror of UpperThreshold, with the same argument order: input, threshold, output.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.LowerThreshold(a, threshold, b);
        }

        /// <summary>
        /// Image-versus-image form. a is input1 and b is input2, and they reach the callee in that
        /// order; swapping them would turn less than into greater than.
        /// </summary>
        [
        OperatorAttribute
        (
            "ada18e00-43b1-11db-b500-001111211d25",
            Name = "Less Than",
            SubName = "Less Than (image)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void LessThan(Image input1, Image input2, ref Image output)
        {
            SVRowWiseImage a = input1.GetSVRowWiseImage();
            SVRowWiseImage b = input2.GetSVRowWiseImage();
            SVRowWiseImage c = output.GetSVRowWiseImage();

            ip.LessThan(a, b, c);
        }


        [
        OperatorAttribute
        (
            "adcc6e8f-43b1-11db-9320-001111211d25",
            Name = "Less Than",
            SubName = "Less Than (constant)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void LessThan(Image input, [InputAttribute(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            // In the constant forms the local b is the output rather than a second input, and the
            // constant sits between the input and the output in the call.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.LessThan(a, c, b);
        }


        [
        OperatorAttribute
        (
            "adf74f21-43b1-11db-b63b-001111211d25",
            Name = "Less Than Or Equals",
            SubName = "Less Than Or Equals (image)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void LessThanOrEquals(Image input1, Image input2, ref Image output)
        {
            // Pixel-by-pixel comparison of input1 against input2, passed in that order; swapping
            // them would turn less than or equals into greater than or equals.
            SVRowWiseImage a = input1.GetSVRowWiseImage();
            SVRowWiseImage b = input2.GetSVRowWiseImage();
            SVRowWiseImage c = output.GetSVRowWiseImage();

            ip.LessThanOrEquals(a, b, c);
        }


        [
        OperatorAttribute
        (
            "ae2256c0-43b1-11db-9213-001111211d25",
            Name = "Less Than Or Equals",
            SubName = "Less Than Or Equals (constant)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void LessThanOrEquals(Image input1, [InputAttribute(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            // Constant form: input, constant c, then output, as in the other constant comparisons.
            SVRowWiseImage a = input1.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.LessThanOrEquals(a, c, b);
        }


        /// <summary>
        /// These Equals overloads take three arguments, so they neither override nor hide
        /// object.Equals. A one-argument Equals call on the processor still resolves to
        /// object.Equals, not to this operator.
        /// </summary>
        [
        OperatorAttribute
        (
            "ae4d374f-43b1-11db-b80c-001111211d25",
            Name = "Equals",
            SubName = "Equals (image)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void Equals(Image input1, Image input2, ref Image output)
        {
            SVRowWiseImage a = input1.GetSVRowWiseImage();
            SVRowWiseImage b = input2.GetSVRowWiseImage();
            SVRowWiseImage c = output.GetSVRowWiseImage();

            ip.Equals(a, b, c);
        }


        [
        OperatorAttribute
        (
            "ae7817de-43b1-11db-862e-001111211d25",
            Name = "Equals",
            SubName = "Equals (constant)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void Equals(Image input1, [InputAttribute(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            // Constant form of Equals; the three-argument ip.Equals call resolves to the overload
            // taking an int, not to object.Equals.
            SVRowWiseImage a = input1.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.Equals(a, c, b);
        }


        [
        OperatorAttribute
        (
            "aea2f870-43b1-11db-b525-001111211d25",
            Name = "Not Equals",
            SubName = "Not Equals (image)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void NotEquals(Image input1, Image input2, ref Image output)
        {
            // Image form: input1 and input2 are compared in that order, although for not equals
            // the order does not change the result.
            SVRowWiseImage a = input1.GetSVRowWiseImage();
            SVRowWiseImage b = input2.GetSVRowWiseImage();
            SVRowWiseImage c = output.GetSVRowWiseImage();

            ip.NotEquals(a, b, c);
        }


        [
        OperatorAttribute
        (
            "aece0011-43b1-11db-9005-001111211d25",
            Name = "Not Equals",
            SubName = "Not Equals (constant)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void NotEquals(Image input, [InputAttribute(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            // Constant form: the local b is the output, and c is passed between the input and the
            // output.
            SVRowWiseImage a = input.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.NotEquals(a, c, b);
        }


        [
        OperatorAttribute
        (
            "aef8e0a1-43b1-11db-b107-001111211d25",
            Name = "Greater Than",
            SubName = "Greater Than (image)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void GreaterThan(Image input1, Image input2, ref Image output)
        {
            // Image form; input1 is passed first, so swapping the inputs gives less than instead.
            SVRowWiseImage a = input1.GetSVRowWiseImage();
            SVRowWiseImage b = input2.GetSVRowWiseImage();
            SVRowWiseImage c = output.GetSVRowWiseImage();

            ip.GreaterThan(a, b, c);
        }


        [
        OperatorAttribute
        (
            "af23c12e-43b1-11db-9b09-001111211d25",
            Name = "Greater Than",
            SubName = "Greater Than (constant)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void GreaterThan(Image input1, [InputAttribute(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            // Constant form with the same input, constant, output order as the other constant
            // comparisons.
            SVRowWiseImage a = input1.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.GreaterThan(a, c, b);
        }


        [
        OperatorAttribute
        (
            "af4ea1c0-43b1-11db-b00e-001111211d25",
            Name = "Greater Than Or Equals",
            SubName = "Greater Than Or Equals (image)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void GreaterThanOrEquals(Image input1, Image input2, ref Image output)
        {
            // Image form; with the inputs swapped, this would compute less than or equals.
            SVRowWiseImage a = input1.GetSVRowWiseImage();
            SVRowWiseImage b = input2.GetSVRowWiseImage();
            SVRowWiseImage c = output.GetSVRowWiseImage();

            ip.GreaterThanOrEquals(a, b, c);
        }


        [
        OperatorAttribute
        (
            "af79a961-43b1-11db-a328-001111211d25",
            Name = "Greater Than Or Equals",
            SubName = "Greater Than Or Equals (constant)",
            Group = "Comparison",
            Ignore = false
         ),
        HelpAttribute("comparisonoperations.html")
        ]
        public void GreaterThanOrEquals(Image input1, [InputAttribute(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            // Constant form; like the other comparison operators, c is forwarded without a range
            // check against the input's depth.
            SVRowWiseImage a = input1.GetSVRowWiseImage();
            SVRowWiseImage b = output.GetSVRowWiseImage();

            ip.GreaterThanOrEquals(a, c, b);
        }
    }
}
