/*
 * View model that picks compatible stitched fields of view, orders them on a column-by-row grid,
 * and builds one composite field whose tiles are the inputs' tiles offset by grid position. Init
 * filters the candidates and chooses a template that all kept inputs must match. The user then
 * reorders inputs through Cursor, MoveUp, MoveDown and Remove, and sets Cols, Rows, Overlap and
 * ResultName. Any property change whose name does not start with "Result" recomputes the Result
 * dimensions, which Apply uses to size the composite and its tile arrays before importing it as a
 * new field list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DravoNia.Imaging.Codecs;
using DravoNia.Imaging.Readers;
using DravoNia.Utility;
using DravoNia.Imaging;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;

using DravoNia.Modeling;

using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVInterface.Stitching
{
    public class StitchingComposerModel : ViewModelBase
    {
        #region Backing Fields
        /// <summary>
        /// Ordered inputs: list position i sits at row i / Cols, column i % Cols in the result.
        /// </summary>
        List<Field> inputs;
        /// <summary>
        /// Selected input index, or -1 for none.
        /// </summary>
        int cursor;
        Size grid;
        int overlap;
        string resultName;
        #endregion
        #region Input Properties
        public bool CanApply { get { return inputs.Count > 1; } }

        /// <summary>
        /// Pairs the first channel's reader BaseName with the field name when the two differ. This
        /// relies on every input having a StitchingReader, which Init's filtering ensures.
        /// </summary>
        public string[] Names
        {
            get
            {
                string[] names = new string[inputs.Count];
                for (int i = 0; i < names.Length; i++)
                {
                    Field fov = inputs[i];
                    string baseName = GetReader(fov).BaseName;
                    if (String.IsNullOrEmpty(baseName) || baseName == fov.Name)
                        names[i] = fov.Name;
                    else names[i] = StringUtil.With("{} / {}", baseName, fov.Name);
                }
                return names;
            }
        }
        #endregion
        #region Output Properties
        /// <summary>
        /// Clamped to the range -1 to inputs.Count-1, so an empty list forces -1, and Init's Cursor
        /// = 0 becomes -1 when nothing survived filtering.
        /// </summary>
        public int Cursor { get { return cursor; } set { cursor = MathUtil.Clamp(value, -1, inputs.Count - 1); OnPropertyChanged("Cursor"); } }
        /// <summary>
        /// Both go through SetGrid, which clamps negative values to 0.
        /// </summary>
        public int Cols { get { return grid.Width; } set { SetGrid(value, Rows); } }
        public int Rows { get { return grid.Height; } set { SetGrid(Cols, value); } }
        //Overlap uses Fov-baseGrid array units.
        public int Overlap { get { return overlap; } set { overlap = value; OnPropertyChanged("Overlap"); } }

        /// <summary>
        /// A null name is stored as an empty string.
        /// </summary>
        public string ResultName { get { return resultName; } set { resultName = value ?? ""; OnPropertyChanged("ResultName"); } }
        #endregion
        #region Derived Result Properties
        /// <summary>
        /// Set only by UpdateResultDims; they stay 0 until the first non-Result property change
        /// after construction.
        /// </summary>
        public int ResultWidth { get; private set; }
        public int ResultHeight { get; private set; }
        public int ResultDepth { get; private set; }
        public int ResultSpan { get; private set; }
        public int ResultChannels { get; private set; }
        #endregion
        /// <summary>
        /// Clear runs before the handler is attached, so its property changes do not call
        /// UpdateResultDims and the Result values start at 0. The handler skips names starting with
        /// "Result" because UpdateResultDims raises those itself; without the check, each update
        /// would trigger itself again.
        /// </summary>
        public StitchingComposerModel()
        {
            cursor = -1;
            Clear();
            this.PropertyChanged +=
                delegate(object s, PropertyChangedEventArgs e)
                {
                    if (!e.PropertyName.StartsWith("Result"))
                        UpdateResultDims();
                };
        }

        /// <summary>
        /// Each assignment raises PropertyChanged, so after construction every Clear recomputes the
        /// Result dimensions, ending at all zeros because inputs is empty.
        /// </summary>
        public void Clear()
        {
            inputs = new List<Field>();
            UpdateNames();
            Cursor = -1;
            SetGrid(0, 0);
            Overlap = 0;
            ResultName = "";
        }
        //auto prelim dims
        public void AddCandidate(IEnumerable<Field> candidates) 
        {
            // Init's Clear assigns a new list to inputs, so this enumerable still walks the old
            // list object and is not disturbed.
            inputs.AddRange(candidates);
            Init(inputs.AsEnumerable());
        }
        /// <summary>
        /// Runs in three passes. First, it keeps fields that have channels, where every channel
        /// uses a StitchingReader with channel 0's pane grid, matches BaseGrid in size and is
        /// 8-bit; fields shown in a RecognitionFrame are also noted as raster inputs. Second, it
        /// picks a template in this priority: selected and in the active frame, in the active
        /// frame, selected and raster, raster, selected, then any valid field. Third, it keeps only
        /// fields matching the template's BaseGrid, channel names and reader grid.
        /// </summary>
        public void Init(IEnumerable<Field> candidates)
        {            
            Clear();

            //1st order: filter against invalid inputs
            List<Field> validInputs = new List<Field>();
            List<Field> rasterInputs = new List<Field>();
            foreach (Field fov in candidates)
            {
                if (fov.Channels.Count == 0)
                    continue;
                StitchingReader fov0reader = GetReader(fov);
                bool matches = fov0reader != null;
                if (matches)
                    foreach (Image chan in fov.Channels)
                        matches &= GetReader(chan) != null && GetReader(chan).Grid == fov0reader.Grid
                                && chan.Size == fov.BaseGrid
                                && chan.Precision == 8;
                if (matches)
                {
                    validInputs.Add(fov);
                    if (MainGUI.ViewManager.Instance.GetTopView<RecognitionFrame>(fov) != null)
                        rasterInputs.Add(fov);
                }
            }

            //2nd order: sort against primacy
            RecognitionFrame frame = (MainGUI.MainForm.Instance.ActiveRecognitionFrame);
            List<Field> inActiveFrame = frame == null || frame.FList == null ? new List<Field>() : validInputs.Intersect(frame.FList.Fields).ToList();
            List<Field> selectedInputs = validInputs.Intersect(MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetSelected<Field>()).ToList();
            Field template = inActiveFrame.Intersect(selectedInputs).FirstOrDefault()
                ?? inActiveFrame.FirstOrDefault()
                ?? rasterInputs.Intersect(selectedInputs).FirstOrDefault()
                ?? rasterInputs.FirstOrDefault()
                ?? selectedInputs.FirstOrDefault()
                ?? validInputs.FirstOrDefault();

            //3rd order: make definite which fovs can actually be stitched
            inputs = validInputs
                .Where(f=>f.BaseGrid == template.BaseGrid)
                .Where(f=>ArrayUtil.ContentsAreSame(f.ChannelNames, template.ChannelNames))
                .Where(f=>GetReader(f).Grid == GetReader(template).Grid)
                .ToList();

            // Fewer than two inputs only shows a message; the state is still set up, and CanApply
            // stays false.
            if (inputs.Count < 2)
                MainForm.Info("Compositing requires two or more images with matching size and channels, and all channels stitched and 8-bit");

            //Update dims
            UpdateNames();
            Cursor = 0;
            // The default layout is one row holding every input, using the template reader's
            // overlap floored at 0, or 0 when there is no template.
            SetGrid(inputs.Count, 1);
            Overlap = Math.Max(0, template == null ? 0 : GetReader(template).StitchInfo.Overlap);
        }
        public void InitFromAllFovs()
        {
            Init(MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetObjects<Field>());
        }
        /// <summary>
        /// Lazily yields the fields of every field list in the tree view, list by list; the lists
        /// are fetched when enumeration starts.
        /// </summary>
        public IEnumerable<Field> GetAllFovsIter()
        {
            List<FieldList> flists = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetObjects<FieldList>();
            foreach (FieldList flist in flists)
                foreach (Field fov in flist.Fields)
                    yield return fov;
        }

        #region Helper: Grab FovReader
        /// <summary>
        /// Returns the reader of one channel, channel 0 by default, or null when that channel's
        /// frame set reader is not a StitchingReader. Channels[chan] must exist, which is why Init
        /// skips fields without channels before calling it.
        /// </summary>
        private static StitchingReader GetReader(Field fov, int chan = 0)
        {
            return GetReader(fov.Channels[chan]);
        }
        private static StitchingReader GetReader(Image chan)
        {
            return chan.FrameSet.Reader as StitchingReader;
        }
        #endregion
        #region Input Flow Control
        public void MoveUp()
        {
            Swap(cursor, cursor - 1);
        }
        public void MoveDown()
        {
            Swap(cursor, cursor + 1);
        }
        /// <summary>
        /// Equal or out-of-range indices are ignored, so MoveUp at 0 and MoveDown at the last item
        /// do nothing. After the swap, the cursor follows the item it was on.
        /// </summary>
        private void Swap(int index1, int index2)
        {
            if (index1 == index2 || index1 < 0 || index2 < 0 || index1 >= inputs.Count || index2 >= inputs.Count)
                return;
            Field swap = inputs[index1];
            inputs[index1] = inputs[index2];
            inputs[index2] = swap;
            UpdateNames();
            if (Cursor == index1)
                Cursor = index2;
            else if (Cursor == index2)
                Cursor = index1;
        }
        /// <summary>
        /// Removes the selected input. If it was the last one, the cursor moves to the new last
        /// item, or to -1 when the list is now empty.
        /// </summary>
        public void Remove()
        {
            if (Cursor < 0 || Cursor >= inputs.Count)
                return;
            inputs.RemoveAt(Cursor);
            UpdateNames();
            if (Cursor >= inputs.Count)
                Cursor = inputs.Count - 1;
        }
        #endregion
        /// <summary>
        /// Negative sizes become 0. Only changed dimensions raise events, and those events are what
        /// recompute the Result values.
        /// </summary>
        public void SetGrid(int cols, int rows)
        {
            Size oldGrid = grid;
            grid = new Size(Math.Max(0, cols), Math.Max(0, rows));
            if (grid == oldGrid) return;
            if (grid.Width != oldGrid.Width)
                OnPropertyChanged("Cols");
            if (grid.Height != oldGrid.Height)
                OnPropertyChanged("Rows");
        }
        /// <summary>
        /// Raising "Names" also triggers UpdateResultDims through the constructor's handler.
        /// </summary>
        private void UpdateNames()
        {
            OnPropertyChanged("Names");
        }
        /// <summary>
        /// Width and height use the first input's BaseGrid: cols * (width - overlap) + overlap,
        /// floored at 0. For example, 3 columns of width 512 with overlap 32 give 3 * 480 + 32 =
        /// 1472. Depth and span take the largest value among all inputs, and the channel count
        /// comes from the first input.
        /// </summary>
        private void UpdateResultDims()
        {
            if (inputs.Count == 0)
            {
                ResultWidth = 0;
                ResultHeight = 0;
                ResultDepth = 0;
                ResultSpan = 0;
                ResultChannels = 0;
            }
            else
            {
                ResultWidth = Math.Max(0, (grid.Width * (inputs[0].BaseGrid.Width - overlap)) + overlap);
                ResultHeight = Math.Max(0, (grid.Height * (inputs[0].BaseGrid.Height - overlap)) + overlap);
                int depth = 0;
                int span = 0;
                foreach (Field fov in inputs)
                {
                    depth = Math.Max(depth, fov.BaseDepth);
                    span = Math.Max(span, fov.BaseSpan);
                }
                ResultDepth = depth;
                ResultSpan = span;
                ResultChannels = inputs[0].Channels.Count;
            }
            OnPropertyChanged("ResultWidth");
            OnPropertyChanged("ResultHeight");
            OnPropertyChanged("ResultDepth");
            OnPropertyChanged("ResultSpan");
            OnPropertyChanged("ResultChannels");
        }

        /// <summary>
        /// Builds 5-D arrays indexed [depth, span, channel, paneX, paneY] holding tile paths and
        /// offsets for the whole grid. Each input contributes its own pane grid starting at (col *
        /// itemPanesX, row * itemPanesY). Inputs fill grid cells in row-major order, so with 3
        /// columns input 4 goes to row 1, column 1, and cells past the last input are left null.
        /// Any exception is rethrown wrapped in a DravoNiaException.
        /// </summary>
        public void Apply()
        {
            if (!CanApply) return;
            try
            {
                StitchingReader rtem = GetReader(inputs.First());
                // Pane counts per input come from the first input; Init kept only inputs with the
                // same reader grid.
                int itemPanesX = rtem.Grid.Width;
                int itemPanesY = rtem.Grid.Height;
                int panesX = Cols*itemPanesX;
                int panesY = Rows*itemPanesY;
                //for now, every layer has to combine into a single layer. guess we just drop everything else.
                string[, , , , ] paths = new string[ResultDepth, ResultSpan, ResultChannels, panesX, panesY];
                Point[, , , , ] offsets = new Point[ResultDepth, ResultSpan, ResultChannels, panesX, panesY];

                int z,t,i,x,y,col,row;
                for (col = 0; col < Cols; col++)
                {
                    for (row = 0; row < Rows; row++)
                    {
                        for (i = 0; i < ResultChannels; i++)
                        {
                            int index = row * Cols + col;//required element for result output. if we run out, break out early.
                            if (index >= inputs.Count) break;
                            rtem = GetReader(inputs[index], i);
                            int x0 = col * itemPanesX;
                            int y0 = row * itemPanesY;
                            // Origin of this input in the result: each column or row step advances
                            // by the reader's image width or height minus Overlap.
                            Point panePoint = new Point(col*(rtem.Info.Width-Overlap),row*(rtem.Info.Height-Overlap));
                            for (t = 0; t < ResultSpan; t++)
                                for (z = 0; z < ResultDepth; z++)
                                    for (x = 0; x < itemPanesX; x++)
                                        for (y = 0; y < itemPanesY; y++)
                                        {
                                            paths[z, t, i, x0+x, y0+y] = rtem.GetPath(z, t, i, x, y, false);
                                            // Each tile offset is the input's origin plus the
                                            // tile's offset within its own stitch.
                                            offsets[z, t, i, x0+x, y0+y] = DrawUtil.Add(panePoint, rtem.StitchInfo.GetOffset(z, t, i, x, y));
                                        }
                        }
                    }
                }

                // The composite reader presents the collected tiles as one 8-bit image of the
                // Result dimensions. Shot width and height come from the last reader used in the
                // loop.
                rtem = new StitchingReader(new ImageMetaData(ResultWidth, ResultHeight, ResultDepth, ResultSpan, ResultChannels, 8),
                    new SimpleShotInfo(offsets, paths, null, Overlap, rtem.StitchInfo.ShotWidth, rtem.StitchInfo.ShotHeight, ResultWidth, ResultHeight));

                Field composite = new Field();
                composite.ID = Guid.NewGuid();
                FourSpace dims = new FourSpace(ResultWidth, ResultHeight, ResultDepth, ResultSpan);
                string[] cnames = inputs.First().ChannelNames;
                
                for (i = 0; i < ResultChannels; i++)
                {
                    // Each channel takes the first input's channel name and is filled from the
                    // matching channel of the composite reader.
                    Image chan = new Image(composite, false, false, FourCoord.Origin, dims, FourRes.Default, 8, ImageType.FovDerived) { Name = cnames[i] };
                    chan.Fill(rtem, i, true, null);
                    composite.Channels.Add(chan);
                }
                composite.UpdateDims();
                FieldList flist = new FieldList(composite);
                ObjectManager.Instance.AssignName(flist, this.ResultName);
                ((TransientModelManager)ObjectManager.Instance).Import(flist);
                ResultName = flist.Name; // This resulting name can change and requires updating.
            }
            catch (Exception e)
            {
                throw new DravoNiaException("Failed stitching.", true, e);
            }
        }
    }
}
