/*
 * Tracks the application's loaded models. It picks a writable storage folder, locks a per-session
 * pixel cache folder for the frame manager, and registers model types with their owning modules
 * and the object explorer. Load runs on the calling thread and StartLoad runs on a thread-pool
 * thread; both call DoPreLoadWork and then DoLoadWork, which loads each path through LoadOrThrow,
 * groups fields into lists, converts old recipes, drops unlicensed or restricted models and
 * imports the rest. Registration during a load is batched between BeginObjectsRegistered and
 * EndObjectsRegistered, and the export menu follows the explorer's selected type.
 */
#pragma warning disable 1591 // Disable warnings about missing XML comments

#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using DevComponents.DotNetBar;

using DravoNia.Utility;
using DravoNia.Utility.Job;
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Imaging.History;
using DravoNia.Imaging.Readers;
using DravoNia.Imaging.Codecs;
using DravoNia.Recipe;

using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Modules;
using Action = System.Action;

using Color = System.Drawing.Color;
#endregion

namespace ValbeVio.MainGUI {
	#region ObjectManager class
	public class ObjectManager : TransientModelManager {
		#region LoadWorker nested class
		/// <summary>
		/// Carries one load request's inputs and, once DoLoadWork ends, its results (Models,
		/// ThrownException) to the completion callbacks; StartLoad hands it to the caller, who can
		/// read those results after completion.
		/// </summary>
		public class LoadWorker {
			public string[] Paths { get; set; }
			public ErrorPolicy Policy { get; set; }
			public bool LoadAsList { get; set; }
			public string ListName { get; set; }

			public IModel[] Models { get; set; }
			public Exception ThrownException { get; set; }
			public IJob Job { get; set; }

			public IInvoker Invoker { get; set; }
			public List<LoadCompleteEvent> LoadCompleteEvents = new List<LoadCompleteEvent>();

			/// <summary>
			/// A null callbacks sequence leaves LoadCompleteEvents empty; Models and
			/// ThrownException stay null until DoLoadWork fills them at its end.
			/// </summary>
			public LoadWorker(string[] paths, ErrorPolicy policy, bool loadAsList, string listName, IEnumerable<LoadCompleteEvent> callbacks, IInvoker invoker)
			{
				this.Paths = paths;
				this.Policy = policy;
				this.LoadAsList = loadAsList;
				this.ListName = listName;

				this.Models = null;
				this.ThrownException = null;
				this.Job = null;

				this.Invoker = invoker;
				if (callbacks != null) {
					this.LoadCompleteEvents.AddRange(callbacks);
				}
			}

			/// <summary>
			/// Queues the callbacks with BeginInvoke so they run on the invoker's thread without
			/// blocking the loading thread; each non-null callback receives this worker, in list
			/// order.
			/// </summary>
			internal void Complete()
			{
				this.Invoker.BeginInvoke((Action)(() => {
					for (int i = 0; i < LoadCompleteEvents.Count; i++) {
						if (LoadCompleteEvents[i] != null) {
							LoadCompleteEvents[i](this);
						}
					}
				}));
			}
		}

		#endregion

		#region Private data

		private static LogMessenger Msg = new LogMessenger("ObjectManager");
		/// <summary>
		/// Set by the constructor, so Instance returns the most recently constructed manager.
		/// </summary>
		private static ObjectManager instance = null;

		/// <summary>
		/// InitFM sets this to the new session folder before calling UpdateStore, and on the next
		/// InitFM it names the folder to delete.
		/// </summary>
		internal static string PreviousFrameManagerFolder = null;
		/// <summary>
		/// Tag key under which AssignName keeps the first name a model was given; its length is
		/// passed on to the renaming in GetValidName.
		/// </summary>
		private const string OriginalNameKey = "OriginalName";
		/// <summary>
		/// Name of the cache folder under the storage path; InitFM deletes a previous folder only
		/// when its path contains this name.
		/// </summary>
		internal const string FmFolderBaseName = ".pixel-cache";

		private readonly IAppSettings settings;
		private readonly IInvoker mainThreadInvoker;
		private readonly IModuleManager moduleManager;
		/// <summary>
		/// Policy used by the Load, StartLoad and FindOrLoad overloads that take none.
		/// </summary>
		public ErrorPolicy ErrorPolicy = ErrorPolicy.Repeatable;

		/// <summary>
		/// Lock on the current session cache folder, held from InitFM until CleanupFM; a failed
		/// TryLock leaves it null.
		/// </summary>
		private DirectoryLockScope FmSessionLock;
		/// <summary>
		/// Maps each TypeInfo returned by Register to the module that registered it; GetOwner reads
		/// it.
		/// </summary>
		private Hashtable owners = new Hashtable();

		protected Hashtable decoders = new Hashtable();

		// map between file extension (lowercase) => IOperator that loads it
		protected Dictionary<string, IOperator> exts = new Dictionary<string, IOperator>();

		// maps from exportable type => list of export menu items
		protected Hashtable exports = new Hashtable();

		// state that drives behavior of ObjectManager (decrease coupling with app init/settings)
		[NonSerialized] protected bool applyLoadRestrictions = true;
		[NonSerialized] protected bool applySaveRestrictions = true;
		[NonSerialized] protected bool enforceUniqueNames = true;

		/// <summary>
		/// Lists waiting to be removed when the application next goes idle;
		/// HandleIdleAfterListCleanup takes the batch and clears this field.
		/// </summary>
		private List<FieldList> listCleanup;
		/// <summary>
		/// Type whose export items were last put in the export menu; HandleSelectedTypeChanged
		/// keeps that menu while an object of this type is still selected.
		/// </summary>
		private Type lastExportType;
		/// <summary>
		/// True only while DoLoadWork's finally block calls EndObjectsRegistered, so
		/// OnObjectsRegistered reduces single-field lists only for objects registered by a load.
		/// </summary>
		[NonSerialized] protected bool reduceFieldList;
		/// <summary>
		/// Uri of the file being run through an extension operator in LoadOrThrow;
		/// OnObjectsRegistered tags new models with it, and LoadOrThrow's finally resets it to
		/// null.
		/// </summary>
		[NonSerialized] protected string LoadUri;
		#endregion

		#region Constructors&Destructor
		/// <summary>
		/// Becomes Instance and the default manager for SessionInfo and DataManager. Throws if no
		/// storage folder can be created or no session cache folder can be locked.
		/// </summary>
		public ObjectManager(IAppSettings settings, IInvoker mainThreadEnvoker, IModuleManager moduleManager)
		{
			instance = this;

			this.settings = settings;
			this.mainThreadInvoker = mainThreadEnvoker;
			this.moduleManager = moduleManager;


			// Kept so a fallback chosen by TryInitStoragePath can be reported as a warning.
			string oldStoragePath = GlobalInfo.StoragePath;
			if (!TryInitStoragePath())
				throw new DravoNiaException("Unable to establish a folder for application data.", true);

			if (GlobalInfo.StoragePath != oldStoragePath)
				Msg.Warning("The configured application data location '{0}' is not accessible.  Reverting to '{1}'.", oldStoragePath, GlobalInfo.StoragePath);


			// Must follow TryInitStoragePath, since ConstructFmPath builds the cache folder under
			// GlobalInfo.StoragePath.
			InitFM();

			SessionInfo.DefaultManager = this;
			DataManager.Instance.ModelManager = this;
			// register maps the extensions in each operator's Exts tag to that operator in exts.
			register(new MultiLoadOp());
			register(new ImageJImportOp());

			// Outside the CellQuant configuration, ND2 fallback support depends on the developer
			// or unrestricted settings; inside it, it depends on the CytoCell branding.
			if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant) {
				if (settings.IsDeveloper || settings.IsUnrestricted)
					ImagingUtility.ND2FallbackSupport = true;
				else
					ImagingUtility.ND2FallbackSupport = false;
			} else {
				if (GlobalInfo.ProductBranding == ProductBranding.CytoCell)
					ImagingUtility.ND2FallbackSupport = true;
				else
					ImagingUtility.ND2FallbackSupport = false;
			}

			// Hooked only when the main form exists; without this handler the export menu is not
			// rebuilt when the selection changes.
			if (MainForm.Instance != null)
				MainForm.Instance.SVCellObjectExplorer.SelectedTypeChanged += new EventHandler(HandleSelectedTypeChanged);
		}

