/*
 * Stores field-of-view import/export settings as nested Hashtables: the top table maps integer
 * channel indices, plus the string key "RecipeGlobal", to per-channel tables, which map integer
 * mask indices to per-mask tables keyed by FovIOParam. The indexers walk this nesting and build it
 * lazily. The channel and mask editing methods renumber integer keys by shifting entries, and the
 * path methods keep a common RootPath at mask level and under RecipeGlobal. Cloning copies three
 * table levels and clones ICloneable leaf values. FovImportRecipe mirrors every global parameter
 * write into static defaults, so later instances start from the last values set for its four
 * configurator keys.
 */
using System;
using System.CodeDom.Compiler;

using System.Collections;

using DravoNia.Recipe;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace ValbeVio.SVInterface.Recipes
{
    /// <summary>
    /// A new instance holds an empty table under channel 0, because the constructor goes through
    /// the ChannelsTable setter. GetChannelIndices therefore returns [0] rather than an empty array
    /// until channel 0 is deleted.
    /// </summary>
    [Serializable]
    [Model(Name = "Fov IO Procedure")]
    public class FovIORecipe :  RecipeBase,IRecipe ,ICloneable
    {
        /// <summary>
        /// Integer keys are channel indices; negative ones are skipped by the root-path and
        /// UpdateAll loops. The "RecipeGlobal" key holds the recipe-wide parameter table.
        /// </summary>
        protected Hashtable channelsTable;
        protected string annotation;

        #region Properties
        public override bool CreatesObjects
        {
            get { return false; }
        }

        /// <summary>
        /// Fixed values; the setters discard whatever is assigned.
        /// </summary>
        public override System.Collections.IList UserParametizedOp { get { return null; } set { } }
        public override bool FloatUpParams { get { return false; } set { } }
        public override string ApplicationName { get { return string.Empty; } set { } }

        public override string CustomAnnotation 
        {
            get 
            {
                if (annotation == null) { return string.Empty; }
                else { return annotation; }
            }
            set { annotation = value; }
        } 

        /// <summary>
        /// The getter creates an empty table on first access. The setter replaces null with a new
        /// table, and if the result has no keys it seeds channel 0 with an empty mask table, so
        /// assigning an empty table yields one channel rather than none.
        /// </summary>
        public Hashtable ChannelsTable
        {
            get
            {
                if (channelsTable == null)
                {
                    channelsTable = new Hashtable();
                }
                return channelsTable;
            }
            set
            {
                if (value != null)
                {
                    channelsTable = value;
                }
                else
                {
                    channelsTable = new Hashtable();
                }
                if (channelsTable.Keys.Count == 0)
                {
                    channelsTable[0] = new Hashtable();
                }
            }
        }

        /// <summary>
        /// Recipe-wide parameters live in the table under "RecipeGlobal". Reading before any write
        /// returns null, and the first write creates that table. The indexer is virtual so
        /// FovImportRecipe can mirror writes into its defaults.
        /// </summary>
        public virtual object this[FovIOParam param]
        {
            get
            {
                Hashtable gParams = ChannelsTable["RecipeGlobal"] as Hashtable;
                if (gParams == null) { return null; }
                return gParams[param];
            }
            set
            {
                if (ChannelsTable["RecipeGlobal"] == null) { ChannelsTable["RecipeGlobal"] = new Hashtable(); }
                ((Hashtable)ChannelsTable["RecipeGlobal"])[param] = value;
            }
        }

        /// <summary>
        /// Returns one mask's parameter table, or null when the channel is missing or the mask
        /// entry is not a Hashtable; the getter never creates anything. The setter creates a
        /// missing channel table without renumbering, so this[4, 2] = t on a recipe holding only
        /// channel 0 adds channel 4 alongside it.
        /// </summary>
        public Hashtable this[int channelIndex, int maskIndex]
        {
            get
            {
                Hashtable chanTable = ChannelsTable[channelIndex] as Hashtable;
                if (chanTable == null || !(chanTable[maskIndex] is Hashtable)) {
                    return null;
                }
                return chanTable[maskIndex] as Hashtable;
            }
            set
            {
                Hashtable chanTable = channelsTable[channelIndex] as Hashtable;
                if (chanTable == null)
                {
                    chanTable = new Hashtable();
                    channelsTable[channelIndex] = chanTable;
                }
                chanTable[maskIndex] = value;
            }
        }

        /// <summary>
        /// Reads return null if any level is missing. Writes first create the mask table, and with
        /// it the channel table, through the two-index setter.
        /// </summary>
        public object this[int channelIndex, int maskIndex, FovIOParam param]
        {
            get
            {
                Hashtable cParams = this[channelIndex, maskIndex];
                if (cParams == null) { return null; }
                return cParams[param];
            }
            set
            {
                if (this[channelIndex, maskIndex] == null) { this[channelIndex, maskIndex] = new Hashtable(); }
                this[channelIndex, maskIndex][param] = value;
            }
        }

        public override bool IsParameterized
        {
            get { return false; }//all parameters are set here in API..not through UI. 
        }
        #endregion

        public FovIORecipe() : base()
        {                      
            ChannelsTable = new Hashtable();
        }

        #region Utility
        /// <summary>
        /// Collects only Int32 keys, so the "RecipeGlobal" entry is excluded, and returns them
        /// sorted ascending with negative indices first.
        /// </summary>
        public int[] GetChannelIndices()
        {
            ArrayList chans = new ArrayList();
            foreach (object key in channelsTable.Keys)
            {
                if (key is Int32) { chans.Add(key); }
            }
            int[] ch = new int[chans.Count];
            chans.CopyTo(ch);
            Array.Sort(ch);
            return ch;
        }

        /// <summary>
        /// Same as GetChannelIndices but for one channel's mask keys; an unknown channel or a
        /// non-table entry yields an empty array.
        /// </summary>
        public int[] GetMaskIndices(int channelIndex)
        {
            Hashtable chanTable = channelsTable[channelIndex] as Hashtable;
            if (chanTable == null) { return new int[0]; }
            ArrayList indices = new ArrayList();
            foreach (object key in chanTable.Keys)
            {
                if (key is Int32) { indices.Add(key); }
            }
            int[] ma = new int[indices.Count];
            indices.CopyTo(ma);
            Array.Sort(ma);
            return ma;
        }

        /// <summary>
        /// Shifts every channel at or above insertIndex up by one, walking from the highest index
        /// down so no entry is overwritten before it is copied, then puts an empty table at
        /// insertIndex. Example: channels [0,1,2], insert 1: 2→3, 1→2, new table at 1, giving
        /// [0,1,2,3]. A negative index or one above the current highest returns false, so this
        /// cannot append past the end. Negative channel keys are never shifted.
        /// </summary>
        public bool InsertChannel(int insertIndex)
        {
            int[] ch = GetChannelIndices();
            if (insertIndex < 0 || insertIndex > ch[ch.Length - 1]) { return false; }
            for (int i = ch.Length - 1; i >= 0; i--)
            {
                if (ch[i] >= insertIndex) { channelsTable[ch[i] + 1] = channelsTable[ch[i]]; }
            }
            channelsTable[insertIndex] = new Hashtable();
            return true;
        }

        /// <summary>
        /// Negative indices are removed outright with no renumbering. Otherwise each channel at or
        /// above channelIndex takes the value of the next higher sorted index, and the highest key
        /// is removed. Example: [0,1,2,3], delete 1: 1←2, 2←3, remove 3, leaving [0,1,2]. Returns
        /// false when there are no channels or the index is above the highest.
        /// </summary>
        public bool DeleteChannel(int channelIndex)
        {
            if (channelIndex < 0)
            {
                channelsTable.Remove(channelIndex);
                return true;
            }

            int[] ch = GetChannelIndices();
            if (ch.Length == 0 || channelIndex > ch[ch.Length - 1]) { return false; }
            for (int i = 0; i < ch.Length - 1; i++)
            {
                if (ch[i] >= channelIndex) { channelsTable[ch[i]] = channelsTable[ch[i + 1]]; }
            }
            channelsTable.Remove(ch[ch.Length - 1]);
            return true;
        }

        /// <summary>
        /// Mask counterpart of InsertChannel, with the same upward shift. A missing channel returns
        /// true without changing anything. A channel with no masks accepts any non-negative
        /// insertIndex, so InsertMask(0, 5) on an empty channel creates mask 5.
        /// </summary>
        public bool InsertMask(int channelIndex, int insertIndex)
        {
            Hashtable chanTable = channelsTable[channelIndex] as Hashtable;
            if (chanTable == null) { return true; }
            int[] ma = GetMaskIndices(channelIndex);
            if (insertIndex < 0 || (ma.Length > 0 && insertIndex > ma[ma.Length - 1])) { return false; }
            for (int i = ma.Length - 1; i >= 0; i--)
            {
                if (ma[i] >= insertIndex) { chanTable[ma[i] + 1] = chanTable[ma[i]]; }
            }
            chanTable[insertIndex] = new Hashtable();
            return true;
        }

        /// <summary>
        /// Mask counterpart of DeleteChannel, with the same downward shift. A missing channel
        /// returns true without changes, and a negative maskIndex returns false instead of being
        /// removed.
        /// </summary>
        public bool DeleteMask(int channelIndex, int maskIndex)
        {
            Hashtable chanTable = channelsTable[channelIndex] as Hashtable;
            if (chanTable == null) { return true; }
            if (maskIndex < 0) { return false; }
            int[] ma = GetMaskIndices(channelIndex);
            if (ma.Length == 0 || maskIndex > ma[ma.Length - 1]) { return false; }
            for (int i = 0; i < ma.Length - 1; i++)
            {
                if (ma[i] >= maskIndex) { chanTable[ma[i]] = chanTable[ma[i + 1]]; }
            }
            chanTable.Remove(ma[ma.Length - 1]);
            return true;
        }

        /// <summary>
        /// Appends a PathEx for each path to the mask's UserSpecifiedPaths list, creating the list
        /// and the channel and mask tables if absent. Each path is folded into the mask's RootPath
        /// with FileUtil.GetCommonRoot, starting from the stored root. With updateRoot the new mask
        /// root is also folded into the global RootPath; without it the global root is left as it
        /// was.
        /// </summary>
        public void AddPaths(int channelIndex, int maskIndex, string[] paths, bool updateRoot)
        {
            ArrayList ps = this[channelIndex, maskIndex, FovIOParam.UserSpecifiedPaths] as ArrayList;
            if (ps == null)
            {
                ps = new ArrayList();
                this[channelIndex, maskIndex, FovIOParam.UserSpecifiedPaths] = ps;
            }
            string root = this[channelIndex, maskIndex, FovIOParam.RootPath] as string ?? string.Empty;
            PathEx p;
            foreach (string path in paths)
            {
                p = new PathEx(path);
                ps.Add(p);
                root = FileUtil.GetCommonRoot(root, path);
            }
            this[channelIndex, maskIndex, FovIOParam.RootPath] = root;
            if (!updateRoot) { return; }
            string globalRoot = this[FovIOParam.RootPath] as string ?? string.Empty;
            globalRoot = FileUtil.GetCommonRoot(globalRoot, root);
            this[FovIOParam.RootPath] = globalRoot;
        }

        /// <summary>
        /// Removes each given PathEx from the mask's list by equality, or clears the list when
        /// paths is null. Does nothing if the list does not exist.
        /// </summary>
        public void DeletePaths(int channelIndex, int maskIndex, PathEx[] paths, bool updateRoot)
        {
            ArrayList ps = this[channelIndex, maskIndex, FovIOParam.UserSpecifiedPaths] as ArrayList;
            if (ps == null) { return; }
            if (paths != null)
            {
                foreach (PathEx p in paths)
                {
                    ps.Remove(p);
                }
            }
            else
            {
                ps.Clear();
            }
            if (!updateRoot) { return; }

            // With updateRoot, both roots are rebuilt from scratch instead of narrowed, since
            // removing paths can widen the common root. The mask root comes from the remaining
            // paths' AbsolutePath; the global root comes from each non-negative channel's mask -1
            // root and each of its non-negative mask roots.
            string root = string.Empty;
            foreach (PathEx p in ps)
            {
                root = FileUtil.GetCommonRoot(root, p.AbsolutePath);
            }
            this[channelIndex, maskIndex, FovIOParam.RootPath] = root;

            string globalRoot = string.Empty;
            foreach (int c in GetChannelIndices())
            {
                if (c < 0) { continue; }
                root = (this[c, -1, FovIOParam.RootPath] as string) ?? string.Empty;
                //must not use this[c, -1] for root otherwise the table will be polluted
                globalRoot = FileUtil.GetCommonRoot(globalRoot, root);
                foreach (int m in GetMaskIndices(c))
                {
                    if (m < 0) { continue; }
                    root = (this[c, m, FovIOParam.RootPath] as string) ?? string.Empty;
                    globalRoot = FileUtil.GetCommonRoot(globalRoot, root);
                }
            }
            this[FovIOParam.RootPath] = globalRoot;
        }

        /// <summary>
        /// Pushes the global RootPath into every PathEx stored under each non-negative channel, at
        /// mask -1 and at each non-negative mask, changing those PathEx objects in place. It
        /// recomputes no root, so it reflects whatever AddPaths or DeletePaths last stored
        /// globally.
        /// </summary>
        public void UpdateAll()
        {
            string root = (this[FovIOParam.RootPath] as string) ?? string.Empty;
            ArrayList ps = null;
            foreach (int c in GetChannelIndices())
            {
                if (c < 0) { continue; }
                ps = this[c, -1, FovIOParam.UserSpecifiedPaths] as ArrayList;
                if (ps != null)
                {
                    foreach (PathEx p in ps)
                    {
                        p.RootPath = root;
                    }
                }
                foreach (int m in GetMaskIndices(c))
                {
                    if (m < 0) { continue; }
                    ps = this[c, m, FovIOParam.UserSpecifiedPaths] as ArrayList;
                    if (ps != null && ps.Count != 0)
                    {
                        foreach (PathEx p in ps)
                        {
                            p.RootPath = root;
                        }
                    }
                }
            }
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Copies three levels: the top table, each Hashtable value in it, and each Hashtable value
        /// one level below, replacing leaf values that implement ICloneable with their clones.
        /// Hashtable.Clone is shallow, so non-Hashtable values at the first two levels, such as the
        /// parameters under "RecipeGlobal", are shared with the source. An ArrayList leaf becomes a
        /// new list holding the same PathEx objects.
        /// </summary>
        protected Hashtable cloneChannelsTable()
        {
            Hashtable ht = ChannelsTable;
            Hashtable c = ht.Clone() as Hashtable;
            
            foreach (object k in ht.Keys)
            {                
                Hashtable chans = ht[k] as Hashtable;
                if (chans == null) { continue; }

                Hashtable cln = chans.Clone() as Hashtable;
                foreach (object l in chans.Keys)
                {
                    Hashtable fs = chans[l] as Hashtable;
                    if (fs == null) { continue; }

                    Hashtable fsCln = fs.Clone() as Hashtable;
                    foreach (object f in fs.Keys)
                    {
                        ICloneable clp = fs[f] as ICloneable;
                        if (clp == null) { continue; }

                        fsCln[f] = clp.Clone();
                    }
                    cln[l] = fsCln;
                }
                c[k] = cln;
            }


            return c;
        }

        /// <summary>
        /// Builds a fresh recipe and replaces its table with the copy. CustomAnnotation is not
        /// carried over and reads as empty on the clone.
        /// </summary>
        public virtual object Clone()
        {
            FovIORecipe c = new FovIORecipe();
            c.ChannelsTable = cloneChannelsTable();
            return c;
        }
        #endregion

        #region IRevertible Members

        /// <summary>
        /// Snapshots are not supported: CanRevert is false, and both snapshot calls return false
        /// without doing anything.
        /// </summary>
        public bool CanRevert
        {
            get { return false; }
        }

        public bool TakeSnapshot(object data)
        {
            return false;
        }

        public bool RestoreSnapshot()
        {
            return false;
        }

        #endregion
    }

    /// <summary>
    /// Adds four import options whose defaults are static fields shared by all instances and
    /// exposed by key through a Configurator.
    /// </summary>
    [Serializable]
    [Model(Name = "Fov Import Procedure")]
    public class FovImportRecipe : FovIORecipe
    {
        /// <summary>
        /// Created once in the static constructor, before any instance can write through the
        /// overridden indexer.
        /// </summary>
        private static FovImportRecipeConfigurator cfg = null;
        /// <summary>
        /// Maps the four key strings onto the static Default fields. An unknown key reads as null
        /// and is ignored on write. Writes cast the value, so a known key given a value of the
        /// wrong type throws InvalidCastException.
        /// </summary>
        public class FovImportRecipeConfigurator : Configurator
        {
            public FovImportRecipeConfigurator(): base("FovImportRecipe")
	        { }

            public override string[] Keys
            {
                get
                {
                    return new string[] {
                        "IsAllChannelsMasks",
                        "ListType",
                        "IsUseFolderName",
                        "ReverseOrder",
                    };
                }
            }

            public override object this[string key]
            {
                get
                {
                    switch (key)
                    {
                        case "IsAllChannelsMasks":
                            return FovImportRecipe.DefaultIsAllChannelsMasks;
                        case "ListType":
                            return FovImportRecipe.DefaultListType;
                        case "IsUseFolderName":
                            return FovImportRecipe.DefaultIsUseFolderName;
                        case "ReverseOrder":
                            return FovImportRecipe.DefaultReverseOrder;
                    }
                    return null;
                }
                set
                {
                    switch (key)
                    {
                        case "IsAllChannelsMasks":
                            FovImportRecipe.DefaultIsAllChannelsMasks = (bool)value;
                            break;
                        case "ListType":
                            FovImportRecipe.DefaultListType = (string)value;
                            break;
                        case "IsUseFolderName":
                            FovImportRecipe.DefaultIsUseFolderName = (bool)value;
                            break;
                        case "ReverseOrder":
                            FovImportRecipe.DefaultReverseOrder = (bool)value;
                            break;
                    }
                }
            }
        }
        public static bool DefaultIsAllChannelsMasks = false;
        public static string DefaultListType = "FOV";
        public static bool DefaultIsUseFolderName = false;
        public static bool DefaultReverseOrder = false;

        static FovImportRecipe()
        {
            cfg = new FovImportRecipeConfigurator();
        }
        /// <summary>
        /// Seeds the global parameters from the current defaults. Each write goes back through the
        /// override, which stores the same values into the defaults again.
        /// </summary>
        public FovImportRecipe()
        {
            this[FovIOParam.IsAllChannelsMasks] = DefaultIsAllChannelsMasks;
            this[FovIOParam.ListType] = DefaultListType;
            this[FovIOParam.IsUseFolderName] = DefaultIsUseFolderName;
            this[FovIOParam.ReverseOrder] = DefaultReverseOrder;
        }

        /// <summary>
        /// Every global write, including RootPath writes from AddPaths and DeletePaths, is also
        /// sent to the configurator under the enum member's name. Only the four keys it knows
        /// change a default, so setting ReverseOrder on one recipe makes it the default for recipes
        /// created afterwards.
        /// </summary>
        public override object this[FovIOParam param]
        {
            get
            {
                return base[param];
            }
            set
            {
                base[param] = value;
                cfg[param.ToString()] = value;
            }
        }


        /// <summary>
        /// The constructor first writes the current defaults into the new recipe; assigning the
        /// copied table then replaces them, so the clone keeps the source's global values.
        /// </summary>
        public override object Clone()
        {
            FovImportRecipe c = new FovImportRecipe();
            c.ChannelsTable = cloneChannelsTable();
            return c;
        }
    }
}
