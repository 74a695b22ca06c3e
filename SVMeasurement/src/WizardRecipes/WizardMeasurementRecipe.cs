using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;

using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using System.ComponentModel;
using DravoNia.Imaging.ROI;
using ValbeVio.MainGUI.Views.Imaging;
using System.Xml.Serialization;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.MeasurementOperations;
using ValbeVio.LicenseControl;
using ObjectManager = ValbeVio.MainGUI.ObjectManager;
namespace ValbeVio.SVMeasurement.WizardRecipes
{
  [Serializable()]
  [Model(Name = "Measurement Procedure")]
  public class WizardMeasurementRecipe : RecipeBase, IRevertible, IUpdatableRecipe
  {
    #region Private fields

    /// <summary>
    /// Config for this recipe
    /// Note that once recipe is created it is immutable. 
    /// This makes it easy to clone the recipe
    /// </summary>
    protected WizardMeasurementConfig config;
    /// <summary>
    /// Logging for this class
    /// </summary>
    internal static LogMessenger Msg = new LogMessenger("WizardMeasurementRecipe");
    /// <summary>
    /// Settings for Roi stored in recipe
    /// If this dictionary has entry for a channel image, it is 
    /// used in Recipe Applier, Learnt view and Recipe Editor even when 
    /// BrowseOriginal image checkbox is on
    /// </summary>
    protected Hashtable roiSettings = new Hashtable();

    [OptionalField]
    protected Recipes.TrackingMeasurementTemplate trackingMeasures;
    [OptionalField]
    protected int sampleWindowSize;
    [OptionalField]
    protected int refDirectionAngle;

    /// <summary>
    /// If true the FOV scans are saved with this recipe for later
    /// display in the learnt view mode and to see ROIs in recipe editor
    /// </summary>
    protected bool saveFOVWithRecipe = true;
    /// <summary>
    /// Source FOV used to derive this recipe. This is not
    /// serialized with the recipe if SaveFOVWithRecipe is false
    /// </summary>
    [NonSerialized]
    protected Field fov;
    /// <summary>
    /// If fov is non-null this array holds the serialized bytes 
    /// of the fov.
    /// Note that only the learn set field that was used to derive this recipe 
    /// is serialized while saving recipe, the learn set itself is discarded
    /// </summary>
    protected byte[] serializedFov;
    /// <summary>
    /// This flag indicates that the features have been computed already
    /// </summary>
    protected bool featureCalculated = false;
    /// <summary>
    /// Flag to indicate that this recipe must be applied to clear an existing measurements
    /// Actually this flag is analogous to FeaturesCalculated flag of field
    /// </summary>
    protected bool needToApplyRecipe = false;

    /// <summary>
    /// List Of learned images saved with the recipe. This is used by the
    /// recipe applier
    /// </summary>
    public ArrayList learnedImageSavePaths;

    /// <summary>
    /// Flag to indicate that recipe was not created by the recipe wizard
    /// This is used to trigger some helpful UI
    /// </summary>
    protected bool isUpdatable = false;
    /// <summary>
    /// Flag to indicate that recipe was changed programatically, ie auto updated, so the recipe 
    /// should be saved under new name
    /// </summary>
    protected bool isWizardRecipe = false;

    /// <summary>
    /// Annotation added by using for this recipe. Concatenated with
    /// automatic annotation generated for learned fov
    /// </summary>
    protected string annotation = null;

    /// <summary>
    /// Backing up data so that edits to recipe can be undone
    /// </summary>
    protected WizardMeasurementRecipe snapshot = null;

    [OptionalField]
    private SoftTrackingMeasurementParams softTrackingParams;

    /// <summary>
    /// Whether this is an object or track measurement recipe
    /// </summary>
    [OptionalField]
    private MeasurementRecipeType recipeType;

    #endregion

    #region Public properties
    /// <summary>
    /// The measurement recipe creates objects
    /// </summary>
    public override bool CreatesObjects
    {
      get
      {
        return RecipeType == MeasurementRecipeType.ObjectMeasurement;
      }
    }

    /// <summary>
    /// Recipe config
    /// </summary>
    public WizardMeasurementConfig Config
    {
      get { return config; }
      set { config = value; }
    }
    public Recipes.TrackingMeasurementTemplate TrackingMeasures
    {
      get { return trackingMeasures; }
      set { trackingMeasures = value; }
    }


    public SoftTrackingMeasurementParams SoftTrackingParams
    {
      get { return softTrackingParams; }
      set { softTrackingParams = value; }
    }

    public int SampleWindowSize
    {
      get { return sampleWindowSize; }
      set { sampleWindowSize = value; }
    }
    public int RefDirectionAngle
    {
      get { return refDirectionAngle; }
      set { refDirectionAngle = value; }
    }

    public Hashtable RoiSettings
    {
      get { return roiSettings; }
      set { roiSettings = value; }
    }

    /// <summary>
    /// The fov associated with this recipe
    /// </summary>
    public Field Fov
    {
      get
      {
        return fov;
      }
      set
      {
        fov = value;
      }
    }
    /// <summary>
    /// Returns true if the learned fov has its features calculated
    /// </summary>
    public bool FeatureCalculated
    {
      get { return featureCalculated; }
      set { featureCalculated = value; }
    }

