/*
 * Identifies toolbar bars, tools, buttons and menu entries by name. A member without an
 * initializer takes the previous value plus one. A handful of aliases reuse earlier values, so two
 * names mean the same item.
 */
using GalaSoft.MvvmLight.Command;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
    public enum UIItemID
    {
        /// <summary>
        /// Numbering starts at zero here and runs in declaration order, so SpineEditTool ends up as
        /// 50. Inserting or reordering a member above it shifts every value that follows, including
        /// the aliases and the explicitly started block below.
        /// </summary>
        ExaminationToolBar,
        PointerTool,
        MagnifierTool,
        ZoomToTool,
        OverlayMasksOnly,
        OverlayChannelOnly,
        Overlay,
        MaskDisplayOptions,
        ToggleMetaData,
        ToggleScale,
        ToggleThreshold,
        SaveThresholdButton,
        RoiTool,
        CropImageZTButton,
        ImageAlignmentButton,
        ModifyFramesButton,
        MipButton,
        LineProfilerTool,
        MaskEditTool,
        KymographLineTool,
        TrackingToolBar,
        TrackEditTool,
        TrackSettings,
        AnalysisToolBar,
        ToggleObjects,
        ToggleSelectedObjects,
        Gate,
        GateByRules,
        Labeling,
        BurnDownToPixels,
        NukeAllMeasurements,
        MeasurementToolBar,
        AnnotationsTool,
        LineAnnotationTool,
        FreehandAnnotationTool,
        AngleAnnotationTool,
        Measure,
        QuickMeasure,
        MeasurementAnnotationTool,
        MeasurementLineAnnotationTool,
        MeasurementAngleAnnotationTool,
        MeasurementRegionAnnotationTool,
        EnhancementToolBar,
        Enhance,
        RegionToolBar,
        FreehandRegionTool,
        FreehandLineRegionTool,
        StrightLineTool,
        ConfocalToolBar,
        MeasureNeruonFromMaskButtton,
        SpineEditTool,
        // Items of the recognition module (SVRecognition); the aliases name the items above.
        SelectROITool = RoiTool, LineRegion = StrightLineTool, FreeHandRegion = FreehandRegionTool,
        /// <summary>
        /// Each alias has the same underlying value as the member it names. A switch cannot list
        /// both names as separate cases, and turning such a value into text may yield either name.
        /// </summary>
        FreeHandLineRegion = FreehandLineRegionTool, BarRegion = RegionToolBar, BtnSaveThreshold = SaveThresholdButton,
        /// <summary>
        /// The explicit start is needed because the member just before it equals
        /// SaveThresholdButton (11). Without it BarSegmentation would become 12 and collide with
        /// RoiTool, whereas SpineEditTool + 1 gives 51, past every earlier member.
        /// </summary>
        BarSegmentation = SpineEditTool + 1, TbtnThresholdToSegMask, Recognition, PixelClassifierPanelToolBar,
        PixelClassifierTrainingRegionLine, PixelClassifierTrainingRegionFreehand, PixelClassifierTrainingRegionFreehandLine,
        FileOperation, FovSelector, ColorMode, ColorChannel, CellRotation, ContrastBrightness,
        SubItem,

        // Items of the measurement module (SVMeasurement).
        ToolBarMeasurementTools,
        /// <summary>
        /// MeasurementTool and the items after it continue the count from ToolBarMeasurementTools,
        /// so they are distinct values from the earlier Measure and annotation tools despite the
        /// similar names.
        /// </summary>
        MeasurementTool,
        CreateAnnotations,
        CaliperTool,
        FreehandTool,
        AngleTool,
        MeasurementAnnotations,
        GVCaliperTool,
        GVAngleTool,
        GVFreeHandTool,
        GalleryPointerTool,
        MeasurementTool_Rectangle,
        MeasurementTool_Line,
        MeasurementTool_Circle,
        Annotation_LineTool,
        Annotation_FreehandTool,
        Annotation_AngleTool,
        // Items of the mining (decision tree) frame, CyriRex.
        PerformLabeling, Measurements, Classification_CyriRex, Tracking, MiningReports, AlgBook,
        FeatureSelection, RTreeDesign, ContingencyTable, ParallelPlot, SiftTable,
        // Items of the analysis tool bar, SVAnalysis.
        MM_PopupContainer, MM_ShowThresholdOverlay, MM_ToggleObjectBoundary, MM_ToggleSelectedObjectBoundary,
        MM_Gate, MM_GateByRules, MM_ShowLabeling, MM_BurnDownflistToPixels, MM_NukeAllMeasurements,

        /// <summary>
        /// Face, file, recipe-application and mask items the wizards (TelmeRen) and the recipe executor (SVRecipeExecutor) name.
        /// </summary>
        FileBar, FileOpen, FaceMenu, SelectInspectionScope, ApplyConfirmationBar, ApplyRecipe,
        ApplyRecipeAllFovs, ApplyRecipeThisFov, ApplyRecipeThisTime, ApplyRecipeAllTimes, ApplyRecipeTuning,
        LaunchRecipePage, DisplayRecipeParameters, DisplayRecipeDetail,
        MEASUREMENT, TRACKING, EXAMINATION_MEASUREMENT, EXAMINATION_TRACKING,
        CENTER_ON_FOV, NEXT_MASK, PREVIOUS_MASK, REMaskOverlay_RGB, REMergeMap,
    }
}
