/*
 * Holds named, ordered lists of RangeColor entries and maps a number to the colour of the first
 * enabled range that contains it. Tables are saved to and loaded from UTF-8 text files. A
 * file-backed table is registered in the shared static Library, with at most one table per path.
 * The nested configurator keeps the library as a ';'-joined list of paths and reloads it from such
 * a list. Saved is cleared by renaming, by editing the colour list or an entry, and by losing the
 * path, and ListName shows an asterisk while a table is unsaved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using DravoNia.Utility;
using SColor = System.Drawing.Color;
namespace ValbeVio.MainGUI.Plots
{
	public class RangeColorTable : ViewModelBase
	{
		public const string NameKey = "Name", ListNameKey = "ListName", PathKey = "Path", SavedKey = "Saved";
		private string name;
		private string listName;
		private string path;
		private bool saved;

		public static readonly ObservableCollection<RangeColorTable> Library = new ObservableCollection<RangeColorTable>();
		public static readonly ObservableCollection<RangeColorTable> Deleted = new ObservableCollection<RangeColorTable>();
		/// <summary>
		/// Reading gives the ';'-joined non-blank paths of all library tables. Writing empties the
		/// library and loads each path again, and Load registers each table by default.
		/// </summary>
		public class RangeColorTableConfigurator : Configurator
		{
			public RangeColorTableConfigurator() : base(typeof(RangeColorTable).Name)
			{
			}
			public override string[] Keys
			{
				get { return new string[] { "Library" }; }
			}
			public override object this[string key]
			{
				get { return string.Join(";", (from table in Library select table.Path).Where(path => !string.IsNullOrWhiteSpace(path))); }
				set
				{
					string[] paths = value.ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					Library.Clear();
					foreach (string path in paths)
					{
						// A file that fails to load is skipped, so the rest of the paths still
						// load.
						try { Load(path); }
						catch { }
					}
				}
			}
		}
		/// <summary>
		/// A configurator instance is created once, when the class is first used.
		/// </summary>
		static RangeColorTable()
		{
			new RangeColorTableConfigurator();
		}
		public string Name
		{
			get { return name; }
			set
			{
				if (value == name) return;
				name = value;
				UpdateListName();
				OnPropertyChanged(NameKey, ListNameKey);
				Saved = false;
			}
		}
		public string ListName
		{
			// For example, an unsaved table whose list name is "Table 2" is shown as "Table 2*".
			get { return Saved ? listName : listName + "*"; }
		}
		public string Path
		{
			get { return path; }
			set
			{
				if (value == path) return;
				path = value;
				OnPropertyChanged(PathKey);
				if (value == null)
					Saved = false;
			}
		}
		private ObservableCollection<RangeColor> colors = new ObservableCollection<RangeColor>();
		public ObservableCollection<RangeColor> Colors
		{
			get { return colors; }
		}
		public bool Saved
		{
			get { return saved; }
			set
			{
				if (value == saved) return;
				saved = value;
				OnPropertyChanged(SavedKey, ListNameKey);
			}
		}
		private static int NextSuffix = 1;
		public RangeColorTable(bool autoName = false)
		{
			if (autoName)
				Name = GetNextName();
			Colors.CollectionChanged += HandleColorsChanged;
		}
		private void HandleColorsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Reset actions can leave OldItems or NewItems null, so empty lists stand in to keep
			// both loops valid.
			System.Collections.IList oldItems = e.OldItems ?? new object[0];
			System.Collections.IList newItems = e.NewItems ?? new object[0];
			foreach (System.ComponentModel.INotifyPropertyChanged oldCollectionItem in oldItems)
				oldCollectionItem.PropertyChanged -= HandleColorPropertyChanged;
			foreach (System.ComponentModel.INotifyPropertyChanged newCollectionItem in newItems)
			{
				newCollectionItem.PropertyChanged -= HandleColorPropertyChanged; // in case it has been added twice
				newCollectionItem.PropertyChanged += HandleColorPropertyChanged;
			}
			OnPropertyChanged();
			Saved = false;
		}
		private void HandleColorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OnPropertyChanged();
			Saved = false;
		}
		public SColor GetColor(double value)
		{
			return GetColor(value, SColor.Empty);
		}
		/// <summary>
		/// Ranges are checked in list order, so when ranges overlap, the earliest enabled match
		/// wins.
		/// </summary>
		public SColor GetColor(double value, SColor notFound)
		{
			foreach (RangeColor rc in Colors)
				if (rc.Enabled && rc.Contains(value))
					return rc.Color;
			return notFound;
		}
		public override string ToString()
		{
			return Colors.FormatList(" ", "<{0}>");
		}
		public RangeColorTable Save(string path = null, bool register = true)
		{
			return Save(this, path ?? Path, register);
		}
		/// <summary>
		/// A table without a name takes the file's base name. The name is written on the first line
		/// and each colour entry on a line of its own, and then the table is marked saved.
		/// </summary>
		public static RangeColorTable Save(RangeColorTable table, string path, bool register = true)
		{
			if (string.IsNullOrWhiteSpace(table.Name))
				table.Name = FileUtil.GetBaseName(path);
			string[] lines = new string[table.Colors.Count + 1];
			lines[0] = "\"{}\"".With(table.Name);
			for (int i = 0; i < table.Colors.Count; i++)
				lines[i + 1] = table.Colors[i].ToString();
			File.WriteAllLines(path, lines, Encoding.UTF8);
			table.Saved = true;
			if (!register) return table;
			return table.Register(path);
		}
		/// <summary>
		/// Reading stops at the first line that contains '{'. Text after '#' is dropped, and blank
		/// lines are skipped. The first quoted line names the table. Any other line that
		/// RangeColor.TryParse rejects is silently ignored.
		/// </summary>
		public static RangeColorTable Load(string path, bool register = true)
		{
			RangeColorTable table = new RangeColorTable(false);
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				string trimmedLine = line;
				if (trimmedLine.IndexOf('{') != -1)
					break;
				int commentIndex = trimmedLine.IndexOf('#');
				if (commentIndex != -1)
					trimmedLine = StringUtil.Slice(trimmedLine, commentIndex);
				trimmedLine = trimmedLine.Trim();
				if (trimmedLine == "") continue;
				if (table.Name == null && trimmedLine.StartsWith("\"") && trimmedLine.EndsWith("\""))
					table.Name = StringUtil.Slice(trimmedLine, 1, -1);
				else
				{
					RangeColor rangeColor;
					if (RangeColor.TryParse(trimmedLine, out rangeColor))
						table.Colors.Add(rangeColor);
				}
			}
			if (table.Name == null)
				table.Name = FileUtil.GetBaseName(path);
			table.Saved = true;
			if (!register) return table;
			return table.Register(path);
		}
		private void UpdateListName()
		{
			// The table's own current list name is excluded, so a rename is only checked against
			// the other library tables.
			var existing = (from rct in Library select rct.listName).Where(n => n != listName);
			string name = (Name ?? "").Trim();
			int startIndexEdit = 2;
			StringUtil.AutoRename(ref name, ref startIndexEdit, null,
				n =>
				{
					return !existing.Contains(n);
				}, Name.Length);
			listName = name;
		}
		/// <summary>
		/// NextSuffix is static and only grows. For example, if the library holds "Table 1" and
		/// NextSuffix is 1, the result is "Table 2" and NextSuffix ends at 3.
		/// </summary>
		public string GetNextName()
		{
			var existingNames = from table in Library select table.Name;
			string name;
			do name = string.Format("Table {0}", NextSuffix++);
			while (existingNames.Contains(name));
			return name;
		}
		/// <summary>
		/// Path is blanked first, so the search below cannot match this table itself. Another table
		/// that holds the same path loses it, which also marks that table unsaved.
		/// </summary>
		public RangeColorTable Register(string path)
		{
			if (string.IsNullOrWhiteSpace(path)) return this;
			Path = "";
			int existingLibraryIndex = Library.FindIndex(table => table.Path == path);
			if (existingLibraryIndex != -1)
				Library[existingLibraryIndex].Path = null;
			if (!Library.Contains(this))
				Library.Add(this);
			Path = path;
			return this;
		}
		public RangeColorTable Unregister()
		{
			Library.Remove(this);
			return this;
		}
	}
}
