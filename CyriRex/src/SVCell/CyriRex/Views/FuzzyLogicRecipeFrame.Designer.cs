using System;
using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Mining;
using DravoNia.Imaging.Codecs;

using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.CyriRex.Controls;
using SVCell.CyriRex.Recipes;


namespace SVCell.CyriRex.Views
{
	/// <summary>
	/// Summary description for FuzzyLogicRecipeFrame.
	/// </summary>
	public class FuzzyLogicRecipeFrame : RecipeFrame
	{
	  protected FuzzyLogicRecipe recipe;
	  protected FuzzyLogicPanel paramsPanel;

	  private System.ComponentModel.IContainer components = null;

	  /// <summary>The recipe changed: the frame is rebuilt from it.</summary>
	  protected void HandleObjectUpdated(object sender, EventArgs e)
	  {
		((IView)this).UpdateView();
	  }

	  public override IModel Model
	  {
		get
		{
		  return this.recipe as IModel;
		}
		set
		{
		  if (!(value is FuzzyLogicRecipe))
		  {
			base.Model = value;
		  }
		  if (this.recipe != null)
		  {
			this.recipe.ObjectUpdated -= new EventHandler(this.HandleObjectUpdated);
		  }
		  this.recipe = value as FuzzyLogicRecipe;
		  if (this.recipe != null)
		  {
			this.recipe.ObjectUpdated += new EventHandler(this.HandleObjectUpdated);
			this.paramsPanel.Recipe = this.recipe;
		  }
		  this.Init();
		}
	  }

	  public FuzzyLogicRecipeFrame()
	  {
		this.recipe = new FuzzyLogicRecipe();
		initialize(this.recipe);
		this.Model = this.recipe;
	  }

	  public FuzzyLogicRecipeFrame(FuzzyLogicRecipe theRecipe)
	  {
		initialize(theRecipe);
		this.Model = theRecipe;
	  }

	  protected bool initialize(FuzzyLogicRecipe theRecipe)
	  {
		InitializeComponent();

		this.paramsPanel = new FuzzyLogicPanel(theRecipe);
		this.ConfigTabControl = this.paramsPanel as System.Windows.Forms.Control;
		this.toolBarConfig = new string[] { "RecipeToolBar" };
		this.VisibleMainTab = RecipeFrame.MainTab.Config;

		return true;
	  }

	  #region System.ComponentModel.Component members

	  /// <summary>
	  /// Clean up any resources being used.
	  /// </summary>
	  protected override void Dispose(bool disposing)
	  {
		if (disposing && (components != null))
		{
		  components.Dispose();
		}
		if (disposing && this.recipe != null)
		  this.recipe.ObjectUpdated -= new EventHandler(this.HandleObjectUpdated);
		base.Dispose(disposing);
	  }

