/*
 * Sets up a form with a DotNetBar manager attached to four dock sites and an image list of
 * operator icons. InitializeComponent creates everything inside a components container. It links
 * the manager to each dock site and names the XML layout definition it loads. It fills the image
 * list from the form's resource stream and gives every index a key name.
 */
namespace ValbeVio.SVEnhancement
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DevComponents.DotNetBar;
    using ValbeVio.MainGUI.DotNetBar;

    /// <summary>
    /// Summary description for DesignForm.
    /// </summary>
    public class DesignForm : DotNetBarDesignForm
    {
        /// <summary>
        /// Created inside the components container, so it is disposed with that container when the
        /// form is disposed.
        /// </summary>
        private DevComponents.DotNetBar.DotNetBarManager barManager;
        private DevComponents.DotNetBar.DockSite barLeftDockSite;
        private DevComponents.DotNetBar.DockSite barRightDockSite;
        private DevComponents.DotNetBar.DockSite barTopDockSite;
        private DevComponents.DotNetBar.DockSite barBottomDockSite;

        /// <summary>
        /// Public field. Icons can be fetched by index or by the key names given in
        /// InitializeComponent, such as "Add.ico".
        /// </summary>
        public System.Windows.Forms.ImageList opsImageList;
        private System.ComponentModel.IContainer components;

        public DesignForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposing the container releases the manager and the image list. The dock sites are form
        /// controls and are released by the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesignForm));
            this.barManager = new DevComponents.DotNetBar.DotNetBarManager(this.components);
            this.barBottomDockSite = new DevComponents.DotNetBar.DockSite();
            this.barLeftDockSite = new DevComponents.DotNetBar.DockSite();
            this.barRightDockSite = new DevComponents.DotNetBar.DockSite();
            this.barTopDockSite = new DevComponents.DotNetBar.DockSite();
            this.opsImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // barManager
            // 
            this.barManager.BottomDockSite = this.barBottomDockSite;
            this.barManager.DefinitionName = "DesignForm.barManager.xml";
            this.barManager.LeftDockSite = this.barLeftDockSite;
            this.barManager.LicenseKey = "YOUR-DOTNETBAR-LICENSE-KEY";
            this.barManager.ParentForm = this;
            this.barManager.RightDockSite = this.barRightDockSite;
            this.barManager.ShowCustomizeContextMenu = false;
            this.barManager.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2000;
            this.barManager.ThemeAware = false;
            this.barManager.TopDockSite = this.barTopDockSite;
            // 
            // barBottomDockSite
            // 
            this.barBottomDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barBottomDockSite.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barBottomDockSite.Location = new System.Drawing.Point(0, 249);
            this.barBottomDockSite.Name = "barBottomDockSite";
            this.barBottomDockSite.NeedsLayout = false;
            this.barBottomDockSite.Size = new System.Drawing.Size(736, 0);
            this.barBottomDockSite.TabIndex = 3;
            this.barBottomDockSite.TabStop = false;
            // 
            // barLeftDockSite
            // 
            this.barLeftDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barLeftDockSite.Dock = System.Windows.Forms.DockStyle.Left;
            this.barLeftDockSite.Location = new System.Drawing.Point(0, 48);
            this.barLeftDockSite.Name = "barLeftDockSite";
            this.barLeftDockSite.NeedsLayout = false;
            this.barLeftDockSite.Size = new System.Drawing.Size(0, 201);
            this.barLeftDockSite.TabIndex = 0;
            this.barLeftDockSite.TabStop = false;
            // 
            // barRightDockSite
            // 
            this.barRightDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barRightDockSite.Dock = System.Windows.Forms.DockStyle.Right;
            this.barRightDockSite.Location = new System.Drawing.Point(736, 48);
            this.barRightDockSite.Name = "barRightDockSite";
            this.barRightDockSite.NeedsLayout = false;
            this.barRightDockSite.Size = new System.Drawing.Size(0, 201);
            this.barRightDockSite.TabIndex = 1;
            this.barRightDockSite.TabStop = false;
            // 
            // barTopDockSite
            // 
            this.barTopDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barTopDockSite.Dock = System.Windows.Forms.DockStyle.Top;
            this.barTopDockSite.Location = new System.Drawing.Point(0, 0);
            this.barTopDockSite.Name = "barTopDockSite";
            this.barTopDockSite.NeedsLayout = false;
            this.barTopDockSite.Size = new System.Drawing.Size(736, 48);
            this.barTopDockSite.TabIndex = 2;
            this.barTopDockSite.TabStop = false;
            // 
            // opsImageList
            // 
            this.opsImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("opsImageList.ImageStream")));
            this.opsImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.opsImageList.Images.SetKeyName(0, "Add.ico");
            this.opsImageList.Images.SetKeyName(1, "AddGaussianNoise.ico");
            this.opsImageList.Images.SetKeyName(2, "angularClose.ico");
            this.opsImageList.Images.SetKeyName(3, "angularDilate.ico");
            this.opsImageList.Images.SetKeyName(4, "angularErode.ico");
            this.opsImageList.Images.SetKeyName(5, "angularOpen.ico");
            this.opsImageList.Images.SetKeyName(6, "arcDilate.ico");
            this.opsImageList.Images.SetKeyName(7, "ArithmeticGroup.ico");
            this.opsImageList.Images.SetKeyName(8, "AverageFilter.ico");
            this.opsImageList.Images.SetKeyName(9, "BinomialFilter.ico");
            this.opsImageList.Images.SetKeyName(10, "BitwiseGroup.ico");
            this.opsImageList.Images.SetKeyName(11, "blank.ico");
            this.opsImageList.Images.SetKeyName(12, "blankGroup.ico");
            this.opsImageList.Images.SetKeyName(13, "close.ico");
            this.opsImageList.Images.SetKeyName(14, "closeDisc.ico");
            this.opsImageList.Images.SetKeyName(15, "ComparisonGroup.ico");
            this.opsImageList.Images.SetKeyName(16, "computeZoi4.ico");
            this.opsImageList.Images.SetKeyName(17, "computeZoi8.ico");
            this.opsImageList.Images.SetKeyName(18, "ComputeZoiAdaptive.ico");
            this.opsImageList.Images.SetKeyName(19, "computeZoiEuclidian.ico");
            this.opsImageList.Images.SetKeyName(20, "dilate.ico");
            this.opsImageList.Images.SetKeyName(21, "dilateDiagDown.ico");
            this.opsImageList.Images.SetKeyName(22, "dilateDiagUp.ico");
            this.opsImageList.Images.SetKeyName(23, "dilateDisc.ico");
            this.opsImageList.Images.SetKeyName(24, "DistanceXform4.ico");
            this.opsImageList.Images.SetKeyName(25, "DistanceXform8.ico");
            this.opsImageList.Images.SetKeyName(26, "DistanceXformEuclidian.ico");
            this.opsImageList.Images.SetKeyName(27, "Distance TransformGroup.ico");
            this.opsImageList.Images.SetKeyName(28, "Divide.ico");
            this.opsImageList.Images.SetKeyName(29, "enhancement.ico");
            this.opsImageList.Images.SetKeyName(30, "Equals.ico");
            this.opsImageList.Images.SetKeyName(31, "erode.ico");
            this.opsImageList.Images.SetKeyName(32, "erodeDiagDown.ico");
            this.opsImageList.Images.SetKeyName(33, "erodeDiagUp.ico");
            this.opsImageList.Images.SetKeyName(34, "erodeDisc.ico");
            this.opsImageList.Images.SetKeyName(35, "FilteringGroup.ico");
            this.opsImageList.Images.SetKeyName(36, "GeometricGroup.ico");
            this.opsImageList.Images.SetKeyName(37, "GreaterThan.ico");
            this.opsImageList.Images.SetKeyName(38, "GreaterThanOrEquals.ico");
            this.opsImageList.Images.SetKeyName(39, "HistogramEqualize.ico");
            this.opsImageList.Images.SetKeyName(40, "ImageGroup.ico");
            this.opsImageList.Images.SetKeyName(41, "Between.ico");
            this.opsImageList.Images.SetKeyName(42, "Labeling4.ico");
            this.opsImageList.Images.SetKeyName(43, "Labeling8.ico");
            this.opsImageList.Images.SetKeyName(44, "LabelingGroup.ico");
            this.opsImageList.Images.SetKeyName(45, "LeftRotate.ico");
            this.opsImageList.Images.SetKeyName(46, "LeftShift.ico");
            this.opsImageList.Images.SetKeyName(47, "LessThan.ico");
            this.opsImageList.Images.SetKeyName(48, "LessThanOrEquals.ico");
            this.opsImageList.Images.SetKeyName(49, "LogicalAnd.ico");
            this.opsImageList.Images.SetKeyName(50, "LogicalGroup.ico");
            this.opsImageList.Images.SetKeyName(51, "LogicalNot.ico");
            this.opsImageList.Images.SetKeyName(52, "LogicalOr.ico");
            this.opsImageList.Images.SetKeyName(53, "LowerThreshold.ico");
            this.opsImageList.Images.SetKeyName(54, "Maximum.ico");
            this.opsImageList.Images.SetKeyName(55, "Minimum.ico");
            this.opsImageList.Images.SetKeyName(56, "MorphologicalGroup.ico");
            this.opsImageList.Images.SetKeyName(57, "Multiply.ico");
            this.opsImageList.Images.SetKeyName(58, "NormalizationGroup.ico");
            this.opsImageList.Images.SetKeyName(59, "NotEquals.ico");
            this.opsImageList.Images.SetKeyName(60, "open.ico");
            this.opsImageList.Images.SetKeyName(61, "openDisc.ico");
            this.opsImageList.Images.SetKeyName(62, "PixelAnd.ico");
            this.opsImageList.Images.SetKeyName(63, "PixelNot.ico");
            this.opsImageList.Images.SetKeyName(64, "PixelOr.ico");
            this.opsImageList.Images.SetKeyName(65, "PixelShiftGroup.ico");
            this.opsImageList.Images.SetKeyName(66, "PixelXor.ico");
            this.opsImageList.Images.SetKeyName(67, "RightRotate.ico");
            this.opsImageList.Images.SetKeyName(68, "RightShift.ico");
            this.opsImageList.Images.SetKeyName(69, "rotate.ico");
            this.opsImageList.Images.SetKeyName(70, "scale.ico");
            this.opsImageList.Images.SetKeyName(71, "Shear.ico");
            this.opsImageList.Images.SetKeyName(72, "shiftImage.ico");
            this.opsImageList.Images.SetKeyName(73, "Subtract.ico");
            this.opsImageList.Images.SetKeyName(74, "UpperThreshold.ico");
            this.opsImageList.Images.SetKeyName(75, "ZoiGroup.ico");
            this.opsImageList.Images.SetKeyName(76, "NoiseGroup.ico");
            this.opsImageList.Images.SetKeyName(77, "ImageConditioningGroup.ico");
            this.opsImageList.Images.SetKeyName(78, "3DGroup.ico");
            // 
            // DesignForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(736, 249);
            this.Controls.Add(this.barLeftDockSite);
            this.Controls.Add(this.barRightDockSite);
            this.Controls.Add(this.barTopDockSite);
            this.Controls.Add(this.barBottomDockSite);
            this.Name = "DesignForm";
            this.Text = "DesignForm";
            this.ResumeLayout(false);

        }

    }
}
