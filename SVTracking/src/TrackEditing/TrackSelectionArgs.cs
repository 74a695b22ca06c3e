/*
 * Event data for a selection change, listing the features newly selected and the features
 * deselected.
 */
using System;
using System.Collections.Generic;
using DravoNia.Imaging;

namespace ValbeVio.SVTracking.TrackEditing
{
    public class TrackSelectionArgs : EventArgs
    {
        public List<Feature> newFeaturesSelected = new List<Feature>();
        public List<Feature> featuresDeselected = new List<Feature>();
    }
}
