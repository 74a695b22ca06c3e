using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Dundas.Charting.WinControl;
using DevComponents.DotNetBar;
using EPPlus = OfficeOpenXml;

using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Imaging;

using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.ViewModels;
using UIViewModels = ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Controls;

using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Plots
{
   /// <summary>
   /// A plot that is able to make a Kymograph.
   /// </summary>
   [Spec(104)]
   [Spec(106)]
   [Spec(105)]
   public class Kymograph : DataPlot
   {
      #region Protected constant strings
      /// <summary>
      /// Plot title for free line mode.
      /// </summary>
      protected const string TITLE_LINE = "Line Kymograph";
      /// <summary>
      /// Label for track boundary mode.
      /// </summary>
      protected const string MODE_BOUNDARY = "Track Boundary";
      /// <summary>
      /// Label for free line mode.
      /// </summary>
      protected const string MODE_FREELINE = "Line";
      /// <summary>
      /// X-axis title for track boundary mode.
      /// </summary>
      protected const string AXISX_TITLE_ANGLE = "\n\nAngle (radians)";
      /// <summary>
      /// X-axis title for free line mode.
      /// </summary>
      protected const string AXISX_TITLE_POS = "\n\nPosition Along Line";

      /// <summary>
      /// Shared tooltip for selector.
      /// </summary>
      protected const string TOOLTIP_CHAN_SELECT = "Displayed channels.";
      /// <summary>
      /// Shared tooltip for settings button.
      /// </summary>
      protected const string TOOLTIP_SETTINGS = "Show Kymograph settings.";
      /// <summary>
      /// Shared tooltip for free line button.
      /// </summary>
      protected const string TOOLTIP_FREE_LINE = "Freehand Kymograph line tool.\nHold SHIFT for a straight line.";
      /// <summary>
      /// Shared tooltip for clear button.
      /// </summary>
      protected const string TOOLTIP_CLEAR = "Clear the Kymograph line.";
      #endregion

      #region Enums
      /// <summary>
      /// The kymograph mode.
      /// </summary>
      public enum KymographMode
      {
         /// <summary>
         /// Measure intensity along a feature boundary.
         /// </summary>
         TrackBoundary,
         /// <summary>
         /// Measure intensity along a user-defined line.
         /// </summary>
         FreehandLine
      }
      #endregion

      #region Protected members
      /// <summary>
      /// The current target feature.
      /// </summary>
      protected Feature targetFeature;
      /// <summary>
      /// The current target freehand lines.
      /// </summary>
      protected Polygon targetLine;
      /// <summary>
      /// The current list of line segments of the line.
      /// </summary>
      protected List<Line> tLines;
      /// <summary>
      /// Cumulative length of the desired line.
      /// </summary>
      protected List<double> tLineLengths;
      /// <summary>
      /// The current kymograph. The stored kymograph may be stale.
      /// </summary>
      protected Bitmap kymographImg;

      /// <summary>
      /// A dummy area to put the axis info in.
      /// </summary>
      protected ChartArea dummyArea;

      // Controls
      /// <summary>
      /// Label for channel selector.
      /// </summary>
      protected ToolStripLabel chanLabel;
      /// <summary>
      /// Label for mode dropdown.
      /// </summary>
      protected ToolStripLabel modeLabel;

      /// <summary>
      /// Controls pane.
      /// </summary>
      protected ToolStrip controlBar;
      /// <summary>
      /// Channel selection dropdown.
      /// </summary>
      protected Controls.ChannelSelectionSetDropdown channelSelector;
      /// <summary>
      /// Settings button.
      /// </summary>
      protected ToolStripButton settingsButton;
      /// <summary>
      /// Mode dropdown.
      /// </summary>
      protected ToolStripComboBox modeDropDown;
      /// <summary>
      /// Freehand line button.
      /// </summary>
      protected ToolStripButton freehandButton;
      /// <summary>
      /// Clear button.
      /// </summary>
      protected ToolStripButton clearButton;
      /// <summary>
      /// Settings view.
      /// </summary>
      protected KymographSettingsView settingsView;
      /// <summary>
      /// Settings model.
      /// </summary>
      protected KymographSettingsViewModel settings;

      /// <summary>
      /// Free line tool.
      /// </summary>
      protected KymographLineTool freeLineTool;
      /// <summary>
      /// Free line tool model.
      /// </summary>
      protected KymographLineToolViewModel freeLineToolViewModel;
      #endregion

      #region Public properties
      /// <summary>
      /// Kymograph mode dependent on the combo box.
      /// </summary>
      public KymographMode Mode
      {
         get
         {
            // Defaults to boundary mode when the combo text matches neither label.
            KymographMode m = KymographMode.TrackBoundary;
            switch (modeDropDown.Text)
            {
               case MODE_BOUNDARY:
                  m = KymographMode.TrackBoundary;
                  break;
               case MODE_FREELINE:
                  m = KymographMode.FreehandLine;
                  break;
            }

            return m;
         }
      }
      #endregion

      #region Public methods
      /// <summary>
      /// Creates the kymograph plot with its chart and controls.
      /// </summary>
      public Kymograph()
         : base()
      {
         settings = new KymographSettingsViewModel();

         // Show plot
         InitChart();
         InitGUI();

         settings.PropertyChanged += HandleKymographChanged;
         Chart.PostPaint += HandleChartPostPaint;
      }

      /// <summary>
      /// Links a FieldViewer to the data.
      /// </summary>
      /// <param name="viewer"></param>
      public void Link(FieldViewer viewer)
      {
         if (viewer != null)
         {
            UIViewModels.ToolViewModel tm = viewer.ToolBar.GetTool<KymographLineTool>();

            if (tm != null)
            {
               freeLineTool = tm.Tool as KymographLineTool;
               freeLineToolViewModel = tm as KymographLineToolViewModel;
            }
            else
            {
               freeLineTool = new KymographLineTool();
               freeLineToolViewModel = new KymographLineToolViewModel(freeLineTool, UIViewModels.UIItemID.KymographLineTool);
               viewer.ToolBar.GetBar(UIViewModels.UIItemID.ExaminationToolBar).Add(freeLineToolViewModel);
            }

            freeLineTool.Link(viewer.Gallery);
            freeLineTool.LineDrawingFinished += HandleDrawingFinished;
            freeLineTool.ActiveChanged += HandleLineToolActiveChanged;
         }
      }
      #endregion

      #region Private methods
      private void InitGUI()
      {
         // Dropdowns
         chanLabel = new ToolStripLabel("Channels:");
         chanLabel.TextAlign = ContentAlignment.MiddleLeft;
         chanLabel.AutoSize = false;
         chanLabel.Width = 80;
         modeLabel = new ToolStripLabel("Mode:");
         modeLabel.TextAlign = ContentAlignment.MiddleLeft;
         modeLabel.AutoSize = false;
         modeLabel.Width = 80;

         // Channels
         channelSelector = new Controls.ChannelSelectionSetDropdown();
         channelSelector.ChannelSelectionChanged += HandleKymographChanged;
         channelSelector.ToolTipText = TOOLTIP_CHAN_SELECT;

         // Settings
         settingsButton = new ToolStripButton("", Presentation.Properties.Resources.ToolsIcon, HandleSettingsClick);
         settingsButton.ToolTipText = TOOLTIP_SETTINGS;

         // Freehand button
         freehandButton = new ToolStripButton("", MainGUI.Properties.Resources.freeform_line, HandleFreehandClick);
         freehandButton.ToolTipText = TOOLTIP_FREE_LINE;
         freehandButton.Enabled = false;

         // Clear button
         clearButton = new ToolStripButton("", Presentation.Properties.Resources.Delete, HandleClearClick);
         clearButton.ToolTipText = TOOLTIP_CLEAR;
         clearButton.Enabled = false;

         // Modes
         modeDropDown = new ToolStripComboBox();
         modeDropDown.DropDownStyle = ComboBoxStyle.DropDownList;
         modeDropDown.ToolTipText = "Kymograph Mode";
         modeDropDown.AutoSize = false;
         modeDropDown.Width = 150;

         modeDropDown.Items.Add(MODE_BOUNDARY);
         modeDropDown.Items.Add(MODE_FREELINE);
         modeDropDown.SelectedIndex = 0;

         modeDropDown.DropDownClosed += HandleModeChanged;
         modeDropDown.DropDownClosed += ForceControlUnFocus;

         // ControlBar
         controlBar = new ToolStrip();
         controlBar.LayoutStyle = ToolStripLayoutStyle.Flow;
         controlBar.GripStyle = ToolStripGripStyle.Hidden;
         controlBar.Dock = DockStyle.Top;

         controlBar.Items.Add(chanLabel);
         controlBar.Items.Add(channelSelector);
         controlBar.Items.Add(settingsButton);
         controlBar.Items.Add(modeLabel);
         controlBar.Items.Add(modeDropDown);
         controlBar.Items.Add(freehandButton);
         controlBar.Items.Add(clearButton);

         // Add controls
         this.Controls.Add(controlBar);

         // Other controls
         settingsView = new KymographSettingsView();
      }

      private void InitChart()
      {
         dummyArea = new ChartArea();
         dummyArea.Name = "Default";
         dummyArea.AxisX.Title = AXISX_TITLE_ANGLE;
         dummyArea.AxisY.Title = string.Empty;
         dummyArea.BorderStyle = ChartDashStyle.Solid;
         dummyArea.BorderColor = Color.FromArgb(255, 220, 220, 220);
         // The axis range (0-2, 0-1) and the two points of the fake series below only exist to
         // make the chart draw this area. The kymograph image is painted over the inner plot area
         // in PostPaint.
         dummyArea.Position = new ElementPosition(12.8f, 9.8f, 77.5f, 71.4f);

         // X axis
         dummyArea.AxisX.Enabled = AxisEnabled.True;
         dummyArea.AxisX.LineColor = Color.FromArgb(255, 220, 220, 220);
         dummyArea.AxisX.Minimum = 0;
         dummyArea.AxisX.Maximum = 2;
         dummyArea.AxisX.MajorTickMark.Enabled = false;
         dummyArea.AxisX.MinorTickMark.Enabled = false;
         dummyArea.AxisX.MajorGrid.Enabled = false;

         // Y axis
         dummyArea.AxisY.Enabled = AxisEnabled.True;
         dummyArea.AxisY.LineColor = Color.FromArgb(255, 220, 220, 220);
         dummyArea.AxisY.Minimum = 0;
         dummyArea.AxisY.Maximum = 1;
         dummyArea.AxisY.MajorTickMark.Enabled = false;
         dummyArea.AxisY.MinorTickMark.Enabled = false;
         dummyArea.AxisY.MajorGrid.Enabled = false;

         Chart.ChartAreas.Clear();
         Chart.ChartAreas.Add(dummyArea);

         // Fake series
         Series fakeSeries = new Series();
         fakeSeries.ChartArea = "Default";

         fakeSeries.Points.AddXY(0, 0);
         fakeSeries.Points.AddXY(2, 1);

         Chart.Series.Clear();
         Chart.Series.Add(fakeSeries);

         UpdateTimeCalibration();
      }

      /// <summary>
      /// Resets the kymograph.
      /// </summary>
      public void ResetKymograph()
      {
         kymographImg = GetKymograph();
      }

      /// <summary>
      /// Gets the most recent kymograph.
      /// </summary>
      /// <returns>The most recent kymograph.</returns>
      public Bitmap GetKymograph()
      {
         Bitmap kymoImg = null;

         KymographMode m = Mode;

         // Only run if input requirements are met
         if ((m == KymographMode.TrackBoundary && targetFeature != null && targetFeature.Type == FeatureType.Object)
            || (m == KymographMode.FreehandLine && targetLine != null))
         {
            // Make list of channels to do kymograph
            List<Image> chans = new List<Image>();

            // Free-line mode always uses the selected channels. Boundary mode does so only when
            // MultiChannel is set, and otherwise uses the feature's own channel.
            if (settings.MultiChannel || m == KymographMode.FreehandLine)
            {
               List<int> chanIndices = channelSelector.Set.GetSelectedChannelIndexes();

               foreach (int i in chanIndices)
               {
                  Image img = channelSelector.Set.FOV.Channels[i] as Image;
                  chans.Add(img);
               }
            }
            else
            {
               Image img = ImagingUtility.GetFeatureChannel(targetFeature);
               chans.Add(img);
            }

            List<Bitmap> chanImgs = new List<Bitmap>();

            // Get each kymograph
            for (int i = 0; i < chans.Count; i++)
            {
               Bitmap chanKymograph = GetChannelKymograph(chans[i]);

               if (chanKymograph != null)
               {
                  chanImgs.Add(chanKymograph);
               }
            }

            // Combine
            if (chanImgs.Count > 0)
            {
               // All channel kymographs share the first one's size. They all use NumSamples
               // columns and, in a given mode, the same time range as their row count.
               kymoImg = new Bitmap(chanImgs[0].Width, chanImgs[0].Height);

               for (int r = 0; r < kymoImg.Height; r++)
               {
                  for (int c = 0; c < kymoImg.Width; c++)
                  {
                     int totalR = 0, totalG = 0, totalB = 0;

                     foreach (Bitmap chanImg in chanImgs)
                     {
                        Color kPixel = chanImg.GetPixel(c, r);
                        totalR += kPixel.R;
                        totalG += kPixel.G;
                        totalB += kPixel.B;
                     }

                     // Channels are added together in colour, and each component is capped at 255
                     // so overlapping channels saturate instead of wrapping around.
                     totalR = Math.Min(totalR, 255);
                     totalG = Math.Min(totalG, 255);
                     totalB = Math.Min(totalB, 255);

                     kymoImg.SetPixel(c, r, Color.FromArgb((byte)totalR, (byte)totalG, (byte)totalB));
                  }
               }
            }
         }

         return kymoImg;
      }

      private Bitmap GetChannelKymograph(Image channel)
      {
         if (channel == null)
         {
            return null;
         }

         KymographMode m = Mode;
         Bitmap chanKymo = null;

         Image imgMask = null;
         Polygon line = targetLine;

         int tStart = 0, tExtent = channel.Span;

         if (m == KymographMode.TrackBoundary)
         {
            imgMask = ImagingUtility.GetFeatureMask(targetFeature);
            tStart = targetFeature.T;
            tExtent = targetFeature.GetTrackRange().T.Extent;
         }

         // Only run if input requirements are met
         if ((m == KymographMode.TrackBoundary && imgMask != null)
            || (m == KymographMode.FreehandLine && line != null))
         {
            // One column per sample and one row per frame of the range; row index is t - tStart,
            // so frame tStart lands in row 0.
            chanKymo = new Bitmap(settings.NumSamples, tExtent);

            // Settings
            Color overlayColor = settings.IntensityOnly ? Color.White : ImageVis.GetChannelMaskOverlaySettings(channel).Color;
            PixelStats pStats = DataManager.Instance.GetPixelStats(channel);

            // Iterate over time
            int label = -1;

            for (int t = tStart; t < tStart + tExtent; t++)
            {
               // Time intensity range
               float tMax = pStats.GetMax(0, t);
               float tMin = pStats.GetMin(0, t);

               // We need the image center and radius to do all our calculations for each
               // frame so loop outside of the angle sampling
               PointF center = PointF.Empty;
               float radius = 0;

               if (m == KymographMode.TrackBoundary)
               {
                  Feature currentTarget = targetFeature.GetTrajectoryPointAt(t);
                  RectangleF bb = currentTarget.GetBestBoundingBox();

                  // Find a center near the center of the image mask to avoid edge
                  // cases like the feature leaving the interior for a frame
                  center = ImagingUtility.GetFeaturePointWithinMask(currentTarget, false, 20);

                  if (center == PointF.Empty)
                  {
                     center = new PointF((bb.Left / 2 + bb.Right / 2), bb.Top / 2 + bb.Bottom / 2);
                  }

                  // Sample outside the feature all the way to the end of the bounding box
                  radius = (bb.Width + bb.Height) / 2f;
               }

               for (int i = 0; i < settings.NumSamples; i++)
               {
                  int val = 0;

                  if (m == KymographMode.TrackBoundary)
                  {
                     // Break into num samples angle segments
                     float angle = ((float)i / (float)settings.NumSamples) * 2f * (float)Math.PI;
                     // Negating the angle turns the sweep clockwise on screen, where y grows
                     // downward.
                     angle = -angle; // Sample clockwise

                     PointF rPoint = new PointF((float)(center.X + radius * Math.Cos(angle)), (float)(center.Y + radius * Math.Sin(angle)));

                     // Get the value at the edge
                     val = GetEdgeValue(channel, imgMask, center, rPoint, 0, t, label);
                  }
                  else if (m == KymographMode.FreehandLine)
                  {
                     // Normalized position along the line, 0 to 1 inclusive, so the first and last
                     // samples fall on the line's ends. With 5 samples the positions are 0, 0.25,
                     // 0.5, 0.75, 1. A single sample divides by 1 and sits at position 0.
                     double d = (double)i / (double)((settings.NumSamples > 1) ? settings.NumSamples - 1 : 1);
                     val = GetLineValue(channel, d, 0, t);
                  }

                  // In the case where we get a point outside the mask
                  if (val < tMin)
                  {
                     val = (int)tMin;
                  }

                  // Scale color proportional to channel intensity
                  float scale = (tMax != 0) ? ((float)(val - tMin) / tMax) : 0f;
                  int R = (int)(scale * overlayColor.R);
                  int G = (int)(scale * overlayColor.G);
                  int B = (int)(scale * overlayColor.B);

                  chanKymo.SetPixel(i, (t - tStart), Color.FromArgb(R, G, B));
               }
            }
         }

         return chanKymo;
      }

      private int GetEdgeValue(Image channel, Image mask, PointF center, PointF outer, int z, int t, int label)
      {
         // We need floating point points to interpolate but sample usually on
         // integer boundaries
         PointF start = new PointF(center.X, center.Y);
         PointF end = new PointF(outer.X, outer.Y);

         // Run binary search on the straight edge line to find the edge of the
         // mask (do this with floating point because it's theoretically faster).
         // Quit when we are within 1.5 px of the boundary
         while (DrawUtil.GetDist(start, end) > 1.5)
         {
            PointF mid = new PointF((start.X / 2 + end.X / 2), start.Y / 2 + end.Y / 2);

            if (ImagingUtility.IsPointOnMask(mask, mid, z, t, label))
            {
               start = mid;
            }
            else
            {
               end = mid;
            }
         }

         // Avg last N pixels, maybe with bilinear/bicubic interp
         long avg = GetPixelAtPoint(channel, start, z, t);
         float dist = (float)DrawUtil.GetDist(start, center);

         // Extra samples step inward one pixel at a time toward the centre. They are taken only
         // when the edge is at least SampleWidth px from the centre, so the steps never pass the
         // centre. Otherwise the single edge pixel is used.
         if (settings.SampleWidth > 1 && dist >= settings.SampleWidth * 1.0f)
         {
            // start -> center form the line. The dx and dy are the units step in
            // the direction from start to center
            float dx_edge = (center.X - start.X) / dist;
            float dy_edge = (center.Y - start.Y) / dist;

            // Sample along the line
            for (int i = 1; i < settings.SampleWidth; i++)
            {
               // Get the correct point
               PointF p = new PointF(start.X + (i * dx_edge), start.Y + (i * dy_edge));

               avg += GetPixelAtPoint(channel, p, z, t);
            }

            // The division is by SampleWidth, which matches the number of summed samples: the edge
            // pixel plus SampleWidth - 1 inward steps.
            avg /= settings.SampleWidth;
         }

         return (int)avg;
      }

      private int GetLineValue(Image channel, double distance, int z, int t)
      {
         if (channel == null || tLines == null || tLineLengths == null)
            return 0;

         long intensity = 0;
         int lineIndex = GetLineIndexAtDistance(distance);

         if (lineIndex >= 0 && lineIndex < tLines.Count)
         {
            Line l = tLines[lineIndex];
            PointF a = GetPointOnLine(distance, lineIndex);

            PointF d = l.P2;
            // Unit normal to the segment, the direction vector rotated by 90 degrees. It divides
            // by the segment length, so a zero-length segment gives a non-finite normal.
            PointF v = new PointF((float)(-(d.Y - l.P1.Y) / l.Length), (float)((l.P2.X - l.P1.X) / l.Length));

            // Get the correct point by averaging alternating along the normal line
            intensity = GetPixelAtPoint(channel, a, z, t);

            for (int i = 1; i < settings.SampleWidth; i++)
            {
               // Integer division gives offsets +1, -1, +2, -2 for i = 1, 2, 3, 4. Samples
               // alternate on either side of the line, so the strip stays centred on it.
               float shift = (i + 1) / 2;
               shift = (i % 2 == 0) ? -shift : shift;
               PointF p = new PointF(a.X + v.X * (float)shift, a.Y + v.Y * (float)shift);

               intensity += GetPixelAtPoint(channel, p, z, t);
            }

            // The divisor is SampleWidth, which matches the samples summed: the centre point plus
            // SampleWidth - 1 offsets. When SampleWidth is 1 or less, the centre pixel is used
            // alone.
            intensity /= settings.SampleWidth;
         }

         return (int)intensity;
      }

      private int GetPixelAtPoint(Image image, PointF point, int z, int t)
      {
         if (!settings.SampleInterpolation)
         {
            return image.GetPixel((int)point.X, (int)point.Y, z, t);
         }
         else
         {
            return ImagingUtility.GetSubPixel(image, point, z, t);
         }
      }

      /// <summary>
      /// Gets the line segment index at a normalized distance along the line.
      /// </summary>
      /// <param name="distance">The normalized distance along the line.</param>
      /// <returns>The line segment index. Returns -1 if there is no desired line.</returns>
      private int GetLineIndexAtDistance(double distance)
      {
         List<Line> lineSegments = tLines;
         List<double> lineLengths = tLineLengths;

         if (lineSegments == null || lineSegments.Count == 0 || lineLengths == null || lineLengths.Count != lineSegments.Count)
            return -1;

         // Turns the normalized distance into an absolute length along the path. The result is the
         // first segment whose cumulative end reaches that length. For lengths 3, 7, 10 and
         // distance 0.5, the desired length is 5 and the index is 1.
         double desiredLength = distance * lineLengths.Last<double>();
         int lineIndex = 0;
         while (lineIndex < lineLengths.Count && lineLengths[lineIndex] < desiredLength)
         {
            lineIndex++;
         }

         return lineIndex;
      }

      /// <summary>
      /// Gets the point on the line at a normalized distance along the line.
      /// </summary>
      /// <param name="distance">The normalized distance along the line.</param>
      /// <param name="lineIndex">The line segment index in which the point is located.</param>
      /// <returns>The unsmoothed point along the line.</returns>
      private PointF GetPointOnLine(double distance, int lineIndex)
      {
         List<Line> lineSegments = tLines;
         List<double> lineLengths = tLineLengths;

         if (lineSegments == null || lineSegments.Count == 0 || lineLengths == null || lineLengths.Count != lineSegments.Count)
            return PointF.Empty;

         lineIndex = MathUtil.Clamp(lineIndex, lineSegments.Count - 1);
         distance = MathUtil.Clamp(distance, 1.0);

         // Linear interp in the line between points
         PointF retVal = PointF.Empty;
         double desiredLength = distance * lineLengths.Last<double>();
         double lineStartLength = lineIndex == 0 ? 0 : lineLengths[lineIndex - 1];
         // Fraction through the chosen segment. For cumulative lengths 3, 7 and desired length 5
         // in segment 1, this is (5-3)/(7-3) = 0.5, the segment's midpoint.
         double remainingDist = (desiredLength - lineStartLength) / (lineLengths[lineIndex] - lineStartLength);

         PointF p1 = lineSegments[lineIndex].P1, p2 = lineSegments[lineIndex].P2;
         retVal = new PointF((float)(p1.X * (1.0 - remainingDist) + p2.X * remainingDist), (float)(p1.Y * (1.0 - remainingDist) + p2.Y * remainingDist));

         return retVal;
      }

      /// <summary>
      /// Sets up the lists used to simplify sampling along the freehand line.  Leaving
      /// them variable like this saves a lot of redundant computation
      /// </summary>
      private void SetupFreeLine()
      {
         Polygon p = targetLine;

         // Because we are connected and lines = points in a closed polygon
         if (p == null || p.LineCount == 0)
         {
            tLines = null;
            tLineLengths = null;

            return;
         }

         List<Line> lines = p.GetLines();
         // GetLines returns the closing segment of the polygon back to the first point. It is
         // dropped so sampling follows only the drawn open path.
         lines.Remove(lines.Last());

         List<double> lengths = new List<double>();
         foreach (Line l in lines)
         {
            // Keeps running totals, so tLineLengths[k] is the path length up to the end of segment
            // k and the last entry is the total length. Both lists stay the same length, which the
            // lookups require.
            lengths.Add((lengths.Count == 0 ? 0 : lengths.Last()) + l.Length);
         }

         tLines = lines;
         tLineLengths = lengths;
      }

      /// <summary>
      /// Contracts the control panel to the kymograph frame.
      /// </summary>
      protected void ResizeControlPanel()
      {
         channelSelector.Width = this.Width - chanLabel.Width - settingsButton.Width - 4;
         modeDropDown.Width = this.Width - modeLabel.Width - freehandButton.Width - clearButton.Width - 4;
      }

      /// <summary>
      /// Updates the displayed time units on the Y-axis.
      /// </summary>
      public void UpdateTimeCalibration()
      {
         string unit = "frame";
         if (XTimeUnitLabel != string.Empty)
         {
            unit = XTimeUnitLabel;
         }

         // The trailing blank lines leave room for the time labels drawn to the left of the image
         // in PostPaint.
         dummyArea.AxisY.Title = "Time (" + unit + ")\n  \n  ";
      }

      /// <summary>
      /// Forces off the line tool.
      /// </summary>
      protected void ForceOffLineTool()
      {
         // The view model and button are changed only while the tool reports itself valid.
         if (freeLineTool.IsValid)
         {
            freeLineToolViewModel.IsActive = false;
            freehandButton.Checked = freeLineTool.Active;
         }
      }

      /// <summary>
      /// Updates visibility of the tool.
      /// </summary>
      protected override void UpdateVisibility()
      {
         base.UpdateVisibility();

         if (!this.Visible || this.Width <= 0 || this.Height <= 0)
         {
            settingsView.Hide();

            ForceOffLineTool();
         }

         UpdateLineVisibility();
      }

      /// <summary>
      /// Updates visibility for the line.
      /// </summary>
      protected void UpdateLineVisibility()
      {
         freeLineTool.ShouldDraw = this.Visible && Mode == KymographMode.FreehandLine;
      }

      /// <summary>
      /// Handles a data selection change event.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The event arguments.</param>
      protected override void HandleDataSelectionChanged(object sender, DataLinkEventArgs2 e)
      {
         if (!dataLinkListeningEnabled || this == sender || MainForm.Instance == null)
            return;

         // Make sure we're the active record
         RecognitionFrame rcf = MainForm.Instance.ActiveRecognitionFrame;

         // Ignores selection changes while another recognition frame is active, so only the plot
         // on the active form follows the explorer.
         if (rcf != null && rcf != this.FindForm())
            return;

         // Check whether or not we get a new feature
         ObjectTreeView tree = MainForm.Instance.SVCellObjectExplorer.OthersTreeView;
         Feature f = tree.SelectedObject as Feature;

         if (f != null && f.Type == FeatureType.Object)
         {
            if (targetFeature != f)
            {
               targetFeature = f;

               if (Mode == KymographMode.TrackBoundary)
               {
                  // Update plot if it's on track boundary
                  channelSelector.Set.FOV = targetFeature.Field;

                  Chart.Titles.Clear();
                  Chart.Titles.Add(targetFeature.Name);

                  if (this.Visible)
                  {
                     ResetKymograph();
                     Chart.Invalidate();
                  }
               }
            }
         }
         else if (!tree.HasSelected(typeof(Feature)))
         {
            targetFeature = null;

            if (Mode == KymographMode.TrackBoundary)
            {
               Chart.Titles.Clear();
               kymographImg = null;

               if (this.Visible)
               {
                  Chart.Invalidate();
               }
            }
         }

         // Else, don't do anything -- don't reset to blank image or change anything if it looks like we're moused over another model
      }

      protected void HandleSettingsClick(object sender, EventArgs e)
      {
         // If we haven't initialized, set the data context first
         if (settingsView.DataContext == null)
         {
            Presentation.Support.WPFUtil.SetOwner(settingsView, this.FindForm());
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(settingsView);

            settingsView.DataContext = settings;
         }

         settingsView.Show();
      }

      protected void HandleFreehandClick(object sender, EventArgs e)
      {
         if (freeLineTool.IsValid)
         {
            freeLineToolViewModel.IsActive = !freeLineToolViewModel.IsActive;
            freehandButton.Checked = freeLineTool.Active;
         }
      }

      protected void HandleLineToolActiveChanged(object sender, EventArgs e)
      {
         freehandButton.Checked = freeLineTool.Active;
      }

      protected void HandleClearClick(object sender, EventArgs e)
      {
         targetLine = null;
         freeLineTool.ClearLine();
         ResetKymograph();
         this.Invalidate();
      }

      protected void HandleModeChanged(object sender, EventArgs e)
      {
         if (Mode == KymographMode.TrackBoundary)
         {
            // Switch axis label mode
            dummyArea.AxisX.Title = AXISX_TITLE_ANGLE;

            // Switch title
            Chart.Titles.Clear();

            if (targetFeature != null)
            {
               Chart.Titles.Add(targetFeature.Name);
            }

            // UI
            freeLineToolViewModel.IsActive = false;
            freehandButton.Checked = false;
            freehandButton.Enabled = false;
            clearButton.Enabled = false;
         }
         else
         {
            // Switch axis label
            dummyArea.AxisX.Title = AXISX_TITLE_POS;

            // Title
            Chart.Titles.Clear();
            Chart.Titles.Add(TITLE_LINE);

            // UI
            freehandButton.Enabled = true;
            clearButton.Enabled = true;
         }

         UpdateLineVisibility();
         // The old image is dropped first, so an image from the previous mode is never painted if
         // the rebuild below yields nothing.
         kymographImg = null;
         HandleKymographChanged(sender, e);
      }

      protected void HandleDrawingFinished(object sender, EventArgs e)
      {
         targetLine = freeLineTool.GetLine();
         // The segment and length tables must be rebuilt before any resample, because GetLineValue
         // reads them rather than targetLine.
         SetupFreeLine();

         channelSelector.Set.FOV = freeLineTool.GetFOV();

         if (Mode == KymographMode.FreehandLine)
         {
            HandleKymographChanged(sender, e);
         }
      }

      private void HandleChartPostPaint(object sender, ChartPaintEventArgs e)
      {
         // Draw image
         ChartArea currentPlotarea = sender as ChartArea;

         if (currentPlotarea == null || kymographImg == null || (Mode == KymographMode.TrackBoundary && targetFeature == null))
         {
            return;
         }

         // Assumed topleft coordinates
         int canvasLeft = (int)(currentPlotarea.Position.X * Chart.Width * 0.01f +
                               currentPlotarea.InnerPlotPosition.X * Chart.Width * currentPlotarea.Position.Width * 0.0001f);
         int canvasTop = (int)(currentPlotarea.Position.Y * Chart.Height * 0.01f +
                              currentPlotarea.InnerPlotPosition.Y * Chart.Height * currentPlotarea.Position.Height * 0.0001f);
         int kymoWidth = (int)(currentPlotarea.Position.Width * Chart.Width * currentPlotarea.InnerPlotPosition.Width * 0.0001f);
         // The height is rounded up so the image covers the whole inner plot height, with no gap
         // at the bottom.
         int kymoHeight = (int)Math.Ceiling(currentPlotarea.Position.Height * Chart.Height * currentPlotarea.InnerPlotPosition.Height * 0.0001f);

         // Kymograph knows what the true bounds are
         int tStart = 0;
         int tEnd = channelSelector.Set.FOV != null ? channelSelector.Set.FOV.BaseSpan : 1;

         if (Mode == KymographMode.TrackBoundary && targetFeature != null)
         {
            tStart = targetFeature.T;
            tEnd = targetFeature.GetTrackRange().T.Extent;
         }

         using (SolidBrush rectBrush = new SolidBrush(Color.Black))
         {
            if (Mode == KymographMode.TrackBoundary)
            {
               e.ChartGraphics.Graphics.DrawString("0", this.Font, rectBrush, new Point(canvasLeft, canvasTop + kymoHeight + 2));

               SizeF lpSize = e.ChartGraphics.Graphics.MeasureString("π", this.Font);
               e.ChartGraphics.Graphics.DrawString("π", this.Font, rectBrush, new Point((int)(canvasLeft + (kymoWidth - lpSize.Width) / 2f), canvasTop + kymoHeight + 2));

               SizeF rpSize = e.ChartGraphics.Graphics.MeasureString("2π", this.Font);
               e.ChartGraphics.Graphics.DrawString("2π", this.Font, rectBrush, new Point((int)(canvasLeft + kymoWidth - rpSize.Width), canvasTop + kymoHeight + 2));
            }
            else if (Mode == KymographMode.FreehandLine)
            {
               e.ChartGraphics.Graphics.DrawString("0%", this.Font, rectBrush, new Point(canvasLeft, canvasTop + kymoHeight + 2));

               SizeF lpSize = e.ChartGraphics.Graphics.MeasureString("50%", this.Font);
               e.ChartGraphics.Graphics.DrawString("50%", this.Font, rectBrush, new Point((int)(canvasLeft + (kymoWidth - lpSize.Width) / 2f), canvasTop + kymoHeight + 2));

               SizeF rpSize = e.ChartGraphics.Graphics.MeasureString("100%", this.Font);
               e.ChartGraphics.Graphics.DrawString("100%", this.Font, rectBrush, new Point((int)(canvasLeft + kymoWidth - rpSize.Width), canvasTop + kymoHeight + 2));
            }

            string startTime = tStart.ToString();
            // The end label is the last frame shown, tStart + extent - 1. For frames 10 to 14
            // (extent 5) it reads 14.
            string endTime = (tStart + tEnd - 1).ToString();

            // Convert time units if we have the data for it
            if (XTimeUnitLabel != string.Empty)
            {
               double calibStart = tStart * TimeScaleBy;
               startTime = calibStart.ToString();
               endTime = ((tStart + tEnd - 1) * TimeScaleBy).ToString();
            }

            // Time start+end
            SizeF startPos = e.ChartGraphics.Graphics.MeasureString(startTime, this.Font);
            e.ChartGraphics.Graphics.DrawString(startTime, this.Font, rectBrush, new Point((int)(canvasLeft - startPos.Width - 2), canvasTop));

            SizeF endPos = e.ChartGraphics.Graphics.MeasureString(endTime, this.Font);
            e.ChartGraphics.Graphics.DrawString(endTime, this.Font, rectBrush, new Point((int)(canvasLeft - endPos.Width - 2), (int)(canvasTop + kymoHeight - endPos.Height)));
         }

         // Draw the kymograph without blending or smoothing
         GraphicsContainer graphContainer = e.ChartGraphics.Graphics.BeginContainer();
         // SourceCopy with nearest-neighbour scaling keeps each sample a sharp block. Half pixel
         // offset stops the first row and column being drawn half-size. The container restores the
         // chart's own graphics settings afterwards.
         e.ChartGraphics.Graphics.CompositingMode = CompositingMode.SourceCopy;
         e.ChartGraphics.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
         e.ChartGraphics.Graphics.PixelOffsetMode = PixelOffsetMode.Half;

         if (settings.UseTSmoothing)
         {
            // StretchBitmapVertical resizes the image to the on-screen height before drawing, so
            // time is resampled by that helper rather than by GDI+ nearest-neighbour scaling.
            using (Bitmap smoothImg = ImagingUtility.StretchBitmapVertical(kymographImg, kymoHeight))
            {
               e.ChartGraphics.Graphics.DrawImage(smoothImg, canvasLeft, canvasTop, kymoWidth, kymoHeight);
            }
         }
         else
         {
            e.ChartGraphics.Graphics.DrawImage(kymographImg, canvasLeft, canvasTop, kymoWidth, kymoHeight);
         }

         e.ChartGraphics.Graphics.EndContainer(graphContainer);
      }

      /// <summary>
      /// Forces the kymograph to refresh.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The event arguments.</param>
      protected void HandleKymographChanged(object sender, EventArgs e)
      {
         ResetKymograph();
         Chart.Invalidate();
      }

      protected override void OnVisibleChanged(EventArgs e)
      {
         base.OnVisibleChanged(e);
         if (this.Visible)
            HandleKymographChanged(this, e);
         UpdateVisibility();
      }

      protected override void OnSizeChanged(EventArgs e)
      {
         // The base clear runs before the base resize handling. This override of Clear does
         // nothing, so the kymograph image is kept.
         base.Clear(false, true);

         base.OnSizeChanged(e);
         ResizeControlPanel();
         UpdateVisibility();
      }

      protected override void Dispose(bool disposing)
      {
         base.Dispose(disposing);

         // Unhooks from the tool because it may belong to the viewer's toolbar and outlive this
         // plot.
         if (disposing && freeLineTool != null)
         {
            freeLineTool.LineDrawingFinished -= HandleDrawingFinished;
            freeLineTool.ActiveChanged -= HandleLineToolActiveChanged;
         }
      }
      #endregion

      #region DataPlot implementation
      public override bool CanCopyData
      {
         get { return false; }    // Don't know what the contents of the data would be
      }

      /// <summary>
      /// Forces a control that opens a window to not be focused after the
      /// control has been activated.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The event arguments.</param>
      protected void ForceControlUnFocus(object sender, EventArgs e)
      {
         // Moves focus off the combo box after it closes, so later key presses do not change the
         // mode.
         this.SelectNextControl(this, true, false, true, true);
      }

      public override DataPointInfo[] GetPoints(IList<int> samples)
      {
         return new DataPointInfo[0];
      }

      public override void Clear(bool preserveSeries, bool refresh)
      {
      }
      #endregion
   }
}
