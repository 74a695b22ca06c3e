/*
 * Provides a recipe editor window that records, for each channel and mask of a field of view, the
 * file paths to export to, and then exports or updates the recipe. The Model setter turns a recipe
 * into a placeholder Field whose channel and mask tabs mirror the recipe's indices, so the
 * inherited viewer shows one tab per entry. Selecting a tab calls populateListBox, which loads
 * that entry's paths and flags into the IO panel; panel edits flow back into the recipe through
 * exportParametersChanged. The updating flag keeps those two paths from feeding each other, and
 * recipeToUpdate holds a clone used to roll back edits on close.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;

using DevComponents.DotNetBar;

using ValbeVio.SVInterface;
using ValbeVio.SVInterface.Recipes;
using ValbeVio.SVInterface.Utility;

using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Imaging;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Modules;

using SVInterface.Views.SupportControls;

namespace ValbeVio.SVInterface.Views
{
	public class FovExportFrame : RecipeFrame
	{
		private FovIOPanel fovIOPanel;
		private OptionsPanel optionsPanel;
		private BottomPanel bottomPanel;
		
		////////////////////////////////////////////////////////////////////////////////
		protected FovExportRecipe recipe;
		/// <summary>
		/// Clone of the recipe passed in for update; non-null also marks update mode, and OnClosing
		/// restores its channel table unless Apply has cleared it first.
		/// </summary>
		protected FovExportRecipe recipeToUpdate;
		/// <summary>
		/// Only read and written through TemplateFov; SetTemplate does not assign it.
		/// </summary>
		protected Field template;
		/// <summary>
		/// True while populateListBox writes into the panel, so the resulting ParametersChanged
		/// events are ignored rather than written back into the recipe.
		/// </summary>
		protected bool updating;

		public override DravoNia.Modeling.IModel Model
		{
			get
			{
				return this.recipe;
			}
			set
			{
				// A non-recipe model such as a Field goes straight to the base viewer and leaves
				// the current recipe untouched; SetTemplate relies on this.
				if( value != null && !( value is FovExportRecipe ) )
				{
					base.Model = value;
					return;
				}

				this.recipe = ( FovExportRecipe ) ( value == null ? new FovExportRecipe() : value );
				Field @field = new Field();
				Image channel, mask;

				// Example: a recipe with channels 0 and 1, where channel 1 has an unnamed mask 0,
				// yields tabs "Channel 0", "Channel 1" and a mask tab "Mask 0" under channel 1,
				// unless names are stored.
				foreach( int ch in this.recipe.GetChannelIndices() )
				{
					channel = new Image();
					channel.Name = ( string ) this.recipe[ ch, -1, FovIOParam.Name ] ?? string.Format( "Channel {0}", ch );
					@field.Channels.Add( channel );

					foreach( int m in this.recipe.GetMaskIndices( ch ) )
					{
						// Index -1 addresses the channel itself, so it is skipped here; masks
						// without a recipe entry get no tab.
						if( m != -1 && this.recipe[ ch, m ] != null )
						{
							mask = new Image();
							mask.Name = ( string ) this.recipe[ ch, m, FovIOParam.Name ] ?? string.Format( "Mask {0}", m );
							ImagingUtility.AddMask( @field, mask, ch );
						}
					}
				}

				base.Model = @field;

				string rootPath = ( this.recipe[ FovIOParam.RootPath ] as string ) ?? string.Empty;				
				// These panel controls must already exist, so the constructor creates fovIOPanel
				// before its first Model assignment.
				this.fovIOPanel.pathTextBox.Text = rootPath;
				this.fovIOPanel.pathCheckBox.Checked = ( bool ) ( this.recipe[ FovIOParam.IsRelativePath ] ?? false );

				//
				// Update GUI
				//
				this.Title = this.recipe.Name;
				this.Init();
			}
		}

		protected bool IsRelativePath
		{
			get
			{
				// The checkbox is the source of truth, so the setter below sees the new value as
				// soon as it has set the checkbox.
				return this.fovIOPanel.pathCheckBox.Checked;
			}
			set
			{
				this.fovIOPanel.pathCheckBox.Checked = value;

				// Items are copied out before clearing so each PathEx can be re-added with the new
				// display mode, which makes the list box redraw its text.
				ArrayList paths = new ArrayList( this.fovIOPanel.pathListBox.Items );
				this.fovIOPanel.pathListBox.BeginUpdate();
				this.fovIOPanel.pathListBox.Items.Clear();

				foreach( PathEx path in paths )
				{
					if( path == null )
					{
						continue;
					}

					path.DisplayMode = this.IsRelativePath ? PathEx.PathDisplayMode.Relative : PathEx.PathDisplayMode.Absolute;
					this.fovIOPanel.pathListBox.Items.Add( path );				
				}

				this.fovIOPanel.pathListBox.EndUpdate();

				// Persists the choice so the Model setter can restore the checkbox later.
				this.recipe[ FovIOParam.IsRelativePath ] = value;
			}
		}

		protected override void HandleLastClickedTabItemChanged( object sender, EventArgs e )
		{
			base.HandleLastClickedTabItemChanged( sender, e );
			// Reloads the path list for the newly clicked channel or mask tab.
			this.populateListBox();
		}

		public Field TemplateFov
		{
			get
			{
				return this.template;
			}
			set
			{
				this.template = value;
			}
		}
		////////////////////////////////////////////////////////////////////////////////
		public FovExportFrame() 
			: base()
		{
			RecognitionFrame.Msg.Source = "FovExportFrame";
			base.BeginUpdate();

			// Configure ImagesTabControl
			this.fovIOPanel = new FovIOPanel();
			this.fovIOPanel.replicateCheckBox.Text = "Save all T frames";
			this.fovIOPanel.replicateCheckBox.Enabled = false;
			base.ImagesTabControl = this.fovIOPanel;
			
			// Configure ConfigTabControl
			this.optionsPanel = new OptionsPanel();
			base.ConfigTabControl = this.optionsPanel;

			// Configure tab panel
			this.imagesTabItem.Visible = true;
			this.dataTabItem.Visible = false;
			base.VisibleMainTab = MainTab.Images;
			this.fovIOPanel.pathListBox.AllowDrop = false;

			// Remove image monitoring bars
			this.viewer.Controls.Remove( this.viewer.TBar );
			this.viewer.Controls.Remove( this.viewer.ZBar );

			// Disable drag and drop
			this.chanTabStrip.AllowDrop = false;
			this.maskTabStrip.AllowDrop = false;

			// Replace with a new recipe
			FovExportRecipe recipe = new FovExportRecipe();
			recipe.Name = "Fov Export Recipe";
			// Builds the initial placeholder tabs; the recipe constructor overload replaces this
			// recipe afterwards.
			this.Model = recipe;

			// Replace with new bottom panel
			this.bottomPanel = new BottomPanel();
			this.bottomPanel.Dock = DockStyle.Bottom;
			this.bottomPanel.ApplyLabelStyle();
			this.bottomPanel.applyButton.Text = "Export";
			this.bottomPanel.applyButton.Click += new EventHandler( this.applyButton_Click );
			this.bottomPanel.cancelButton.Click += new EventHandler( this.cancelButton_Click );

			// Insert bottom panel before the right side panel
			if( this.rightSidePanel != null )
			{
				// Removing the right side panel and splitter and re-adding them after the bottom
				// panel changes their position in the Controls collection, which WinForms uses as
				// docking order.
				this.mainPanel.Controls.Remove( this.rightSidePanel );
				this.mainPanel.Controls.Remove( this.rightSidePanelSplitter );
				this.mainPanel.Controls.Add( this.bottomPanel );
				this.mainPanel.Controls.Add( this.rightSidePanelSplitter );
				this.mainPanel.Controls.Add( this.rightSidePanel );
			}

			this.optionsPanel.loadListRadioButton.Visible = false;
			this.optionsPanel.allChannelsCheckBox.Visible = false;
			this.chartPanelSplitter.Visible = false;
			this.vertSplitter.Expanded = false;
			
			// Hook up event handler
			this.fovIOPanel.ParametersChanged += new EventHandler( this.exportParametersChanged );
			this.fovIOPanel.clearButton.Click += new EventHandler( this.clearButton_Click );

			// Thumbnails panel drag and drop
			this.gallery.Parent.AllowDrop = true;
			this.gallery.Parent.DragEnter += new DragEventHandler( thumbnailsPanel_DragEnter );
			this.gallery.Parent.DragDrop += new DragEventHandler( thumbnailsPanel_DragDrop );

			this.fovIOPanel.pathListBox.KeyUp += new KeyEventHandler( HandlePathListBoxKeyUp );

			// Update tool bars etc
			base.EndUpdate();

			// Keep recipe names in sync with renamed tabs
			this.viewer.TabItemRenamed += new EventHandler<ChannelMaskRenameEventArgs>(viewerPanel_TabItemRenamed);
		}		
		
		public FovExportFrame( FovExportRecipe recipe )
			: this()
		{
			// The clone is kept so edits can be undone if the window closes without Update.
			this.recipeToUpdate = recipe.Clone() as FovExportRecipe;
			this.Model = recipe;
			this.bottomPanel.applyButton.Text = "Update";
		}

		public override void UpdateTitle()
		{
			this.Text = "Export FOV - " + this.Title;
		}

		public void SetTemplate( Field field )
		{
			// Passing a Field routes it to the base viewer only; the recipe's channel table is
			// then rebuilt from the field's channel and mask names, discarding any paths it held.
			this.Model = field;
			this.recipe.ChannelsTable.Clear();

			Image channel, mask;
			for( int ch = 0; ch < field.Channels.Count; ch++ )
			{
				channel = field.Channels[ch] as Image;
				
				// Channel entries that are not Images are skipped, leaving gaps in the recipe's
				// channel indices.
				if( channel != null )
				{
					this.recipe[ ch, -1, FovIOParam.Name ] = channel.Name;

					Image[] masks = ImagingUtility.GetMasks( field, ch );
					for( int m = 0; m < masks.Length; m++ )
					{
						this.recipe[ ch, m, FovIOParam.Name ] = masks[ m ].Name;
					}
				}
			}
		}

		protected override void OnClosing( CancelEventArgs e )
		{
			if( this.recipeToUpdate != null )
			{
				// Reached on Cancel or a window close in update mode; applyButton_Click nulls
				// recipeToUpdate first, so applied edits are kept.
				this.recipe.ChannelsTable = this.recipeToUpdate.ChannelsTable;
			}

			base.OnClosing( e );
		}

		protected override void OnBarsLoaded()
		{
			base.OnBarsLoaded();
			Bar zoomToolBar = this.barManager.Bars[ "zoomToolBar" ] as Bar;

			if( zoomToolBar != null )
			{
				zoomToolBar.Visible = false;
			}
		}
		
		private void viewerPanel_TabItemRenamed( object sender, ChannelMaskRenameEventArgs e )
		{
			// Keeps the recipe's stored names in step with viewer tab renames, so the names
			// survive the next Model assignment.
			this.recipe[ e.ChannelIndex, e.MaskIndex, FovIOParam.Name ] = e.NewName;
		}

		/// <summary>
		/// Empty on purpose, so the base class fills no FOV list for this frame.
		/// </summary>
		protected override void InitFovListBox()
		{
		}
		

		private void exportParametersChanged( object sender, EventArgs e )
		{
			if( this.updating )
			{
				return;
			}

			// Only reacts to the IO panel's own events.
			if( sender == null || sender != this.fovIOPanel )
			{
				return;
			}

			int chanIndex = this.viewer.ActiveChannelIndex;
			// Uses the mask index only when the mask strip was clicked last; otherwise -1 targets
			// the channel entry.
			int maskIndex = ( object ) this.viewer.LastSelectedTabStrip == ( object ) this.maskTabStrip ?
				this.viewer.ActiveMaskIndex : -1;

			this.recipe[ chanIndex, maskIndex, FovIOParam.ApplyToAllTFrames ] =
				this.fovIOPanel.replicateCheckBox.Checked;

			// Goes through the property so the list display mode and the recipe flag update
			// together.
			this.IsRelativePath = this.fovIOPanel.pathCheckBox.Checked;
		}

		private void clearButton_Click( object sender, EventArgs e )
		{
			int chanIndex = this.viewer.ActiveChannelIndex;
			int maskIndex = ( object ) viewer.LastSelectedTabStrip == ( object ) maskTabStrip ?
				viewer.ActiveMaskIndex : -1;

			// No change when path is absolute and IsRelativePath becomes false
			// When user flips it to true, change will become abvious
			this.recipe.DeletePaths( chanIndex, maskIndex, null, !this.IsRelativePath );
			this.populateListBox();
		}

		protected void HandlePathListBoxKeyUp( object sender, KeyEventArgs e )
		{
			if( e.KeyCode == Keys.Delete )
			{
				if( this.fovIOPanel.pathListBox.Items.Count == 0 )
				{
					return;
				}

				int chanIndex = this.viewer.ActiveChannelIndex;
				int maskIndex = ( object ) viewer.LastSelectedTabStrip == ( object ) maskTabStrip ?
					viewer.ActiveMaskIndex : -1;

				// No change when path is absolute and IsRelativePath becomes false
				// When user flips it to true, change will become abvious
				this.recipe.DeletePaths( chanIndex, maskIndex, null, !this.IsRelativePath );
				this.populateListBox();
			}
		}

		public IModel SelectedTabModel
		{
			get
			{
				// Always null in this frame.
				return null;
			}
		}

		public override string SaveSelected( int channelIndex, int maskIndex, string path, bool prompt = true )
		{
			// If not updating a recipe, call the base class method to save the image
			if( this.recipeToUpdate == null )
			{
				// A null result means the base save was cancelled, so the recipe is left
				// unchanged.
				path = base.SaveSelected( channelIndex, maskIndex, path, prompt );
				if( path == null )
				{
					return null;
				}
			}

			// If updating a fov export recipe, need to save the image first
			// and add the file path to the recipe
			else
			{
				if( this.ActiveFov == null )
				{
					return null;
				}

				// Save first
				if( prompt )
				{
					if( CommonFileDialog.SaveFile( this.ActiveFov ) )
					{
						path = CommonFileDialog.SaveFileName;
					}
					else
					{
						return null;
					}
				}
			}
			
			// Delete all other specified paths
			this.recipe.DeletePaths( channelIndex, maskIndex, null, !this.IsRelativePath );

			// Add path to recipe
			this.recipe.AddPaths( channelIndex, maskIndex, new string[] { path }, !this.IsRelativePath );
			this.populateListBox();

			return path;
		}
		
		private void thumbnailsPanel_DragDrop( object sender, DragEventArgs e )
		{
			IModel[] models = e.Data.GetData( "ValbeVio Objects" ) as IModel[];
			// Accepts only a drop of exactly one Field, matching the check in DragEnter.
			if( models == null || models.Length != 1 || !( models [ 0 ] is Field ) )
			{
				return;
			}

			this.SetTemplate( models [ 0 ] as Field );
		}

		private void thumbnailsPanel_DragEnter( object sender, DragEventArgs e )
		{
			IModel[] models = e.Data.GetData( "ValbeVio Objects" ) as IModel[];
			if( models != null && models.Length == 1 && models [ 0 ] is Field )
			{
				// Any other payload leaves the drag effect unchanged, so the drop is not offered.
				e.Effect = DragDropEffects.Copy;
			}	
		}
		
		protected override ButtonItem getTabItemContextMenu( TabItem tabItem )
		{		
			ButtonItem contextMenu = base.getTabItemContextMenu( tabItem );
			
			ButtonItem saveItem = null;
			if( contextMenu.SubItems.Contains( "saveItem" ) )
			{
				saveItem = contextMenu.SubItems[ "saveItem" ] as ButtonItem;
			}
			
			ButtonItem renameItem = contextMenu.SubItems[ "renameItem" ] as ButtonItem;

			// Delete the contetx menu and create a new one
			if( saveItem != null )
			{
				contextMenu.SubItems.Clear();
				contextMenu.SubItems.Add( saveItem );
			}

			if( saveItem != null && renameItem != null )
			{
				contextMenu.SubItems.Add( renameItem );	
			}

			return contextMenu;
		}

		protected void populateListBox()
		{
			this.updating = true;

			int chanIndex = this.viewer.ActiveChannelIndex;
			int maskIndex = ( object ) this.viewer.LastSelectedTabStrip == ( object ) this.maskTabStrip ?
				this.viewer.ActiveMaskIndex : -1;

			// The last clicked tab item can override the indices found above; if it maps to no
			// channel or mask, nothing is loaded and the panel keeps its old contents.
			if( !this.viewer.LookupChannelMaskIndices( this.viewer.LastClickedTabItem, ref chanIndex, ref maskIndex ) )
			{
				this.updating = false;
				return;
			}

			// Entries with no stored flag show the checkbox unchecked.
			if( this.recipe[ chanIndex, maskIndex, FovIOParam.ApplyToAllTFrames ] != null )
			{
				this.fovIOPanel.replicateCheckBox.Checked = 
					( bool ) ( this.recipe[ chanIndex, maskIndex, FovIOParam.ApplyToAllTFrames ] );
			}
			else
			{
				this.fovIOPanel.replicateCheckBox.Checked = false;
			}

			string rootPath = ( this.recipe[ FovIOParam.RootPath ] as string ) ?? string.Empty;				
			this.fovIOPanel.pathTextBox.Text = rootPath;

			this.fovIOPanel.pathListBox.BeginUpdate();
			this.fovIOPanel.pathListBox.Items.Clear();
			ArrayList paths = this.recipe[ chanIndex, maskIndex, FovIOParam.UserSpecifiedPaths ] as ArrayList;
			if( paths != null )
			{
				foreach( PathEx path in paths )
				{
					if( path == null )
					{
						continue;
					}

					// Display mode follows the current relative-path checkbox, the same rule the
					// IsRelativePath setter applies.
					path.DisplayMode = this.IsRelativePath ? PathEx.PathDisplayMode.Relative : PathEx.PathDisplayMode.Absolute;
					this.fovIOPanel.pathListBox.Items.Add( path );
				}
			}

			this.fovIOPanel.pathListBox.EndUpdate();

			// Cleared on every exit so later user edits reach the recipe again.
			this.updating = false;
		}

		private void applyButton_Click( object sender, EventArgs e )
		{			
			// Use recipe's UpdateAll() to take care of paths and FOVs
			this.recipe.UpdateAll();

			//
			// Export only when not creating template (updating recipe)
			//
			if( this.recipeToUpdate == null )
			{
				// In learn mode the recipe is numbered by the current count of FovExportRecipe
				// objects, e.g. "Fov Export Recipe 3" when three exist, and registered before it
				// is applied.
				if( CoreModule.InLearnMode )
				{
					this.recipe.Name = string.Format( "Fov Export Recipe {0}",
									ObjectManager.Instance.GetObjectCount( typeof( FovExportRecipe ) ) );
					ObjectManager.Instance.Import( recipe );
				}

				FovImporterExporter.ApplyRecipe( recipe, this.ActiveFov );
			}

			// Cleared before Close so OnClosing keeps the edits instead of restoring the cloned
			// channel table.
			this.recipeToUpdate = null;

			this.Close();
		}

		private void cancelButton_Click( object sender, EventArgs e )
		{
			this.Close();
		}
	}
}