    public MeasurementRecipeType RecipeType
    {
      get
      {
        return recipeType;
      }
    }

    /// <summary>
    /// This field gets set to true when recipe is applied
    /// the next time the measurements need to be updated
    /// This will be set to false when the recipe is applied
    /// </summary>
    public bool NeedToApplyRecipe
    {
      get
      {
        return needToApplyRecipe;
      }
      set
      {
        needToApplyRecipe = value;
      }
    }

    public bool SaveFOVWithRecipe
    {
      get
      {
        return saveFOVWithRecipe;
      }
      set
      {
        saveFOVWithRecipe = value;
      }
    }

    /// <summary>
    /// Returns true if the Wizard was used to create this recipe
    /// This should be changed to isnot, just like learned so that unknown files
    /// that can be updated (such as checksum recipes)
    /// </summary>
    public bool WizardCreatedRecipe
    {
      get
      {
        // The wizard flag counts only when the measurement license is present.
        return LicenseControl.SVLicenseControl.Instance.Check(SVLicenseControl.MeasurementFeature) && isWizardRecipe;
      }
      set
      {
        isWizardRecipe = value;
      }
    }

    /// <summary>
    /// Returns true if the recipe can be autoupdated 
    /// Must be set this to true when creating new recipe that is updateable
    /// from measurements applied in Scan control
    /// </summary>
    public bool IsUpdateable
    {
      // Auto update needs both the updatable flag and a wizard-created recipe under license.
      get { return isUpdatable && WizardCreatedRecipe; }
      set { isUpdatable = value; }
    }
    #endregion

    #region IMeasurementRecipe Members

    public FieldList LearningSet
    {
      get
      {
        // The learning set is always just the stored fov; setting it has no effect.
        FieldList result = new FieldList(fov);
        return result;
      }
      set
      {
        // we can't set learning sets;
      }
    }

    #endregion

    /// <summary>
    /// The recipe currently takes no user input
    /// </summary>
    public override IList UserParametizedOp
    {
      // A non-null list marks the recipe as parameterized for the recipe calculator.
      get
      {
        // Must return non-null for recipe calculator to see that the recipe is 
        // parameterized and hence uses dataruns
        return new List<MeasureOp>();
      }
      set
      {
        // doesn't do anything to allow for some framework functionality, because this method shouldn't be defined for WizardMeasurementRecipe
      }
    }

    /// <summary>
    /// Identity member
    /// </summary>
    public override bool IsParameterized
    {
      get { return true; }
    }

