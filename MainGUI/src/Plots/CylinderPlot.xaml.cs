/*
 * Hosts a 3D cylinder plot of one RecognitionFrame, with a CylinderPlotModel as its data context.
 * Commands on the model are wired back to this control to open per-axis measure menus and reset
 * the camera. When the model's IsOptionsOpen flag changes, an options window is opened or closed
 * to match. Left clicks on plotted objects change the selection in the main form's object
 * explorer. A press-and-release check keeps the context menu from opening after a drag.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using HelixToolkit.Wpf;
using System.Windows.Controls;
using DravoNia.Imaging;
using DravoNia.Utility;
using System.Windows.Forms;
using PaintEventArgs = System.Windows.Forms.PaintEventArgs;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.MainGUI.Plots {
  public sealed partial class CylinderPlot:System.Windows.Controls.UserControl {
    /// <summary>
    /// The model is built and its commands attached before InitializeComponent, so the XAML
    /// bindings find a complete DataContext.
    /// </summary>
    public CylinderPlot(RecognitionFrame rf) {
      {
        var model = new CylinderPlotModel(rf);

        model.ShowXMenuCommand = new RelayCommand(() => ShowMenu(CpDim.X));
        model.ShowYMenuCommand = new RelayCommand(() => ShowMenu(CpDim.Y));
        model.ShowZMenuCommand = new RelayCommand(() => ShowMenu(CpDim.Z));
        model.ResetCameraCommand = new RelayCommand(() => ResetCamera());
        model.ResetAxesCommand = new RelayCommand(() => model.ResetAxes());

        model.PropertyChanged += Model_PropertyChanged;
        DataContext = model;
      }

      InitializeComponent();
      
      // Selection changes in the frame viewer's display model are forwarded to the plot so it can
      // reflect them.
      rf.Viewer.DisplayModel.ObjectSelectionChanged += Plot.UpdateSelection;

      // The first camera reset is queued at Render priority instead of running inside Loaded, so
      // it runs after the load handler has returned.
      Loaded += (o, e) => Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => ResetCamera()));
    }

    /// <summary>
    /// Holds the open options window, or null when none exists; the window's Closed handler clears
    /// it so the next request builds a new one.
    /// </summary>
    Window Editor;
    void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      if (e.PropertyNameMatches("IsOptionsOpen") && !MainForm.Instance.InvokeRequired) {
        var plot = (CylinderPlotModel)DataContext;
        if (plot.IsOptionsOpen) {
          if (Editor == null) {
            var editor = new CylinderPlotEditor(plot);
            Editor = GlobalOperations.CreateContentWindow(editor, "Cylinder Plot - Options");
            // Setting IsOptionsOpen from the window's visibility re-enters Model_PropertyChanged,
            // but the flag then already matches the window's state, so neither Show nor Close is
            // called again.
            Editor.IsVisibleChanged += (a, b) => plot.IsOptionsOpen = Editor.IsVisible;
            Editor.Closed += (a, b) => Editor = null;
            Editor.Width = 600;
            Editor.Height = 800;
            Editor.ResizeMode = ResizeMode.CanResize;
            GlobalOperations.OpenWpfWindowAtCenterApplication(Editor, false);
          } else if (!Editor.IsVisible)
            Editor.Show();
        } else if (Editor != null && Editor.IsVisible)
          Editor.Close();
      }
    }

    /// <summary>
    /// Opens a WinForms context menu at the cursor listing the available measures, with the measure
    /// currently on the chosen axis passed in as the current item.
    /// </summary>
    void ShowMenu(CpDim dim) {
      var plot = (CylinderPlotModel)DataContext;
      int colorMeasureIndex;
      Measure[] measures = FlowPlot.GetMeasures(-1, true, false, out colorMeasureIndex);
      Measure current = Media3DExtensions.Select(dim, plot.XMeasure, plot.YMeasure, plot.ZMeasure);
      System.EventHandler callback = (sender, e) => {
        // Each menu item's Name is looked up as a measure; if the lookup gives null, the axis is
        // set to FlowPlot.MEASURE_NONE.
        Measure m = DataManager.Instance.GetInfo(((ToolStripMenuItem)sender).Name) ?? FlowPlot.MEASURE_NONE;
        if (dim == CpDim.X)
          plot.XMeasure = m;
        else if (dim == CpDim.Y)
          plot.YMeasure = m;
        else if (dim == CpDim.Z)
          plot.ZMeasure = m;
      };
      var menu = FlowPlot.UpdateMenu(null, measures, colorMeasureIndex, current, callback) as ContextMenuStrip;
      menu.Show(System.Windows.Forms.Control.MousePosition);
    }

    void ResetCamera() {
      var plot = (CylinderPlotModel)DataContext;
      // A ViewZ within 1e-6 of zero is replaced by 1, so the camera is never placed on the ground
      // plane.
      var zTarget = MathUtil.AlmostEquals(plot.Aspect.ViewZ, 0, 1e-6) ? 1 : plot.Aspect.ViewZ;
      ProjectionCamera camera = ViewPort.Camera;
      camera.Position = new Point3D(-1.5, -3, zTarget * 1.5);
      // Position plus this direction lands on (0, 0, zTarget/2); for example, with ViewZ 2 the
      // camera sits at (-1.5, -3, 3) and looks toward (0, 0, 1).
      camera.LookDirection = new Vector3D(1.5, 3, zTarget / 2 - zTarget * 1.5);
      camera.UpDirection = new Vector3D(0, 0, 1);
      camera.NearPlaneDistance = .125;
      camera.FarPlaneDistance = double.PositiveInfinity;
      if (camera is PerspectiveCamera)
        ((PerspectiveCamera)camera).FieldOfView = 45;
      else if (camera is OrthographicCamera)
        ((OrthographicCamera)camera).Width = 40;
    }

    /// <summary>
    /// The timestamp and position of the last mouse press, compared in
    /// ContextMenu_ContextMenuOpening.
    /// </summary>
    int DownTime;
    System.Windows.Point DownPos;
    private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
      DownTime = e.Timestamp;
      DownPos = Mouse.GetPosition(this);
    }

    private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
      int tdiff = Environment.TickCount - DownTime;
      double posdiff = DrawUtil.GetDist(Mouse.GetPosition(this).ToPointF(), DownPos.ToPointF());
      // A press held over 500 ms or moved more than 3 units is treated as a drag, so the context
      // menu is suppressed; for example, a press that moves 5 units before release opens no menu.
      if (tdiff > 500 || posdiff > 3) {
        e.Handled = true;
      }
    }

    /// <summary>
    /// Left clicks are hit-tested against the viewport; a click that hits no plotted object, or
    /// that happens while MainForm.Instance is null, changes nothing.
    /// </summary>
    private void ViewPort_MouseDown(object sender, MouseButtonEventArgs e) {
      if (e.ChangedButton == MouseButton.Left) {
        var hits = Viewport3DHelper.FindHits(ViewPort.Viewport, e.GetPosition(ViewPort));
        var feature = Plot.GetObject(hits);
        if (feature != null) {
          if (MainForm.Instance != null) {
            var treeView = MainForm.Instance.SVCellObjectExplorer.OthersTreeView;
            // Ctrl toggles the clicked object, Shift adds it to the current selection, and a plain
            // click replaces the selection with it alone.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
              treeView.ToggleSelected(SystemExt.Wrap(feature));
            } else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
              treeView.SetSelected(feature, true);
            } else {
              treeView.ReplaceSelection(SystemExt.Wrap(feature));
            }
          }
        }
      }
    }
  }
}
