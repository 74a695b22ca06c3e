using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ValbeVio.MainGUI.DotNetBar;
using SVCell;
using ValbeVio.MainGUI.Properties;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI;
using DravoNia.Utility;
using System.Diagnostics;
using ValbeVio.MainGUI.Utility;


namespace ValbeVio.MainGUI.Controls
{
	public class CellQuantSplashPanel : System.Windows.Forms.UserControl
	{
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label bitnessLabel;
        private System.Windows.Forms.Label buildNumberLabel;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.Label copyrightText;
        private System.Windows.Forms.PictureBox closeSplashX;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.LinkLabel companyText;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle = cp.ExStyle | 0x02000000;
                return cp;
            }
        }

		public CellQuantSplashPanel()
		{
			InitializeComponent();

			this.InitText();

            // Close the parent form when the close button is clicked.
            closeSplashX.Click += (sender, e) =>
            {
                this.ParentForm.Close();
            };
		}

        protected void InitText()
        {
            var version = GlobalInfo.AppVersion;

            // Special case: format version without leading zero on minor number:
            // 4.0 should be "4.00" not "4.0", 4.1 should be "4.10" not "4.1".
            var minor = version.Minor < 10 ? version.Minor * 10 : version.Minor;
            var ver = string.Format("{0}.{1:00}", version.Major, minor);
            versionLabel.Text = ver;
            this.buildNumberLabel.Text = "{} (Build {})".With(
                    string.Format("{0}.00", ver),
                    GlobalInfo.ProductBuildNumberText);


            copyrightText.Text = GlobalInfo.ProductCopyright;
            companyText.Text = GlobalInfo.ProductCompany;

            if (version < new Version(3, 20))
            {
                companyText.LinkBehavior = LinkBehavior.NeverUnderline;
                companyText.ClearEventSubscribers("LinkClicked");
            }

        }

		private void HandleCompanyClick(System.Object sender, System.EventArgs e)
		{
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example");
                this.ParentForm.Close();
            }
            catch (Exception)
            {
            }
		}

        private void HandleLegalClick(System.Object sender, System.EventArgs e)
        {
            var legalText = new RichTextBox
            {
                Rtf = Resources.LEGAL,
                ReadOnly = true,
                Size = new Size(700, 500),
                Margin = new Padding(10),
                
            };

            var closeButton = new Button
            {
                Text = "Close",
                AutoSize = true,
                Margin = new Padding(10),
                Dock = DockStyle.Right
            };

            var controls = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                Dock = DockStyle.Fill
                
            };
            controls.Controls.Add(legalText);
            controls.Controls.Add(closeButton);

            using (var dialog = new Form
            {
                AutoSize = true,
                ControlBox = false,
                MaximizeBox = false,
                MinimizeBox = false,
                TopMost = true,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.CenterParent,
                CancelButton = closeButton

            })
            {
                dialog.Controls.Add(controls);
                dialog.ShowDialog(MainForm.Instance.AppForm);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private static AlphaBlendedSplash Instance;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.
        //Do not modify it using the code editor.
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValbeVio.MainGUI.Controls.CellQuantSplashPanel));
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.companyText = new System.Windows.Forms.LinkLabel();
            this.copyrightText = new System.Windows.Forms.Label();
            this.bitnessLabel = new System.Windows.Forms.Label();
            this.buildNumberLabel = new System.Windows.Forms.Label();
            this.closeSplashX = new System.Windows.Forms.PictureBox();
            this.versionLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.closeSplashX)).BeginInit();
            this.SuspendLayout();
            //
            //tableLayoutPanel2
            //
            this.tableLayoutPanel2.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
            this.tableLayoutPanel2.Controls.Add(this.linkLabel1, 0, 6);
            this.tableLayoutPanel2.Controls.Add(this.companyText, 0, 4);
            this.tableLayoutPanel2.Controls.Add(this.copyrightText, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.bitnessLabel, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.buildNumberLabel, 0, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(475, 191);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 7;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5.0f));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5.0f));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(172, 104);
            this.tableLayoutPanel2.TabIndex = 9;
            //
            //linkLabel1
            //
            this.linkLabel1.ActiveLinkColor = System.Drawing.Color.White;
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel2.SetColumnSpan(this.linkLabel1, 2);
            this.linkLabel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.linkLabel1.LinkColor = System.Drawing.Color.White;
            this.linkLabel1.Location = new System.Drawing.Point(0, 70);
            this.linkLabel1.Margin = new System.Windows.Forms.Padding(0);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(33, 34);
            this.linkLabel1.TabIndex = 10;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Legal";
            this.linkLabel1.VisitedLinkColor = System.Drawing.Color.White;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HandleLegalClick);
            //
            // companyText
            // 
            this.companyText.ActiveLinkColor = System.Drawing.Color.White;
            this.companyText.AutoSize = true;
            this.companyText.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel2.SetColumnSpan(this.companyText, 2);
            this.companyText.Dock = System.Windows.Forms.DockStyle.Left;
            this.companyText.Font = new System.Drawing.Font("Arial", 9, FontStyle.Regular);
            this.companyText.ForeColor = System.Drawing.Color.White;
            this.companyText.LinkColor = System.Drawing.Color.White;
            this.companyText.Location = new System.Drawing.Point(0, 50);
            this.companyText.Margin = new System.Windows.Forms.Padding(0);
            this.companyText.Name = "companyText";
            this.companyText.Size = new System.Drawing.Size(162, 15);
            this.companyText.TabIndex = 4;
            this.companyText.TabStop = true;
            this.companyText.Text = "ZenraDex Technologies LLC";
            this.companyText.VisitedLinkColor = System.Drawing.Color.White;
            this.companyText.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HandleCompanyClick);
            //
            // copyrightText
            //
            this.copyrightText.AutoSize = true;
            this.copyrightText.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel2.SetColumnSpan(this.copyrightText, 2);
            this.copyrightText.Dock = System.Windows.Forms.DockStyle.Left;
            this.copyrightText.Font = new System.Drawing.Font("Arial", 9, FontStyle.Regular);
            this.copyrightText.ForeColor = System.Drawing.Color.White;
            this.copyrightText.Location = new System.Drawing.Point(0, 35);
            this.copyrightText.Margin = new System.Windows.Forms.Padding(0);
            this.copyrightText.Name = "copyrightText";
            this.copyrightText.Size = new System.Drawing.Size(134, 15);
            this.copyrightText.TabIndex = 3;
            this.copyrightText.Text = "Copyright © 2003-2012";
            //
            //bitnessLabel
            //
            this.bitnessLabel.AutoSize = true;
            this.bitnessLabel.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel2.SetColumnSpan(this.bitnessLabel, 2);
            this.bitnessLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.bitnessLabel.Font = new System.Drawing.Font("Arial", 9, FontStyle.Regular);
            this.bitnessLabel.ForeColor = System.Drawing.Color.White;
            this.bitnessLabel.Location = new System.Drawing.Point(0, 15);
            this.bitnessLabel.Margin = new System.Windows.Forms.Padding(0);
            this.bitnessLabel.Name = "bitnessLabel";
            this.bitnessLabel.Size = new System.Drawing.Size(37, 15);
            this.bitnessLabel.TabIndex = 3;
            this.bitnessLabel.Text = "64 bit";
            //
            // buildNumberLabel
            // 
            this.buildNumberLabel.AutoSize = true;
            this.buildNumberLabel.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel2.SetColumnSpan(this.buildNumberLabel, 2);
            this.buildNumberLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.buildNumberLabel.Font = new System.Drawing.Font("Arial", 9, FontStyle.Regular);
            this.buildNumberLabel.ForeColor = System.Drawing.Color.White;
            this.buildNumberLabel.Location = new System.Drawing.Point(0, 0);
            this.buildNumberLabel.Margin = new System.Windows.Forms.Padding(0);
            this.buildNumberLabel.Name = "buildNumberLabel";
            this.buildNumberLabel.Size = new System.Drawing.Size(125, 15);
            this.buildNumberLabel.TabIndex = 2;
            this.buildNumberLabel.Text = "4.10.00 (Build 12345)";
            //
            // closeSplashX
            //
            this.closeSplashX.BackColor = System.Drawing.Color.Transparent;
            this.closeSplashX.Cursor = System.Windows.Forms.Cursors.Hand;
            this.closeSplashX.Image = global::ValbeVio.MainGUI.Properties.Resources.Close_splash_x_white;
            this.closeSplashX.Location = new System.Drawing.Point(635, 47);
            this.closeSplashX.Name = "closeSplashX";
            this.closeSplashX.Size = new System.Drawing.Size(17, 17);
            this.closeSplashX.TabIndex = 5;
            this.closeSplashX.TabStop = false;
            //
            // versionLabel
            //
            this.versionLabel.AutoSize = true;
            this.versionLabel.BackColor = System.Drawing.Color.Transparent;
            this.versionLabel.Font = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Bold);
            this.versionLabel.ForeColor = System.Drawing.Color.Black;
            this.versionLabel.Location = new System.Drawing.Point(118, 19);
            this.versionLabel.Margin = new System.Windows.Forms.Padding(0);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(40, 19);
            this.versionLabel.TabIndex = 8;
            this.versionLabel.Text = "3.00";
            this.versionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            // CellQuantSplashPanel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.tableLayoutPanel2);
            this.Controls.Add(this.closeSplashX);
            this.Controls.Add(this.versionLabel);
            this.Name = "CellQuantSplashPanel";
            this.Size = new System.Drawing.Size(685, 344);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.closeSplashX)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Displays the splash screen
        /// </summary>
        /// <remarks>
        /// The splashscreen is fading into view over the specified interval.
        /// If it is already visible, it is centered instead.
        /// </remarks>
        public static void Splash(int interval = -1, double increment = 1.0)
        {
            if (Instance != null && Instance.Visible)
            {
                Instance.Center();
                return;
            }

            Instance = new AlphaBlendedSplash(new CellQuantSplashPanel());
            Instance.FadeIn(interval, increment);
        }

        public static void Join()
        {
            Application.DoEvents();
        }

    }
}
