/*
 * Holds the display state for a set of imaging fields: the fields themselves, a per-field
 * intensity map set and lineage record, view mode, image substitution, and tracking, mask and
 * volume sub-models. A frame cursor supplied through Guide gives the current Z, T, C and M. These
 * drive the active field, the active channel mask and the effective channel image. PopulateFields
 * rebuilds the field list, intensity maps and lineage arrays together so that one index addresses
 * the same field in all three. The mapping methods accept either a field index or a Field, and the
 * Field overloads resolve it with IndexOf and delegate. Sub-model changes and selection requests
 * are passed on to subscribers as this class's own events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
namespace DravoNia.Imaging {
  public delegate void DisplayModelChangedHandler      ( DisplayModel model );
  public delegate void DisplayModelIntensityMappingChangedHandler ( DisplayModel model, int fov, int chan );
  /// <summary>
  /// totalSelection is the model's live selection table, not a snapshot, so it changes on the next
  /// PushDataSelection.
  /// </summary>
  public delegate void DisplayModelSelectionChangedHandler(Hashtable totalSelection, int[] added, int[] removed);
  public delegate void DisplayModelAddSelectedSampleIDHandler(bool clearSampleIDs,int[] sampleIDsToSelect);
  public delegate void TrackPointSelectionChangedHandler(bool clearSampleIDs, int[] sampleIDsToSelect, int timeframe, TrackEditSource source);
  /// <summary>
  /// Takes part in frame syncing through Sync, which compares the guide's C and M with the values
  /// seen on the previous call.
  /// </summary>
  public class DisplayModel : IFrameSynced {
    public event DisplayModelChangedHandler   FieldsChanged;
    public event DisplayModelChangedHandler   ImageSubstitutionChanged;
    #region LocalChanges
    /// <summary>
    /// Raised both when the mask sub-model changes and when Sync sees the channel or field index
    /// move.
    /// </summary>
    public event DisplayModelChangedHandler   MaskDisplayModelChanged;
    public event DisplayModelChangedHandler   VolumeDisplayModelChanged;
    #endregion
    public event EventHandler                 EqEnabledChanged;
    public event DisplayModelIntensityMappingChangedHandler EqChanged;
    public event DisplayModelChangedHandler   ShowFeaturesChanged;
    public event DisplayModelChangedHandler   TrackModelParameterChanged;
    public event DisplayModelSelectionChangedHandler ObjectSelectionChanged;
    public event VolumeHotkeyHandler               VolumeHotkeyPressed;
    public event DisplayModelAddSelectedSampleIDHandler SetSampleIDHandler;
    public event TrackPointSelectionChangedHandler TrackPointSelectionChanged;
    public const string BLANK_KEY = "BLANK";
    /// <summary>
    /// fields, eq and fovLineages are parallel: entry i of each belongs to the same field, and
    /// PopulateFields keeps their lengths equal.
    /// </summary>
    List<Field>               fields = new List<Field>();
    bool                      eqEnabled;
    /// <summary>
    /// Null after ClearFields until PopulateFields assigns new arrays, which is why every mapping
    /// accessor checks it for null.
    /// </summary>
    FieldIntensityMap[]       eq;
    float                     zoom = 1.0f;
    ViewMode                      viewMode;
    IFrameCursor                  guide;
    /// <summary>
    /// C and M recorded by the previous Sync; both start at 0.
    /// </summary>
    int                           oldChanIdx;
    int                           oldMIdx;
    /// <summary>
    /// A null Key means no substitution; BLANK_KEY blanks the image; any other key names a tagged
    /// image to show instead of the channel.
    /// </summary>
    KeyValuePair<string, ChannelMaskPair>    sub;
    TrackingDisplayModel      trackModel      = new TrackingDisplayModel();
    MaskDisplayModel             maskModel;
    VolumeDisplayModel             volumeModel;
    bool                          showFeatures;
    bool showSelected;
	/// <summary>
	/// Keyed and valued by sample ID, so ContainsKey tests membership.
	/// </summary>
	Hashtable currentlySelectedSampleIDs = new Hashtable();

    FieldLineageInfo[] fovLineages;

    public DisplayModel() {
      // The sub-model's argument is ignored; subscribers receive this DisplayModel instead.
      trackModel.ModelChanged += a => {
                                  if ( TrackModelParameterChanged != null )
                                    TrackModelParameterChanged( this );};

      maskModel = new MaskDisplayModel( this );
      maskModel.ModelChanged  += a => PushMaskChanges();

      volumeModel = new VolumeDisplayModel();
      volumeModel.ModelChanged  += a => {
                                    if ( VolumeDisplayModelChanged != null )
                                      VolumeDisplayModelChanged( this );};
    }
    /// <summary>
    /// Chaining to the parameterless constructor wires the sub-model handlers before PopulateFields
    /// raises FieldsChanged.
    /// </summary>
    public DisplayModel( FieldList list ) : this() {
      PopulateFields( list.Fields );
    }

    /// <summary>
    /// A field already held keeps its existing intensity maps and lineage record, matched with
    /// IndexOf; an unseen field gets fresh ones, and null entries are skipped. A field listed twice
    /// gets two entries, but the Field overloads only ever reach the first.
    /// </summary>
    public void PopulateFields( IEnumerable<Field> list ) {
      var newFields      = new List<Field>();
      var newEqs         = new List<FieldIntensityMap>();
      var newLineages    = new List<FieldLineageInfo>();
      foreach ( var field in list ) {
        if ( field == null ) continue;
        var idx    = fields.IndexOf( field );
        if ( idx >= 0 ) {
          newFields.Add( fields[idx] );
          newEqs.Add( eq[idx] );
          newLineages.Add( fovLineages[idx] );
        }
        else {
          newFields.Add( field );
          newEqs.Add( new FieldIntensityMap() );
          newLineages.Add( new FieldLineageInfo( field ) );
        }
      }
      // Runs only after the reused entries are copied out, because it empties fields and nulls eq
      // and fovLineages. It may first write the old mappings to image tags.
      ClearFields();
      fields     = newFields;
      eq         = newEqs.ToArray();
      fovLineages = newLineages.ToArray();
      if ( FieldsChanged != null )
        FieldsChanged( this );
    }

    /// <summary>
    /// Returns a copy, so adding to or removing from it does not change the model.
    /// </summary>
    public List<Field> Fields { get { return new List<Field>(fields);} }

    /// <summary>
    /// M is clamped into range, so with 3 fields M = 5 selects index 2, and M = -1 (no guide)
    /// selects index 0.
    /// </summary>
    public Field ActiveFov {
      get {
        if ( fields.Count == 0 ) return null;
        return fields[MathUtil.Clamp(M,0,fields.Count-1)];
      }
    }

    [Browsable(false)]
    public ChannelMaskPair ActiveChannelMask {
      get {
        var c     = C;
        List<ChannelMaskPair> List;
        if ( maskModel.LayersOn ) {
          List     = maskModel.Layers;
          for ( var ii = List.Count-1; ii >= 0; ii-- )
            if ( List[ii].Channel == c )
              return List[ii];
          return null;
        }
        List               = maskModel.Overrides;
        if ( c < 0 && List.Count > 0 )
          return List[List.Count-1];
        if ( c <= List.Count-1 && List.Count != 0 )
          return List[c];
        return null;
      }
    }

    /// <summary>
    /// Raises EqEnabledChanged only on a real change, so setting the same value is silent.
    /// </summary>
    [Spec(SpecTag.R73)] public bool  EqEnabled             { [DebuggerStepThrough] get { return eqEnabled; }
                                                             set {
                                                               if ( eqEnabled == value )
                                                                 return;
                                                              eqEnabled         = value;
                                                              OnEqEnabledChanged();} }
    /// <summary>
    /// Assigning a new guide raises no event; Z, T, C and M read through it and fall back to -1
    /// while it is null.
    /// </summary>
    public IFrameCursor            Guide                   { [DebuggerStepThrough] get { return guide; }
                                                             set {
                                                               if ( guide == value )
                                                                 return;
                                                                guide           = value;
                                                               }}
    public event DisplayModelChangedHandler   ViewModeChanged;
    public ViewMode                      ViewMode         { get { return viewMode; }
                                                            set { if ( viewMode != value ) SetViewMode( value ); } }

    public TrackingDisplayModel       TrackModel           { get { return trackModel; } }
    public MaskDisplayModel             MaskModel            { get { return maskModel; } }
    public VolumeDisplayModel             VolumeModel            { get { return volumeModel; } }
    /// <summary>
    /// Raises ImageSubstitutionChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public KeyValuePair<string, ChannelMaskPair>    ImageSubstitution    { get { return sub; }
                                                            set { sub = value;
                                                                  if ( ImageSubstitutionChanged != null )
                                                                    ImageSubstitutionChanged( this ); } }
    public int                     Z                     { get { return guide == null ? -1 : guide.Z; } }
    public int                     T                     { get { return guide == null ? -1 : guide.T; } }
    public int                     C                     { get { return guide == null ? -1 : guide.C; } }
    public int                     M                     { get { return guide == null ? -1 : guide.M; } }
    public bool                   ShowFeatures           { get { return showFeatures; }
                                                            set { if ( showFeatures != value ) {
                                                                    showFeatures  = value;
                                                                    if ( ShowFeaturesChanged != null )
                                                                      ShowFeaturesChanged( this ); }}}

    /// <summary>
    /// Changes to ShowSelected are reported through ShowFeaturesChanged; there is no separate event
    /// for it.
    /// </summary>
    public bool                   ShowSelected           { get { return showSelected; }
                                                            set { if ( showSelected != value ) {
                                                                    showSelected  = value;
                                                                    if ( ShowFeaturesChanged != null )
                                                                      ShowFeaturesChanged( this ); }}}

    /// <summary>
    /// Sets the mode and raises ViewModeChanged without comparing; the ViewMode property setter is
    /// the path that skips equal values.
    /// </summary>
    public void SetViewMode( ViewMode newMode ) {
      viewMode        = newMode;
      if ( ViewModeChanged != null )
        ViewModeChanged( this );
    }

    /// <summary>
    /// Dereferences guide, so a guide must be set before Sync is called. The event fires when
    /// either C or M differs from the previous call, and then both are recorded.
    /// </summary>
    public void Sync( FrameDims dims, SeekContext context ) {
      if ( oldChanIdx != guide.C || oldMIdx != guide.M )
        if ( MaskDisplayModelChanged != null )
          MaskDisplayModelChanged( this );
      oldChanIdx     = guide.C;
      oldMIdx        = guide.M;
    }

    public Image                   GetEffectiveChannel() { bool dummy; return GetEffectiveChannel( ActiveFov, C, out dummy ); }
    /// <summary>
    /// Checks in order: a null field gives null. A substitution with both key and value set returns
    /// either nothing with blank = true for BLANK_KEY, or the image tagged under that key on the
    /// substitution's own channel and mask, ignoring c. Only without a substitution is channel c
    /// returned, and an out-of-range c gives null.
    /// </summary>
    public Image                   GetEffectiveChannel( Field fov, int c, out bool blank ) {
      blank          = false;
      if ( fov == null )
        return null;
      else if ( ImageSubstitution.Key != null && ImageSubstitution.Value != null )
        if ( ImageSubstitution.Key == BLANK_KEY ) {
          blank      = true; return null; } else {
          var img    = ImagingUtility.GetChannelMaskTagObject( fov, ImageSubstitution.Value.Channel, ImageSubstitution.Value.Mask, ImageSubstitution.Key ) as Image;
          return img; } if ( c < 0 || c >= fov.Channels.Count )
        return null;
      else
        return fov.Channels[c];
    }
    /// <summary>
    /// For a blank substitution the size comes from the real channel C. When C is out of range,
    /// including -1 with no guide, the field's extent counts are used. Otherwise an image without
    /// data gives Size3.Empty.
    /// </summary>
    public Size3                  GetEffectiveChannelSize() {
      var blank      = true;
      var img        = GetEffectiveChannel( ActiveFov, C, out blank );
      if ( ActiveFov == null )
        return Size3.Empty;
      if ( blank && C >= 0 && C < ActiveFov.Channels.Count )
        img          = ActiveFov.Channels[C];
      if ( C < 0 || C >= ActiveFov.Channels.Count )
        return new Size3( ActiveFov.Extent.GetWidthCount(), ActiveFov.Extent.GetHeightCount(), ActiveFov.Extent.GetDepthCount() );
      var rv         = img == null ? Size3.Empty : new Size3( img.Width, img.Height, img.Extent.GetDepthCount() );
      return rv;
    }

    /// <summary>
    /// Mappings are written back to image tags only when fewer than 32 fields are held; with more
    /// they are dropped without saving.
    /// </summary>
    void ClearFields() {
      if ( fields.Count < 32 ) SaveMappings();
      fields.Clear();
      eq               = null;
      fovLineages = null;
    }

    /// <summary>
    /// Needs eq still populated, so it must run before ClearFields nulls it. It reads each mapping
    /// with ignoreEnabled so stored maps are saved even while equalization is off, and a null
    /// mapping is written as null.
    /// </summary>
    public void SaveMappings() {
      for ( var ii = 0; ii < fields.Count; ii++ ) {
        var fov = fields[ii];
        if ( fov == null )
          continue;
        for ( var jj = 0; jj < fov.Channels.Count; jj++ ) {
          var img = ImagingUtility.GetChannel( fov, jj );
          if ( img != null )
            img.Tags["PreviewMapping"] = GetMapping( ii, jj, true );
        }
        fov.Tags["PreviewMappingOn"] = EqEnabled;
      }
    }

    /// <summary>
    /// Ignores EqEnabled. When no map exists, it builds one from the channel image's Bpp; with no
    /// image it rounds BasePrecision bits up to bytes, so 12 bits gives (12 + 7) / 8 = 2.
    /// GetDeviceMax may replace the -1 max through the ref argument. The new map is stored through
    /// SetMapping, which raises EqChanged.
    /// </summary>
    public IntensityMap            GetMappingOrInit( int fov, int chan) {
      if ( eq == null || fov < 0 || fov >= eq.Length )
        return null;
      var map        = eq[fov].GetMapping( chan );
      if ( map == null ) {
        var     img    = ImagingUtility.GetChannel( fields[fov], chan );
        var     bpp    = img == null ? (fields[fov].BasePrecision+7)/8 : img.Bpp;
        var max    = -1;
        ImagingUtility.GetDeviceMax( img, ref max );
        map        = new IntensityMap( bpp, max );
        SetMapping( fov, chan, map );}
      return map;
    }
    /// <summary>
    /// Returns null while equalization is disabled unless ignoreEnabled is set.
    /// </summary>
    public IntensityMap            GetMapping( int fov, int chan, bool ignoreEnabled = false ) {
      return eq == null || fov < 0 || fov >= eq.Length || (!ignoreEnabled && !eqEnabled) ? null : eq[fov].GetMapping( chan ); }
    public IntensityMap[]          GetMappings( int fov, bool ignoreEnabled = false ) {
      return eq == null || fov < 0 || fov >= eq.Length || (!ignoreEnabled && !eqEnabled) ? null : eq[fov].GetMappings(); }

    /// <summary>
    /// Reports the change with chan -1 rather than the channel that was touched.
    /// </summary>
    public void                    InsertMapping( int fov, int chan, IntensityMap map ) {
      if ( eq == null || fov < 0 || fov >= eq.Length) return;
      eq[fov].InsertMapping(chan, map); 
      OnMappingChanged( fov, -1 );}
    public void                    RemoveMapping( int fov, int chan ) {
      if ( eq == null || fov < 0 || fov >= eq.Length )
        return;
      eq[fov].RemoveMapping(chan);
      OnMappingChanged( fov, -1 );}

    /// <summary>
    /// The return value only says whether map was non-null; forceOn turns equalization on after
    /// EqChanged has fired.
    /// </summary>
    public bool                    SetMapping( int fov, int chan, IntensityMap map, bool forceOn = false ) {
      if ( eq == null || fov < 0 || fov >= eq.Length )
        return false;
      eq[fov].SetMapping(chan, map);
      OnMappingChanged( fov, chan );
      if ( forceOn )
        EqEnabled  = true;
      return map != null; }
    /// <summary>
    /// The first position gets the passed instance and later ones get clones, so fields do not
    /// share one map. For fovs {2, 5}, eq[2] gets map and eq[5] gets map.Clone(). Positions are
    /// counted even when out of range and skipped, so fovs {-1, 5} still gives eq[5] a clone.
    /// </summary>
    public bool                    SetMapping( int[] fovs, int chan, IntensityMap map, bool forceOn = false ) {
      if ( eq == null || fovs == null )
        return false;
      for ( var ii = 0; ii < fovs.Length; ii++ )
        if ( fovs[ii] >= 0 && fovs[ii] < eq.Length )
          eq[fovs[ii]].SetMapping(chan, map != null && ii > 0 ? map.Clone() : map);
      OnMappingChanged( -1, chan );
      if ( forceOn )
        EqEnabled  = true;
      return map != null; }
    public bool                    SetMappings( int fov, IntensityMap[] chanMaps, bool forceOn = false ) {
      return SetMappings( new[] { fov }, chanMaps, forceOn ); }
    /// <summary>
    /// The channel index is the position in chanMaps, and null entries clear that channel. The
    /// result is true if any non-null map reached a valid field, and EqChanged fires even when none
    /// did.
    /// </summary>
    public bool                    SetMappings( int[] fovs, IntensityMap[] chanMaps, bool forceOn = false ) {
      if ( eq == null || fovs == null || chanMaps == null )
        return false;
      var     rv     = false;
      for ( var ii = 0; ii < fovs.Length; ii++ )
        if ( fovs[ii] >= 0 && fovs[ii] < eq.Length ) {
          for ( var jj = 0; jj < chanMaps.Length; jj++ ) {
            eq[fovs[ii]].SetMapping( jj, chanMaps[jj] != null && ii > 0 ? chanMaps[jj].Clone() : chanMaps[jj] );
            rv |= chanMaps[jj] != null;}}
      OnMappingChanged( -1, -1 );
      if ( forceOn )
        EqEnabled  = true;
      return rv;
    }

    /// <summary>
    /// Called with no arguments, fovs is empty: nothing is cleared but EqChanged still fires.
    /// </summary>
    public void ClearMappings( params int[] fovs ) {
      if ( eq == null )
        return;
      for ( var ii = 0; ii < fovs.Length; ii++ )
        if ( fovs[ii] >= 0 && fovs[ii] < eq.Length )
          eq[fovs[ii]].ClearMappings();
      OnMappingChanged( -1, -1 );
    }

    /// <summary>
    /// Edits the map in place, then stores it again so EqChanged fires. When the map had to be
    /// created, GetMappingOrInit has already raised one EqChanged. For an invalid field index, edit
    /// is never invoked and null is returned.
    /// </summary>
    public IntensityMap            EditMapping( int fov, int chan, Action<IntensityMap> edit ) {
      var map    = GetMappingOrInit( fov, chan );
      if ( map != null ) {
        edit.Invoke( map );
        SetMapping( fov, chan, map );}
      return map;
    }

    /// <summary>
    /// A field not in the list gives IndexOf -1, which the index overloads reject.
    /// </summary>
    public IntensityMap GetMappingOrInit( Field fov, int chan ) {
      if ( fields == null )
        return null;
      return GetMappingOrInit( fields.IndexOf( fov), chan );}
    public IntensityMap            GetMapping( Field fov, int chan, bool ignoreEnabled = false ) {
      if ( fields == null )
        return null;
      return GetMapping( fields.IndexOf( fov), chan, ignoreEnabled );}
    public IntensityMap[]          GetMappings( Field fov, bool ignoreEnabled = false ) {
      if ( fields == null )
        return null;
      return GetMappings( fields.IndexOf( fov), ignoreEnabled );}
    public void                    InsertMapping( Field fov, int chan, IntensityMap map ) {
      if ( fields == null )
        return;
      InsertMapping( fields.IndexOf( fov), chan, map );}
    public void                    RemoveMapping( Field fov, int chan ) {
      if ( fields == null )
        return;
      RemoveMapping( fields.IndexOf( fov), chan );}
    public bool                    SetMapping( Field fov, int chan, IntensityMap map, bool forceOn = false ) {
      return fields != null && SetMapping( fields.IndexOf( fov), chan, map, forceOn ); }
    public bool                    SetMappings( Field fov, IntensityMap[] chanMaps, bool forceOn = false ) {
      if ( fields == null )
        return false;
      var fovIdx     = fields.IndexOf( fov);
      return SetMappings( new[] { fovIdx }, chanMaps, forceOn ); }
    public void                    ClearMappings( Field fov ) {
      if ( fields == null )
        return;
      var indexOf = fields.IndexOf( fov);
      ClearMappings( new[] { indexOf } ); }

    void OnMappingChanged( int fov, int chan ) {
      if ( EqChanged != null )
        EqChanged( this, fov, chan ); }
    void OnEqEnabledChanged() {
      if ( EqEnabledChanged != null )
        EqEnabledChanged( this, EventArgs.Empty ); }
        
    public FieldLineageInfo GetLineageInfo( Field fov ) {
      if ( fields == null )
        return null;
      var fovIdx = fields.IndexOf(fov);
      if ( fovLineages != null && fovIdx >= 0 && fovIdx < fovLineages.Length )
        return fovLineages[fovIdx];
      return null;
    }

    /// <summary>
    /// Additions are applied before removals, so an ID in both arrays ends up unselected. With {1,
    /// 2} selected, added {2, 3} and removed {1} leave {2, 3}, and subscribers still receive the
    /// original arrays. Both arrays must be non-null.
    /// </summary>
    public void                    PushDataSelection( int[] added, int[] removed ) {
      for ( var ii = 0; ii < added.Length; ii++ )
      {
        if ( !currentlySelectedSampleIDs.ContainsKey(added[ii]) )
        {
           currentlySelectedSampleIDs.Add(added[ii], added[ii]);
        }


      }
      for ( var ii = 0; ii < removed.Length; ii++ )
      {
        if ( currentlySelectedSampleIDs.ContainsKey(removed[ii]) )
        {
           currentlySelectedSampleIDs.Remove(removed[ii]);
        }
      }
      if ( ObjectSelectionChanged != null )
        ObjectSelectionChanged( currentlySelectedSampleIDs, added, removed );
    }

    void PushMaskChanges() {
      if ( MaskDisplayModelChanged != null )
        MaskDisplayModelChanged( this );
    }

    /// <summary>
    /// Only forwards the request; currentlySelectedSampleIDs is left unchanged.
    /// AddSelectedMaskSampleID raises the same event with the same arguments.
    /// </summary>
    public void AddSelectedTrackSampleID( bool clearSampleIDs, int[] sampleIDsToSelect ) {
      if ( SetSampleIDHandler != null )
        SetSampleIDHandler( clearSampleIDs, sampleIDsToSelect );
    }


    /// <summary>
    /// A timeframe of -1 is dropped without raising any event.
    /// </summary>
    public void AddSelectedTrackTimeframes(bool clearSampleIDs, int[] sampleIDToSelect, int timeframe, TrackEditSource source) {
      if ( timeframe == -1 ) return;
      if ( TrackPointSelectionChanged != null ) TrackPointSelectionChanged( clearSampleIDs, sampleIDToSelect, timeframe, source);
    }

    public void AddSelectedMaskSampleID( bool clearSampleIDs,int[] sampleIDsToSelect) {
      if ( SetSampleIDHandler != null )
        SetSampleIDHandler( clearSampleIDs, sampleIDsToSelect );
    }
    /// <summary>
    /// Forwards the key to VolumeHotkeyPressed subscribers; nothing is raised when there are none.
    /// </summary>
    public void PushVolumeHotkeyPressed( SharedHotkeys key) {
      if ( VolumeHotkeyPressed != null )
        VolumeHotkeyPressed( key);
    }
  }
}