    /// <summary>
    /// Identity member
    /// </summary>
    public override bool FloatUpParams
    {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Returns the valid application name
    /// Returns "" by default
    /// </summary>
    [OptionalField]
    protected string applicationName = "";
    public override string ApplicationName
    {
      get
      {
        return applicationName;
      }
      set
      {
        applicationName = value;
      }
    }

    /// <summary>
    /// Imported or custom generated annotation
    /// also used in order to use it in the browser
    /// </summary>
    public override string CustomAnnotation
    {
      get
      {
        if (annotation == null)
          return string.Empty;
        return annotation;
      }
      set
      {
        annotation = value;
      }
    }

    public string SerializedUri
    {
      get
      {
        if (tags.Contains("Uri"))
          return tags["Uri"] as string;
        return null;
      }
      set
      {
        tags["Uri"] = value;
      }
    }

    public string[] SavedImagePaths
    {
      get
      {
        // not implemented
        return new string[0];
      }
      set
      {
      }
    }

    [OptionalField]
    private bool clearExistingFieldMeasurements = true;

    public bool ClearExistingFieldMeasurements
    {
      get { return clearExistingFieldMeasurements; }
      set { clearExistingFieldMeasurements = value; }
    }

    [OptionalField]
    private bool clearExistingTrackMeasurements = true;

    public bool ClearExistingTrackMeasurements
    {
      get { return clearExistingTrackMeasurements; }
      set { clearExistingTrackMeasurements = value; }
    }

    [OptionalField]
    private bool clearExistingObjectMeasurements = true;

    public bool ClearExistingObjectMeasurements
    {
      get { return clearExistingObjectMeasurements; }
      set { clearExistingObjectMeasurements = value; }
    }

    [OptionalField]
    private bool clearExistingConfocalObjectMeasurements = true;

    public bool ClearExistingConfocalObjectMeasurements
    {
      get { return clearExistingConfocalObjectMeasurements; }
      set { clearExistingConfocalObjectMeasurements = value; }
    }

    #region Constructor
    /// <summary>
    /// Constructor for scan measure (default)
    /// </summary>
    public WizardMeasurementRecipe()
    {
      if (this.id == Guid.Empty)
        this.id = Guid.NewGuid();
    }

    /// <summary>
    ///  Constructor for object measure (only takes in mask info, no specific chanl image info) 
    /// </summary>
    public WizardMeasurementRecipe(MaskInfo[] maskInfo, ChannelInfo[] channelInfo, MaskInfo primaryMask)
    {
      config = new WizardMeasurementConfig(this, maskInfo, channelInfo);
      config.PrimaryMaskChannelIndex = primaryMask.ChannelInfo.Index;
      config.PrimaryMaskChannelName = primaryMask.ChannelInfo.Name;
      config.PrimaryMaskIndex = primaryMask.Index;
      config.PrimaryMaskName = primaryMask.Name;
      if (this.id == Guid.Empty)
        this.id = Guid.NewGuid();
    }

    /// <summary>
    /// Adds some derived measurements to recipe config
    /// This method is a quick hack for demonstrating/testing of scan algorithms
    /// </summary>
    public void AddSomeDerivedMeasurementsForTesting()
    {
      // Do some manual work to create a few derived measurements for A / B / L test protocol
      var category1 = config.Categories[0];
      WizardSingleMeasurement feature1 = (category1.MorphologyGroup.MeasurementLists[0].Features[0]);
      var category2 = config.Categories[1];
      WizardSingleMeasurement feature2 = (category2.MorphologyGroup.MeasurementLists[0].Features[0]);
      WizardDerivedMeasurement derivedFeature1 = new WizardDerivedMeasurement(DerivedMeasurementOperationType.Ratio, feature1, DerivedInputMeasurementType.Value,
                                                                    feature2, DerivedInputMeasurementType.Value, "");
      derivedFeature1.IsSelected = true;
      derivedFeature1.Name = "Derived Meas 1";
      derivedFeature1.Parent = config;
      config.DerivedMeasurements.Add(derivedFeature1);

      var category3 = config.Categories[0];
      WizardSingleMeasurement feature1i = (category3.IntensityGroups[0].MeasurementLists[0].Features[0]);
      var category4 = config.Categories[1];
      WizardSingleMeasurement feature2i = (category4.IntensityGroups[0].MeasurementLists[0].Features[0]);
      WizardDerivedMeasurement derivedFeature2 = new WizardDerivedMeasurement(DerivedMeasurementOperationType.Max, feature1i, DerivedInputMeasurementType.Value,
                                                                    feature2i, DerivedInputMeasurementType.Value, "");
      derivedFeature2.Name = "Derived Meas 2";
      derivedFeature2.IsSelected = true;
      derivedFeature2.Parent = config;
      config.DerivedMeasurements.Add(derivedFeature2);


      var category5 = config.Categories[0];
      WizardSingleMeasurement feature1i2 = (category5.IntensityGroups[1].MeasurementLists[0].Features[0]);
      WizardSingleMeasurement feature2i2 = null;

      WizardDerivedMeasurement derivedFeature3 = new WizardDerivedMeasurement(DerivedMeasurementOperationType.Log10, feature1i2, DerivedInputMeasurementType.Value,
                                                                    feature2i2, DerivedInputMeasurementType.Value, "");
      derivedFeature3.Name = "Derived Meas 3";
      derivedFeature3.IsSelected = true;
      derivedFeature3.Parent = config;
      config.DerivedMeasurements.Add(derivedFeature3);

      var category6 = config.Categories[0];
      WizardSingleMeasurement feature1i3 = (category6.IntensityGroups[1].MeasurementLists[0].Features[0]);

      var category7 = config.Categories[2];
      WizardSingleMeasurement feature2i3 = (category7.IntensityGroups[1].MeasurementLists[0].Features[0]);

      WizardDerivedMeasurement derivedFeature4 = new WizardDerivedMeasurement(DerivedMeasurementOperationType.Sum, feature1i3, DerivedInputMeasurementType.Value,
                                                                    feature2i3, DerivedInputMeasurementType.Value, "");

      derivedFeature4.Name = "Derived Meas 4";
      derivedFeature4.IsSelected = true;
      derivedFeature4.Parent = config;
      config.DerivedMeasurements.Add(derivedFeature4);

      config.UpdateParentForDerived();
    }
    #endregion

    #region Serialization handlers

    [OnSerializing()]
    private void OnSerializing(StreamingContext context)
    {
      // The fov bytes are written only when the learning history setting is on; otherwise the
      // recipe is saved as not wizard created.
      saveFOVWithRecipe = Settings.SaveRecipeLearningHistory;
      var dummy = Tags["Uri"];
      
      // Serialize the FOV only if needed
      if (Fov != null && Settings.SaveRecipeLearningHistory)
      {
        // important! Trap exceptions while serializings, otherwise whole application can crash!
        try
        {
          using (MemoryStream mstream = new MemoryStream())
          {
            bool saveTiled = true;
            bool compress = true;
            bool decompress = true;
            bool eightBit = false;
            bool displayScale = false;
            DraremexTiff.Write(this.fov, mstream, saveTiled, saveTiled ? 1 : 0, true, compress,/* decompress*/decompress,
              /*bitpix*/eightBit,/* displayScale*/displayScale, ObjectManager.Instance, new DummyJobController());
            this.serializedFov = mstream.ToArray();
          }
        }
        catch ( Exception e)
        {
          Msg.Debug(e);
          Msg.Warning("Unable to save learned fov '{0}' with recipe '{1}'.", this.fov.Name, base.name);
        }
      }
      else
      {
        WizardCreatedRecipe = false;
      }
    }

    [OnSerialized()]
    private void OnSerialized(StreamingContext context)
    {
      // Don't hold on to serialized fov bytes
      serializedFov = null;
    }

    [OnDeserialized()]
    private void OnDeserialized(StreamingContext context)
    {
      // Load restrictions are turned off while the fov is rebuilt and restored in finally, even on
      // failure.
      bool applyLoadRestrictions = ObjectManager.Instance.ApplyLoadRestrictions;
      ObjectManager.Instance.BeginObjectsRegistered();
      ObjectManager.Instance.ApplyLoadRestrictions = false;
      try
      {
        // Deserialize the FOV from the bytes only if we have ready
        // a valid byte stream that is non-empty
        if (serializedFov != null && serializedFov.Length > 0)
        {
          this.fov = ((ImageReaderFieldLoader)DraremexTiff.Load(new MemoryStream(serializedFov), null, ObjectManager.Instance, null, false, false, false)).Fov;
          serializedFov = null;
        }
      }
      catch (Exception e)
      {
        Msg.Debug(e);
        Msg.Warning("Unable to extract learned fov saved with recipe '{0}'.", base.name);
      }
      finally
      {
        ObjectManager.Instance.ApplyLoadRestrictions = applyLoadRestrictions;
        ObjectManager.Instance.EndObjectsRegistered(false);
      }
      
      // Recipes read without an ID get a new one.
      if (this.id == Guid.Empty)
        this.id = Guid.NewGuid();

      if (this.config != null)
      {
        // Derived measurements relink to their categories after loading.
        this.config.DerivedMeasurements.ForEach(dm => dm.UpdateCategoryInfo());
      }
    }
    #endregion

    #region IDuplicable implementation
    public object Clone()
    {
      WizardMeasurementRecipe clone = new WizardMeasurementRecipe();
      clone.name = this.Name;
      // deep copy roi settings
      clone.roiSettings = new Hashtable();
      foreach (DictionaryEntry entry in this.roiSettings)
        clone.roiSettings[entry.Key as string] = (entry.Value as FeatureOverlaySettings).Clone() as FeatureOverlaySettings;

      // deep copy the measurement config
      if (this.config != null)
      {
        clone.config = this.config.Clone() as WizardMeasurementConfig;
        clone.config.UpdateParentProprogate(this);
      }
      clone.saveFOVWithRecipe = this.saveFOVWithRecipe;
      // The fov is copied by reference first and then replaced by a clone when it exists.
      clone.fov = this.fov;
      clone.featureCalculated = this.featureCalculated;
      clone.needToApplyRecipe = this.needToApplyRecipe;
      if (this.fov != null)
        clone.fov = this.fov.Clone();
      // Copies go through the properties, so a recipe copied without the measurement license loses
      // its wizard and updatable flags.
      clone.isWizardRecipe = this.WizardCreatedRecipe;
      clone.isUpdatable = this.IsUpdateable;
      clone.annotation = this.CustomAnnotation;
      clone.applicationName = this.ApplicationName;
      // The clone keeps the same ID as the source.
      clone.ID = this.ID;
      
      clone.clearExistingFieldMeasurements = this.clearExistingFieldMeasurements;
      clone.clearExistingTrackMeasurements = this.clearExistingTrackMeasurements;
      clone.clearExistingObjectMeasurements = this.clearExistingObjectMeasurements;
      clone.clearExistingConfocalObjectMeasurements = this.clearExistingConfocalObjectMeasurements;
      clone.recipeType = this.recipeType;
      clone.trackingMeasures = this.trackingMeasures;
      clone.sampleWindowSize = this.sampleWindowSize;
      clone.refDirectionAngle = this.refDirectionAngle;
      clone.softTrackingParams = this.softTrackingParams;
      return clone;
    }
    #endregion

    /// <summary>
    /// Switching to a tracking type replaces the tracking measures with that calculator's defaults;
    /// switching to object keeps any existing config.
    /// </summary>
    public void ChangeRecipeType(MeasurementRecipeType measurementRecipeType)
    {
      this.recipeType = measurementRecipeType;

      if (this.recipeType == MeasurementRecipeType.ObjectMeasurement)
      {
        if (this.config == null)
        {
          this.config = new WizardMeasurementConfig();
        }
      }
      else if (this.recipeType == MeasurementRecipeType.MotilityTrajectoryMeasurement)
      {
        this.TrackingMeasures = TrackingMeasurementCalculator.GetDefaultMeasurementConfig();
      }
      else if (this.recipeType == MeasurementRecipeType.SoftTrackingTrajectory)
      {
        this.TrackingMeasures = SoftTrackingMeasurementsCalculator.GetDefaultMeasurementConfig();
      }

      // Soft tracking needs its params object, which the apply step reads without a null check.
      if (this.recipeType == MeasurementRecipeType.SoftTrackingTrajectory)
      {
        if (this.softTrackingParams == null)
        {
          this.softTrackingParams = new SoftTrackingMeasurementParams();
        }
      }
    }

    #region Apply Measurement recipe
    [Spec(2588), Spec(2589), Spec(2590), Spec(2587)]
    public bool ApplyMeasurementRecipe(Field fov, IJobController jobController, ZTRange range, ref string errMsg)
    {
      #region Validation
      // The range is clipped to the fov, or the whole fov is used when no range is given, so range
      // is never null after this.
      if (range != null)
      {
        // restrict the range to the fov's range
        range = range.GetIntersection(fov);
      }
      else
      {
        // no restriction on the range to apply, so apply the recipe to all the frames
        range = ZTRange.GetRange(fov);
      }

      // An empty range counts as success, so callers see no error when there is nothing to do.
      if (range.IsEmpty)
      {
        Msg.Info("No frames to process (fov={0}, apply={1}).",
          ZTRange.GetRange(fov), base.Tags["Recipe Apply Range"] as ZTRange);
        return true;
      }

      // Checked after fov is used in the range step above, so a null fov fails there before
      // reaching this check.
      if (fov == null || fov.Channels == null || fov.Channels.Count == 0)
      {
        errMsg = "the FOV doesn't contain any channel images or masks.";
        return false;
      }

      if (fov.Masks == null || fov.Masks.Count == 0)
      {
        errMsg = "the FOV doesn't contain any channel images or masks.";
        return false;
      }
      #endregion

      // pass the recipe as an opeand
      Hashtable operands = new Hashtable();
      operands["MeasurementRecipe"] = this;
      operands["FOV"] = fov;

      if (range != null)
      {
        operands["Recipe Apply Range"] = range;
      }

      // Start background job for applying this recipe
      using (IJob job = jobController.StartJob("Measuring..."))
      {
        try
        {
          // Transfer features to field for field measures
          if (this.recipeType == MeasurementRecipeType.ObjectMeasurement)
          {
            MainForm.Debug("Applying object measurement recipe");
            ApplyObjectMeasurementRecipe(fov, range, operands, jobController);
          }
          else
          {
            MainForm.Debug("Updating trajectory measurements");

            List<Feature> trajectories = new List<Feature>(fov.GetTrajectories());
            int startingFrame = range.T.Min;
            int endingFrame = range.T.Max;

            switch (recipeType)
            {
              case MeasurementRecipeType.SoftTrackingTrajectory:
                SoftTrackingMeasurementsCalculator.UpdateTrajectoryMeasurements(fov, startingFrame, endingFrame, trajectories,
                  this.TrackingMeasures, this.SampleWindowSize, this.softTrackingParams.DiffusionWindowSize, this.softTrackingParams.RefDirectionAngle,
                  this.softTrackingParams.OutsideRingRadius, this.softTrackingParams.TrackPointRadius,
                  this.softTrackingParams.FirstIntensityChannelIdx, jobController, this.softTrackingParams.SecondIntensityChannelIdx, 
                  -1);
                break;
              default:
                // Track measures always use channel 0 and the first channel/mask pair found.
                ChannelMaskPair[] picked = ImagingUtility.GetChannelMasks(fov, 0);
                bool somethingWasDerived = false;
                TrackingMeasurementCalculator.UpdateMeasurementsOnTracks(fov, 0 /*FOV channel should always be 0, use first channel*/, picked[0].Mask, startingFrame,
                  endingFrame, trajectories.ToArray(), this.TrackingMeasures, this.SampleWindowSize, this.RefDirectionAngle, out somethingWasDerived);
                break;
            }
          }
        }
        catch (Exception e)
        {
          LogMessenger.Default.Debug("WizardMeasurementRecipe: " + e.ToString());
          errMsg = e.Message;
          return false;
        }
      }

      return true;
    }


    [Spec(2588), Spec(2589), Spec(2590), Spec(2587)]
    void ApplyObjectMeasurementRecipe(Field fov, ZTRange range, Hashtable operands, IJobController controller)
    {
      // Delete previously cached measurements for this range. This also
      // delete measures if boolean options are set to do so
      FieldManagement.DeleteFeaturesInRange(new Field[] { fov }, range, ClearExistingFieldMeasurements, ClearExistingObjectMeasurements, clearExistingTrackMeasurements, true, ClearExistingConfocalObjectMeasurements);

      // Check if this is field measurement
      if (this.Config.IsFieldMeasurement)
      {
        MainForm.Debug("Invoking field measurements");
        ObjectManager.Instance.Invoke(WizardMeasureOperationForField.Instance, operands);
      }
      else if (fov.HasTrajectories)
      {
        MainForm.Debug("Invoking track point measurements");
        WizardMeasurementRecipe recipe = operands["MeasurementRecipe"] as WizardMeasurementRecipe;
        WizardMeasureOperationForTrackPoints measure = new WizardMeasureOperationForTrackPoints(recipe, fov, range);
        ObjectManager.Instance.Invoke(measure, operands);

        // Track point measures are followed by per-frame mean and total over the tracks, written
        // as field measures.
        ComputeSummaryStatsAsFieldMeasurementsForTracks(fov, range);
      }
      else // it is object measurement
      {
        MainForm.Debug("Invoking object measurements");
        WizardMeasureOperationForObjects measure = new WizardMeasureOperationForObjects();
        IJob job = controller.StartNestedJob(range.Count);
        try
        {
          // Each z,t in the range is measured in turn; AbortThrow lets the user cancel between
          // frames.
          for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
          {
            for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
            {
              operands["Z"] = z;
              operands["T"] = t;
              ObjectManager.Instance.Invoke(measure, operands);
              job.AbortThrow();
              job.Advance();
            }
          }
          ComputeSummaryStatsAsFieldMeasurements(fov, range);
        }
        finally
        {
          if (job != null)
          {
            job.Dispose();
          }
        }
      }
      // The fov is tagged with the primary mask's ID, or the tag is removed when the mask is not
      // found, so the tag always matches this recipe.
      Image primaryMask = ImagingUtility.GetMask(fov, config.PrimaryMaskChannelIndex, config.PrimaryMaskIndex);
      if (primaryMask != null)
      {
        fov.Tags["Primary Mask"] = primaryMask.ID;
      }
      else
      {
        if (fov.Tags.Contains("Primary Mask"))
        {
          fov.Tags.Remove("Primary Mask");
        }
      }
    }
    #endregion

    #region ByTime Measurements
    /// <summary>
    /// This function generates series of summary statistic measurements that are associated with
    /// original fov directly. These measurements are convenient ways to watch data that can be used
    /// as overview, or generated from the points measurements
    /// 
    /// Individua lsampel measurements are used to generate series
    /// SampleCount, Mean of SampleMeasurement, Total of SampleMeasurement
    /// SampleMeasurements have a typical measurement structure like those calculated from Scan applications
    /// 
    /// </summary>
    /// <param name="fov"></param>
    /// <param name="range"></param>
    /// <returns></returns>
    [Spec(2589), Spec(2590), Spec(2587)]
    public static bool ComputeSummaryStatsAsFieldMeasurements(Field fov, ZTRange range)
    {
      // These will record the value computed for the field measure for this T
      // Populate only up to the last found value
      Dictionary<string, double[]> measureValues = new Dictionary<string, double[]>();

      // Try to find a fyeild sample that we can use as example stat
      int fieldID = DataManager.Instance.AcquireSampleID(fov);
      string[] names = null;
      // This first pass only finds the measure names from the first z,t that has primary objects;
      // those names are then used for every frame.
      for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
      {
        for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
        {
          ISet<Feature> objects = fov.GetPrimaryObjects(z, t, false);
          if (objects.Count > 0)
          {
            int[] sampleIDs = DataManager.Instance.AcquireSampleIDs(objects);
            names = DataManager.Instance.GetAllMeasures(sampleIDs[0], false);
            foreach (Feature _feature in objects)
            {
              Feature feature = _feature;
              if (feature == null || feature.Tags["Mask"] == null) continue;
              object maskname = feature.Tags["Mask"]; // for debugging 
              break;
            }
            break;
          }
        }
      }
      // Expreiment to see if we need to perform this calculateion
      if (names == null || names.Length == 0)
      {
        return true;
      }

      // Iterate over all T ranges
      List<string> summaryStatNames = new List<string>();
      double notAvailable = double.NaN;
      int tindex = 0;
      for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
      {
        // Calcualte summary statistics for all z frame of this t
        for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval, tindex++)
        {
          ISet<Feature> objects = fov.GetPrimaryObjects(z, t, false);
          int[] sampleIDs = DataManager.Instance.AcquireSampleIDs(objects);

          double[] array = null;
          List<string> newlyCalculated = new List<string>();
          string name;

          #region Summarystat about count only
          name = "Count";
          if (!measureValues.TryGetValue(name, out array))
          {
            // Each series has range.Count slots filled with NaN first, so z,t pairs that are never
            // reached stay marked not available.
            array = new double[range.Count];
            for (int i = 0; i < range.Count; i++)
              array[i] = notAvailable;
            measureValues[name] = array;
            summaryStatNames.Add(name);
          }
          // Count is written even when there are no objects, so empty frames record 0 rather than
          // NaN.
          array[tindex] = (int)objects.Count;
          #endregion

          // Iterate over sample measures
          foreach (string measure in names)
          {
            #region Summary stat about mean of the value
            double[] values = DataManager.Instance.GetValues(measure, sampleIDs);
            Statistics values_stat = new Statistics(values, true);
            name = "Mean of " + measure;
            if (!measureValues.TryGetValue(name, out array))
            {
              array = new double[range.Count];
              for (int i = 0; i < range.Count; i++)
                array[i] = notAvailable;
              measureValues[name] = array;
              summaryStatNames.Add(name);
            }
            // When no values exist for a measure at this z,t the mean and total stay NaN instead
            // of 0.
            array[tindex] = values_stat.Count == 0 ? notAvailable : values_stat.Mean;
            #endregion

            #region Summary stat about sum of the value
            name = "Total of " + measure;
            if (!measureValues.TryGetValue(name, out array))
            {
              array = new double[range.Count];
              for (int i = 0; i < range.Count; i++)
                array[i] = notAvailable;
              measureValues[name] = array;
              summaryStatNames.Add(name);
            }
            array[tindex] = values_stat.Count == 0 ? notAvailable : values_stat.Sum;
            #endregion
          }
        }
      }

      // Update the series data
      bool update = DataManager.Instance.UpdateMostRecentMeasures;
      DataManager.Instance.UpdateMostRecentMeasures = false;
      foreach (string name in summaryStatNames)
      {
        double[] values = null;
        if (measureValues.TryGetValue(name, out values))
        {
          Measure info = DataManager.Instance.AddSeries(name, fieldID, range, values, true);
          info.ForFovs = true; // This is a Field measure
        }
      }
      DataManager.Instance.UpdateMostRecentMeasures = update;
      ObjectManager.Instance.Update(fov);

      // Update the most recent list of measures
      List<String> mostrecent = new List<string>(measureValues.Keys);
      mostrecent.AddRange(DataManager.Instance.MostRecentMeasures);
      DataManager.Instance.MostRecentMeasures = mostrecent;

      return true;
    }

