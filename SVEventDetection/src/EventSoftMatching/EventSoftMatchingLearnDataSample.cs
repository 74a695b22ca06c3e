/*
 * Serializable learning sample for event soft matching. The base sample stores the learned image,
 * id and the want, don't-want and background regions through setData, and this subclass adds a
 * list of measure names.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Utility;

using ValbeVio.SVRecognition;
using ValbeVio.SVRecognition.SoftMatching;

namespace ValbeVio.SVEventDetection.EventSoftMatching
{
    [Serializable]
    public class EventSoftMatchingLearnDataSample : SoftMatchingLearnDataSample
    {
        public List<string> LearnedMeasures = new List<string>();
        public EventSoftMatchingLearnDataSample() : base() { }
        public EventSoftMatchingLearnDataSample(IModel learnedImage, int id, ArrayList wantRegions, ArrayList dontwantRegions, ArrayList backgroundRegions, List<string> learnedMeasures)
            : base()
        {
            base.setData(learnedImage, id, wantRegions, dontwantRegions, backgroundRegions);

            this.LearnedMeasures.Clear();
            // The names go into this sample's own list, so later changes to the caller's list
            // don't reach it; a null argument leaves the list empty.
            if (learnedMeasures != null) this.LearnedMeasures.AddRange(learnedMeasures);
        }
    }
}
