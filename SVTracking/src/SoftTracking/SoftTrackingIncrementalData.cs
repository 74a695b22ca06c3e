/*
 * Holds the working state for incremental soft tracking across frames. This covers the current
 * step's images, the tracking results gathered so far, the range of frames already processed, and
 * the previous frame's images kept as FENDEVO.SVImage. It also holds the recipe in use and the
 * full range. Each property simply stores or returns a reference, with no checks, copies or
 * events, so callers decide when each value is filled in and when it is read.
 */
using DravoNia.Imaging;
using ValbeVio.SVTracking.Data;
using FENDEVO;
using System.Windows;
using System.Xml.Serialization;

namespace ValbeVio.SVTracking.SoftTracking
{
    public class SoftTrackingIncrementalData
    {
        /// <summary>
        /// The images stay null until a caller assigns them.
        /// </summary>
        protected Image originalImg;
        protected Image confidenceImg;
        protected Image motionEnergyImg;
        protected Image eventDetectionImg;
        protected Image segmentationMask;
        /// <summary>
        /// Starts as an empty wrapper, so TrackingData is not null on a new instance unless null is
        /// assigned later.
        /// </summary>
        protected SoftTracking_m.SoftTrackingDataWrapper trackingData = new SoftTracking_m.SoftTrackingDataWrapper();

        /// <summary>
        /// Both start at 0, and no check keeps the first frame at or before the last.
        /// </summary>
        protected int firstProcessedFrame;
        protected int lastProcessedFrame;

        /// <summary>
        /// The previous-frame images use the SVImage type, unlike the current-frame Image fields.
        /// Only the reference is stored, so later changes the caller makes to that image show up
        /// here.
        /// </summary>
        protected FENDEVO.SVImage prevConfImg;
        protected FENDEVO.SVImage prevOrgImg;
        protected FENDEVO.SVImage prevSegMask;

        protected SoftTrackingSubRecipe recipe;

        protected ZTRange fullRange;

        public Image OriginalImg
        {
            get
            {
                return originalImg;
            }
            set
            {
                this.originalImg = value;
            }
        }
        public Image ConfidenceImg
        {
            get
            {
                return confidenceImg;
            }
            set
            {
                this.confidenceImg = value;
            }
        }
        public Image MotionEnergyImg
        {
            get
            {
                return motionEnergyImg;
            }
            set
            {
                this.motionEnergyImg = value;
            }
        }

        public Image EventDetectionImg
        {
            get
            {
                return this.eventDetectionImg;
            }
            set
            {
                this.eventDetectionImg = value;
            }
        }

        public Image SegmentationMask
        {
            get
            {
                return segmentationMask;
            }
            set
            {
                this.segmentationMask = value;
            }
        }
        public SoftTracking_m.SoftTrackingDataWrapper TrackingData
        {
            get
            {
                return trackingData;
            }
            // Replaces the whole results wrapper and accepts null.
            set
            {
                this.trackingData = value;
            }
        }

        public int FirstProcessedFrame
        {
            get
            {
                return firstProcessedFrame;
            }
            set
            {
                this.firstProcessedFrame = value;
            }
        }
        public int LastProcessedFrame
        {
            get
            {
                return lastProcessedFrame;
            }
            set
            {
                this.lastProcessedFrame = value;
            }

        }

        public FENDEVO.SVImage PrevConfImg
        {
            get
            {
                return prevConfImg;
            }
            set
            {
                this.prevConfImg = value;
            }
        }

        public FENDEVO.SVImage PrevOrgImg
        {
            get
            {
                return prevOrgImg;
            }
            set
            {
                this.prevOrgImg = value;
            }
        }

        public FENDEVO.SVImage PrevSegMask
        {
            get
            {
                return prevSegMask;
            }
            set
            {
                this.prevSegMask = value;
            }
        }

        public SoftTrackingSubRecipe Recipe
        {
            get
            {
                return recipe;
            }
            set
            {
                this.recipe = value;
            }
        }

        public ZTRange FullRange
        {
            get
            {
                return fullRange;
            }
            set
            {
                this.fullRange = value;
            }
        }
    }
}
