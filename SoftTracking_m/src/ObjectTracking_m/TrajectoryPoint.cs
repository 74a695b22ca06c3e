using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.Serialization;
using System.Collections.Generic;  // required for Dictionary to save measurements in MATLAB handle

using DravoNia.Modeling;
using DravoNia.Imaging;

namespace ObjectTracking_m
{
    /// <summary>
    /// Matches Matlab handle class "Trajectory Point"
    /// </summary>
    [Serializable()]
    [System.Reflection.DefaultMember("Item")]
    public class TrajectoryPoint
    {
        //
        // Fields
        //
        #region protected data

        protected int             id               ;   // unique trajectory ID
        /// <summary>
        /// Set by property but never copied by setFrom, so a copied point keeps its own group ID.
        /// </summary>
        protected int             groupid          ;   // tracker groupID
        protected int             trajPos          ;   // index of the object position within its trajectory
        protected double          xLoc             ;   // X-coord of the trajectory's object
        protected double          yLoc             ;   // Y-coord of the trajectory's object
        protected double          zLoc             ;   // Z-coord of the trajectory's object
        protected int             frameNum         ;   // absolute frame corresponding to trajPos in its trajectory
        protected int             objectSize       ;   // (pixels)
        protected int             sharingTindex    ;   // cluster ID or trajectory ID with which it shares tPoints
        protected int             roiX0            ;   // top left corner of object position
        protected int             roiY0            ;   // top left corner of object position
        protected int             roiX1            ;   // bottom right corner of object position
        protected int             roiY1            ;   // bottom right corner of object position
        protected int             state            ;   // object's state
        protected int             modeledState     ;   // modeled state
        /// <summary>
        /// Copied by setFrom along with every other field here except groupid.
        /// </summary>
        protected double          matchScore       ;   // tracker pinton's match score with its assigned trajectory object
        protected int             maxConfidence    ;   // max confidence for the trajectory point
        protected double          avgConfidence    ;   // average confidence across 'n' frames
        protected double          meanIntensity    ;   // single mean intensity value of the trajectory point
        protected double          trackPointMeanIntensity	;
        protected double          outsideRingMeanIntensity;
        protected double          medianIntensity  ;   // median intensity for each trajectory point
        protected double          avgIntensity     ;   // average intensity across 'num sliding frames' for every trajectory point
        protected double[]        histPctIntensity ;   // holds the bin for the image histogram
        protected double          velocityMag      ;   // (pixels*frames^-1) -> (pixels/frames)
        /// <summary>
        /// Stored as given; nothing in this class clamps it to the stated range.
        /// </summary>
        protected double          velocityAngle    ;   // {-pi .. pi} measured from the x-axis anti-clockwise
        protected double          linearDistance   ;   // pixels
        protected double          avgLinearDistance;   // running avg distance traveled from  traj start to tPoint
        protected double          curvatureDistance;   // total distance traveled as per the curvature of motion
        protected double          avgCurvatureDistance  ;   // running avg distance traveled from  traj start to tPoint
        protected double          curvatureRate         ;   // ratio of linear displacement to the cumalative distance traveled
        protected double          lcDistanceRatio  ;   // ratio of linear displacement to the cumalative distance traveled

        #endregion protected data

        // Create Dictionary for Measurements
        [OptionalField(VersionAdded=1)]
        public Dictionary<String,Double> Measurements;
        
        [System.ComponentModel.Category("Component")]
        public int ID
        {
            get			{ return id;			 }
            set			{ id = value;			 }
        }
        