		/// <summary>
		/// After the base cleanup, releases the frame manager and the session folder lock, then
		/// disposes DataManager, each step run through Msg.Try.
		/// </summary>
		protected override void Cleanup()
		{
			base.Cleanup();
			Msg.Try(CleanupFM);
			Msg.Try(DataManager.Instance.Dispose);
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Tries the configured storage path, then the user path, the all-users path and the system
		/// temp folder, and keeps the first whose directory can be created (CreateDirectory also
		/// succeeds on an existing folder). The chosen path is written to GlobalInfo.StoragePath
		/// and saved; false means all four failed.
		/// </summary>
		private static bool TryInitStoragePath()
		{
			string path;
			string[] choices = new[] { GlobalInfo.StoragePath, GlobalInfo.UserPath, GlobalInfo.AllUserPath, System.IO.Path.GetTempPath() };
			for (int i = 0; i < choices.Length; i++) {
				path = choices[i];
				if (Msg.Try(() => Directory.CreateDirectory(path))) {
					GlobalInfo.StoragePath = path;
					ConfigurationManager.Instance.UpdateStore(); // save new path
					return true;
				}
			}
			return false;
		}

		private void InitFM()
		{
			DirectoryLockScope prevFmLock;
			// The previous folder is deleted only if it is a pixel cache folder and the
			// zero-timeout lock succeeds; otherwise it is left in place.
			if (PreviousFrameManagerFolder != null && 
				PreviousFrameManagerFolder.Contains(FmFolderBaseName) &&
				DirectoryLockScope.TryEnter(PreviousFrameManagerFolder, 0, out prevFmLock)) {
				// Delete the directory we don't need anymore before we mess up its admission counter
				FileUtil.TryDeleteAll(prevFmLock.Directory);
				prevFmLock.Dispose();
			}

			string fmBasePath = ConstructFmPath();

			// Session folder name is the local time as fourteen digits, yyyyMMddHHmmss.
			string tempFmSessionPath = DateTime.Now.ToString("yyyyMMddHHmmss");
			string fmPath = Path.Combine(fmBasePath, tempFmSessionPath);

			// If the folder can't be locked, retries with the suffixes _2 through _8; after those
			// eight attempts fail, construction throws.
			int suffix = 2;
			while (!TryLock(fmPath)) {
				if (suffix >= 9)
					throw new DravoNiaException("Unable to create session pixel cache folder", true);
				fmPath = Path.Combine(fmBasePath, tempFmSessionPath) + '_' + suffix;
				suffix++;
			}

			FrameManagerConfig fmCfg = FrameManager.Default.Config;
			fmCfg.SessionFolder = fmPath;
			PreviousFrameManagerFolder = fmPath;
			ConfigurationManager.Instance.UpdateStore(); // save new path

			fmCfg.BufferMaxSize = 1000;
			fmCfg.BufferTargetSize = 500;
			fmCfg.BufferResetTargetToFrameLimit = 1000;
			fmCfg.BufferStickyFactor = 0.25f;
			fmCfg.BufferStickyTime = 15000;
			fmCfg.BufferEnabled = true;
			fmCfg.CopyAreaHint = 16777216;
			fmCfg.CopyVolumeHint = 134217728;
			// A tenth of the available space on the cache drive, capped at 2,000,000,000; e.g.
			// 50,000,000,000 available gives the cap, and 8,000,000,000 gives 800,000,000.
			fmCfg.SaveLimit = Math.Min(FileUtil.TryGetDiskAvail(fmBasePath, true) / 10, 2000000000L);
		}

		/// <summary>
		/// Disposes the frame manager before releasing the folder lock; FmSessionLock is set to
		/// null so a repeated call skips it.
		/// </summary>
		private void CleanupFM()
		{
			FrameManager.Default.Dispose();

			if (FmSessionLock != null) {
				FmSessionLock.Dispose();
				FmSessionLock = null;
			}
		}

		/// <summary>
		/// When storage lies outside the roaming ApplicationData folder, machine-name and
		/// process-name subfolders are added, so machines or programs sharing that location get
		/// separate cache folders, e.g. share\MACHINE\process\.pixel-cache.
		/// </summary>
		private string ConstructFmPath()
		{
			string fmBasePath = GlobalInfo.StoragePath;
			if (!fmBasePath.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))) {
				// It's the NetworkDefault, so add a subfolder so other SVCell assets don't end up getting crushed to eliminate this FrameManager.
				fmBasePath = Path.Combine(fmBasePath, Environment.MachineName);
				fmBasePath = Path.Combine(fmBasePath, System.Diagnostics.Process.GetCurrentProcess().ProcessName);
			}
			fmBasePath = Path.Combine(fmBasePath, FmFolderBaseName);
			return fmBasePath;
		}

		/// <summary>
		/// Succeeds only when the folder can be locked at once and FileUtil.TryDeleteAll on its
		/// directory succeeds; on success the lock stays in FmSessionLock for the session.
		/// </summary>
		private bool TryLock(string path)
		{
			if (DirectoryLockScope.TryEnter(path, 0, out FmSessionLock) && FileUtil.TryDeleteAll(FmSessionLock.Directory))
				return true;

			// There was some problem locking or unlocking, so make sure we clean up after ourselves
			if (FmSessionLock != null) {
				FmSessionLock.Dispose();
				FmSessionLock = null;
			}
			return false;
		}

		#endregion

		#region Public Methods & properties

		/// <summary>
		/// Both arguments are required. Registers the type with the base manager, records its owner
		/// and adds it to the object explorer without icons; MainForm.Instance must exist.
		/// </summary>
		public TypeInfo Register(Type type, SVModule owner)
		{
			if (type == null || owner == null) {
				throw new ArgumentNullException();
			}

			TypeInfo tInfo = base.Register(type);
			owners[tInfo] = owner;
			MainForm.Instance.SVCellObjectExplorer.AddType(tInfo, null, null);
			return tInfo;
		}
		/// <summary>
		/// Like the shorter overload, but also tells the given tree view that it supports the type
		/// and passes icons to the explorer.
		/// </summary>
		public TypeInfo Register(Type type, SVModule owner, System.Drawing.Image folderIcon, System.Drawing.Image objIcon, ObjectTreeView targetTreeView)
		{
			if (type == null || owner == null) {
				throw new ArgumentNullException();
			}

			if (targetTreeView != null) {
				targetTreeView.AddSupportedType(type);
			}

			TypeInfo tInfo = base.Register(type);
			owners[tInfo] = owner;
			MainForm.Instance.SVCellObjectExplorer.AddType(tInfo, folderIcon, objIcon);
			return tInfo;
		}

		/// <summary>
		/// Ignores null operators and those with an empty or bad ID. When an operator's first pin
		/// is an output of a model type, each comma-separated entry of its Exts tag is used as
		/// written as an exts key; a later operator with the same entry replaces an earlier one.
		/// </summary>
		protected override void register(IOperator op)
		{
			if (op == null || op.ID == Guid.Empty || op.ID == TransientModelManager.BadId)
				return;

			base.register(op);

			if (op.Outputs.Count > 0) {
				OperatorPin outp = (OperatorPin)op.Outputs[0];
				if (outp.IsInput)
					return;
				Type outType = outp.Type;
				if (outType.GetInterface("IModel") != null) {
					string extlist = op.Tags["Exts"] as string;
					if (extlist != null) {
						foreach (string s in extlist.Split(',')) {
							exts[s] = op;
						}
					}
				}
			}
		}

		public object GetOpBindings(Type type)
		{
			if (type == null)
				return null;
			return ProxyFactory.Get(type, this);
		}

		/// <summary>
		/// Null when the type is null or not registered.
		/// </summary>
		public TypeInfo GetTypeInfo(Type type)
		{
			if (type == null)
				return null;

			return types[type] as TypeInfo;
		}

		/// <summary>
		/// Looks up the TypeInfo, then its owner; null for a null or unregistered type.
		/// </summary>
		public SVModule GetOwner(Type type)
		{
			if (type == null)
				return null;
			object tInfo = types[type];
			return tInfo == null ? null : (SVModule)owners[tInfo];
		}

		/// <summary>
		/// Linear scan over the objects of exactly this type, returning the first whose name is
		/// equal (case-sensitive); null when either argument is null or the type has no objects. If
		/// names repeat, the match depends on hash table order.
		/// </summary>
		public IModel Find(Type type, String name)
		{
			if (type == null)
				return null;
			if (name == null)
				return null;

			Hashtable objsOfType = objects[type] as Hashtable;
			if (objsOfType == null)
				return null;

			foreach (IModel obj in objsOfType.Values) {
				if (obj.Name == name) {
					return obj;
				}
			}

			return null;
		}

		public IModel Find(string name)
		{
			Type notUsed;
			return FindAny(name, out notUsed);
		}

		/// <summary>
		/// Tries the given type first; on a miss, it searches all types and overwrites type with
		/// the type where the name was found, or null.
		/// </summary>
		public IModel Find(string name, ref Type type)
		{
			if (type != null) {
				IModel model = Find(type, name);
				if (model != null)
					return model;
			}
			return FindAny(name, out type);
		}

		/// <summary>
		/// Checks images first, then features, then every other object type except ExternalFile, in
		/// the objects table's enumeration order; out type holds the matching type, or null when
		/// nothing matched.
		/// </summary>
		private IModel FindAny(string name, out Type type)
		{
			type = null;
			if (name == null)
				return null;

			type = typeof(Image);
			IModel item = Find(type, name);
			if (item != null)
				return item;

			type = typeof(Feature);
			item = Find(type, name);
			if (item != null)
				return item;

			foreach (Type t in objects.Keys) {
				// images & features were already checked above, before going into less important types
				if (t != typeof(Image) && t != typeof(Feature) && t != typeof(ExternalFile)) {
					type = t;
					item = Find(t, name);
					if (item != null) {
						return item;
					}
				}
			}
			type = null;
			return null;
		}

		/// <summary>
		/// Replaces each whitespace character with one space, without collapsing runs or trimming,
		/// e.g. "A\tB\n" becomes "A B "; null or empty becomes "Unnamed".
		/// </summary>
		private static string CleanupName(string name)
		{
			if (string.IsNullOrEmpty(name))
				return "Unnamed";
			return string.Join(" ", name.Split());
		}

		/// <summary>
		/// Sets the requested name, then lets AssignName(IModel) fill gaps and make it unique.
		/// </summary>
		public void AssignName(IModel m, string name)
		{
			m.Name = name;
			AssignName(m);
		}

		/// <summary>
		/// Given a model with a name already assigned, cleans up, and if necessary, renames it
		/// to enforce a valid, unique, complete naming scheme.
		/// </summary>
		/// <param name="m">The model object to name.  The Name property should be already initialized</param>
		public void AssignName(IModel m)
		{
			if (m == null) {
				throw new ArgumentNullException();
			}
			// For a FieldList with exactly one field, field is that field; it is used to borrow a
			// name and later to copy the final name back.
			FieldList fl = m as FieldList;
			Field field = fl != null && fl.Fields.Count == 1
						? fl.Fields[0] : null;

			// An unnamed list takes its single field's name, or the first field's name when the
			// first two fields share a name.
			if (fl != null && string.IsNullOrEmpty(fl.Name)) {
				if (field != null) {
					// try to get a name from the lone field
					fl.Name = field.Name;

				} else if (fl.Fields.Count > 1 && !string.IsNullOrEmpty(fl.Fields[0].Name) && fl.Fields[0].Name == fl.Fields[1].Name) {
					// try to get a name from the first field, assuming that they are all the same, like "Field" or "ROI".
					fl.Name = fl.Fields[0].Name;
				}
			} 

			// Now check for duplicate/conflicting name & try to resolve
			string name = m.Name;
			// Clearing the name first keeps the model from matching itself in the Find calls made
			// by GetNextName and GetValidName.
			m.Name = null;
			if (string.IsNullOrEmpty(name)) {
				// No name yet: the type's next numbered name is used, such as "<type name> 3".
				name = GetNextName(m.GetType(), EnforceUniqueNames);
			} else if (EnforceUniqueNames) {
				// GetOrAdd keeps the first name ever stored under OriginalNameKey; later renames
				// pass that name to GetValidName.
				string origName = CollUtil.GetOrAdd(m.Tags, OriginalNameKey, name);
				name = GetValidName(name, m.GetType(), origName);
			}
			m.Name = name;

			// A single-field list's field takes the list's final name.
			if (field != null) {
				field.Name = fl.Name;
			} else if (fl != null && fl.Fields.Count > 0) {
				// Now check for any child fields needing names
				if (string.IsNullOrEmpty(fl.Fields[0].Name)) {
					for (int i = 0; i < fl.Fields.Count; i++) {
						if (string.IsNullOrEmpty(fl.Fields[i].Name))
							fl.Fields[i].Name = string.Format("{0} - {1}", fl.Name, i + 1);
					}
				} else if (fl.Fields.Count > 1 && fl.Fields[0].Name == fl.Fields[1].Name) {
					// assume that if 0 and 1 have the same name, then it was inherited from the parent; just rename kids
					for (int i = 0; i < fl.Fields.Count; i++) {
						fl.Fields[i].Name = string.Format("{0} - {1}", fl.Name, i + 1);
					}
				}
			}

			// If a Subset, label its Objects with the new name.
			if (m is Subset) {
				Subset ss = m as Subset;
				ObjectLabelManager olm;
				foreach (Feature f in ss.Objects) {
					olm = DataManager.Instance.GetLabelManager(f.Field);
					olm.Assign(f, ss.Name);  // store all SSs for an object, to allow multiple subsets of different types to coexist
				}
			}

			// Update also refreshes the property panel when this model is selected.
			Update(m);
		}

		internal string GetNextName(Type type, bool unique)
		{
			return GetNextName(GetTypeInfo(type), unique);
		}

		/// <summary>
		/// Builds "&lt;type name&gt; &lt;NextSuffix&gt;" and then advances NextSuffix; throws for
		/// an unregistered type. With unique set and the name taken, it scans names of this type
		/// made of the prefix plus an integer and goes past the highest. For example, NextSuffix 3
		/// with "Cell 3" and "Cell 7" present gives "Cell 8" and leaves NextSuffix at 9.
		/// </summary>
		internal string GetNextName(TypeInfo tinf, bool unique)
		{
			if (tinf == null) {
				throw new ArgumentException("Not a registered type.");
			}
			string prefix = tinf.Name + " ";  // usually there's an internal name, but not always.
			int suffix = tinf.NextSuffix;
			string name = prefix + suffix;

			if (unique && Find(tinf.Type, name) != null) {
				Hashtable objsOfType = objects[tinf.Type] as Hashtable;
				if (objsOfType == null) {
					return GetValidName(name, tinf.Type);
				}
				int usedSuffix; int id;
				id = suffix;
				foreach (IModel obj in objsOfType.Values) {
					if (obj.Name != null && obj.Name.StartsWith(prefix)
						&& int.TryParse(obj.Name.Substring(prefix.Length), out usedSuffix)) {
						id = Math.Max(id, usedSuffix);
					}
				}
				tinf.NextSuffix = id + 1;
				string oldName = name;
				name = prefix + tinf.NextSuffix;
				Msg.Debug("Renamed from {0} to {1} to enforce unique names.", oldName, name);
			}

			tinf.NextSuffix++;
			return name;
		}

		/// <summary>
		/// Cleans the name. If a model already uses it, StringUtil.AutoRename changes it, starting
		/// at suffix 2, until Find on the type reports it free; the original name's length, or 0,
		/// is passed as AutoRename's last argument. The search is within the given type; when type
		/// is null, Find(name, ref type) sets type to the type that matched, and uniqueness is then
		/// checked within that type.
		/// </summary>
		public string GetValidName(string name, Type type, string origName = "")
		{
			name = CleanupName(name);

			IModel existing = null;
			// If a type was defined, use the strict restriction of finding only within the same type
			// Otherwise do a general verification of uniqueness over the whole project
			if (type != null)
				existing = Find(type, name);
			else
				existing = Find(name, ref type);

			if (existing != null) {
				int suffix = 2;
				StringUtil.AutoRename(ref name, ref suffix, null, 
					(n) => Find(type, n) == null, string.IsNullOrEmpty(origName) ? 0 : origName.Length);
			}

			return name;
		}

		/// <summary>
		/// Applies the name as given, with no cleanup or uniqueness check, and calls Update only if
		/// it changed; throws for a null model or an empty name, and m.Name must be non-null.
		/// </summary>
		public void Rename(IModel m, string newName)
		{
			if (m == null || string.IsNullOrEmpty(newName)) {
				throw new ArgumentException();
			}
			if (!m.Name.Equals(newName)) {
				m.Name = newName;
				Update(m);
			}
		}

		public void AskRename(IModel m)
		{
			AskRename(new[] { m });
		}

		/// <summary>
		/// Shows a rename dialog for each model until an answer of Retry (or None); the remaining
		/// models then reuse that answer without a dialog. OK, Abort and No apply the typed name
		/// directly; Retry and Yes run AssignName on the model's current name; Cancel stops at the
		/// current model and keeps earlier renames.
		/// </summary>
		public void AskRename(IModel[] objs)
		{
			DialogResult answer = DialogResult.OK;
			string newName = "";

			foreach (IModel m in objs) {
				if (answer != DialogResult.Retry && answer != DialogResult.None) {
					using (RenameDialog dialog = new RenameDialog(m.Name, objs.Length > 1 ? RenameDialogMode.Multiple : RenameDialogMode.None)) {
						answer = dialog.ShowDialog();
						newName = dialog.NewName;
					}
					MainForm.Instance.Refresh();
				}
				switch (answer) {
					case DialogResult.OK:     // OK, rename and we're done
					case DialogResult.Abort:  // No Dup; answering No implies end of rename session & "make no change" unless they
					case DialogResult.No:     // already got a rename before seeing a duplicate
						m.Name = newName;
						Update(m);
						break;
					case DialogResult.Retry:  // No Dup + "Yes" = "Apply to All"
					case DialogResult.Yes:
						AssignName(m);
						break;
					case DialogResult.Cancel:
						return;
				}
			}
		}

		/// <summary>
		/// Returns the value reported by base.Remove; cleanupFM also forces a frame manager
		/// cleanup.
		/// </summary>
		public long Remove(IModel m, bool cleanupFM)
		{
			long wasFreed = base.Remove(m);
			if (cleanupFM) {
				FrameManager.Default.ForceCleanup();
			}
			return wasFreed;
		}

		/// <summary>
		/// Removes the first model Find(name) matches across all types and returns it, or null when
		/// no model has that name.
		/// </summary>
		public IModel Remove(string name)
		{
			IModel ret = Find(name);
			base.Remove(ret);
			return ret;
		}

		/// <summary>
		/// Clears the object table directly rather than through Remove, so OnObjectsRemoved is not
		/// run for these models here; then the frame manager is cleared and cleaned, and a full
		/// garbage collection runs.
		/// </summary>
		public void Clear()
		{
			objects.Clear();
			FrameManager.Default.Clear(false);
			FrameManager.Default.ForceCleanup();
			Runtime.GCFullCollect();
		}

		/// <summary>
		/// False for types with no owning module; otherwise the owning module decides.
		/// </summary>
		public bool IsBuildable(Type type)
		{
			SVModule module = GetOwner(type);
			if (module == null) {
				return false;
			}
			return module.IsBuildable(type);
		}

		public IModel BuildDefault(Type type)
		{
			return BuildDefault(type, true);
		}

		/// <summary>
		/// Asks the owning module for a default instance and, when import is set and one was built,
		/// imports it; null for unowned types.
		/// </summary>
		public IModel BuildDefault(Type type, bool import)
		{
			SVModule module = GetOwner(type);
			if (module == null) {
				return null;
			}
			IModel new_obj = module.BuildDefault(type);
			if (import && new_obj != null) {
				Import(new_obj);
			}
			return new_obj;
		}

		/// <summary>
		/// After the base update, redisplays the properties if this model, with a non-empty ID, is
		/// the explorer's selected object.
		/// </summary>
		public override void Update(IModel m)
		{
			base.Update(m);

			// Additional functionality for selection syncing
			if (m != null && m.ID != System.Guid.Empty && MainForm.Instance != null && MainForm.Instance.SVCellObjectExplorer.SelectedObject == m)
				MainForm.Instance.DisplayProperties(m);
		}

		protected override void OnObjectsRegistered(ObjectsEventArgs e)
		{
			int i = 0;  // index for label colors
			// Models without a Uri tag are tagged with the file currently being loaded.
			if (LoadUri != null) {
				foreach (IModel m in e.Objects) {
					if (m.Tags["Uri"] == null) {
						m.Tags["Uri"] = LoadUri;
					}
				}
			}
			// A reducible list has at most one field and is not a BioCT experiment list. At the
			// first one, newObjs is seeded from e.Objects.Slice(i); each reducible list then adds
			// its single field if not already present, and each later object that isn't reducible
			// is appended. e is then replaced with the new array.
			if (reduceFieldList) {
				List<IModel> newObjs = null;
				for (i = 0; i < e.Objects.Length; i++) {
					FieldList fl = e.Objects[i] as FieldList;
					if (fl != null && fl.Fields.Count <= 1 && ! ViewModels.BioCT.BioCTUtil.IsExperimentList(fl)) {
						/* reduce single-Field FieldLists to bare Field, since a FieldList adds nothing & just clutters the ObjectExplorer.
						 * However, we use the FieldList for the unit conversions & a repository for the features & labels automatically assigned to it/the first field.
						 * That certainly is kind of bass-ackwards, and even opposite of the conceptual model we're going to end up with, but
						 * being a multi-field FOV is rather difficult to manage at the Field level, so we need to solve the problem from the FieldList end, so that 
						 * the Field display can transparetly use the appropriate value if its multi or had error.
						 * */
						if (newObjs == null) {
							newObjs = new List<IModel>(e.Objects.Slice(i));
						}
						if (fl.Fields.Count == 1 && ! newObjs.Contains(fl.Fields[0])) {
							// THe 0th field must be added first, per FOVF
							newObjs.Add(fl.Fields[0]);
						}

					} else if (newObjs != null) {
						newObjs.Add(e.Objects[i]);
					}
				}
				if (newObjs != null) {
					e = new ObjectsEventArgs(newObjs.ToArray());
				}
			}
			// Labels are applied only to a leading run of subsets: the loop stops at the first
			// object that isn't a subset or that has the Labeled~ tag. Each subset uses its
			// LabelColor tag if set, otherwise the next color from DataManager.GetLabelColor,
			// counting from 0.
			i = 0;
			foreach (IModel s in e.Objects) {
				Subset ss = s as Subset;
				if (ss == null || ss.Tags.Contains("Labeled~")) break;

				Color c = ss.Tags.Contains("LabelColor") ? (Color)ss.Tags["LabelColor"] : DataManager.GetLabelColor(i++);
				ObjectLabel datLabel = new ObjectLabel(ss.Name, c);
				ObjectLabelManager olm;
				foreach (Feature f in ss.Objects) {
					olm = DataManager.Instance.GetLabelManager(f.Field);
					olm.Assign(f, datLabel);  // store all SSs for an object, to allow multiple subsets of different types to coexist
				}
			}
			
			// Raised with the possibly replaced array, so listeners see reduced lists as bare
			// fields.
			base.OnObjectsRegistered(e);

		}

		/// <summary>
		/// After the base handling, images are deleted and every removed model is dropped from
		/// DataManager.
		/// </summary>
		protected override void OnObjectsRemoved(ObjectsEventArgs e)
		{
			base.OnObjectsRemoved(e);
			Image img;
			foreach (IModel m in e.Objects) {
				img = m as Image;
				if (img != null) {
					img.Delete();
				}
				DataManager.Instance.Remove(m);
			}

		}

		/// <summary>
		/// Unsubscribes itself first, so it runs once per subscription, then takes and clears the
		/// pending batch before removing it; a null batch does nothing.
		/// </summary>
		private void HandleIdleAfterListCleanup(object sender, EventArgs e)
		{
			Application.Idle -= HandleIdleAfterListCleanup;

			List<FieldList> copy = listCleanup;
			if (copy == null)
				return;

			listCleanup = null;
			base.Remove(copy);
		}

		#region Event-related stuff

		[field: NonSerialized]
		public event EventHandler<ObjectsEventArgs> ObjectsLoaded;
		[field: NonSerialized]
		public event EventHandler<EventArgs> LoadStarting;
		[field: NonSerialized]
		public event EventHandler<EventArgs> LoadEnding;
		/// <summary>
		/// Raised by EnforceLoadRestrictions once per loaded model, with the model as sender; a
		/// handler sets Cancel and may set Data to a reason for the log.
		/// </summary>
		public event CancelEventHandler LoadRestricting;

		/// <summary>
		/// When false, EnforceLoadRestrictions returns an empty list without raising
		/// LoadRestricting.
		/// </summary>
		public bool ApplyLoadRestrictions {
			get { return applyLoadRestrictions; }
			set { applyLoadRestrictions = value; }
		}
		public bool ApplySaveRestrictions {
			get { return applySaveRestrictions; }
			set { applySaveRestrictions = value; }
		}
		/// <summary>
		/// When off, AssignName keeps given names as cleaned, and GetNextName doesn't skip numbers
		/// already in use.
		/// </summary>
		public bool EnforceUniqueNames {
			get { return enforceUniqueNames; }
			set { enforceUniqueNames = value; }
		}

		protected virtual void OnLoadStarting(object sender, EventArgs e)
		{
			// The handler is copied to a local before the null check, so removal on another thread
			// between check and call cannot cause a null call.
			EventHandler<EventArgs> handler = LoadStarting;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void OnLoadEnding(object sender, EventArgs e)
		{
			EventHandler<EventArgs> handler = LoadEnding;
			if (handler != null)
				handler(sender, e);
		}

		protected virtual void OnObjectsLoaded(ObjectsEventArgs e)
		{
			EventHandler<ObjectsEventArgs> handler = ObjectsLoaded;
			if (handler != null)
				handler(this, e);
		}

		#endregion

		/// <summary>
		/// Passes the enable string "i" and the handle string "s{&lt;full type name&gt;}" to the
		/// full overload.
		/// </summary>
		public void AddImportMethod(Type importType, string importText, string methodBaseName)
		{
			if (importType == null || importText == null || methodBaseName == null) {
				throw new ArgumentNullException();
			}
			string enableString = "i";
			string handleString = 's' + "{" + importType.FullName + "}";
			AddImportMethod(importType, importText, methodBaseName, enableString, handleString);
		}

		/// <summary>
		/// Adds an item under File &gt; Import &gt; &lt;type name&gt;, creating that submenu on
		/// first use and enabling the import menu; does nothing for unregistered types or when the
		/// import menu is missing. The item's name is methodBaseName followed by
		/// #Enable:&lt;enable&gt;#Handle:&lt;handle&gt;.
		/// </summary>
		public void AddImportMethod(Type importType, string importText, string methodBaseName, string enableString, string handleString)
		{
			if (importType == null || importText == null || methodBaseName == null) {
				throw new ArgumentNullException();
			}

			TypeInfo tInfo = GetTypeInfo(importType);
			if (tInfo == null) {
				return;
			}
			BaseItem fileImportMenu = ToolBarAndMenuManager.Instance.GetSubItem(MainForm.Instance.FileMenu, "FileImportMenu");
			if (fileImportMenu == null) {
				return;
			}
			string menuName = "FileImport" + StringUtil.RemoveSeperators(tInfo.Name, false);
			BaseItem typeMenu = ToolBarAndMenuManager.Instance.GetSubItem(fileImportMenu, menuName);
			if (typeMenu == null) {
				typeMenu = new ButtonItem(menuName, tInfo.Name);
				fileImportMenu.SubItems.Add(typeMenu);
				fileImportMenu.Enabled = true;
			}
			typeMenu.SubItems.Add(new ButtonItem(methodBaseName + string.Format("#Enable:{0}#Handle:{1}", enableString, handleString), importText + "..."));
		}

		/// <summary>
		/// Passes the enable string "i" and the handle string "d{&lt;full type name&gt;}" to the
		/// full overload.
		/// </summary>
		public void AddExportMethod(Type exportType, string exportText, string methodBaseName)
		{
			if (exportType == null || exportText == null || methodBaseName == null) {
				throw new ArgumentNullException();
			}
			string enableString = "i";
			string handleString = 'd' + "{" + exportType.FullName + "}";
			AddExportMethod(exportType, exportText, methodBaseName, enableString, handleString);
		}

		/// <summary>
		/// Only stores the item in exports under the type; HandleSelectedTypeChanged moves the
		/// stored items into File &gt; Export.
		/// </summary>
		public void AddExportMethod(Type exportType, string exportText, string methodBaseName, string enableString, string handleString)
		{
			if (exportType == null || exportText == null || methodBaseName == null) {
				throw new ArgumentNullException();
			}
			TypeInfo tInfo = GetTypeInfo(exportType);
			if (tInfo == null) {
				return;
			}
			ArrayList menu = (ArrayList)exports[exportType];
			if (menu == null) {
				menu = new ArrayList();
				exports[exportType] = menu;
			}
			menu.Add(new ButtonItem(methodBaseName + string.Format("#Enable:{0}#Handle:{1}", enableString, handleString), exportText + "..."));
		}

		/// <summary>
		/// Used by DoLoadWork to switch the explorer's active tree view tab on the tree view's own
		/// thread.
		/// </summary>
		private delegate void TreeSwap(int tab);
		private void treeSwapFunction(int tab)
		{
			MainForm.Instance.SVCellObjectExplorer.ActiveTreeView = MainForm.Instance.SVCellObjectExplorer.AvailableTreeViews[tab];
		}

		/// <summary>
		/// Rebuilds File &gt; Export for the newly selected type. If that type has no items, the
		/// menu is left as is while an object of lastExportType is still selected; otherwise the
		/// active view's model type is used. With no items the menu is emptied and disabled; when
		/// items are added, lastExportType becomes the new selected type, even if the items came
		/// from the view.
		/// </summary>
		protected void HandleSelectedTypeChanged(object sender, EventArgs e)
		{
			SelectedTypeChangedEventArgs args = e as SelectedTypeChangedEventArgs;
			if (args == null || args.OldType == args.NewType) {
				return;
			}
			ArrayList menu = args.NewType == null ? null : exports[args.NewType] as ArrayList;
			if (menu == null) {
				if (MainForm.Instance.SVCellObjectExplorer.HasSelected(lastExportType)) {
					return;
				}
				IView currView = MainForm.Instance.ActiveMdiChild as IView;
				if (currView != null && currView.Model != null) {
					menu = exports[currView.Model.GetType()] as ArrayList;
				}
			}
			BaseItem fileExportMenu = ToolBarAndMenuManager.Instance.GetSubItem(MainForm.Instance.FileMenu, "FileExportMenu");
			if (fileExportMenu == null) {
				return;
			}
			fileExportMenu.SubItems.Clear();
			if (menu != null) {
				fileExportMenu.SubItems.AddRange((BaseItem[])menu.ToArray(typeof(BaseItem)));
				fileExportMenu.Enabled = true;
				lastExportType = args.NewType;
			} else {
				fileExportMenu.Enabled = false;
			}
		}

		/// <summary>
		/// Exact key lookup in exts; null when no operator is mapped, and the extension is not
		/// lowercased here.
		/// </summary>
		public IOperator GetDecoder(string ext)
		{
			IOperator op = null;
			exts.TryGetValue(ext, out op);
			return op;
		}

		/// <summary>
		/// Trims the input; an existing file is loaded with the default policy, otherwise the text
		/// is used as a model name. Null when neither matches.
		/// </summary>
		public IModel FindOrLoad(string s)
		{
			s = s.Trim();
			if (File.Exists(s))
				return Load(s);

			IModel m = Find(s);
			if (m != null)
				return m;

			return null;
		}

		public IModel Load(string path)
		{
			return Load(path, ErrorPolicy);
		}

		/// <summary>
		/// Loads one path and returns the first non-null model; with list loading on, that can be
		/// the group FieldList.
		/// </summary>
		public IModel Load(string path, ErrorPolicy policy)
		{
			IModel[] loaded = Load(new string[] { path }, policy, Settings.LoadMultipleImagesAsList);
			return loaded.FirstNotNull();
		}

		public IModel[] Load(string[] paths)
		{
			return Load(paths, ErrorPolicy, Settings.LoadMultipleImagesAsList);
		}

		/// <summary>
		/// Runs the whole load on the calling thread. Paths are filtered first (svg and db
		/// dropped), and an empty result returns an empty array without raising LoadStarting. Any
		/// exception DoLoadWork stored, from a Nothrow failure or one escaping its main block, is
		/// rethrown here.
		/// </summary>
		public IModel[] Load(string[] paths, ErrorPolicy policy, bool loadAsList, string listName = null)
		{
			paths = Filter(paths);
			if (paths.Length == 0)
				return new IModel[0];
			LoadWorker worker = new LoadWorker(paths, policy, loadAsList, listName, null, mainThreadInvoker);
			DoPreLoadWork(worker);

			DoLoadWork(worker);  // not async.  do the same thing right here

			if (worker.ThrownException != null) {
				throw worker.ThrownException;
			}
			return worker.Models;
		}

		public void StartLoad(string[] paths, out LoadWorker loadWorker, params LoadCompleteEvent[] completeEvents)
		{
			StartLoad(paths, ErrorPolicy, Settings.LoadMultipleImagesAsList, null, out loadWorker, completeEvents);
		}

		/// <summary>
		/// Raises LoadStarting, queues DoLoadWork on the thread pool and returns the worker at
		/// once; when filtering leaves no paths, loadWorker stays null and no callback runs.
		/// </summary>
		public void StartLoad(string[] paths, ErrorPolicy policy, bool loadAsList, string listName, out LoadWorker loadWorker, params LoadCompleteEvent[] completeEvents)
		{
			loadWorker = null;
			paths = Filter(paths);
			if (paths.Length == 0) {
				return; // no need to assign empty array into Models. It starts as null.
			}
			LoadWorker worker = new LoadWorker(paths, policy, loadAsList, listName, completeEvents, this.mainThreadInvoker);
			DoPreLoadWork(worker);
			ThreadPool.QueueUserWorkItem(new WaitCallback(DoLoadWork), worker);
			loadWorker = worker;
		}

		/// <summary>
		/// Opens a registration batch that DoLoadWork's finally closes with EndObjectsRegistered on
		/// the main thread, so the two calls must stay paired.
		/// </summary>
		private void DoPreLoadWork(LoadWorker workArgs) {
			OnLoadStarting(this, new EventArgs());
			// Suppress looping saves
			BeginObjectsRegistered();
		}
		private void DoLoadWork(object loadWorkArgs) {

			// First unpack the args
			LoadWorker worker = (LoadWorker)loadWorkArgs;
			string[] paths = worker.Paths;
			ErrorPolicy policy = worker.Policy;
			bool loadAsList = worker.LoadAsList;
			string listName = worker.ListName;

			List<IModel> models = new List<IModel>();
			bool shouldAbort = false;
			Exception caughtException = null;

			// An empty path array skips loading and grouping but still closes the batch and
			// completes the worker.
			if (paths.Length == 0) {
				shouldAbort = true;
			}

			ProgressJobController controller = new ProgressJobController();
			// A progress dialog is created on the main thread and linked to this controller only
			// if none is open.
			if (!MainForm.Instance.ProgressDialogOpen) {
				mainThreadInvoker.Invoke((Action)(() => {
					GlobalOperations.CreateAndLinkProgressDialog(controller, 1, 1, "Loading");
				}));
			}

			using (IJob job = controller.StartJob(1, "Loading file" + (paths.Length > 1 ? "s" : ""))) {
				try {
					string msg = null;
					if (paths.Length == 1) {
						msg = string.Format("Loading {0}...", FileUtil.GetFileName(paths[0]));

					} else if (paths.Length > 1) {
						msg = string.Format("Loading {0}/{1}: {2}...", 1, paths.Length, FileUtil.GetFileName(paths[0]));
					}
					using (IJob innerJob = controller.StartNestedJob(paths.Length, "Loading files")) {
						// Stops early when shouldAbort is set by a Nothrow failure or by a user
						// choice, or when stopLoading breaks out.
						for (int i = 0; i < paths.Length && !shouldAbort; i++) {
							if (paths.Length > 0) {
								msg = string.Format("Loading {0}/{1}: {2}...", i + 1, paths.Length, FileUtil.GetFileName(paths[i]));
							}
							innerJob.Description = msg;
							bool stopLoading = false;
							// Retry loop for one path: only a Retry answer under the Repeatable
							// policy goes round again; every other outcome breaks out.
							while (true) {
								try {
									Msg.Debug("Loading file " + paths[i] + " ...");
									// Incremental loading is requested only when delayed loading
									// is on and more than one path is being loaded.
									IModel model = LoadOrThrow(paths[i], settings.DelayLoading && !(paths.Length == 1), controller);
									if (model != null) {
										models.Add(model);
										Msg.Debug("Loaded " + paths[i]);

										LogFOVLoadActionHistory(model as FieldList, paths[i]);
									}

									// In CellQuant, a multi-path load stops right after a path
									// containing .nd2 is loaded, keeping the files loaded so far.
									if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant &&
										paths[i].Contains(".nd2") && paths.Length > 1) {
										MessageBox.Show("Only one .nd2 file is loadable at a time.",
											".nd2 File", System.Windows.Forms.MessageBoxButtons.OK,
											System.Windows.Forms.MessageBoxIcon.Information);
										stopLoading = true;
										break;
									}

									break;
								} catch (LowMemoryException lowmem) {
									mainThreadInvoker.Invoke((Action)(() => {
										GlobalInfo.PrintMemEstimate(Msg, "file load", lowmem);

										switch (policy) {
											case ErrorPolicy.Nothrow:
												caughtException = lowmem;
												shouldAbort = true;
												break;
											case ErrorPolicy.Logged:
												break;
											default:
												Msg.Info(GlobalInfo.GetLowMemMessage("to load the file"));
												break;
										}
									}));
									stopLoading = true;
									break;

								} catch (AbortException x) {
									mainThreadInvoker.Invoke((Action)(() => {
										switch (policy) {
											case ErrorPolicy.Repeatable:
											case ErrorPolicy.Interactive:
												if (i > 0) {
													Msg.Info("Loading stopped.  " + i + " out of " + paths.Length + " loaded.");
												} else {
													Msg.Info(x.Message == AbortException.DefaultMessage ? "Load aborted." : x.Message);
												}
												break;
											case ErrorPolicy.Logged:
												Msg.Debug(x);
												break;
											case ErrorPolicy.Nothrow:
												caughtException = x;
												shouldAbort = true;
												break;
										}
									}));
									stopLoading = true;
									break;

								} catch (Exception x) {
									string message = "";
									if (x is System.Reflection.TargetInvocationException && x.InnerException != null) {
										x = x.InnerException;     // still build off of original message
									}
									message = ComposeLoadErrorMessage(paths[i], x);
									switch (policy) {
										case ErrorPolicy.Nothrow:
											caughtException = x;
											shouldAbort = true;
											break;
										case ErrorPolicy.Logged:
											Msg.Debug(x);
											break;
										case ErrorPolicy.Interactive:
											Msg.ErrorWithData(message, x);
											break;
										case ErrorPolicy.Repeatable: {
											Msg.Debug(x);
											DialogResult dr = DialogResult.Cancel;
											mainThreadInvoker.Invoke((Action)(() => {
												dr = MainForm.ShowMessageBox(message, "Error", i < paths.Length - 1 ? MessageBoxButtons.AbortRetryIgnore : MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
											}));
											if (dr == DialogResult.Retry)
												continue;
											if (dr != DialogResult.Ignore)
												shouldAbort = true;
											break;
										}
									}
									break;
								}
							}

							if (stopLoading)
								break;
							// AbortThrow may throw to stop the load; an exception thrown there
							// reaches the outer catch and is stored as ThrownException.
							innerJob.Advance();
							innerJob.AbortThrow();
						}
					}

					// An aborted batch skips grouping, conversion and import.
					if (!shouldAbort) {
						// The first single-field list becomes the group, renamed to listName when
						// one is given. Later single-field lists hand their field to it, are
						// cleared and queued for removal; bare fields are appended, creating the
						// group if needed. Each such merge sets the group's name to listName, and
						// multi-field lists and other models pass through unchanged.
						if (loadAsList) {
							List<IModel> results = new List<IModel>();
							List<IModel> trash = new List<IModel>();   // objects absorbed into FieldLists
							// After loading everything, group them together into a FieldList.
							FieldList flist = null;
							foreach (IModel m in models) {
								FieldList ml = m as FieldList;
								if (ml != null) {
									if (ml.Fields.Count == 1) {
										if (flist == null) {
											flist = ml;
											if (listName != null)
												flist.Name = listName;
										} else {
											flist.Add(ml.Fields[0]);
											ml.Clear();
											trash.Add(ml);
											flist.Name = listName;
										}
									} else {
										results.Add(ml);
									}
								} else if (m is Field) {
									if (flist == null) {
										flist = new FieldList();
									}
									flist.Add((Field)m);
									flist.Name = listName;
									continue;
								} else {
									results.Add(m);
								}
							}
							if (trash.Count > 0) {
								// Free up resources that the FLs were holding on to
								Remove(trash);
							}

							if (flist != null && flist.Fields.Count > 0) {
								// The group goes first and is named through AssignName, so a null
								// listName yields a name taken from its fields or a numbered one.
								results.Insert(0, flist);
								AssignName(flist);
							}

							models = results;
						} else {
							// Without grouping, each bare field is wrapped in its own FieldList
							// named after the field.
							for (int i = 0; i < models.Count; i++) {
								Field f = models[i] as Field;
								if (f != null) {
									models[i] = new FieldList(f);
									AssignName(models[i], f.Name);
								}
							}
						}

						#region Recipe Backwards Compatibility Conversion
						// Recipes the converter can handle are offered for conversion. Accepting
						// replaces the model with the converted one, suffixed _Converted;
						// declining, or a failed conversion, keeps the original.
						for (int i = 0; i < models.Count; i++) {
							var mod = models[i];
							if (mod is IRecipe) {
								IRecipe toConvert = mod as IRecipe;
								if (ApplicationStateModel.RecipeConverter.CanConvert(toConvert)) {
									string convertMsg = string.Format("{0} {1} requires conversion.  Convert the recipe?",
																toConvert.Name, toConvert is IRecipeCollection ? "contains recipes that" : string.Empty);

									var res = MainForm.ShowMessageBox(convertMsg, "Convert recipe",
												System.Windows.Forms.MessageBoxButtons.YesNo,
												System.Windows.Forms.MessageBoxIcon.None,
												System.Windows.Forms.MessageBoxDefaultButton.Button1);
									if (res == DialogResult.Yes) {
										var converted = ApplicationStateModel.RecipeConverter.Convert(toConvert);
										if (converted == null) {
											convertMsg = string.Format("Unabled to convert {0}", toConvert.Name);
											MainForm.ShowMessageBox(convertMsg, "Error converting", System.Windows.Forms.MessageBoxButtons.OK,
																				System.Windows.Forms.MessageBoxIcon.Error,
																				System.Windows.Forms.MessageBoxDefaultButton.Button1);
										} else {
											converted.Name += "_Converted";
											models[i] = converted as IModel;
										}
									}
								}
							}
						}
						#endregion

						#region Invalid data handling

						List<IModel> invalidLoads = new List<IModel>();

						for (int m = 0; m < models.Count; m++) {
							IModel iLoad = models[m];
							if (HasUnlicensedItems(iLoad)) {
								invalidLoads.Add(iLoad);
							}
						}

						// Names are joined as "A, B and C" for three models and "A and B" for two.
						if (invalidLoads.Count > 0) {
							string invalidFilesMsg = "";
							invalidFilesMsg = invalidLoads[0].Name;
							for (int l = 1; l < invalidLoads.Count; l++) {
								if (l < invalidLoads.Count - 1) {
									invalidFilesMsg += ", " + invalidLoads[l].Name;
								} else {
									invalidFilesMsg += " and " + invalidLoads[l].Name;
								}
							}
							invalidFilesMsg += invalidLoads.Count > 1 ? " contain data not licensed for your current software version and weren't added." : " contains data not licensed for your current software version and wasn't added.";

							MainForm.ShowMessageBox(invalidFilesMsg, "Invalid Data Loaded", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);

							foreach (IModel notLicensed in invalidLoads) {
								Remove(notLicensed);
								models.Remove(notLicensed);
							}
						}
						#endregion

						// Restricted models are left out of the results; the rest are imported and
						// announced through ObjectsLoaded.
						List<IModel> notsupported = EnforceLoadRestrictions(models.ToArray(), paths, policy);
						models.RemoveAll(model => notsupported.Contains(model));
						foreach (IModel m in models) {
							Import(m);
						}
						OnObjectsLoaded(new ObjectsEventArgs(models.ToArray()));
					}
				} catch (Exception x) {
					// Any exception from the main block, including the one EnforceLoadRestrictions
					// throws under Nothrow, is stored and handed to the worker.
					caughtException = x;
				} finally {
					// Closes the batch on the main thread with reduceFieldList set, so
					// OnObjectsRegistered reduces lists here; the flag is cleared before
					// LoadEnding is raised.
					this.mainThreadInvoker.Invoke((Action)(() => {
						reduceFieldList = true;

						EndObjectsRegistered(!Runtime.InException);

						reduceFieldList = false;
						OnLoadEnding(this, new EventArgs());
					}));

				}
			}
			Msg.Info("Done.");

			
			// Picks the explorer tab: 0 if any field or field list loaded, otherwise 1 if any
			// recipe or super recipe loaded, otherwise the active tree view's own TabIndex.
			int tabForTree = 2;
			foreach (IModel genModel in models) {
				if (genModel is Field || genModel is FieldList) {
					tabForTree = 0;
				} else if (genModel is IRecipe || genModel is SuperRecipe) {
					if(tabForTree != 0) {
						tabForTree = 1;
					}
				}
			}
			if(tabForTree == 2) {
				tabForTree = MainForm.Instance.SVCellObjectExplorer.ActiveTreeView.TabIndex;
			}

			// Outside CellQuant, and once the tree view has a handle, the tab is switched on the
			// tree view's thread and the loaded models become the selection.
			if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant && MainForm.Instance.SVCellObjectExplorer.ActiveTreeView.IsHandleCreated) {
				MainForm.Instance.SVCellObjectExplorer.ActiveTreeView.Invoke(new TreeSwap(treeSwapFunction), new object[] { tabForTree });
				mainThreadInvoker.Invoke((Action)(() => {
					MainForm.Instance.SVCellObjectExplorer.SelectedObjects = models.ToArray();
				}));
			}

			// Results are stored before Complete so the queued callbacks can read them.
			worker.Models = models.ToArray();
			worker.ThrownException = caughtException;

			worker.Complete();

		}

		/// <summary>
		/// Only recipes count: a RecipeList is checked through each recipe Flatten yields, stopping
		/// at the first unlicensed one; other models return false.
		/// </summary>
		private bool HasUnlicensedItems(IModel checkForUnlicensed) {
			if (checkForUnlicensed is RecipeList) {
				var recipeList = checkForUnlicensed as RecipeList;
				var allRecipes = recipeList.Flatten();
				foreach (var r in allRecipes) {
					if (IsUnlicensedRecipe(r)) {
						return true;
					}
				}
			} else if (checkForUnlicensed is IRecipe) {
				return IsUnlicensedRecipe(checkForUnlicensed as IRecipe);
			}

			// No recipes in model at all? return false
			return false;
		}

		/// <summary>
		/// Unlicensed means the recipe's type has no owning module, or the module manager doesn't
		/// report that module as registered.
		/// </summary>
		private bool IsUnlicensedRecipe(IRecipe checkForLicense) {
			var moduleFound = Instance.GetOwner(checkForLicense.GetType());
			return (moduleFound == null || !moduleManager.IsRegisteredModule(moduleFound));
		}

		/// <summary>
		/// Tries a folder or list reader, then each module's LoadByOwner, then the operator mapped
		/// to the extension, then the super recipe, packet and multi-load fallbacks, and returns
		/// the first result MergeFieldListResults accepts. A path ending in "|name" either names
		/// the new model or merges a loaded field into the existing field of that name.
		/// </summary>
		private IModel LoadOrThrow(string path, bool incrementalLoading, IJobController controller)
		{
			if (string.IsNullOrEmpty(path)) {
				Msg.Debug("Nothing to load.");
				return null;
			}

			IModel loaded = null;
			Exception excep = null;
			string name = null;
			// "a.tif|Well 3" loads a.tif with the name "Well 3"; a '|' at the very start or end
			// stays part of the path, and a blank name counts as none.
			int idx = path.LastIndexOf('|');
			if (idx > 0 && idx < path.Length - 1) {
				name = path.Substring(idx + 1).Trim();
				if (name == "") {
					name = null;
				} else {
					name = CleanupName(name);
				}
				path = path.Substring(0, idx).Trim();
			}
			string ext = FileUtil.GetLastExtensionLower(path);
			bool isFolder = new DirectoryInfo(path).Exists;
			// Rejects only a null result. It sets Uri tags, offers calibration for uncalibrated
			// fields, attaches the delayed-load error handler, and then either names the model or,
			// for a "|name" load matching an existing field, merges into that field.
			Fun<bool> MergeFieldListResults = () => {
				if (loaded == null) {
					return false;
				}
				FieldList fl = loaded as FieldList;
				Field field = loaded as Field;
				if (fl != null && fl.Fields.Count == 1) {
					field = fl.Fields[0];
				}
				// Only a multi-field .nd2 list keeps a Uri tag on the list itself; otherwise the
				// list's tag is removed and the path is tagged on its field.
				if (fl != null) {
					if (fl.Fields.Count > 1 && Path.GetExtension(path) == ".nd2") {
						loaded.Tags["Uri"] = path;
					} else {
						loaded.Tags.Remove("Uri");
					}
				}
				if (field != null) {
					field.Tags["Uri"] = path;
					// Check if the data loaded doesn't have calibration
					if (!IsFieldCalibrated(field) && MainForm.Instance.AllowVisible)
						MainForm.Instance.Invoke((Action<Field>)OpenCalibrationDialog, field);
				}

				#region attaching the delayed-load error handler
				IDelayLoaded deLoad = loaded as IDelayLoaded;
				if (deLoad != null) {
					// Removing before adding keeps the handler from being attached twice if the
					// same model passes through here again.
					deLoad.LoadError -= HandleDelayedLoadError;
					deLoad.LoadError += HandleDelayedLoadError;
				}
				#endregion

				// Without a given name, ForceNameAsFile uses the file name, except for micro*.csv
				// files; otherwise the loader's name is used, then the field's name, then the file
				// name. Folders and recipes keep the whole file name, while other files drop their
				// extension, so "img.tif" becomes "img".
				if (name == null) {
					// micro*.csv files keep the name given by the loader
					string fileName = Path.GetFileName(path).ToLower();
					bool isMicroCsv = fileName.StartsWith("micro") && fileName.EndsWith(".csv");

					if (Settings.ForceNameAsFile && !isMicroCsv) {
						name = isFolder || loaded is IRecipe ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
					} else {
						name = loaded.Name;
						if (string.IsNullOrEmpty(name)) {
							if (field != null && !string.IsNullOrEmpty(field.Name)) {
								name = field.Name;
							} else {
								name = isFolder || loaded is IRecipe ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
							}
						}
					}
					if (name.EndsWith(".dat") || name.EndsWith(".DAT"))
						name = name.Slice(-4);
				} else {
					// A given name matching an existing field merges the new field into it,
					// through its open RecognitionFrame when one exists; the new model is removed,
					// the existing field is returned, and AssignName is skipped.
					if (field != null) {
						Field target = Find(typeof(Field), name) as Field;
						if (target != null) {
							RecognitionFrame rf = ViewManager.Instance.GetTopView(target) as RecognitionFrame;
							if (rf != null) {
								rf.ActiveFov = target;
								rf.MergeFov(field, target.BaseSpan, controller);
							} else {
								RecognitionFrame.MergeFov(target, field, target.BaseSpan, controller);
							}

							Remove(loaded);
							loaded = target;

							// Check if the data loaded doesn't have calibration
							if (!IsFieldCalibrated(target) && MainForm.Instance.AllowVisible)
								MainForm.Instance.Invoke((Action<Field>)OpenCalibrationDialog, target);

							return true;
						}
					}
				}

				// Set on each accepted, non-merged load, so the last loaded file decides whether
				// the BioCT viewer mode is on.
				Settings.IsBioCTViewer = ViewModels.BioCT.BioCTUtil.IsExperimentList(fl);
				AssignName(loaded, name);
				return true;
			};
			// A missing path is retried as a bare file name relative to the current directory,
			// which earlier loads may have changed.
			if (!isFolder && !new FileInfo(path).Exists) {
				if (new FileInfo(Path.GetFileName(path)).Exists) {
					path = Path.GetFileName(path);
				} else {
					throw new FileNotFoundException(string.Format("File not found: {0}", path));
				}
			}
			path = Path.GetFullPath(path);
			if(Settings.QuellUppercaseExtensions)
				FileUtil.QuellUppercaseExtension(path);

			if (isFolder) {
				loaded = LoadList(Filter(Directory.GetFiles(path), ImageFormatUtil.KnownExtensions, true), controller);
			} else {
				// Moves the current directory to the file's folder, so relative entries in list
				// files and the bare-name retry resolve from there.
				Directory.SetCurrentDirectory(Directory.GetParent(path).ToString());
				if (ext == "list" || ext == "lst") {
					loaded = LoadList(Filter(FileUtil.ReadList(path)), controller);
				} else if (ext == "nex") {
					loaded = LoadList(IcsReader.GetNexComponents(path), controller);
				}
			}
			// For a folder or list file the result is returned here; for other files loaded is
			// still null and the modules are tried.
			if (MergeFieldListResults()) {
				return loaded;
			}

			bool unhandled;
			// Low memory and abort errors pass through at once. For .json, .bioct, .aer and .csv
			// paths, any module error, including an unhandled report, is rethrown directly;
			// otherwise the first error is kept in excep and the next module is tried.
			foreach (SVModule module in moduleManager.Modules) {
				try {
					loaded = module.LoadByOwner(path, controller, out unhandled);
					if (unhandled) {
						ext = FileUtil.GetCompleteExtensionLower(path);
						throw new ApplicationException(ext == ""
													   ? "The format of \"" + Path.GetFileName(path) + "\" is not recognizable."
													   : "Unknown file type \"" + ext + "\"");
					}
					if (MergeFieldListResults()) {
						return loaded;
					}
				} catch (LowMemoryException) {
					throw;
				} catch (AbortException) {
					throw;
				} catch (Exception x) {
					if (path.EndsWith(".json") || path.EndsWith(".bioct") || path.EndsWith(".aer") || path.EndsWith(".csv")) {   // coming from a BioCT viewer, so we know better
						throw x;   // The following generic multiloader would only give a useless message
					}
					if (excep == null) {
						excep = x;
					}
				}
			}

			try {
				IOperator dec = null;
				ExternalFile ext_file = null;

				// Folders use the operator mapped to the "/" key.
				if (isFolder) {
					exts.TryGetValue("/", out dec);
					if (dec == null) {
						throw new ApplicationException("No loadable type associated with folder paths");
					}
					ext_file = new ExternalFile();
					ext_file.Uri = path;
				} else {
					string[] keys = new string[this.exts.Count];
					exts.Keys.CopyTo(keys, 0);
					// Picks the exts key that FileUtil.IndexOfBestMatch rates best for the path;
					// with no match, dec stays null and the fallbacks below are used.
					int idxOfBestMatch = FileUtil.IndexOfBestMatch(keys, path);
					if (idxOfBestMatch != -1) {
						dec = exts[keys[idxOfBestMatch]];
					}


					try {
						ext_file = FileIO.ImportFile(path, Settings.DelayLoading);
					} catch (AbortException) {
						throw;
					} catch (Exception x) {
						throw new ApplicationException("Unable to import file: " + x.Message, x);
					}

					if (ext_file == null) {
						throw new ApplicationException("Unable to import file.");

					}
				}

				// Models registered while the operator runs are tagged with this Uri by
				// OnObjectsRegistered.
				LoadUri = ext_file.Uri;
				if (dec != null) {
					// The file input is the first ExternalFile pin, otherwise the first string
					// pin. Boolean pins with known names are set from settings, and other pins are
					// left unset.
					int indexOfp = -1;
					for (int i = 0; i < dec.Inputs.Count; i++) {
						if (((OperatorPin)dec.Inputs[i]).Type == typeof(ExternalFile)) {
							indexOfp = i;
							break;
						}
					}
					if (indexOfp == -1) {
						for (int i = 0; i < dec.Inputs.Count; i++) {
							if (((OperatorPin)dec.Inputs[i]).Type == typeof(string)) {
								indexOfp = i;
								break;
							}
						}
					}
					if (indexOfp == -1) {
						Msg.Debug(PrettyPrinter.FormatState(dec));
						throw new ApplicationException("Unable to determine usage of \"" + dec.Name + "\" for loading.");
					}

					Hashtable ins = new Hashtable();
					ins[dec.Inputs[indexOfp]] = ((OperatorPin)dec.Inputs[indexOfp]).Type == typeof(ExternalFile) ? (object)ext_file : path;
					foreach (OperatorPin pin in dec.Inputs) {
						if (pin.Type == typeof(bool)) {
							switch (pin.Name) {
								case "delay loading":
									ins[pin] = this.settings.DelayLoading;
									break;
								case "incremental":
									ins[pin] = incrementalLoading;
									break;
								case "on demand image frames":
									ins[pin] = this.settings.DelayLoading;
									break;
								case "include objects":
								case "include subsets":
									ins[pin] = Settings.LoadSaveObjectsAndData;
									break;
								default:
									break;
							}
						}
					}
					base.Invoke(dec, ins);
					// The result is read from the operator's first output pin.
					loaded = ins[dec.Outputs[0]] as IModel;
					if (MergeFieldListResults()) {
						return loaded;
					}
				} else {
					// With no operator for the extension, tries a legacy SuperRecipe on the UI
					// thread, then a GZip packet, then MultiLoadOp for files other than .csv. A
					// failed attempt just moves on to the next one, but abort and IO errors end
					// the load. If none works, the first module error or an unknown-format error
					// is thrown.
					IJob job = controller.StartJob(1, string.Format("Loading {0}", path));
					using (job) {
						// Let's try the legacy SuperRecipe here.
						try {
							loaded = loadSuperOnUIThread(path);
							if (MergeFieldListResults()) {
								return loaded;
							}
						} catch (AbortException) {
							throw;
						} catch (IOException) {
							throw;
						} catch (Exception e) {
							// just means it wasn't that kind of file.  That's fine.
						}

						// Let's try the SVenu Packet here, since it's a superset of MIME packaging options.
						try {
							loaded = FileIO.Deserialize(ext_file, CompressionType.GZip);
							if (MergeFieldListResults()) {
								return loaded;
							}
						} catch (AbortException) {
							throw;
						} catch (IOException) {
							throw;
						} catch (Exception e) {
							// just means it wasn't that kind of file.  That's fine.
						}
						if (!(dec is MultiLoadOp) && ext != "csv") { // Hack for CellChid import
							try {
								loaded = Invoke(new MultiLoadOp(), ext_file, false, false, Settings.LoadSaveObjectsAndData, Settings.LoadSaveObjectsAndData, this.ActiveJobController) as IModel;
								if (MergeFieldListResults()) {
									return loaded;
								}
							} catch (AbortException) {
								throw;
							} catch (Exception e) {
								// not a Packet format; fall through to the error below
							}
						}
						if (excep != null) {
							throw excep;
						}
						ext = FileUtil.GetCompleteExtensionLower(path);
						throw new ApplicationException(ext == ""
													   ? "The format of \"" + Path.GetFileName(path) + "\" is not recognizable."
													   : "Unknown file type \"" + ext + "\"");
					}
				}
			} finally {
				// LoadUri is cleared however the block exits.
				LoadUri = null;


			}
			// Reached when the operator produced no model.
			return null;
		}
		#region OpenCalibrationDialog

		/// <summary>
		/// With SaveCalibratedSettings, applies the saved XY, Z and T values and units to the
		/// field; with ShowCalibrationOnLoad, opens a WPF calibration window for it centered on the
		/// application. MergeFieldListResults runs this on the main form's thread.
		/// </summary>
		private static void OpenCalibrationDialog(Field field)
		{

			if (Settings.SaveCalibratedSettings) {
				field.BaseRes = new FourRes(
					ApplicationStateModel.SavedXyValue, ApplicationStateModel.SavedXyValue,
					ApplicationStateModel.SavedZValue, ApplicationStateModel.SavedTValue,
					ApplicationStateModel.SavedDistanceUnit, DistanceUnit.Pixel, ApplicationStateModel.SavedTimeUnit
					);
			}

			if(Settings.ShowCalibrationOnLoad) {
				System.Windows.Window popUpWindow = new System.Windows.Window();

				popUpWindow.Title = "Calibration Properties";
				popUpWindow.ResizeMode = System.Windows.ResizeMode.NoResize;
				popUpWindow.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;

				popUpWindow.Width = 430;
				popUpWindow.Height = 100;

				popUpWindow.SizeToContent = System.Windows.SizeToContent.Height;

				popUpWindow.Content = new CalibrationPropertiesViewer(field);
				GlobalOperations.OpenWpfWindowAtCenterApplication(popUpWindow, true);
			}

		}

		/// <summary>
		/// Only a field with both the Tick time unit and the Pixel XY unit counts as uncalibrated.
		/// </summary>
		private static bool IsFieldCalibrated(Field field)
		{
			return field.BaseRes.TUnit != TimeUnit.Tick || field.BaseRes.XYUnit != DistanceUnit.Pixel;
		}

		#endregion

		/// <summary>
		/// Off the UI thread it calls itself through MainForm.Invoke, so SuperRecipe.Load runs on
		/// the main form's thread.
		/// </summary>
		private static SuperRecipe loadSuperOnUIThread(string path)
		{
			if (MainForm.Instance.InvokeRequired) {
				return (SuperRecipe)MainForm.Instance.Invoke(new Func<IModel>(() => { return loadSuperOnUIThread(path); }));
			}
			bool loadNeeded = true;
			return SuperRecipe.Load(path, loadNeeded);
		}

  /// <summary>
  /// Adds a Load Field record with the path and ZTRange.GetRange to the first field's action
  /// history; null lists and lists without fields are skipped.
  /// </summary>
  private void LogFOVLoadActionHistory(FieldList list, string path) {
    if (list == null) return;
    Field fov = list.Fields != null && list.Fields.Count > 0 ? list.Fields[0] : null;
    if (fov == null) return;

    fov.AddActionHistory(
      new ActionHistoryRecord(HistorySource.PACKAGE,
          "Load Field",
          "",
          DateTime.Now,
          GlobalInfo.ProductVersionText,
          path,
          ZTRange.GetRange(fov),
          0, 0));
  }
  
  /// <summary>
  /// Called when a delay-loaded model reports a load error: shows a message using the model's Uri
  /// tag as the path, removes the model, then throws AbortException back into the code that raised
  /// LoadError.
  /// </summary>
  private void HandleDelayedLoadError(object sender, LoadErrorEventArgs e)
		{
			Exception ex = e.Data;
			if (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) {
				ex = ex.InnerException;
			}
			Msg.Debug(ex);
			string message = ComposeLoadErrorMessage((((IModel)sender).Tags["Uri"] as string), ex);
			MainForm.ShowMessageBox(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			Remove((IModel)sender);
			throw new AbortException("Load aborted.");
		}

		/// <summary>
		/// Raises LoadRestricting once per model; a cancelled model is collected with its reason
		/// (Data, or "Unknown") and set to null in the array. Reasons are logged at Debug under an
		/// interactive policy with the main window visible, otherwise at Info. Cancelled models are
		/// removed, and under Nothrow a DravoNiaException listing the reasons is then thrown.
		/// </summary>
		internal List<IModel> EnforceLoadRestrictions(IModel[] items, string[] paths, ErrorPolicy policy)
		{
			if (!ApplyLoadRestrictions || items.IsNullOrEmpty()) {
				return new List<IModel>();  // return empty list instead of null
			}
			List<IModel> unsupported = new List<IModel>();
			List<string> unsupportedNames = new List<string>();

			for (int i = 0; i < items.Length; i++) {
				if (LoadRestricting != null) {
					DataCancelEventArgs ce = new DataCancelEventArgs(false, null);
					LoadRestricting(items[i], ce);
					if (ce.Cancel) {
						unsupported.Add(items[i]);
						if (ce.Data == null)
							ce.Data = "Unknown";
						unsupportedNames.Add(ce.Data.ToString());

						// Make inaccessible, but not removed or cleaned-up yet. Need to update items[] for following restrictors
						items[i] = null;
					}
				}
			}

			string msg = null;
			if (unsupportedNames.Count > 0) {
				msg = StringUtil.FormatList(unsupportedNames, "\n");
				Level level = Level.Info;
				if (policy == ErrorPolicy.Interactive || policy == ErrorPolicy.Repeatable) {
					if (MainForm.Instance.AppForm.Visible) {
						level = Level.Debug;
					}
				}
				Msg.Log(level, msg);
			}

			if (unsupported.Count > 0) {
				Remove(unsupported);
				if (policy == ErrorPolicy.Nothrow)
					throw new DravoNiaException(StringUtil.FormatList(unsupportedNames, "\n"), true);
			}

			return unsupported;
		}

		#region for non-FM-compatible reader (Unit: FieldList); won't be using for further FM-Compatible reader development

		/// <summary>
		/// Loads each path through LoadOrThrow into a new FieldList, checking AbortThrow before
		/// each one. Bare fields and single-field lists give their field, and any other result is
		/// removed; incremental loading is used only for more than one path, and null or empty
		/// input returns null.
		/// </summary>
		private FieldList LoadList(string[] paths, IJobController controller)
		{
			if (paths.IsNullOrEmpty())
				return null;

			bool delay = Settings.DelayLoading && !(paths.Length == 1);
			FieldList fl = new FieldList();

			using (IJob job = controller.StartNestedJob(1, "Loading list...")) {
				for (int i = 0; i < paths.Length; i++) {
					job.AbortThrow();

					IModel model = LoadOrThrow(paths[i], delay, controller);
					if (model is Field) {
						fl.Add((Field)model);
					} else if (model is FieldList && ((FieldList)model).Fields.Count == 1) {
						fl.Add(((FieldList)model).Fields[0]);
					} else {
						Remove(model);
					}
				}
			}
			return fl;
		}
		#endregion



		#endregion
		#region Public Static Functions

		public static string ComposeLoadErrorMessage(string path, Exception x)
		{
			return ComposeFileErrorMessage("load", path, x);
		}

		public static string ComposeSaveErrorMessage(string path, Exception x)
		{
			return ComposeFileErrorMessage("save", path, x);
		}

		/// <summary>
		/// For an ApplicationException wrapping a user-context exception, uses the inner message
		/// plus the next inner one if it is also user-context. A FileNotFoundException gives "File
		/// not found: &lt;path&gt;", and other user-context exceptions give their own message.
		/// Unless it already contains "unable to &lt;verb&gt;", the message is prefixed, so verb
		/// load, path C:\d\a.tif and "Bad header" give "Unable to load a.tif.\n\nBad header".
		/// </summary>
		public static string ComposeFileErrorMessage(string verb, string path, Exception x)
		{
			verb = verb.ToLower();
			string message = null;
			if (x is ApplicationException && MainForm.IsWithinUserContext(x.InnerException)) {
				message = x.InnerException.Message;
				if (MainForm.IsWithinUserContext(x.InnerException.InnerException)) {
					message = message + "\n\n" + ((Exception)x.InnerException.InnerException).Message;
				}
			} else {
				if (x is FileNotFoundException) {
					return "File not found: " + path;
				}
				if (MainForm.IsWithinUserContext(x)) {
					message = x.Message;
				}
			}
			if (message == null || message.ToLower().IndexOf("unable to " + verb) == -1) {
				string filename = null;
				// Path.GetFileName can throw on invalid path characters; the message then says
				// "file" instead of a name.
				try {
					if (path != null) {
						filename = Path.GetFileName(path);
					}
				} catch {
				}
				message = string.Format("Unable to {0} {1}{2}", verb, string.IsNullOrEmpty(filename) ? "file" : filename, string.IsNullOrEmpty(message) ? "" : ".\n\n" + message);
			}
			return message;
		}

		#endregion

		public static ObjectManager Instance
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return ObjectManager.instance; }
		}

		public override bool IsReady
		{
			get { return true; }
		}

		/// <summary>
		/// Drops paths ending in .svg or .db.
		/// </summary>
		private static string[] Filter(string[] paths)
		{
			return Filter(paths, new string[] { "svg", "db" }, false);
		}

		/// <summary>
		/// Trims whitespace and surrounding quotes from each path in place, so the caller's array
		/// changes, and skips nulls. A path is dropped and noted in the log when "its last
		/// extension matches exts, case-insensitively" differs from includeOnly, so false removes
		/// the listed extensions and true keeps only them.
		/// </summary>
		private static string[] Filter(string[] paths, string[] exts, bool includeOnly)
		{
			if (paths == null) {
				return new string[0];
			}
			List<string> filtered = new List<string>(paths.Length);
			for (int i = 0; i < paths.Length; i++) {
				if (paths[i] != null) {
					paths[i] = paths[i].Trim().Trim(new char[]{'\'', '"'});
					bool matched = false;
					string sthis = FileUtil.GetLastExtension(paths[i]);
					foreach (string s in exts) {
						if (sthis.Equals(s, StringComparison.OrdinalIgnoreCase)) {
							matched = true;
							break;
						}
					}
					if (matched ^ includeOnly) {
						Msg.Note("Ignoring " + paths[i]);
					} else {
						filtered.Add(paths[i]);
					}
				}
			}
			return filtered.ToArray();
		}
	}

	#endregion
}
#pragma warning restore 1591 // Enable warnings about missing XML comments
