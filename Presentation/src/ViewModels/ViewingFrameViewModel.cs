/*
 * Plain data holder that gathers the pieces a viewing frame shows: the gallery viewer, hosted
 * views for the RDC and LUT tabs and named charts, per-channel behavior delegates and names, and
 * mask behavior delegates. The parameterless constructor leaves every property null; the full
 * constructor sets all of them except ZoomModel.
 */
using System;
using System.Collections.Generic;
using ValbeVio.Presentation.Views;

namespace ValbeVio.Presentation.ViewModels
{
    public class ViewingFrameViewModel
    {
        public ZoomBarViewModel ZoomModel{get;set;}
        public GalleryViewer Viewer{get;set;}
        public WinHostView RDCContent{get;set;}
        public WinHostView LUTContent{get;set;}
        public Dictionary<string, WinHostView> ChartContent{get;set;}
        public List<Delegate> ChannelBehavior{get;set;}
        public List<string> ChannelNames{get;set;}
        public List<Delegate> MaskBehavior{get;set;}

        /// <summary>
        /// Signature for loading the mask group at index i, handing back behaviors keyed by string
        /// through the out parameter.
        /// </summary>
        public delegate void MaskGroupLoad(int i, out Dictionary<string, Delegate> behavior);
        public delegate void TabSwitch(int i);
        public ViewingFrameViewModel() { }
        public ViewingFrameViewModel(GalleryViewer gv, WinHostView rdcTabContent,
            WinHostView lutTabContent, Dictionary<string, WinHostView> chartContent,
            List<Delegate> chanBehavior, List<string> chanNames, List<Delegate> maskBehavior)
        {
            Viewer = gv;
            RDCContent = rdcTabContent;
            LUTContent = lutTabContent;
            ChartContent = chartContent;
            ChannelBehavior = chanBehavior;
            ChannelNames = chanNames;
            MaskBehavior = maskBehavior;
        }
    }
}
