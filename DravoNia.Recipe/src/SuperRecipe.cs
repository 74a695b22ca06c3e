/*
 * Stores a recipe tree (a RecipeList) in a file made of a typed header followed by the
 * BinaryFormatter serialization of the whole object, optionally compressed. The header values are
 * read first into the previewed table, so the name, license, flags and thumbnail can be shown
 * without reading the body. When loading on demand, only the path is kept, and the body is read by
 * EnsureLoaded the first time a caller needs the wrapped recipe. Property writes go both to the
 * loaded recipe, if any, and to previewed, and LoadFrom replays previewed onto the recipe once it
 * arrives. A snapshot is a deep copy made through the copy constructor that RestoreSnapshot puts
 * back.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.Serialization;

using DravoNia.Utility;
using System.Drawing;
using System.Windows.Media.Imaging;
using DravoNia.Modeling;

namespace DravoNia.Recipe
{
    [Serializable]
    [Model(Name = "Recipe")]
    public class SuperRecipe : RecipeBase, IVersionedModel, IRecipeCollection, IDelayLoaded
    {
        /// <summary>
        /// Format of the body after the header; its value is written to and read from the header,
        /// not serialized with the object.
        /// </summary>
        private enum FileFormat
        {
            Unknown = 0,
            BinaryFormatter = 1,
        }

        /// <summary>
        /// Ids of the header entries; WriteHeader passes every value of this enum, None included,
        /// and OnWriteValue and OnReadValue map each id to one property.
        /// </summary>
        private enum HeaderField
        {
            None = 0,
            Name = 1,
            StreamFormat = 2,
            StreamCompression = 3,
            ThumbnailPng = 4,
            LicenseID = 5,
            VersionString = 6,
            CreatesObjects = 7,
            IsParameterized = 8,
            ApplicationName = 9,

            ApplyIncrementally = 10,
            DontRequireFields = 11,
            MemoText = 12,
            RecipeGeneratedType = 13,
            ParentGuid = 14,
            Id =15,
        }

        /// <summary>
        /// Holds the file path only while an on-demand load is pending; it becomes null once the
        /// body is loaded or while AutoLoad is off.
        /// </summary>
        public string LoadPath
        {
            get { return loadPath; }
        }

        public RecipeList PromotedRecipe
        {
            // Reading loads the body first if a load is pending; setting replaces any pending
            // load, and StopLoading then raises LoadEnded.
            get { EnsureLoaded(); return promotedRecipe; }
            set { promotedRecipe = value; StopLoading(); }
        }

        public override string Name
        {
            get
            {
                // Preview values win over the loaded recipe. When the recipe has no name but the
                // cached name field does, the cached name is written back and returned.
                string s = GetWrapped("Name") as string;
                if (string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(name))
                {
                    SetWrapped("Name", name);
                    return name;
                }
                return s;
            }
            set
            {
                // Null is ignored, so a name can't be cleared this way.
                if (value != null)
                {
                    SetWrapped("Name", value);
                    name = value;
                }
            }
        }

        public override string LicenseID
        {
            get
            {
                string s = GetWrapped("LicenseID") as string;
                if (string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(licenseID))
                {
                    SetWrapped("LicenseID", licenseID);
                    return licenseID;
                }
                return s;
            }
            set
            {
                SetWrapped("LicenseID", value);
                licenseID = value;
            }
        }

        public string VersionString
        {
            get
            {
                return GetWrapped("VersionString") as string;
            }
            set
            {
                SetWrapped("VersionString", value);
            }
        }

        /// <summary>
        /// Marks a file as having a header; ReadHeader compares the stored value against it to tell
        /// header files from plain serialized ones.
        /// </summary>
        private const int FileMagic = 288276894;
        private RecipeList promotedRecipe;

        [NonSerialized()]
        private SuperRecipe snapshot;
        [NonSerialized()]
        private string loadPath;
        [NonSerialized()]
        private string disabledLoadPath;
        /// <summary>
        /// Property name to value, filled from the file header and from setters; it answers reads
        /// before the body is loaded and is replayed onto it after.
        /// </summary>
        [NonSerialized()]
        private Hashtable previewed;

        [NonSerialized()]
        public Bitmap Thumbnail;

        [NonSerialized()]
        private FileFormat StreamFormat = FileFormat.Unknown;

        [NonSerialized()]
        private CompressionType StreamCompression = CompressionType.None;

        [NonSerialized()]
        public RecipeGeneratedType recipeGeneratedType = RecipeGeneratedType.Factory;

        [NonSerialized()]
        public Guid ParentGuid;

        [NonSerialized()]
        public string memoText;

        //-------------------------------------------------------

        public SuperRecipe()
        {
            previewed = new Hashtable();
        }

        public SuperRecipe(RecipeList list)
        {
            previewed = new Hashtable();
            PromotedRecipe = list;
        }

        /// <summary>
        /// Deep-copies the wrapped recipe (which loads it if pending) but shares the same Thumbnail
        /// bitmap object. A copy of a Factory recipe becomes UserUpdated and records the source's
        /// id as ParentGuid.
        /// </summary>
        private SuperRecipe(SuperRecipe other) : base(other)
        {
            previewed = new Hashtable();
            PromotedRecipe = (RecipeList)other.PromotedRecipe.Clone();
            Thumbnail = other.Thumbnail;
            // user copied
            if (other.recipeGeneratedType == RecipeGeneratedType.Factory)
            {
                this.recipeGeneratedType = RecipeGeneratedType.UserUpdated;
                this.ParentGuid = other.id;
            }
        }

        public object Clone()
        {
            return new SuperRecipe(this);
        }

        /// <summary>
        /// A cache hit avoids a load; a miss forces the body to load, then reads the property by
        /// name through reflection.
        /// </summary>
        private object GetWrapped(string prop)
        {
            if (previewed != null && previewed.Contains(prop))
                return previewed[prop];

            EnsureLoaded();
            return TypeUtil.GetPropertyValue(promotedRecipe, prop, null);
        }

        /// <summary>
        /// Like GetWrapped but never starts a load: with the body not loaded, it returns
        /// defaultValue.
        /// </summary>
        private object GetWrappedOrDefault(string prop, object defaultValue)
        {
            if (previewed != null && previewed.Contains(prop))
                return previewed[prop];

            if(!Loaded || promotedRecipe == null)
                return defaultValue;

            return TypeUtil.GetPropertyValue(promotedRecipe, prop, defaultValue);
        }

        /// <summary>
        /// Writes through to the loaded recipe when there is one and always caches in previewed, so
        /// the value survives a later LoadFrom.
        /// </summary>
        private void SetWrapped(string prop, object value)
        {
            if (promotedRecipe != null)
                TypeUtil.SetPropertyValue(promotedRecipe, prop, value);

            if (previewed == null)
                previewed = new Hashtable();

            previewed[prop] = value;
        }

        public override bool CreatesObjects
        {
            // With only the header read, this comes from the value OnReadValue stored in
            // previewed; otherwise it reads the loaded recipe.
            get { return (bool)GetWrapped("CreatesObjects"); }
        }

        public override bool IsParameterized
        {
            get { return (bool)GetWrapped("IsParameterized");}
        }

        /// <summary>
        /// This wrapper exposes no parameterized operations; the setter discards its value.
        /// </summary>
        public override IList UserParametizedOp
        {
            get { return null; }
            set { }
        }

        public override string CustomAnnotation
        {
            get { return PromotedRecipe.CustomAnnotation; }
            set { PromotedRecipe.CustomAnnotation = value; }
        }

        public override bool FloatUpParams
        {
            get { return false; }
            set { }
        }

        public override string ApplicationName
        {
            get { return GetWrapped("ApplicationName") as string; }
            set { SetWrapped("ApplicationName", value); }
        }

        public bool ApplyIncrementally
        {
            get { return (bool)GetWrapped("ApplyIncrementally"); }
            set { SetWrapped("ApplyIncrementally", value); }
        }

        public bool DontRequireFields
        {
            get { return (bool)GetWrapped("DontRequireFields"); }
            set { SetWrapped("DontRequireFields", value); }
        }

        /// <summary>
        /// Each of these collection members goes through PromotedRecipe, so any of them loads a
        /// pending body first.
        /// </summary>
        public IRecipe[] SubRecipes
        {
            get { return PromotedRecipe.SubRecipes; }
        }

        public void Add(IRecipe recipe)
        {
            PromotedRecipe.Add(recipe);
        }

        public void Remove(IRecipe recipe)
        {
            PromotedRecipe.Remove(recipe);
        }

        public void Replace(IRecipe recipe, IRecipe replacement)
        {
            PromotedRecipe.Replace(recipe, replacement);
        }

        public void Clear()
        {
            PromotedRecipe.Clear();
        }

        public bool Contains(IRecipe recipe)
        {
            return PromotedRecipe.Contains(recipe);
        }

        public IRecipe[] Flatten()
        {
            return PromotedRecipe.Flatten();
        }

        public bool CanRevert
        {
            get { return snapshot != null; }
        }

        /// <summary>
        /// The argument is not used. The copy constructor clones the wrapped recipe, so later edits
        /// don't reach the snapshot.
        /// </summary>
        public bool TakeSnapshot(object data)
        {
            snapshot = new SuperRecipe(this);
            return true;
        }

        public bool RestoreSnapshot()
        {
            if (!CanRevert)
                return false;

            // The snapshot has no load path, so reading its recipe loads nothing. Clearing
            // previewed stops values cached after the snapshot from overriding the restored
            // recipe.
            PromotedRecipe = snapshot.PromotedRecipe;
            previewed = new Hashtable();
            snapshot = null;
            return true;
        }

        public void Save(string path, CompressionType compression)
        {
            // Loads a pending body so the whole recipe is written and not just the header values.
            EnsureLoaded();

            if (promotedRecipe == null)
                throw new DravoNiaException("The recipe is empty", true);

            using (Stream stream = File.Create(path))
            {
                // Set before WriteHeader so that the header records the format and compression the
                // body is about to be written with.
                this.StreamFormat = FileFormat.BinaryFormatter;
                this.StreamCompression = compression;
                WriteHeader(stream);
                if (compression == CompressionType.None)
                {
                    TypeUtil.Serialize(this, stream, StreamingContextStates.File, SerializationMethod.BinaryFormatter, ErrorPolicy.Normal);
                }
                else
                {
                    // The encoder is disposed inside the file's using block, so it finishes
                    // writing its data before the file closes.
                    using (Stream writeStream = StreamUtil.GetEncoder(stream, compression))
                    {
                        TypeUtil.Serialize(this, writeStream, StreamingContextStates.File, SerializationMethod.BinaryFormatter, ErrorPolicy.Normal);
                    }
                }
            }
        }

        /// <summary>
        /// With onDemand, only the header is read and the path is stored for EnsureLoaded. A file
        /// whose header ReadHeader doesn't recognize is read as a bare serialized object instead,
        /// from the start of the stream, with CompressionType.All passed to the decoder.
        /// </summary>
        public static new SuperRecipe Load(string path, bool onDemand)
        {
            using (Stream stream = File.OpenRead(path))
            {
                SuperRecipe recipe = new SuperRecipe();
                if (recipe.ReadHeader(stream))
                {
                    if (onDemand)
                    {
                        recipe.loadPath = path;
                    }
                    else
                    {
                        recipe.LoadFrom(stream);
                    }
                    recipe.Tags["Uri"] = path;
                    return recipe;
                }

                SuperRecipe loaded = Load(stream, FileFormat.BinaryFormatter, CompressionType.All);
                if (loaded != null)
                    loaded.Tags["Uri"] = path;
                return loaded;
            }
        }

        /// <summary>
        /// Skips the header with SkipHeader, then deserializes the rest either as is or through a
        /// decoder for tryCompression; anything that isn't a SuperRecipe comes back as null.
        /// </summary>
        private static SuperRecipe Load(Stream stream, FileFormat format, CompressionType tryCompression)
        {
            if (format != FileFormat.BinaryFormatter)
            {
                throw new DravoNiaException("Unsupported recipe file format", true);
            }

            SkipHeader(stream);

            object recipe;
            if (tryCompression == CompressionType.None)
            {
                recipe = TypeUtil.Deserialize(stream, SerializationMethod.BinaryFormatter);
            }
            else
            {
                using (Stream readStream = StreamUtil.GetDecoder(stream, tryCompression))
                {
                    recipe = TypeUtil.Deserialize(readStream, SerializationMethod.BinaryFormatter);
                }
            }

            return recipe as SuperRecipe;
        }

        /// <summary>
        /// Uses the format and compression that ReadHeader stored. Only the wrapped recipe is taken
        /// from the deserialized copy. Values cached from the header or from earlier setters are
        /// then applied over it.
        /// </summary>
        private void LoadFrom(Stream stream)
        {
            SuperRecipe source = Load(stream, this.StreamFormat, this.StreamCompression);
            promotedRecipe = source.PromotedRecipe;
            // reapply preview modifications
            if (previewed != null && promotedRecipe != null)
            {
                foreach (string prop in previewed.Keys)
                    TypeUtil.SetPropertyValue(promotedRecipe, prop, previewed[prop]);
            }
            // Any snapshot taken before the load is dropped. StopLoading clears the load path,
            // marks the recipe loaded and raises LoadEnded.
            snapshot = null;
            StopLoading();
        }

        private void WriteHeader(Stream stream)
        {
            // Every HeaderField value is passed to the header writer, which calls OnWriteValue
            // with each id.
            int[] all = (int[])Enum.GetValues(typeof(HeaderField));
            BinaryWriter writer = new BinaryWriter(stream);
            BinarySerializationUtil.WriteHeader(writer, FileMagic, 0, all, OnWriteValue);
        }

        private bool ReadHeader(Stream stream)
        {
            long start = stream.Position;
            BinaryReader reader = new BinaryReader(stream);
            if (BinarySerializationUtil.ReadHeader(reader, FileMagic, OnReadValue))
            {
                return true;
            }
            else
            {
                // When the magic doesn't match, the stream is rewound to where the header would
                // start, so the caller can read the same bytes as a plain serialized recipe.
                stream.Position = start;
                return false;
            }
        }

        private static bool SkipHeader(Stream stream)
        {
            return BinarySerializationUtil.SkipHeader(new BinaryReader(stream), FileMagic);

        }
        private void OnWriteValue(BinaryWriter writer, int id)
        {
            switch ((HeaderField)id)
            {
                case HeaderField.Name:
                    // BinaryWriter.Write(string) throws on null, so null strings are written as
                    // empty.
                    writer.Write(this.Name ?? "");
                    break;
                case HeaderField.StreamFormat:
                    writer.Write((int)this.StreamFormat);
                    break;
                case HeaderField.StreamCompression:
                    writer.Write((int)this.StreamCompression);
                    break;
                case HeaderField.ThumbnailPng:
                    // The PNG goes straight into the underlying stream; with no thumbnail nothing
                    // is written for this field.
                    if (this.Thumbnail != null)
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Interlace = PngInterlaceOption.Off;
                        encoder.Frames.Add(BitmapFrame.Create(CreateBitmapSource(this.Thumbnail)));
                        encoder.Save(writer.BaseStream);
                    }
                    break;
                case HeaderField.LicenseID:
                    writer.Write(this.LicenseID ?? "");
                    break;
                case HeaderField.VersionString:
                    writer.Write(this.VersionString ?? "");
                    break;
                case HeaderField.CreatesObjects:
                    writer.Write(this.CreatesObjects);
                    break;
                case HeaderField.IsParameterized:
                    writer.Write(this.IsParameterized);
                    break;
                case HeaderField.ApplicationName:
                    writer.Write(this.ApplicationName ?? "");
                    break;
                case HeaderField.ApplyIncrementally:
                    writer.Write(this.ApplyIncrementally);
                    break;
                case HeaderField.DontRequireFields:
                    writer.Write(this.DontRequireFields);
                    break;
                case HeaderField.MemoText:
                    writer.Write(this.memoText ?? "");
                    break;
                case HeaderField.RecipeGeneratedType:
                    writer.Write((int)this.recipeGeneratedType);
                    break;
                case HeaderField.ParentGuid:
                    writer.Write(ParentGuid.ToString());
                    break;
                case HeaderField.Id:
                    // This id is read back by OnReadValue as OriginalID.
                    writer.Write(base.ID.ToString());
                    break;

                case HeaderField.None:
                    break;
                default:
                    LogMessenger.Default.Debug("No write implementation for recipe file header field " + ((HeaderField)id));
                    break;
            }
        }

        private void OnReadValue(BinaryReader reader, int id, long size, long reserved)
        {
            // Runs while the body is not yet loaded, so the setters here only fill previewed.
            switch ((HeaderField)id)
            {
                case HeaderField.Name:
                    this.Name = reader.ReadString();
                    break;
                case HeaderField.StreamFormat:
                    this.StreamFormat = (FileFormat)reader.ReadInt32();
                    break;
                case HeaderField.StreamCompression:
                    this.StreamCompression = (CompressionType)reader.ReadInt32();
                    break;
                case HeaderField.ThumbnailPng:
                    // The clipped wrapper limits the decoder to this entry's size bytes, starting
                    // at the current position.
                    Stream stream = new ClippedStreamWrapper(reader.BaseStream, reader.BaseStream.Position, size);
                    BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None);
                    this.Thumbnail = CreateBitmap(decoder.Frames[0]);
                    break;
                case HeaderField.LicenseID:
                    this.LicenseID = reader.ReadString();
                    break;
                case HeaderField.VersionString:
                    this.VersionString = reader.ReadString();
                    break;
                case HeaderField.CreatesObjects:
                    SetWrapped("CreatesObjects", reader.ReadBoolean());
                    break;
                case HeaderField.IsParameterized:
                    SetWrapped("IsParameterized", reader.ReadBoolean());
                    break;
                case HeaderField.ApplicationName:
                    this.ApplicationName = reader.ReadString();
                    break;
                case HeaderField.ApplyIncrementally:
                    this.ApplyIncrementally = reader.ReadBoolean();
                    break;
                case HeaderField.DontRequireFields:
                    this.DontRequireFields = reader.ReadBoolean();
                    break;
                case HeaderField.MemoText:
                    this.memoText = reader.ReadString();
                    break;
                case HeaderField.RecipeGeneratedType:
                    this.recipeGeneratedType = (RecipeGeneratedType)reader.ReadInt32();
                    break;
                case HeaderField.ParentGuid:
                    this.ParentGuid = new Guid(reader.ReadString());
                    break;
                // The stored id becomes OriginalID and the loaded recipe gets a fresh id, so two
                // loads of one file have different ids.
                case HeaderField.Id:
                    this.OriginalID = new Guid(reader.ReadString());
                    this.id = Guid.NewGuid();
                    break;
            }
        }

        #region IDelayLoaded Members

        [field: NonSerialized()]
        public event EventHandler LoadEnded;

        [field: NonSerialized()]
        public event EventHandler<LoadErrorEventArgs> LoadError;

        /// <summary>
        /// Turning it off moves the path aside, so EnsureLoaded does nothing; turning it on puts
        /// the path back. Loaded stays false in both states until a load finishes.
        /// </summary>
        public bool AutoLoad
        {
            get { return loadPath != null; }
            set
            {
                if (value)
                {
                    loadPath = disabledLoadPath ?? loadPath;
                    disabledLoadPath = null;
                }
                else
                {
                    disabledLoadPath = loadPath;
                    loadPath = null;
                }
            }
        }

        public bool Loaded
        {
            get { return loadPath == null && disabledLoadPath == null; }
            // Only true has an effect: it drops any pending load without reading the body.
            set { if(value) StopLoading(); }
        }

        /// <summary>
        /// Returns at once when no load is pending. Failures are reported through LoadError and not
        /// thrown; since StopLoading runs only after a successful LoadFrom, the path stays set and
        /// the next access tries again.
        /// </summary>
        public void EnsureLoaded()
        {
            if (loadPath == null)
                return;

            Stream stream = null;
            try
            {
                stream = File.OpenRead(loadPath);
                LoadFrom(stream);
            }
            catch (Exception e)
            {
                OnLoadError(new LoadErrorEventArgs(e));
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// The job controller is not used; this only loads a pending body.
        /// </summary>
        public void Load(IJobController pv)
        {
            EnsureLoaded();
        }

        public void StopLoading()
        {
            if (Loaded)
                return;

            // Clears the disabled path too, so a load paused through AutoLoad is dropped and not
            // just resumed.
            loadPath = disabledLoadPath = null;
            OnLoadEnded();
        }

        private void OnLoadEnded()
        {
            if (LoadEnded != null)
                LoadEnded(this, EventArgs.Empty);
        }

        private void OnLoadError(LoadErrorEventArgs args)
        {
            if (LoadError != null)
                LoadError(this, args);
        }
        #endregion


        /// <summary>
        /// Converts through a GDI bitmap handle, sized to the source's width and height; used to
        /// PNG-encode the thumbnail for the header.
        /// </summary>
        public BitmapSource CreateBitmapSource(Bitmap source)
        {
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                source.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(source.Width, source.Height));
        }

        /// <summary>
        /// Copies pixels into a 32-bit premultiplied ARGB bitmap. The buffer is Height times Stride
        /// bytes: a 64 by 48 image has a stride of 64 * 4 = 256, giving 256 * 48 = 12288 bytes.
        /// </summary>
        public Bitmap CreateBitmap(BitmapSource source)
        {
            int w = source.PixelWidth;
            int h = source.PixelHeight;
            Bitmap dest = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.BitmapData data = dest.LockBits(new Rectangle(Point.Empty, dest.Size),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            source.CopyPixels(System.Windows.Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            dest.UnlockBits(data);
            return dest;
        }

        bool IRecipe.Saved
        {
            get
            {
                return base.Saved;
            }
        }

    }
}
