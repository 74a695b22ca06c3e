namespace DravoNia.Imaging {
	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Windows.Forms;
	using System.Linq;
	using System.Threading.Tasks;

	using FENDEVO;
	using DravoNia.Modeling;
	using DravoNia.Utility;
	using DravoNia.Imaging.Readers;
	using DravoNia.Imaging.Interfaces;

	public static class ImagingUtility {

		public const string AnalyzeDendriteSpine3DID = "4dabb059-f290-462b-85e6-3d3ca5660b18";
		public const string AnalyzeDendriteSpine3DMergeID = "5aabb059-f290-462b-85e6-3d3ca5660b18";

		public const long ContiguousSizeLimit = 16777216L;

		public const string NoSaveTagIndicator = "~";

		public const int MAX_SUPPORTED_OBJECTS = 4194304;        // officially not supported. Unofficially 2^22

		/// <summary>
		/// Thresholds the mask and labels its connected components, returning one feature per component
		/// located at the center of the component's bounding box.
		/// </summary>
		/// <returns> the features found, or an empty array if the mask is not allocated. </returns>
		public static Feature[] ExtractObjectsFromImage(SVImage svMask, int zIndex, int tIndex) {

			if (svMask == null || (!svMask.IsAllocated)) {
				return new Feature[0];
			}

			using (SVImage labeledMask = new SVImage(svMask.Width, svMask.Height, 16)) {
				using (SVConnComponentsResult svCC = new SVConnComponentsResult()) {

					// Every non-zero pixel becomes foreground before labelling. Masks that already
					// carry labels are therefore merged into plain connected regions.
					SVImageProcessor.Default.GreaterThan(svMask, 0, svMask);                //sets all pixels >=1 (Turns into black and white if necessary)

					// Components are 8-connected and labelled into a 16-bit image, so at most
					// ushort.MaxValue components can be told apart.
					SVImageProcessor.Default.CCLabel(8, svMask, labeledMask, svCC, 8,     //Gets the number of connected components
					                   false, false, ushort.MaxValue, -1, -1, -1.0f, -1.0f, false, default(BoundaryObjectsTreatmentType));


					Feature[] mask = new Feature[svCC.NumCC];
					for (int i = 1; i <= svCC.NumCC; i++) {
						// CCXMax and CCXMin are inclusive pixel indices, hence the +1. For
						// example, min 10 and max 13 give a width of 4.
						System.Drawing.RectangleF bounds = new System.Drawing.RectangleF((float)svCC.CCXMin[i], (float)svCC.CCYMin[i],
						                                                                 (float)(svCC.CCXMax[i] - svCC.CCXMin[i] + 1), (float)(svCC.CCYMax[i] - svCC.CCYMin[i] + 1));
						Feature f = new Feature(null, null, bounds);
						// The location is the centre of the box, not of the pixels. For example, x
						// from 10 to 13 gives x = 11.5.
						double x = (svCC.CCXMin[i] + svCC.CCXMax[i]) / 2.0;
						double y = (svCC.CCYMin[i] + svCC.CCYMax[i]) / 2.0;
						f.Location = new FourCoord(x, y, zIndex, tIndex);
						f.Label = i;
						mask[i - 1] = f;
					}
					return mask;
				}
			}
		}

		/// <summary>
		/// Finds feature pixels. 
		/// </summary>
		public static List<System.Drawing.Point> FindFeaturePixels(Image mask, Feature feature, int z, int t) {
			System.Drawing.Rectangle bounds;	//Bounds in pixel coordinates?
			if (feature.Type == FeatureType.Trajectory) {
				System.Drawing.RectangleF range = feature.GetBoundingBox();
				// A trajectory's bounding box is truncated to whole pixels here. Other feature
				// types already supply pixel bounds.
				bounds = new System.Drawing.Rectangle( (int)range.X, (int)range.Y, (int)range.Width, (int)range.Height );
			} else {
				bounds = feature.GetUnitBounds();
			}
			int left = bounds.Left;
			// Right and Bottom are exclusive in System.Drawing.Rectangle, so one is taken off to
			// get the last pixel inside.
			int right = bounds.Right - 1;
			int top = bounds.Top;
			int bottom = bounds.Bottom - 1;

			HashSet<System.Drawing.Point> evalPts = new HashSet<System.Drawing.Point>();
			List<System.Drawing.Point> pixelData= new List<System.Drawing.Point>();
			Stack<System.Drawing.Point> pointStack = new Stack<System.Drawing.Point>();
			var surroundingPick = new System.Drawing.Size[8];
			surroundingPick[0] = new System.Drawing.Size(-1, 0);	// Old version did not search diagonally
			surroundingPick[1] = new System.Drawing.Size(-1, -1);
			surroundingPick[2] = new System.Drawing.Size(0, -1);
			surroundingPick[3] = new System.Drawing.Size(1, -1);
			surroundingPick[4] = new System.Drawing.Size(1, 0);
			surroundingPick[5] = new System.Drawing.Size(1, 1);
			surroundingPick[6] = new System.Drawing.Size(0, 1);
			surroundingPick[7] = new System.Drawing.Size(-1, 1); 
			int minX, maxX, minY, maxY;
			//Collect all the square pixels.
			List<System.Drawing.Point> squarePts = new List<System.Drawing.Point>();
			// Only the outline of the box is seeded. A region lying wholly inside the box without
			// touching its edge is never found.
			for (int x = left;
			     x <= right; x++) {       // Loop though top and bottom bounds
				squarePts.Add(new System.Drawing.Point(x, top));
				squarePts.Add(new System.Drawing.Point(x, bottom));
			}
			// The corners were already added by the top and bottom rows, so the side columns skip
			// them.
			for (int y = top + 1;
			     y <= bottom - 1; y++) {   // Loop though left and right bounds avoiding corners
				squarePts.Add(new System.Drawing.Point(left, y));
				squarePts.Add(new System.Drawing.Point(right, y));
			}
			foreach (System.Drawing.Point pt in squarePts) {                   // Test each boundary pixel . . . 
				if (!evalPts.Contains(pt) && mask.GetPixel(pt.X, pt.Y, z, t) > 0) {
					minX = pt.X;
					maxX = minX;
					minY = pt.Y;
					maxY = minY;
					pixelData.Clear();
					pointStack.Push(pt);
					// Each visited point goes into evalPts, so a pixel shared by two seeds is
					// filled only once.
					evalPts.Add(pt);
					while (pointStack.Count > 0) {            // . . . until one of them is on
						System.Drawing.Point oldPt = pointStack.Pop(); //  pull one off
						pixelData.Add(oldPt); //  add it to the list.
						minX = Math.Min(minX, oldPt.X);
						maxX = Math.Max(maxX, oldPt.X);
						minY = Math.Min(minY, oldPt.Y);
						maxY = Math.Max(maxY, oldPt.Y);
						foreach (System.Drawing.Size sz in surroundingPick) {               // Add all the neighboring pixels to the stack while we are here . . . 
							System.Drawing.Point newPt = oldPt + sz;
							if (!evalPts.Contains(newPt) && mask.GetPixel(newPt.X, newPt.Y, z, t) > 0 &&
							    newPt.X >= left && newPt.X <= right && newPt.Y >= top && newPt.Y <= bottom) {
								pointStack.Push(newPt);
							}
							// Neighbours are marked evaluated even when they are off or outside
							// the box, so they are never tested again.
							evalPts.Add(newPt);
						}
					}
					// A region counts as filling the box when its extent comes within one pixel of
					// every side. For example, with left = 10 and right = 20, the region must
					// reach x ≤ 11 and x ≥ 19.
					if (minX <= left + 1 && maxX >= right - 1 && minY <= top + 1 && maxY >= bottom - 1) {
						return pixelData;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Polygon vertices are truncated to integer pixel coordinates before they become an
		/// outline.
		/// </summary>
		public static void SVPolygonToFeature(SVPolygon polygon, ref Feature feature) {
			System.Drawing.PointF[] points = polygon.Points;
			PointD[] vertices = new PointD[points.Length];
			for (int i = 0; i < points.Length; i++) {
				vertices[i] = new PointD((int)points[i].X, (int)points[i].Y);
			}
			feature = new Feature(null, null, new Outline(vertices));
		}

		/// <summary>
		/// Builds one feature from several polygons. Only non-background polygons become
		/// components. A background polygon (a hole) is attached as a child of the first other
		/// polygon whose bounding box contains its own, and reaches the feature only through that
		/// outline's Children.
		/// </summary>
		public static void MultiSVPolygonToFeature(SVPolygon[] polygons, ref Feature feature) {
			feature = new Feature(null, null);
			Outline[] plys = new Outline[polygons.Length];
			int[] parents = new int[polygons.Length];
			ArrayList[] children = new ArrayList[polygons.Length];

			for (int i = 0; i < polygons.Length; i++) {
				parents[i] = -1;
				children[i] = new ArrayList(3);
			}
			for (int i = 0; i < polygons.Length; i++) {
				System.Drawing.PointF[] points = polygons[i].Points;
				PointD[] vertices = new PointD[points.Length];
				for (int j = 0; j < points.Length; j++) {
					vertices[j] = new PointD((int)points[j].X, (int)points[j].Y);
				}
				plys[i] = new Outline(vertices, false, null);

				if (polygons[i].IsBackground) {
					for (int j = 0; j < polygons.Length; j++) {
						// Containment is tested on bounding boxes only, and the first match wins.
						// Nested rings are therefore parented to whichever enclosing box comes
						// first in the array.
						if (j != i && polygons[i].X0 >= polygons[j].X0 && polygons[i].Y0 >= polygons[j].Y0
						    && polygons[i].X1 <= polygons[j].X1 && polygons[i].Y1 <= polygons[j].Y1) {
							parents[i] = j;
							children[j].Add(i);
							break;
						}
					}
				}
			}

			for (int i = 0; i < polygons.Length; i++) {
				if (parents[i] != -1) {
					plys[i].Parent = plys[parents[i]];
				}
				if (children[i].Count > 0) {
					Outline[] plyChildren = new Outline[children[i].Count];
					for (int j = 0; j < children[i].Count; j++) {
						plyChildren[j] = plys[(int)children[i][j]];
					}
					plys[i].Children = plyChildren;
				}
			}
			for (int i = 0; i < polygons.Length; i++) {
				if (!polygons[i].IsBackground) {
					feature.AddComponent(0, 0, plys[i]);
				}
			}
		}

		/// <summary>
		/// Scratch buffer for GetComponentRois. The backing field is ThreadStatic, so each thread
		/// lazily gets its own 65536-entry array and concurrent calls on different threads do not
		/// overwrite each other.
		/// </summary>
		public static System.Drawing.Rectangle[] CC {
			get {
				if (cc == null) {
					cc = new System.Drawing.Rectangle[65536];
				}
				return cc;
			}
		}

		/// <summary>
		/// finds the roi of each object by scanning the entire mask. This is the fastest way to do this.
		/// </summary>
		public static Rectangle[] GetComponentRois(SVImage labeledMask) {
			// CC is a per-thread scratch buffer of 65536 slots shared by every call on that
			// thread. The result is copied out of it, so callers never hold the buffer itself.
			Rectangle[] roi = CC;

			int index = 0;
			int val = 0;
			int maxLabel = 0;
			if (labeledMask.Precision == 8) {
				// An 8-bit mask can only hold labels 1..255, so only the first 256 slots need
				// clearing.
				Array.Clear(roi, 0, 256);
				byte[] hasBeenFound = new byte[256];
				Array.Clear(hasBeenFound, 0, 256);
				byte[] mask = labeledMask.GetData();

				for (int i = 0; i < labeledMask.Height; i++) {
					for (int j = 0; j < labeledMask.Width; j++) {
						val = mask[index++];
						if (val == 0) {
							continue;
						}
						maxLabel = Math.Max(maxLabel, val);
						// The first hit of a label starts its box as a 1x1 rectangle at that
						// pixel. The scan is row-major, so this pixel is the topmost hit and Y
						// never needs to move up later.
						if (hasBeenFound[val] == 0) {
							roi[val].X = j;
							roi[val].Y = i;
							roi[val].Width = 1;
							roi[val].Height = 1;
							hasBeenFound[val] = 1;
							continue;
						}
						// Later hits can only extend the box left, right or down. For example,
						// label 3 first seen at (5,2) and then at (3,4) ends with X=3, Y=2,
						// Width=3, Height=3.
						if (j < roi[val].X) {
							roi[val].Width += roi[val].X - j;
							roi[val].X = j;
						}
						if (j >= roi[val].Right) {
							roi[val].Width = j - roi[val].X + 1;
						}
						if (i >= roi[val].Bottom) {
							roi[val].Height = i - roi[val].Y + 1;
						}
					}
				}
			} else {
				Array.Clear(roi, 0, 65536);
				// The shared ImageUtil.LUT buffer doubles as the 65536 found-flags and is cleared
				// here. Any lookup table held in it before this call is overwritten.
				byte[] hasBeenFound = DravoNia.Utility.ImageUtil.LUT;
				Array.Clear(hasBeenFound, 0, 65536);
				ushort[] mask = labeledMask.GetDataAsShort();

				for (int i = 0; i < labeledMask.Height; i++) {
					for (int j = 0; j < labeledMask.Width; j++) {
						val = mask[index++];
						if (val == 0) {
							continue;
						}
						maxLabel = Math.Max(maxLabel, val);
						if (hasBeenFound[val] == 0) {
							roi[val].X = j;
							roi[val].Y = i;
							roi[val].Width = 1;
							roi[val].Height = 1;
							hasBeenFound[val] = 1;
							continue;
						}
						if (j < roi[val].X) {
							roi[val].Width += roi[val].X - j;
							roi[val].X = j;
						}
						if (j >= roi[val].Right) {
							roi[val].Width = j - roi[val].X + 1;
						}
						if (i >= roi[val].Bottom) {
							roi[val].Height = i - roi[val].Y + 1;
						}
					}
				}
			}
			// maxLabel is 0 when the mask has no set pixels, so the result is then an empty array.
			Rectangle[] result = new Rectangle[maxLabel];
			Array.Copy(roi, 1, result, 0, maxLabel);
			return result;
		}
		/// <summary>
		/// finds the roi of each object by scanning the entire mask. This is the fastest way to do this.
		/// </summary>
		public static Rectangle[] GetComponentRois(SVRowWiseImage labeledMask) {
			Rectangle[] roi = CC;

			int index = 0;
			int val = 0;
			int maxLabel = 0;

			if (labeledMask.Precision == 8) {
				Array.Clear(roi, 0, 256);
				byte[] hasBeenFound = new byte[256];
				Array.Clear(hasBeenFound, 0, 256);
				byte[] mask;
				for (int i = 0; i < labeledMask.Height; i++) {
					index = 0;
					mask = labeledMask.GetRow(i);
					for (int j = 0; j < labeledMask.Width; j++) {
						val = mask[index++];
						if (val == 0) {
							continue;
						}
						maxLabel = Math.Max(maxLabel, val);
						if (hasBeenFound[val] == 0) {
							roi[val].X = j;
							roi[val].Y = i;
							roi[val].Width = 1;
							roi[val].Height = 1;
							hasBeenFound[val] = 1;
							continue;
						}
						if (j < roi[val].X) {
							roi[val].Width += roi[val].X - j;
							roi[val].X = j;
						}
						if (j >= roi[val].Right) {
							roi[val].Width = j - roi[val].X + 1;
						}
						if (i >= roi[val].Bottom) {
							roi[val].Height = i - roi[val].Y + 1;
						}
					}
				}
			} else if (labeledMask.Precision == 16) {
				Array.Clear(roi, 0, 65536);
				byte[] hasBeenFound = DravoNia.Utility.ImageUtil.LUT;
				Array.Clear(hasBeenFound, 0, 65536);
				ushort[] mask;
				for (int i = 0; i < labeledMask.Height; i++) {
					index = 0;
					mask = labeledMask.GetRowAsShort(i);
					for (int j = 0; j < labeledMask.Width; j++) {
						val = mask[index++];
						if (val == 0) {
							continue;
						}
						maxLabel = Math.Max(maxLabel, val);
						if (hasBeenFound[val] == 0) {
							roi[val].X = j;
							roi[val].Y = i;
							roi[val].Width = 1;
							roi[val].Height = 1;
							hasBeenFound[val] = 1;
							continue;
						}
						if (j < roi[val].X) {
							roi[val].Width += roi[val].X - j;
							roi[val].X = j;
						}
						if (j >= roi[val].Right) {
							roi[val].Width = j - roi[val].X + 1;
						}
						if (i >= roi[val].Bottom) {
							roi[val].Height = i - roi[val].Y + 1;
						}
					}
				}
			} else {
				// Labels wider than 16 bits use a local array that starts at 0x7fff slots. It
				// grows to three times the largest label seen, capped at MAX_SUPPORTED_OBJECTS.
				roi = new Rectangle[0x7fff];
				BitArray hasBeenFound = new BitArray(roi.Length);
				uint[] mask;
				for (int i = 0; i < labeledMask.Height; i++) {
					index = 0;
					mask = labeledMask.GetRowAsInt(i);
					for (int j = 0; j < labeledMask.Width; j++) {
						val = (int)mask[index++];
						if (val == 0) {
							continue;
						}
						maxLabel = Math.Max(maxLabel, val);
						// Growth is checked before the label is used as an index. This keeps
						// roi[val] and hasBeenFound[val] inside the arrays.
						if (roi.Length <= maxLabel) {
							// Once the array is already at the cap and a larger label appears, the
							// whole call gives up and returns an empty array, not partial boxes.
							if (roi.Length >= MAX_SUPPORTED_OBJECTS) {
								return new Rectangle[0];
							}
							Rectangle[] oldRoi = roi;
							roi = new Rectangle[Math.Min(maxLabel * 3, MAX_SUPPORTED_OBJECTS)];
							Array.Copy(oldRoi, 0, roi, 0, oldRoi.Length);
							// The found-flags are resized to match. BitArray keeps existing bits
							// when it grows, so labels already seen stay marked.
							hasBeenFound.Length = roi.Length;
						}
						if (!hasBeenFound[val]) {
							roi[val].X = j;
							roi[val].Y = i;
							roi[val].Width = 1;
							roi[val].Height = 1;
							hasBeenFound[val] = true;
							continue;
						}
						if (j < roi[val].X) {
							roi[val].Width += roi[val].X - j;
							roi[val].X = j;
						}
						if (j >= roi[val].Right) {
							roi[val].Width = j - roi[val].X + 1;
						}
						if (i >= roi[val].Bottom) {
							roi[val].Height = i - roi[val].Y + 1;
						}
					}
				}
			}
			// Entry k again holds label k+1. This copy comes from the local array when the labels
			// are 32-bit.
			Rectangle[] result = new Rectangle[maxLabel];
			Array.Copy(roi, 1, result, 0, maxLabel);
			return result;
		}

		static LogMessenger Msg = new LogMessenger("ImagingUtility");


		/// <summary>
		/// Succeeds only when a "DeviceMax" tag is found on the model or its field and, for images,
		/// the image's precision is wide enough to hold that value.
		/// </summary>
		public static bool GetDeviceMax(IModel m, ref int val) {
			if (GetMetaInt("DeviceMax", m, ref val)) {
				return !(m is Image) || ((Image)m).Precision >= ImageUtil.FitBitDepth(val);
			}
			return false;
		}


		/// <summary>
		/// 20971520 is 20 × 1,048,576. IsTooLargeToApply compares it against one plane's bytes
		/// (Area × Bpp).
		/// </summary>
		const int MAX_AREA = 20971520;          //1GB per channel
		/// <summary>
		/// 4 GiB limit on the summed byte size of every channel and mask in a list.
		/// </summary>
		const long MAX_BYTES = 4294967296;      //4GB

		/// <summary>
		/// Collects every voxel equal to labelColor. All six bounds are inclusive. The three nested
		/// Parallel.For loops add points concurrently, so the order of the returned list is not
		/// defined.
		/// </summary>
		public static List<Point3F> GetLabelPoints(SVImageStack zStack, int labelColor, int xMin, int xMax,
		                                           int yMin, int yMax, int zMin, int zMax) {
			List<Point3F> pointCloud = new List<Point3F>();
			BlockingCollection<Point3F> points = new BlockingCollection<Point3F>();
			Parallel.For(zMin, zMax + 1, (z) => {
				Parallel.For(xMin, xMax + 1, (x) => {
					Parallel.For(yMin, yMax + 1, (y) => {
						if (zStack.GetImage(z).GetPixel(x, y) == labelColor) {
							points.Add(new Point3F(x, y, z));
						}
					});
				});
			});
			pointCloud.AddRange(points);
			return pointCloud;

		}

		/// <summary>
		/// Converts time point t to a stack, resamples it by scale, and frees the intermediate
		/// stack. The caller owns, and must deallocate, the returned stack.
		/// </summary>
		public static SVImageStack GetDownsampledStack(Image input, float scale, int t) {
			//Then convert color image to SVImageStack
			SVImageStack toConvert = FENDEVOManagedInterface.ConvertToSVImageStack(input, t);
			//Output resampled image and matrix
			SVImageStack resampled = new SVImageStack();
			SVImageProcessor.Default.ReSample3D(toConvert, resampled, scale);
			toConvert.Deallocate();
			return resampled;
		}

		/// <summary>
		/// Builds one VolumeObject per 3D connected component of the chosen mask for each time
		/// point in [tStart, tStop). tStop is exclusive. It returns false when the mask does not
		/// exist or labelling fails. On a failure part-way, allVolumeObjects keeps the objects of
		/// the time points already finished.
		/// </summary>
		public static bool GenerateVolumeObjectsFromMask(Field field, int chanIndex, int maskIndex,
		                                                 out List<VolumeObject> allVolumeObjects, int tStart, int tStop, int zStart, int zEnd,
		                                                 VolumeDisplayModel model) {
			allVolumeObjects = new List<VolumeObject>();
			Image selectedImage = ImagingUtility.GetMask(field, chanIndex, maskIndex);
			if (selectedImage == null) {
				return false;
			}

			for (int currT = tStart; currT < tStop; currT++) {
				// Masks are converted at 16 bits so that label values above 255 survive into the
				// labelling.
				SVImageStack currStack = FENDEVOManagedInterface.ConvertToSVImageStack(selectedImage, currT, 16);
				if (!currStack.IsAllocated) {
					throw new OutOfMemoryException(string.Format("T:{0} ... currStack is not allocated", currT));
				}
				SVImageStack firstLabledStack = new SVImageStack();
				if (firstLabledStack == null) {
					throw new OutOfMemoryException(string.Format("T:{0} ... firstLabledStack", currT));
				}
				firstLabledStack.Allocate(currStack.Width, currStack.Height, currStack.Depth, currStack.NumImages);
				if (!firstLabledStack.IsAllocated) {
					throw new OutOfMemoryException(string.Format("T:{0} ... firstLabledStack is not allocated", currT));
				}

				SVITKConnComponentsResult3D ctResults = new SVITKConnComponentsResult3D();
				int startingMem = currStack.Depth;
				try {
					// Labels are written into firstLabledStack, and ctResults receives
					// per-component extents indexed from 1.
					if (!SVImageProcessor.Default.Labeling3DItk(currStack, firstLabledStack, ctResults, false)) {
						return false;
					}
				} catch (FENDEVOException e) {
					return false;
				}
				List<VolumeObject> currVolumeObjects = new List<VolumeObject>();
				// The dictionary maps a mask pixel value to the label of the track that passes
				// over it. It lets each volume object be linked back to its track.
				Dictionary<int, int> pixelMaskLabelFeatureLabelDict = GetColorLabelFeatureLabelDict(field, chanIndex, maskIndex, tStart, tStop);
				//get rid of boundary rectangle components
				for (int i = 1; i <= ctResults.numCC; i++) {
					int idx = i - 1;
					int newWidth = (int)ctResults.CCXMax[i] - (int)ctResults.CCXMin[i] + 1;
					int newHeight = (int)ctResults.CCYMax[i] - (int)ctResults.CCYMin[i] + 1;
					int newDepth = (int)ctResults.CCZMax[i] - (int)ctResults.CCZMin[i] + 1;
					// Components with a zero-sized extent produce no object, so the list can hold
					// fewer entries than numCC.
					if (newWidth == 0 || newHeight == 0) {
						continue;
					}

					//For each blob, crop the image stack and insert into the list
					SVImageStack croppedStack = firstLabledStack.GetCroppedSVImageStack((int)ctResults.CCXMin[i], (int)ctResults.CCYMin[i], (int)ctResults.CCZMin[i], newWidth, newHeight, newDepth);
					//Then eliminate all the pixels that don't have the value of "i"
					SVImageStack cropedStackEquals = new SVImageStack(croppedStack.NumImages);
					// The crop can contain pieces of neighbouring components. Keeping only pixels
					// equal to i isolates this component.
					SVImageProcessor.Default.Equals3D(croppedStack, i, cropedStackEquals);
					//Convert to 8b
					SVImageStack cropedStackEquals8b = new SVImageStack(croppedStack.NumImages);
					if (cropedStackEquals.Depth == 16) {
						FENDEVOManagedInterface.ConvertSVImageStack16bTo8b(cropedStackEquals, cropedStackEquals8b);
						cropedStackEquals.Deallocate();
					} else {
						cropedStackEquals8b = cropedStackEquals;
					}
					//Get the color of the mask from the first pixel Znot0, Xnot0, Ynot0
					Point coordOfValidPixel = GetCoordinateOfValidPixel(cropedStackEquals8b, 0);
					SVImageStack cropedDownsampledStack = new SVImageStack();
					// The scale is at least 2/width and 2/height, so the smaller side keeps about
					// two pixels after resampling. For example, a 4×10 crop gives max(0.5, 0.2) =
					// 0.5.
					float targetDimension = Math.Max(2.0f / cropedStackEquals8b.Width, 2.0f / cropedStackEquals8b.Height);
					float downScale = Math.Max(targetDimension, model.SurfaceSampleScale); // downsample to get smaller mesh
					SVImageProcessor.Default.ReSample3D(cropedStackEquals8b, cropedDownsampledStack, downScale);

					Point blobWithZeroOrigin = new Point((int)ctResults.CCXMin[i], (int)ctResults.CCYMin[i]);
					// The crop-local pixel is shifted by the crop origin to get field coordinates
					// for reading the original label value.
					Point blobWithOrigin = DravoNia.Utility.DrawUtil.Add(coordOfValidPixel, blobWithZeroOrigin);

					//Get the color to set the VolumeObject to
					int valueAtMinZ = currStack.GetPixel((int)ctResults.CCZMin[i], blobWithOrigin.X, blobWithOrigin.Y);
					Color volumeObjectColor = DravoNia.Utility.DrawUtil.GetContrastColor(valueAtMinZ, true);
					// Each colour component is capped at 254 before the object is created.
					currVolumeObjects.Insert(idx, new VolumeObject(cropedStackEquals8b, Color.FromArgb(Math.Min(volumeObjectColor.R, (ushort)254), Math.Min(volumeObjectColor.G, (ushort)254), Math.Min(volumeObjectColor.B, (ushort)254))));
					currVolumeObjects[idx].T = currT;
					currVolumeObjects[idx].MaskID = selectedImage.ID;
					currVolumeObjects[idx].ID = Guid.NewGuid();
					FourCoord loc = new FourCoord(ctResults.CCXMin[i], ctResults.CCYMin[i], ctResults.CCZMin[i], currT);
					currVolumeObjects[idx].Location = loc;
					// The sample ID is taken from DataManager after T, MaskID, ID and Location are
					// set on the object.
					currVolumeObjects[idx].SampleID = DataManager.Instance.AcquireSampleID(currVolumeObjects[idx]);
					currVolumeObjects[idx].DownsampledStack = cropedDownsampledStack;
					// These ratios let surface vertices built on the downsampled stack be scaled
					// back to full-resolution pixels.
					currVolumeObjects[idx].DownsampledScaleX = (float)cropedDownsampledStack.Width / (float)cropedStackEquals8b.Width;
					currVolumeObjects[idx].DownsampledScaleY = (float)cropedDownsampledStack.Height / (float)cropedStackEquals8b.Height;
					currVolumeObjects[idx].MaskLabelValue = valueAtMinZ;
					// Objects whose label value has no track keep the default
					// AssociatedTrackLabel.
					if (pixelMaskLabelFeatureLabelDict.ContainsKey(valueAtMinZ)) {
						currVolumeObjects[idx].AssociatedTrackLabel = pixelMaskLabelFeatureLabelDict[valueAtMinZ]; 
					}

					croppedStack.Deallocate();

				}
				firstLabledStack.Deallocate();
				currStack.Deallocate();

				allVolumeObjects.AddRange(currVolumeObjects);
			}

			// Forces a collection once every per-time-point stack has been released, before
			// listeners are told the surfaces changed.
			GC.Collect();
			if (model != null && model.SurfacesRecreatedHandler != null) {
				model.SurfacesRecreatedHandler(model, EventArgs.Empty);
			}
			return true;
		}

		/// <summary>
		/// Maps mask pixel values to track labels for track points with tStart ≤ T ≤ tEnd. Each
		/// pixel value maps to the first track that claims it. Later tracks on the same value fall
		/// through to the neighbourhood search.
		/// </summary>
		public static Dictionary<int, int> GetColorLabelFeatureLabelDict(Field field, int chanIndex, int maskIndex, int tStart, int tEnd) {
			Dictionary<int, int> colorLabelMaskIndexDict = new Dictionary<int, int>();
			Image selectedImage = ImagingUtility.GetMask(field, chanIndex, maskIndex);
			List<Feature> tracks = GetChannelMaskTagObject(field, chanIndex, maskIndex, "Trajectories") as List<Feature>;
			if (tracks == null) {
				return colorLabelMaskIndexDict;
			}

			foreach (Feature track in tracks) {
				if (track.T < tStart || track.T > tEnd) {
					continue;
				}
				int color = selectedImage.GetPixel(track.X, track.Y, track.Z, track.T);

				// A zero pixel, or a value already taken by an earlier track, sends the lookup
				// into the 3×3×3 search below.
				if (color != 0 && !colorLabelMaskIndexDict.ContainsKey(color)) {

					colorLabelMaskIndexDict.Add(color, track.Label);
					continue;
				}

				//if color is not found, we may be out by one, so loop around 
				//(probably CellProfiler shifts all labeled segmentations from 1-XX to 0-XX)
				bool keepTrying = true;
				// The search stops at the first unclaimed non-zero value in x, then y, then z
				// order. A track can therefore be bound to a neighbouring object's label.
				for (int x = Math.Max(track.X - 1, 0); x <= Math.Min(track.X + 1, selectedImage.Width) && keepTrying != false; x++) {
					for (int y = Math.Max(track.Y - 1, 0); y <= Math.Min(track.Y + 1, selectedImage.Height) && keepTrying != false; y++) {
						for (int z = Math.Max(track.Z - 1, 0); z <= Math.Min(track.Z + 1, selectedImage.Depth) && keepTrying != false; z++) {
							color = selectedImage.GetPixel(x, y, z, track.T);

							if (color != 0 && !colorLabelMaskIndexDict.ContainsKey(color)) {
								colorLabelMaskIndexDict.Add(color, track.Label);
								keepTrying = false;
							}
						}
					}
				}
			}
			return colorLabelMaskIndexDict;
		}
		/// <summary>
		/// Same mapping, but when the track's own point gives nothing usable, the following points
		/// of the track are tried in order. A value found on a successor is still mapped to the
		/// head track's label.
		/// </summary>
		public static Dictionary<int, int> GetColorLabelFeatureLabelDictAllTrackPts(Field field, int chanIndex, int maskIndex, int tStart, int tEnd) {
			Dictionary<int, int> colorLabelMaskIndexDict = new Dictionary<int, int>();
			Image selectedImage = ImagingUtility.GetMask(field, chanIndex, maskIndex);
			List<Feature> tracks = GetChannelMaskTagObject(field, chanIndex, maskIndex, "Trajectories") as List<Feature>;
			if (tracks == null) {
				return colorLabelMaskIndexDict;
			}

			foreach (Feature track in tracks) {
				if (track.T < tStart || track.T > tEnd) {
					continue;
				}
				int color = selectedImage.GetPixel(track.X, track.Y, track.Z, track.T);

				if (color != 0 && !colorLabelMaskIndexDict.ContainsKey(color)) {

					colorLabelMaskIndexDict.Add(color, track.Label);
					continue;
				}

				//if color is not found, try the following points of the track
				bool keepTrying = true;
				for (Feature succ = track.Successor; succ != null && keepTrying != false; succ = succ.Successor) {
					color = selectedImage.GetPixel(succ.X, succ.Y, succ.Z, succ.T);
					if (color != 0 && !colorLabelMaskIndexDict.ContainsKey(color)) {
						colorLabelMaskIndexDict.Add(color, track.Label);
						keepTrying = false;
					}
				}
			}
			return colorLabelMaskIndexDict;
		}
		/// <summary>
		/// Scans column by column (x outer, y inner) and returns the first non-zero pixel.
		/// Point.Empty, which is (0,0), means "none found" and cannot be told apart from a real hit
		/// at the origin.
		/// </summary>
		public static System.Drawing.Point GetCoordinateOfValidPixel(SVImage baseImage) {
			for (int i = 0; i < baseImage.Width; ++i) {
				for (int j = 0; j < baseImage.Height; ++j) {
					if (baseImage.GetPixel(i, j) != 0) {
						return new System.Drawing.Point(i, j);
					}
				}
			}
			return System.Drawing.Point.Empty;
		}
		/// <summary>
		/// Same scan on one slice of a stack.
		/// </summary>
		public static System.Drawing.Point GetCoordinateOfValidPixel(SVImageStack baseStack, int stackIndex) {
			for (int i = 0; i < baseStack.Width; ++i) {
				for (int j = 0; j < baseStack.Height; ++j) {
					if (baseStack.GetPixel(stackIndex, i, j) != 0) {
						return new System.Drawing.Point(i, j);
					}
				}
			}
			return System.Drawing.Point.Empty;
		}
		/// <summary>
		/// Dictionary.Add throws if two masks of the channel share an ID.
		/// </summary>
		public static Image GetMaskImageByGUID(Field activeFOV, int channel, Guid maskID) {
			Image[] Masks = GetMasks(activeFOV, channel);
			Dictionary<Guid, Image> MaskableImages = new Dictionary<Guid, Image>();
			for (int i = 0; i < Masks.Length; i++) {
				MaskableImages.Add(Masks[i].ID, Masks[i]);
			}
			if (MaskableImages.ContainsKey(maskID)) {
				return MaskableImages[maskID];
			}
			return null;
		}
		/// <summary>
		/// Searches channels in order and returns the first mask with that ID. The combined channel
		/// (index -1) is not searched.
		/// </summary>
		public static Image GetMaskImageByGUID(Field activeFOV, Guid maskID) {
			for (int c = 0; c < activeFOV.Channels.Count; c++) {
				Image[] Masks = GetMasks(activeFOV, c);
				Dictionary<Guid, Image> MaskableImages = new Dictionary<Guid, Image>();
				for (int i = 0; i < Masks.Length; i++) {
					MaskableImages.Add(Masks[i].ID, Masks[i]);
				}
				if (MaskableImages.ContainsKey(maskID)) {
					return MaskableImages[maskID];
				}
			}
			return null;
		}
		public static long CalculateListSize(FieldList list) {
			long retval = 0;
			foreach (Field field in list.Fields) {
				retval += CalculateFieldSize(field);
			}
			return retval;
		}
		/// <summary>
		/// Bytes per image are Area × Depth × Span × Bpp. For example, 512×512 with 10 z-planes, 5
		/// time points and 2 bytes per pixel gives 26,214,400 bytes.
		/// </summary>
		public static long CalculateFieldSize(Field field) {
			long retval = 0;
			foreach (Image image in field.ChannelsAndMasks) {
				retval += (image.Area * image.Depth * image.Span * image.Bpp);
			}
			return retval;
		}
		
		/// <summary>
		/// True when any single plane exceeds MAX_AREA bytes, or when the whole list exceeds
		/// MAX_BYTES.
		/// </summary>
		public static bool IsTooLargeToApply(FieldList list) {
			foreach (Field field in list.Fields) {
				foreach (Image image in field.ChannelsAndMasks) {
					if (image.Area * image.Bpp > MAX_AREA) {
						return true;
					}
				}
			}
			if (CalculateListSize(list) > MAX_BYTES) {
				return true;
			}
			return false;
		}

		public static bool GetImageMax(IModel m, ref int val) {
			return GetMetaInt("ImageMax", m, ref val);
		}

		// Get a tagged int from a model, searching the model's parent field if the model tagtable value is not found.
		static bool GetMetaInt(string tag, IModel m, ref int val) {
			if (m == null) {
				return false;
			}
			if (GetInt(m.Tags, tag, ref val)) {
				return true;
			}
			if (m is Image && ((Image)m).Field != null && GetInt(((Image)m).Field.Tags, tag, ref val)) {
				return true;
			}
			return false;
		}

		// Get a tagged bool from a model, searching the model's parent field if the model tagtable value is not found.
		public static bool GetFlag(string tag, IModel m) {
			if (m == null) {
				return false;
			}
			bool val = false;
			if (GetBool(m.Tags, tag, ref val)) {
				return val;
			}
			if (m is Image && ((Image)m).Field != null && GetBool(((Image)m).Field.Tags, tag, ref val)) {
				return val;
			}
			return false;
		}

		// Try to coerce the tag sheet value corresponding to the key into an integer.
		public static bool GetInt(IDictionary tags, string key, ref int val) {
			if (!tags.Contains(key)) {
				return false;
			}
			object obj = tags[key];
			if (obj is string) {
				int intVal;
				if (!int.TryParse((string)obj, out intVal)) {
					return false;
				}
				val = intVal;
				return true;
			}
			// Unboxing needs the exact type. That failure is absorbed here and reported as "not
			// found", leaving val unchanged.
			try {
				val = (int)obj;
				return true;
			} catch {
			}
			return false;
		}

		// Try to coerce the tag sheet value corresponding to the key into an bool.
		public static bool GetBool(IDictionary tags, string key, ref bool val) {
			if (!tags.Contains(key)) {
				return false;
			}
			object obj = tags[key];
			if (obj is string) {
				bool boolVal;
				if (!bool.TryParse((string)obj, out boolVal)) {
					return false;
				}
				val = boolVal;
				return true;
			}
			try {
				val = (bool)obj;
				return true;
			} catch {
			}
			return false;
		}


		public static int[] GetLutCurve(Image chan) {
			return GetLutCurve(chan, (chan == null) ? null : chan.PreviewMapping);
		}

		// Deduce an int-valued intensity map curve from a Image and the applicableIntensity Map.
		public static int[] GetLutCurve(Image chan, IntensityMap map) {
			return (map != null && map.IsApplicableTo(chan)) ? map.GetIntCurve() : null;
		}

		// Downsample for 8-bit display of 16-bit images.
		// Warning: this will ignore specified ROIs.
		public static void Downsample(double lowerPct, double upperPct, Image image) {
			Downsample(lowerPct, upperPct, 1.0, 1.0, image, ref image);
		}

		// This method may be moved to a better place.  It should not really be in ImagingUtility, which should probably
		//  become an infrastucture-free bag of utility methods.
		public unsafe static void Downsample(double lowerPct, double upperPct,
		                                     double lowerScale, double upperScale, Image image, ref Image downsampled) {
			// Images of 8 bits or less are copied unchanged, or left alone when source and target
			// are the same object.
			if (image.Precision <= 8) {
				if (image != downsampled) {
					downsampled.CopyFrom(image, true);
				}
				return;
			}

			FENDEVOManagedInterface.PrepOutput(image, ref downsampled);

			ulong[] hist = null;
			// The histogram is cached on the alias source under a key ending in "~", so it is
			// never saved with the tags. Nothing here refreshes it when pixels change, so code
			// that edits pixels must remove that tag.
			Image args = image.IsAlias ? image.AliasSource : image;
			if (args.TransientTags.Contains("transientHist~")) {
				hist = args.TransientTags["transientHist~"] as ulong[];
			}

			int channels = args.IsFixedT ? 1 : args.Span;
			int depth = args.IsFixedZ ? 1 : args.Depth;
			// subtotal is the number of pixels counted in the histogram and is the base for both
			// percentiles.
			ulong subtotal = (ulong)(channels * depth) * (ulong)(args.Width * args.Height);
			// A missing cache or one shorter than 65536 bins is rebuilt. Pixel buffers are read as
			// ushort, so they must hold 2 bytes per pixel.
			if (hist == null || hist.Length < ushort.MaxValue + 1) {
				channels = args.IsFixedT ? 1 : args.Span;
				depth = args.IsFixedZ ? 1 : args.Depth;

				hist = new ulong[ushort.MaxValue + 1];
				for (int i = 0; i < channels; i++) {
					for (int j = 0; j < depth; j++) {
						if (args.RowBased) {
							for (int r = 0; r < args.Height; r++) {
								byte[] buffer = args.GetPixels(r, j, i, true);
								if (buffer == null) {
									break;
								}
								fixed (byte* current = buffer) {
									ushort* pixelData = (ushort*)current;
									ushort* end = pixelData + buffer.Length / 2;
									while (pixelData < end) {
										hist[*(pixelData++)]++;
									}
								}
							}
						} else {
							byte[] buffer = args.GetPixels(j, i, true);
							if (buffer != null) {
								fixed (byte* current = buffer) {
									ushort* pixelData = (ushort*)current;
									ushort* end = pixelData + buffer.Length / 2;
									while (pixelData < end) {
										hist[*(pixelData++)]++;
									}
								}
							}
						}
					}
				}
				args.TransientTags["transientHist~"] = hist;
			}
			channels = image.IsFixedT ? 1 : image.Span;
			depth = image.IsFixedZ ? 1 : image.Depth;

			// The percentiles become 1-based pixel ranks. For example, with 1,000,001 pixels,
			// lowerPct 1 gives rank 10,001 and upperPct 99 gives rank 990,001.
			ulong lowerLimit = (ulong)Math.Round((lowerPct * (subtotal - 1) / 100) + 1);
			ulong upperLimit = (ulong)Math.Round((upperPct * (subtotal - 1) / 100) + 1);

			ulong cumulativeSum = 0;
			int k = 0;
			// Find lowerLimit
			while (cumulativeSum < lowerLimit && k <= ushort.MaxValue) {
				cumulativeSum += hist[k++];
			}
			// bot is the grey value at which the running count first reaches lowerLimit, since k
			// has already moved one past it.
			int bot = k - 1;
			bot = (int)(bot * lowerScale + 0.5);

			// Find upperLimit
			while (cumulativeSum < upperLimit && k <= ushort.MaxValue) {
				cumulativeSum += hist[k++];
			}
			// The upper search continues from where the lower one stopped, so top is never below
			// the unscaled bot.
			int top = k - 1;
			top = (int)(top * upperScale + 0.5);

			// Do the downsampling by constructing a lut from [bot, top] -> [0, 255] and applying it row by row.
			byte[] frame = null;
			// A collapsed range cannot form a lookup table, so every output pixel is filled with
			// the lower of the two limits, capped at 255.
			if (bot >= top) {
				int min = Math.Min(bot, top);
				byte pixelValue = (byte)Math.Min(min, 255);
				frame = new byte[image.RowBased ? image.Width : image.Width * image.Height];
				for (int ii = 0; ii < frame.Length; ii++) {
					frame[ii] = pixelValue;
				}
				using (Image.BatchRwScope scope = new Image.BatchRwScope(downsampled, true)) {
					for (int i = 0; i < channels; i++) {
						for (int j = 0; j < depth; j++) {
							if (image.RowBased) {
								for (int r = 0; r < image.Height; r++) {
									downsampled.SetPixels(r, j, i, frame);
								}
							} else {
								downsampled.SetPixels(j, i, frame);
							}
						}
					}
				}
				return;
			}

			// The lookup table maps bot to 0 and top to 255 across the full 16-bit range.
			byte[] lut = ImageUtil.GetLut(new int[] { bot, 0, top, 255 }, (int)ushort.MaxValue);
			frame = new byte[image.RowBased ? image.Width : image.Width * image.Height];
			using (Image.BatchRwScope scope = new Image.BatchRwScope(downsampled, true)) {
				for (int i = 0; i < channels; i++) {
					for (int j = 0; j < depth; j++) {
						if (image.RowBased) {
							for (int r = 0; r < image.Height; r++) {
								byte[] toConvert = image.GetPixels(r, j, i, true);
								// frame sets how many pixels are converted: one row for row-based
								// images, one whole plane otherwise.
								fixed (byte* current = frame)
								fixed (byte* toConvertPtr = toConvert) {
									byte* pixelData = current;
									byte* end = pixelData + frame.Length;
									ushort* imageData = (ushort*)toConvertPtr;
									while (pixelData < end) {
										*(pixelData++) = lut[*(imageData++)];
									}
								}
								downsampled.SetPixels(r, j, i, frame);
							}
						} else {
							byte[] toConvert = image.GetPixels(j, i, true);
							fixed (byte* current = frame)
							fixed (byte* toConvertPtr = toConvert) {
								byte* pixelData = current;
								byte* end = pixelData + frame.Length;
								ushort* imageData = (ushort*)toConvertPtr;
								while (pixelData < end) {
									*(pixelData++) = lut[*(imageData++)];
								}
							}
							downsampled.SetPixels(j, i, frame);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads at most the first three channels, as if they were RGB.
		/// </summary>
		public static int[] GetPixelChannels(Field fov, int x, int y, int z, int t) {
			int channels = Math.Min(fov.Channels.Count, 3);
			int[] pixels = new int[channels];
			for (int i = 0; i < pixels.Length; i++) {
				pixels[i] = fov.Channels[i].GetPixel(x, y, z, t);
			}
			return pixels;
		}

		public static bool IsRGB(Field fov) {
			return fov.Channels.Count >= 3;
		}

		/// <summary>
		/// Matches the "Channel" tag, case-insensitively, against "red", "green" or "blue". Other
		/// enum values are compared using their name as written, while the tag is lower-cased.
		/// </summary>
		public static Image GetRGBChannel(Field fov, RGB channel) {
			if (fov == null || fov.Channels == null) {
				throw new ArgumentNullException();
			}
			string targetChan = channel.ToString();
			switch (channel) {
			case RGB.Red:
				targetChan = "red";
				break;
			case RGB.Green:
				targetChan = "green";
				break;
			case RGB.Blue:
				targetChan = "blue";
				break;
			}
			foreach (Image chan in fov.Channels) {
				if (chan.Tags["Channel"] != null && chan.Tags["Channel"].ToString().ToLower().Equals(targetChan)) {
					return chan;
				}
			}
			return null;
		}
		public static bool IsCombinedChannelMember(this Image channelImage) {
			return (channelImage != null && channelImage.Field != null && IsCombinedChannelMember(channelImage.Field, channelImage.Field.Channels.IndexOf(channelImage)));
		}
		/// <summary>
		/// Reading this has a side effect. A channel with no "SelectedCombinedChannel" tag is
		/// marked as a member and reported as one, so channels count as members unless set
		/// otherwise.
		/// </summary>
		public static bool IsCombinedChannelMember(Field fov, int channelIndex) {
			if (channelIndex < 0 || (null == GetChannel(fov, channelIndex)))
				return false;
			object objIsCombinedChannel = GetChannelMaskTagObject(fov, channelIndex, -1, "SelectedCombinedChannel");
			if (objIsCombinedChannel != null && objIsCombinedChannel.ToString() != bool.TrueString)
				return false;
			SetChannelMaskTagObject(fov, channelIndex, -1, "SelectedCombinedChannel", bool.TrueString);

			return true;
		}
		public static void SetCombinedChannelMemberStatus(Field fov, int channelIndex, bool isMember) {
			SetChannelMaskTagObject(fov, channelIndex, -1, "SelectedCombinedChannel", isMember ? bool.TrueString : bool.FalseString);
		}
		/// <summary>
		/// Updates both the overlay settings object and the plain "Color" tag, then sets
		/// membership.
		/// </summary>
		public static void SetChannelColor(Field fov, int channelIndex, Color color, bool isMember) {
			OverlayImageDrawingSettings overlaySettings = GetChannelMaskOverlaySettings(fov, channelIndex, -1);
			overlaySettings.Color = color;
			SetChannelMaskTagObject(fov, channelIndex, -1, "Color", color);
			SetCombinedChannelMemberStatus(fov, channelIndex, isMember);
		}
		/* defaults to getting a channel and overlay */
		public static Image GetImage(Field fov, int channelIndex, int maskIndex) {
			if (channelIndex < 0) {
				return null;
			}
			if (maskIndex < 0) {
				return GetChannel(fov, channelIndex);
			} else {
				return GetMask(fov, channelIndex, maskIndex);
			}

		}

		// Get the specified channel; returns null if the channel at that index
		//  does not excist yet, so that this method may be used as an exists test. 
		public static Image GetChannel(Field fov, int channelIndex) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			return (channelIndex >= 0 && channelIndex < fov.Channels.Count) ? fov.Channels[channelIndex] : null;
		}

		public static string GetChannelGuid(Field fov, int channelIndex) {
			return GetChannel(fov, channelIndex).ID.ToString();
		}

		// Get the specified channel, creating it as needed to ensure that if
		//  true is returned channel at the appropriate index exists.
		public static Image GetChannel(Field fov, int channelIndex, bool create) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			if (channelIndex < 0) {
				throw new ArgumentException("No channel specified");
			}
			if (channelIndex < fov.Channels.Count) {
				return fov.Channels[channelIndex];
			}
			if (!create) {
				return null;
			}
			Image newChan = null;
			for (int i = fov.Channels.Count; i <= channelIndex; i++) {
				newChan = AddChannel(fov);
			}
			return newChan;
		}

		public static Image GetChannelOrMask(Field fov, int channelIndex, int maskIndex) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			if (channelIndex < 0 || channelIndex >= fov.Channels.Count) {
				return null;
			}
			// An out-of-range maskIndex falls back to the channel rather than returning null.
			if (maskIndex > -1 && maskIndex < GetMaskCount(fov, channelIndex)) {
				return GetMask(fov, channelIndex, maskIndex);
			}
			return fov.Channels[channelIndex];
		}

		// Add a new channel whose dims are a copy of channel 0.
		public static Image AddChannel(Field fov) {
			return AddChannel(fov, null);
		}

		// Add the specified channel, or create a new one like channel 0
		//  if the new channel is null.
		public static Image AddChannel(Field fov, Image newChannel) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			return AddChannel(fov, newChannel, fov.Channels.Count);
		}

		// Add a channel at the specified index whose dims are a copy of channel 0.
		public static Image AddChannel(Field fov, int insertIndex) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			return AddChannel(fov, null, insertIndex);
		}

		// Add the specified channel at the specified index, or create a new one like
		//  channel 0 if the new channel is null.
		public static Image AddChannel(Field fov, Image newChannel, int insertIndex) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			if (newChannel == null) {
				if (fov.Channels.Count < 1) {
					throw new Exception("No channel exists to use as prototype.");
				}
				// The new channel takes its dimensions from channel 0 and starts with an empty
				// name.
				FENDEVOManagedInterface.PrepOutput(fov.Channels[0], ref newChannel);
				newChannel.Name = string.Empty;
			}
			if (newChannel != null) {
				fov.InsertChannel(newChannel, insertIndex, newChannel.Name);
			}
			return newChannel;
		}

		// Add a new mask whose dims are a copy of channel 0 to the end of the masks collection for the
		//  specified chanelIndex. Negative values of channelIndex cause the mask to be assigned to
		//  the combined channel.
		public static Image AddMask(Field fov, int channelIndex) {
			int temp;
			return AddMask(fov, null, channelIndex, -1, out temp);
		}

		// Add a new mask whose dims are a copy of channel 0 to the specified index of the masks
		//  collection for the specified chanelIndex. Negative values of channelIndex cause the
		//  mask to be assigned to the combined channel.
		public static Image AddMask(Field fov, int channelIndex, int insertIndex) {
			int temp;
			return AddMask(fov, null, channelIndex, insertIndex, out temp);
		}

		/// <summary>
		/// Deprecated (moved to the Field interface implementation).
		/// </summary>
		/// <param name="fov">The field to receive the mask.</param>
		/// <param name="newMask">The mask to add.</param>
		/// <param name="channelIndex">The zero-based index of the associated channel, or a negative
		/// number to add to the combined channel.</param>
		[System.Obsolete("Use Field.AddMask instead.")]
		public static void AddMask(Field fov, Image newMask, int channelIndex) {
			fov.AddMask(newMask, channelIndex);
		}

		// Add the specified mask to the end of the masks collection for the specified
		//  chanelIndex, or create a new one for channel 0 if the new mask is null.
		//  Negative values of channelIndex cause the mask to be assigned to the
		//  combined channel.
		public static Image AddMask(Field fov, Image newMask, int channelIndex, out int maskIndex) {
			return AddMask(fov, newMask, channelIndex, -1, out maskIndex);
		}

		/// <summary>
		/// Deprecated (moved to the Field interface implementation).
		/// </summary>
		/// <param name="fov">The field to receive the mask.</param>
		/// <param name="newMask">The mask to add.</param>
		/// <param name="channelIndex">The zero-based index of the associated channel, or a negative
		/// number to add to the combined channel.</param>
		[System.Obsolete("Use Field.AddMask instead.")]
		// Add the specified mask to the specified index of the masks collection for the specified
		//  chanelIndex, or create a new one for channel 0 if the new mask is null.
		//  Negative values of channelIndex cause the mask to be assigned to the
		//  combined channel.
		public static Image AddMask(Field fov, Image newMask, int channelIndex, int insertIndex,
		                            out int maskIndex) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			if (channelIndex >= fov.Channels.Count || (channelIndex >= 0 && fov.Channels[channelIndex] == null)) {
				throw new ArgumentException("Channel does not exist.");
			}
			FixupMaskAssignments(fov);

			List<MaskAssignment> maskAssignments = GetMaskAssignments(fov, channelIndex, true);
			maskIndex = (insertIndex < 0) ? maskAssignments.Count : Math.Min(insertIndex, maskAssignments.Count);
			if (newMask == null) {
				// The template is the chosen channel (or the first channel for the combined
				// channel), else the first mask, else a blank image sized from the field's base
				// grid.
				Image src = (channelIndex < 0 ? DravoNia.Utility.CollUtil.First(fov.Channels) :
				             fov.Channels[channelIndex]) as Image;
				if (src == null) {
					src = DravoNia.Utility.CollUtil.First(fov.Masks) as Image;
				}
				if (src == null) {
					if (SessionInfo.DefaultManager == null) {
						throw new ObjectModelException(
							"Unable to resolve a model manager for use in creating a mask image.");
					}
					newMask = new Image(fov, fov.BaseGrid.Width, fov.BaseGrid.Height,
					                    fov.BaseDepth, fov.BaseSpan, fov.BasePrecision);
					SessionInfo.DefaultManager.Import(newMask);
				}
				else {
					CreateNewMaskFromTemplate(src, ref newMask);
					if (src.Owner != null) {
						src.Owner.Import(newMask);
					}
				}
				newMask.Name = "Mask " + maskIndex;
			}
			else if (string.IsNullOrEmpty(newMask.Name)) {
				newMask.Name = "Mask " + maskIndex;
			}
			// Every mask added through this path is forced to Binary, whatever type the template
			// had.
			newMask.ImageType = ImageType.Binary;
			if (!fov.Masks.Contains(newMask)) {
				fov.AddMask(newMask, channelIndex);
			}
			newMask.Field = fov;
			// The stored index is the last slot of fov.Masks, where fov.AddMask has just put the
			// new mask.
			maskAssignments.Insert(maskIndex, new MaskAssignment(fov, fov.Masks.Count - 1));
			return newMask;
		}

		/// <summary>
		/// Allocates outImage from the template when null. Otherwise only extent, units, type and
		/// precision are copied onto the existing image.
		/// </summary>
		private static void CreateNewMaskFromTemplate(Image template, ref Image outImage) {
			if (template == null || template == outImage) {
				return;
			}
			if (outImage == null) {
				outImage = new Image(template.Field, template.IsFixedZ, template.IsFixedT,
				                     template.Location, template.Extent, template.Units, template.Precision,
				                     template.ImageType) {
					ID = System.Guid.NewGuid(),
					Owner = (template.Field != null) ? template.Field.Owner : null
				};
			}
			else {
				outImage.Extent = template.Extent;
				outImage.Units = template.Units;
				outImage.ImageType = template.ImageType;
				outImage.Precision = template.Precision;
			}
			outImage.Name = template.Name;
		}


		/// <summary>
		/// When delMasks is false, the channel is removed on its own. FixupMaskAssignments then
		/// drops the orphaned assignments and deletes masks no owner references.
		/// </summary>
		public static Image DeleteChannel(Field fov, int channelIndex, bool delMasks) {
			if (fov == null || fov.Channels == null) {
				throw new ArgumentNullException();
			}
			if (channelIndex < 0 || channelIndex >= fov.Channels.Count ||
			    (channelIndex >= 0 && fov.Channels[channelIndex] == null)) {
				return null;
			}
			Image chan = fov.Channels[channelIndex] as Image;
			if (delMasks) {
				fov.RemoveChannel(channelIndex);
				return chan;
			}

			fov.Channels.RemoveAt(channelIndex);
			FixupMaskAssignments(fov);
			if (chan.Owner != null) {
				chan.Owner.Remove(chan);
			}
			EventUtil.ClearEventSubscribers(chan);
			return chan;
		}

		/// <summary>
		/// Deletes the specified mask image, deallocates its buffers, and cleans up references
		///  to it in the field.  Masks are implicitly associated with channels
		///  and are referenced via indexes local to the containing channel.
		/// </summary>
		/// <param name="fov">Field to act upon.</param>
		/// <param name="channelIndex">Negative mask index; see comments.</param>
		/// <param name="chanMaskIndex">Chanel-local index of the mask to delete. Use a negative index
		///  to identify a mask in the combined channel, for which the value of channelIndex is ignored.</param>
		/// <returns>The deleted mask image, or null if no mask is deleted because the channel index
		/// is invalid or the channel has no masks.</returns>
		public static Image DeleteMask(Field fov, int channelIndex, int chanMaskIndex) {
			List<MaskAssignment> masks = GetMaskAssignments(fov, channelIndex, true);
			if (chanMaskIndex < 0 || CollUtil.IsNullOrEmpty(masks) || (chanMaskIndex >= masks.Count)) {
				return null;
			}
			int fovMaskIndex = masks[chanMaskIndex].Index;
			return DeleteMask(fov, fovMaskIndex);
		}

		/// <summary>
		/// Deletes the specified mask image, deallocates its buffers, and cleans up references
		///  to it in the field.  Masks are implicitly associated with channels
		///  and are referenced via indexes local to the containing channel.
		/// </summary>
		/// <param name="fov">Field to act upon.</param>
		/// <param name="fovMaskIndex">Field-global index of the mask to delete.</param>
		/// <returns>The deleted mask image, or null if no mask is deleted because the fov
		///  is null or the mask index is invalid.</returns>
		public static Image DeleteMask(Field fov, int fovMaskIndex) {
			if (fov == null || fovMaskIndex < 0 || fovMaskIndex >= fov.Masks.Count) {
				return null;
			}
			Image mask = fov.Masks[fovMaskIndex] as Image;
			fov.Masks.RemoveAt(fovMaskIndex);

			// Index -1 is the combined channel. Every owner's list is renumbered so field-wide
			// indices stay aligned with fov.Masks. For example, deleting index 2 turns 3 into 2
			// and 4 into 3.
			for (int c = -1; c < fov.Channels.Count; c++) {
				List<MaskAssignment> maskAssignments = GetMaskAssignments(fov, c, true);
				for (int m = 0; m < maskAssignments.Count; m++) {
					if (maskAssignments[m].Index == fovMaskIndex) {
						// Remove any masks from other channels that have the same index.
						maskAssignments.RemoveAt(m);
						m--;
					}
					else if (maskAssignments[m].Index > fovMaskIndex) {
						// Shift everything by one to compensate for the removal.
						maskAssignments[m].Index = maskAssignments[m].Index - 1;
					}
				}
			}
			if (mask.Owner != null) {
				mask.Owner.Remove(mask);
			}
			EventUtil.ClearEventSubscribers(mask);
			return mask;
		}

		/// <remarks>Could be made more efficient with recyling by channel or mask object
		/// rather than deleting all and modifying (k+1) channels and (n+m+1) masks.</remarks>
		public static Field ConfigureFieldToMatch(Field target, Field template) {
			if (target.Channels.Count < template.Channels.Count) {
				for (int c = target.Channels.Count; c < template.Channels.Count; c++) {
					AddChannel(target);
				}
			}
			else if (target.Channels.Count > template.Channels.Count) {
				for (int c = template.Channels.Count, count = target.Channels.Count; c < count; c++) {
					DeleteChannel(target, target.Channels.Count - 1, true);
				}
			}

			for (int cIx = 0; cIx < template.Channels.Count; cIx++) {
				int masksToCreate = GetMaskCount(template, cIx);
				int masksOnTarget = GetMaskCount(target, cIx);
				if (masksOnTarget < masksToCreate) {
					for (int i = masksOnTarget; i < masksToCreate; i++) {
						AddMask(target, cIx);
					}
				}
				else if (masksOnTarget > masksToCreate) {
					for (int i = masksToCreate; i < masksOnTarget; i++) {
						// The count is read again on each pass because every DeleteMask shrinks
						// it.
						int currMaskIx = GetMaskCount(target, cIx);
						DeleteMask(target, cIx, currMaskIx - 1);
					}
				}
			}

			if (target.Masks.Count < template.Masks.Count) {
				for (int c = target.Masks.Count; c < template.Masks.Count; c++) {
					Image maskClone = null;
					FENDEVOManagedInterface.PrepOutput(template.Masks[c] as Image, ref maskClone);
					target.Masks.Add(maskClone);
				}
			}
			else if (target.Masks.Count > template.Masks.Count) {
				for (int c = template.Masks.Count, count = target.Masks.Count; c < count; c++) {
					EventUtil.ClearEventSubscribers(target.Masks[target.Masks.Count - 1]);
					target.Masks.RemoveAt(target.Masks.Count - 1);
				}
			}
			return target;
		}

		// Find the channel-local index of a mask among the masks of the specified channel.
		public static int GetMaskIndex(Field fov, int channelIndex, Image mask) {
			if (fov == null || mask == null) {
				return -1;
			}
			Image[] masks = GetMasks(fov, channelIndex);
			for (int i = 0; i < masks.Length; i++) {
				if (masks[i] == mask) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns null when channelIndex is past the last channel. A negative index means the
		/// field's combined channel.
		/// </summary>
		public static List<MaskAssignment> GetMaskAssignments(Field fov, int channelIndex,
		                                                      bool updateable) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			if (channelIndex >= fov.Channels.Count) {
				return null;
			}
			var owner = channelIndex < 0 ? fov : (IModel)fov.Channels[channelIndex];
			return GetMaskAssignments(owner, updateable);
		}

		/// <summary>
		/// Get mask assignments for an IModel
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="updateable"></param>
		/// <returns>A non-null List<MaskAssignment> MaskAssignments from the IModel passed in as input owner.</returns>
		public static List<MaskAssignment> GetMaskAssignments(DravoNia.Modeling.IModel owner, bool updateable) {
			if (owner == null) {
				throw new ArgumentNullException("owner");
			}
			List<MaskAssignment> masks = owner.Tags["Masks"] as List<MaskAssignment>;
			if (masks == null) {
				masks = new List<MaskAssignment>();
				owner.Tags["Masks"] = masks;
			} else if (updateable) {
				masks = new List<MaskAssignment>(masks);
				owner.Tags["Masks"] = masks;
			}
			return masks;
		}

		// Find the index of the channel with which the specified mask is associated.
		//  This returns the channel index, not the mask index global to the field --
		//  for that use GetMaskIndex.
		public static int GetMaskChannel(Field fov, int mask) {
			if (mask >= 0 && mask < fov.Masks.Count) {
				for (int i = 0; i < fov.Channels.Count; i++) {
					foreach (MaskAssignment assignment in GetMaskAssignments(fov, i, false)) {
						if (assignment.Index == mask) {
							return i;
						}
					}
				}
			}
			return -1;
		}

		public static Image GetMaskChannel(Field fov, Image mask) {
			if (fov != null && mask != null) {
				for (int i = 0; i < fov.Channels.Count; i++) {
					Image[] masks = GetMasks(fov, i);
					foreach (Image m in masks) {
						if (mask.ID.Equals(m.ID)) {
							return fov.Channels[i] as Image;
						}
					}
				}
			}
			return null;
		}

		// Verify that field Masks.Count == sum(Chan[x].Masks[y].Index).Length is true for
		//  the specified image.
		public static bool FixupMaskAssignments(Field fov) {
			if (fov == null) {
				return false;
			}
			List<string> log = new List<string>();
			if (fov.Masks.Count == 0) {
				for (int i = -1; i < fov.Channels.Count; i++) {
					List<MaskAssignment> masks = GetMaskAssignments(fov, i, true);
					if (masks.Count > 0) {
						if (log.Count == 0) {
							log.Add("Cleared all mask assignments (FOV has no masks).");
						}
						masks.Clear();
					}
				}

				if (log.Count > 0) {
					Msg.Note(log[0]);
					return true;
				}
				return false;
			}
			List<MaskAssignment>[] assignments = new List<MaskAssignment>[fov.Channels.Count + 1];
			Dictionary<int, int> assignedMaskIndices = new Dictionary<int, int>();
			string d1 = null, d2 = null;
			for (int chanIx = 0; chanIx <= fov.Channels.Count; chanIx++) {
				var assigneesFov = assignments[chanIx] = new List<MaskAssignment>();
				string assigneeKind = "the combined channel";
				var storedAssignments = fov.Tags["Masks"] as List<MaskAssignment>;
				if (chanIx < fov.Channels.Count) {
					assigneeKind = string.Format(
						"channel {0}:\"{1}\"", chanIx, fov.Channels[chanIx].Name);
					storedAssignments = fov.Channels[chanIx].Tags["Masks"] as List<MaskAssignment>;
				}
				if (storedAssignments != null) {
					for (int assignmentIx = 0; assignmentIx < storedAssignments.Count; assignmentIx++) {
						var assignment = storedAssignments[assignmentIx];
						int maskFovIx = fov.Masks.IndexOf(assignment.Mask);
						// The assignment's stored index no longer matches where its mask is. It is
						// kept only if the index is free and the mask at that index has the same
						// name; otherwise it is dropped.
						if (maskFovIx != assignment.Index) {
							if (maskFovIx == -1) {
								maskFovIx = assignment.Index;
							}
							if (maskFovIx >= fov.Masks.Count || assignedMaskIndices.ContainsKey(maskFovIx) ||
							    fov.Masks[maskFovIx].Name != assignment.Mask.Name) {
								log.Add(string.Format(
									"Removing assignment of mask {0}:\"{1}\" from {2}.",
									assignment.Index, assignment.Mask.Name, assigneeKind));
							}
							else {
								if (maskFovIx == assignment.Index) {
									log.Add(string.Format(
										"Updating instance of mask {0}:\"{1}\" assigned to {2}.",
										maskFovIx, assignment.Mask.Name, assigneeKind));
								}
								else {
									log.Add(string.Format(
										"Updating index ({0} -> {1}) of mask instance \"{2}\" assigned to {3}.",
										assignment.Index, maskFovIx, assignment.Mask.Name,
										assigneeKind));
								}
								assignedMaskIndices[maskFovIx] = chanIx;
								assigneesFov.Add(
									new MaskAssignment(fov.Masks[maskFovIx], maskFovIx,
									                   DateTime.MinValue));
							}
						}
						else if (assignedMaskIndices.ContainsKey(maskFovIx)) {
							var matchedChannelAssignments = assignments[assignedMaskIndices[maskFovIx]];
							int matchedChanMaskIx = 0;
							for (; matchedChanMaskIx < matchedChannelAssignments.Count; matchedChanMaskIx++) {
								if (matchedChannelAssignments[matchedChanMaskIx].Index == maskFovIx) {
									break;
								}
							}
							if (matchedChanMaskIx == matchedChannelAssignments.Count) {
								throw new Exception(
									string.Format(
										"bug detected: matched channel {0} assignments do not match mask->chanel map",
										assignedMaskIndices[maskFovIx]));
							}
							PrettyPrinter.FormatMinDistinct(
								assignment.Assigned, matchedChannelAssignments[matchedChanMaskIx].Assigned,
								out d1, out d2);
							if (assignment.Assigned > matchedChannelAssignments[matchedChanMaskIx].Assigned) {
								log.Add(
									string.Format(
										"Removing assignment of mask {0}:\"{1}\" from channel {2}:\"{3}\" @{4} (superceded by {5} @{6}).",
										maskFovIx, assignment.Mask.Name, assignedMaskIndices[maskFovIx],
										fov.Channels[assignedMaskIndices[maskFovIx]].Name, d2, assigneeKind, d1));
								matchedChannelAssignments.RemoveAt(matchedChanMaskIx);
								assignedMaskIndices[maskFovIx] = chanIx;
								assigneesFov.Add(assignment);
							}
							else {
								log.Add(
									string.Format(
										"Removing assignment of mask {0}:\"{1}\" from {2} @{3} (superceded by channel {4}:\"{5}\" @{6}).",
										assignment.Index, assignment.Mask.Name, assigneeKind, d1,
										assignedMaskIndices[maskFovIx], fov.Channels[assignedMaskIndices[maskFovIx]].Name, d2));
							}
						}
						else {
							assignedMaskIndices[maskFovIx] = chanIx;
							assigneesFov.Add(assignment);
						}
					}
				}
			}

			// Delete unassigned masks from the FOV.
			List<Image> masksToRemove = new List<Image>();
			// Masks that no owner references are deleted from the field here.
			if (assignedMaskIndices.Count < fov.Masks.Count) {
				for (int i = 0; i < fov.Masks.Count; i++) {
					if (!assignedMaskIndices.ContainsKey(i)) {
						masksToRemove.Add(fov.Masks[i] as Image);
					}
				}
			}
			foreach (Image mask in masksToRemove) {
				fov.Masks.Remove(mask);
			}

			// Cache the assigned masks and display status.
			if (log.Count > 0) {
				// Only the channel slots are written in this loop. The last slot goes to the field
				// itself.
				for (int i = 0; i < assignments.Length - 1; i++) {
					fov.Channels[i].Tags["Masks"] = assignments[i];
				}
				fov.Tags["Masks"] = assignments[fov.Channels.Count];

				foreach (string entry in log) {
					Msg.Note(entry);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// A channel index that does not exist falls back to the field, which means the combined
		/// channel.
		/// </summary>
		public static ChannelMaskPair[] GetChannelMasks(Field fov, int channelIndex) {
			IModel owner = GetChannel(fov, channelIndex);
			if (owner == null) {
				owner = fov;
			}
			return GetChannelMasks(owner);
		}

		public static ChannelMaskPair[] GetChannelMasks(IModel owner) {
			if (owner == null) {
				return new ChannelMaskPair[0];
			}
			int cmIndex = -1;
			string chIndex = "Combined";

			Field fov = owner as Field;
			if (fov == null) {
				if (owner is Image) {
					fov = ((Image)owner).Field;
					if (fov == null) {
						return new ChannelMaskPair[0];
					}
					cmIndex = fov.Channels.IndexOf(owner);
					chIndex = owner.Name;
				}
				else {
					return new ChannelMaskPair[0];
				}
			}

			FixupMaskAssignments(fov);

			List<ChannelMaskPair> masks = new List<ChannelMaskPair>();
			int index = 0;
			foreach (MaskAssignment a in GetMaskAssignments(owner, false)) {
				// A null Mask reference is resolved through its field-wide index. Entries that
				// resolve to nothing are skipped without taking a channel-local number.
				Image maskImage = a.Mask ??
				                  ((a.Index >= 0 && a.Index < fov.Masks.Count)
				                   	? fov.Masks[a.Index]
				                   	: null);
				if (maskImage != null) {
					masks.Add(new ChannelMaskPair(cmIndex, index++, chIndex, maskImage.Name));
				}
			}
			return masks.ToArray();
		}

		/// <summary>
		/// Lists combined-channel masks first, then each channel's masks, with numbering restarting
		/// at 0 per owner.
		/// </summary>
		public static ChannelMaskPair[] GetAllChannelMasks(Field fov) {
			if (fov == null) {
				return new ChannelMaskPair[0];
			}
			FixupMaskAssignments(fov);

			List<ChannelMaskPair> masks = new List<ChannelMaskPair>();
			int index = 0;
			foreach (MaskAssignment a in GetMaskAssignments(fov, -1, false)) {
				Image maskImage = a.Mask ??
				                  ((a.Index >= 0 && a.Index < fov.Masks.Count) ? fov.Masks[a.Index] : null);
				if (maskImage != null) {
					masks.Add(new ChannelMaskPair(-1, index++, "Combined", maskImage.Name));
				}
			}

			int chIndex = 0;
			foreach (Image chan in fov.Channels) {
				index = 0;
				foreach (MaskAssignment a in GetMaskAssignments(fov, chIndex, false)) {
					Image maskImage = a.Mask ??
					                  ((a.Index >= 0 && a.Index < fov.Masks.Count) ? fov.Masks[a.Index] : null);
					if (maskImage != null) {
						masks.Add(new ChannelMaskPair(chIndex, index++, chan.Name, maskImage.Name));
					}
				}
				chIndex++;
			}
			return masks.ToArray();
		}

		public static bool HasMasks(Field fov, int channelIndex) {
			return channelIndex < fov.Channels.Count && GetMaskAssignments(fov, channelIndex, false).Count > 0;
		}

		public static int GetMaskCount(Field fov, int channelIndex) {
			return (channelIndex < fov.Channels.Count) ? GetMaskAssignments(fov, channelIndex, false).Count : 0;
		}

		// Returns a list of all the masks applied to the specified
		//  channel index.  If the value of channelIndex is negative,
		//  a list of masks applied to the combined channel is returned.
		public static Image[] GetMasks(Field fov, int channelIndex) {
			List<MaskAssignment> assignments = GetMaskAssignments(fov, channelIndex, false);
			if (assignments == null) {
				return null;
			}
			List<Image> associatedMasks = new List<Image>();
			foreach (MaskAssignment assignment in assignments) {
				associatedMasks.Add(assignment.Mask);
			}
			return associatedMasks.ToArray();
		}

		// Gets a hash of all the masks applied to the specified
		//  channel index, and mask index
		public static Dictionary<Guid, Image> GetMaskDict(Field fov, int channelIndex) {
			Image[] masks = GetMasks(fov, channelIndex);
			Dictionary<Guid, Image> dict = new Dictionary<Guid, Image>();
			for (int i = 0; i < masks.Length; i++) {
				dict.Add(masks[i].ID, masks[i]);
			}
			return dict;
		}

		// Returns the mask (associated with the specified channel index
		//  with a chanel-local index that corresponds to the specified mask index,
		//  or null if the field, channel or mask index specified are invalid, or
		//  if there are no masks associated with that channel.  If the value of
		//  channelIndex is negative, the target is a mask assigned to the combined
		//  channel.  It must of course follow that the supplied maskIndex is valid
		//  for the combined-channel.
		public static Image GetMask(Field fov, int channelIndex, int maskIndex) {
			return GetMask(fov, channelIndex, ref maskIndex, false);
		}

		// Get the specified mask associated with the specified channel zero-based index,
		//  or create it as needed to ensure that if true is returned a mask with the
		//  appropriate index exists.  If the maskIndex is out of range of the existing
		//  associated masks, it will be updated to the range of GetMaskIndex(fov, channelIndex).
		public static Image GetMask(Field fov, int channelIndex, ref int maskIndex, bool create) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			List<MaskAssignment> assignments = GetMaskAssignments(fov, channelIndex, false);
			if (assignments == null) {
				return null;
			}
			int fovMaskIndex;
			if (maskIndex >= 0 && maskIndex < assignments.Count) {
				fovMaskIndex = assignments[maskIndex].Index;
				if (fovMaskIndex >= 0 && fovMaskIndex < fov.Masks.Count) {
					return fov.Masks[assignments[maskIndex].Index];
				}
			}
			if (!create) {
				return null;
			}

			maskIndex = Math.Max(maskIndex, assignments.Count);
			Image maskToUse = null;
			for (int i = assignments.Count; i <= maskIndex; i++) {
				maskToUse = fov.CreateDefaultMask(channelIndex);
				fov.AddMask(maskToUse, channelIndex);
			}
			return maskToUse;
		}

		/// <summary>
		/// Lookup order is the "Mask" tag, then the "MaskID" tag searched across the field's
		/// channels, then the trajectory head for non-head points. Lookup errors are absorbed and
		/// give null.
		/// </summary>
		public static Image GetFeatureMask(Feature f) {
			if (f == null) {
				return null;
			}
			Image retval = null;
			try {
				retval = f.Tags["Mask"] as Image;
			} catch {
			}
			if (retval == null) {
				try {
					if (f.Tags.Contains("MaskID")) {
						var maskID = (Guid)f.Tags["MaskID"];
						retval = GetMaskImageByGUID(f.Field, maskID);
					}
				} catch {
				}
			}
			if (retval == null) {
				try {
					if( f.Type == FeatureType.Trajectory && f.IsTrajectoryHead == false ) {
						retval = GetFeatureMask( f.TrajectoryHead );
					}
				} catch {
				}
			}
			return retval;
		}

		public static Image GetFeatureChannel(Feature f) {
			if (f == null) {
				return null;
			}
			Image retval = null;
			try {
				retval = f.Tags["ChannelImg"] as Image;
			} catch {
			}
			// When the feature's mask is found, the channel owning that mask replaces the
			// "ChannelImg" tag value, even if the lookup returns null.
			try {
				Image mask = GetFeatureMask(f);
				if (mask != null) {
					retval = GetMaskChannel(mask.Field, mask);
				}
			} catch {
			}
			if (retval == null) {
				try {
					if (f.Type == FeatureType.Trajectory && f.IsTrajectoryHead == false ) {
						retval = GetFeatureChannel( f.TrajectoryHead );
					}
				} catch {
				}
			}
			return retval;
		}

		/// <summary>
		/// Returns 0 when the channel cannot be found, which is the same value as a real channel 0.
		/// </summary>
		public static int GetFeatureChannelIndex(Feature f, Field field) {
			if (f == null || field == null) {
				return 0;
			}
			Image chan = GetFeatureChannel(f);
			if (chan == null) {
				return 0;
			}
			for (int i = 0; i < field.Channels.Count; i++) {
				if (chan == field.Channels[i]) {
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// One selection array per sample ID, one entry per time step from head to cached tail.
		/// Each successor is expected to sit at the next time point.
		/// </summary>
		public static Dictionary<int, bool[]> GetTrackSampleIDToSelection(Field fov) {
			Dictionary<int, bool[]> sampleIDToSelection = new Dictionary<int, bool[]>();
			List<Feature> tracks = GetTracks(true, true, fov, -1, 0);
			foreach (Feature t in tracks) {
				if (!sampleIDToSelection.ContainsKey(t.SampleID)) {
					int length = t.TrajectoryTailCached.T - t.T + 1;
					bool[] selection = new bool[length];
					Feature temp = t;
					for (int n = 0; n < selection.Length; n++) {
						selection[n] = temp.Selected;
						temp = temp.Successor;
					}
					sampleIDToSelection[t.SampleID] = selection;
				}
			}
			return sampleIDToSelection;
		}
		public static Dictionary<int, Color[]> GetTrackColorDict(Field fov, TrackColoringMode mode) {
			Dictionary<int, Color[]> sampleIDToColor = new Dictionary<int, Color[]>();
			List<Feature> tracks = GetTracks(true, true, fov, -1, 0);
			foreach (Feature t in tracks) {
				if (!sampleIDToColor.ContainsKey(t.SampleID)) {
					int length = t.TrajectoryTailCached.T - t.T + 1;
					Color[] colors = new Color[length];
					Feature temp = t;
					for (int n = 0; n < colors.Length; n++) {
						colors[n] = TrackColoring.GetSegmentColor(temp, mode);
						temp = temp.Successor;
					}
					sampleIDToColor[t.SampleID] = colors;
				}
			}
			return sampleIDToColor;
		}
		/// <summary>
		/// The label is read at the feature's own position.
		/// </summary>
		public static int GetMaskColorOfFeature(Feature f, int maxDistance = 20) {
			Image mask = GetFeatureMask(f);
			PointF point = GetFeaturePointWithinMask(f, false, maxDistance);

			int maskLabel = mask.GetPixel(f.X, f.Y, f.Z, f.T);
			return maskLabel;
		}
		/// <summary>
		/// Searches square rings of growing radius, up to maxDistance, for a pixel on the mask.
		/// With useLabel false, any non-zero pixel counts. PointF.Empty, which is (0,0), means
		/// outside the mask bounds or not found.
		/// </summary>
		public static PointF GetFeaturePointWithinMask(Feature f, bool useLabel, int maxDistance) {
			Image mask = GetFeatureMask(f);
			PointF ogPoint = f.XYLocation;

			if( mask == null || ogPoint.X < 0 || ogPoint.X > mask.Width || ogPoint.Y < 0 || ogPoint.Y > mask.Height ) { 
				return PointF.Empty;
			}
			if( IsPointOnMask( mask, ogPoint, f.Z, f.T, useLabel ? f.Label : 0 ) ) { 
				return ogPoint;
			}

			PointF point = new PointF(ogPoint.X, ogPoint.Y);
			bool found = false;
			// Each pass steps one pixel up-left to the corner of ring i, then walks right, down,
			// left and up around it. The corrections after each walk undo the last step that went
			// past the edge.
			for (int i = 0; i < maxDistance && !found; i++) {
				point.X -= 1;
				point.Y -= 1;
				while (point.X <= ogPoint.X + i && !found) {
					if (IsPointOnMask(mask, point, f.Z, f.T, useLabel ? f.Label : 0)) {
						found = true;
					} else {
						point.X += 1;
					}
				}
				point.X = found ? point.X : (point.X - 1);
				while (point.Y <= ogPoint.Y + i && !found) {
					if (IsPointOnMask(mask, point, f.Z, f.T, useLabel ? f.Label : 0)) {
						found = true;
					} else {
						point.Y += 1;
					}
				}
				point.Y = found ? point.Y : (point.Y - 1);
				while (point.X >= ogPoint.X - i && !found) {
					if (IsPointOnMask(mask, point, f.Z, f.T, useLabel ? f.Label : 0)) {
						found = true;
					} else {
						point.X -= 1;
					}
				}
				point.X = found ? point.X : (point.X + 1);
				while (point.Y >= ogPoint.Y - i && !found) {
					if (IsPointOnMask(mask, point, f.Z, f.T, useLabel ? f.Label : 0)) {
						found = true;
					} else {
						point.Y -= 1;
					}
				}
				point.Y = found ? point.Y : (point.Y + 1);

			}
			if (!found) {
				point = PointF.Empty;
			}
			return point;
		}
		/// <summary>
		/// A label of 0 or less matches any non-zero pixel. A positive label matches only that
		/// exact value.
		/// </summary>
		public static bool IsPointOnMask(Image mask, PointF point, int z, int t, int label) {
			Point maskPt = new Point((int)point.X, (int)point.Y);
			if (maskPt.X < 0 || maskPt.X >= mask.Width || maskPt.Y < 0 || maskPt.Y >= mask.Height) {
				return false;
			}
			bool found = false;
			int valAtPt = mask.GetPixel(maskPt.X, maskPt.Y, z, t);
			if ((valAtPt == label) || ((valAtPt > 0) && (label <= 0))) {
				found = true;
			}
			return found;
		}
		/// <summary>
		/// Bilinear sample with pixel centres at +0.5. For example, (2.75, 3.5) shifts to (2.25,
		/// 3.0). The row is exact, so the value is 0.75·p(2,3) + 0.25·p(3,3). Results are truncated
		/// to int.
		/// </summary>
		public static int GetSubPixel(Image image, PointF point, int z, int t) {
			int pixelValue = 0;
			point = new PointF(point.X - 0.5f, point.Y - 0.5f);
			point = new PointF(MathUtil.Clamp(point.X, 0f, image.Width - 1), MathUtil.Clamp(point.Y, 0f, image.Height - 1));
			float rangeX = (float)Math.Ceiling(point.X) - point.X;
			float rangeY = (float)Math.Ceiling(point.Y) - point.Y;

			// Within 0.0001 of a whole coordinate, the nearest pixel is used on that axis instead
			// of blending.
			if (rangeY < .0001 || 1 - rangeY < .0001) {
				if (rangeX < .0001 || 1 - rangeX < .0001) {
					pixelValue = image.GetPixel((int)Math.Round(point.X), (int)Math.Round(point.Y), z, t);
				} else {
					int posPX = image.GetPixel((int)Math.Floor(point.X), (int)Math.Round(point.Y), z, t);
					int negPX = image.GetPixel((int)Math.Ceiling(point.X), (int)Math.Round(point.Y), z, t);
					pixelValue = (int)(posPX * rangeX + negPX * (1 - rangeX));
				}
			} else {
				if (rangeX < .0001 || 1 - rangeX < .0001) {
					int posPY = image.GetPixel((int)Math.Round(point.X), (int)Math.Floor(point.Y), z, t);
					int negPY = image.GetPixel((int)Math.Round(point.X), (int)Math.Ceiling(point.Y), z, t);
					pixelValue = (int)(posPY * rangeY + negPY * (1 - rangeY));
				} else {
					int PXPY = image.GetPixel((int)Math.Floor(point.X), (int)Math.Floor(point.Y), z, t);
					int PXNY = image.GetPixel((int)Math.Floor(point.X), (int)Math.Ceiling(point.Y), z, t);
					int NXPY = image.GetPixel((int)Math.Ceiling(point.X), (int)Math.Floor(point.Y), z, t);
					int NXNY = image.GetPixel((int)Math.Ceiling(point.X), (int)Math.Ceiling(point.Y), z, t);
					pixelValue = (int)(PXPY * rangeY * rangeX + PXNY * (1 - rangeY) * rangeX
						+ NXPY * rangeY * (1 - rangeX) + NXNY * (1 - rangeY) * (1 - rangeX));
				}
			}
			return pixelValue;
		}
		/// <summary>
		/// Stretches rows with linear interpolation. A target shorter than the original returns an
		/// unscaled clone instead of shrinking.
		/// </summary>
		public static Bitmap StretchBitmapVertical(Bitmap original, int newHeight) {
			if (newHeight < original.Height) {
				return (Bitmap)original.Clone();
			}
			Bitmap retval = new Bitmap(original.Width, newHeight);
			for(int y = 0; y < retval.Height;y++) {
				// y maps onto [0, Height-1) of the original. For example, a 2-row source stretched
				// to 4 rows samples 0, 0.25, 0.5 and 0.75.
				double yPosOriginal = (((double)y)/((double)retval.Height))*(original.Height-1);
				int yFloor = (int)Math.Floor(yPosOriginal);
				int yCeiling = (int)Math.Ceiling(yPosOriginal);
				float yRange = (float)(yCeiling - yPosOriginal);
				for (int x = 0; x < retval.Width; x++) {
					Color floorPixel = original.GetPixel(x, yFloor);
					Color ceilingPixel = original.GetPixel(x, yCeiling);

					int newPixelR = (int)(floorPixel.R * yRange + ceilingPixel.R * (1.0f - yRange));
					int newPixelG = (int)(floorPixel.G * yRange + ceilingPixel.G * (1.0f - yRange));
					int newPixelB = (int)(floorPixel.B * yRange + ceilingPixel.B * (1.0f - yRange));
					retval.SetPixel(x, y, Color.FromArgb(newPixelR, newPixelG, newPixelB));
				}
			}
			return retval;
		}

		/// <summary>
		/// Go through a field's channels and see if the provided mask
		/// is assigned to any of the channel.
		/// </summary>
		/// <param name="fov">Field object containing Channels list</param>
		/// <param name="maskToFind">Unique GUID of the mask to find</param>
		/// <returns>False if mask is not assigned to any of the channel, otherwise true.</returns>
		public static bool MaskContainedInChannel(Field fov, int channelIndex, Guid maskToFind) {
			var assignments = GetMaskAssignments(fov, channelIndex, false);
			foreach (MaskAssignment a in assignments) {
				if (a.Mask.ID == maskToFind) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Translates a channel-local mask index to the field-wide index, or -1 when it is out of
		/// range.
		/// </summary>
		public static int GetFovMaskIndex(Field fov, int channelIndex, int maskIndex) {
			if (maskIndex < 0) { return -1; }
			List<MaskAssignment> assignments = GetMaskAssignments(fov, channelIndex, false);
			if (assignments == null || maskIndex >= assignments.Count) { return -1; }
			return assignments[maskIndex].Index;
		}

		public static int[] GetFovMaskIndexes(Field fov, int channelIndex) {
			if (channelIndex >= fov.Channels.Count) {
				return null;
			}
			return Array.ConvertAll<MaskAssignment, int>(GetMaskAssignments(fov, channelIndex, false).ToArray(), ma => ma.Index);
		}

		// Safe, succincy way to lookup a value for channelIndex and maskIndex from its image.  Returns false if
		//  the image or field is null, or if the image is not found.
		public static bool LookupChannelMaskIndices(Field fov, Image image, ref int channelIndex,
		                                            ref int channelMaskIndex) {
			if (fov == null || image == null) {
				return false;
			}
			for (int i = -1; i < fov.Channels.Count; i++) {
				if (i >= 0 && fov.Channels[i] == image) {
					channelIndex = i;
					channelMaskIndex = -1;
					return true;
				}
				Image[] masks = GetMasks(fov, i);
				for (int j = 0; j < masks.Length; j++) {
					if (masks[j] == image) {
						channelIndex = i;
						channelMaskIndex = j;
						return true;
					}
				}
			}
			return false;
		}

		public static ChannelMaskPair LookupChannelMaskIndices(Field fov, Image image) {
			int channelIndex = 0;
			int channelMaskIndex = 0;
			if (!LookupChannelMaskIndices(fov, image, ref channelIndex, ref channelMaskIndex)) {
				return null;
			}
			return new ChannelMaskPair(channelIndex, channelMaskIndex);
		}

		public static bool LookupChannelMaskIndices(Field fov, Guid imageID, ref int channelIndex,
		                                            ref int channelMaskIndex) {
			if (fov == null) {
				return false;
			}
			for (int i = -1; i < fov.Channels.Count; i++) {
				if (i >= 0 && fov.Channels[i].ID == imageID) {
					channelIndex = i;
					channelMaskIndex = -1;
					return true;
				}
				Image[] masks = GetMasks(fov, i);
				for (int j = 0; j < masks.Length; j++) {
					if (masks[j].ID == imageID) {
						channelIndex = i;
						channelMaskIndex = j;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Channel "Combined" selects the combined channel. Otherwise the first channel with that
		/// exact name is used. Masks match on exact name.
		/// </summary>
		public static Image GetMask(Field fov, string channelName, string maskName) {
			if (fov == null || channelName == null || maskName == null) {
				throw new ArgumentNullException();
			}
			if (fov.Channels.Count == 0) {
				return null;
			}
			int chIndex = 0;
			int index = -1;
			if (channelName == "Combined") {
				index = -1;
			}
			else {
				foreach (Image chan in fov.Channels) {
					if (chan.Name != null && chan.Name == channelName) {
						index = chIndex;
						break;
					}
					chIndex++;
				}
				if (index == -1) {
					return null;
				}
			}
			Image[] tempMasks = GetMasks(fov, index);
			if (tempMasks == null || tempMasks.Length == 0) {
				return null;
			}
			for (int i = 0; i < tempMasks.Length; i++) {
				if (tempMasks[i].Name == maskName) {
					return tempMasks[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Prefers the "MaskColor" tag, then "Color". Both go through the resolver below, which may
		/// create and store default settings.
		/// </summary>
		public static OverlayImageDrawingSettings GetChannelMaskOverlaySettings(Image image) {
			if (image == null) {
				return null;
			}
			int chIndex = -1;
			int cmIndex = -1;
			LookupChannelMaskIndices(image.Field, image, ref chIndex, ref cmIndex);
			return GetChannelMaskOverlaySettings(image.Field, chIndex, cmIndex,
			                                     image.Tags["MaskColor"] ?? image.Tags["Color"]);
		}

		public static OverlayImageDrawingSettings GetChannelMaskOverlaySettings(Field fov, int channelIndex, int maskIndex = -1) {
			Image image = GetChannelOrMask(fov, channelIndex, maskIndex);
			return GetChannelMaskOverlaySettings(image);
		}

		/// <summary>
		/// The value may be settings, a list containing settings, or a Color. Anything else
		/// produces defaults: empty for the field, white for a single or non-member channel, an RGB
		/// rotation for member channels, a contrast colour for masks. New settings are stored back
		/// under "MaskColor".
		/// </summary>
		static OverlayImageDrawingSettings GetChannelMaskOverlaySettings(Field fov, int channelIndex, int maskIndex,
		                                                                 object val) {
			OverlayImageDrawingSettings settings = val as OverlayImageDrawingSettings;
			if (settings != null) {
				return settings;
			}
			IList tagList = val as IList;
			if (tagList != null && tagList.Count > 0) {
				foreach (object obj in tagList) {
					if (obj is OverlayImageDrawingSettings) {
						return (OverlayImageDrawingSettings)obj;
					}
				}
			}
			settings = new OverlayImageDrawingSettings();
			if (val is Color) {
				settings.Color = (Color)val;
			}
			else if (maskIndex == -1) {
				if (channelIndex == -1) {
					settings.Color = Color.Empty;
				}
				else if (fov.Channels.Count == 1 || !IsCombinedChannelMember(fov, channelIndex)) {
					settings.Color = Color.White;
				}
				else {
					settings.Color = ImageUtil.RgbColors[channelIndex % ImageUtil.RgbColors.Length];
				}
			}
			else {
				settings.Color = DrawUtil.GetContrastColor(maskIndex, true);
			}
			SetChannelMaskTagObject(fov, channelIndex, maskIndex, "MaskColor", settings);
			return settings;
		}

		/// <summary>
		/// Only member channels get entries. Settings are copied so that the table does not share
		/// objects with the channels.
		/// </summary>
		public static Hashtable GetCombinedChannelSettings(Field fov) {
			Hashtable hashTable = new Hashtable();
			int channelIndex = 0;
			foreach (Image currImage in fov.Channels) {
				if (IsCombinedChannelMember(currImage)) {
					SetTableTagObject(hashTable, channelIndex, -1, "SelectedCombinedChannel", bool.TrueString);
					//Convert Overlay Image Drawing Settings to build around the color tags
					OverlayImageDrawingSettings maskSettings = GetChannelMaskOverlaySettings(fov, channelIndex, -1);
					OverlayImageDrawingSettings colorSettings = new OverlayImageDrawingSettings {
						Color = maskSettings.Color,
						Opacity = maskSettings.Opacity,
						LowerThreshold = maskSettings.LowerThreshold,
						UpperThreshold = maskSettings.UpperThreshold
					};
					SetTableTagObject(hashTable, channelIndex, -1, "MaskColor", colorSettings);
				}
				channelIndex++;
			}
			return hashTable;
		}

		/// <summary>
		/// Channels missing from the table, or marked false, are taken out of the combined channel.
		/// maskIndex is not used in this body.
		/// </summary>
		public static bool ApplyCombinedChannelSettings(Field fov, IDictionary combinedSettings, int maskIndex) {
			if (fov == null || fov.Channels == null || combinedSettings == null) {
				return false;
			}
			int chIndex = 0;
			foreach (Image chan in fov.Channels) {
				object combinedMemberTag = GetTableTagObject(combinedSettings, chIndex, -1, "SelectedCombinedChannel");
				if (combinedMemberTag == null || combinedMemberTag.ToString() == bool.FalseString) {
					SetCombinedChannelMemberStatus(fov, chIndex, false);
					chIndex++;
					continue;
				}
				SetCombinedChannelMemberStatus(fov, chIndex, true);
				chIndex++;
			}
			return true;
		}

		/// <summary>
		/// maskIndex ≥ 0 targets a mask, channelIndex ≥ 0 a channel, otherwise the field. With
		/// createImage, missing images are created first. Otherwise a missing target is skipped
		/// without error.
		/// </summary>
		public static void SetChannelMaskTagObject(Field fov, int channelIndex, int maskIndex, string tagObjectID,
		                                           object tagObject, bool createImage = false) {
			IModel target;
			if (maskIndex >= 0) {
				target = GetMask(fov, channelIndex, ref maskIndex, createImage);
			}
			else if (channelIndex >= 0) {
				target = GetChannel(fov, channelIndex, createImage);
			}
			else {
				target = fov;
			}
			if (target != null) {
				target.Tags[tagObjectID] = tagObject;
			}
		}

		public static object GetChannelMaskTagObject(Field fov, int channelIndex, int maskIndex, string tagObjectID) {
			IModel target;
			if (maskIndex >= 0) {
				// A mask that does not exist falls back to its channel's tag.
				target = (IModel)GetMask(fov, channelIndex, maskIndex) ?? GetChannel(fov, channelIndex);
			}
			else if (channelIndex >= 0) {
				target = GetChannel(fov, channelIndex);
			}
			else {
				target = fov;
			}
			return (target == null) ? null : target.Tags[tagObjectID];
		}

		public static void SetChannelMaskTagObject(Field fov, int channelIndex, int maskIndex,
		                                           int zIndex, int tIndex, string tagObjectID, object tagObject, bool createImage = false) {
			Hashtable indexTable = GetChannelMaskTagObject(fov, channelIndex, maskIndex, tagObjectID) as Hashtable;
			if (indexTable == null) {
				indexTable = new Hashtable();
				SetChannelMaskTagObject(fov, channelIndex, maskIndex, tagObjectID, indexTable, createImage);
			}
			// Per-plane values share one table keyed by z × BaseSpan + t. For example, BaseSpan 5,
			// z 2 and t 3 give key 13.
			indexTable[zIndex * fov.BaseSpan + tIndex] = tagObject;
		}

		public static object GetChannelMaskTagObject(Field fov, int channelIndex, int maskIndex,
		                                             int zIndex, int tIndex, string tagObjectID) {
			Hashtable indexTable = GetChannelMaskTagObject(fov, channelIndex, maskIndex, tagObjectID) as Hashtable;
			return (indexTable == null) ? null : indexTable[zIndex * fov.BaseSpan + tIndex];
		}

		public static void ClearChannelMaskTags(IField fov) {
			Array.ForEach(fov.ChannelsAndMasks, i => ((Image)i).Tags.Clear());
		}

		public static void ClearChannelMaskTag(IField fov, object key) {
			Array.ForEach(fov.ChannelsAndMasks, i => ((Image)i).Tags.Remove(key));
		}

		public static void SetModelTagObject(IModel model, int primaryIndex, int secondaryIndex,
		                                     string tagObjectID, object tagObject) {
			if (model != null) {
				SetTableTagObject(model.Tags, primaryIndex, secondaryIndex, tagObjectID, tagObject);
			}
		}

		/// <summary>
		/// The layout is tags[tagObjectID][primaryIndex][secondaryIndex], with inner tables created
		/// on demand.
		/// </summary>
		public static void SetTableTagObject(IDictionary tagsTable, int primaryIndex, int secondaryIndex,
		                                     string tagObjectID, object tagObject) {
			if (tagsTable == null) {
				return;
			}
			Hashtable objIDTable = tagsTable[tagObjectID] as Hashtable;
			if (objIDTable == null) {
				objIDTable = new Hashtable();
				tagsTable[tagObjectID] = objIDTable;
			}
			Hashtable indexTable = objIDTable[primaryIndex] as Hashtable;
			if (indexTable == null) {
				indexTable = new Hashtable();
				objIDTable[primaryIndex] = indexTable;
			}
			indexTable[secondaryIndex] = tagObject;
		}

		public static object GetModelTagObject(IModel model, int primaryIndex, int secondaryIndex,
		                                       string tagObjectID) {
			return (model == null) ? null : GetTableTagObject(model.Tags, primaryIndex, secondaryIndex, tagObjectID);
		}

		public static object GetTableTagObject(IDictionary tagsTable, int primaryIndex, int secondaryIndex,
		                                       string tagObjectID) {
			if (tagsTable == null) {
				return null;
			}
			Hashtable objIDTable = tagsTable[tagObjectID] as Hashtable;
			if (objIDTable == null) {
				return null;
			}
			Hashtable indexTable = objIDTable[primaryIndex] as Hashtable;
			if (indexTable == null) {
				// When the primary index is missing, a table nested under tagObjectID inside the
				// outer table is tried before giving up.
				objIDTable = objIDTable[tagObjectID] as Hashtable;
				if (objIDTable == null) {
					return null;
				}
				indexTable = objIDTable[primaryIndex] as Hashtable;
				if (indexTable == null) {
					return null;
				}
			}
			return indexTable[secondaryIndex];
		}

		public static bool RemoveModelTag(IModel model, int primaryIndex, int secondaryIndex, string tagObjectID) {
			return (model != null) && RemoveTableTag(model.Tags, primaryIndex, secondaryIndex, tagObjectID);
		}

		public static bool RemoveTableTag(IDictionary tagsTable, int primaryIndex, int secondaryIndex,
		                                  string tagObjectID) {
			if (tagsTable == null) {
				return false;
			}
			Hashtable objIDTable = tagsTable[tagObjectID] as Hashtable;
			if (objIDTable == null) {
				return false;
			}
			Hashtable indexTable = objIDTable[primaryIndex] as Hashtable;
			if (indexTable == null) {
				objIDTable = objIDTable[tagObjectID] as Hashtable;
				if (objIDTable == null) {
					return false;
				}
				indexTable = objIDTable[primaryIndex] as Hashtable;
				if (indexTable == null) {
					return false;
				}
			}
			if (!indexTable.Contains(secondaryIndex)) {
				return false;
			}
			indexTable.Remove(secondaryIndex);
			return true;
		}

		public static Hashtable PrepImageTagsForEncoding(this Image model, bool includeVer = true) {
			Hashtable tags = PrepTagsForEncoding(model, includeVer);
			tags.Remove("Uri");
			tags["ID"] = model.ID;
			tags.Remove("source");
			tags["CreationType"] = model.CreationType;
			return tags;
		}

		/// <summary>
		/// Encodes a copy of the tags, so the model's own table is left unchanged.
		/// </summary>
		public static Hashtable PrepTagsForEncoding(this IModel model, bool includeVer = true) {
			return PrepTagsForEncoding(model, new Hashtable(model.Tags), includeVer);
		}

		public static Hashtable PrepTagsForEncoding(IModel model, IDictionary tags, bool includeVer = true) {
			Hashtable result = PrepTagsForEncodingSub(model, tags);
			if (model is Field) {
				Field fov = (Field)model;
				if (!fov.BaseRes.IsDefault) {
					result["BaseRes"] = fov.BaseRes.ToString();
				}
			}
			// VersionLastModified is set on the model whenever tags are prepared, even when
			// versions are left out of the result.
			model.VersionLastModified = Assembly.GetEntryAssembly().GetName().Version;
			if (includeVer) {
				result["VersionCreated"] = model.VersionCreated;
				result["VersionLastModified"] = model.VersionLastModified;
			}
			else {
				result.Remove("VersionCreated");
				result.Remove("VersionLastModified");
			}
			return result;
		}

		private static Hashtable PrepTagsForEncodingSub(IModel model, IDictionary tags) {
			Hashtable encodable = new Hashtable();
			foreach (DictionaryEntry entry in tags) {
				// Keys ending in "~" and several runtime-only keys are never saved.
				if (entry.Key.ToString().EndsWith(NoSaveTagIndicator) ||
				    entry.Key.Equals("ThresholdParams") || entry.Key.Equals("MultiProbeSets") ||
				    entry.Key.Equals("SoftTrackPoints") || entry.Key.Equals("Trajectories") ||
				    entry.Key.Equals("Display Prefs")) {
					continue;
				}
				if (entry.Key.Equals("Masks")) {
					var assignments = entry.Value as List<MaskAssignment>;
					if (assignments != null && assignments.Count > 0) {
						// Mask assignments are saved as a space-separated list of field-wide
						// indices. RestoreMaskAssignments reads that form back.
						encodable["ChannelMasks"] = StringUtil.FormatList(assignments, " ",
						                                                  typeof(MaskAssignment).GetField("Index"));
					}
				}
				else if (entry.Value is IDictionary) {
					Hashtable dict = PrepTagsForEncodingSub(model, (IDictionary)entry.Value);
					if (dict.Count > 0) {
						encodable[entry.Key] = dict;
					}
				}
				else if (entry.Value is IDictionary[]) {
					IDictionary[] array = (IDictionary[])entry.Value;
					IDictionary[] newArray = new IDictionary[array.Length];
					for (int i = 0; i < array.Length; i++) {
						if (array[i] != null) {
							newArray[i] = PrepTagsForEncodingSub(model, array[i]);
						}
					}
					encodable[entry.Key] = newArray;
				}
				else if (entry.Value is Image && model is Field) {
					int channelIndex = -1;
					int cmIndex = -1;
					if (LookupChannelMaskIndices((Field)model, (Image)entry.Value, ref channelIndex,
					                             ref cmIndex)) {
						encodable[entry.Key] = ChannelMaskRefTag + channelIndex + ":" + cmIndex;
					}
				}
				else if (entry.Value is IModel) {
					encodable[entry.Key] = ((IModel)entry.Value).ID;
				}
				else if (entry.Value is IntensityMap) {
					encodable[entry.Key] = ((IntensityMap)entry.Value).ToHashtable();
				}
				else {
					encodable[entry.Key] = entry.Value;
				}
			}

			return encodable;
		}

		/// <summary>
		/// Maps each model's saved "ID" tag to its current ID. Add throws if two models saved the
		/// same ID.
		/// </summary>
		public static Dictionary<Guid, Guid> GetOldIDToNewIDMap(IList models) {
			Dictionary<Guid, Guid> idMap = new Dictionary<Guid, Guid>();
			foreach (object tempModel in models) {
				IModel temp = tempModel as IModel;
				if (temp != null && temp.Tags != null && temp.Tags.Contains("ID")) {
					idMap.Add((Guid)temp.Tags["ID"], temp.ID);
				}
			}
			return idMap;
		}

		/// <summary>
		/// Replaces channel/mask reference strings with the images they name, recursing into nested
		/// tables. Unparsable or unknown references are left as strings.
		/// </summary>
		public static bool DecodeChannelAndMaskTags(Field fov, IDictionary tags) {
			foreach (object key in new ArrayList(tags.Keys)) {
				if (tags[key] is IDictionary) {
					ImagingUtility.DecodeChannelAndMaskTags(fov, (IDictionary)tags[key]);
				}
				else if (tags[key] is string && tags[key].ToString().StartsWith(ChannelMaskRefTag)) {
					string refTag = tags[key].ToString().Substring(ChannelMaskRefTag.Length);
					string[] refStr = refTag.Split(':');
					try {
						int chIndex = int.Parse(refStr[0]);
						int cmIndex = int.Parse(refStr[1]);
						Image chanMask = ImagingUtility.GetMask(fov, chIndex, cmIndex);
						if (chanMask != null) {
							tags[key] = chanMask;
						}
					} catch (Exception) {
						continue;
					}
				}
			}
			return true;
		}

		public static ArrayList GetAllTaggedObjectsOfType(Field fov, IDictionary tags, Type theType) {
			ArrayList list = new ArrayList();
			foreach (object key in tags.Keys) {
				if (tags[key] is IDictionary) {
					list.AddRange(ImagingUtility.GetAllTaggedObjectsOfType(fov, (IDictionary)tags[key],
					                                                       theType));
				}
				else if (theType.IsInstanceOfType(tags[key])) {
					list.Add(tags[key]);
				}
			}
			return list;
		}

		public static void AddModelTags(IDictionary tags, string tagSheet) {
			ImagingUtility.AddModelTags(tags, DecodeTags(tagSheet));
		}

		/// <summary>
		/// Strings "true"/"false" in any case become bools, and the "ID" key becomes a Guid. Any
		/// other value, or one that fails to convert, is stored as it came. Decoding stops after
		/// more than ten conversion errors.
		/// </summary>
		public static void AddModelTags(IDictionary tags, IDictionary rawTags) {
			if (tags == null || rawTags == null) {
				return;
			}
			int codeErrors = 0;
			foreach (object key in rawTags.Keys) {
				object val = rawTags[key];
				if (val != null) {
					try {
						string sVal = val.ToString();
						if (sVal.Equals(bool.TrueString, StringComparison.CurrentCultureIgnoreCase)) {
							tags[key] = true;
							continue;
						}
						if (sVal.Equals(bool.FalseString, StringComparison.CurrentCultureIgnoreCase)) {
							tags[key] = false;
							continue;
						}
						if (key.ToString().Equals("ID")) {
							tags[key] = new Guid(sVal);
							continue;
						}
					} catch (Exception ex) {
						if (codeErrors++ > 10) {
							break;
						}
						ImagingUtility.Msg.NoteWithData("Trouble decoding tag property:",
						                                new object[] { key, rawTags[key], ex });
					}
					tags[key] = val;
				}
			}
			if (codeErrors > 10) {
				ImagingUtility.Msg.NoteWithData("Aborting tag decoding after 10 errors:",
				                                new object[] { rawTags });
			}
		}

		private static void RestoreModelStateFromTags(IModel model) {
			if (model.Tags["VersionCreated"] is Version) {
				model.VersionCreated = (Version)model.Tags["VersionCreated"];
			}
			else if (model.Tags["VersionCreated"] is string) {
				model.VersionCreated = new Version((string)model.Tags["VersionCreated"]);
			}
			// A missing or zero-major creation version is replaced by the running entry assembly's
			// version.
			if (model.VersionCreated.Major == 0) {
				model.VersionCreated = Assembly.GetEntryAssembly().GetName().Version;
			}
			model.Tags.Remove("VersionCreated");
			if (model.Tags["VersionLastModified"] is Version) {
				model.VersionLastModified = (Version)model.Tags["VersionLastModified"];
			}
			else if (model.Tags["VersionLastModified"] is string) {
				model.VersionLastModified = new Version((string)model.Tags["VersionLastModified"]);
			}
			model.Tags.Remove("VersionLastModified");
		}

		public static void RestoreImageStateFromTags(Image image) {
			RestoreModelStateFromTags(image);
			IDictionary tagDict = image.Tags["PreviewMapping"] as IDictionary ?? image.Tags["AssignedMapping"] as IDictionary;
			if (tagDict != null) {
				image.PreviewMapping = IntensityMap.FromHashtable(tagDict);
			}
			image.AssignedMapping = null;
			ImagingUtility.RestoreMaskAssignments(image, image.Field);
		}

		public static void RestoreMaskAssignments(IModel maskOwner, Field fov) {
			string maskAssignmentIndexes = maskOwner.Tags["ChannelMasks"] as string;
			if (!string.IsNullOrEmpty(maskAssignmentIndexes)) {
				// Split(null) splits on any whitespace. Entries that fail to parse become Empty
				// and are removed.
				string[] assignmentIndexStrings = maskAssignmentIndexes.Trim().Split(null);
				var assigns =
					new List<MaskAssignment>(Array.ConvertAll(assignmentIndexStrings,
					                                          s => {
					                                          	try {
					                                          		return new MaskAssignment(fov, Int32.Parse(s.Trim()));
					                                          	} catch {
					                                          	}
					                                          	return MaskAssignment.Empty;
					                                          }));
				for (int i = 0; i < assigns.Count; i++) {
					if (assigns[i].IsEmpty) {
						assigns.RemoveAt(i);
						i--;
					}
				}
				maskOwner.Tags["Masks"] = assigns;
				maskOwner.Tags.Remove("ChannelMasks");
			}
		}

		public static void RestoreFovStateFromTags(Field fov) {
			ImagingUtility.RestoreModelStateFromTags(fov);
			// A stored BaseRes is applied only when the field still has the default one. The tag
			// is removed either way.
			if (fov.BaseRes.IsDefault) {
				if (fov.Tags["BaseRes"] is FourRes) {
					fov.BaseRes = (FourRes)fov.Tags["BaseRes"];
				}
				else if (fov.Tags["BaseRes"] is string) {
					try {
						fov.BaseRes = FourRes.FromString((string)fov.Tags["BaseRes"]);
					} catch {
						// Eat it.
					}
				}
			}
			fov.Tags.Remove("BaseRes");
		}

		public static string EncodeTags(this IDictionary tags) {
			return XmlUtil.SerializeDictionary(tags, "tags", "lookup", "entry", false);
		}

		public static Hashtable DecodeTags(string sheet) {
			if (sheet == null) {
				return new Hashtable();
			}
			try {
				// XML whose element names are capitalised ("<Tags") is read with the capitalised
				// names. Non-XML text is read as a property table. Any failure gives an empty
				// table.
				if (sheet.StartsWith("<?xml")) {
					if (sheet.Contains("<Tags")) {
						return XmlUtil.DeserializeDictionary(sheet, "Tags", "Lookup", "Entry", true);
					}
					return XmlUtil.DeserializeDictionary(sheet, "tags", "lookup", "entry", false);
				}
				return StringUtil.ParsePropsTable(sheet);
			} catch (Exception ex) {
				ImagingUtility.Msg.Debug(ex);
			}

			return new Hashtable();
		}

		/// <summary>
		/// Yet another goofy default channel name assigner.
		/// </summary>
		/// <param name="fov">the field to process</param>
		/// <remarks>This mirrors the effect of FormImage.AssignDefaultNames but for the <see
		/// cref="ImagingUtility"/> Channel tag.</remarks>
		public static void AssignDefaultChannelNames(Field fov) {
			if (fov.Channels.Count == 3) {
				Image[] channels = new Image[fov.Channels.Count];
				fov.Channels.CopyTo(channels, 0);
				if (string.IsNullOrEmpty(channels[0].Name) && string.IsNullOrEmpty(channels[1].Name) &&
				    string.IsNullOrEmpty(channels[2].Name)) {
					string[] primaryNames = ImageUtil.GetComponentPrimaries(ColorDomain.SpatialRgb);
					channels[0].Tags["Channel"] = primaryNames[0];
					channels[1].Tags["Channel"] = primaryNames[1];
					channels[2].Tags["Channel"] = primaryNames[2];
					channels[0].Name = primaryNames[0];
					channels[1].Name = primaryNames[1];
					channels[2].Name = primaryNames[2];
				}
			}
		}

		// Yet another goofy default channel name assigner.  Eventually, we should
		//  identify and call the right one(s) based on the field state.
		public static void AssignDefaultNames(Field fov) {
			if (fov == null) {
				return;
			}
			if (fov.Channels.Count == 3) {
				Image[] channels = new Image[fov.Channels.Count];
				fov.Channels.CopyTo(channels, 0);
				if (channels[0] != null && string.IsNullOrEmpty(channels[0].Name) &&
				    channels[1] != null && string.IsNullOrEmpty(channels[1].Name) &&
				    channels[2] != null && string.IsNullOrEmpty(channels[2].Name)) {
					string[] primaryNames = ImageUtil.GetComponentPrimaries(ColorDomain.SpatialRgb);
					channels[0].Tags["Channel"] = primaryNames[0];
					channels[1].Tags["Channel"] = primaryNames[1];
					channels[2].Tags["Channel"] = primaryNames[2];
					channels[0].Name = primaryNames[0];
					channels[1].Name = primaryNames[1];
					channels[2].Name = primaryNames[2];
				}
			}
		}

		// Format a field name for a specified time step and z-frame according to
		//  our current standards.
		public static string FormatName(Field fov, int z, int t) {
			return FormatName(fov, -1, -1, z, t);
		}

		// Format a field name for a specified channel, time step and z-frame according to
		//  our current standards.
		public static string FormatName(Field fov, int chan, int z, int t) {
			return FormatName(fov, chan, -1, z, t);
		}

		// Format a field name for a specified channel, mask, time step and z-frame according to
		//  our current standards.
		public static string FormatName(Field fov, int chan, int mask, int z, int t) {
			if (fov == null || fov.Name == null) {
				throw new ArgumentNullException();
			}
			string name = fov.Name;
			// The plane suffix is added only for multi-plane fields and only if "_z" and "_t" are
			// not both present already. For example, z 2 and t 5 give "_z02_t005".
			if (z >= 0 && t >= 0 && fov.BaseDepth * fov.BaseSpan > 1) {
				if (!name.Contains("_z") || !name.Contains("_t")) {
					name += string.Format("_z{0:00}_t{1:000}", z, t);
				}
			}
			if (chan >= 0 && fov.Channels.Count > 1) {
				Image chann = GetChannel(fov, chan);
				name += "_" + ((chann != null && !string.IsNullOrEmpty(chann.Name)) ? chann.Name : string.Format("c{0}", chan));
			}
			if (mask >= 0) {
				Image msk = GetMask(fov, chan, mask);
				name += "_" + ((msk != null && !string.IsNullOrEmpty(msk.Name)) ? msk.Name : string.Format("mask{0}", mask));
			}
			return name;
		}

		public static string FormatName(string name, int z, int t) {
			if (z >= 0 && t >= 0) {
				if (!name.Contains("_z") || !name.Contains("_t")) {
					name += string.Format("_z{0:00}_t{1:000}", z, t);
				}
			}
			return name;
		}

		public static Image GetPrimaryMask(IModel obj, IModelManager manager) {
			if (obj == null) {
				return null;
			}
			Image mask = obj.Tags["Mask"] as Image;
			if (mask == null && obj.Tags.Contains("MaskID")) {
				mask = manager.GetObject(typeof(Image), (Guid)obj.Tags["MaskID"]) as Image;
			}
			return mask;
		}

		public static bool HasRegions(Field fov, int chan, int mask) {
			return (GetChannelMaskTagObject(fov, chan, mask, "Regions~") != null);
		}

		public static bool HasRegions(Field fov, int chan, int mask, int z, int t) {
			return (GetChannelMaskTagObject(fov, chan, mask, z, t, "Regions~") != null);
		}

		public static ArrayList GetRegionsAllZT(Field fov, int chan, int mask) {
			return GetRegionsAllZT(fov, chan, mask, true);
		}

		/// <summary>
		/// Collect all the regions from the indexed Channel, Mask by z and t, then packs em into an ArrayList and returns the result.
		/// </summary>
		/// <param name="fov">populated Field (channels, masks)</param>
		/// <param name="chan">index of which channel in fov.Channels should be returned</param>
		/// <param name="mask">index of which mask in fov.Masks should be returned</param>
		/// <param name="create">Falls back to a hashtable style retrieval</param>
		/// <returns>ArrayList of all the regions from the given mask </returns>
		public static ArrayList GetRegionsAllZT(Field fov, int chan, int mask, bool create) {
			object val = GetChannelMaskTagObject(fov, chan, mask, "Regions~");
			ArrayList list = val as ArrayList;
			if (list == null) {
				var hashtable = val as Hashtable;
				if (hashtable != null) {
					list = null;
					foreach (object obj in hashtable.Values) {
						var innerList = obj as ArrayList;
						if (innerList != null && innerList.Count > 0) {
							if (list == null) {
								list = new ArrayList(innerList);
							}
							else {
								list.AddRange(innerList);
							}
						}
					}
				}
				else if (create) {
					list = new ArrayList();
					SetChannelMaskTagObject(fov, chan, mask, "Regions~", list);
				}
			}
			return list;
		}

		/// <summary>
		/// With updateable, a copy replaces the stored list, so earlier holders keep the old
		/// contents.
		/// </summary>
		public static ArrayList GetRegions(Field fov, bool create, bool updateable) {
			ArrayList regions = null;
			if (!fov.Tags.Contains("Regions~")) {
				if (create) {
					regions = new ArrayList();
					fov.Tags["Regions~"] = regions;
				}
			}
			else {
				regions = fov.Tags["Regions~"] as ArrayList;
				if (updateable) {
					regions = new ArrayList(regions);
					fov.Tags["Regions~"] = regions;
				}
			}
			return regions;
		}

		public static ArrayList GetRegions(Field fov, int chan, int mask, int z, int t, bool create,
		                                   bool updateable) {
			ArrayList regions = GetChannelMaskTagObject(fov, chan, mask, z, t, "Regions~") as ArrayList;
			if (regions == null) {
				if (create) {
					regions = new ArrayList();
					SetChannelMaskTagObject(fov, chan, mask, z, t, "Regions~", regions);
				}
			}
			else if (updateable) {
				regions = new ArrayList(regions);
				SetChannelMaskTagObject(fov, chan, mask, z, t, "Regions~", regions);
			}
			return regions;
		}

		/// <summary>
		/// The volume regions of time point t, created (empty) when there are none yet.
		/// </summary>
		public static ArrayList GetVolumeRegions(Field fov, int chan, int mask, int t) {
			return GetVolumeRegions(fov, chan, mask, t, true, false);
		}

		/// <summary>
		/// Volume regions are stored per time point under tags[chan][mask]. With
		/// createNewSharedInstance, an existing slice is copied and the copy stored.
		/// </summary>
		public static ArrayList GetVolumeRegions(Field fov, int chan, int mask, int t, bool create,
		                                         bool createNewSharedInstance) {
			Dictionary<int, ArrayList> timeTable = GetModelTagObject(fov, chan, mask, "VolumeRegions~") as Dictionary<int, ArrayList>;
			ArrayList timeSlice = null;
			if (timeTable == null) {
				timeTable = new Dictionary<int, ArrayList>();
				SetModelTagObject(fov, chan, mask, "VolumeRegions~", timeTable);
			}
			if (timeTable.TryGetValue(t, out timeSlice)) {
				if (createNewSharedInstance) {
					timeSlice = new ArrayList(timeSlice);
					timeTable[t] = timeSlice;
				}
				return timeSlice;
			} else if (create) {
				timeSlice = new ArrayList();
				timeTable[t] = timeSlice;
			}
			return timeSlice;
		}

		public static ArrayList GetAllRegions(Field fov) {
			ArrayList retval = new ArrayList();
			retval.AddRange(GetAllChannelMaskTagObjects(fov, "Regions~"));
			var regions = GetRegions(fov, false, false);
			if (regions != null) {
				retval.AddRange(regions);
			}
			return retval;
		}

		public static ArrayList GetAllChannelMaskTagObjects(Field fov, string tag) {
			ArrayList retval = new ArrayList();
			foreach (Image chan in fov.Channels) {
				addAllTagObjs(chan, tag, retval);
			}
			foreach (Image mask in fov.Masks) {
				addAllTagObjs(mask, tag, retval);
			}
			return retval;
		}

		public static List<Feature> GetAllTracks(Field fov) {
			ArrayList objects = GetAllChannelMaskTagObjects(fov, "Trajectories");
			List<Feature> tracks = new List<Feature>();
			for( int n = 0; n < objects.Count; n++ ) {
				// Missing tags add null entries, which are skipped here.
				if( null != objects[n] ) { 
					tracks.Add( objects[ n ] as Feature );
				}
			}
			return tracks;
		}

		/// <summary>
		/// Channel/mask-specific lookup falls back to the first non-empty track list among the
		/// channel (-1) and its masks. RGB or non-specific lookup gathers tracks from every image.
		/// </summary>
		public static List<Feature> GetTracks(bool isRGB, bool channelMaskSpecificTracks, Field fov, int chan, int mask) { 
			List<Feature> tracks = null;
			if (channelMaskSpecificTracks && !isRGB) {
				tracks = GetChannelMaskTagObject(fov, chan, mask, "Trajectories") as List<Feature>;
				if (tracks == null && fov.Channels.Count > chan) {
					for (int i = -1; i < GetMasks(fov, chan).Length; i++) {
						tracks = GetChannelMaskTagObject(fov, chan, i, "Trajectories") as List<Feature>;
						if (tracks != null && tracks.Count > 0) {
							break;
						}
					}
				}
			} else {
				ArrayList objects = GetAllChannelMaskTagObjects(fov, "Trajectories");
				tracks = new List<Feature>();
				for (int n = 0; n < objects.Count; n++) {
					if (null != objects[n]) {
						tracks.Add(objects[n] as Feature);
					}
				}
			}
			return tracks;
		}
		/// <summary>
		/// A hashtable tag contributes all its list values and a collection contributes its items.
		/// Any other value, including null when the tag is missing, is added as one entry.
		/// </summary>
		private static void addAllTagObjs(Image img, string tag, ArrayList list) {
			Hashtable t = img.Tags[tag] as Hashtable;
			if (t != null) {
				foreach (object obj in t.Values) {
					ArrayList subList = obj as ArrayList;
					if (subList != null) {
						list.AddRange(subList);
					}
				}
			}
			else if (img.Tags[tag] is ICollection) {
				list.AddRange((ICollection)img.Tags[tag]);
			}
			else {
				list.Add(img.Tags[tag]);
			}
		}

		public static void ClearRegions(Field fov, int chan, int mask) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			// A field-level table under "Regions~" takes priority. Only when it is absent is the
			// image's own tag removed.
			Hashtable table = fov.Tags["Regions~"] as Hashtable;
			if (table != null) {
				Hashtable inner = table[chan] as Hashtable;
				if (inner != null) {
					inner.Remove(mask);
				}
			}
			else {
				Image img;
				if (mask < 0) {
					img = GetChannel(fov, chan);
				}
				else {
					img = GetMask(fov, chan, mask);
				}
				if (img == null) {
					return;
				}
				img.Tags.Remove("Regions~");
			}
		}

		public static void ClearVolumeRegions(Field fov, int chan, int mask) {
			if (fov == null) {
				throw new ArgumentNullException("fov");
			}
			Hashtable table = fov.Tags["VolumeRegions~"] as Hashtable;
			if (table != null) {
				Hashtable inner = table[chan] as Hashtable;
				if (inner != null) {
					inner.Remove(mask);
				}
			}
			else {
				Image img;
				if (mask < 0) {
					img = GetChannel(fov, chan);
				}
				else {
					img = GetMask(fov, chan, mask);
				}
				if (img == null) {
					return;
				}
				img.Tags.Remove("VolumeRegions~");
			}
		}

		public static void ClearRegions(Field fov, int chan, int mask, int z, int t) {
			Hashtable table = GetChannelMaskTagObject(fov, chan, mask, "Regions~") as Hashtable;
			if (table != null) {
				table.Remove(z * fov.BaseSpan + t);
			}
		}

		public static List<ContactFeature> GetContacts(Field fov, int chan, int maskIndex, int t) {
			var retval = new List<ContactFeature>();
			if (fov == null) {
				return retval;
			}
			// Channel and mask both -1 select contacts from every mask. t = -1 keeps contacts at
			// all times.
			if (chan == -1 && maskIndex == -1) {
				foreach (var sharedContact in GetContacts(fov)) {
					if (t == -1 || sharedContact != null && sharedContact.CoversT(t)) {
						retval.Add(sharedContact);
					}
				}
			}
			else {
				Image mask = GetMask(fov, chan, maskIndex);
				if (mask != null) {
					var contactIDs = DataManager.Instance.GetContactIDsByMask(mask.ID, fov.ID);
					if( null == contactIDs ) { 
						return retval;
					}
					foreach( var id in contactIDs ) { 
						var contact = DataManager.Instance.GetTrackByLabel( fov.ID, id ) as ContactFeature;
						if (t == -1 || contact != null && contact.CoversT(t)) {
							retval.Add(contact);
						}
					}
				}
			}
			return retval;
		}

		public static List<ContactFeature> GetContacts(Field fov, Guid? id = null) {
			id = id ?? Guid.Empty;
			List<ContactFeature> retval = new List<ContactFeature>();
			// An empty id selects every mask. Masks whose contact list is null are skipped.
			if (fov == null || fov.Masks == null || fov.Masks.Count == 0 || fov.Owner == null) {
				return retval;
			}
			foreach (Image m in fov.Masks) {
				if (!(id == Guid.Empty || id == m.ID)) {
					continue;
				}
				var contactIDs = DataManager.Instance.GetContactIDsByMask(m.ID, fov.ID);
				if (contactIDs == null) {
					continue;
				}
				foreach (var contactID in contactIDs) {
					ContactFeature contact = DataManager.Instance.GetTrackByLabel(fov.ID, contactID) as ContactFeature;
					if (contact != null) {
						retval.Add(contact);
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Copies one z/t plane of one channel, and optionally one mask, into a new field with
		/// cleared tags. The mask becomes index 0 of channel 0.
		/// </summary>
		public static Field CopySingleChannelAndMask(Field toCopy, int z, int t, int chanIndex, int maskIndex, bool requireMask = false) {
			Field justChan = toCopy.Clone(z, t, false, false, false, true);
			Image copyChannel = GetChannel(justChan, chanIndex).Clone(true, true);
			copyChannel.Tags.Clear();

			Field retField = new Field(copyChannel);
			bool hasMask = (maskIndex >= 0 && maskIndex < GetMaskCount(toCopy, chanIndex));
			if (!hasMask) {
				if (requireMask) {
					throw new IndexOutOfRangeException("Trying to access an invalid mask.");
				}
			}
			//Reset the mask so the copy's maskIndex is set to zero.
			if (hasMask) {
				Image copyMask = GetMask(justChan, chanIndex, maskIndex).Clone(true, true);
				copyMask.Tags.Clear();
				AddMask(retField, copyMask, 0, out maskIndex);
			}
			return retField;

		}
		public static Field CopySingleChannelNoMask(Field toCopy, int z, int t, int chanIndex) {
			Field justChan = toCopy.Clone(z, t, false, false, false, true);
			Image copyChannel = GetChannel(justChan, chanIndex).Clone(true, true);
			copyChannel.Tags.Clear();

			Field retField = new Field(copyChannel);
			return retField;
		}
		public static ImageReader Load(string path) {
			// The stream opened here is owned by the returned reader, or closed on failure.
			return Load(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read), path);
		}

		/// <summary>
		/// Streams wrapped for on-demand opening are kept open while the reader is built, and the
		/// wrapper becomes the reader's handle.
		/// </summary>
		public static ImageReader Load(Stream input) {
			FileStream fs = input as FileStream;
			if (fs != null) {
				return Load(input, fs.Name);
			}
			OnDemandStreamWrapper onDemandInput = input as OnDemandStreamWrapper;
			if (onDemandInput != null) {
				using (KeepOpenScope scope = new KeepOpenScope(onDemandInput)) {
					ImageReader retval = Load(scope.BaseStream);
					retval.Info.StreamHandle = onDemandInput;
					return retval;
				}
			}
			return Load(input, null);
		}

		public static ImageReader Load(Stream input, string path) {
			if (input == null) {
				throw new ArgumentNullException("input");
			}
			// For a compressed extension such as ".tif.gz", the inner extension chooses the
			// format.
			string ext = FileUtil.GetLastExtension(path);
			if (ImageFormatUtil.CompressionOfExtension(ext) != CompressionType.None) {
				ext = FileUtil.GetNextExtension(path);
			}
			ImageMetaData info = new ImageMetaData(null, null) { Location = path, StreamHandle = input };
			ImageFileFormat format = ImageFormatUtil.FormatOfExtension(ext);

			try {
				switch (format) {
				case ImageFileFormat.Raw:
					return ReadRawImage(info);
				case ImageFileFormat.Rle:
					return ReadRleImage(info);
				case ImageFileFormat.Tiff:
					return ReadTiffImage(info);
				case ImageFileFormat.OmeTiff:
					return ReadOmeImage(info);
				case ImageFileFormat.Nd2:
					return ReadNd2Image(info);
				case ImageFileFormat.Ics:
					return ReadIcsImage(info);
				case ImageFileFormat.BioRad:
					return ReadBioRadImage(info);
				case ImageFileFormat.Avi:
					return ReadAviImage(info);
				default:
					return ReadGdiImage(info);
				}
			} catch (Exception ex) {
				// After a failure, the stream is reopened if it was closed, and known formats are
				// tried by content. A GDI error is not retried through GDI.
				try {
					if (!info.StreamHandle.CanRead) {
						info.StreamHandle.Close();
						info.StreamHandle = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
					}
					// Try to magically sense the file type and use a supporting reader
					//  regardless of what the raw format string indicated.
					if (ND2FallbackSupport &&
					    format == ImageFileFormat.Nd2 && Nd2Reader.IsNd2(info.StreamHandle)) {
						ImagingUtility.Msg.Debug(ex);
						return new Nd2Reader(info);
					}
					if (format != ImageFileFormat.Tiff && IsTiffImage(info.StreamHandle)) {
						return ReadTiffImage(info);
					}
					if (format != ImageFileFormat.Ics && IsIcsImage(info.StreamHandle)) {
						return ReadIcsImage(info);
					}
					if (format != ImageFileFormat.BioRad && IsBioRadImage(info.StreamHandle)) {
						return ReadBioRadImage(info);
					}
					if (format != ImageFileFormat.Nd2 && IsNd2Image(info.StreamHandle)) {
						return new TalridorReader(info);
					}
					if (format != ImageFileFormat.Rle && IsRleImage(info.StreamHandle)) {
						return ReadRleImage(info);
					}
					if (format != ImageFileFormat.Raw && IsRawImage(info.StreamHandle)) {
						return ReadRawImage(info);
					}
					if (ex.Message.IndexOf("GDI") == -1) {
						return ReadGdiImage(info);
					}
				} catch (Exception) {
					// Eat it.
				}
				info.StreamHandle.Close();
				info.StreamHandle = null;
				// An unknown extension gets a message naming it. Otherwise the first failure is
				// wrapped.
				if (ext != null && !ImageFormatUtil.IsKnownExtension(path)) {
					throw new ApplicationException("Unable to load file: '" + ext +
					                               "' is not a recognized extension.");
				}
				throw new ApplicationException("Unable to load file.", ex);
			}
		}

		/// <summary>
		/// Use the native GDI/GDI+ image load routine to load an image represented by meta.
		/// </summary>
		/// <param name="meta">Image meta data structure.</param>
		/// <returns>An ImageReader initialized by the image data from *meta*.</returns>
		/// <exception cref="ApplicationException">
		/// Thrown in the event an exception is raised by GDI(+) during the image load attempt.
		/// </exception>
		public static ImageReader ReadGdiImage(ImageMetaData info) {
			try {
				// Resolution is forced to 96 dpi so that the physical size does not depend on the
				// file's DPI. Pixels are copied out, and the stream closed, before the bitmap is
				// disposed.
				using (Bitmap bitmap = new Bitmap(info.StreamHandle, false)) {
					bitmap.SetResolution(96, 96);
					byte[][] data = ImageUtil.GetChannels(bitmap);
					info.StreamHandle.Close();
					info.StreamHandle = null;

					int channels = 1;
					int precision = 8;
					ImageUtil.DecodeFormat(bitmap, out channels, out precision);
					info.SetDims(bitmap.Width, bitmap.Height, 1, 1, channels);
					info.Precision = precision;
					return new RawImageReader(data, info);
				}
			} catch (Exception ex) {
				throw new ApplicationException("Unable to load image.", ex);
			}
		}

		// Proxy for debugging and OMEXML 2008
		public static ImageReader ReadOmeImage(ImageMetaData info) {
			return OmeXmlReader.LoadObsolete(info.Location);
		}

		/// <summary>
		/// Heuristic test to resolve whether the data stream represented by *stream* is a likely
		/// candidate for a raw image load.
		/// </summary>
		/// <param name="stream">Stream to test.</param>
		/// <returns>True if the stream *might* be a candidate for a raw load,
		/// false if the heuristic fails.</returns>
		public static bool IsRawImage(Stream stream) {
			// A stream is a raw candidate only when its length is one of these fixed sizes. Other
			// sizes ReadRawImage knows are not detected here.
			switch (stream.Length) {
			case 32768:
			case 65536:
			case 245760:
			case 262144:
			case 262176:
			case 262560:
			case 524288:
			case 1048576:
			case 2097152:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Assume ownership of the stream in info and interpret it as raw pixel data.  Format and
		/// geometry are determined based on file size heuristics.
		/// </summary>
		/// <param name="meta">Image meta data structure.</param>
		/// <returns>An ImageReader initialized by the image data from *stream*.</returns>
		/// <exception cref="ApplicationException">Thrown if there is no viable heuristic geometry to
		/// apply to streams that do not meet standard file size heuristic requirements.</exception>
		public static ImageReader ReadRawImage(ImageMetaData meta) {
			int channels = 1;
			int width = 512;
			int height = 512;
			int precision = 8;
			int headerLength = 0;
			int footerLength = 0;

			switch (meta.StreamHandle.Length) {
			case 32768: // 512x512 at 1 bit
				precision = 1;
				break;
			case 65536: // 256x256
				width = 256;
				height = 256;
				break;
			case 245760: // 512x480
				height = 480;
				break;
			case 262144: // 512x512
				break;
			case 33521670: // 4093x4095
				width = 4093;
				height = 4095;
				precision = 16;
				break;
			case 262176: // 512x512 + 32-byte header       
				headerLength = 32;
				break;
			case 262560: // 512x512 + 32-byte header + 448 byte footer        
				height = 448;
				headerLength = 32;
				footerLength = 37;
				break;
			case 524288: // 512x512 at 16 bits
				precision = 16;
				break;
			case 1048576: // 1024x1024
				width = 1024;
				height = 1024;
				break;
			case 2097152: // 1024x1024
				width = 1024;
				height = 1024;
				precision = 16;
				break;
			case 198:
				width = 9;
				height = 11;
				precision = 16;
				break;
			case 646:
				width = 17;
				height = 19;
				precision = 16;
				break;
			case 1682:
				width = 29;
				height = 29;
				precision = 16;
				break;
			case 1860:
				width = 31;
				height = 30;
				precision = 16;
				break;
			default: // This is where we get custom.
				using (UserInputBox input = new UserInputBox("Image Dimensions")) {
					input.Add("Channels", 1);
					input.Add("Width", null);
					input.Add("Height", null);
					input.AddPicker("Byte Depth", new int[] { 1, 2 });
					if (input.ShowDialog() != DialogResult.OK) {
						return null;
					}
					string[] inputs = input.GetInputs();
					channels = int.Parse(inputs[0].ToString());
					width = int.Parse(inputs[1].ToString());
					height = int.Parse(inputs[2].ToString());
					precision = int.Parse(inputs[3].ToString()) * 8;
				}
				break;
			}

			// Copy the data into frames.
			meta.SetDims(width, height, 1, 1, channels);
			meta.Precision = precision;
			meta.Encoding = ImageFileFormat.Raw;
			byte[][] data = new byte[channels][];
			for (int i = 0; i < channels; i++) {
				data[i] = new byte[width * height * (precision / 8)];
			}
			// Reading starts past the header and footer lengths, then steps width + 2 ×
			// footerLength bytes per row.
			long offset = headerLength + footerLength;
			long target = width + footerLength * 2;
			for (int i = 0; i < channels; i++) {
				int j = 0;
				while (j < data[i].Length) {
					meta.StreamHandle.Seek(offset, SeekOrigin.Begin);
					meta.StreamHandle.Read(data[i], j, width);
					offset += target;
					j += width;
				}
			}
			meta.StreamHandle.Close();
			meta.StreamHandle = null;
			return new RawImageReader(data, meta);
		}

		/// <summary>
		/// Quickly test whether *stream* contains an image in RLE format.
		/// </summary>
		/// <param name="stream">The stream to test.</param>
		/// <returns>True if *stream* points to an image in RLE format.</returns>
		public static bool IsRleImage(Stream stream) {
			return Rle.IsRle(stream);
		}

		/// <summary>
		/// Read RLE encoded data from the provided stream.
		/// </summary>
		/// <param name="stream">
		/// Stream containing RLE encoded data, interpretable with the factory method
		/// <see cref="IPixelReader.FromRle(Stream)"/>, or any other method.</param>
		/// <returns>An ImageReader populated with data read from the stream.</returns>
		/// <exception cref="ApplicationException">Thrown if the stream could not be read or
		/// decoded, or a resource problem is encountered.</exception>
		public static ImageReader ReadRleImage(ImageMetaData meta) {
			if (!IsRleImage(meta.StreamHandle)) {
				throw new ApplicationException("Invalid RLE format");
			}
			meta.StreamHandle.Seek(0, SeekOrigin.Begin);
			byte[] buffer = StreamUtil.ReadAll(meta.StreamHandle);
			if (buffer.GetLongLength(0) != meta.StreamHandle.Length) {
				throw new ApplicationException("Could not read entire stream to buffer.");
			}
			int precision;
			int width;
			int height;
			Rle.DecodeHeader(buffer, out precision, out width, out height);
			meta.SetDims(width, height, 1, 1, 1);
			meta.Precision = precision;
			meta.Encoding = ImageFileFormat.Rle;
			byte[][] data = new byte[][] { Rle.Decode(buffer) };
			if (data[0] == null) {
				throw new ApplicationException("Unable to run-length decode.");
			}
			meta.StreamHandle.Close();
			meta.StreamHandle = null;
			return new RawImageReader(data, meta);
		}

		/// <summary>
		/// Quickly test whether *stream* contains an image in TIFF format.
		/// </summary>
		/// <param name="stream">The stream to test.</param>
		/// <returns>True if *stream* points to an image in TIFF format.</returns>
		public static bool IsTiffImage(Stream stream) {
			return TiffReader.IsTiff(stream);
		}

		/// <summary>
		/// Read TIFF encoded data from the provided stream.
		/// </summary>
		/// <param name="stream">
		/// Stream containing TIFF encoded data, interpretable with the factory method
		/// <see cref="IPixelReader.FromTiff(Stream)"/>, or any other method.</param>
		/// <returns>An ImageReader populated with data read from the stream.</returns>
		/// <exception cref="ApplicationException">Thrown if the stream could not be read or
		/// decoded, or a resource problem is encountered.</exception>
		public static ImageReader ReadTiffImage(ImageMetaData meta) {
			return new TiffReader(meta);
		}

		/// <summary>
		/// Quickly test whether *stream* contains an image in ND2 format.
		/// </summary>
		/// <param name="stream">The stream to test.</param>
		/// <returns>True if *stream* points to an image in ND2 format.</returns>
		public static bool IsNd2Image(Stream stream) {
			return TalridorReader.IsNd2(stream);
		}

		/// <summary>
		/// Read ND2 encoded data from the provided stream.
		/// </summary>
		/// <param name="stream">
		/// Stream containing ND2 encoded data, interpretable with the factory method
		/// <see cref="IPixelReader.FromNd2(Stream)"/>, or any other method.</param>
		/// <returns>An ImageReader populated with data read from the stream.</returns>
		/// <exception cref="ApplicationException">Thrown if the stream could not be read or
		/// decoded, or a resource problem is encountered.</exception>
		public static ImageReader ReadNd2Image(ImageMetaData meta) {
			return new TalridorReader(meta);
		}

		/// <summary>
		/// Quickly test whether *stream* contains an image in ICS, Version 1 or 2 format.
		/// </summary>
		/// <param name="stream">The stream to test.</param>
		/// <returns>True if *stream* points to an image in ICS format.</returns>
		public static bool IsIcsImage(Stream stream) {
			return IcsReader.IsIcs(stream);
		}

		/// <summary>
		/// Read ICS encoded data from the provided stream.
		/// </summary>
		/// <param name="stream">
		/// Stream containing ICS encoded data, interpretable with the factory method
		/// <see cref="IPixelReader.FromIcs(Stream)"/>, or any other method.</param>
		/// <returns>An ImageReader populated with data read from the stream.</returns>
		/// <exception cref="ApplicationException">Thrown if the stream could not be read or
		/// decoded, or a resource problem is encountered.</exception>
		public static ImageReader ReadIcsImage(ImageMetaData meta) {
			return new IcsReader(meta);
		}

		/// <summary>
		/// Quickly test whether *stream* contains an image in BioRad PIC format.
		/// </summary>
		/// <param name="stream">The stream to test.</param>
		/// <returns>True if *stream* points to an image in BioRad PIC format.</returns>
		public static bool IsBioRadImage(Stream stream) {
			return BioRadReader.IsBioRad(stream);
		}

		/// <summary>
		/// Read BioRad PIC encoded data from the provided stream.
		/// </summary>
		/// <param name="stream">
		/// Stream containing BioRad PIC encoded data, interpretable with the factory method
		/// <see cref="IPixelReader.FromBioRad(Stream)"/>, or any other method.</param>
		/// <returns>An ImageReader populated with data read from the stream.</returns>
		/// <exception cref="ApplicationException">Thrown if the stream could not be read or
		/// decoded, or a resource problem is encountered.</exception>
		public static ImageReader ReadBioRadImage(ImageMetaData meta) {
			return new BioRadReader(meta);
		}

		/// <summary>
		/// Read AVI encoded data from the provided stream.
		/// </summary>
		/// <param name="stream">
		/// Stream containing AVI encoded data, interpretable with the factory method
		/// <see cref="IPixelReader.FromAvi(Stream)"/>, or any other method.</param> 
		/// <returns>An ImageReader populated with data read from the stream.</returns>
		/// <exception cref="ApplicationException">Thrown if the stream could not be read or
		/// decoded, or a resource problem is encountered.</exception>
		public static ImageReader ReadAviImage(ImageMetaData meta) {
			return new AviReader(meta);
		}

		/// <summary>
		/// Save an image to disk, determining the file type from the extension.
		/// </summary>
		/// <param name="pixelData">Data to save.</param>
		/// <param name="width">Data width in pixels.</param>
		/// <param name="height">Data height in pixels.</param>
		/// <param name="path">File to save to.</param>
		/// <exception cref="ArgumentException">Thrown if there isn't sufficient data to encode, or
		/// if the path is invalid, or if the extension ends in "sq".</exception>
		/// <exception cref="ApplicationException">Thrown in case of a resource exhaustion or file
		/// system problems.</exception>
		/// <remarks>Files ending in "sq" are compressed with a homemade compression format
		/// that should be avoided unless backwards compatibility is explicitly required.</remarks>
		public static void Save(byte[][] pixelData, int width, int height, string path) {
			CompressionType compression = ImageFormatUtil.CompressionOfExtension(FileUtil.GetLastExtension(path));
			if (compression == CompressionType.None) {
				Save(pixelData, width, height, path,
				     ImageFormatUtil.FormatOfExtension(FileUtil.GetLastExtension(path)), compression);
			}
			else
			{
				Save(pixelData, width, height, path,
				     ImageFormatUtil.FormatOfExtension(FileUtil.GetNextExtension(path)), compression);
			}
		}

		/// <summary>
		/// Save an image to disk, using the specified file format.
		/// </summary>
		/// <param name="pixelData">Data to save.</param>
		/// <param name="width">Data width in pixels.</param>
		/// <param name="height">Data height in pixels.</param>
		/// <param name="path">File to save to.</param>
		/// <param name="format">Format to encode to.</param>
		/// <exception cref="ArgumentException">Thrown if there isn't sufficient data to encode, or
		/// if the supplied path is invalid.</exception>
		/// <exception cref="ApplicationException">Thrown in case of a resource exhaustion or file
		/// system problems.</exception>
		public static void Save(byte[][] pixelData, int width, int height, string path, ImageFileFormat format) {
			Save(pixelData, width, height, path, format, CompressionType.None);
		}

		/// <summary>
		/// Save an image to disk, using the specified file format.
		/// </summary>
		/// <param name="pixelData">Data to save.</param>
		/// <param name="width">Data width in pixels.</param>
		/// <param name="height">Data height in pixels.</param>
		/// <param name="path">File to save to.</param>
		/// <param name="format">Format to encode to.</param>
		/// <param name="compression">Specifies whether to use *format* with compression.</param>
		/// <exception cref="ArgumentException">Thrown if there isn't sufficient data to encode, or
		/// if the supplied path or compression specifier is invalid.</exception>
		/// <exception cref="ApplicationException">Thrown in case of a resource exhaustion or file
		/// system problems.</exception>
		public static void Save(byte[][] pixelData, int width, int height, string path, ImageFileFormat format,
		                 CompressionType compression) {
			// There must be at least one byte per pixel in the first channel.
			if (pixelData == null || pixelData.Length < 1 ||
			    (((float)pixelData[0].Length) / ((float)(width * height)) < 1f) || path == null || path == "") {
				throw new ArgumentException();
			}
			if (format == ImageFileFormat.Raw) {
				if (pixelData.Length == 1) {
					FileUtil.Write(path, pixelData[0]);
				}
				else {
					Msg.Error("RAW format is not supported for multi-channel images.");
					return;
				}
			}
			else if (format == ImageFileFormat.Rle) {
				if (pixelData.Length == 1) {
					FileUtil.Write(path, Rle.Encode(pixelData[0], width, height));
				}
				else {
					Msg.Error("RLE format is not supported for multi-channel images.");
					return;
				}
			}
			else if (format == ImageFileFormat.Tiff && pixelData.Length == 1) {
				using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write)) {
					// The bit depth comes from buffer size. For example, 524,288 bytes for 512×512
					// gives 16 bits.
					QuickTiff.Write(pixelData[0], width, height, (8 * pixelData[0].Length) / (width * height), file);
				}
			}
			else {
				// When the format has no GDI+ encoder, the one for the path's extension is tried
				// instead. Only one or three channels can be written this way.
				ImageFormat gdiFormat = ImageFormatUtil.GetGdiFormat(format) ??
				                        ImageFormatUtil.GetGdiFormat(
					                        ImageFormatUtil.FormatOfExtension(FileUtil.GetLastExtension(path)));
				if (gdiFormat != null) {
					if (pixelData.Length == 1) {
						ImageUtil.MakeBitmap(width, height, pixelData[0]).Save(path, gdiFormat);
					}
					else if (pixelData.Length == 3) {
						ImageUtil.MakeBitmap(width, height, pixelData[0], pixelData[1], pixelData[2]).Save(
							path, gdiFormat);
					}
					else {
						throw new ArgumentException();
					}
				}
				else {
					throw new ApplicationException("No save implementation for ImageFileFormat " + format);
				}
			}
			if (compression != CompressionType.None) {
				Msg.Note("Compression disabled -- saved uncompressed.");
			}
		}

		/// <summary>
		/// The save image.
		/// </summary>
		/// <param name="bitmap">
		/// The bitmap.
		/// </param>
		/// <param name="path">
		/// The path.
		/// </param>
		/// <param name="format">
		/// The format.
		/// </param>
		public static void Save(Bitmap bitmap, string path, ImageFileFormat format) {
			Save(bitmap, path, format, CompressionType.None);
		}

		/// <summary>
		/// The save image.
		/// </summary>
		/// <param name="bitmap">
		/// The bitmap.
		/// </param>
		/// <param name="path">
		/// The path.
		/// </param>
		/// <param name="format">
		/// The format.
		/// </param>
		/// <param name="compression">
		/// The compression.
		/// </param>
		public static void Save(Bitmap bitmap, string path, ImageFileFormat format, CompressionType compression) {
			Save(ImageUtil.GetChannels(bitmap), bitmap.Width, bitmap.Height, path, format, compression);
		}

		/// <summary>
		/// Checks if the z, t and channel coordinates are in range
		/// </summary>
		/// <param name="toCheck">Field object containing Zs, Ts, Channels, Masks</param>
		public static bool ContainsPosition(Field toCheck, int z, int t, int channelIndex) {
			bool retval = true;
			retval &= (toCheck.BaseDepth > z);
			retval &= (toCheck.BaseSpan > t);
			retval &= (toCheck.Channels.Count > channelIndex && !(channelIndex < 0));
			return retval;
		}
		public static bool ContainsPosition(Field toCheck, int z, int t, int channelIndex, int maskIndex) {
			bool retval = ContainsPosition(toCheck, z, t, channelIndex);
			// Mask count comes from GetChannelMasks, which falls back to combined-channel masks
			// for a missing channel.
			retval &= GetChannelMasks(toCheck, channelIndex).Length > maskIndex;
			return retval;
		}
		public static bool ND2FallbackSupport = true;
		private static string ChannelMaskRefTag = "ChannelMaskRefTag:";
		[ThreadStatic]
		static Rectangle[] cc = null;

	}
}
