using ValbeVio.MainGUI.Views.Imaging;
using System;
using ValbeVio.MainGUI.Controls.RenderingTreeControls;
using ValbeVio.MainGUI.Views;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Describes the gating on one axis: the measure, how it is compared, and the lower and upper
    /// limits.
    /// </summary>
    public class GatingRuleEventArgs
    {
        public String MeasureName = String.Empty;

        public GatingComparisonType GatingType;
        public double LowerLimit;
        public double UpperLimit;
        public Boolean changed;
    }

    public class GatingChangedEventArgs : EventArgs
    {
        public GatingRuleEventArgs XAxisRule;
        public GatingRuleEventArgs YAxisRule;
    }

    /// <summary>
    /// The responsibility of this class is to keep all control in informed about any
    /// gating changes. Kind of an event bus.
    /// </summary>
    public class GatingRuleLinker 
    {
 

        /// Register here for changes that require a redetermination of the population to display
        public GatingChangedEventHandler GatingRuleChanged;
        /// <summary>
        /// Last payload sent, so a view that subscribes later can catch up. It is stored only when
        /// at least one handler is attached.
        /// </summary>
        public GatingChangedEventArgs LastGatingRuleChangedEvent;
        public GatingChangedEventHandler GatingRangeChanged;
        public GatingChangedEventArgs LastGatingRangeChangedEvent;

        /// <summary>
        /// When no handler is attached, the event is dropped and LastGatingRuleChangedEvent keeps
        /// its earlier value.
        /// </summary>
        public void NotifyGatingRuleChanged(object sender, GatingChangedEventArgs e)
        {
            if (GatingRuleChanged != null) {
                LastGatingRuleChangedEvent = e;
                GatingRuleChanged(sender, e);
            }
        }

        /// <summary>
        /// Same behaviour as rule changes, but for range edits; the two are stored separately.
        /// </summary>
        public void NotifyGatingRangeChanged(object sender, GatingChangedEventArgs e)
        {
            if (GatingRangeChanged != null)
            {
                LastGatingRangeChangedEvent = e;
                GatingRangeChanged(sender, e);
            }

        }
    }
}