    [Spec(2589), Spec(2590), Spec(2587)]
    public static bool ComputeSummaryStatsAsFieldMeasurementsForTracks(Field fov, ZTRange range)
    {
      // Returns true with nothing written when there are no tracks or no track measures, so
      // callers treat it as success.
      Feature[] tracks = fov.GetTrajectoriesArray();
      if (tracks == null || tracks.Length == 0)
      {
        return true;
      }
      ZTRange[] trackRanges = new ZTRange[tracks.Length];
      int[] trackSampleIDs = new int[tracks.Length];
      for (int i = 0; i < tracks.Length; i++)
      {
        trackRanges[i] = tracks[i].GetTrackRange();
        trackSampleIDs[i] = DataManager.Instance.GetSampleID(tracks[i]);
      }

      // These will record the value computed for the field measure for this T
      // Populate only up to the last found value
      Dictionary<string, double[]> measureValues = new Dictionary<string, double[]>();

      // Try to find a fyeild sample that we can use as example stat
      int fieldID = DataManager.Instance.AcquireSampleID(fov);
      string[] names = null;
      // find #1 measurements that we have a sample for
      for (int i = 0; i < tracks.Length; i++)
      {
        // might as well get this right now...
        names = DataManager.Instance.GetAllMeasures(tracks[i]);
        if ((null != names) && (0 < names.Length))
          break;
      }
      if ((null == names) || (0 == names.Length))
      {
        return true;
      }

      // From here on only the T part of the range is used; the Z span is kept separately in
      // fovRange.
      range = new ZTRange(range.T);
      // The series range spans frame 0 to the last applied frame, matching the arrays indexed by
      // absolute frame number.
      ZTRange fovRange = new ZTRange(range.Z.Min, 0, range.Z.Max, range.T.Max, 1, 1);

      string summaryStatNamesCount = string.Empty;
      foreach (string measure in names)
      {
        // Only per-frame series measures that are not already field measures are summarized, so
        // summary series are not summarized again.
        if ((false == DataManager.Instance.IsSeries(measure)) || DataManager.Instance.IsFieldMeasure(measure))
        {
          continue;
        }
        {
          // Arrays are sized by the last frame number plus one and indexed by absolute frame, so
          // frames before range.T.Min stay at their initial values and are still written out.
          double[] counts = new double[range.T.Max + 1];
          double[] totals = new double[range.T.Max + 1];
          // Means start as NaN but every slot is overwritten below, so a frame with no
          // contributing track gets 0, not NaN.
          double[] means = new double[range.T.Max + 1];
          for (int i = 0; i < (range.T.Max + 1); ++i)
          {
            counts[i] = 0;
            totals[i] = 0;
            means[i] = double.NaN;
          }

          for (int iTrack = 0; iTrack < tracks.Length; ++iTrack)
          {
            // get trajectory total / count
            double[] trajArr = DataManager.Instance.GetSeries(measure, trackSampleIDs[iTrack]);
            // Tracks whose series is missing or shorter than their frame count are skipped
            // entirely rather than partly added.
            if ((null != trajArr) && (trajArr.Length >= trackRanges[iTrack].T.Count))
            {
              // The track's series is indexed from its own first frame, so frame i maps to
              // trajArr[i - track start]; e.g. a track starting at frame 5 stores frame 7 at index
              // 2. The loop stops at the earlier of the track end and the apply range end.
              for (int i = trackRanges[iTrack].T.Min; (i <= range.T.Max) && (i <= trackRanges[iTrack].T.Max); ++i)
              {
                if (i - trackRanges[iTrack].T.Min < trajArr.Length)
                {
                  totals[i] += trajArr[i - trackRanges[iTrack].T.Min];
                  counts[i]++;
                }
              }
            }
          }

          for (int i = 0; i < (range.T.Max + 1); ++i)
          {
            // Mean per frame is the total divided by the number of tracks that had a value there;
            // e.g. totals 12 from 3 tracks gives 4. A frame with zero tracks yields 0.
            means[i] = (0 == counts[i]) ? 0 : (totals[i] / counts[i]);
          }

          DataManager.Instance.AddSeries("Mean of " + measure, fieldID, fovRange, means, true).ForFovs = true;
          DataManager.Instance.AddSeries("Total of " + measure, fieldID, fovRange, totals, true).ForFovs = true;
        }
      }
      return true;
    }
    #endregion

