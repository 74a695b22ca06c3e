/*
 * Backs an editor for range color tables. The Library and Deleted collections are static on
 * RangeColorTable and shared by every instance. The table being edited is the Table of a settings
 * object passed to the constructor. The constructor creates the relay commands first, then binds
 * them to the table operations and the color operations. The table operations are new, delete with
 * an undo list, restore, load and save through the common file dialogs, and erase from disk. The
 * color operations act on the edited table's Colors and track SelectedColor. When no table is set
 * and the library has tables, AutoSelectTable picks the first one by name and disables the
 * settings. It runs at construction and after every library change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using DravoNia.Utility;
using System.Collections.Specialized;
using System.IO;
using DravoNia.Modeling;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Plots
{
    public class RangeColorEditorViewModel : ViewModelBase
    {
        public ObservableCollection<RangeColorTable> Library { get { return RangeColorTable.Library; } }

        /// <summary>
        /// The setter is private, so the settings reference is fixed for the view model's life. The
        /// editor changes only its Table and Enabled.
        /// </summary>
        public RangeColorTableSettings Selected { get; private set; }

        public const string SelectedColorKey = "SelectedColor";
        private RangeColor selectedColor;
        public RangeColor SelectedColor
        {
            get { return this.selectedColor; }
            set
            {
                // Change notification is raised only for a different color. Assigning the current
                // color again is silent.
                if (value != this.selectedColor)
                {
                    this.selectedColor = value;
                    this.OnPropertyChanged(SelectedColorKey);
                }
            }
        }

        public ObservableCollection<RangeColorTable> Deleted { get { return RangeColorTable.Deleted; } }

        public RangeColorEditorViewModel(RangeColorTableSettings model)
        {
            this.InitCommands();

            this.Selected = model;

            this.AutoSelectTable();

            // This re-runs auto selection on any library change. If no table is selected when one
            // is added to the library, a table gets picked then.
            this.Library.CollectionChanged += delegate(object o, NotifyCollectionChangedEventArgs e)
            {
                this.AutoSelectTable();
            };
        }

        public RelayCommand NewTableCommand { get; private set; }
        public RelayCommand DeleteTableCommand { get; private set; }
        public RelayCommand RestoreTableCommand { get; private set; }
        public RelayCommand LoadTableCommand { get; private set; }
        public RelayCommand SaveTableCommand { get; private set; }
        public RelayCommand EraseTableCommand { get; private set; }
        public RelayCommand AddColorCommand { get; private set; }
        public RelayCommand RemoveColorCommand { get; private set; }
        public RelayCommand MoveUpColorCommand { get; private set; }
        public RelayCommand MoveDownColorCommand { get; private set; }
        

        private void InitCommands()
        {
            this.NewTableCommand = new RelayCommand(this.NewTable);
            this.DeleteTableCommand = new RelayCommand(this.DeleteTable);
            this.RestoreTableCommand = new RelayCommand(this.RestoreTable);
            this.LoadTableCommand = new RelayCommand(this.LoadTable);
            this.SaveTableCommand = new RelayCommand(this.SaveTable);
            this.EraseTableCommand = new RelayCommand(this.EraseTable);
            this.AddColorCommand = new RelayCommand(this.AddColor);
            this.RemoveColorCommand = new RelayCommand(this.RemoveColor);
            this.MoveUpColorCommand = new RelayCommand(this.MoveUpColor);
            this.MoveDownColorCommand = new RelayCommand(this.MoveDownColor);
        }

        public void NewTable()
        {
            bool libraryIsEmpty = true;
            RangeColorTable table  = new RangeColorTable(libraryIsEmpty);
            // The new table joins the shared library and becomes the edited table at once.
            RangeColorTable.Library.Add(table);
            this.Selected.Table = table;
        }

        public void DeleteTable()
        {
            // Deleted works as an undo history capped at 10 tables. The eleventh entry drops the
            // oldest, at index 0. For example, after 12 deletions, tables 3 to 12 remain, and
            // RestoreTable returns table 12 first.
            this.Deleted.Add(this.Selected.Table);

            if (this.Deleted.Count > 10)
            {
                this.Deleted.RemoveAt(0);
            }

            // The table is stored in Deleted before Unregister is called, so RestoreTable can add
            // it back to the library later.
            this.Selected.Table.Unregister();
        }

        public void RestoreTable()
        {
            // Nothing to restore when nothing has been deleted.
            if (this.Deleted.Count == 0)
            {
                return;
            }
            // Restoring is last-in, first-out. The newest deleted table is taken off the end,
            // re-added to the library and made the edited table.
            RangeColorTable table = this.Deleted.Last();
            this.Deleted.RemoveAt(this.Deleted.Count - 1);
            RangeColorTable.Library.Add(table);
            this.Selected.Table = table;
        }

        public void LoadTable()
        {
            // A cancelled or failed load returns null, which keeps the current table.
            this.Selected.Table = LoadRangeColors() ?? this.Selected.Table;
        }

        public void SaveTable()
        {
            SaveRangeColors(this.Selected.Table);
        }

        public void EraseTable()
        {
            RangeColorTable table = this.Selected.Table;
            // The file is deleted and Path cleared only when a file exists at Path. Unregister
            // runs either way.
            if (File.Exists(table.Path))
            {
                File.Delete(table.Path);
                table.Path = null;
            }
            table.Unregister();
        }

        public void AddColor()
        {
            RangeColor color = new RangeColor();
            this.Selected.Table.Colors.Add(color);
            // The new color is selected, so the remove and move commands act on it right away.
            this.SelectedColor = color;
        }

        public void RemoveColor()
        {
            ObservableCollection<RangeColor> colors = this.Selected.Table.Colors;
            // IndexOf gives -1 when SelectedColor is null or belongs to another table, and then
            // the command does nothing.
            int index = colors.IndexOf(this.SelectedColor);
            if (index >= 0)
            {
                colors.RemoveAt(index);
                // The selection moves to the color that took the removed one's place, or to the
                // new last color if the last one was removed. For example, removing index 2 of 3
                // selects the new index 1. If the list becomes empty, SelectedColor keeps the
                // removed color.
                if (index < colors.Count)
                {
                    this.SelectedColor = colors[index];
                }
                else if (colors.Count > 0)
                {
                    this.SelectedColor = colors[colors.Count - 1];
                }
            }
        }

        // Increases priority - lower index
        public void MoveUpColor()
        {
            ObservableCollection<RangeColor> colors = this.Selected.Table.Colors;
            int index = colors.IndexOf(this.SelectedColor);
            // Index 0 already has the highest priority, so it can't move up. An index of -1 is
            // excluded too.
            if (index > 0)
            {
                colors.Move(index, index - 1);
            }
        }

        // Decreases priority - higher index
        public void MoveDownColor()
        {
            ObservableCollection<RangeColor> colors = this.Selected.Table.Colors;
            int index = colors.IndexOf(this.SelectedColor);
            // The last color can't move down. -1 (color not found) is excluded by the first test.
            if (index >= 0 && index < colors.Count - 1)
            {
                colors.Move(index, index + 1);
            }
        }

        private void AutoSelectTable()
        {
            if (this.Selected.Table == null && this.Library.Count > 0)
            {
                // The settings are disabled before the table is assigned, so an auto-picked table
                // starts inactive.
                this.Selected.Enabled = false; // should not be active by default

                // The table chosen is the first one in alphabetical order of Name, not the first
                // in library order.
                this.Selected.Table = this.Library.OrderBy(table => table.Name).First();
            }
        }

        /// <summary>
        /// Returns null in two cases: silently when the dialog is cancelled, and after logging the
        /// exception and showing an error when loading fails.
        /// </summary>
        public static RangeColorTable LoadRangeColors()
        {
            string title = "Load Range Colors";
            string[] filters = { "Range color table" };
            string[] extensions = { "txt" };

            if (!CommonFileDialog.OpenFile(title, filters, extensions))
            {
                return null;
            }

            RangeColorTable table = null;
            try
            {
                table = RangeColorTable.Load(CommonFileDialog.OpenFileName, true);
            }
            catch (Exception e)
            {
                MainForm.Debug(e);
            }

            // This also catches Load returning null without throwing.
            if (table == null)
            {
                MainForm.Error("Unable to load");
            }

            return table;
        }

        /// <summary>
        /// With no suggested name, the table's current Path is offered. Returns the result of
        /// table.Save, or null when the dialog is cancelled or saving throws.
        /// </summary>
        public static RangeColorTable SaveRangeColors(RangeColorTable table, string suggestedFileName = null)
        {
            if (suggestedFileName == null)
            {
                suggestedFileName = table.Path;
            }

            if (!CommonFileDialog.SaveFile("Save Range Colors", "Range color table", new string[] { "txt" }, suggestedFileName))
            {
                return null;
            }

            try
            {
                return table.Save(CommonFileDialog.SaveFileName);
            }
            catch (Exception e)
            {
                MainForm.Debug(e);
                MainForm.Error("Unable to save");
            }

            return null;
        }
    } // RangeColorEditorViewModel
}
