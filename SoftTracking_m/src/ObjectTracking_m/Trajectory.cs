/*
 * Holds one tracked object's path as an array of TrajectoryPoint objects plus whole-path summary
 * values derived from the points' XLoc and YLoc. Both constructors go through allocate, which
 * first calls deallocate to reset the ID, frame and summary fields and dispose any old points,
 * then builds fresh points. Callers fill the points and set StartFrame and EndFrame;
 * calculateTrajectoryMeasurement then derives step sums, path length, displacement and their
 * per-frame averages. Directedness measures the displacement from the first point to a chosen
 * point and needs a non-null point array.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.Serialization;

using DravoNia.Modeling;
using DravoNia.Imaging;
using System.Collections.Generic;  // required for Dictionary to save measurements in MATLAB handle

namespace ObjectTracking_m
{
    [Serializable()]
    public class Trajectory : DravoNia.Modeling.ModelBase
    {
        //
        // Fields
        //

        #region protected data

        protected  bool   isDisposed               ;

        /// <summary>
        /// Set to -1 by deallocate, so a newly allocated trajectory has ID -1 until a caller
        /// assigns one.
        /// </summary>
        protected  int    id                     ;
        protected  int    maxLength              ;
        /// <summary>
        /// allocate does not set this; it stays 0 after allocation until FrameCount is assigned,
        /// and EndIndex is computed from it.
        /// </summary>
        protected  int    frameCount             ;

        /// <summary>
        /// Both frame fields are -1 after deallocate; calculateTrajectoryMeasurement divides
        /// distances by endFrame - startFrame.
        /// </summary>
        protected  int    startFrame             ;
        protected  int    endFrame               ;
        /// <summary>
        /// No setter here and deallocate sets it to 0, so StartIndex and ArrayOffset read 0 unless
        /// a derived class changes it.
        /// </summary>
        protected  int    arrayOffset            ;
        /// <summary>
        /// Filled by calculateTrajectoryMeasurement with the sum of consecutive-point differences
        /// along each axis.
        /// </summary>
        protected  double sumVx                  ;
        protected  double sumVy                  ;
        protected  double sumVz                  ;
        /// <summary>
        /// Sums of the squared consecutive-point differences, filled alongside the plain sums.
        /// </summary>
        protected  double sqSumVx                ;
        protected  double sqSumVy                ;
        protected  double sqSumVz                ;

        /// <summary>
        /// Straight-line displacement from the first to the last point.
        /// </summary>
        protected  double linearDistance         ;
        protected  double avgLinearDistance      ;

        /// <summary>
        /// Sum of the step lengths between consecutive points, so it is at least as large as
        /// linearDistance for the same path.
        /// </summary>
        protected  double curvatureDistance      ;
        protected  double avgCurvatureDistance   ;
        protected  double curvatureRate          ;

        /// <summary>
        /// Displacement as a percentage of path length: 100 for a straight path, lower for a
        /// winding one.
        /// </summary>
        protected  double lcDistanceRatio          ;

        /// <summary>
        /// Stays null when allocate gets a size of 0 or less.
        /// </summary>
        protected  TrajectoryPoint[] trajPoints  ;

        #endregion protected data

        // Create Dictionary for Measurements
        [OptionalField(VersionAdded=1)]
        public Dictionary<String,Double> Measurements;

        //
        // Properties
        //
        #region properties

        [System.ComponentModel.Category("Component")]
        public int MaxLength
        {
            get			{ return maxLength;  }
            set			{ maxLength = value; }
        }
        
        [System.ComponentModel.Category("Component")]
        public int ID
        {
            get			{ return id;  }
            set			{ id = value; }
        }
        
        [System.ComponentModel.Category("Component")]
        public int FrameCount
        {
            get			{ return frameCount;  }
            set			{ frameCount = value; }
        }
        
        [System.ComponentModel.Category("Component")]
        public int StartFrame
        {
            get			{ return startFrame;  }
            set			{ startFrame = value; }
        }

        [System.ComponentModel.Category("Component")]
        public int EndFrame
        {
            get			{ return endFrame;  }
            set			{ endFrame = value; }
        }
        

        //
        // Indexes in the frame list that this trajectory spans.
        // These are 0-based.
        //
        [System.ComponentModel.Category("Component")]
        public int StartIndex
        {
            get			{ return arrayOffset;  }
        }

        [System.ComponentModel.Category("Component")]
        public int EndIndex
        {
            // With an offset of 0 and frameCount 5, EndIndex is 4; with frameCount 0, as right
            // after allocate, EndIndex is -1.
            get         { return arrayOffset + frameCount - 1;  }
        }

        [System.ComponentModel.Category("Component")]
        public int ArrayOffset
        {
            get			{ return arrayOffset;  }
        }
        
        [System.ComponentModel.Category("Component")]
        public double SumVx
        {
            get			{ return sumVx;  }
            set			{ sumVx = value; }
        }
        
        [System.ComponentModel.Category("Component")]
        public double SumVy
        {
            get			{ return sumVy;  }
            set			{ sumVy = value; }
        }
        
        [System.ComponentModel.Category("Component")]
        public double SumVz
        {
            get         { return sumVz;  }
            set         { sumVz = value; }
        }
        
        [System.ComponentModel.Category("Component")]
        public double SqSumVx
        {
            get			{ return sqSumVx;  }
            set			{ sqSumVx = value; }
        }
        
        [System.ComponentModel.Category("Component")]
        public double SqSumVy
        {
            get			{ return sqSumVy;  }
            set			{ sqSumVy = value; }
        }

        [System.ComponentModel.Category("Component")]
        public double SqSumVz
        {
            get         { return sqSumVz;  }
            set         { sqSumVz = value; }
        }
        
        #region kinematics

        [System.ComponentModel.Category("Component")]
        public double LinearDistance
        {
            get			{ return linearDistance;  }
            set			{ linearDistance = value; }
        }

        [System.ComponentModel.Category("Component")]
        public double AvgLinearDistance
        {
            get			{ return avgLinearDistance;  }
            set			{ avgLinearDistance = value; }
        }

        [System.ComponentModel.Category("Component")]
        public double CurvatureDistance
        {
            get			{ return curvatureDistance;  }
            set			{ curvatureDistance = value; }
        }

        [System.ComponentModel.Category("Component")]
        public double AvgCurvatureDistance
        {
            get			{ return avgCurvatureDistance;  }
            set			{ avgCurvatureDistance = value; }
        }

        [System.ComponentModel.Category("Component")]
        public double CurvatureRate
        {
            get			{ return curvatureRate;			 }
            set			{ curvatureRate = value;			 }
        }
        
        [System.ComponentModel.Category("Component")]
        public double LCDistanceRatio
        {
            get         { return lcDistanceRatio;        }
            set         { lcDistanceRatio = value;       }
        }
        #endregion // kinematics

        #region trajectory points
        [System.ComponentModel.Category("Component")]
        public TrajectoryPoint this[int index]
        {
            get
            {
                // Out-of-range indexes and a null array yield null instead of throwing, so callers
                // must check the result.
                return
                    ((trajPoints==null)||(index<0)||(index>=trajPoints.Length)) ? ((TrajectoryPoint)null) :
                        ((TrajectoryPoint)(trajPoints[index]));
            }
        }
        #endregion // trajectory points

        #endregion properties

		#region Constructors and Destructors

		//
		// Local constructor
		//
        // This is used to make a Trajectory with numFrames points
        //
        public Trajectory(int numFrames)
		{
            // assign Dictionary() to new object
            Measurements =  new Dictionary<string, double>();

		    // allocate is virtual, so an override runs here before a derived class's constructor
		    // body has run.
		    allocate(numFrames);
		}

		//
		// Local constructor
		//
        // This is used to make an empty Trajectory
        //
        public Trajectory()
		{
            // assign Dictionary() to new object
            Measurements =  new Dictionary<string, double>();

			// With size 0 no array is created, so trajPoints stays null and
			// Directedness would throw on an empty trajectory.
			allocate(0);
		}
		#endregion Constructors and Destructors

		#region Public methods
		
        /// <summary>
        /// Derives the trajectory-level kinematic fields from the point coordinates. Set StartFrame
        /// and EndFrame first, because the averages divide by their difference.
        /// </summary>
        public void calculateTrajectoryMeasurement()
        {
            // handle trajectory point but there were no velocities computed yet
            if (trajPoints == null || trajPoints.Length == 1)
            {
                // intialize all of them to 0
                this.sumVx      = 0;
                this.sumVy      = 0;
                this.sqSumVx    = 0;
                this.sqSumVy    = 0;
                
                this.linearDistance          = 0;
                this.avgLinearDistance       = 0;

                this.linearDistance         = 0;

                this.curvatureDistance       = 0;
                this.avgCurvatureDistance    = 0;

                // A null array or a single point has no steps, so all distances are 0 and the
                // ratio takes the same 100 default the multi-point branch uses when the path
                // length is negligible.
                this.lcDistanceRatio         = 100.0; 
            }
            // trajectory with more than 1 point
            else
            {
                int t;
                double ni, sumYLoc, xLocDiff, yLocDiff, xLocDiffSq, yLocDiffSq, run, cumDistance ;
                
                ni = 0;
                sumYLoc = 0.0;
                xLocDiffSq = 0.0;
                yLocDiffSq = 0.0;
                cumDistance = 0.0;
                xLocDiff = 0;
                yLocDiff = 0.0;

                // Each pass handles the step from point t-1 to point t. For x values 0, 3, 5 the
                // steps are 3 and 2, so the x sum is 5 and the squared x sum is 13.
                for (t=1; t<trajPoints.Length; t++){
                    
                    // compute velocity for the current point
                    xLocDiff = trajPoints[t].XLoc - trajPoints[t-1].XLoc;
                    yLocDiff = trajPoints[t].YLoc - trajPoints[t-1].YLoc;

                    ni += xLocDiff;
                    sumYLoc += yLocDiff;

                    xLocDiff = xLocDiff*xLocDiff;
                    yLocDiff = yLocDiff*yLocDiff;

                    xLocDiffSq += xLocDiff; 
                    yLocDiffSq += yLocDiff; 

                    // A zero-length step adds 0 to the path length without calling Module1.sqrt.
                    if( (xLocDiff+yLocDiff) > 0 )
                    {
                        run = Module1.sqrt(xLocDiff + yLocDiff);
                    }
                    else
                    {
                        run = 0;
                    }
                    
                    cumDistance += run;
                } //-- for

                // The step sums telescope, so sumVx equals the last XLoc minus the first (5 - 0 =
                // 5 in the loop example).
                this.sumVx    = ni;
                this.sumVy    = sumYLoc;
                this.sqSumVx  = xLocDiffSq;
                this.sqSumVy  = yLocDiffSq;

                // displacement
                int norun = trajPoints.Length-1;
                double xydist = 0;
                // xLocDiff is reused here, first for the x difference and then for the y
                // difference between the first and last points; for (0,0) and (6,0), xydist is 36
                // before Module1.sqrt.
                xLocDiff = trajPoints[0].XLoc - trajPoints[norun].XLoc;
                xydist = xydist + (xLocDiff * xLocDiff);
                xLocDiff = trajPoints[0].YLoc - trajPoints[norun].YLoc;
                xydist = xydist + (xLocDiff * xLocDiff);
                
                // A zero displacement stays 0 instead of being passed to Module1.sqrt.
                if ( xydist == 0 )
                    xydist = 0;
                else
                    xydist = Module1.sqrt(xydist);

                linearDistance = xydist;

                // average linear velocity
                double duration = endFrame - startFrame;
                double avgv;
                // endFrame - startFrame is 0 after allocate (both -1), so unless the frames are
                // set, both averages come out 0 and the ratio falls back to 100.
                if (duration > 0)
                {
                    avgv = linearDistance/duration;
                }
                else
                {
                    avgv = 0;
                }

                avgLinearDistance = avgv;

                // cumalative distance vs. average cumalative distance
                curvatureDistance = cumDistance;
                
                if( duration > 0)
                    avgv = curvatureDistance/duration;
                else
                    avgv = 0;

                avgCurvatureDistance = avgv;
                
                // Both averages share one duration, so the ratio equals linearDistance /
                // curvatureDistance * 100. For example, displacement 6 and path length 10 over 4
                // frames give 1.5 / 2.5 * 100 = 60. The 1e-6 floor keeps the default of 100 for a
                // negligible path.
                this.lcDistanceRatio = (100.0);
                if( avgCurvatureDistance > 1e-6 )
                {
                    lcDistanceRatio = avgLinearDistance/avgCurvatureDistance*100;
                }

            } // multi trajpoints
        } // calculateTrajectoryMeasurement

        /// <summary>
        /// Returns the displacement from the first point to point index, projected onto the
        /// direction (Module1.cos, Module1.sin) of refDirectionAngle in degrees and divided by vm.
        /// Index 0, indexes past the end and a zero displacement all give 0.
        /// </summary>
        public double Directedness( int index, int refDirectionAngle )
        {
            // First tPoint
            if( (index == 0) || (index>=trajPoints.Length) )
            {
                return 0;
            }
            
            // second or subsequent tPoints
            double xdist=0, ydist=0, vm=0, refx=0, refy=0, dprime=0;

            xdist = trajPoints[index].XLoc - trajPoints[0].XLoc;
            ydist = trajPoints[index].YLoc - trajPoints[0].YLoc;
            
            if( xdist == 0 && ydist == 0 )
                return 0;
            
            // convert degrees to radians
            double angleInRads = refDirectionAngle*3.1415926/180.0;

            // resolve dist into the x-, y-comps
            refx = 0;  refy = 0;
            refx = Module1.cos(angleInRads);
            refy = Module1.sin(angleInRads);
            
            // With both components exactly 0 there is no direction to project on, so 0 is
            // returned.
            if( (refx == 0) && (refy == 0) )
                return 0;

            // dprime is the dot product of the displacement with the direction components; vm is
            // Module1.sqrt of the displacement's squared length.
            dprime = ((xdist*refx) + (ydist*refy));
            vm = Module1.sqrt((xdist*xdist) + (ydist*ydist));

            return  dprime/vm;

        } // Directedness

        /// <summary>
        /// Same guards as the two-argument overload, but the result uses only the x displacement.
        /// </summary>
        public double Directedness( int index )
        {

            double xdist, ydist;
            if( (index == 0) || (index>=trajPoints.Length) )
            {
                return 0;
            }
            
            
            xdist = trajPoints[index].XLoc - trajPoints[0].XLoc;
            ydist = trajPoints[index].YLoc - trajPoints[0].YLoc;

            if( xdist == 0 && ydist == 0 )
                return 0;

            // For a displacement of (3,4), the ratio is 3 over Module1.sqrt(25).
            return xdist/Module1.sqrt((xdist*xdist) + (ydist*ydist)) ;
        }

        //
        //
        //
        public virtual void allocate(int size)
        {
            // Calling deallocate first means every allocate also resets ID, frames, offset and
            // summary values and disposes the old points; MaxLength and Measurements are not
            // touched.
            this.deallocate();

            // A size of 0 or less leaves trajPoints null after the reset.
            if (size > 0)
            {
                trajPoints = new TrajectoryPoint[size];
                for (int tt = 0; tt < size; tt++)
                {
                    trajPoints[tt] = new TrajectoryPoint();
                }
            }
        }

        /// <summary>
        /// Only suppresses finalization; the points are released only through deallocate, which
        /// allocate calls.
        /// </summary>
        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }
        #endregion Public methods

        #region Protected methods
        //
        // Protected methods
        //

        /// <summary>
        /// Resets the fields and releases the traj points.
        /// </summary>
        protected virtual void deallocate()
        {
            // These defaults (ID, start and end frames -1, offset 0, ratio 0) are what a newly
            // constructed trajectory starts with.
            id         = -1;
            frameCount = 0;
            startFrame = -1;
            endFrame   = -1;
            arrayOffset   = 0;
            sumVx      = 0;
            sumVy      = 0;
            sqSumVx    = 0;
            sqSumVy    = 0;

            linearDistance = 0;
            avgLinearDistance = 0;

            curvatureDistance = 0;
            avgCurvatureDistance = 0;

            curvatureRate = 0;

            lcDistanceRatio = 0;


            // Disposes each non-null point before dropping the array, so old points must not be
            // used after allocate.
            if ( this.trajPoints != null ) {
                for ( int ii=0; ii<trajPoints.Length; ++ii ) {
                    TrajectoryPoint trajPoint = trajPoints[ii];

                    if ( trajPoint != null ) {
                        trajPoint.Dispose();
                    }
                }
                this.trajPoints = null;
                this.trajPoints = null;
            }
        }  // deallocate()
        #endregion
    }  // Trajectory
}  // namespace ObjectTracking_m
