/*
 * Holds an ordered collection of Field objects and runs bulk operations over it: adding, removing,
 * sorting, cloning, cropping and trimming. It also derives figures for the whole set from
 * per-field values, such as the largest depth, span, precision and grid size. Methods that change
 * membership raise ListChanged, and the Sort overloads raise ListOrderChanged, both through
 * OnPropertyChanged. Methods that only change the fields themselves raise nothing. The backing
 * list is handed out by reference through Fields and IModelCollection.Collection, so edits made
 * through those bypass every notification here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Modeling;
using DravoNia.Utility;
using System.Drawing;
using System.Diagnostics;
using DravoNia.Imaging;
using DravoNia.Imaging.History;
using DravoNia.Imaging.Readers;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Representation of a list of FOVs.
    /// The reason for FOVList and not specifically List<FOV>
    /// is to better the readability of code referring to the collection of FOVs,
    /// as well as to keep as much FOV functionality in this class, rather than Study context.
    /// </summary>
    [Model(Name = "FOV List")]
    public class FieldList : ModelBase, IModelCollection
    {
        #region Static States
        /// <summary>
        /// Property-change name raised by both Sort overloads after they rewrite the list in place.
        /// </summary>
        public const string ListOrderChanged = "Fields ordering";
        /// <summary>
        /// Property-change name raised by Add, Remove and Clear; Remove and Clear raise it only
        /// when the list actually changed.
        /// </summary>
        public const string ListChanged = "Fields changed";

        /// <summary>
        /// Reference value for IsEmptyFieldList: a list holding exactly one default-constructed
        /// Field, not a list with zero fields.
        /// </summary>
        private static readonly FieldList Empty = FieldList.GetEmptyFieldList();
        #endregion

        #region Internal states

        /// <summary>
        /// Backing list, returned as-is by the Fields getter and IModelCollection.Collection, so
        /// callers share this instance.
        /// </summary>
        protected List<Field> fovs;
        #endregion

        public ILoadInfo LoadInfo { get; set; }

        #region Public accessors

        [ModelRelation(OneToMany = typeof(Field))]
        public List<Field> Fields
        {
            [DebuggerStepThrough]
            get { return fovs; }
            [DebuggerStepThrough]
            set
            {
                // Reference comparison only: assigning a different list with equal contents still
                // raises the attribute change, with the old list as the previous value.
                if (value != fovs)
                {
                    object prev = fovs;
                    fovs = value;
                    OnAttributeChanged("Fields", prev, value);
                }
            }
        }

        #endregion

        #region Constructors

        public FieldList()
        {
            fovs = new List<Field>();
        }

        public FieldList(string name)
        {
            fovs = new List<Field>();
            this.name = name ?? "";
        }

        public FieldList(Field fov)
        {
            fovs = new List<Field>();
            fovs.Add(fov);
        }

        /// <summary>
        /// Copies the given items into a new List, so later changes to the caller's list do not
        /// reach this one.
        /// </summary>
        public FieldList(IList<Field> fovs)
        {
            this.fovs = new List<Field>(fovs);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fields whose LoadPath is null are skipped, so the array can be shorter than the field
        /// count.
        /// </summary>
        private string[] getAllFieldPaths()
        {
            List<string> fovLoadPaths = new List<string>();
            foreach (Field fov in fovs)
            {
                string currFovPath = fov.LoadPath;
                if (currFovPath != null)
                    fovLoadPaths.Add(currFovPath);
            }

            return fovLoadPaths.ToArray();
        }

        public void ForEach(Action<Field> action)
        {
            foreach (Field fov in fovs)
                action(fov);
        }

        public void Add(Field field)
        {
            Add(field, false);
        }

        /// <summary>
        /// Duplicates are detected with List.Contains, which uses the Field's equality. ListChanged
        /// is raised even when a duplicate is rejected and nothing was added.
        /// </summary>
        public void Add(Field field, bool allowDuplicates)
        {
            if (fovs.Contains(field) == false || allowDuplicates)
                fovs.Add(field);

            OnPropertyChanged(FieldList.ListChanged);
        }

        public void Add(FieldList fieldList)
        {
            Add(fieldList, false);
        }

        /// <summary>
        /// Each field goes through Add(Field, bool), which raises ListChanged itself, so merging N
        /// fields raises it N + 1 times.
        /// </summary>
        public void Add(FieldList fieldList, bool allowDuplicates)
        {
            foreach (Field field in fieldList.Fields)
                Add(field, allowDuplicates);
            
            OnPropertyChanged(FieldList.ListChanged);
        }

        // Return whether at least one was removed
        public bool Remove(params Field[] fields)
        {
            bool anyRemoved = false;
            // Uses |= rather than || so every field is still tried after one succeeds; List.Remove
            // drops only the first occurrence of each.
            foreach (Field field in fields)
                anyRemoved |= fovs.Remove(field);

            if (anyRemoved)
                OnPropertyChanged(FieldList.ListChanged);

            return anyRemoved;
        }

        // Return whether clear took action
        public bool Clear()
        {
            // An empty list returns false and raises no notification.
            if (fovs.Count > 0)
            {
                fovs.Clear();
                OnPropertyChanged(FieldList.ListChanged);
                return true;
            }
            return false;
        }

        public bool Contains(Field field)
        {
            return fovs.Contains(field);
        }

        /// <summary>
        /// Each field is cloned with the same flags; the new list has no owner and, unlike Crop, is
        /// not imported anywhere.
        /// </summary>
        public FieldList Clone(bool includeTags, bool includeObjs, bool includeTracks)
        {
            var clonedFovs = new List<Field>(this.Fields.Count);
            foreach (Field fov in this.Fields)
                clonedFovs.Add(fov.Clone(includeTags, includeObjs, includeTracks));

            return new FieldList(clonedFovs);
        }

        /// <summary>
        /// Crops every field to the range; with copyHistory each source field's ActionHistory
        /// entries are appended to its cropped copy.
        /// </summary>
        public FieldList Crop(ZTRange range, bool copyObjects = true, bool copyHistory = false)
        {
            var croppedFovs = new List<Field>(this.Fields.Count);
            foreach (Field fov in this.Fields)
            {
                Field croppedFov = fov.Crop(range, copyObjects);
                if (copyHistory)
                {
                    CollUtil.AddRange(croppedFov.ActionHistory, fov.ActionHistory);
                }
                croppedFovs.Add(croppedFov);
            }

            FieldList croppedList = new FieldList(croppedFovs);
            // Only a list with an owner has its cropped result imported into that owner; otherwise
            // the caller receives a detached list.
            if (this.Owner != null)
                this.Owner.Import(croppedList);

            return croppedList;
        }

        /// <summary>
        /// Ascending sort using the Name|Id flags followed by ModelType as the comparison order
        /// given to ModelComparer.
        /// </summary>
        public int[] Sort()
        {
            return Sort(true,
                ModelComparison.Name | ModelComparison.Id, ModelComparison.ModelType);
        }

        public int[] Sort(IComparer<IModel> comparer)
        {
            IModel[] fovs = new IModel[this.fovs.Count];
            for (int i = 0; i < fovs.Length; i++)
                fovs[i] = this.fovs[i];

            int[] indexes = ArrayUtil.GetIndexes(fovs.Length);
            // Array.Sort permutes indexes together with the keys, so indexes[i] is the old
            // position of the field now at i. Names [C, A, B] become [A, B, C] with indexes [1, 2,
            // 0].
            Array.Sort(fovs, indexes, comparer);
            for (int i = 0; i < fovs.Length; i++)
                this.fovs[i] = (Field)fovs[i];

            OnPropertyChanged(ListOrderChanged);
            return indexes;
        }

        public int[] Sort(bool ascending, params ModelComparison[] order)
        {
            IModel[] fovs = new IModel[this.fovs.Count];
            for (int i = 0; i < fovs.Length; i++)
                fovs[i] = this.fovs[i];

            int[] indexes = ArrayUtil.GetIndexes(fovs.Length);
            Array.Sort(fovs, indexes, new ModelComparer(order));
            // Reversing both arrays keeps them paired: [A, B, C] with [1, 2, 0] becomes [C, B, A]
            // with [0, 2, 1].
            if (ascending == false)
            {
                Array.Reverse(fovs);
                Array.Reverse(indexes);
            }

            for (int i = 0; i < fovs.Length; i++)
                this.fovs[i] = (Field)fovs[i];

            OnPropertyChanged(ListOrderChanged);
            return indexes;
        }

        /// <summary>
        /// Applies the frame deletion to each field in turn with the same controller; no list
        /// notification follows.
        /// </summary>
        public void DeleteFrames(ZTRange trimRange, IJobController controller)
        {
            foreach (var f in Fields)
                f.DeleteFrames(trimRange, controller);
        }

        public void TrimTo(ZTRange keepRange, IJobController controller)
        {
            foreach (var f in Fields)
                f.TrimTo(keepRange, controller);
        }
        #endregion

        /// <summary>
        /// Largest BaseDepth among the fields, 0 when there are none: depths 3 and 5 give 5.
        /// BaseSpan and BasePrecision below work the same way.
        /// </summary>
        public int BaseDepth
        {
            get
            {
                if (fovs == null || fovs.Count == 0)
                    return 0;

                int maxZ = 0;
                for (int i = 0; i < fovs.Count; i++)
                    maxZ = Math.Max(maxZ, fovs[i].BaseDepth);
                return maxZ;
            }
        }

        public int BaseSpan
        {
            get
            {
                if (fovs == null || fovs.Count == 0)
                    return 0;

                int maxT = 0;
                for (int i = 0; i < fovs.Count; i++)
                    maxT = Math.Max(maxT, fovs[i].BaseSpan);
                return maxT;
            }
        }

        public int BasePrecision
        {
            get
            {
                if (fovs == null || fovs.Count == 0)
                    return 0;

                int maxPrec = 0;
                for (int i = 0; i < fovs.Count; i++)
                    maxPrec = Math.Max(maxPrec, fovs[i].BasePrecision);
                return maxPrec;
            }
        }

        /// <summary>
        /// Width and height are maximised independently, so grids 100x50 and 80x60 give 100x60, a
        /// size no single field may have.
        /// </summary>
        public Size BaseGrid
        {
            get
            {
                if (fovs == null || fovs.Count == 0)
                    return Size.Empty;

                int maxWidth = 0;
                int maxHeight = 0;
                
                for (int i = 0; i < fovs.Count; i++)
                {
                    maxWidth = Math.Max(maxWidth, fovs[i].BaseGrid.Width);
                    maxHeight = Math.Max(maxHeight, fovs[i].BaseGrid.Height);
                }

                return new Size(maxWidth, maxHeight);
            }
        }

        public string[] LoadPaths
        {
            get
            {
                // Find out if all the images are placed within a specific folder
                if (Tags.Contains("Uri"))
                {
                    // When a "Uri" tag exists its value alone is returned, cast with as, so a
                    // non-string tag yields an array holding null.
                    string commonPath = Tags["Uri"] as string;

                    return new string[] { commonPath };
                }

                return getAllFieldPaths();
            }
        }

        /// <summary>
        /// Compares the derived values and the field count against Empty, so only a list of exactly
        /// one field whose base values match a default Field qualifies. An empty list has count 0
        /// and does not match.
        /// </summary>
        public static bool IsEmptyFieldList(FieldList list)
        {
            return list.BaseDepth == FieldList.Empty.BaseDepth &&
                list.BaseGrid == FieldList.Empty.BaseGrid &&
                list.BasePrecision == FieldList.Empty.BasePrecision &&
                list.BaseSpan == FieldList.Empty.BaseSpan &&
                list.Fields.Count == FieldList.Empty.Fields.Count;
        }

        public static FieldList GetEmptyFieldList()
        {
            return new FieldList(new Field());
        }

        public bool HasChannels
        {
            // Any returns false for an empty list; HasMasks, HasObjects and HasFieldMeasurements
            // below follow the same pattern.
            get { return fovs.Any(f => f.Channels.Count > 0); }
        }

        public bool HasMasks
        {
            get { return fovs.Any(f => f.Masks.Count > 0); }
        }

        public bool HasObjects
        {
            get { return fovs.Any(f => f.Objects.Count > 0); }
        }
        
        public bool HasFieldMeasurements
        {
            get { return fovs.Any(f => f.HasFieldMeasurements); }
        }

        /// <summary>
        /// Exposes the live backing list, not a copy.
        /// </summary>
        IList IModelCollection.Collection
        {
            get { return (IList)fovs; }
        }
    }
}