	  private void InitializeComponent()
	  {
		((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).BeginInit();
		this.mainTabControl.SuspendLayout();
		this.imagesTabControlPanel.SuspendLayout();
		this.dataTabControlPanel.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.rightSidePanel)).BeginInit();
		this.mainPanel.SuspendLayout();
		this.SuspendLayout();
		//
		// mainTabControl
		//
		this.mainTabControl.ColorScheme.TabBackground = System.Drawing.SystemColors.ControlLight;
		this.mainTabControl.ColorScheme.TabBackground2 = System.Drawing.SystemColors.ControlLight;
		this.mainTabControl.ColorScheme.TabBorder = System.Drawing.SystemColors.ControlDarkDark;
		this.mainTabControl.ColorScheme.TabItemBackground = System.Drawing.SystemColors.Highlight;
		this.mainTabControl.ColorScheme.TabItemBackground2 = System.Drawing.Color.White;
		this.mainTabControl.ColorScheme.TabItemBorder = System.Drawing.SystemColors.ControlDarkDark;
		this.mainTabControl.ColorScheme.TabItemHotBackground = System.Drawing.Color.FromArgb(((System.Byte)(244)), ((System.Byte)(247)), ((System.Byte)(222)));
		this.mainTabControl.ColorScheme.TabItemHotBackground2 = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(207)), ((System.Byte)(139)));
		this.mainTabControl.ColorScheme.TabItemSelectedBackground = System.Drawing.SystemColors.ControlLightLight;
		this.mainTabControl.ColorScheme.TabItemSelectedBackground2 = System.Drawing.SystemColors.Control;
		this.mainTabControl.ColorScheme.TabItemSelectedBorder = System.Drawing.SystemColors.ControlDarkDark;
		this.mainTabControl.Location = new System.Drawing.Point(0, 207);
		this.mainTabControl.Size = new System.Drawing.Size(348, 210);
		this.mainTabControl.TabsVisible = true;
		this.mainTabControl.Controls.SetChildIndex(this.dataTabControlPanel, 0);
		this.mainTabControl.Controls.SetChildIndex(this.configTabControlPanel, 0);
		this.mainTabControl.Controls.SetChildIndex(this.imagesTabControlPanel, 0);
		//
		// imagesTabControlPanel
		//
		this.imagesTabControlPanel.Size = new System.Drawing.Size(348, 184);
		this.imagesTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
		this.imagesTabControlPanel.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLightLight;
		this.imagesTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
		this.imagesTabControlPanel.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDarkDark;
		this.imagesTabControlPanel.Style.BorderSide = (((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Top)
					| DevComponents.DotNetBar.eBorderSide.Bottom));
		this.imagesTabControlPanel.Style.GradientAngle = -90;
		//
		// configTabControlPanel
		//
		this.configTabControlPanel.Size = new System.Drawing.Size(348, 184);
		this.configTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
		this.configTabControlPanel.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLightLight;
		this.configTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
		this.configTabControlPanel.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDarkDark;
		this.configTabControlPanel.Style.BorderSide = (((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Top)
					| DevComponents.DotNetBar.eBorderSide.Bottom));
		this.configTabControlPanel.Style.GradientAngle = -90;
		//
		// dataTabControlPanel
		//
		this.dataTabControlPanel.Size = new System.Drawing.Size(348, 184);
		this.dataTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
		this.dataTabControlPanel.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLightLight;
		this.dataTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
		this.dataTabControlPanel.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDarkDark;
		this.dataTabControlPanel.Style.BorderSide = (((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Top)
					| DevComponents.DotNetBar.eBorderSide.Bottom));
		this.dataTabControlPanel.Style.GradientAngle = -90;
		//
		// rightSidePanel
		//
		this.rightSidePanel.Location = new System.Drawing.Point(353, 0);
		this.rightSidePanel.Size = new System.Drawing.Size(150, 417);
		this.rightSidePanel.TabsVisible = true;
		//
		// barBottomDockSite
		//
		this.barBottomDockSite.Location = new System.Drawing.Point(0, 449);
		this.barBottomDockSite.Size = new System.Drawing.Size(531, 26);
		//
		// barLeftDockSite
		//
		this.barLeftDockSite.Location = new System.Drawing.Point(0, 32);
		this.barLeftDockSite.Size = new System.Drawing.Size(0, 417);
		//
		// barRightDockSite
		//
		this.barRightDockSite.Location = new System.Drawing.Point(503, 32);
		this.barRightDockSite.Size = new System.Drawing.Size(28, 417);
		//
		// barTopDockSite
		//
		this.barTopDockSite.Size = new System.Drawing.Size(531, 32);
		//
		// mainPanel
		//
		this.mainPanel.Location = new System.Drawing.Point(0, 32);
		this.mainPanel.Size = new System.Drawing.Size(503, 417);
		//
		// FuzzyLogicRecipeFrame
		//
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(531, 475);
		this.Name = "FuzzyLogicRecipeFrame";
		this.Text = "FuzzyLogicRecipeFrame";
		((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).EndInit();
		this.mainTabControl.ResumeLayout(false);
		this.imagesTabControlPanel.ResumeLayout(false);
		this.dataTabControlPanel.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.rightSidePanel)).EndInit();
		this.mainPanel.ResumeLayout(false);
		this.ResumeLayout(false);

	  }

	  #endregion
	}
}
