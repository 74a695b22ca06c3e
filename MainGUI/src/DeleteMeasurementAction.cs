/*
 * Undoable action that deletes one named measurement of a model's sample from the DataManager
 * singleton. OnInitState snapshots the measurement's kind, values and range, OnDo removes it, and
 * OnUndo re-adds it from that snapshot. Both OnDo and OnUndo then refresh the model's visible
 * RecognitionFrame views.
 */
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility.Job;
using System;

namespace ValbeVio.MainGUI
{
    public class DeleteMeasurementAction : SVAction
    {
        private readonly IModel model;
        private readonly string measure;
        private readonly string name;
        /// <summary>
        /// Snapshot filled by OnInitState and read by OnUndo.
        /// </summary>
        private double[] values;
        private bool isSeries;
        private ZTRange measureRange;

        public DeleteMeasurementAction(IModel model, string measure, string name = "Delete Measurement")
        {
            this.model = model;
            this.measure = measure;
            this.name = name;
            this.values = null;
            this.isSeries = false;
        }

        public override string Name => name;

        protected override bool OnInitState()
        {
            DataManager dm = DataManager.Instance;
            // Decides which Add call OnUndo uses to restore the data.
            this.isSeries = dm.IsSeries(measure);
            this.values = dm.GetSeries(measure, model, out measureRange);

            // Reference comparison with DataManager's missing-array marker, so a failed lookup
            // makes initialisation return false.
            bool result = this.values != DataManager.MissingArrayValue;
            return result;
        }

        protected override bool OnDo()
        {
            DataManager dm = DataManager.Instance;
            dm.Remove(dm.GetSampleID(model), measure);

            UpdateViews();
            return true;

        }

        protected override bool OnUndo()
        {
            DataManager dm = DataManager.Instance;

            if (isSeries)
                dm.AddSeries(measure, dm.GetSampleID(model), this.measureRange, this.values);
            else
                dm.AddStat(measure, dm.GetSampleID(model), this.values[0]);

            UpdateViews();
            return true;
        }

        private void UpdateViews()
        {
            IView[] views = ViewManager.Instance.GetViews(model);
            Array.ForEach<IView>(views, view =>
            {
                RecognitionFrame recView = view as RecognitionFrame;
                // Views of other types, and hidden frames, are left untouched.
                if ((recView != null) && recView.Visible)
                {
                    recView.DataControl.Reconfigure();
                    recView.UpdateCharts();
                }
            });
        }
    }
}