    #region IRecipe Members

    /// <summary>
    /// Saves the recipe 
    /// </summary>
    public override string ToExportString()
    {
      StringBuilder sb = new StringBuilder();

      sb.Append(base.ToExportString());
      if (this.config == null)
        return sb.ToString();

      // Field recipes export -1 and N/A for channel and mask since they have no primary mask.
      sb.Append(this.config.IsFieldMeasurement ? "Field" : "Object");
      sb.AppendLine(DELIMITER + COMMENT_CHAR + "Measurement type");
      if (this.config.IsFieldMeasurement)
      {
        sb.Append("-1" + DELIMITER + "N/A"); //No channnel
        sb.AppendLine(DELIMITER + COMMENT_CHAR + "Primary channel");
        sb.Append("-1" + DELIMITER + "N/A"); //No mask
        sb.AppendLine(DELIMITER + COMMENT_CHAR + "Primary mask");
      }
      else
      {
        sb.Append(config.PrimaryMaskChannelIndex.ToString());
        sb.Append(DELIMITER + (string.IsNullOrEmpty(config.PrimaryMaskChannelName) ? "N/A" : config.PrimaryMaskChannelName));
        sb.AppendLine(DELIMITER + COMMENT_CHAR + "Primary channel");
        sb.Append(config.PrimaryMaskIndex.ToString());
        sb.Append(DELIMITER + (string.IsNullOrEmpty(config.PrimaryMaskName) ? "N/A" : config.PrimaryMaskName));
        sb.AppendLine(DELIMITER + COMMENT_CHAR + "Primary mask");
      }

      sb.Append(config.Categories.Count.ToString());
      sb.AppendLine(DELIMITER + COMMENT_CHAR + "Number of measurement groups");
      int groupCntr = 0;
      foreach (WizardMeasurementCategory group in config.Categories)
      {
        groupCntr++;
        sb.AppendLine();
        sb.AppendLine(COMMENT_CHAR + "Group " + groupCntr);

        // This is a container holding multiple header names
        sb.Append(group.ToExportString());
      }

      // output advanced settings -- updated for version 5.3
      if (config.DerivedMeasurements != null && config.DerivedMeasurements.Count > 0)
      {
        sb.AppendLine();
        sb.AppendLine("Advanced");
        sb.AppendLine(config.DerivedMeasurements.Count.ToString());
        foreach (WizardDerivedMeasurement derivedMer in config.DerivedMeasurements)
          sb.Append(derivedMer.ToExportString());
      }

      return sb.ToString();
    }

