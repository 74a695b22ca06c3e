  /*
   * Turns the trajectories that pass a confidence filter into feature objects on a field, and
   * stores their measurements in the data manager per point, per track and per field. The method
   * first works out which measures to compute from the recipe. For each kept trajectory it creates
   * one linked feature per frame and fills a per-frame measure table. A second pass adds
   * sliding-window sample statistics to that table, and the result is stored under the track's
   * first point along with trajectory-level stats. It then averages directedness per frame, links
   * daughter tracks to parents, imports the track starts, computes lineage and polar features and
   * attaches the track starts to the channel mask.
   */
  using System;
  using System.Collections.Generic;
  using System.Collections;
  using System.Drawing;
  using System.Drawing.Imaging;
  
  using DravoNia.Imaging;
  using DravoNia.Imaging.Processors;
  using DravoNia.Modeling;
  using DravoNia.Utility;
  using DravoNia.Mining;
  
  using ValbeVio.MainGUI;
  using ValbeVio.MainGUI.Modules;
  
  using ValbeVio.SVMeasurement.Recipes;
  using ValbeVio.SVMeasurement.WizarRecipes;
  
  using ValbeVio.RalnoTec;
  using ValbeVio.RalnoTec.Recipes;
  using ValbeVio.RalnoTec.Statistics;
  using ValbeVio.RalnoTec.ResultRendering;
  
  using ValbeVio.SVTracking.Recipes;
  using ValbeVio.SVTracking.Misc;
  using ValbeVio.SVTracking.PerformanceEvaluation;
  using ValbeVio.SVTracking.Visualization;
  using ValbeVio.SVTracking.TrackEditing;
  
  namespace ValbeVio.SVTracking.MotilityTracking
  {
      public partial class MotilityTracking : SVModule
      {
        /// <summary>
        /// Builds one chain of features per kept trajectory and registers its measurements. tStart,
        /// tStop and tFreq are passed only to the trajectory-level feature calculation. Every path
        /// that reaches the end returns true.
        /// </summary>
        protected static bool processTrackedObjectsOnConfidence( Field field, int channelIndex, int maskIndex, MotilityTracking_m.MotilityTracking_DataWrapper trackingData, MotilityTrackingSubRecipe recipe,
          int tStart, int tStop, int tFreq, IJobController controller )
        {
          // When the parent channel recipe asks for it, all objects already on the field are
          // deleted, so the new tracks replace earlier results instead of being added to them.
          if ( ( (TrackingChannelSubRecipe) recipe.ParentRecipe ).RemoveExistingTrackData )
          {
            field.DeleteObjects();
          }
  
          // Holds the absolute frame number of the point being handled. It is reused by the
          // lineage checks and by the statistics pass.
          int frameNum = 0;
          // The index arrays are filled by GetSelectedMeasures through ref. Negative entries mean
          // a slot has no selected measure and are skipped later.
          int[] selObjFeatureInds = null, copyDoubleObjFeatInds = null;
          int[] selObjStatFeatureInds = null, selTrajFeatureInds = null;
          int[] selFieldFeatureInds = null;
  
          // A missing measurement config falls back to a fresh template, so the selection logic
          // below always has an object to read.
          TrackingMeasurementTemplate selectedMeasures = ( recipe.MeasurementConfig == null ) ? 
            new TrackingMeasurementTemplate() : 
            recipe.MeasurementConfig;
  
          // selSet is the working set of measures to compute. An empty selection widens it to
          // every object, sample-statistic and previous-state measure. Otherwise the default
          // features are added to what the user picked.
          HashSet<string> selSet = new HashSet<string>( selectedMeasures.GetSelectedNames() );
          if ( selSet == null || selSet.Count == 0 )
          {
            selSet = new HashSet<string>();
            selSet.UnionWith( TrackingMeasurementCalculator.AllObjectFeatureNames );
            selSet.UnionWith( TrackingMeasurementCalculator.SampleStatMeasureNames );
            selSet.UnionWith( TrackingMeasurementCalculator.PrevStateMeasureNames );
          }
          else
          {
            foreach ( string featureName in TrackingMeasurementCalculator.DefaultFeatureNames )
            {
              if ( !selSet.Contains( featureName ) )
              {
                selSet.Add( featureName );
              }
            }       
          }
  
          // tempSet keeps the user's exact selection without the defaults. It decides which
          // columns go into the stored per-point table, while selSet decides what gets calculated.
          ISet<string> tempSet = new HashSet<string>( selectedMeasures.GetSelectedNames() );
          // selObjMeasures are the stored per-point columns. tempObjStatMeasureNames is the larger
          // list that calcObjectFeatures is asked for, and includes defaults such as X, Y and
          // State.
          string[] selObjMeasures = TrackingMeasurementCalculator.GetSelectedMeasures( tempSet, TrackingMeasurementCalculator.AllObjectFeatureNames, ref selObjFeatureInds );
          string[] tempObjStatMeasureNames = TrackingMeasurementCalculator.GetSelectedMeasures( selSet, TrackingMeasurementCalculator.AllObjectFeatureNames, ref copyDoubleObjFeatInds );
          string[] selObjStatMeasures = TrackingMeasurementCalculator.GetSelectedMeasures( selSet, TrackingMeasurementCalculator.SampleStatMeasureNames, ref selObjStatFeatureInds );
          string[] selTrajMeasures = TrackingMeasurementCalculator.GetSelectedMeasures( selSet, TrackingMeasurementCalculator.TrajectoryFeatureNamesMotility, ref selTrajFeatureInds );
          string[] selFieldMeasures = TrackingMeasurementCalculator.GetSelectedMeasures( selSet, TrackingMeasurementCalculator.FieldFeatureNamesMotility, ref selFieldFeatureInds );
  
          // visitedSegments collects the first feature of each track. The lineage fixes, the
          // lineage features and the mask tag all use it.
          List<Feature> visitedSegments = new List<Feature>();
          List<string> addedMeasureNames = new List<string>();
          double[] directedness = null;
          int[] frameCnt = null;
          // parentTable maps a trajectory's TrackID to its first feature. tracksWithParents and
          // parentTrackIds are parallel lists that link daughters to parents once every track is
          // built.
          Hashtable parentTable = new Hashtable();
          List<Feature> tracksWithParents = new List<Feature>();
          List<int> parentTrackIds = new List<int>();
          // The mask is fetched once and then tagged onto every created point.
          DravoNia.Imaging.Image mask = ImagingUtility.GetMask( field, channelIndex, maskIndex );
          int directednessColIndex = -1;
  
          // Directedness is averaged over the field only if it is one of the stored columns. Its
          // column index is kept, and one sum and one count per frame are allocated over the
          // field's BaseSpan, indexed by absolute frame.
          for ( int i = 0; i < selObjMeasures.Length; i++ )
          {
            if ( "Directedness".Equals( selObjMeasures[i] ) )
            {
              directednessColIndex = i;
              directedness = new double[field.BaseSpan];
              frameCnt = new int[field.BaseSpan];
              break;
            }
          }
          MotilityTracking_m.MotilityTracking_TrajectoryWrapper[] trajArr;
          TrackingChannelSubRecipe parentRecipe = (TrackingChannelSubRecipe) recipe.ParentRecipe;
          // Everything after this call works on trajArr, which holds only the trajectories that
          // passed the confidence filter. trajArr, trackStarts and trajLabels share the same
          // index.
          FilterTrajectoriesOnConfidence( field, parentRecipe, trackingData.Trajectories, out trajArr );

  
          Dictionary<int, Feature> trackPointTbl = new Dictionary<int, Feature>();
  
          // create track points
          if ( trajArr.Length > 0 )
          {
            // points to first track point in each track
            Feature[] trackStarts = new Feature[trajArr.Length];
            // define trajectory object index.
            int[] trajLabels = new int[trajArr.Length];
            
            // process tracks
            IJob trackJob = controller.StartNestedJob( trajArr.Length, "Processing trajectories..." );

            // The nested progress job is disposed in the finally block, even if handling a track
            // throws.
            try
            {
              for ( int tracki = 0; tracki < trajArr.Length; tracki++ )
              {
                double[,] selObjMeasureArrFrmBeg, selObjMeasureArrFrmEnd;
                MotilityTracking_m.MotilityTracking_TrajectoryWrapper track = trajArr[tracki];
                // -1 marks a track that never received a sample ID. It stays -1 when the track has
                // no points.
                trajLabels[tracki] = -1;
                frameNum = track.StartFrame;
                Feature firstFeatureSegObj = null;
                int trackLength = track.FrameCount;
      
                // for saving trajectory data
                selObjMeasureArrFrmBeg = new double[trackLength, selObjMeasures.Length];
                // This table has room for every pair of a selected statistic and a stored object
                // measure. Only the first addedMeasureNames.Count columns are copied later.
                selObjMeasureArrFrmEnd = new double[trackLength, selObjStatMeasures.Length * selObjMeasures.Length];
                Feature lastTrackObj = null;
  
  
                         // process trajectory points
                int trackObjInd = 0;
                // First pass: create and link one feature per track point and fill the per-frame
                // measure table.
                for ( int trackObjFrameNum = 0; trackObjFrameNum < trackLength; trackObjFrameNum++ )
                {
                  // retrieve track point info
                  MotilityTracking_m.MotilityTracking_TrackPointWrapper trackObj = track[trackObjFrameNum];
                  // compute the actual frame number
                  frameNum = trackObjFrameNum + track.StartFrame;
                  // create the actual object
                  Feature segObj = SVTracking.createFeatureAt( field, trackObj.XLoc, trackObj.YLoc, trackObj.ZLoc, frameNum );
      
                  // tag segmented object
                  segObj.Tags["PrimaryObject"] = true;
                  // Every point carries the mask object and its ID as tags.
                  segObj.Tags["Mask"] = mask;
                  segObj.Tags["MaskID"] = mask.ID;
                  // save tracking roi
                  segObj.TrackBoundingBoxCenter = new PointF( (float) ( ( trackObj.RoiX0 + trackObj.RoiX1 ) * 0.5 ), (float) ( ( trackObj.RoiY0 + trackObj.RoiY1 ) * 0.5 ) );
  
                  // The ROI bounds are treated as inclusive, hence the +1. For example, RoiX0 = 10
                  // and RoiX1 = 19 give a width of 10 and a box-centre x of 14.5.
                  segObj.Extent = new FourSpace( trackObj.RoiX1 - trackObj.RoiX0 + 1.0, trackObj.RoiY1 - trackObj.RoiY0 + 1.0, segObj.Depth, segObj.Span );
  
                  // register the first point of the track
                  if ( firstFeatureSegObj == null )
                  {
                    // The first point stands for the whole track. Only this point is added to the
                    // field's object list and named "Track <label>", and it later holds the
                    // track-level series and stats.
                    firstFeatureSegObj = segObj;
                    field.Objects.Add( firstFeatureSegObj );
                    firstFeatureSegObj.AddToLinkToDataManager( true );
                    trackStarts[tracki] = firstFeatureSegObj;
                    firstFeatureSegObj.Name = string.Format( "Track {0}", firstFeatureSegObj.Label );
                    firstFeatureSegObj.Tags["TrackID"] = firstFeatureSegObj.Label;
                    trackPointTbl[firstFeatureSegObj.Label] = firstFeatureSegObj;
                  }
      
                  // Each later point is connected to the one before it, so the track becomes a
                  // chain that starts at firstFeatureSegObj.
                  if ( lastTrackObj != null )
                  {
                    TrackEditUtil.ConnectTrackPoints( lastTrackObj, segObj );
                  }
                  lastTrackObj = segObj;
      
                  // Returns the point's values in the order of tempObjStatMeasureNames, for the
                  // trajectory point with index trackObjFrameNum.
                  double[] selObjMeasureArr = calcObjectFeatures( track, trackObjFrameNum, recipe.ReferenceDirectionAngle, tempObjStatMeasureNames );
                  double xLoc, yLoc, stateVal;
  
                  // NaN defaults mean the point keeps its created location unless both X and Y are
                  // found.
                  xLoc = yLoc = stateVal = Double.NaN;
                  if ( trackObjFrameNum <= track.EndFrame )
                  {
                    // find matching obj in segmentation
                    double[] selObjMeasureArr2 = calcObjectFeatures( track, trackObjFrameNum, recipe.ReferenceDirectionAngle, new string[] { "Object ID" } );
                    if ( !ArrayUtil.IsNullOrEmpty( selObjMeasureArr2 ) )
                    {
                      double matchingObjId = selObjMeasureArr2[0];
                    }
                  }
                  
                  // Gives the point a data-manager sample ID. The statistics pass attaches
                  // per-point series to this ID.
                  DravoNia.Imaging.DataManager.Instance.AcquireSampleID( segObj );
                  
                  // Copies computed values into the stored table and picks out X, Y and State
                  // along the way. Column i of the stored table is given by selObjFeatureInds[i].
                  for ( int i = 0; i < copyDoubleObjFeatInds.Length; i++ )
                  {
                    int objFeatureInd = copyDoubleObjFeatInds[i];
                
                    if ( objFeatureInd >= 0 )
                    {
                      try
                      {
                        switch ( tempObjStatMeasureNames[objFeatureInd] )
                        {
                          case "X":
                            xLoc = selObjMeasureArr[objFeatureInd];
                            break;
                          case "Y":
                            yLoc = selObjMeasureArr[objFeatureInd];
                            break;
                          case "State":
                            // State is scaled by 10 before it becomes the point's TrackingState.
                            stateVal = selObjMeasureArr[objFeatureInd] * 10.0;
                            break;
                          case "Object ID":
                            double objId = selObjMeasureArr[objFeatureInd];
                            break;
                        }
  
                        // Only measures the user actually selected go into the stored table.
                        // Defaults that were added are read here but not stored.
                        if ( tempSet.Contains( tempObjStatMeasureNames[objFeatureInd] ) )
                        {
                          selObjMeasureArrFrmBeg[trackObjFrameNum, selObjFeatureInds[i]] = selObjMeasureArr[objFeatureInd];
                        }
                      }
                      catch { }
                    }
                  }
      
                  // update locations
                  if ( !Double.IsNaN( xLoc ) && !Double.IsNaN( yLoc ) )
                  {
                    // using absolute coordinate system
                    segObj.Location = FourCoord.FromXY( xLoc, yLoc, segObj.Location );
                  }
      
                
                  
                  // Only tracks that have a parent or a first child get the State value and the
                  // BypassState tag.
                  if ( track.ParentID >= 0 || track.Child1ID >= 0 )
                  {
                    segObj.TrackingState = ( int ) stateVal;
                    segObj.Tags["BypassState"] = true;
                  }

                  if ( recipe.EnableLineage )
                  {
                    // A track whose last frame ends in a split with two children becomes a parent
                    // that daughters can look up by TrackID.
                    if ( frameNum == track.EndFrame 
                      && track.Child1ID >= 0 && track.Child2ID >= 0 )
                    {
                      parentTable[track.TrackID] = firstFeatureSegObj;
                    }
                    
                    // Each daughter track is queued with its parent's TrackID at its first frame,
                    // so the link is made after all parents exist.
                    if ( frameNum == track.StartFrame && track.ParentID >= 0 )
                    {
                      tracksWithParents.Add( firstFeatureSegObj );
                      parentTrackIds.Add( track.ParentID );
                    }
                  }
                }
  
                if ( directednessColIndex >= 0 )
                {
                  // Adds this track's directedness into the per-frame sums by absolute frame. The
                  // row index is i - StartFrame.
                  for ( int i = track.StartFrame; i <= track.EndFrame; i++ )
                  {
                    directedness[i] += selObjMeasureArrFrmBeg[i-track.StartFrame, directednessColIndex];
                    frameCnt[i]++;
                  }
                }
  
                // compute sample statistics of motility measures over the sampling window
                if ( selObjStatMeasures.Length > 0 )
                {
                  // Second pass. It runs after the whole table is filled, because each window
                  // reads earlier rows of that table.
                  trackObjInd = 0;
                  int trackFrameNum = track.StartFrame;
                  while ( trackObjInd < trackLength )
                  {
                    // Past EndFrame the frame number comes from the index alone. The statistics
                    // then stay NaN because of the check below.
                    if ( trackFrameNum <= track.EndFrame )
                    {
                      MotilityTracking_m.MotilityTracking_TrackPointWrapper trackObj = track[trackFrameNum - track.StartFrame];
                      frameNum = trackObj.FrameNum;
                    }
                    else
                    {
                      frameNum = track.StartFrame + trackObjInd;
                    }
                    
                    // Finds the feature that the first pass created at this frame along the chain.
                    Feature segObj = firstFeatureSegObj.GetTrajectoryPointAt( frameNum );
                    int trackSegId = DataManager.Instance.AcquireSampleID( segObj );
                    ZTRange range = DataManager.GetSingleFrameRange( frameNum );
                    // This list is rebuilt for every point. After the loop it holds the labels
                    // from the last point, which are the same for every point because the measures
                    // and statistics do not change.
                    addedMeasureNames = new List<string>();
                    // availableFrames counts the rows up to and including this point, so a window
                    // never reaches before the start of the track.
                    int availableFrames = trackObjInd + 1;
                    int measureInd = 0;
                    
                    for ( int objMeasureInd = 0; objMeasureInd < selObjMeasures.Length; objMeasureInd++ )
                    {
                      string objMeasureName = selObjMeasures[objMeasureInd];
                      
                      if ( ArrayUtil.ContainsOnce( TrackingMeasurementCalculator.MotilityMeasureNames, objMeasureName ) )
                      {
                        // A window size of zero or less, or one larger than the available rows,
                        // uses all available rows. For example, with window 3 the point at index 1
                        // uses rows 0–1, and the point at index 5 uses rows 3–5.
                        int windowSize = recipe.SampleWindowSize;
                        if ( windowSize <= 0 || windowSize > availableFrames )
                        {
                          windowSize = availableFrames;
                        }
                        
                        double[] windowVals = new double[windowSize];
                        
                        for ( int winInd = 0; winInd < windowVals.Length; winInd++ )
                        {
                          // The window ends at the current row. winInd 0 is the oldest value and
                          // the last slot is the current point.
                          windowVals[winInd] = selObjMeasureArrFrmBeg[trackObjInd - (windowVals.Length - winInd - 1), objMeasureInd];
                        }
                        
                        for ( int statInd = 0; statInd < selObjStatFeatureInds.Length; statInd++ )
                        {
                          int statMeasureIndex = selObjStatFeatureInds[statInd];
                          
                          if ( statMeasureIndex >= 0 )
                          {
                            string statMeasureName = selObjStatMeasures[statMeasureIndex];
                            double statMeasureVal = double.NaN;
                            
                            if ( trackFrameNum <= track.EndFrame )
                            {
                              // Statistic names are matched without regard to case. Any
                              // unrecognised name leaves the value NaN.
                              if ( statMeasureName.ToLower().Equals( "min" ) )
                              {
                                statMeasureVal = Statistics.CalcMin( windowVals );
                              }
                              else if ( statMeasureName.ToLower().Equals( "max" ) )
                              {
                                statMeasureVal = Statistics.CalcMax( windowVals );
                              }
                              else if ( statMeasureName.ToLower().Equals( "avg" ) )
                              {
                                statMeasureVal = Statistics.CalcMean( windowVals );
                              }
                              else if ( statMeasureName.ToLower().Equals( "sum" ) )
                              {
                                statMeasureVal = Statistics.CalcSum( windowVals );
                              }
                              else if ( statMeasureName.ToLower().Equals( "diff prev" ) )
                              {
                                // "diff prev" is the current value minus the one before it. A
                                // one-value window returns the value itself.
                                statMeasureVal = ( windowVals.Length >= 2 ) ? 
                                  ( windowVals[windowVals.Length-1] - windowVals[windowVals.Length-2] )
                                  : windowVals[windowVals.Length-1];
                              }
                              else if ( statMeasureName.ToLower().Equals( "diff start" ) )
                              {
                                // "diff start" is the current value minus the oldest value in the
                                // window, not the track's first value.
                                statMeasureVal = ( windowVals[windowVals.Length-1] - windowVals[0] );
                              }
                            }
                            
                            // Labels have the form Stat(Measure), for example max(Speed).
                            string fullMeasureLabel = string.Format( "{0}({1})", statMeasureName, objMeasureName );
                            
                            // The track's first point is skipped here. Its values reach the data
                            // manager only through the merged track table below.
                            if ( !object.ReferenceEquals( segObj, firstFeatureSegObj ) && segObj != null )
                            {
                              DataManager.Instance.AddSeries( fullMeasureLabel, trackSegId, range, new double[] { statMeasureVal } , true );
                            }
                            
                            addedMeasureNames.Add( fullMeasureLabel );
                            
                            // Columns are laid out by measure first, then by statistic, in the
                            // same order as addedMeasureNames.
                            selObjMeasureArrFrmEnd[trackObjInd, measureInd] = statMeasureVal;
                            measureInd++;
                          }
                        }
                      }
                    }
                    
                    trackObjInd++;
                    trackFrameNum++;
                  }
                }
  
                string[] selObjMeasureLabels = selObjMeasures;
                
                // The statistic columns are merged into the stored table only when a positive
                // window size is set and some statistic was produced. Otherwise the plain table
                // and labels are stored.
                if ( recipe.SampleWindowSize > 0 && selObjMeasureArrFrmEnd.GetLength( 0 ) == selObjMeasureArrFrmBeg.GetLength( 0 ) &&
                  addedMeasureNames.Count > 0 )
                {
                  //选择了擦样本统计量
                  
                  int measureInd = 0;
                  // The new table holds the original columns first, followed by one column per
                  // added statistic label. The labels below are built in the same order.
                  double[,] newSelObjMeasureArr = new double[selObjMeasureArrFrmBeg.GetLength( 0 ),
                    selObjMeasureArrFrmBeg.GetLength( 1 ) + addedMeasureNames.Count];
                  selObjMeasureLabels = new string[selObjMeasureArrFrmBeg.GetLength( 1 ) + addedMeasureNames.Count];
                  
                  for ( int frameInd = 0; frameInd < newSelObjMeasureArr.GetLength( 0 ); frameInd++ )
                  {
                    measureInd = 0;
                    for ( int i = 0; i < selObjMeasureArrFrmBeg.GetLength( 1 ); i++ )
                    {
                      newSelObjMeasureArr[frameInd, measureInd] = selObjMeasureArrFrmBeg[frameInd, i];
                      measureInd++;
                    }
                    
                    for ( int i = 0; i < addedMeasureNames.Count; i++ )
                    {
                      newSelObjMeasureArr[frameInd, measureInd] = selObjMeasureArrFrmEnd[frameInd, i];
                      measureInd++;
                    }
                  }
                  
                  selObjMeasureArrFrmBeg = newSelObjMeasureArr;
                  
                  measureInd = 0;
                  for ( int i = 0; i < selObjMeasures.Length; i++ )
                  {
                    selObjMeasureLabels[measureInd] = selObjMeasures[i];
                    measureInd++;
                  }
                  
                  for ( int i = 0; i < addedMeasureNames.Count; i++ )
                  {
                    selObjMeasureLabels[measureInd] = addedMeasureNames[i];
                    measureInd++;
                  }
                }
                
                
                // add tracking data to data manager. assume track has the
                // same arrangement as the tracking measure names.
                if ( firstFeatureSegObj != null )
                {
                  visitedSegments.Add( firstFeatureSegObj );
                  // The track's whole table is stored under the first point's sample ID as a range
                  // that starts at StartFrame and covers one frame per row.
                  int trackSegId = DataManager.Instance.AcquireSampleID( firstFeatureSegObj );
                  ZTRange range = DataManager.GetFrameRange( track.StartFrame, selObjMeasureArrFrmBeg.GetLength( 0 ), true );
                  // Records the sample ID by trajectory index for the polar feature step.
                  trajLabels[tracki] = trackSegId;
                  
                  if ( selObjMeasureLabels.Length > 0 )
                  {
                    DataManager.Instance.AddSeries( selObjMeasureLabels, trackSegId, range, selObjMeasureArrFrmBeg, true );
                  }
                  
                  firstFeatureSegObj.Tags["StartFrame"] = track.StartFrame;
                  firstFeatureSegObj.Tags["EndFrame"] = track.EndFrame;
                  // Trajectory-level features are computed from the raw trajectory and stored as
                  // single stats on the same sample ID.
                  double[] selTrajMeasureArr = TrackingMeasurementCalculator.calcTrajectoryFeatures( track, selTrajMeasures, tStart, 
                    tStop, tFreq, recipe.ReferenceDirectionAngle );
                  DataManager.Instance.AddStats( selTrajMeasures, trackSegId, selTrajMeasureArr );
                }        
                trackJob.Advance();
              }
            }
            finally
            {
              if ( trackJob != null )
              {
                trackJob.Dispose();
              }
            }
  
            // add tracking stats to current field
            if ( directednessColIndex >= 0 )
            {
              // Mean directedness per frame over all tracks present in that frame, stored as a
              // field-level series. For example, two tracks with 0.6 and 0.8 in a frame give 0.7,
              // and a frame with no tracks gives 0.
              int fieldId = DataManager.Instance.AcquireSampleID( field );
              ZTRange fieldRng = new ZTRange( 0, field.BaseSpan-1 );
              double[] directedMeans = new double[field.BaseSpan];
              for ( int i = 0; i < field.BaseSpan; i++ )
              {
                directedMeans[i] = ( frameCnt[i] > 0 ) ? ( directedness[i] / frameCnt[i] ) : 0.0;
              }
              DataManager.Instance.AddSeries( "Mean of Directedness", fieldId, fieldRng, directedMeans, true ).ForFovs = true;
            }
      
            // create lineage relationship
            if ( tracksWithParents.Count > 0 )
            {
              // A parent that is not in parentTable comes back as null from the Hashtable and is
              // skipped. The first daughter fills Child1LabelID, which uses int.MinValue to mean
              // unset, and a second daughter fills Child2LabelID.
              for ( int i = 0; i < tracksWithParents.Count; i++ )
              {
                int parentID = parentTrackIds[i];
                Feature parentObj = parentTable[parentID] as Feature;
  
                if ( parentObj != null )
                {
                  if ( parentObj.Child1LabelID == int.MinValue )
                  {
                    parentObj.Child1LabelID = tracksWithParents[i].Label;
                  }
                  else
                  {
                    parentObj.Child2LabelID = tracksWithParents[i].Label;
                  }
  
                  tracksWithParents[i].ParentLabelID = parentObj.Label;
                }
              }
            }
  
            // refresh views
            ObjectManager.Instance.ImportAll( trackStarts );
            // If a track ends up with only one of its two child labels set, that lone child link
            // is cleared in both directions, so only splits with both daughters stay linked.
            foreach ( Feature track in visitedSegments )
            {
              if ( track.Child1LabelID != int.MinValue && track.Child2LabelID == int.MinValue )
              {
                track.Child1.Parent = null;
                track.Child1 = null;
              }
              else if ( track.Child1LabelID == int.MinValue && track.Child2LabelID != int.MinValue )
              {
                track.Child2.Parent = null;
                track.Child2 = null;
              }
            }
  
            // Lineage features run after the links are settled, because they are computed from
            // each track's first feature.
            if ( recipe.EnableLineage )
            {
              foreach ( Feature track in visitedSegments )
              {
                TrackingMeasurementCalculator.calcLineageFeatures( track );
              }
            }
  
            // register polar features
            bool hasMax, hasMin;
            // Polar local minima and maxima are computed only when the selections ask for them.
            // This step relies on trajLabels being in the same order as trajArr.
            WizardMeasurementUtil.AddPolarMinMax( selObjMeasures, tempObjStatMeasureNames, out hasMax, out hasMin );
            if ( hasMax || hasMin )
            {
              TrackingMeasurementCalculator.AddPolarLocalMaxMin( trajArr, trajLabels, hasMax, hasMin );
            }
          }
            
          // save objects to mask
          ImagingUtility.SetChannelMaskTagObject( field, channelIndex, maskIndex, "Trajectories", visitedSegments.ConvertAll( f => f ), false );
    
          return true;
        }
      }
  }
