/*
 * Builds the result tabs of the viewer and the data behind them. For each field it builds contact,
 * neuron, synapse and bouton grids, and for each subset it builds grids and summary rows. AddGrid
 * records a null grid slot, an initializer and a tab page placed before the params page, and
 * GetGrid runs that initializer the first time a slot is read. The grids, inits and tab page lists
 * are kept index-aligned. For subsets, sets and xsets are kept aligned, subs maps each subset to
 * its per-field intersections, and summarySrc holds the summary rows. Statistics are computed per
 * Z/T cell and written to DataManager as series, with their names put at the front of
 * MostRecentMeasures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Syncfusion.Windows.Forms;

using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Imaging;

using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility;
using DataManager = DravoNia.Imaging.DataManager;
using Image = DravoNia.Imaging.Image;
using ValbeVio.MainGUI.ServiceProvider.GalleryViewer;


namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Contains controls and data grids for viewing/editing image segmentation results,
    /// FOV/object/track-level measurement data, and FOV/subset-level summary statistics.
    /// </summary>
    [Spec(114)]
    [Spec(115)]
    [Spec(116)]
    [Spec(110)]
    [Spec(112)]
    [Spec(117)]
    [Spec(118)]
    [Spec(119)]
    [Spec(111)]
    [Spec(113)]
    public sealed partial class ExpDataViewer : UserControl, IFrameSynced, IGVControl, IGVDataLinkBroadcaster, IGVDataLinkListener
    {
        /// <summary>
        /// Adds up to two contact grids. It does nothing unless the field has contact trajectories
        /// and a recognition frame is active. The contacts are read from the frame's active FOV,
        /// not from the field that was passed in.
        /// </summary>
        private void setupContactsTab(Field field)
        {
            RecognitionFrame recFrame = MainForm.Instance.ActiveRecognitionFrame;
            if (!field.HasContactTrajectories || recFrame == null) { return; }
            
            Int32 channel = guide.C;
            Int32 mask = recFrame.Viewer.ActiveMaskIndex;
            // The channel and the mask index are set to -1 together, so the helpers never receive
            // a channel without a mask, or a mask without a channel.
            if (channel == -1 || mask == -1)
            { channel = mask = -1; }

            // Falls back to the first field of the frame when none is active, so the lookups below
            // have an FOV. If the list is empty, ActiveFov stays null.
            if (recFrame.ActiveFov == null && recFrame.FList.Fields.Count > 0)
                recFrame.ActiveFov = recFrame.FList.Fields[0];

            if (ContactObjMeasures.Count > 0)
            {
                // For example, a field named "A1" gives "A1 - Contact Objects", and an unnamed
                // field gives "Contact Objects".
                string header = String.IsNullOrEmpty(field.Name) ? "Contact Objects" : field.Name + " - Contact Objects";
                // The contact set is computed now and captured by the delegate. The grid source
                // itself is built only when GetGrid first asks for this slot.
                HashSet<Feature> contacts = new HashSet<Feature>(ImagingUtility.GetContacts(recFrame.ActiveFov, channel, mask, this.t));
                AddGrid(header, field, delegate() { return new ContactPointGridSource(this, header, field, contacts); });
            }
            if (ContactTrackMeasures.Count > 0)
            {
                string header = String.IsNullOrEmpty(field.Name) ? "Contact Tracks" : field.Name + " - Contact Tracks";
                Image mImage = ImagingUtility.GetMask(recFrame.ActiveFov, channel, mask);
                // Track contacts are looked up by the ID of the mask image. When no mask is found,
                // Guid.Empty is passed instead.
                HashSet<Feature> contacts = new HashSet<Feature>(ImagingUtility.GetContacts(recFrame.ActiveFov, mImage == null ? Guid.Empty : mImage.ID));
                AddGrid(header, field, delegate() { return new ContactTrackGridSource(this, header, field, contacts); });
            }
        }
        
        /// <summary>
        /// In GV mode the boutons are the GV-selected samples of type Bouton; otherwise they are
        /// the field's own boutons. An empty set adds neither a stat nor a grid.
        /// </summary>
        private void setupBoutonData(Field field)
        {
            if (field == null)
                return;

            string header = String.IsNullOrEmpty(field.Name) ? "Bouton Elements" : field.Name + " - Bouton Elements";
            HashSet<Feature> boutons = IsInGVMode ?
                new HashSet<Feature>(GVDataLinkService.GetSelectedSamplesForGV().Where(x => x.ConfocalType.Equals(ConfocalType.Bouton))) :
                new HashSet<Feature>(field.GetBoutons());
            if (boutons.Count == 0)
            { return; }
            
            // The count stat is written at setup time, so it exists even if the tab is never
            // opened.
            DataManager.Instance.AddStat("Bouton Count", DataManager.Instance.AcquireSampleID(field), boutons.Count);
            AddGrid(header, field, delegate() { return new ConfocalGridSource(this, header, field, boutons); });
        }

        /// <summary>
        /// Works like setupBoutonData, but selects Synapse confocal types and the field's synapses.
        /// </summary>
        private void setupSynapseData(Field field)
        {
            if (field == null)
                return;

            string header = String.IsNullOrEmpty(field.Name) ? "Synapse Elements" : field.Name + " - Synapse Elements";
            HashSet<Feature> synapses = IsInGVMode ? 
                new HashSet<Feature>(GVDataLinkService.GetSelectedSamplesForGV().Where(x => x.ConfocalType.Equals(ConfocalType.Synapse))) :
                new HashSet<Feature>(field.GetSynapses() as IEnumerable<Feature>);
            if (synapses.Count == 0)
            { return; }
            
            DataManager.Instance.AddStat("Synapse Count", DataManager.Instance.AcquireSampleID(field), synapses.Count);
            AddGrid(header, field, delegate() { return new ConfocalGridSource(this, header, field, synapses); });
        }
        
        private void setupNeuronData(Field field)
        {
            if (field == null)
                return;

            string header = String.IsNullOrEmpty(field.Name) ? "Neuron Elements" : field.Name + " - Neuron Elements";
            // In GV mode the filter uses FeatureType.Neuron rather than ConfocalType, and the
            // result stays a lazy query. Count() and the loop below each enumerate it.
            IEnumerable<Feature> neurons = IsInGVMode ? 
                GVDataLinkService.GetSelectedSamplesForGV().Where(x => x.Type.Equals(FeatureType.Neuron)) :
                new HashSet<Feature>(field.GetNeurons() as IEnumerable<Feature>);
            if (neurons.Count() == 0)
            { return; }

            HashSet<Feature> objsToAddToRDC = new HashSet<Feature>();
            HashSet<Feature> heads = new HashSet<Feature>();
            HashSet<Feature> spines = new HashSet<Feature>();
            HashSet<Feature> dendrites = new HashSet<Feature>();

            // Sorts the neurons by ConfocalType. Heads are only counted. Spines and dendrites are
            // counted and also go into objsToAddToRDC, which feeds the grid. Any other type is
            // ignored.
            foreach (Feature neuron in neurons)
            {
                switch (neuron.ConfocalType)
                {
                    case ConfocalType.Head:
                        heads.Add(neuron);
                        break;
                    case ConfocalType.Spine:
                        spines.Add(neuron);
                        objsToAddToRDC.Add(neuron);
                        break;
                    case ConfocalType.Dendrite:
                        dendrites.Add(neuron);
                        dendrites.Add(neuron);
                        objsToAddToRDC.Add(neuron);
                        break;
                }
            }

            if (dendrites.Count > 0)
            { //only add measurements if there are dendrites
                DataManager.Instance.AddStat("Spine Count", DataManager.Instance.AcquireSampleID(field), spines.Count);
                DataManager.Instance.AddStat("Head Count", DataManager.Instance.AcquireSampleID(field), heads.Count);
                DataManager.Instance.AddStat("Dendrite Count", DataManager.Instance.AcquireSampleID(field), dendrites.Count);
            }

            // The grid is added even without dendrites, and even when objsToAddToRDC is empty, for
            // example when the field holds only heads.
            AddGrid(header, field, delegate() { return new ConfocalGridSource(this, header, field, objsToAddToRDC); });
        }
        
        /// <summary>
        /// Each AddGrid call inserts its page just before the params page, so the tabs appear in
        /// call order: neurons, then synapses, then bouttons.
        /// </summary>
        private void setupConfocalTab(Field field)
        {
            setupNeuronData(field);
            setupSynapseData(field);
            setupBoutonData(field);
        }

        /// <summary>
        /// Filters the set in place, keeping only the features whose mask matches the mask
        /// currently displayed. The set is left unchanged when filtering is off, the set is empty,
        /// there is no frame or active FOV, RGB is selected, or the gallery's tracks are not
        /// channel-mask specific.
        /// </summary>
        private void filterObjectsByCurrentMask(ref HashSet<Feature> featuresToFilter)
        {
            if (!this.filterTracksDisplayedByMask || featuresToFilter.Count == 0)
            { return; }

            RecognitionFrame recFrame = MainForm.Instance.ActiveRecognitionFrame;
            if (recFrame == null){return;}
            if( recFrame.ActiveFov == null){return;}
            if( recFrame.Viewer.RGBSelected) { return; }
            if (recFrame.Gallery != null && recFrame.Gallery.TracksController != null && !recFrame.Gallery.TracksController.ChannelMaskSpecificTracks) { return; }

            Image maskDisplayed = ImagingUtility.GetMask(recFrame.ActiveFov, guide.C, recFrame.Viewer.ActiveMaskIndex);
            // If no mask is found for the current channel and mask index, nothing counts as
            // displayed, so the set is emptied.
            if (maskDisplayed == null)
            { featuresToFilter.Clear(); return; }
            
            HashSet<Feature> objsDisplayed = new HashSet<Feature>();
            foreach (Feature f in featuresToFilter)
            {
                Feature t = f;
                // A trajectory is matched through the tags on its head feature, but the original
                // feature f is what is kept.
                Feature tempTheadFeat = t.IsTrajectory ? t.TrajectoryHead : t;
                Guid id = Guid.Empty;
                id = tempTheadFeat.Tags.Contains("Mask") && tempTheadFeat.Tags["Mask"] is Image ? (tempTheadFeat.Tags["Mask"] as Image).ID : id;
                // A non-empty "MaskID" tag overrides the ID of the "Mask" image tag. For example,
                // a Mask image with ID A and a MaskID of B give B. A feature with neither tag
                // keeps Guid.Empty.
                id = tempTheadFeat.Tags.Contains("MaskID") && (Guid)tempTheadFeat.Tags["MaskID"] != Guid.Empty ? (Guid)tempTheadFeat.Tags["MaskID"] : id;
                if (id == maskDisplayed.ID)
                { objsDisplayed.Add(f); }
            }

            // The same set instance is refilled rather than replaced.
            featuresToFilter.Clear();
            foreach (var item in objsDisplayed)
            {
                featuresToFilter.Add(item);
            }
        }

        /// <summary>
        /// Records the subset and its combined intersection, and adds its grids and summary rows.
        /// Returns -1 when there is no intersection; otherwise it returns the index of the subset's
        /// own summary row. A null subset throws.
        /// </summary>
        private int addSubset(Subset s)
        {
            if (s == null)
                throw new ArgumentNullException();

            sets.Add(s);
            Subset sx = GenerateIntersectionsAndData(s);
            // A null intersection is still appended, so sets and xsets keep the same length and
            // index.
            xsets.Add(sx);
            if (sx == null)
            { return -1; }

            // Grid page title, grid group, grid initializer
            AddGrid(s.Name, s, delegate() { return new RoiGridSource(this, s.Name, s, new HashSet<Feature>(sx.Objects)); });

            if (TrackMeasures.Count > 0)
                AddGrid(s.Name + " - Track", s, delegate() { return new TrackGridSource(this, s.Name + "- Track", s, new HashSet<Feature>(sx.Objects)); }); 

            int index;
            // Insert the new subset as the first un-field-specific row
            for (index = 3; index < summarySrc.Rows.Count; index++)
            {
                // The scan starts at row 3 and stops at the first row that has an FOV. For
                // example, if rows 3–4 are subsets and row 5 is a field, the new row goes in at 5.
                // With no field row, it is appended at the end.
                if (summarySrc.Rows[index].Fov != null)
                { break; }
            }
            summarySrc.Rows.Insert(index, new RowInfo(DataManager.Instance.GetSampleID(sx), null, s, sx.Objects.Count, Color.Empty));
            // Set the new row's color. If there is a color, cascade it to row with associated xsets
            Color rowColor = Color.Empty;
            if (s.Tags["LabelColor"] != null) 
            { 
                // The label color gets an alpha of 40 out of 255 and is reused for this subset's
                // per-field rows. Without a LabelColor, those rows get Color.Empty.
                rowColor = Color.FromArgb(40, (Color)s.Tags["LabelColor"]);
                summarySrc.Rows[index].BackColor = rowColor; 
            }
            // sets will always be white at the beginning of each page. xsets will alternate between white/gray for same page objects
            int objCount = sx.Objects.Count;

            // For each field row below (Fov set, Sub null) that has an intersection in subs[s], an
            // intersection row is inserted under that field.
            if (subs.ContainsKey(s))
            {
                for (int i = index+1; i < summarySrc.Rows.Count; i++)
                {
                    Field f = summarySrc.Rows[i].Fov;
                    if (f != null && summarySrc.Rows[i].Sub == null && subs[s].TryGetValue(f, out Subset intSet))
                    {
                        // When hideEmptyXSets is on, empty intersections get no row.
                        if (!this.hideEmptyXSets || intSet.Objects.Count != 0)
                        {
                            // Steps past the field row and then past any subset rows already under
                            // it. The new row lands just before the next field row, or at the end.
                            ++i;
                            // Insert the new subet after the last row that does not belong to another subset
                            while (i < summarySrc.Rows.Count)
                            {
                                if (summarySrc.Rows[i].Sub == null)
                                    break;
                                ++i;
                            }

                            summarySrc.Rows.Insert(i, new RowInfo(DataManager.Instance.GetSampleID(intSet), f, s, intSet.Objects.Count, rowColor));
                            if (this.hideEmptyXSets)
                            {
                                // objCount starts at the combined object count, and each inserted
                                // row subtracts its own count. For example, with 10 objects, FOV1
                                // holding 6 and FOV2 holding 4, the scan stops after FOV2.
                                if ((objCount -= intSet.Objects.Count) == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }                
            }

            return index;
        }
        /// <summary>
        /// Returns null for a null or empty subset. Otherwise it intersects the subset with every
        /// FOV at the current z and t, stores the per-FOV map in subs, generates statistics for the
        /// union and for each intersection, and returns the union as a new Subset.
        /// </summary>
        private Subset GenerateIntersectionsAndData(Subset subset)
        {
            if (subset == null || subset.Objects.Count == 0)
                return null;

            // Only the first object decides the type: the whole subset is matched against
            // trajectories or against primary objects.
            bool isTraj = CollUtil.First(subset.Objects).IsTrajectoryHead;

            Subset intersection = new Subset() { Name = subset.Name };
            intersection.Tags["DecisionRecipeName"] = subset.Tags["DecisionRecipeName"];
            intersection.Tags["Subset"] = subset;

            // Is there an xsub for this subset that is not on this cord?
            Dictionary<Field, Subset> intersections = new Dictionary<Field, Subset>();

            for (int f = 0; f < fovs.Count; f++)
            {
                ISet<Feature> objs;
                if (isTraj)
                {
                    objs = new HashSet<Feature>(subset.Objects);
                    objs.IntersectWith(fovs[f].GetTrajectories());
                }
                else
                {
                    objs = new HashSet<Feature>(subset.Objects);
                    objs.IntersectWith(fovs[f].GetPrimaryObjects(z, t, true));
                }

                HashSet<Feature> features = new HashSet<Feature>(objs.Cast<Feature>());

                // Intersect the subset with the cordinate                
                intersection.Objects.UnionWith(features);
                Subset interSub = new Subset(features) { Name = subset.Name };
                interSub.Tags["DecisionRecipeName"] = subset.Tags["DecisionRecipeName"];
                interSub.Tags["FOV"] = fovs[f];
                interSub.Tags["Subset"] = subset;
                // Every FOV gets an entry, even an empty one.
                intersections[fovs[f]] = interSub;
            }

            if (intersection.Objects.Count == 0)
            { // We want to allow the user to select objects that are not in this cordinate.  We need to clone the subset and assign it to the FOV
                // If hiding is off and any object belongs to one of the listed FOVs, the empty map
                // is stored and the empty union returned, with no data generated. Otherwise null
                // is returned and subs is left untouched.
                if (!this.hideEmptyXSets)
                {
                    foreach (Feature obj in subset.Objects)
                    {
                        for(int n = 0; n < fovs.Count; ++n)
                        {
                            if (obj.Field == fovs[n])
                            {
                                subs[subset] = intersections;
                                return intersection;
                            }
                        }
                    }
                }
                return null;
            }
                
            // Create a new Subset with the unique items and assign it to the subset
            subs[subset] = intersections;

            // The names are laid out as Count, then a Total and Mean pair per measure, in the same
            // order as the statistics rows that GenerateData builds.
            List<string> statNames = GetSummaryStatObjectMeasures();
            GenerateData(intersection, statNames);

            foreach (Subset v in intersections.Values)
            {
                GenerateData(v, statNames);
            }
            // The new names are put in front of the previous MostRecentMeasures, which is then
            // replaced.
            statNames.AddRange(DataManager.Instance.MostRecentMeasures);
            DataManager.Instance.MostRecentMeasures = statNames;

            return intersection;
        }
        private void GenerateData(Subset subset)
        {
            GenerateData(subset, GetSummaryStatObjectMeasures());
        }
        /// <summary>
        /// Computes, for each Z/T cell, the object count and the total and mean of each measure.
        /// Each row is stored as a series under the matching name in statNames. Cell index = t *
        /// maxDepth + z; for example, with maxDepth 3, t=1 and z=2 give 5.
        /// </summary>
        private void GenerateData(Subset subset, List<String> statNames)
        {
            Int32 maxDepth = 0;
            Int32 maxSpan = 0;
            for (int i = 0; i < this.fovs.Count; i++)
            {
                maxDepth = Math.Max(maxDepth, this.fovs[i].BaseDepth);
                maxSpan = Math.Max(maxSpan, this.fovs[i].BaseSpan);
            }

            // Uses the largest depth and span across all FOVs so that every FOV's cells fit in one
            // series. With no FOVs, every array is empty.
            Int32 maxSize = maxDepth * maxSpan;

            // count of objects
            Double[][] statistics = new Double[this.ObjMeasures.Count * 2 + 1][];
            statistics[0] = new Double[maxSize];
            for (Int32 obj = 0, stat = 1; obj < this.ObjMeasures.Count; ++obj)
            {
                statistics[stat++] = new Double[maxSize]; // total
                statistics[stat++] = new Double[maxSize]; // avg                
            }

            Int32 i2 = 0;
            for (Int32 k = 0; k < maxSpan; ++k)
            {
                for (Int32 k2 = 0; k2 < maxDepth; ++k2)
                {
                    ISet<Feature> objs = GetObjectsAtZT(subset.Objects, k2, k);

                    Int32[] sampleIDs = DataManager.Instance.AcquireSampleIDs(objs);

                    statistics[0][i2] = objs.Count;
                    for (Int32 obj = 0, stat = 1; obj < ObjMeasures.Count; ++obj)
                    {
                        Double[] temp = DataManager.Instance.GetValues(ObjMeasures[obj], sampleIDs);
                        Double val = 0.0, count = 0.0;
                        foreach (Double v in temp)
                        {
                            if (!Double.IsNaN(v))
                            {
                                val += (Double)v;
                                count++;
                            }
                        }
                        // NaN values are skipped. For example, 2, NaN and 4 give a total of 6 and
                        // a mean of 3. If no value is present, both the total and the mean are NaN
                        // rather than 0.
                        statistics[stat++][i2] = count < 1.0 ? Double.NaN : val;
                        statistics[stat++][i2] = count < 1.0 ? Double.NaN : val / count;
                    }
                    i2++;
                }
            }

            // The series are written inside an IgnoreMostRecentMeasuresSection, which is disposed
            // when the block ends.
            using (DataManager.IgnoreMostRecentMeasuresSection scopeRestore = new DataManager.IgnoreMostRecentMeasuresSection())
            {
                Int32 sampleID = DataManager.Instance.AcquireSampleID(subset);
                // statNames[s] pairs with statistics[s], so statNames must not be longer than
                // statistics.
                for (Int32 s = 0; s < statNames.Count; ++s)
                {
                    DataManager.Instance.AddSeries(statNames[s], sampleID, null, statistics[s], true);
                }
            }
        }

        /// <summary>
        /// Returns false when the FOV has no primary objects at the current z and t. Returns true
        /// without writing when no measures are found. Otherwise it computes Count plus a Mean and
        /// Total for each non-field measure over those objects, and writes them to the FOV as
        /// one-point series.
        /// </summary>
        public Boolean RegenerateDataForMeasurements(Field fov)
        {
            Dictionary<String, Double[]> newVals = new Dictionary<String, Double[]>();
            Int32 sampleID = DataManager.Instance.AcquireSampleID(fov);

            String[] allMsrs = null;

            ISet<Feature> neuronObjsForFov = fov.GetPrimaryObjects(this.z, this.t, false);
            if (neuronObjsForFov.Count > 0)
            {
                Int32[] fovNeuronIDs = DataManager.Instance.AcquireSampleIDs(neuronObjsForFov);
                // The measure names come only from the first object's sample.
                allMsrs = DataManager.Instance.GetAllMeasures(fovNeuronIDs[0], false);
            }
            else
            { return false; }

            if (allMsrs == null || allMsrs.Length == 0)
                return true;

            

            // Unlike QuantitativeAnalysisForm, Subsets in this grid do not have an 'Iter' measurement, series measures do not need to be weighted based on counts.
            List<String> order = new List<String>();
            {
                Double nullish = Double.NaN;

                Int32[] fovIDs = DataManager.Instance.AcquireSampleIDs(neuronObjsForFov);

                String key = "Count";
                Double[] val;
                // Each key gets a one-element array and is listed in order once, so the writes
                // below follow insertion order.
                if (!newVals.TryGetValue(key, out val))
                {
                    val = new Double[1] { nullish };
                    newVals[key] = val;
                    order.Add(key);
                }
                val[0] = neuronObjsForFov.Count;

                foreach (String s in allMsrs)
                {
                    if (!DataManager.Instance.IsFieldMeasure(s))
                    {
                        Double[] vals = DataManager.Instance.GetValues(s, fovIDs);
                        Statistics statTemp = new Statistics(vals, true);

                        key = "Mean of " + s;
                        if (!newVals.TryGetValue(key, out val))
                        {
                            val = new Double[1] { nullish };
                            newVals[key] = val;
                            order.Add(key);
                        }
                        // A measure with no counted values gets NaN rather than 0.
                        val[0] = statTemp.Count == 0 ? nullish : statTemp.Mean;

                        key = "Total of " + s;
                        if (!newVals.TryGetValue(key, out val))
                        {
                            val = new Double[1] { nullish };
                            newVals[key] = val;
                            order.Add(key);
                        }
                        val[0] = statTemp.Count == 0 ? nullish : statTemp.Sum;
                    }
                }


                // UpdateMostRecentMeasures is turned off during the writes and restored afterward.
                Boolean temp = DataManager.Instance.UpdateMostRecentMeasures;
                DataManager.Instance.UpdateMostRecentMeasures = false;

                ZTRange range = new ZTRange(this.z, this.t, this.z, this.t, 1, 1);
                foreach (String s in order)
                {
                    Double[] temp2 = null;
                    Measure msrInfo = DataManager.Instance.GetInfo(s);
                    Boolean bSeries = msrInfo != null ? msrInfo.IsSeries : false;
                    // Only names that DataManager knows as series measures are written. Any others
                    // are computed but not stored.
                    if (bSeries && newVals.TryGetValue(s, out temp2))
                    {
                        // The series covers the single cell at (z, t) and is flagged ForFovs.
                        DataManager.Instance.AddSeries(s, sampleID, range, temp2, true).ForFovs = true;
                    }
                }
                DataManager.Instance.UpdateMostRecentMeasures = temp;

                ObjectManager.Instance.Update(fov);
                // Move the order list into the MRM list
                List<string> mrm = new List<string>(newVals.Keys);
                mrm.AddRange(DataManager.Instance.MostRecentMeasures);
                DataManager.Instance.MostRecentMeasures = mrm;

                return true;
            }
        }

        /// <summary>
        /// For example, ObjMeasures of ["Area", "Length"] give Count, Total of Area, Mean of Area,
        /// Total of Length, Mean of Length.
        /// </summary>
        private List<String> GetSummaryStatObjectMeasures()
        {
            List<String> statNames = new List<String>();
            Int32 objCount = this.ObjMeasures.Count;
            
            statNames.Add("Count");
            for (Int32 objInfo = 0; objInfo < objCount; ++objInfo)
            {
                statNames.Add("Total of " + this.ObjMeasures[objInfo ]);
                statNames.Add("Mean of " + this.ObjMeasures[objInfo]);
            }

            return statNames;
        }

        /// <summary>
        /// Returns the objects at exactly (z, t). When there are none, it returns the fixed-T
        /// objects at any other coordinate instead. A null input or a negative z or t gives an
        /// empty set.
        /// </summary>
        private static ISet<Feature> GetObjectsAtZT(IEnumerable<Feature> objects, Int32 z, Int32 t)
        {
            if (objects == null || z < 0 || t < 0) { return new HashSet<Feature>(); }

            HashSet<Feature> exactCordinates = new HashSet<Feature>();
            HashSet<Feature> fixedTCoords = new HashSet<Feature>();
            foreach (Feature f in objects)
            {
                Feature temp = f;
                if (temp.Location.T != t || temp.Location.Z != z)
                {
                    // A fixed-T object is collected even if only its Z differs.
                    if (temp.IsFixedT) { fixedTCoords.Add(temp); }
                    continue;
                }
                exactCordinates.Add(temp);
            }
            return exactCordinates.Count > 0 ? exactCordinates : fixedTCoords;
        }

        /// <summary>
        /// Inserts a null grid and its initializer before the final slot, so the last slot stays
        /// last. grids and inits must already hold at least one entry, or Insert at Count-1 throws.
        /// A tab page is created only while there are fewer pages than grids.
        /// </summary>
        private void AddGrid(string name, object group, Func<AGridSource> init)
        {
            // all of these are set to null because they are the actual source of their rows
            this.grids.Insert(this.grids.Count - 1, null);
            this.inits.Insert(this.inits.Count - 1, init);

            TabBarPage page = null;

            
            // insert summary page before params page
            if (this.tabControl.TabBarPages.Count < this.grids.Count)
            {
                this.SuspendLayout();

                page = new TabBarPage(name);
                page.SplitBars = this.summaryPage.SplitBars;
                page.ThemesEnabled = this.summaryPage.ThemesEnabled;

                // Rebuilds the control list with the new page placed directly before paramsPage.
                // If paramsPage is absent, the new page is not added.
                List<Control> pages = new List<Control>();
                for (int i = 0; i < this.tabControl.Controls.Count; ++i)
                {
                    if (this.tabControl.Controls[i] == this.paramsPage)
                    { pages.Add(page);}
                    pages.Add(this.tabControl.Controls[i]);
                }
                this.tabControl.Controls.Clear();
                this.tabControl.Controls.AddRange(pages.ToArray());
                this.ResumeLayout();
            }
            else // just set props
            {
                // An existing page is reused, and index grids.Count-2 is the slot that was just
                // inserted.
                page = this.tabControl.TabBarPages[this.grids.Count-2];
            }
            page.Text = name;
            page.Tag = group;
        }

        /// <summary>
        /// Returns null for an index out of range. On first access it runs the initializer, caches
        /// the grid, places it in the tab page with the same index, applies oldSelection if one is
        /// given, and adds the stats overlay. Later calls return the cached grid and ignore
        /// oldSelection.
        /// </summary>
        private AGridSource GetGrid(int index, HashSet<Int32> oldSelection = null)
        {
            if (index < 0 || index >= this.grids.Count)
                return null;

            AGridSource temp = this.grids[index];
            if (temp == null)
            {
                temp = this.inits[index]() as AGridSource;
                // The tag stores the slot index on the grid control.
                temp.Grid.Tag = index;
                this.grids[index] = temp;

                TabBarPage page = this.tabControl.TabBarPages[index];
                if (page != null)
                {
                    page.Controls.Clear();
                    page.Controls.Add(temp.Grid);
                }
                temp.Grid.ResetVolatileData();
                temp.Sel = oldSelection == null ? temp.Sel : oldSelection;
                InitGridChildren(temp.Grid);
                LayoutGrid(temp.Grid);
            }
            return temp;
        }

        /// <summary>
        /// Setup the stat grid overlay on the supplied grid
        /// </summary>
        /// <param name="grid"></param>
        private void InitGridChildren(Syncfusion.Windows.Forms.Grid.GridControl grid)
        {
            // The handlers are removed first, so running this again on the same grid does not
            // attach them twice.
            grid.Layout -= this.HandleLayout;
            grid.LeftColChanged -= this.HandleLeftColChanged;

            grid.Controls.Clear();

            Syncfusion.Windows.Forms.Grid.GridControl stats = null;

            InitStatsGrid(grid, ref stats);

            // The child order matters: index 0 is a filler in the grid-line color, index 1 follows
            // the stats toggle, and index 2 is the stats grid that HandleLeftColChanged reads.
            grid.Controls.AddRange( new Control[] { new Control(), new Control(), stats} );
            grid.Controls[0].BackColor = grid.Properties.GridLineColor;
            grid.Controls[1].Visible = this.toggleStatsButton.Checked;
            stats.Visible = this.toggleStatsButton.Checked;
            grid.Layout += this.HandleLayout;
            grid.LeftColChanged += this.HandleLeftColChanged;
        }
        /// <summary>
        /// Re-lays out the overlay every time the grid lays itself out.
        /// </summary>
        private void HandleLayout(Object sender, LayoutEventArgs e)
        {
            LayoutGrid((Syncfusion.Windows.Forms.Grid.GridControl)sender);
        }
        private void HandleLeftColChanged(Object sender, Syncfusion.Windows.Forms.Grid.GridRowColIndexChangedEventArgs e)
        {
            Syncfusion.Windows.Forms.Grid.GridControl grid = (Syncfusion.Windows.Forms.Grid.GridControl)sender;
            
            // A grid without the three-child overlay is ignored.
            if (grid.Controls.Count < 3)
                return;

            Syncfusion.Windows.Forms.Grid.GridControl stats = grid.Controls[2] as Syncfusion.Windows.Forms.Grid.GridControl;
            if (stats == null)
                return;

            // Keeps the stats grid scrolled horizontally in step with the main grid.
            stats.LeftColIndex = grid.LeftColIndex;
        }
    }
}
