/*
 * Builds neuron models (a soma with dendrites, spines, spine heads and synapses) from images in
 * the active field of view, and shows them as tree diagrams or as measured features on that field.
 * The module singleton is set in Initialize and is reachable through Instance. Initialize also
 * registers the dimension of each length, volume and area measurement name. The two menu handlers
 * follow the same path: check the active window, reuse a NeuronStructure already on the field or
 * build one from a branch analysis done by the shared static processor `ip`, refresh every
 * recognition frame, then open a diagram. The static Add*ToFov helpers give each piece a label, a
 * sample ID, tags, a location and an extent, and record its measurement series with the data
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVCell;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views;
using SVCell.ZenreRo.Mitochondria;
using SVCell.ZenreRo.Neuron;
using SVCell.ZenreRo.Views;
using FENDEVO;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace SVCell.ZenreRo
{
    public class ZenreRo : SVModule
    {
        /// <summary>
        /// Backs TreeViewIconsName; it is protected and not readonly, so subclasses can change the
        /// icon set.
        /// </summary>
        protected string treeViewIconsName = "Blue";

        public ZenreRo()
        {
        }

        /// <summary>
        /// Shared logger for the whole module, used by the menu handlers to report a wrong active
        /// window.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("Confocal");

        public void InitOps()
        {
        }

        public override string Name
        {
            get { return Properties.Resources.ModuleName; }
        }

        /// <summary>
        /// Set once by Initialize. It stays null until then, so Instance throws rather than
        /// returning null.
        /// </summary>
        protected static ZenreRo instance = null;

        public static ZenreRo Instance
        {
            get
            {
                if (instance == null)
                {
                    throw new InvalidOperationException("ZenreRo module is not initialized.");
                }
                return instance;
            }
        }

        /// <summary>
        /// Only the first module instance to be initialized becomes the singleton and registers the
        /// degree hints. A later instance leaves both unchanged, so each hint is set at most once
        /// per process.
        /// </summary>
        protected override void Initialize()
        {
            if (instance == null)
            {
                instance = this;
                // Measurement names are grouped by dimension, and each name gets the DegreeCombo
                // of its group. A name added to the wrong array would be tagged with the wrong
                // dimension.
                string[] lengthNames = new string[] {ScaleConverter.NeckLengthName, ScaleConverter.SpineLengthName, "Spine Location",
                    "Head Centroid X", "Head Centroid Y", "Head Centroid Z"};
                Array.ForEach(lengthNames, key => DataManager.SetDegreeHint(key, DegreeCombo.Length));
                string[] volumeNames = new string[] {"Head Volume", ScaleConverter.SpineVolumeName, ScaleConverter.ActiveZonesVolumeName,
                    ScaleConverter.ThrombusVolumeName, ScaleConverter.BoutonVolumeName };
                Array.ForEach(volumeNames, key => DataManager.SetDegreeHint(key, DegreeCombo.Volume));
                string[] areaNames = new string[] {ScaleConverter.SpineVolumeSurfaceName, ScaleConverter.SpineCrossSectionAreaName};
                Array.ForEach(areaNames, key => DataManager.SetDegreeHint(key, DegreeCombo.Area));
                string[] surfaceAreaNames = new string[] { ScaleConverter.ActiveZonesSurfaceName };
                Array.ForEach(surfaceAreaNames, key => DataManager.SetDegreeHint(key, DegreeCombo.SurfaceArea));
            }
        }

        private static void resizeAfterDiagramPopup()
        {
            MainForm.Instance.LayoutMdi(System.Windows.Forms.MdiLayout.TileVertical);
        }

        /// <summary>
        /// Registers every model type of this module with the object manager under this module, and
        /// puts all of them in the explorer's Others tree.
        /// </summary>
        protected override void RegisterTypes()
        {
            om.Register(typeof (ConfocalFeature), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
            om.Register(typeof (NeuronPiece), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
            om.Register(typeof (Soma), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
            om.Register(typeof (Spine), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
            om.Register(typeof (Bouton), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
            om.Register(typeof (Dendrite), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
            om.Register(typeof (NeuronStructure), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
            om.Register(typeof (Mitochondria.Mitochondria), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
            om.Register(typeof (VolumeObject), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
            om.Register(typeof (Synapse), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
        }

        /// <summary>
        /// Only the operators that RemotingProxyOperator finds on ZenreRoOps are exposed. The list
        /// is built fresh on each call.
        /// </summary>
        public override List<IOperator> ExtractOps()
        {
            List<IOperator> result = new List<IOperator>();
            result.AddRange(RemotingProxyOperator.ExtractOps(typeof (ZenreRoOps)));
            return result;
        }

        public override string TreeViewIconsName
        {
            get { return treeViewIconsName; }
        }

        /// <summary>
        /// Uses the active plain RecognitionFrame's field to get or build a 2D NeuronStructure,
        /// then opens its tree diagram. It returns without a message when no field is active, or
        /// when the field's objects include no NeuronStructure.
        /// </summary>
        public void OnShowNeuronDiagram()
        {
            ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame =
                MainForm.Instance.ActiveMdiChild as ValbeVio.MainGUI.Views.Imaging.RecognitionFrame;
            // Rejects a missing frame and any subclass of RecognitionFrame, so only an exact
            // RecognitionFrame passes. The field is then read from ActiveRecognitionFrame, not
            // from this frame.
            if ((frame == null) || frame.GetType().IsSubclassOf(typeof(ValbeVio.MainGUI.Views.Imaging.RecognitionFrame)))
            {
                Msg.Error("A non-recipe window is required.");
                return;
            }

            DravoNia.Imaging.Field fov = MainForm.Instance.ActiveRecognitionFrame.ActiveFov;
            if (fov == null)
            {
                return;
            }

            NeuronStructure pieces = null;
            // Find neuron structure if any exists already
            DravoNia.Imaging.Feature[] objects = fov.GetObjectsArray(0, 0, true);
            if ((objects == null) || (objects.Length <= 0))
            {
                // Channel 0 is treated as the segmentation mask and channel 1 as its skeleton, as
                // the message below tells the user. Either channel being null aborts before any
                // analysis.
                Image originalImage = ImagingUtility.GetChannel(fov, 0);

                Image maskImage = ImagingUtility.GetChannel(fov, 1);

                if ((originalImage == null) || (maskImage == null))
                {
                    System.Windows.Forms.MessageBox.Show(
                        "Channel 0 must be the segmentation mask and Channel 1 must be the skeletonized segmentation mask");
                    return;
                }

                SVImage originalSvImg = FENDEVOManagedInterface.ConvertToSVImage(originalImage);
                SVImage skeletonSvImg = FENDEVOManagedInterface.ConvertToSVImage(maskImage);

                int[] startingIndices, startingRows, startingColumns;
                int[] endingIndices;
                int[] outlineRows, outlineColumns, outlineInfos, outlineLengths;
                float[] branchLengths, branchMinDists, startXPoints, startYPoints;
                SVPolygon[] tangents;
                Point3F[][] outlines;
                int[][] outlinesInfo;

                // A blank image the size of the skeleton, passed to AnalyzeBranches and then to
                // GetSegmentOutlines. The constant 45 is passed through unchanged.
                SVImage outOutlineImage = new SVImage(skeletonSvImg.Width, skeletonSvImg.Height, skeletonSvImg.Precision);
                ip.AnalyzeBranches(originalSvImg, skeletonSvImg, outOutlineImage, out startingIndices, out startXPoints,
                    out startYPoints, out endingIndices, out branchLengths, out branchMinDists, 45);

                // Converts the float start points to ints by adding 0.5 and truncating. For
                // example, 12.5 gives 13 and 12.4 gives 12; for negatives the cast truncates
                // toward zero. The X values go to the row array and the Y values to the column
                // array. Entries are filled from index 1, so index 0 keeps its default of 0.
                startingRows = new int[startXPoints.Length];
                startingColumns = new int[startYPoints.Length];
                for (int i = 1; i < startingRows.Length; i++)
                {                    
                    startingRows[i] = (int) (startXPoints[i] + 0.5f);
                    startingColumns[i] = (int) (startYPoints[i] + 0.5f);
                }

                // The segment count passed is startingIndices.Length - 1, matching the 1-based
                // filling above. The outline data comes back as flat arrays for all segments
                // together, plus a per-segment length array.
                ip.GetSegmentOutlines(originalSvImg, outOutlineImage, startingRows,
                    startingColumns, startingIndices.Length - 1,
                    out tangents, out outlineRows, out outlineColumns, out outlineInfos,
                    out outlineLengths);

                // Post process outline info into managed data structures
                outlines = new Point3F[startingIndices.Length][];
                // Both jagged arrays have one slot per starting index. Slot 0 is never filled and
                // stays null.
                outlinesInfo = new int[startingIndices.Length][];

                // currentBranch is a running offset into the flat outline arrays, not a branch
                // number. For example, with outlineLengths[1]=3 and outlineLengths[2]=2, branch 1
                // takes flat entries 0..2 and branch 2 takes entries 3..4. Each point becomes
                // (row, column, 0), so the outline lies in the z=0 plane.
                int currentBranch = 0;
                for (int i = 1; i < outlines.Length; i++)
                {
                    outlines[i] = new Point3F[outlineLengths[i]];
                    outlinesInfo[i] = new int[outlineLengths[i]];

                    for (int j = 0; j < outlines[i].Length; j++)
                    {
                        outlines[i][j] = new Point3F(outlineRows[currentBranch], outlineColumns[currentBranch], 0);
                        outlinesInfo[i][j] = outlineInfos[currentBranch];
                        currentBranch++;
                    }
                }

                // The structure registers itself before the soma is created, and every dendrite
                // from the branch analysis is attached to this single soma. The 3D path in
                // BuildNeuronStructure builds the structure in the same order.
                pieces = new NeuronStructure();
                pieces.Register(pieces);
                Soma soma = new Soma(pieces);
                pieces.AddSoma(soma);
                List<Dendrite> dendrites = Dendrite.BuildNeuronFromBranchAnalysis(pieces, soma, startingIndices,
                    startXPoints, startYPoints, endingIndices, branchLengths, branchMinDists, 
                    tangents, outlines, outlinesInfo);
                foreach (Dendrite d in dendrites)
                {
                    soma.AddDendrite(d);
                }
                Console.WriteLine(pieces.ToString());
                // Attaches the finished structure to the field together with the channel-0 image.
                pieces.AddToFov(fov, originalImage);

                // Update any views of either the original or the mask image
                foreach (System.Windows.Forms.Form child in MainForm.Instance.MdiChildren)
                {
                    ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame2 =
                        child as ValbeVio.MainGUI.Views.Imaging.RecognitionFrame;
                    if (frame2 != null)
                    {
                        // Every recognition frame open in the main form is enabled and redrawn,
                        // not only the active one, so views of either channel show the new
                        // objects.
                        frame2.SetEnabled(true);
                        ((IView)frame2).UpdateView();
                    }
                }
            }
            else
            {
                // Takes the first NeuronStructure found. Other feature types are ignored, and if
                // none matches, pieces stays null and no diagram opens.
                foreach (DravoNia.Imaging.Feature obj in objects)
                {
                    if (obj is NeuronStructure)
                    {
                        pieces = obj as NeuronStructure;
                        break;
                    }
                }
            }

            if (pieces == null)
            {
                return;
            }

            popupDiagramView(fov, pieces);
        }

        /// <summary>
        /// Opens an MDI child that holds a tree diagram of the structure, with a legend of node
        /// colours for dendrite, neuron, soma and spine. The diagram listens for Feature broadcasts
        /// through DataLinker from creation until its form closes. The FormClosed handler removes
        /// that registration, so the linker keeps no reference to a closed diagram.
        /// </summary>
        private static void popupDiagramView(DravoNia.Imaging.Field fov, NeuronStructure pieces)
        {
            TreeDiagram diagram = new TreeDiagram(fov);
            diagram.Root = pieces.CreateDiagram();
            diagram.AddLegendLabel("Dendrite", Dendrite.DENDRITE_NODE_COLOR);
            diagram.AddLegendLabel("Neuron", NeuronStructure.NEURON_NODE_COLOR);
            diagram.AddLegendLabel("Soma", Soma.SOMA_NODE_COLOR);
            diagram.AddLegendLabel("Spine", Spine.SPINE_NODE_COLOR);
            ValbeVio.MainGUI.Utility.DataLinker.Instance.AddListenerBroadcaster(diagram, typeof (DravoNia.Imaging.Feature));
            System.Windows.Forms.Form form = new System.Windows.Forms.Form();
            TreeDiagramPanel panel = new TreeDiagramPanel(diagram);
            panel.Dock = System.Windows.Forms.DockStyle.Fill;
            form.Controls.Add(panel);
            form.MdiParent = MainForm.Instance;
            form.FormClosed += delegate { ValbeVio.MainGUI.Utility.DataLinker.Instance.Remove(diagram, typeof (DravoNia.Imaging.Feature)); };
            form.Show();
            // Tiles all MDI children vertically after the new form is shown, so the diagram sits
            // beside the image windows.
            resizeAfterDiagramPopup();
        }

        /// <summary>
        /// Runs the 3D branch analysis on the field's channel-0 volume, using mask 0 of channel 0
        /// as the skeleton. It returns that mask image, or null after showing a message when either
        /// image is missing. On the null path every out array is also null, so callers must check
        /// the return value before using them. traceX and traceY are passed to the processor, which
        /// fills them.
        /// </summary>
        public Image Do3DBranchAnalysis(DravoNia.Imaging.Field fov,
                                        out int[] startingIndices, out float[] xStartPoints, out float[] yStartPoints,
                                        out int[] endingIndices, out float[] xEndPoints, out float[] yEndPoints,
                                        List<List<float>> traceX, List<List<float>> traceY)
        {
            DravoNia.Imaging.Image originalImage = ImagingUtility.GetChannel(fov, 0);

            DravoNia.Imaging.Image maskImage = ImagingUtility.GetMask(fov, 0, 0);

            if ((originalImage == null) || (maskImage == null))
            {
                System.Windows.Forms.MessageBox.Show(
                    "Channel 0 must be the volume image and Mask 0 of Channel 0 must be the 3D skeletonized volume");
                startingIndices = null;
                xStartPoints = null;
                yStartPoints = null;
                endingIndices = null;
                xEndPoints = null;
                yEndPoints = null;
                return null;
            }

            // Only the skeleton stack is given to Analyze3DBranches. The converted volume stack is
            // not passed on.
            SVImageStack originalSvImgStack = FENDEVOManagedInterface.ConvertToSVImageStack(originalImage);
            SVImageStack skeletonSvImgStack = FENDEVOManagedInterface.ConvertToSVImageStack(maskImage);

            ip.Analyze3DBranches(skeletonSvImgStack, out startingIndices, out xStartPoints,
                                 out yStartPoints,
                                 out endingIndices, out xEndPoints, out yEndPoints, traceX, traceY);

            return maskImage;
        }

        /// <summary>
        /// Turns each paired X and Y trace list into one SVPolygon. Trace i uses traceX[i] for its
        /// count, so traceY must have at least as many lists as traceX, and each Y list at least as
        /// many values as its X list. Otherwise indexing throws ArgumentOutOfRangeException.
        /// </summary>
        public SVPolygon[] StartTraceCopy(List<List<float>> traceX, List<List<float>> traceY)
        {
            SVPolygon[] outlines = new SVPolygon[traceX.Count];
            for (int i = 0; i < traceX.Count; i++)
            {
                // Copy managed trace x and trace y into an SVPolygon array that can be passed to 
                // managed Neural structure.
                List<float> x = traceX[i];
                List<float> y = traceY[i];
                System.Drawing.PointF[] points = new System.Drawing.PointF[x.Count];
                for (int j = 0; j < points.Length; j++)
                {
                    points[j] = new System.Drawing.PointF(x[j], y[j]);
                }

                outlines[i] = new SVPolygon() {Points = points};
            }

            return outlines;
        }

        /// <summary>
        /// Builds a fresh structure for the 3D path, with the analysis output attached to one soma,
        /// and adds it to the field with the skeleton image. It does not check whether the field
        /// already has a structure; OnCreate3DNeuronStructure does that before calling.
        /// </summary>
        public NeuronStructure BuildNeuronStructure(DravoNia.Imaging.Field fov, Image skeletonImage, SVPolygon[] outlines, int[] startingIndices, float[] xStartPoints, float[] yStartPoints,
                                                   int[] endingIndices, float[] xEndPoints, float[] yEndPoints)
        {
            NeuronStructure pieces = new NeuronStructure();
            pieces.Register(pieces);
            Soma soma = new Soma(pieces);
            pieces.AddSoma(soma);
            List<Dendrite> dendrites = Dendrite.BuildNeuronFromBranchAnalysis(pieces, soma, startingIndices,
                xStartPoints, yStartPoints, endingIndices, xEndPoints, yEndPoints, outlines);
            foreach (Dendrite d in dendrites)
            {
                soma.AddDendrite(d);
            }
            Console.WriteLine(pieces.ToString());
            pieces.AddToFov(fov, skeletonImage);
            return pieces;
        }

        /// <summary>
        /// The 3D counterpart of OnShowNeuronDiagram. It chains Do3DBranchAnalysis, StartTraceCopy
        /// and BuildNeuronStructure in that order, because each step feeds on the previous one's
        /// output.
        /// </summary>
        public void OnCreate3DNeuronStructure() {
            ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame =
                MainForm.Instance.ActiveMdiChild as ValbeVio.MainGUI.Views.Imaging.RecognitionFrame;
            // The type is checked by name here, so a subclass with a different name is rejected. A
            // class elsewhere that is also named RecognitionFrame would pass.
            if ((frame == null) || (frame.GetType().Name != "RecognitionFrame"))
            {
                Msg.Error("A non-recipe window is required.");
                return;
            }

            DravoNia.Imaging.Field fov = MainForm.Instance.ActiveRecognitionFrame.ActiveFov;
            if (fov == null)
            {
                return;
            }

            NeuronStructure pieces = null;
            // Find neuron structure if any exists already
            DravoNia.Imaging.Feature[] objects = fov.GetObjectsArray(0, 0, true);
            if ((objects == null) || (objects.Length <= 0))
            {
                int[] startingIndices;
                int[] endingIndices;   
                float[] xStartPoints, yStartPoints, xEndPoints, yEndPoints;

                // Empty lists that Do3DBranchAnalysis fills with the traced coordinates.
                List<List<float>> traceX = new List<List<float>>();
                List<List<float>> traceY = new List<List<float>>();
                DravoNia.Imaging.Image skeletonImage = Do3DBranchAnalysis(
                    fov, out startingIndices, out xStartPoints, out yStartPoints, 
                    out endingIndices, out xEndPoints, out yEndPoints, 
                    traceX, traceY);
                // A null image means the channel or mask was missing. The user has already seen a
                // message, and the out arrays are null.
                if (skeletonImage == null)
                {
                    return;
                }
                SVPolygon[] outlines = StartTraceCopy(traceX, traceY);
                pieces = BuildNeuronStructure(fov, skeletonImage, outlines, 
                    startingIndices, xStartPoints, yStartPoints, 
                    endingIndices, xEndPoints, yEndPoints);

                // Refreshes every open recognition frame so the new objects appear in all of them.
                foreach (System.Windows.Forms.Form child in MainForm.Instance.MdiChildren)
                {
                    ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame2 =
                        child as ValbeVio.MainGUI.Views.Imaging.RecognitionFrame;
                    if (frame2 != null)
                    {
                        frame2.SetEnabled(true);
                        ((IView)frame2).UpdateView();
                    }
                }
            }
            else
            {
                foreach (DravoNia.Imaging.Feature obj in objects)
                {
                    if (obj is NeuronStructure)
                    {
                        pieces = obj as NeuronStructure;
                        break;
                    }
                }
            }

            if (pieces == null)
            {
                return;
            }

            popupDiagramView(fov, pieces);
        }

        /// <summary>
        /// Detects spines in the two converted masks (the constant 80 is passed through unchanged)
        /// and wraps the result as a new Dendrite. The spine stack is then copied back into
        /// spineMask at index 0, so the caller's image matches the stack as it is after detection.
        /// </summary>
        public static Dendrite MeasureSpines(DravoNia.Imaging.Image spineMask, DravoNia.Imaging.Image stubbyMask)
        {
            SVImageStack svSpineMask = FENDEVOManagedInterface.ConvertToSVImageStack(spineMask);
            SVImageStack svStubbyMask = FENDEVOManagedInterface.ConvertToSVImageStack(stubbyMask);
            DendriteWrapper wrapper = ip.DetectSpines(svSpineMask, svStubbyMask, 80);
            Dendrite dendrite = new Dendrite(wrapper);
            FENDEVOManagedInterface.ConvertFromSVImageStack(svSpineMask, spineMask, 0);
            return dendrite;
        }

        /// <summary>
        /// Places one small feature per entry of spineDistances, from index 1 on. Each feature is
        /// at x = distance and y = mask.Height / 2 with integer division; for example, a height of
        /// 101 gives y = 50. Each feature also gets a "Location On Branch" series holding its
        /// distance, and its label and name take the index.
        /// </summary>
        private static void createSpineObjects(DravoNia.Imaging.Field objectHolder, string[] measurementNames,
                                               int[] spineDistances, DravoNia.Imaging.Image mask)
        {
            List<DravoNia.Imaging.Feature> spines = new List<DravoNia.Imaging.Feature>(spineDistances.Length);
            int sampleID;
            for (int spineIdx = 1; spineIdx < spineDistances.Length; spineIdx++)
            {
                DravoNia.Imaging.Feature newSpine = addFeatureAt(objectHolder, spineDistances[spineIdx],
                                                                mask.Height/2, 0, 0);
                sampleID = DataManager.Instance.AcquireSampleID(newSpine);
                newSpine.Tags["PrimaryObject"] = true;
                newSpine.Tags["Mask"] = mask;
                newSpine.Tags["MaskID"] = mask.ID;
                newSpine.Label = spineIdx;
                newSpine.Name = "Spine " + spineIdx;
                spines.Add(newSpine);
                DataManager.Instance.AddSeries("Location On Branch", sampleID, 0, spineDistances[spineIdx], false);
                ObjectManager.Instance.Import(newSpine);
            }
            objectHolder.SetChannelMaskTagObject(0, -1, "SelectedCombinedChannel", true, false);
        }

        /// <summary>
        /// Creates a 3 x 3 ConfocalFeature whose corner is one pixel left and up of the rounded
        /// point, and adds it to the field with a new sample ID. For example, x = 10.6 rounds to
        /// 11, so the box starts at 10 and covers 10 to 13. Math.Round rounds halves to even, so
        /// 2.5 gives a corner at 1. Location keeps the unrounded x and y, then adds z and t.
        /// </summary>
        public static DravoNia.Imaging.Feature addFeatureAt(DravoNia.Imaging.Field fov, double x, double y, double z, int t)
        {
            System.Drawing.RectangleF spineCoords = new System.Drawing.RectangleF(
                (float)((int)Math.Round(x) - 1), (float)((int)Math.Round(y) - 1), 3, 3);
            DravoNia.Imaging.Feature currentFeature = new ConfocalFeature(fov, spineCoords, null);
            currentFeature.Location = FourCoord.FromXY(x, y, currentFeature.Location);
            currentFeature.Location = FourCoord.FromZT(z, t, currentFeature.Location);
            currentFeature.Field = fov;
            fov.AddFeature(currentFeature);
            currentFeature.SampleID = DataManager.Instance.AcquireSampleID(currentFeature);
            return currentFeature;
        }

        /// <summary>
        /// Adds a dendrite and its spines in one nested job, with one step per spine. The job is
        /// advanced and checked after each spine. Each piece is imported as soon as it is added,
        /// unlike the public overload, which imports all pieces at once.
        /// </summary>
        private static void addDendriteToFov(Dendrite dendrite, DravoNia.Imaging.Field fov, DravoNia.Imaging.Image mask,
                                             IJobController controller)
        {
            int label = 0;
            using (IJob job = controller.StartNestedJob(dendrite.Spines.Length, "Adding items"))
            {
                // Labels run 0 for the dendrite and then 1, 2 and so on for the spines. Each head
                // reuses its spine's label, because label is only incremented after a spine.
                AddPieceToFov(fov, mask, dendrite, label++);
                ObjectManager.Instance.Import(dendrite);
                foreach (Spine spine in dendrite.Spines)
                {
                    AddPieceToFov(fov, mask, spine, label++);
                    ObjectManager.Instance.Import(spine);
                    spine.SampleID = DataManager.Instance.AcquireSampleID(spine);

                    AddPieceToFov(fov, mask, spine.Head, label);
                    ObjectManager.Instance.Import(spine.Head);
                    spine.Head.SampleID = DataManager.Instance.AcquireSampleID(spine.Head);
                    job.Advance();
                    job.AbortThrow();
                }
            }
            fov.SetChannelMaskTagObject(0, -1, "SelectedCombinedChannel", true, false);
        }

        /// <summary>
        /// Replaces every object on the mask's field with the given synapses. DeleteObjects runs
        /// before any synapse is checked, so a null element throws after the field has been cleared
        /// and the earlier synapses have been added.
        /// </summary>
        public static void AddSynapsesToFoV(System.Collections.Generic.IEnumerable<Synapse> synapses, Image mask)
        {
            if (synapses == null)
            {
                throw new ArgumentNullException("synapses");
            }
            if (mask == null)
            {
                throw new ArgumentNullException("mask");
            }

            mask.Field.DeleteObjects();

            foreach (Synapse synapse in synapses)
            {
                addSyanpseToFOV(synapse, mask);
            }
        }

        /// <summary>
        /// Gives the synapse a sample ID, tags and a name made from the synapse's own text and its
        /// label. Its location is its centroid at time 0. It is then added to the mask's field, its
        /// centroid is recorded as three series, and it is imported with false as the second
        /// argument.
        /// </summary>
        private static void addSyanpseToFOV(Synapse synapse, Image mask)
        {
            if(synapse == null)
            {
                throw new ArgumentNullException("synapse");
            }
            if (mask == null)
            {
                throw new ArgumentNullException("mask");
            }

            int sampleId = DataManager.Instance.AcquireSampleID(synapse);
            synapse.Tags["PrimaryObject"] = true;
            synapse.Tags["Mask"] = mask;
            synapse.Tags["MaskID"] = mask.ID;
            synapse.Name = string.Format("{0} {1}", synapse, synapse.Label.ToString());
            synapse.Location = new FourCoord(synapse.Centroid.X, synapse.Centroid.Y, synapse.Centroid.Z, 0);
            synapse.Field = mask.Field;
            synapse.Field.AddFeature(synapse);
            DataManager.Instance.AddSeries("Center X", sampleId, 0, synapse.Centroid.X, false);
            DataManager.Instance.AddSeries("Center Y", sampleId, 0, synapse.Centroid.Y, false);
            DataManager.Instance.AddSeries("Center Z", sampleId, 0, synapse.Centroid.Z, false);
            ObjectManager.Instance.Import(synapse, false);
        }
        
        /// <summary>
        /// Adds the dendrite, each spine and each non-null head with the usual labelling: dendrite
        /// 0, spines 1..n, and each head sharing its spine's number. All of them are then imported
        /// in one ImportAll call. The Fov, SIM and 2D variants differ only in the per-piece helper
        /// they call.
        /// </summary>
        public static void addDendriteToFov(Dendrite dendrite, DravoNia.Imaging.Field fov, DravoNia.Imaging.Image mask)
        {
            int label = 0;
            List<IModel> objects = new List<IModel>();
            AddPieceToFov(fov, mask, dendrite, label++);
            objects.Add(dendrite);
            foreach (Spine spine in dendrite.Spines)
            {
                AddPieceToFov(fov, mask, spine, label++);
                objects.Add(spine);
                if (spine.Head != null)
                {
                    AddPieceToFov(fov, mask, spine.Head, label);
                    objects.Add(spine.Head);
                }
            }
            ObjectManager.Instance.ImportAll(objects.ToArray());
            fov.SetChannelMaskTagObject(0, -1, "SelectedCombinedChannel", true, false);
        }

        /// <summary>
        /// Same order and labelling as addDendriteToFov, but the series come from MeasurementsSIM,
        /// and no "Piece ID" series is written.
        /// </summary>
        public static void addDendriteToFovSIM(Dendrite dendrite, DravoNia.Imaging.Field fov, DravoNia.Imaging.Image mask)
        {
            int label = 0;
            List<IModel> objects = new List<IModel>();
            AddPieceToFovSIM(fov, mask, dendrite, label++);
            objects.Add(dendrite);
            foreach (Spine spine in dendrite.Spines)
            {
                AddPieceToFovSIM(fov, mask, spine, label++);
                objects.Add(spine);
                if (spine.Head != null)
                {
                    AddPieceToFovSIM(fov, mask, spine.Head, label);
                    objects.Add(spine.Head);
                }
            }
            ObjectManager.Instance.ImportAll(objects.ToArray());
            fov.SetChannelMaskTagObject(0, -1, "SelectedCombinedChannel", true, false);
        }

        /// <summary>
        /// Same order and labelling as addDendriteToFov, but the series come from Measurements2D,
        /// and no "Piece ID" series is written.
        /// </summary>
        public static void addDendriteToFov2D(Dendrite dendrite, DravoNia.Imaging.Field fov, DravoNia.Imaging.Image mask)
        {
            int label = 0;
            List<IModel> objects = new List<IModel>();
            AddPieceToFov2D(fov, mask, dendrite, label++);
            objects.Add(dendrite);
            foreach (Spine spine in dendrite.Spines)
            {
                AddPieceToFov2D(fov, mask, spine, label++);                
                objects.Add(spine);
                // The head is added only when present, as in addDendriteToFov and
                // addDendriteToFovSIM.
                if (spine.Head != null)
                {
                    AddPieceToFov2D(fov, mask, spine.Head, label);
                    objects.Add(spine.Head);
                }
            }
            ObjectManager.Instance.ImportAll(objects.ToArray());
            fov.SetChannelMaskTagObject(0, -1, "SelectedCombinedChannel", true, false);
        }
                
        /// <summary>
        /// Shared per-piece setup, returning the piece's new sample ID. The location and extent
        /// come from the outline's bounding box, placed at z=0 with a depth of 1 and fixed in z.
        /// After the "Piece ID" series, every entry in Measurements becomes its own series under
        /// its key.
        /// </summary>
        private static int AddPieceToFov(DravoNia.Imaging.Field objectHolder, DravoNia.Imaging.Image mask, NeuronPiece currentFeature, int label)
        {
            int sampleId = DataManager.Instance.AcquireSampleID(currentFeature);
            currentFeature.Tags["PrimaryObject"] = true;
            currentFeature.Tags["Mask"] = mask;
            currentFeature.Tags["MaskID"] = mask.ID;
            currentFeature.Label = label;
            // A name is the piece's text and its label. Because heads share their spine's label, a
            // spine and its head differ only by their text.
            currentFeature.Name = string.Format("{0} {1}", currentFeature.ToString(), label.ToString());
            currentFeature.IsFixedZ = true;
            System.Drawing.RectangleF bounds =
                new ValbeVio.MainGUI.Utility.Polygon(currentFeature.GetOutline()).GetBounds();
            currentFeature.Location = new FourCoord(bounds.X, bounds.Y, 0, 0);
            currentFeature.Extent = new FourSpace(bounds.Width, bounds.Height, 1, 1);
            currentFeature.Field = objectHolder;
            objectHolder.AddFeature(currentFeature);
            DataManager.Instance.AddSeries("Piece ID", sampleId, 0, currentFeature.PieceID, false);

            Dictionary<string, double> measurements = currentFeature.Measurements;
            foreach (string key in measurements.Keys)
            {
                DataManager.Instance.AddSeries(key, sampleId, 0, measurements[key], false);
            }
            return sampleId;
        }

        /// <summary>
        /// Identical to AddPieceToFov except that it writes no "Piece ID" series and takes its
        /// series from MeasurementsSIM.
        /// </summary>
        private static int AddPieceToFovSIM(DravoNia.Imaging.Field objectHolder, DravoNia.Imaging.Image mask,
                                            NeuronPiece currentFeature, int label)
        {
            int sampleId = DataManager.Instance.AcquireSampleID(currentFeature);
            currentFeature.Tags["PrimaryObject"] = true;
            currentFeature.Tags["Mask"] = mask;
            currentFeature.Tags["MaskID"] = mask.ID;
            currentFeature.Label = label;
            currentFeature.Name = string.Format("{0} {1}", currentFeature.ToString(), label.ToString());
            currentFeature.IsFixedZ = true;
            System.Drawing.RectangleF bounds =
                new ValbeVio.MainGUI.Utility.Polygon(currentFeature.GetOutline()).GetBounds();
            currentFeature.Location = new FourCoord(bounds.X, bounds.Y, 0, 0);
            currentFeature.Extent = new FourSpace(bounds.Width, bounds.Height, 1, 1);
            currentFeature.Field = objectHolder;
            objectHolder.AddFeature(currentFeature);

            Dictionary<string, double> measurements = currentFeature.MeasurementsSIM;
            foreach (string key in measurements.Keys)
            {
                DataManager.Instance.AddSeries(key, sampleId, 0, measurements[key], false);
            }
            return sampleId;
        }

        /// <summary>
        /// Identical to AddPieceToFov except that it writes no "Piece ID" series and takes its
        /// series from Measurements2D.
        /// </summary>
        private static int AddPieceToFov2D(DravoNia.Imaging.Field objectHolder, DravoNia.Imaging.Image mask, NeuronPiece currentFeature, int label)
        {
            int sampleId = DataManager.Instance.AcquireSampleID(currentFeature);
            currentFeature.Tags["PrimaryObject"] = true;
            currentFeature.Tags["Mask"] = mask;
            currentFeature.Tags["MaskID"] = mask.ID;
            currentFeature.Label = label;
            currentFeature.Name = string.Format("{0} {1}", currentFeature.ToString(), label.ToString());
            currentFeature.IsFixedZ = true;
            System.Drawing.RectangleF bounds =
                new ValbeVio.MainGUI.Utility.Polygon(currentFeature.GetOutline()).GetBounds();
            currentFeature.Location = new FourCoord(bounds.X, bounds.Y, 0, 0);
            currentFeature.Extent = new FourSpace(bounds.Width, bounds.Height, 1, 1);
            currentFeature.Field = objectHolder;
            objectHolder.AddFeature(currentFeature);

            Dictionary<string, double> measurements = currentFeature.Measurements2D;
            foreach (string key in measurements.Keys)
            {
                DataManager.Instance.AddSeries(key, sampleId, 0, measurements[key], false);
            }
            return sampleId;
        }

        /// <summary>
        /// One processor shared by all the branch, outline and spine calls in this class, whether
        /// static or instance. Static initializers run in textual order, so it is created after Msg
        /// and instance.
        /// </summary>
        private static FENDEVO.SVRowWiseImageProcessor ip = new FENDEVO.SVRowWiseImageProcessor();
        public static string ConfocalTag = "Confocal";
    }
}
