/*
 * Builds a Field from a JSON stitching-region description. The JSON is deserialized into a
 * StitchRegionInfo, and the first readable shot, probed from the center of the grid outward, sets
 * the channel count, tile size and stitched size. A Field is then created with one TrueColor Image
 * per channel. Shot offsets come either from the native automatic stitcher, which runs on
 * in-memory copies of one channel of every shot, or from the overlap hints alone. A single
 * StitchingReader built from those offsets is shared by every channel image, and each channel
 * fills from it according to delayLoading. Each stage wraps its failures in its own
 * DravoNiaException.
 */
using System;
using System.Drawing;
using System.IO;
using Newtonsoft.Json;
using DravoNia.Imaging.Readers;
using DravoNia.Utility;
using FENDEVO;

namespace DravoNia.Imaging.Codecs.AeJson {
    public static class AeJson {
        internal static LogMessenger Msg = new LogMessenger("AE-JSON");

        public static Field Load(string path, int refChannel, bool delayLoading) {
            // deserialize
            StitchRegionInfo sri;
            PathProvider pp;
            try {
                JsonSerializerSettings sett = new JsonSerializerSettings() { DateParseHandling = DateParseHandling.DateTimeOffset };
                string json = File.ReadAllText(path);
                sri = JsonConvert.DeserializeObject<StitchRegionInfo>(json, sett);

                // used a swiss-army class to insulate pathing logic from core steps
                string dir = Path.GetDirectoryName(path);
                // PathProvider resolves a (column, row) grid cell to a shot file path relative to
                // the JSON file's directory, and both later stages ask it for paths.
                pp = new PathProvider(sri, dir);
            } catch (Exception ex) {
                throw new DravoNiaException("Unable to load stitching region file.", true, ex);
            }

            // find size and channel count
            int nch = -1;
            string shot0 = null;
            SizeDepth shotSize = SizeDepth.Empty;
            SizeDepth stchSize = SizeDepth.Empty;
            // It is int.MaxValue minus one, so the loops' ++ step after assignment reaches
            // int.MaxValue without overflowing, and both loop conditions then fail.
            const int gssh = 2147483646; // sentinel that ends both loops once a shot was read

            // create the image template
            Field fov;
            try {
                for (int col = 0, row = 0; col < sri.ColCount; ++col) {
                    for (row = 0; row < sri.RowCount; ++row) {
                        // letter-box around the verified center shot
                        int cc = (col + sri.ColCount / 2) % sri.ColCount;
                        int rc = (row + sri.RowCount / 2) % sri.RowCount;
                        shot0 = pp.GetFullPath(cc, rc);

                        // validate that it exists
                        if (shot0 == null || !File.Exists(shot0)) {
                            // A missing or null path is skipped so the next cell can be tried,
                            // unless the path is too long, which is raised as an error.
                            FileUtil.ThrowIfTooLong(shot0);
                            continue;
                        }

                        // just get size from center shot for display and channel count
                        try {
                            using (var svr = ImagingUtility.Load(shot0)) {
                                nch = svr.Info.Channels;
                                // Stitched size is the full tile grid minus the shared overlaps.
                                // With 1000-pixel-wide shots, 3 columns and an overlap of 100, the
                                // width is 3000 - 200 = 2800. Rounding down to a multiple of 3
                                // then gives 2799.
                                shotSize = svr.Info.DimsXY;
                                // stitched image dimensions from the tile grid minus the overlaps
                                stchSize = new SizeDepth(
                                    (shotSize.Width * sri.ColCount) - sri.OverlapWidth * (sri.ColCount - 1),
                                    (shotSize.Height * sri.RowCount) - sri.OverlapHeight * (sri.RowCount - 1),
                                    shotSize.Bits);
                                // round the stitched dimensions down to a multiple of the tile count
                                stchSize.Width = (stchSize.Width / sri.ColCount) * sri.ColCount;
                                stchSize.Height = (stchSize.Height / sri.RowCount) * sri.RowCount;
                            }
                            // Ends both loops after the first shot that loads, so later shots are
                            // never opened here.
                            row = col = gssh;
                        } catch (Exception ex) {
                            throw new DravoNiaException(
                                StringUtil.With(
                                    "Failed stitching size calculation.  Unable to load shot image {}.", shot0 ?? ""),
                                true, ex);
                        }
                    }
                }
                if (stchSize.IsEmpty)
                    throw new DravoNiaException("Unable to load any shot images.");
                if (nch != 3)
                    throw new DravoNiaException("Expected RGB shot images.");

                // determine how many pixels are allowed
                const long defMax = 4 * 100 * 1000 * 1000; // 400 Mp
                long lim = defMax;
                long maxDimension;
                var maxSetting = Runtime.GetGlobalProp("MaxImageDimension");
                // MaxImageDimension, when it parses to a value in range, replaces the 400 Mp
                // default with its square. For example, 20000 gives 400,000,000.
                if (long.TryParse(maxSetting, out maxDimension) && MathUtil.Between(maxDimension, 1, gssh))
                    lim = maxDimension * maxDimension;
                if (lim < stchSize.AreaInBytes)
                    throw new DravoNiaException(
                        StringUtil.With("The stitched image size is not supported ({0:0,0} > {1:0,0}).",
                            stchSize.SizeInBytes, lim));

                // create FOV
                fov = new Field();
                fov.LoadPath = path;
                fov.ID = Guid.NewGuid();
                fov.Extent = new FourSpace(stchSize.Width, stchSize.Height, 1, 1);
                fov.BasePrecision = stchSize.Bits;
                fov.Name = Path.GetFileNameWithoutExtension(path);
                // add channels
                for (int i = 0; i < nch; ++i)
                    fov.Channels.Add(new Image(
                        fov, false, false, FourCoord.Origin, fov.Extent, FourRes.Default,
                        stchSize.Bits, ImageType.TrueColor));
            } catch (Exception ex) {
                throw new DravoNiaException("Unable to create stitching region FOV.", true, ex);
            }

            // wire-up shot reader to pixel reader
            try {
                // stitch placement assignment
                Point[][,] shotLocs = null;
                // Any mode starting with "AUTO", in any case, runs the native stitcher. Every
                // other mode places shots on the regular overlap grid.
                if (sri.Mode.ToUpper().StartsWith("AUTO")) {
                    int refBind = MathUtil.Clamp(refChannel, nch - 1); // feature channel index in input images (zero-based), "ImageBand" in SRJ
                    // A valid refChannel gives one stitching pass on that channel, and its offsets
                    // are used for all channels. Otherwise there is one pass per channel, each
                    // reading frame refBind + inst.
                    int nInst = CollUtil.CanIndex(refChannel, nch) ? 1 : nch; // if only one, do per-channel stitching
                    shotLocs = new Point[nInst][,]; // stitch instance, then shot index
                    // load in memory
                    var shots = new SVImage[sri.ColCount * sri.RowCount];
                    for (int i = 0; i < shots.Length; ++i)
                        shots[i] = new SVImage(shotSize.Width, shotSize.Height, shotSize.Bits);
                    // stitch separately
                    var sX = new int[shots.Length];
                    var sY = new int[shots.Length];
                    for (int inst = 0; inst < shotLocs.Length; ++inst) {
                        // get in memory
                        int si = 0;
                        for (int col = 0; col < sri.ColCount; ++col) {
                            for (int row = 0; row < sri.RowCount; ++row) {
                                // Shots are filled column by column with the row in the inner
                                // loop. The stitcher's sX/sY results are read back in that same
                                // order.
                                shot0 = pp.GetFullPath(col, row);
                                if (shot0 == null || !File.Exists(shot0)) {
                                    FileUtil.ThrowIfTooLong(shot0);
                                    // A missing shot becomes a zero-filled tile, so the stitcher
                                    // still receives a complete grid.
                                    shots[si].ConstFill(0);
                                } else
                                    using (var svr = ImagingUtility.Load(shot0)) {
                                        if (!svr.Info.DimsXY.Equals(shotSize) || svr.Info.Channels != nch)
                                            throw new DravoNiaException(
                                                "Automatic stitching requires that all shot images share exact dimensions.",
                                                true);
                                        shots[si].SetData(svr.GetFrame(0, 0, refBind + inst));
                                    }
                                ++si;
                            }
                        }
                        if (!AlgInterface_m.SVCellAlgInterfaceWrapper.AutoImageStitching(shots,
                            sri.ColCount, sri.RowCount, sri.OverlapWidth, sri.OverlapHeight, sX, sY))
                            throw new DravoNiaException("Error during automatic stitching.", true);
                        shotLocs[inst] = new Point[sri.ColCount, sri.RowCount];
                        si = 0;
                        for (int col = 0; col < sri.ColCount; ++col)
                            for (int row = 0; row < sri.RowCount; ++row)
                                shotLocs[inst][col, row] = new Point(sX[si], sY[si++]);
                    }
                    for (int i = 0; i < shots.Length; ++i) {
                        shots[i].Deallocate();
                        shots[i].Dispose();
                    }
                } else {
                    // single instance using hints
                    shotLocs = new Point[1][,];
                    shotLocs[0] = new Point[sri.ColCount, sri.RowCount];
                    for (int col = 0; col < sri.ColCount; ++col)
                        for (int row = 0; row < sri.RowCount; ++row)
                            shotLocs[0][col, row] = new Point(col * (shotSize.Width - sri.OverlapWidth),
                                row * (shotSize.Height - sri.OverlapHeight));
                }

                // apply file paths and offsets
                StitchingReader psr = new StitchingReader(
                    new ImageMetaData(stchSize.Width, stchSize.Height, 1, 1, nch, stchSize.Bits),
                    new ShotProvider(sri, pp, shotLocs, shotSize.Width, shotSize.Height, stchSize.Width, stchSize.Height));
                Color bkgd = sri.Background;
                // A background is applied only when the color is set and is not pure black.
                if (!bkgd.IsEmpty && bkgd.R + bkgd.G + bkgd.B > 0)
                    psr.Background = new int[] { bkgd.R, bkgd.G, bkgd.B };

                // set close, take ownership of reader, and wire-up fill
                for (int ch = 0; ch < nch; ++ch) {
                    var img = fov.Channels[ch];
                    img.TransientTags["stitching reader"] = psr;
                    // Every channel shares the one reader and pulls its own band ch from it.
                    img.Fill(psr, ch, delayLoading, null as IJobController);
                }
            } catch (Exception ex) {
                throw new DravoNiaException("Failed image stitching.", true, ex);
            }

            return fov;
        }
    }
}
