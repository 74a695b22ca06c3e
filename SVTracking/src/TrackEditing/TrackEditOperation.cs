/*
 * Holds the lists of features removed and added by one track edit.
 */
using System.Collections.Generic;
using DravoNia.Imaging;

namespace ValbeVio.SVTracking.TrackEditing
{
    public class TrackEditOperation
    {
        public List<Feature> FeaturesRemoved = new List<Feature>();
        public List<Feature> FeaturesAdded = new List<Feature>();
    }
}