        [System.ComponentModel.Category("Component")]
        public int GroupID
        {
            get			{ return groupid;			 }
            set			{ groupid = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public int TrajPos
        {
            get			{ return trajPos;			 }
            set			{ trajPos = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double XLoc
        {
            get			{ return xLoc;			 }
            set			{ xLoc = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double YLoc
        {
            get			{ return yLoc;			 }
            set			{ yLoc = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double ZLoc
        {
            get         { return zLoc;           }
            set         { zLoc = value;          }
        }

        /// <summary>
        /// The ROI bounds are stored as int but exposed as double; assigning 12.9 keeps 12 and -3.7
        /// keeps -3, since the cast truncates toward zero.
        /// </summary>
        [System.ComponentModel.Category("Component")]
        public double RoiX0
        {
            get			{ return roiX0;			 }
            set			{ roiX0 = (int)value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double RoiY0
        {
            get			{ return roiY0;			 }
            set			{ roiY0 = (int)value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double RoiX1
        {
            get			{ return roiX1;			 }
            set			{ roiX1 = (int)value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double RoiY1
        {
            get			{ return roiY1;			 }
            set			{ roiY1 = (int)value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public int FrameNum
        {
            get         { return frameNum;       }
            set         { frameNum = value;      }
        }

        [System.ComponentModel.Category("Component")]
        public int State
        {
            get			{ return state;			 }
            set			{ state = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public int ModeledState
        {
            get			{ return modeledState;			 }
            set			{ modeledState = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double MatchScore
        {
            get			{ return matchScore;			 }
            set			{ matchScore = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public int ObjectSize
        {
            get			{ return objectSize;			 }
            set			{ objectSize = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public int SharingTIndex
        {
            get			{ return sharingTindex;			 }
            set			{ sharingTindex = value;			 }
        }

        //
        // intensity related props
        //
        #region intensity related properties

        [System.ComponentModel.Category("Component")]
        public int MaxConfidence
        {
            get			{ return maxConfidence;			 }
            set			{ maxConfidence = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double AvgConfidence
        {
            get         { return avgConfidence;          }
            set         { avgConfidence = value;         }
        }

        [System.ComponentModel.Category("Component")]
        public double MeanIntensity
        {
            get			{ return meanIntensity;			 }
            set			{ meanIntensity = value;			 }
        }
#region intensity props
        [System.ComponentModel.Category("Component")]
        public double TrackPointMeanIntensity
        {
            get			{ return trackPointMeanIntensity;			 }
            set			{ trackPointMeanIntensity = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double OutsideRingMeanIntensity
        {
            get			{ return outsideRingMeanIntensity;			 }
            set			{ outsideRingMeanIntensity = value;			 }
        }
        [System.ComponentModel.Category("Component")]
        public double MedianIntensity
        {
            get			{ return medianIntensity;			 }
            set			{ medianIntensity = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double AvgIntensity
        {
            get			{ return avgIntensity;			 }
            set			{ avgIntensity = value;			 }
        }
        
        /// <summary>
        /// The setter copies into the existing array rather than replacing it, allocating a new
        /// array first when histPctIntensity is missing or shorter than the new value.
        /// </summary>
        [System.ComponentModel.Category("Component")]
        public double[] HistPctIntensity
        {
            get			{ return histPctIntensity;			 }
            // On a fresh point, or when the stored array is too short, a new target is allocated.
            set
            {
                if ( histPctIntensity == null || histPctIntensity.Length < value.Length ) {
                    histPctIntensity = new double[value.Length];
                }
                System.Array.Copy(value, histPctIntensity, value.Length);
            }
        }
#endregion  // intensity props

        #endregion  // intensity related properties

        //
        // kinematics relate properties
        //
        #region kinematics

        [System.ComponentModel.Category("Component")]
        public double VelocityMag
        {
            get			{ return velocityMag;			 }
            set			{ velocityMag = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double VelocityAngle
        {
            get			{ return velocityAngle;			 }
            set			{ velocityAngle = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double LinearDistance
        {
            get			{ return linearDistance;			 }
            set			{ linearDistance = value;			 }
        }

        // Avg Linear Distance
        [System.ComponentModel.Category("Component")]
        public double AvgLinearDistance
        {
            get			{ return avgLinearDistance;			 }
            set			{ avgLinearDistance = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double CurvatureDistance
        {
            get			{ return curvatureDistance;			 }
            set			{ curvatureDistance = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double AvgCurvatureDistance
        {
            get			{ return avgCurvatureDistance;			 }
            set			{ avgCurvatureDistance = value;			 }
        }

        [System.ComponentModel.Category("Component")]
        public double CurvatureRate
        {
            get         { return curvatureRate;          }
            set         { curvatureRate = value;         }
        }

        [System.ComponentModel.Category("Component")]
        public double LCDistanceRatio
        {
            get         { return lcDistanceRatio;        }
            set         { lcDistanceRatio = value;       }
        }

        #endregion  // kinematics


		//
		// Constructors
		//
		#region Constructors and Destructors

        //
        // Default constructor
        //
        public TrajectoryPoint()
        { 
            // assign Dictionary() to new object
            Measurements =  new Dictionary<string, double>();
        }  // TrajectoryPoint()

        #endregion Constructors and Destructors

        #region Public methods
        
        /// <summary>
        /// Copies every field from other except groupid and Measurements, so the group ID and
        /// measurements dictionary of this point stay as they were.
        /// </summary>
        public void setFrom(TrajectoryPoint other)
        {
            // A null source leaves this point unchanged instead of clearing it.
            if ( other == null ) {
                return;
            }

            id                     = other.id;
            trajPos                = other.trajPos;
            xLoc                   = other.xLoc;
            yLoc                   = other.yLoc;
            zLoc                   = other.zLoc;
            frameNum               = other.frameNum;
            objectSize             = other.objectSize;
            sharingTindex          = other.sharingTindex;
            roiX0                  = other.roiX0;
            roiY0                  = other.roiY0;
            roiX1                  = other.roiX1;
            roiY1                  = other.roiY1;
            state                  = other.state;
            modeledState           = other.modeledState;
            matchScore             = other.matchScore;
            maxConfidence          = other.maxConfidence;
            avgConfidence          = other.avgConfidence;

            // The histogram is deep-copied so later edits to either point's array do not show in
            // the other; a null source histogram becomes null here too.
            if ( other.histPctIntensity == null ) {
                histPctIntensity       = null;
            } else {
                int len = other.histPctIntensity.Length;
                histPctIntensity = new double[len];
                System.Array.Copy(other.histPctIntensity, histPctIntensity, len);
            }

            meanIntensity          = other.meanIntensity;

            // intensity ext eng
            trackPointMeanIntensity = other.trackPointMeanIntensity;
            outsideRingMeanIntensity = other.outsideRingMeanIntensity;

            medianIntensity        = other.medianIntensity;
            avgIntensity           = other.avgIntensity;
            velocityMag            = other.velocityMag;
            velocityAngle          = other.velocityAngle;
            linearDistance         = other.linearDistance;
            avgLinearDistance      = other.avgLinearDistance;
            curvatureDistance      = other.curvatureDistance;
            avgCurvatureDistance   = other.avgCurvatureDistance;
            curvatureRate          = other.curvatureRate;
            lcDistanceRatio        = other.lcDistanceRatio;
        }  // setFrom()

        /// <summary>
        /// Only suppresses finalization; the class holds no unmanaged resources and this method
        /// releases nothing.
        /// </summary>
        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }  // Dispose()

        #region Static methods
        /// <summary>
        /// State codes compared against State and ModeledState; the numbers must match those used
        /// by whatever produced the states, so they should not be renumbered.
        /// </summary>
        public static int ALG_STABLE_STATE_VAL()    { return 1;             }
        public static int ALG_UNSTABLE_STATE_VAL()  { return 4;             }
        public static int ALG_END_SL_STATE_VAL()    { return 10;             }
        public static int ALG_END_USL_STATE_VAL()   { return 11;             }
        public static int ALG_END_MOMENTUM_STATE_VAL()   { return 12;        }

        public static int ALG_NEW_SL_STATE_VAL()    { return 7;           }
        public static int ALG_DIVISION_STATE_VAL()    { return 15;           }
        public static int ALG_SPLITING_STATE_VAL()   { return 16;        }
        
        public static int ALG_MERGING_STATE_VAL()   { return 17;        }
        public static int ALG_REEMERGE_STATE_VAL()   { return 18;        }
        #endregion

        #endregion Public methods
    }  // TrajectoryPoint
}
