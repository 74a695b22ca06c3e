/*
 * Builds and refreshes the viewer's measurement grids from a list of FOVs and subsets. resetFrom
 * collects and orders the measure names. fill then clears the per-FOV state and, for each FOV,
 * adds a summary row plus object, track, contact, confocal and lineage tabs; it then adds the
 * subsets and rebuilds the recipe parameters grid. Populate, Reconfigure, ConfigureFrom and Refill
 * are entry points that decide whether measures are collected again before filling. The fovs and
 * sets lists, the grids and inits lists, the measure lists and the tab control are shared state,
 * and TrimTabs keeps the tab pages in step with the grids count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Imaging.History;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
  /// <summary>
  /// ExperimentDataViewer class that inherits from UserControl 
  /// </summary>
	public sealed partial class ExpDataViewer : UserControl , IFrameSynced, IGVControl 
	{
    #region CreateGrids

    /// <summary>
    /// Detaches every handler this viewer attached to the grid, so a discarded grid no longer calls
    /// back into the viewer.
    /// </summary>
    internal void UnhookGrid(GridControl grid)
    {
      if (grid == null) return;
      grid.GotFocus -= HandleFocusGain;
      grid.LostFocus -= HandleFocusLoss;
      grid.CellClick -= HandleCellClick;
      grid.MouseDown -= HandleGridMouseDown;
      grid.CellMouseHoverEnter -= HandleGridMouseMove;
      grid.CurrentCellActivating -= HandleCurrentCellActivating;
      grid.SelectionChanging -= HandleSelectionChanging;
      grid.SelectionChanged -= HandleFeatureGridSelectionChanged;
      grid.ResizingColumns -= HandleResizingColumns;
      grid.ResizingRows -= HandleResizingRows;
      grid.Paint -= HandleGridPaint;
      grid.Layout -= HandleLayout;
      grid.LeftColChanged -= HandleLeftColChanged;
      grid.KeyDown -= HandleKeyPress;
      // A grid with more than two child controls carries a third child grid, which is disposed
      // along with the stats QueryCellInfo handler on the parent.
      if (grid.Controls.Count > 2)
      {
        var superGridControl = grid.Controls[2] as GridControl;
        grid.QueryCellInfo -= HandleStatsQueryCellInfo;
        superGridControl.Dispose();
      }
    }

    void UnhookGrids()
    {
      // The loop stops at Count - 1, so the last entry of grids is never unhooked here; clear also
      // keeps that entry.
      for (int i = 0; i < grids.Count - 1; i++)
        if (grids[i] != null) grids[i].UnhookGrid();
    }

    internal void Populate(IList<Field> inputFovs)
    {
      // Uses every Subset known to the ObjectManager, sorted with ModelComparer.Default, and
      // always resets columns.
      Subset[] subsets = (Subset[]) ObjectManager.Instance.GetObjects(typeof (Subset));
      Array.Sort(subsets, ModelComparer.Default);

      Populate(inputFovs, subsets, true);
    }

    /// <summary>
    /// 
    /// Populates the view according the resetCols bool flag resetFrom/fill and resets the tabs for the current view
    /// 
    /// </summary>
    public void Populate(IList<Field> inputFovs, IList<Subset> inputSets, bool resetCols)
    {
      // A null subset list becomes an empty array on the reset path. On the fill path null is
      // passed through, and fill only skips adding subsets.
      if (resetCols) resetFrom(inputFovs, inputSets ?? new Subset[0]);
			else fill(inputFovs, inputSets);
    }

    /// <summary>
    /// Reconfigure
    /// </summary>
    public void Reconfigure()
    {
      // for collapsible
			if (!Visible) return;
      // Rebuilds from the viewer's own fovs and sets; fill copies them before clearing, because
      // they are the same instances.
      resetFrom(fovs, sets);
    }

    public void Refill()
    {
      fill(fovs, sets);
    }

    public void Clear()
    {
      // Clearing inside BeginUpdate/EndUpdate of the hosting RecognitionFrame batches the repaint;
      // when the viewer is not hosted by one, FormsUtil.Refresh repaints it instead.
      var form = FindForm() as RecognitionFrame;
      if (form != null) form.BeginUpdate();

      this.SuspendLayout();
      clear();
      tabControl.Refresh();

      this.ResumeLayout();

      if (form != null) form.EndUpdate(true);
      else FormsUtil.Refresh(this);
    }

    void clear(bool includeTabs = true)
    {
      // Unhooking runs before RemoveRange so the removed grids lose their handlers first.
      if (grids.Count > 0)
			{
				UnhookGrids();
				// Removes everything except the first and last entries. With 5 grids, indices 1 to
				// 3 go and indices 0 and 4 stay; with 1 or 2 grids, Math.Max makes the count 0 and
				// nothing is removed.
				grids.RemoveRange(1, Math.Max(grids.Count - 2, 0));
				inits.RemoveRange(1, Math.Max(inits.Count - 2, 0));
      }

			summarySrc.Reinit();

      if (includeTabs) TrimTabs();

			fovs.Clear();
			sets.Clear();
			xsets.Clear();
      subs.Clear();
		}

    private void TrimTabs()
    {
      // Moves the active page back to 0 before pages are removed, so it does not point past the
      // remaining grids.
      if (tabControl.ActivePageIndex >= grids.Count) tabControl.ActivePageIndex = 0;
            
      // Raised while pages are removed and reset in finally, so tab-change handling can tell
      // removals from user changes, even if removal throws.
      ignoreTabChange = true;
      try
      {
        // The pages are copied first so each removed page can still be disposed after RemoveAt
        // detaches it from the collection.
        var tabs = new TabBarPage[tabControl.TabBarPages.Count];
        tabControl.TabBarPages.CopyTo(tabs, 0);
        tabControl.SuspendLayout();
        // Walks downward from the last page to index grids.Count - 1, so each removal leaves lower
        // indices unchanged. With 6 pages and 2 grids, pages 5 to 1 go, except paramsPage.
        for (int i = tabs.Length - 1; i >= grids.Count - 1; i--)
          if (tabControl.TabBarPages[i]!=paramsPage) { 
            tabControl.TabBarPages.RemoveAt(i); 
            tabs[i].Dispose();
          }
        tabControl.ResumeLayout(true);
      }
      finally { ignoreTabChange = false; }
    }


    /// <summary>
    /// ConfigureFrom
    /// </summary>
    /// <param name="inputFovs">A list of FOVs</param>
    /// <returns>int.</returns>
    public int ConfigureFrom(IList<Field> inputFovs)
    {
      // With null subsets, resetFrom refills from the viewer's current fovs and sets; inputFovs is
      // only used to discover measure names.
      return resetFrom(inputFovs, null);
    }
    
    /// <summary>
    /// resetFrom Implementation
    /// </summary>
    /// <param name="inputFovs">A list of FOVs</param>
    /// <param name="inputSets">input sets</param>
    /// <returns>int.</returns>
    int resetFrom(IList<Field> inputFovs, IList<Subset> inputSets)
    {
      // All six measure lists are emptied because FindMeasures only appends to them.
      FieldMeasures.Clear();
      ObjMeasures.Clear();
      TrackMeasures.Clear();
      ContactObjMeasures.Clear();
      ContactTrackMeasures.Clear();
      ConfocalObjMeasures.Clear();

      FindMeasures(inputFovs); //gets the measure names from the inputFovs list
      #region DANGER !!!!
      // For each FOV tagged with an "Applied Label Templates" Hashtable, object measures starting
      // with any template key move to the front, and both groups keep their sorted order. Each
      // tagged FOV repeats the partition with its own keys.
      foreach(var f in inputFovs) {
          var dict = f.Tags["Applied Label Templates"] as Hashtable;
          if (dict!=null) {
            List<string> prefixMatches = new List<string>(),others = new List<string>();

            foreach(var om in ObjMeasures) {
              bool matched = false;
              foreach(string key in dict.Keys) {
                if (om.StartsWith(key)) {
                  matched = true;
                  break;
                }
              }
              if (matched) prefixMatches.Add(om);
              else others.Add(om);
            }

            ObjMeasures = prefixMatches;
            ObjMeasures.AddRange(others);
          }
        }
      // When any FOV has that tag, track measures containing "#%" are moved ahead of the rest,
      // again keeping the sorted order within each group.
      if (TrackMeasures.Count>0) {
        foreach(var f in inputFovs) {
          var dict = f.Tags["Applied Label Templates"] as Hashtable;
          if (dict!=null) {
            List<string> prefixMatches = new List<string>(),others = new List<string>();

            foreach(var tm in TrackMeasures) {
              if (tm.Contains("#%"))
                prefixMatches.Add(tm);
              else 
                others.Add(tm);
            }

            TrackMeasures = prefixMatches;
            TrackMeasures.AddRange(others);
          }
        }
      }
      #endregion
      // "Count" and "Count#" are dropped from field and track measures only; object measures keep
      // them.
      Predicate<string> pred = item => 
      { 
        return item == "Count" || item == "Count#";
      };
      FieldMeasures.RemoveAll(pred);
      TrackMeasures.RemoveAll(pred);

      string microns = String.Empty,
             seconds = String.Empty;

      if (inputFovs.Count>0) {
        microns = inputFovs[0].BaseRes.AbbreviatedUnit(Axis.X);
        seconds = inputFovs[0].BaseRes.AbbreviatedUnit(Axis.T);
      }

      // A null subset list means the viewer's current fovs and sets are refilled, not the inputs.
      if (inputSets == null) fill(fovs, sets);
      else fill(inputFovs, inputSets);

			return MeasureCount;
    }

    void FindMeasures(IList<Field> inputFovs)
    {
      // HashSets merge the measure names across all FOVs, so each name appears once before the
      // lists are filled and sorted.
      var fieldMeasures = new HashSet<string>();
      var objMeasures = new HashSet<string>();
      var trackMeasures = new HashSet<string>();
      var contactObjMeasures = new HashSet<string>();
      var contactTrackMeasures = new HashSet<string>();
      var confocalObjMeasures = new HashSet<string>();

      foreach (var f in inputFovs)
      {
        fieldMeasures.UnionWith(DataManager.Instance.GetAllMeasures(f));

        // pick one object to represent the cell (the largest one)
        f.GetPrimaryObject();

        var sIDs = new List<int>();
				// Object measures come from the sample IDs of both primary objects and primary
				// trajectories; the series query runs only when at least one ID exists.
				var objects = f.GetPrimaryObjects(FeatureType.Object);
				objects.UnionWith(f.GetPrimaryObjects(FeatureType.Trajectory));
				sIDs.AddRange(DataManager.Instance.GetSampleIDs(objects));
        if (sIDs.Count > 0)
          objMeasures.UnionWith(DataManager.Instance.GetSeriesMeasures(sIDs.ToArray(), false));

        GetTrackMeasuresIterateThroughAllHack(f, trackMeasures);

        // Contact measures are read from one arbitrary contact trajectory per FOV, and only when
        // it has points.
        var c = f.GetArbitraryContactTrajectory() as ContactFeature;
        if (c != null && c.Points.Count > 0)
        {
          contactTrackMeasures.UnionWith(DataManager.Instance.GetStatMeasures(c, false));
          contactObjMeasures.UnionWith(DataManager.Instance.GetSeriesMeasures(c, false));
        }

        var confocalFeatures = f.GetConfocalFeatures(0); //get all confocal features for time position t=0
        foreach (var confocalFeat in confocalFeatures)           //iterate over all confocal features, add measures for each one
          confocalObjMeasures.UnionWith(DataManager.Instance.GetSeriesMeasures(confocalFeat, false));

				// Synapse measures are merged into the same confocal object list as the confocal
				// features at t=0.
				var synapses = f.GetSynapses();
				foreach (var synapseFeat in synapses)           //iterate over all synapses, add measures for each one
					confocalObjMeasures.UnionWith(DataManager.Instance.GetSeriesMeasures(synapseFeat, false));        
      }

      FieldMeasures.AddRange(fieldMeasures);
      ObjMeasures.AddRange(objMeasures);
      TrackMeasures.AddRange(trackMeasures);

      ContactObjMeasures.AddRange(contactObjMeasures);
      ContactTrackMeasures.AddRange(contactTrackMeasures);
      
      ConfocalObjMeasures.AddRange(confocalObjMeasures.Distinct());

      // Sorting fixes the base column order that resetFrom later partitions and
      // MoveStartTimeColumn adjusts.
      FieldMeasures.Sort();
      ObjMeasures.Sort();
      TrackMeasures.Sort();
      ContactObjMeasures.Sort();
      ContactTrackMeasures.Sort();
      ConfocalObjMeasures.Sort();

      //move start time column to the upper left corner if only one time point
      if (inputFovs!=null && inputFovs.Count>0 && inputFovs[0].BaseDepth > 0 && inputFovs[0].BaseSpan > 1)
      {
        // Runs only when the first FOV has BaseDepth > 0 and BaseSpan > 1; only the track and
        // contact track lists are reordered.
        MoveStartTimeColumn(ref TrackMeasures);
	      MoveStartTimeColumn(ref ContactTrackMeasures);
      }
    }

    /// <summary>
    /// Only features that are trajectory heads of type Trajectory add stat measures, and null or
    /// empty results are skipped.
    /// </summary>
    void GetTrackMeasuresIterateThroughAllHack(Field f, HashSet<string> tm)
    {
      if (f.Objects == null || f.Objects.Count == 0) return;

      foreach (var feature in f.Objects)
        if (feature.IsTrajectoryHead && feature.Type == FeatureType.Trajectory)
        {
          var ar = DataManager.Instance.GetStatMeasures(feature, false);
          if (!ArrayUtil.IsNullOrEmpty(ar)) tm.UnionWith(ar);
        }
    }


    private void MoveStartTimeColumn(ref List<string> columnNames)
    {
      // Moves the first name starting with "Start Time" to index 0 and leaves the others in order,
      // so ["A", "B", "Start Time (s)"] becomes ["Start Time (s)", "A", "B"]. A list without such
      // a name is left unchanged.
      if (columnNames.Count == 0) return;

      int index = -1;
      var val = String.Empty;
      for (int i = 0; i < columnNames.Count; i++)
      {
        if (columnNames[i].StartsWith("Start Time"))
        {
          index = i;
          val = columnNames[i];
          break;
        }
      }

      if(index>=0)
      {
        columnNames.RemoveAt(index);
        columnNames.Insert(0, val);
      }
    }
    
		#endregion


    #region Filling

    /// <summary>
    /// Populate the grids and fill with data
    /// </summary>
    /// <param name="inputFovs">FOVs</param>
    /// <param name="inputSets">The related sets</param>
    void fill(IList<Field> inputFovs, IList<Subset> inputSets)
    {
      // Grid and control updates must run on the UI thread, so calls from other threads are
      // re-sent through Invoke.
      if (InvokeRequired) 
      {
        Invoke(new Proc<IList<Field>, IList<Subset>>(fill), inputFovs, inputSets);
        return;
      }

      var mainFormFld = MainForm.Instance.ActiveRecognitionFrame;
      FieldGallery currGal = null;
      // Remembers the focused gallery of the active frame, outside CellQuant, so focus can be
      // given back after the grids are rebuilt.
      if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant && mainFormFld != null && mainFormFld.Gallery != null && mainFormFld.Gallery.Focused)
      {
        currGal = MainForm.Instance.ActiveRecognitionFrame.Gallery;
      }

      var form = FindForm();

      this.SuspendLayout();
			
			// Set while grids are rebuilt and the old selection and tab are restored, and cleared
			// only at the end.
			updatingSelection = true;
			var oldSelection = SelectedGroups;
			var oldTab = ActiveTab;

			// clear(false) empties fovs and sets and addFov appends to fovs, so the viewer's own
			// lists are copied before the loops iterate over them.
			if (ReferenceEquals(inputFovs,fovs))	inputFovs = new List<Field>(inputFovs);
			if (ReferenceEquals(inputSets,sets))	inputSets = new List<Subset>(inputSets);
			using (new GridUpdateScope(summaryGrid, false))
			{
				// An empty FOV list leaves the current grids in place, but the parameters grid,
				// tabs and active measure are still reset below.
				if (inputFovs != null && inputFovs.Count > 0)
				{
					// The selected sample IDs are taken before clear(false) and passed to GetGrid
					// to reselect them.
					var sampleIDs = new HashSet<int>(SelectedSamples.ToList());//preserve sample selection across reset

					clear(false);
					foreach (var f in inputFovs)  addFov(f); //add FOVs to Viewer in grid manner
					if (inputSets != null && inputSets.Count > 0)
						foreach (var s in inputSets) addSubset(s); //add sets
					summarySrc.Update(); //populate summary Grid

					SelectedGroups = oldSelection;
					ActiveTab = oldTab;
					GetGrid(tabControl.ActivePageIndex, sampleIDs); //Sets Mouse to the Grid View
				}
			}
			initParametersGrid(new FieldList(inputFovs));

			TrimTabs();
      // The first object measure becomes active, or -1 when there are none.
      activeMeas = ObjMeasures.Count > 0 ? 0 : -1;

      selectFocusedObject();
			updatingSelection = false;

      this.ResumeLayout();
			// The group-selection event fires only when the restored selection differs from the
			// one before the refill.
			if (!ArrayUtil.ContentsAreSame(oldSelection, SelectedGroups)) OnGroupSelectionChanged();
      if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant && MainForm.Instance.ActiveRecognitionFrame == mainFormFld && currGal != null)
      {
				if (currGal.CanFocus) currGal.Focus();
			}
			
    }
		/// <summary>
		/// AddSubset
		/// </summary>
		/// <param name="s">The Subset input parameter</param>
		public void AddSubset(Subset s)
		{
			AddSubset(s,false);
		}

    /// <summary>
    /// Adds a subset to viewer and fills the summary grid with the subset
    /// </summary>
    /// <param name="s">The subset to be added</param>
    /// <param name="select">Selection entry or row from the summary grid</param>
    public void AddSubset(Subset s,bool select)
    {
      if (s == null) throw new ArgumentNullException(); //Throws a NULL EXCEPTION on no Subset Selection from the Subset Viewer
      // Without any FOV there are no grids to attach a subset to, so the call does nothing.
      if (fovs.Count == 0) return;

      using (new GridUpdateScope(summaryGrid, true))
      {
        // add to summary grid
        int rowIndex = addSubset(s);
        // addSubset returns -1 when it adds no row, and then the summary is not updated.
        if (rowIndex == -1) return;
        summarySrc.Update(); //add to Summary Grid

        if (select)
				{
					summaryGrid.Selections.Clear(false);
					summaryGrid.Selections.Add(GridRangeInfo.Row(rowIndex)); //selects the row from the summary grid table
					// Outside the summary view, the added subset also becomes the active group.
					if (!InSummary) ActiveGroup = s;
				}
    	}
		}
    #endregion

 
    //addFov() on selecting FOVs from the Sets
    void addFov(Field f)
    {
        if (f == null)
            throw new ArgumentNullException();
        // The tab setup calls run before fovs.Add, so each of them sees the field before it joins
        // the list.
        setupObjectTab(f);
        SetupTracksTabs(f);
        setupContactsTab(f);
        setupConfocalTab(f);

        // The summary row count comes from getObjectFrameCount at the viewer's current Z and T,
        // and it is added to the running total.
        int count = getObjectFrameCount(f, Z, T);
        summarySrc.Rows.Add(new RowInfo(DataManager.Instance.GetSampleID(f), f, null, count, Color.Empty));
        summarySrc.AllTotalCount += count;
        fovs.Add(f);
    }

    #region Field Parameters Grid

    /// <summary>
    /// Rebuilds the recipe parameters table. For each FOV with a CheckRecipe history record, it
    /// writes rows for FOV name, recipe name, then group names in column 2 and key/value pairs in
    /// columns 3 and 4. The grid is editable only while cells are written, and the method always
    /// returns true.
    /// </summary>
    bool initParametersGrid(FieldList fieldList)
    {
      paramsGrid.ReadOnly = false;
      paramsGrid.ClearCells(GridRangeInfo.Table(), false);
		  paramsGrid.AllowSelection = summaryGrid.AllowSelection;
      paramsGrid.Model.ColCount = 4;
      // Output starts at row 2. RowCount grows through Math.Max before each write and is never
      // reduced here.
      int rowIdx = 2;
      for(int i=0;i<fieldList.Fields.Count;i++) {
        var fld = fieldList.Fields[i];
        var ahs = fld.ActionHistory;
        if (ahs!=null && ahs.Values.Count > 0) {
          ActionHistoryRecord lastRecipeSaveOrApplyRecord = null;
          // Last throws InvalidOperationException when no record matches, which is treated as "no
          // recipe" and the field is skipped.
          try { lastRecipeSaveOrApplyRecord = ahs.Values.Last((rec)=>(rec.Source == HistorySource.CheckRecipe));} //detect Recipe Save/Apply actions
          catch(InvalidOperationException) { lastRecipeSaveOrApplyRecord = null; }
          if (lastRecipeSaveOrApplyRecord!=null) {
            KeyValuePair<string,string> recipeDetails;
            // Details holds the recipe name as Key and, as Value, JSON mapping group names to
            // lists of JSON objects of parameter names and values. If Details cannot be read, a
            // warning is shown and the field is skipped.
            try { recipeDetails = JsonConvert.DeserializeObject<KeyValuePair<string,string>>(lastRecipeSaveOrApplyRecord.Details); }
            catch { Msg.Warning("FOV {0} does not contain a valid recipe parameters record.", fld.Name); continue; }
            paramsGrid.Model.RowCount = Math.Max(paramsGrid.Model.RowCount,rowIdx + 2);
              paramsGrid.Model[rowIdx,1].CellValue = "FOV Name";
            paramsGrid.Model[rowIdx++,2].CellValue = fld.Name;
            paramsGrid.Model[rowIdx,1].CellValue = "Recipe Name";
            paramsGrid.Model[rowIdx++,2].CellValue = recipeDetails.Key;

            paramsGrid.Model.RowCount = Math.Max(paramsGrid.Model.RowCount,rowIdx + 1);
            paramsGrid.Model[rowIdx,1].CellValue = "Parameters";
            var groups = JsonConvert.DeserializeObject<Dictionary<string,List<string>>>(recipeDetails.Value);
            foreach(var groupName in groups.Keys) {
              // The group name shares a row with the group's first key. For one group "G" with
              // keys k1 and k2, rows 2 to 5 hold FOV Name, Recipe Name, Parameters/G/k1, and k2.
              paramsGrid.Model[rowIdx,2].CellValue = groupName;
              var list = groups[groupName];
              foreach(var section in list) {
                var keyVals = JsonConvert.DeserializeObject<Dictionary<string,string>>(section);
                foreach(var key in keyVals.Keys) {
                  paramsGrid.Model.RowCount = Math.Max(paramsGrid.Model.RowCount,rowIdx + 1);

                  paramsGrid.Model[rowIdx,3].CellValue = key;
                  paramsGrid.Model[rowIdx,4].CellValue = keyVals[key];

                  rowIdx++;
                }
              }
            }
            // A blank row separates fields, except after the last index in the list.
            if (i < fieldList.Fields.Count - 1) {
              rowIdx++;
              paramsGrid.Model.RowCount = Math.Max(paramsGrid.Model.RowCount,rowIdx + 1);
            }
          }
        }
      }
      paramsGrid.ColWidths.ResizeToFit(GridRangeInfo.Cols(1,4));
      paramsGrid.ReadOnly = true;
      return true;
    }
    #endregion

    #region Setup Specific Tabs

    int getObjectFrameCount(Field f, int z, int t)
    {
      // Trajectories take precedence, then confocal features at time t, then plain objects at z
      // and t.
      if (f.HasTrajectories) return f.GetPrimaryObjects(z,t,true,FeatureType.Trajectory).Count;
      if (null!=f.GetArbitraryConfocalFeature()) return f.GetConfocalFeatures(t).Count;
      return f.GetPrimaryObjects(z,t,true,FeatureType.Object).Count;
    }

    private void setupObjectTab(Field field)
    {
      if (IsInGVMode)
      {
        // In gallery-viewer mode, trajectories are limited to those whose SampleID is among the
        // gallery's selected trajectory samples. They are taken over a ZTRange bounded by
        // BaseDepth - 1 and the current t.
        if (field.HasTrajectories)          
        {
            var trackIDs = ServiceProvider.GalleryViewer.GVDataLinkService.GetSelectedSamplesForGV().Where(x => x.Type.Equals(FeatureType.Trajectory)).Select(x => x.SampleID).ToList(); 
            IEnumerable<Feature> objects = field.GetPrimaryObjects(new ZTRange(0, t, field.BaseDepth-1, t, 1, 1), true, FeatureType.Trajectory)
                    .Where(x => (trackIDs).Contains(x.SampleID));

				  addObjectGrid(field, new HashSet<Feature>(objects));
          return;
        }
        else 
            addObjectGrid(field, new HashSet<Feature>(ServiceProvider.GalleryViewer.GVDataLinkService.GetSelectedSamplesForGV().Where(x => x.Type.Equals(FeatureType.Object))));
        return;
      }

      HashSet<Feature> features;
      // trajectories
      if (field.HasTrajectories && t >= 0 && field.BaseDepth > 0)
      {
        features = field.GetPrimaryObjects(new ZTRange(0, t, field.BaseDepth - 1, t, 1, 1), true, FeatureType.Trajectory);
        filterObjectsByCurrentMask(ref features); //in this non gallery viewer case Get Filtered Particles
      }
      else
      {
        features = field.GetPrimaryObjects(z, t, true, FeatureType.Object);
        if (field.BaseDepth > 1)
          filterObjectsByCurrentMask(ref features);
      }
      addObjectGrid(field, features);
    }

    void addObjectGrid(Field field, ISet<Feature> objects)
    {
      // An empty object set still gets a grid unless hideEmptyXSets is set. The tab falls back to
      // "Objects" when the field has no name.
      if (objects.Count > 0 || !hideEmptyXSets)
      {
        // add objects grid
        string name = string.IsNullOrEmpty(field.Name) ? "Objects" : field.Name;
        // A factory is passed rather than a built source, so AddGrid decides when the
        // RoiGridSource is created.
        AddGrid(name, field, () => new RoiGridSource(this, name, field, objects));
      }
    }
    
    private void SetupTracksTabs(Field field)
    {
      // The track grid is set up only when some track measure exists, while the lineage grid is
      // always attempted.
      if (TrackMeasures.Count != 0)
      {
        HashSet<Feature> tracks = IsInGVMode ? new HashSet<Feature>(ServiceProvider.GalleryViewer.GVDataLinkService.GetSelectedSamplesForGV().Where(x => x.IsTrajectory)): field.GetTrajectories();
        if (field.BaseDepth > 0)
          filterObjectsByCurrentMask(ref tracks);
        AddTrackGrid(field, tracks);
      }
      AddLineageGrid(field);
    }

    void AddTrackGrid(Field field, ISet<Feature> tracks)
    {
      // No tracks, no tab: empty or null sets are skipped regardless of hideEmptyXSets.
      if (tracks == null || tracks.Count == 0) return;
      string name = string.IsNullOrEmpty(field.Name) ? "Tracks" : field.Name + " - Tracks";
      AddGrid(name, field, () => new TrackGridSource(this, name, field, tracks));
    }

    void AddLineageGrid(Field field)
    {
      // Lineage data comes from the hosting RecognitionFrame's viewer display model. Without that
      // frame, its viewer, or any lineages, no tab is added.
      var form = FindForm() as RecognitionFrame;
      if (form == null || form.Viewer == null) return;
      var info = form.Viewer.DisplayModel.GetLineageInfo(field);
      if (info == null || ArrayUtil.IsNullOrEmpty(info.Lineages)) return;
      string name = string.IsNullOrEmpty(field.Name) ? "Lineages" : field.Name + " - Lineages";
      AddGrid(name, field, () => new LineageGridSource(this, name, info));
    }
    #endregion

  }
}
