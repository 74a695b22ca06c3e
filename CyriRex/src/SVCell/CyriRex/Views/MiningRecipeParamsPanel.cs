using System;
using System.Windows.Forms;
using SVCell.CyriRex.Recipes;

namespace SVCell.CyriRex.Views
{
	/// <summary>
	/// Configuration panel of a decision procedure frame: the decision tree of the recipe (an
	/// <see cref="RTreePlotPanel"/>) and a settings tab from which a training image is loaded.
	/// </summary>
	public class MiningRecipeParamsPanel : UserControl
	{
		internal RTreePlotPanel treePanel;
		private readonly TabControl tabControl = new TabControl();
		private readonly TabPage treePage = new TabPage( "Decision Tree" );
		private readonly TabPage settingsPage = new TabPage( "Settings" );
		private readonly Button loadTrainingImageButton = new Button();
		private bool readOnly;

		public event EventHandler LoadTrainingImageClick;

		public MiningRecipeParamsPanel( DecisionRecipe recipe, ParallelCoordinatePlotPanel parallelPlot, bool dataLinkingEnabled )
		{
			treePanel = new RTreePlotPanel( recipe.Tree, recipe.Template );
			treePanel.Dock = DockStyle.Fill;
			treePage.Controls.Add( treePanel );

			loadTrainingImageButton.Text = "Load Training Image...";
			loadTrainingImageButton.AutoSize = true;
			loadTrainingImageButton.Click += ( s, e ) => { if( LoadTrainingImageClick != null ) LoadTrainingImageClick( this, e ); };
			settingsPage.Controls.Add( loadTrainingImageButton );

			tabControl.Dock = DockStyle.Fill;
			tabControl.TabPages.Add( treePage );
			tabControl.TabPages.Add( settingsPage );
			Controls.Add( tabControl );
		}

		public bool SettingsTabVisible
		{
			get { return tabControl.TabPages.Contains( settingsPage ); }
			set
			{
				if( value && !SettingsTabVisible ) tabControl.TabPages.Add( settingsPage );
				else if( !value ) tabControl.TabPages.Remove( settingsPage );
			}
		}

		/// <summary>A read-only panel loads no training image.</summary>
		public bool ReadOnly
		{
			get { return readOnly; }
			set
			{
				readOnly = value;
				loadTrainingImageButton.Enabled = !value;
			}
		}

		/// <summary>Wizard mode: only the tree is shown.</summary>
		public void RestrictUserControls()
		{
			SettingsTabVisible = false;
		}
	}
}
