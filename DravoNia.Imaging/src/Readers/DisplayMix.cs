using System;

using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
   /// <summary>
   /// Hints for a mix of different channels from a
   /// multi-channel (or multi-dimensional) image.
   /// </summary>
   /// <remarks>
   /// <para>
   /// Use this class to get or set output settings for
   /// operations on images such as converting or
   /// normalizing.  A default DisplayMix object will
   /// act the same as no DisplayMix.
   /// </para>
   /// <para>
   /// The options include mapping pixels (input curves),
   /// mixing pixel planes (mix arrays for inputs), and
   /// mapping output pixels (output curves.)
   /// </para>
   /// <para>
   /// Mapping input pixels is useful to rescale or support
   /// gamma for each input channel separately.
   /// </para>
   /// <para>
   /// Mixing pixel planes can be overridden completely by
   /// a plane, so the mapping is to 100% of a particular
   /// plane (or a curve of that plane.)  Alternatively,
   /// the red, green, blue, and gray arrays can be used
   /// set to the exact amount to mix each plane.
   /// </para>
   /// <para>
   /// Finally, mapping output pixels can be used, after
   /// mixing, to rescale or adjust gamma.  This is most
   /// useful if a color (bitmap-based) rather than channel-
   /// based output is preferred (such as an actual picture.)
   /// </para>
   /// </remarks>
   [Serializable]
   public class DisplayMix: ICloneable
   {
      /// <summary>
      /// One slot per input channel; a null entry means that channel is passed through without a
      /// curve. The array itself is never null after construction, since every constructor leaves
      /// at least one slot.
      /// </summary>
      protected int[][] curves;
      /// <summary>
      /// Each override is an input channel index, or negative when inactive. A negative red, green
      /// or blue override makes the matching mix array the source instead, as ToString shows.
      /// </summary>
      protected int redOverride;
      protected int greenOverride;
      protected int blueOverride;
      protected int grayOverride;
      protected float[] redMix;
      protected float[] greenMix;
      protected float[] blueMix;
      protected float[] grayMix;

      /// <summary>
      /// Either null or exactly four curves, indexed 0 = red, 1 = green, 2 = blue, 3 = gray; the
      /// constructor and SetOutputCurve both hold to that length.
      /// </summary>
      protected int[][] postCurves;

      /// <summary>
      /// Returns the number of input channels (curves.)
      /// </summary>
      public int InputCount
      {
         get
         {
            // The null branch only matters for a deserialized or subclassed object, as no
            // constructor leaves curves null.
            if ( curves != null )
               return curves.Length;
            else
               return 0;
         }
      }

      /// <summary>
      /// Retrieves the input curve array.
      /// </summary>
      public int[][] InputCurves
      {
         get { return curves; }
      }

      /// <summary>
      /// Gets or sets the channel overriding the red channel.
      /// </summary>
      public int RedOverride
      {
         get { return redOverride; }
         set { redOverride = value; }
      }

      /// <summary>
      /// Gets or sets the channel overriding the green channel.
      /// </summary>
      public int GreenOverride
      {
         get { return greenOverride; }
         set { greenOverride = value; }
      }

      /// <summary>
      /// Gets or sets the channel overriding the blue channel.
      /// </summary>
      public int BlueOverride
      {
         get { return blueOverride; }
         set { blueOverride = value; }
      }

      /// <summary>
      /// Gets or sets the channel overriding the gray channel.
      /// </summary>
      public int GrayOverride
      {
         get { return grayOverride; }
         set { grayOverride = value; }
      }

      /// <summary>
      /// A curve to use for the red channel override.
      /// </summary>
      public int[] RedOverrideCurve
      {
         get
         {
            // An inactive override reads back as null rather than throwing, so callers can treat
            // "no override" and "no curve" alike.
            if ( redOverride < 0 )
               return null;
            // Not range checked; an override index at or past InputCount throws
            // IndexOutOfRangeException here.
            return curves[redOverride];
         }
         set
         {
            // Unlike the getter, setting a curve with no active override throws, since there is no
            // slot to store it in.
            if ( redOverride < 0 )
               throw new Exception( "RedOverride is not active." );
            curves[redOverride] = value;
         }
      }

      /// <summary>
      /// A curve to use for the green channel override.
      /// </summary>
      public int[] GreenOverrideCurve
      {
         get
         {
            if ( greenOverride < 0 )
               return null;
            return curves[greenOverride];
         }
         set
         {
            if ( greenOverride < 0 )
               throw new Exception( "GreenOverride is not active." );
            curves[greenOverride] = value;
         }
      }

      /// <summary>
      /// A curve to use for the blue channel override.
      /// </summary>
      public int[] BlueOverrideCurve
      {
         get
         {
            if ( blueOverride < 0 )
               return null;
            return curves[blueOverride];
         }
         set
         {
            if ( blueOverride < 0 )
               throw new Exception( "BlueOverride is not active." );
            curves[blueOverride] = value;
         }
      }

      /// <summary>
      /// A curve to use for the gray channel override.
      /// </summary>
      public int[] GrayOverrideCurve
      {
         get
         {
            if ( grayOverride < 0 )
               return null;
            return curves[grayOverride];
         }
         set
         {
            if ( grayOverride < 0 )
               throw new Exception( "GrayOverride is not active." );
            curves[grayOverride] = value;
         }
      }

      /// <summary>
      /// The mixture of channels to use for the red channel.
      /// </summary>
      /// <remarks>
      /// The plane at index n should be included in the array at index n
      /// if the plane is to be entirely remapped to output.  Negative numbers
      /// either subtract from the output or remove dark pixels.  The length
      /// of the array must match InputCount.
      /// </remarks>
      public float[] RedMix
      {
         get { return redMix; }
         set
         {
            // Null is allowed and clears the mix; a non-null array must have exactly one weight
            // per input channel, e.g. three floats for a three-channel mix.
            if ( value != null && value.Length != InputCount )
               throw new ArgumentException( "Length does not match channel count.", "value" );
            redMix = value;
         }
      }

      /// <summary>
      /// The mixture of channels to use for the green channel.
      /// </summary>
      /// <seealso cref="RedMix"/>
      public float[] GreenMix
      {
         get { return greenMix; }
         set
         {
            if ( value != null && value.Length != InputCount )
               throw new ArgumentException( "Length does not match channel count.", "value" );
            greenMix = value;
         }
      }

      /// <summary>
      /// The mixture of channels to use for the blue channel.
      /// </summary>
      /// <seealso cref="RedMix"/>
      public float[] BlueMix
      {
         get { return blueMix; }
         set
         {
            if ( value != null && value.Length != InputCount )
               throw new ArgumentException( "Length does not match channel count.", "value" );
            blueMix = value;
         }
      }

      /// <summary>
      /// The mixture of channels to use for the gray channel.
      /// </summary>
      /// <seealso cref="RedMix"/>
      public float[] GrayMix
      {
         get { return grayMix; }
         set
         {
            if ( value != null && value.Length != InputCount )
               throw new ArgumentException( "Length does not match channel count.", "value" );
            grayMix = value;
         }
      }

      /// <summary>
      /// Output channel mapping curves (for red, green, blue, and gray output.)
      /// </summary>
      /// <remarks>
      /// The curves are applied after the channels are mixed to form RGB/Gray.
      /// </remarks>
      public int[][] OutputCurves { get { return postCurves; } }

      /// <summary>
      /// The default mixing, which maps channel 0.
      /// </summary>
      public static DisplayMix Default { get { return new DisplayMix(); } }

      /// <summary>
      /// Checks if this mixture is the default mixture.
      /// </summary>
      public bool IsDefault
      {
         get
         {
            // Only the default constructor produces this state: one null curve and every override
            // at 0. Output curves are not checked, so an object with output curves can still
            // report true.
            return
               curves.Length == 1 &&
               curves[0] == null &&
               redOverride == 0 &&
               greenOverride == 0 &&
               blueOverride == 0 &&
               grayOverride == 0 &&
               redMix == null &&
               greenMix == null &&
               blueMix == null &&
               grayMix == null;
         }
      }

      /// <summary>
      /// Creates a default mixing, which maps channel 0.
      /// </summary>
      public DisplayMix()
      {
         // One empty slot so that channel 0 exists; all overrides stay at their default of 0,
         // mapping channel 0 to every output.
         curves = new int[1][];
      }

      /// <summary>
      /// Creates a new mixing with a specific number of channels.
      /// </summary>
      /// <param name="channels">The number of input channels.</param>
      /// <remarks>
      /// The red, green, and blue are set to channels 0, 1, and 2.
      /// They will be -1 (not included) if less than that many
      /// channels are specified.
      /// </remarks>
      public DisplayMix( int channels )
      {
         // Zero or negative counts fall back to the default single-channel layout with every
         // override at 0.
         if ( channels < 1 )
         {
            curves = new int[1][];
            return;
         }
         curves = new int[channels][];
         redOverride = 0;
         // With one channel only red is mapped; with two, red and green; gray is left at 0 in all
         // cases.
         greenOverride = channels > 1 ? 1 : -1;
         blueOverride = channels > 2 ? 2 : -1;
      }

      /// <summary>
      /// Creates a new grayscale mixing with a specific channel.
      /// </summary>
      /// <param name="channels">The number of input channels.</param>
      /// <param name="gray">The input channel to map to output.</param>
      public DisplayMix( int channels, int gray )
         : this( channels )
      {
         // Every output, gray included, reads the same channel, giving a gray image in RGB form.
         RedOverride = gray;
         GreenOverride = gray;
         BlueOverride = gray;
         GrayOverride = gray;
      }

      /// <summary>
      /// Creates a new color mixing with specific channels for output.
      /// </summary>
      /// <param name="channels">The number of input channels.</param>
      /// <param name="red">The channel to use as red output, or -1.</param>
      /// <param name="green">The channel to use as green output, or -1.</param>
      /// <param name="blue">The channel to use as blue output, or -1.</param>
      public DisplayMix( int channels, int red, int green, int blue )
         : this( channels )
      {
         RedOverride = red;
         GreenOverride = green;
         BlueOverride = blue;
         // Gray is turned off so that only the three colour outputs are driven.
         GrayOverride = -1;
      }

      /// <summary>
      /// Creates a new grayscale mixing with known mix levels.
      /// </summary>
      /// <param name="gray">The array of mix levels, for each input channel.</param>
      public DisplayMix( float[] gray )
         : this( gray == null ? 1 : gray.Length )
      {
         // GrayMix must be set before the overrides change; its length is checked against the
         // channel count just set by the chained constructor. A null array leaves a single channel
         // and no mix.
         GrayMix = gray;
         RedOverride = -1;
         GreenOverride = -1;
         BlueOverride = -1;
         GrayOverride = -1;
      }

      /// <summary>
      /// Creates a new color mixing with known mix levels for output.
      /// </summary>
      /// <param name="red">The mix levels for the red output, per-channel.</param>
      /// <param name="green">The mix levels for the green output, per-channel.</param>
      /// <param name="blue">The mix levels for the blue output, per-channel.</param>
      public DisplayMix( float[] red, float[] green, float[] blue )
         : this( red == null ? 1 : red.Length )
      {
         // The channel count comes from red alone, so green and blue must have the same length as
         // red or the setters throw.
         RedMix = red;
         GreenMix = green;
         BlueMix = blue;
         RedOverride = -1;
         GreenOverride = -1;
         BlueOverride = -1;
         GrayOverride = -1;
      }

      /// <summary>
      /// Creates a mixing object with specific curves.
      /// </summary>
      /// <param name="inputCurves">Input curves for each channel.</param>
      public DisplayMix( int[][] inputCurves )
      {
         // A null or empty set of curves falls back to one empty slot, keeping InputCount at least
         // 1.
         if ( inputCurves == null || inputCurves.Length == 0 )
         {
            curves = new int[1][];
            return;
         }

         // The caller's array is kept, not copied, so later changes to it show through this
         // object. Overrides stay at 0 here.
         curves = inputCurves;
      }

      /// <summary>
      /// Creates a mixing object with output curves and input curves.
      /// </summary>
      /// <param name="inputCurves">Input curves for each channel.</param>
      /// <param name="outputCurves">Output curves for red, green, blue, and gray.</param>
      public DisplayMix( int[][] inputCurves, int[][] outputCurves )
         : this( inputCurves )
      {
         if ( outputCurves != null )
         {
            // Exactly four curves are needed so they can be indexed by output (red, green, blue,
            // gray).
            if ( outputCurves.Length != 4 )
               throw new ArgumentException( "There must be four output curves; for red, green, blue, and gray output.", "outputCurves" );

            postCurves = outputCurves;
         }
      }

      /// <summary>
      /// Creates a grayscale mixing with specific curves and channel.
      /// </summary>
      /// <param name="inputCurves">Input curves for each channel.</param>
      /// <param name="gray">The input channel to map to output.</param>
      public DisplayMix( int[][] inputCurves, int gray )
         : this( inputCurves )
      {
         RedOverride = gray;
         GreenOverride = gray;
         BlueOverride = gray;
         GrayOverride = gray;
      }

      /// <summary>
      /// Creates a new color mixing with specific curves and channels.
      /// </summary>
      /// <param name="inputCurves">Input curves for each channel.</param>
      /// <param name="red">The channel to use as red output, or -1.</param>
      /// <param name="green">The channel to use as green output, or -1.</param>
      /// <param name="blue">The channel to use as blue output, or -1.</param>
      public DisplayMix( int[][] inputCurves, int red, int green, int blue )
         : this( inputCurves )
      {
         RedOverride = red;
         GreenOverride = green;
         BlueOverride = blue;
         GrayOverride = -1;
      }

      /// <summary>
      /// Makes a copy of this mixing object, including copies of the arrays for curves and mixing.
      /// </summary>
      public DisplayMix Clone()
      {
         // The channel-count constructor also sets default overrides; they are all overwritten
         // below, so only the curve slot count matters.
         DisplayMix copy = new DisplayMix(curves.Length);
         for ( int i = 0; i < curves.Length; ++i )
         {
            if ( curves[i] != null )
               copy.curves[i] = (int[])curves[i].Clone();
         }

         copy.redOverride = redOverride;
         copy.greenOverride = greenOverride;
         copy.blueOverride = blueOverride;
         copy.grayOverride = grayOverride;
         if ( redMix != null )
            copy.redMix = (float[])redMix.Clone();
         if ( greenMix != null )
            copy.greenMix = (float[])greenMix.Clone();
         if ( blueMix != null )
            copy.blueMix = (float[])blueMix.Clone();
         if ( grayMix != null )
            copy.grayMix = (float[])grayMix.Clone();

         if ( postCurves != null )
         {
            // Copies only the first four entries, matching the four-output rule for postCurves.
            copy.postCurves = new int[4][];
            for ( int i = 0; i < 4; ++i )
            {
               if ( postCurves[i] != null )
                  copy.postCurves[i] = (int[])postCurves[i].Clone();
            }
         }

         return copy;
      }

      object ICloneable.Clone()
      {
         return Clone();
      }

      /// <summary>
      /// Quickly gets the input curve of a channel.
      /// </summary>
      /// <param name="channel">The input channel to retrieve.</param>
      /// <returns>The array of mapping values, or null if none.</returns>
      public int[] GetCurve( int channel )
      {
         if ( channel >= 0 && channel < curves.Length )
            return curves[channel];
         return null;
      }

      /// <summary>
      /// Quickly sets the gray channel and the input curve for the channel.
      /// </summary>
      /// <param name="channel">The input channel to remap.</param>
      /// <param name="curve">The array of mapping values, or null to clear.</param>
      public void SetGrayOverride( int channel, int[] curve )
      {
         // The override must be set first, because the curve setter stores into
         // curves[GrayOverride] and throws while it is negative.
         GrayOverride = channel;
         GrayOverrideCurve = curve;
      }

      /// <summary>
      /// Sets an output curve.
      /// </summary>
      /// <param name="output">The output type, where 0 = red, 1 = green, 2 = blue, and 3 = gray.</param>
      /// <param name="curve">The mapping values to use, or null to clear.</param>
      public void SetOutputCurve( int output, int[] curve )
      {
         if ( output < 0 || output > 3 )
            throw new ArgumentException( "Output channel index must be between 0 and 3, not " + output.ToString() + "." );

         // Output curves are created on demand, so setting one leaves the other three null.
         if ( postCurves == null )
            postCurves = new int[4][];
         postCurves[output] = curve;
      }

      /// <summary>
      /// Changes the number of supported input channels.
      /// </summary>
      /// <param name="newCount">The new channel count.</param>
      /// <remarks>
      /// Adds empty (null) values if newCount is higher.
      /// </remarks>
      public void ExtendTo( int newCount )
      {
         if ( newCount < InputCount )
            throw new ArgumentException( "New channel count must be greater than current count." );

         if ( newCount == InputCount )
            return;

         // Reuses ExtendWith with all-null curves, e.g. going from 2 to 5 channels adds 3 empty
         // slots.
         ExtendWith( new int[newCount - InputCount][] );
      }

      /// <summary>
      /// Extends the number of supported input channels with specific curves.
      /// </summary>
      /// <param name="curves">An array of curves to add.</param>
      public void ExtendWith( int[][] curves )
      {
         if ( curves == null || curves.Length == 0 )
            return;

         int newCount = InputCount + curves.Length;

         int[][] newCurves = new int[newCount][];
         // Mix arrays grow along with the curves to keep each one's length equal to InputCount;
         // new weights start at 0, so added channels contribute nothing.
         float[] newRedMix = redMix == null ? null : new float[newCurves.Length];
         float[] newGreenMix = greenMix == null ? null : new float[newCurves.Length];
         float[] newBlueMix = blueMix == null ? null : new float[newCurves.Length];
         float[] newGrayMix = grayMix == null ? null : new float[newCurves.Length];

         if ( InputCount > 0 )
         {
            Array.Copy( this.curves, newCurves, this.curves.Length );
            if ( newRedMix != null )
               Array.Copy( redMix, newRedMix, redMix.Length );
            if ( newGreenMix != null )
               Array.Copy( greenMix, newGreenMix, greenMix.Length );
            if ( newBlueMix != null )
               Array.Copy( blueMix, newBlueMix, blueMix.Length );
            if ( newGrayMix != null )
               Array.Copy( grayMix, newGrayMix, grayMix.Length );
         }

         // The parameter named curves shadows the field, so "curves" here is the added set and
         // "this.curves" is the existing one; new curves go after the existing ones.
         Array.Copy( curves, 0, newCurves, this.curves.Length, curves.Length );

         this.curves = newCurves;
         redMix = newRedMix;
         greenMix = newGreenMix;
         blueMix = newBlueMix;
         grayMix = newGrayMix;
      }

      /// <summary>
      /// Inserts a channel in this DisplayMix, pushing the rest up.
      /// </summary>
      /// <param name="channel">Where this input channel will go.</param>
      /// <remarks>
      /// Can be used to merge in another DisplayMix, extending InputCurves.
      /// It will also add an empty mixing spot.
      /// </remarks>
      public void Insert( int channel )
      {
         Insert( channel, null );
      }

      /// <summary>
      /// Inserts a channel in this DisplayMix, pushing the rest up.
      /// </summary>
      /// <param name="channel">Where this input channel will go.</param>
      /// <param name="curve">The curve for this input channel.</param>
      /// <remarks>
      /// Can be used to merge in another DisplayMix, extending InputCurves.
      /// Will also add an empty mixing spot.
      /// </remarks>
      public void Insert( int channel, int[] curve )
      {
         // An out-of-range index is ignored rather than thrown; channel == InputCount appends at
         // the end.
         if ( channel < 0 || channel > InputCount )
            return;

         int[][] newCurves = new int[InputCount + 1][];
         float[] newRedMix = redMix == null ? null : new float[newCurves.Length];
         float[] newGreenMix = greenMix == null ? null : new float[newCurves.Length];
         float[] newBlueMix = blueMix == null ? null : new float[newCurves.Length];
         float[] newGrayMix = grayMix == null ? null : new float[newCurves.Length];

         Array.Copy( curves, 0, newCurves, 0, channel );
         if ( newRedMix != null )
            Array.Copy( redMix, 0, newRedMix, 0, channel );
         if ( newGreenMix != null )
            Array.Copy( greenMix, 0, newGreenMix, 0, channel );
         if ( newBlueMix != null )
            Array.Copy( blueMix, 0, newBlueMix, 0, channel );
         if ( newGrayMix != null )
            Array.Copy( grayMix, 0, newGrayMix, 0, channel );

         // The new channel gets a weight of 0 in every mix array. Override indices are not
         // shifted, so an override above the insert point now names the channel that was one below
         // it.
         newCurves[channel] = curve;

         if ( channel < InputCount )
         {
            // Example: inserting at 1 in a 3-channel mix moves old channels 1 and 2 to slots 2 and
            // 3 (restCount = 2).
            int restCount = curves.Length - channel;
            Array.Copy( curves, channel, newCurves, channel + 1, restCount );
            if ( newRedMix != null )
               Array.Copy( redMix, channel, newRedMix, channel + 1, restCount );
            if ( newGreenMix != null )
               Array.Copy( greenMix, channel, newGreenMix, channel + 1, restCount );
            if ( newBlueMix != null )
               Array.Copy( blueMix, channel, newBlueMix, channel + 1, restCount );
            if ( newGrayMix != null )
               Array.Copy( grayMix, channel, newGrayMix, channel + 1, restCount );
         }

         curves = newCurves;
         redMix = newRedMix;
         greenMix = newGreenMix;
         blueMix = newBlueMix;
         grayMix = newGrayMix;
      }

      /// <summary>
      /// Removes a channel in this DisplayMix, pulling the rest down.
      /// </summary>
      /// <param name="channel">The input channel to remove.</param>
      /// <remarks>
      /// If the removed channel is an override, that override will be removed.
      /// </remarks>
      public void Remove( int channel )
      {
         if ( channel < 0 || channel > InputCount - 1 )
            return;

         // Removing the only channel leaves an empty curve array, so InputCount becomes 0.
         int[][] newCurves = new int[InputCount - 1][];
         float[] newRedMix = redMix == null ? null : new float[newCurves.Length];
         float[] newGreenMix = greenMix == null ? null : new float[newCurves.Length];
         float[] newBlueMix = blueMix == null ? null : new float[newCurves.Length];
         float[] newGrayMix = grayMix == null ? null : new float[newCurves.Length];

         Array.Copy( curves, 0, newCurves, 0, channel );
         if ( newRedMix != null )
            Array.Copy( redMix, 0, newRedMix, 0, channel );
         if ( newGreenMix != null )
            Array.Copy( greenMix, 0, newGreenMix, 0, channel );
         if ( newBlueMix != null )
            Array.Copy( blueMix, 0, newBlueMix, 0, channel );
         if ( newGrayMix != null )
            Array.Copy( grayMix, 0, newGrayMix, 0, channel );

         if ( channel < InputCount - 1 )
         {
            // Example: removing channel 1 of 4 pulls old channels 2 and 3 down to 1 and 2
            // (restCount = 2).
            int restCount = curves.Length - channel - 1;
            Array.Copy( curves, channel + 1, newCurves, channel, restCount );
            if ( newRedMix != null )
               Array.Copy( redMix, channel + 1, newRedMix, channel, restCount );
            if ( newGreenMix != null )
               Array.Copy( greenMix, channel + 1, newGreenMix, channel, restCount );
            if ( newBlueMix != null )
               Array.Copy( blueMix, channel + 1, newBlueMix, channel, restCount );
            if ( newGrayMix != null )
               Array.Copy( grayMix, channel + 1, newGrayMix, channel, restCount );
         }

         curves = newCurves;
         redMix = newRedMix;
         greenMix = newGreenMix;
         blueMix = newBlueMix;
         grayMix = newGrayMix;

         // Overrides pointing at the removed channel are cleared. Overrides above it are not
         // decremented and now name the next channel up.
         if ( channel == redOverride )
            redOverride = -1;
         if ( channel == blueOverride )
            blueOverride = -1;
         if ( channel == greenOverride )
            greenOverride = -1;
         // The gray override moves to the last remaining channel instead of being cleared; with no
         // channels left this gives -1.
         if ( channel == grayOverride )
            grayOverride = newCurves.Length - 1;
      }

      /// <summary>
      /// Provides a string description of this mixing object.
      /// </summary>
      public override string ToString()
      {
         // An active override prints its channel index; an inactive one prints its mix weights.
         return string.Format( "DisplayMix: R={0} G={1} B={2} Gray={3}",
            redOverride < 0 ? StringUtil.FormatList( redMix ) : redOverride.ToString(),
            greenOverride < 0 ? StringUtil.FormatList( greenMix ) : greenOverride.ToString(),
            blueOverride < 0 ? StringUtil.FormatList( blueMix ) : blueOverride.ToString(),
            grayOverride < 0 ? StringUtil.FormatList( grayMix ) : grayOverride.ToString() );
      }
   }
}
