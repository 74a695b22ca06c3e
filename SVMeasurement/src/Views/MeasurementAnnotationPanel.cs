/*
 * Shows a measurement annotation panel in a corner of a RecognitionFrame while its viewer is in
 * Annotation view mode, and removes it otherwise. On the first switch into that mode it builds a
 * MeasurementAnnotationVM from the frame's service providers and uses it as DataContext. It also
 * wraps itself once in a host control that is reused afterwards. The remaining handlers give mouse
 * feedback on an add icon and on per-tool delete borders. Releasing over the add icon opens a
 * modal dialog whose result becomes a new tool model, and releasing on a delete border removes
 * that border's tool model from the view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Utility;
using SVCell.Analytics;
using ValbeVio.MainGUI.Controllers;
using ValbeVio.MainGUI.Managers;
using ValbeVio.MainGUI.Model.GalleryViewer;
using ValbeVio.MainGUI.Model.Workspace;
using ValbeVio.MainGUI.Model.Workspace.DefinedZone;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.Imaging;
using ValbeVio.MainGUI.ViewModels.VisualLayer;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Views.VisualLayer;
using ValbeVio.Presentation.Controls;
using ValbeVio.Presentation.Services;
using SVCell.SVControls;
using SVCell.SVControls.Imaging;
using SVCell.SVControls.MainControls;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.ViewModels;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using ValbeVio.SVMeasurement.Tools;
using System.Windows.Threading;
using ValbeVio.MainGUI.Converters;
using SVISerialization;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;
using System.Runtime.Remoting.Messaging;
using GalaSoft.MvvmLight.Messaging;
using ValbeVio.SVMeasurement;
using ValbeVio.SVMeasurement.Views;

namespace ValbeVio.SVMeasurement.Views
{
    public partial class MeasurementAnnotationPanel : UserControl
    {
        #region Data Member
        /// <summary>
        /// _recognitionFrame is required and fixed for the panel's lifetime. ViewModel stays null
        /// until Annotation mode is first entered, and the mouse handlers that need it do nothing
        /// before then.
        /// </summary>
        private readonly RecognitionFrame _recognitionFrame;
        private KeyInteropElementHost _parentHost;

        private MeasurementAnnotationVM ViewModel = null;

        #endregion

        #region Constructor
        public MeasurementAnnotationPanel(RecognitionFrame rFrame)
        {
            InitializeComponent();

            if (rFrame == null)
                throw new ArgumentNullException("rFrame");

            this._recognitionFrame = rFrame;
            // From here on, every view mode change of the viewer either shows or hides the panel.
            this._recognitionFrame.Viewer.ViewModeChanged += this.HandleRFrameMeasurementAnnotationVMChanged;
        }
        #endregion

        #region RFrame MeasurementAnnotationVM Change Handler
        private void HandleRFrameMeasurementAnnotationVMChanged(object sender, EventArgs e)
        {
            // The handler reads the frame's CurrentViewMode rather than the event arguments, so it
            // acts on the mode after the change.
            if (this._recognitionFrame.CurrentViewMode == ViewMode.Annotation)
            {
                // Set the datacontext if it's not already set
                if (this.DataContext == null)
                {
                    ViewModel = new MeasurementAnnotationVM(
                        this._recognitionFrame.GVServiceManager.VisualServiceProvider,
                        this._recognitionFrame.GVServiceManager.FrameServiceProvider,
                        this._recognitionFrame.GVServiceManager.DataLinkService,
                        this._recognitionFrame.GVServiceManager.MeasurementServiceProvider);

                    this.DataContext = ViewModel;
                }

                // Parent the panel to a host control
                if (this._parentHost == null)
                    this._parentHost = new KeyInteropElementHost { Child = this, Dock = System.Windows.Forms.DockStyle.Fill };

                // Show the corner control
                this._recognitionFrame.AddCornerControl(
                    "Measurement Annotation",
                    this._parentHost,
                    -1,
                    RecognitionFrame.CornerControl.LayerControls);

            }
            else
            {
                // Leaving Annotation mode removes the LayerControls corner control, while the view
                // model and host are kept for the next entry.
                this._recognitionFrame.RemoveCornerControl(RecognitionFrame.CornerControl.LayerControls);
            }
        }

        #endregion

        /// <summary>
        /// The add icon has three visual states: dim at rest (opacity 0.5, stroke 1), highlighted
        /// on hover (0.75, stroke 2), and strongest while pressed (1.0, stroke 3).
        /// </summary>
        private void dimAddToolIcon()
        {
            addPath.Opacity = 0.5;
            addPath.StrokeThickness = 1;
        }

        private void highlightAddToolIcon()
        {
            addPath.Opacity = 0.75;
            addPath.StrokeThickness = 2;
        }

        private void extraHighlightAddToolIcon()
        {
            addPath.Opacity = 1.0;
            addPath.StrokeThickness = 3;
        }

        private void Canvas_OnMouseEnter(object sender, MouseEventArgs e)
        {
            this.highlightAddToolIcon();
        }

        private void Canvas_OnMouseLeave(object sender, MouseEventArgs e)
        {
            this.dimAddToolIcon();
        }

        private void Canvas_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.extraHighlightAddToolIcon();
        }

        /// <summary>
        /// The release is handled in the preview phase, and IsMouseOver decides what it does:
        /// letting go inside the canvas opens the dialog, while letting go outside only dims the
        /// icon.
        /// </summary>
        private void Canvas_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Canvas c = sender as Canvas;
            if (c == null)
                return;

            if (c.IsMouseOver)
            {
                this.highlightAddToolIcon();

                if (this.ViewModel != null)
                {
                    // A new window and a new dialog view model are made on every click, and
                    // ShowDialog blocks until the window closes.
                    Window win = new Window();
                    MeasurementAnnotationDialogVM vm = new MeasurementAnnotationDialogVM();
                    MeasurementAnnotationDialog dialog = new MeasurementAnnotationDialog() {
                        DataContext = vm,
                    };

                    // On RequestClosed a tool is added only if the dialog was not canceled. In
                    // both cases the window is closed, which ends ShowDialog.
                    vm.RequestClosed += (s, arg) =>
                    {
                        if (!vm.IsCanceled)
                        {
                            var m = vm.SelectedColor;
                            // The chosen color's A, R, G and B channels are copied into a
                            // System.Drawing.Color, which is the color type passed to the tool
                            // model constructor here.
                            var d = System.Drawing.Color.FromArgb(m.A, vm.SelectedColor.R, vm.SelectedColor.G, vm.SelectedColor.B);
                            this.ViewModel.AddNewToolModel(
                                new GVMeasurementTimelessModel(
                                    vm.MeasurementName, 
                                    vm.SelectedDrawingType,
                                    vm.SelectedMeasurementType,
                                    d)
                                );
                        }
                        win.Close();
                    };

                    win.Content = dialog;
                    win.SizeToContent = SizeToContent.WidthAndHeight;
                    win.ResizeMode = ResizeMode.NoResize;
                    win.Title = "Create New Measurement Tool";
                    win.ShowDialog();


                }
            }
            else
            {
                this.dimAddToolIcon();
            }
        }

        private void DeleteBorderMouseEntered(object sender, MouseEventArgs e)
        {
            Border b = sender as Border;
            if (b == null)
                return;

            this.highlightDeleteIcon(b);
        }

        /// <summary>
        /// Delete borders change only their opacity: 0.5 at rest, 0.75 on hover and 1.0 while
        /// pressed.
        /// </summary>
        private void dimDeleteIcon(Border b)
        {
            b.Opacity = 0.5;
        }

        private void highlightDeleteIcon(Border b)
        {
            b.Opacity = 0.75;
        }

        private void extraHighlightDeletelIcon(Border b)
        {
            b.Opacity = 1.0;
        }

        private void DeleteBorderMouseLeaved(object sender, MouseEventArgs e)
        {
            Border b = sender as Border;
            if (b == null)
                return;

            this.dimDeleteIcon(b);
        }

        private void DeleteBorderLeftMousePressed(object sender, MouseButtonEventArgs e)
        {
            Border b = sender as Border;
            if (b == null)
                return;

            this.extraHighlightDeletelIcon(b);
           
        }

        private void DeleteBorderMouseUp(object sender, MouseButtonEventArgs e)
        {
            Border b = sender as Border;
            if (b == null)
                return;
            if (this.ViewModel == null)
                return;
            // Each delete border's DataContext is taken as the tool model it belongs to; a border
            // with any other DataContext is ignored.
            var m = b.DataContext as MainGUI.Interfaces.GalleryViewer.IGVMeasurementTimelessModel;
            if (m == null)
                return;

            // Removing the model from ToolModels is the whole delete step, and no confirmation is
            // asked.
            this.ViewModel.ToolModels.Remove(m);
        }

        private void SelectedModelTxtBlkDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBlock t = sender as TextBlock;
            if (t == null)
                return;

            // Using Hidden rather than Collapsed keeps the text block's layout space while no
            // model is set.
            t.Visibility = (t.DataContext == null) ? Visibility.Hidden : Visibility.Visible;
        }

    }
}
