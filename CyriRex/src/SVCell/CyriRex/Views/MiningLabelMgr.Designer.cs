using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using System;
using System.Drawing;
using System.Windows.Forms;

using MainGUI = ValbeVio.MainGUI;
namespace SVCell.CyriRex.Views
{
    public class RTreeSelectionEventArgs : EventArgs
    {
        private int[] m_selIDs;

        public int[] IDs
        {
            get { return this.m_selIDs; }
        }

        public RTreeSelectionEventArgs(int[] ids)
        {
            this.m_selIDs = ids;
        }
    }

	/// <summary>
	/// Form for editing a <see cref="T:LabelTemplate"/>.
	/// </summary>
	[Spec(2652)]
	public class MiningLabelMgrForm : Form, IView
	{
		private static int templateCounter = 1;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Creates a new MiningLabelMgrForm.
		/// </summary>
		public MiningLabelMgrForm()
		{
			InitializeComponent();

			this.Text = "Label Template " + MiningLabelMgrForm.templateCounter++;
			this.miningLabelMgr.Template.Name = this.Text;
		}

		/// <summary>
		/// Creates a new MiningLabelMgrForm for displaying an existing <see cref="T:LabelTemplate"/>.
		/// </summary>
		/// <param name="template">The <see cref="T:LabelTemplate"/> to display/edit.</param>
		public MiningLabelMgrForm(LabelTemplate template)
		{
			InitializeComponent();

			this.miningLabelMgr.Template = template;
			this.miningLabelMgr.RenderGridView(true);
			this.Text = template.Name;
		}

		/// <summary>
		/// Creates a new MiningLabelMgrForm for displaying an existing <see cref="T:LabelTemplate"/>.
		/// </summary>
		/// <param name="mgr">A label template manager.</param>
		public MiningLabelMgrForm(MiningLabelMgr mgr)
		{
			LabelTemplate template = mgr.Template;
			this.miningLabelMgr = mgr;

			InitializeComponent();

			if (template != null)
			{
				this.miningLabelMgr.Template = template;
				this.miningLabelMgr.RenderGridView(true);
				this.Text = template.Name;
			}
			else
			{
				this.Text = "Label Template " + MiningLabelMgrForm.templateCounter++;
				this.miningLabelMgr.Template.Name = this.Text;
			}
		}

		protected MiningLabelMgr miningLabelMgr = new MiningLabelMgr();

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MiningLabelMgrForm));
			this.SuspendLayout();

			//
			// miningLabelMgr
			//
			this.miningLabelMgr.Dock = System.Windows.Forms.DockStyle.Fill;
			this.miningLabelMgr.Location = new System.Drawing.Point(0, 0);
			this.miningLabelMgr.Name = "miningLabelMgr";
			this.miningLabelMgr.Size = new System.Drawing.Size(381, 266);
			this.miningLabelMgr.TabIndex = 0;
			this.miningLabelMgr.Template = ((LabelTemplate)resources.GetObject("miningLabelMgr.Template"));

			//
			// MiningLabelMgrForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(381, 266);
			this.Controls.Add(this.miningLabelMgr);
			this.Icon = ValbeVio.MainGUI.GlobalInfo.FrameIcon;
			this.Name = "MiningLabelMgrForm";
			this.Text = "Labeling Manager";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The model being edited.
		/// </summary>
		public IModel Model
		{
			get { return this.miningLabelMgr.Template; }
			set
			{
				this.miningLabelMgr.Template = (value as LabelTemplate);
				this.miningLabelMgr.RenderGridView(true);
			}
		}

		// IView interface members
		bool IView.Selected
		{
			get
			{
				return MainGUI.MainForm.Instance.SVCellObjectExplorer.IsSelected(this.Model);
			}
			set
			{
				MainGUI.MainForm.Instance.SVCellObjectExplorer.SetSelected(this.Model, value);
			}
		}

		public Form ContainerForm
		{
			get { return this; }
		}

		public void UpdateView()
		{
			// we don't need update view, so are no op here
		}

		// This is a no-op.
		public void UpdateModel()
		{
		}

		void IView.Close()
		{
			this.Close();
		}

		bool IView.Visible
		{
			get { return this.Visible; }
			set { this.Visible = value; }
		}
	}
}