    #endregion

    #region IRevertible implementation

    public bool CanRevert
    {
      get { return false; }
    }

    public bool TakeSnapshot(object data)
    {
      if (data is WizardMeasurementRecipe)
      {
        // The snapshot is a clone, so later edits to the recipe do not change it.
        snapshot = ((WizardMeasurementRecipe)data).Clone() as WizardMeasurementRecipe;

        return true;
      }
      return false;
    }

    public bool RestoreSnapshot()
    {
      // Fails with false when no snapshot was taken, since snapshot is null then.
      try
      {

        // Shallow compy of data
        this.name = snapshot.Name;

        // deep copy roi settings
        this.roiSettings = new Hashtable();
        foreach (DictionaryEntry entry in snapshot.roiSettings)
          this.roiSettings[entry.Key as string] = (entry.Value as FeatureOverlaySettings).Clone() as FeatureOverlaySettings;

        // deep copy the measurement config
        this.config = snapshot.config.Clone() as WizardMeasurementConfig;
        this.config.UpdateParentProprogate(snapshot);
        this.saveFOVWithRecipe = snapshot.saveFOVWithRecipe;
        this.fov = snapshot.fov;
        this.featureCalculated = snapshot.featureCalculated;
        this.needToApplyRecipe = snapshot.needToApplyRecipe;
        this.isWizardRecipe = snapshot.WizardCreatedRecipe;
        this.isUpdatable = snapshot.IsUpdateable;
        this.annotation = snapshot.CustomAnnotation;

        // A snapshot can be restored only once; it is cleared after use.
        this.snapshot = null;
      }
      catch
      {
        return false;
      }
      return true;
    }

    #endregion

    #region Private helpers
    private void InvariantCheck()
    {
    }
    #endregion
    #region IUpdatableRecipe Members
    public bool UpdateFromScratch
    {
      get
      {
        return false;
      }
      set
      {
      }
    }
    public void ClearDataIfRequired()
    {
    }
    #endregion
  }
}
