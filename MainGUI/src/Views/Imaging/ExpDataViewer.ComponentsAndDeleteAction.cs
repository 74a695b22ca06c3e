/*
 * Handles the ZT hold on the viewer's grids, builds the designer layout, and defines an undoable
 * delete action. The layout is a split tab control with a summary grid and a parameters grid that
 * share twelve named base styles, above a toolbar. The ZT hold runs once: it does one last Sync,
 * turns the grids light gray and sets suspendZT. DeleteSelectedAction fixes its removal list in
 * OnInitState, then OnDo and OnUndo remove and restore that list in the field and refresh the
 * visible recognition frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Syncfusion.Windows.Forms;
using Syncfusion.XlsIO;
using Excel = Syncfusion.XlsIO;

using DravoNia.Imaging;
using DravoNia.Utility.Job;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using System.Drawing;
using ValbeVio.MainGUI.Utility;

using DravoNia.Utility;
using DravoNia.Modeling;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Interfaces.ExpFileBrowser;
using ValbeVio.MainGUI.Properties;
using WPF = System.Windows.Controls;
using DevComponents.DotNetBar;

using System.Runtime.Serialization;
using us.pineapplebits;


namespace ValbeVio.MainGUI.Views.Imaging
{
    public sealed partial class ExpDataViewer : UserControl, IFrameSynced, IGVControl, IGVDataLinkBroadcaster
    {
        /// <summary>
        /// ZTHoldInitialized makes this a one-time step. With forTracksOnly and no track measures
        /// it returns before setting either flag, so a later call can still run it.
        /// </summary>
        public void SuspendZTUpdate(bool forTracksOnly)
        {
            if (ZTHoldInitialized)
                return;
            if (suspendZT)
                return;
            if (forTracksOnly)
                if(TrackMeasures.Count == 0)
                  return;
            suspendZT = false;
            // Sync runs while suspendZT is still false; the flag is set only after the refresh and
            // the gray-out.
            Sync(DravoNia.Imaging.FrameDims.All, DravoNia.Imaging.SeekContext.None);
            SetGridsBackColor(Color.LightGray);
            suspendZT = true;
            ZTHoldInitialized = true;
        }

        /// <summary>
        /// Null slots in grids are skipped, so a partly filled list does not throw.
        /// </summary>
        private void SetGridsBackColor(Color color)
        {
            for (int i = 0; i < grids.Count; i++)
            {
                if (grids[i] != null)
                    grids[i].Grid.BackColor = color;
            }
        }

        /// <summary>
        /// The same twelve base style objects go into both grids' maps. Both grids hide row 0 and
        /// column 0.
        /// </summary>
        private void InitializeComponent()
        {
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle1 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle2 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle3 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle4 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle5 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle6 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle7 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle8 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle9 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle10 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle11 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            Syncfusion.Windows.Forms.Grid.GridBaseStyle gridBaseStyle12 = new Syncfusion.Windows.Forms.Grid.GridBaseStyle();
            this.tabControl = new Syncfusion.Windows.Forms.TabBarSplitterControl();
            this.summaryPage = new Syncfusion.Windows.Forms.TabBarPage();
            this.summaryGrid = new Syncfusion.Windows.Forms.Grid.GridControl();
            this.paramsPage = new Syncfusion.Windows.Forms.TabBarPage();
            this.paramsGrid = new Syncfusion.Windows.Forms.Grid.GridControl();
            this.dataToolbar = new System.Windows.Forms.ToolStrip();
            this.clearDataButton = new System.Windows.Forms.ToolStripButton();
            this.toggleStatsButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exportAllButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tabControl.SuspendLayout();
            this.summaryPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.summaryGrid)).BeginInit();
            this.paramsPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.paramsGrid)).BeginInit();
            this.dataToolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.summaryPage);
            this.tabControl.Controls.Add(this.paramsPage);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.EnabledColor = System.Drawing.SystemColors.WindowText;
            this.tabControl.Location = new System.Drawing.Point(0, 30);
            this.tabControl.Name = "tabControl";
            this.tabControl.Size = new System.Drawing.Size(612, 276);
            this.tabControl.SplitBars = Syncfusion.Windows.Forms.DynamicSplitBars.SetAll;
            this.tabControl.TabIndex = 1;
            this.tabControl.ThemesEnabled = false;
            // 
            // summaryPage
            // 
            this.summaryPage.Controls.Add(this.summaryGrid);
            this.summaryPage.Location = new System.Drawing.Point(0, 0);
            this.summaryPage.Name = "summaryPage";
            this.summaryPage.SplitBars = Syncfusion.Windows.Forms.DynamicSplitBars.SetAll;
            this.summaryPage.TabBackColor = System.Drawing.SystemColors.Control;
            this.summaryPage.Text = "Summary";
            this.summaryPage.ThemesEnabled = false;
            // 
            // summaryGrid
            // 
            this.summaryGrid.AllowSelection = Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Row
                | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Table
                | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Cell
                | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Multiple
                | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Shift
                | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Keyboard
                | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.AlphaBlend;
            gridBaseStyle1.Name = "Title";
            gridBaseStyle1.StyleInfo.Font.Bold = true;
            gridBaseStyle1.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
            gridBaseStyle1.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(System.Drawing.Color.LightGray);
            gridBaseStyle1.StyleInfo.VerticalAlignment = Syncfusion.Windows.Forms.Grid.GridVerticalAlignment.Middle;
            gridBaseStyle2.Name = "Name";
            gridBaseStyle2.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
            gridBaseStyle3.Name = "Stats";
            gridBaseStyle3.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(System.Drawing.Color.FromArgb(128, 224, 224, 224));
            gridBaseStyle4.Name = "Special";
            gridBaseStyle4.StyleInfo.Font.Italic = true;
            gridBaseStyle4.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
            gridBaseStyle5.Name = "GrayoutGroup";
            gridBaseStyle5.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
            gridBaseStyle5.StyleInfo.TextColor = System.Drawing.Color.DarkGray;
            gridBaseStyle6.Name = "Header";
            gridBaseStyle6.StyleInfo.Borders.Bottom = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gridBaseStyle6.StyleInfo.Borders.Left = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gridBaseStyle6.StyleInfo.Borders.Right = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gridBaseStyle6.StyleInfo.Borders.Top = new Syncfusion.Windows.Forms.Grid.GridBorder(Syncfusion.Windows.Forms.Grid.GridBorderStyle.None);
            gridBaseStyle6.StyleInfo.CellType = "Header";
            gridBaseStyle6.StyleInfo.Font.Bold = false;
            gridBaseStyle6.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
            gridBaseStyle6.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(System.Drawing.SystemColors.Control);
            gridBaseStyle6.StyleInfo.VerticalAlignment = Syncfusion.Windows.Forms.Grid.GridVerticalAlignment.Middle;
            gridBaseStyle7.Name = "GrayoutTitle";
            gridBaseStyle7.StyleInfo.Font.Bold = true;
            gridBaseStyle7.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
            gridBaseStyle7.StyleInfo.TextColor = System.Drawing.Color.DarkGray;
            gridBaseStyle7.StyleInfo.VerticalAlignment = Syncfusion.Windows.Forms.Grid.GridVerticalAlignment.Middle;
            gridBaseStyle8.Name = "Column Header";
            gridBaseStyle8.StyleInfo.BaseStyle = "Header";
            gridBaseStyle8.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
            gridBaseStyle9.Name = "Special2";
            gridBaseStyle9.StyleInfo.Font.Italic = true;
            gridBaseStyle9.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Left;
            gridBaseStyle10.Name = "Count";
            gridBaseStyle10.StyleInfo.Format = "";
            gridBaseStyle11.Name = "Standard";
            gridBaseStyle11.StyleInfo.Font.Facename = "Tahoma";
            gridBaseStyle11.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Right;
            gridBaseStyle11.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(System.Drawing.SystemColors.Window);
            gridBaseStyle12.Name = "Row Header";
            gridBaseStyle12.StyleInfo.BaseStyle = "Header";
            gridBaseStyle12.StyleInfo.Font.Bold = false;
            gridBaseStyle12.StyleInfo.HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
            gridBaseStyle12.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(System.Drawing.SystemColors.Control);
            this.summaryGrid.BaseStylesMap.AddRange(new Syncfusion.Windows.Forms.Grid.GridBaseStyle[] {
            gridBaseStyle1,
            gridBaseStyle2,
            gridBaseStyle3,
            gridBaseStyle4,
            gridBaseStyle5,
            gridBaseStyle6,
            gridBaseStyle7,
            gridBaseStyle8,
            gridBaseStyle9,
            gridBaseStyle10,
            gridBaseStyle11,
            gridBaseStyle12});
            this.summaryGrid.ColHiddenEntries.AddRange(new Syncfusion.Windows.Forms.Grid.GridColHidden[] {
            new Syncfusion.Windows.Forms.Grid.GridColHidden(0)});
            this.summaryGrid.FillSplitterPane = true;
            this.summaryGrid.HorizontalThumbTrack = true;
            this.summaryGrid.Location = new System.Drawing.Point(0, 0);
            this.summaryGrid.Name = "summaryGrid";
            this.summaryGrid.Properties.GridLineColor = System.Drawing.Color.Silver;
            this.summaryGrid.RowHeightEntries.AddRange(new Syncfusion.Windows.Forms.Grid.GridRowHeight[] {
            new Syncfusion.Windows.Forms.Grid.GridRowHeight(0, 17)});
            this.summaryGrid.RowHiddenEntries.AddRange(new Syncfusion.Windows.Forms.Grid.GridRowHidden[] {
            new Syncfusion.Windows.Forms.Grid.GridRowHidden(0)});
            this.summaryGrid.SerializeCellsBehavior = Syncfusion.Windows.Forms.Grid.GridSerializeCellsBehavior.SerializeIntoCode;
            this.summaryGrid.Size = new System.Drawing.Size(595, 259);
            this.summaryGrid.SmartSizeBox = false;
            this.summaryGrid.ThemesEnabled = false;
            this.summaryGrid.VerticalThumbTrack = true;
            // 
            // paramsPage
            // 
            this.paramsPage.Controls.Add(this.paramsGrid);
            this.paramsPage.Location = new System.Drawing.Point(0, 0);
            this.paramsPage.Name = "paramsPage";
            this.paramsPage.SplitBars = Syncfusion.Windows.Forms.DynamicSplitBars.SetAll;
            this.paramsPage.TabBackColor = System.Drawing.SystemColors.Control;
            this.paramsPage.Text = "<Parameters>";
            this.paramsPage.ThemesEnabled = false;
            // 
            // paramsGrid
            // 
            this.paramsGrid.BaseStylesMap.AddRange(new Syncfusion.Windows.Forms.Grid.GridBaseStyle[] {
            gridBaseStyle1,
            gridBaseStyle2,
            gridBaseStyle3,
            gridBaseStyle4,
            gridBaseStyle5,
            gridBaseStyle6,
            gridBaseStyle7,
            gridBaseStyle8,
            gridBaseStyle9,
            gridBaseStyle10,
            gridBaseStyle11,
            gridBaseStyle12});
            this.paramsGrid.ColHiddenEntries.AddRange(new Syncfusion.Windows.Forms.Grid.GridColHidden[] {
            new Syncfusion.Windows.Forms.Grid.GridColHidden(0)});
            this.paramsGrid.FillSplitterPane = true;
            this.paramsGrid.HorizontalThumbTrack = true;
            this.paramsGrid.Location = new System.Drawing.Point(0, 0);
            this.paramsGrid.Name = "paramsGrid";
            this.paramsGrid.Properties.GridLineColor = System.Drawing.Color.Silver;
            this.paramsGrid.RowHeightEntries.AddRange(new Syncfusion.Windows.Forms.Grid.GridRowHeight[] {
            new Syncfusion.Windows.Forms.Grid.GridRowHeight(0, 17)});
            this.paramsGrid.RowHiddenEntries.AddRange(new Syncfusion.Windows.Forms.Grid.GridRowHidden[] {
            new Syncfusion.Windows.Forms.Grid.GridRowHidden(0)});
            this.paramsGrid.SerializeCellsBehavior = Syncfusion.Windows.Forms.Grid.GridSerializeCellsBehavior.SerializeIntoCode;
            this.paramsGrid.Size = new System.Drawing.Size(595, 259);
            this.paramsGrid.SmartSizeBox = false;
            this.paramsGrid.ThemesEnabled = false;
            this.paramsGrid.VerticalThumbTrack = true;
            // 
            // dataToolbar
            // 
            this.dataToolbar.AutoSize = false;
            this.dataToolbar.CanOverflow = false;
            this.dataToolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.dataToolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearDataButton,
            this.toggleStatsButton,
            this.toolStripSeparator1,
            this.exportAllButton,
            this.toolStripLabel1});
            this.dataToolbar.Location = new System.Drawing.Point(0, 0);
            this.dataToolbar.Name = "dataToolbar";
            this.dataToolbar.Size = new System.Drawing.Size(612, 30);
            this.dataToolbar.TabIndex = 3;
            // 
            // clearDataButton
            // 
            this.clearDataButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.clearDataButton.Image = ValbeVio.MainGUI.Properties.Resources.dv_clearData;
            this.clearDataButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.clearDataButton.Name = "clearDataButton";
            this.clearDataButton.Size = new System.Drawing.Size(23, 27);
            this.clearDataButton.ToolTipText = "Reset Data";
            this.clearDataButton.Click += new System.EventHandler(this.clearDataButton_Click);
            // 
            // toggleStatsButton
            // 
            this.toggleStatsButton.CheckOnClick = true;
            this.toggleStatsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toggleStatsButton.Image = ValbeVio.MainGUI.Properties.Resources.dv_stats;
            this.toggleStatsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toggleStatsButton.Name = "toggleStatsButton";
            this.toggleStatsButton.Size = new System.Drawing.Size(23, 27);
            this.toggleStatsButton.ToolTipText = "Show Statistics";
            this.toggleStatsButton.CheckedChanged += new System.EventHandler(this.toggleStatsButton_CheckedChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 30);
            // 
            // exportAllButton
            // 
            this.exportAllButton.Image = ValbeVio.MainGUI.Properties.Resources.dv_exportAll;
            this.exportAllButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exportAllButton.Name = "exportAllButton";
            this.exportAllButton.Size = new System.Drawing.Size(60, 27);
            this.exportAllButton.Text = "Export";
            this.exportAllButton.ToolTipText = "Export to Excel";
            this.exportAllButton.Click += new System.EventHandler(this.exportAllButton_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(21, 27);
            this.toolStripLabel1.Text = "ZT";
            this.toolStripLabel1.Visible = false;
            // 
            // ExpDataViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.dataToolbar);
            this.Name = "ExpDataViewer";
            this.Size = new System.Drawing.Size(612, 306);
            this.tabControl.ResumeLayout(false);
            this.summaryPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.summaryGrid)).EndInit();
            this.paramsPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.paramsGrid)).EndInit();
            this.dataToolbar.ResumeLayout(false);
            this.dataToolbar.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Dispose hands the removed features to ObjectManager only after the action reaches
        /// Finalized.
        /// </summary>
        public class DeleteSelectedAction : SVAction
        {
            private ExpDataViewer parent;
            private Field fov;
            private List<Feature> removalMatches;


            public DeleteSelectedAction(ExpDataViewer parent, Field fov)
            {
                this.fov = fov;
                this.parent = parent;
            }

            #region Properties
            public override string Name
            {
                get { return "Delete Selected"; }
            }

            public Field Fov
            {
                get { return fov; }
                set { fov = value; }
            }

            public List<Feature> RemovalMatches
            {
                get { return removalMatches; }
                set { removalMatches = value; }
            }
            #endregion

            #region Implementation

            /// <summary>
            /// Collects the features that are both selected in the tree and present in fov. For
            /// example, a selection of A, B and a non-feature, with fov holding B and C, gives [B].
            /// A null or empty fov leaves the list empty. It returns true in every case.
            /// </summary>
            protected override bool OnInitState()
            {
                IModel[] selected = MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects;

                removalMatches = new List<Feature>();
                // identify if the fov chosen has any features thats shown up in the tree
                if (fov != null && fov.Objects.Count > 0)
                {
                    List<Feature> selectedV = new List<Feature>();

                    foreach (IModel m in selected)
                    {
                        if (m as Feature != null)
                            selectedV.Add((Feature)m);
                    }

                    foreach (Feature f in fov.Objects)
                    {

                        if (selectedV.Contains(f))
                        {
                            removalMatches.Add(f);
                        }
                    }
                }
                return true;
            }

            protected override bool OnDo()
            {
                foreach (Feature v in removalMatches)
                {
                    // Selection is cleared before removal; OnUndo sets it back.
                    v.Selected = false;
                    fov.Objects.Remove(v);
                }
                UpdateViews();
                return true;
            }

            protected override bool OnUndo()
            {
                // Restores the same list OnDo removed, so the list must not change between do and
                // undo.
                foreach (Feature v in removalMatches)
                {
                    v.Selected = true;
                    fov.Objects.Add(v);
                }
                UpdateViews();
                return true;
            }

            protected override void Dispose(bool disposing)
            {
                if (!IsDisposed && Status == SVActionStatus.Finalized)
                {
                    ObjectManager.Instance.Remove(removalMatches);
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Of the views showing fov, only visible RecognitionFrame views get their measurements
            /// refreshed.
            /// </summary>
            private void UpdateViews()
            {
                IView[] views = ViewManager.Instance.GetViews(fov);
                Array.ForEach(views,
                                (IView view) =>
                                {
                                    RecognitionFrame rf = view as RecognitionFrame;
                                    if (rf != null && rf.Visible)
                                    {
                                        rf.UpdateMeasurementsChanged();
                                    }
                                }
                );
            }
            #endregion
        }
    }
}
