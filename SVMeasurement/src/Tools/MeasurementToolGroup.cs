/*
 * Gathers measurement tools into one group: AddTool appends a tool and sets its ToolGroup back to
 * this group, and InGroup tests membership. Assigning ViewModel also passes the same model to the
 * annotations panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.SVMeasurement.Views;

namespace ValbeVio.SVMeasurement.Tools
{
    class MeasurementToolGroup
    {
        public AnnotationsPanel AnnotationsDisplay { get; set; }
        private FieldListViewModel viewModel;
        public FieldListViewModel ViewModel
        {
            get
            {
                return this.viewModel;
            }
            set
            {
                this.viewModel = value;
                // AnnotationsDisplay must be assigned before ViewModel, since this line
                // dereferences it.
                this.AnnotationsDisplay.ViewModel = this.viewModel;
            }
        }

        private List<MeasurementTool> tools = new List<MeasurementTool>();
        public MeasurementToolGroup(SVActionController actionController)
        {
        }

        public List<MeasurementTool> Tools
        {
            get
            {
                return tools;
            }
        }

        public void AddTool(MeasurementTool newTool)
        {
            tools.Add(newTool);
            // There is no duplicate check, so adding one tool twice lists it twice.
            newTool.ToolGroup = this;
        }


        public bool InGroup(IGalleryTool tool)
        {
            // Tools added straight to the Tools list count here too, even without a ToolGroup
            // link.
            return (this.tools.Contains<IGalleryTool>(tool));
        }
    }
}
