/*
 * Carries one measurement change to event handlers: the measurement key, the IGVData model it
 * belongs to, and the kind of collection change. All three values are fixed when the object is
 * built.
 */
using System.Collections.Specialized;
using ValbeVio.MainGUI.ImageService;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility;
using System;

namespace ValbeVio.MainGUI.Model.GalleryViewer {
    public class MeasurementArgs : EventArgs {
        public MeasurementArgs(string key, IGVData model, NotifyCollectionChangedAction action) {
            // An empty key is rejected the same way as a null one, with ArgumentNullException.
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");
            if (model == null) throw new ArgumentNullException("model");

            this.Model = model;
            this.MeasurementKey = key;
            this.Action = action;
        }

        public NotifyCollectionChangedAction Action { get; private set; }
        public IGVData Model { get; private set; }
        public string MeasurementKey { get; private set; }
    }
}
