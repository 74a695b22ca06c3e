/*
 * Records one track edit as it passes through commit, undo and redo: the tracks and time frame
 * involved, history info, the track heads to remove and add, and the snapped mask pixels with
 * their prior values at matching indexes.
 */
using System;
using System.Collections.Generic;

using DravoNia.Imaging;
using DravoNia.Imaging.History;

namespace ValbeVio.SVTracking.TrackEditing
{
    public class TrackAddRemoveArgs:EventArgs
    {
        public Feature Track1Involved;
        public Feature Track2Involved;
        public int EditTimeframe;
        public HistoryRecordInfo info;
        public List<Feature> completeFeatureToRemove = new List<Feature>();
        public List<Feature> featureHeadsToAdd = new List<Feature>();
        public List<Feature> individualFeaturesRemoved = new List<Feature>();

        public List<FourCoord> snappedLocs = new List<FourCoord>();
        public List<int> origSnapLocColor = new List<int>();

        public TrackEditActionType type = TrackEditActionType.None;
        public UndoRedoStatus undoRedoStatus = UndoRedoStatus.NEITHER;
    }
}
