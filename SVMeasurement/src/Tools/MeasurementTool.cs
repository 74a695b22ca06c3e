/*
 * Serves as the common base for gallery measurement tools that draw and edit annotations on the
 * fields of the current recognition frame. Init resets the subclass, registers the tool with the
 * gallery and subscribes to frame events. The first time a frame is available, Init also binds a
 * field-list view model and stores it on the shared tool group. Changes in that view model's
 * annotation collections schedule one gallery refresh on the next idle pass, and DrawLocal paints
 * each annotation whose locale matches. Key presses and the context menu delete the selected or
 * all annotations, and a field-list swap rebinds the view model to the new fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using SVCell.ApplicationClientCommon.Mvvm;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Commands;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.SVMeasurement.Objects;
using DravoNia.Controls.Commands;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

namespace ValbeVio.SVMeasurement.Tools
{
    [SpecAttribute(2598)]
    internal abstract class MeasurementTool : GalleryToolUIBase, IDisposable
    {
        public const String MEASUREMENT_TOOL_CONTEXT_MENU_IMAGE = "[[File:Measurement Tool Context Menu.png]]";
        /// <summary>
        /// Built by concatenating the image constant above, so changing that constant also changes
        /// this text.
        /// </summary>
        public const string MEASUREMENT_TOOL_CONTEXT_MENU_DOCUMENTATION = @"
*Context menu: " + MEASUREMENT_TOOL_CONTEXT_MENU_IMAGE + @"
*#Right click the gallery will bring up a context menu.
*#Clicking on the ""Delete All"" button in the context menu will delete all annotations.";

        /// <summary>
        /// Shared with the other tools of the group; its ViewModel is replaced by hookUpViewModel
        /// and read by drawing, key handling and the context menu.
        /// </summary>
        protected MeasurementToolGroup toolGroup;
        /// <summary>
        /// Set once InitializeMeasurementTools finds a frame, so later Init calls skip the binding
        /// check.
        /// </summary>
        protected bool initialized;
        /// <summary>
        /// Created in Init and passed to every subscription and unsubscription on the annotation
        /// collections, so it must exist before any view model is hooked.
        /// </summary>
        protected NotifyCollectionChangedEventHandler collectionChanged;

        protected abstract System.Windows.Forms.ContextMenu ToolContextMenu { get; }

        protected abstract void reset();

        public MeasurementToolGroup ToolGroup
        {
            get { return toolGroup; }
            set { toolGroup = value; }
        }

        protected bool IsFovAnimating
        {
            get { return CurrentRF.IsAnimating; }
        }

        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion

        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                base.Active = value;
                // Only activation sets the cursor; deactivating leaves it unchanged.
                if (Active)
                {
                    gallery.Cursor = Cursors.Cross;
                }
            }
        }

        protected RecognitionFrame CurrentRF
        {
            get
            {
                // Prefers the form that hosts the gallery and falls back to the main window's
                // active frame when that form is not a RecognitionFrame; the result can still be
                // null.
                RecognitionFrame rf = gallery.FindForm() as RecognitionFrame;
                if (rf == null)
                {
                    rf = ValbeVio.MainGUI.MainForm.Instance.ActiveRecognitionFrame as RecognitionFrame;
                }
                return rf;
            }
        }

        #region IGalleryTool Members

        public override void Init()
        {
            // Runs before the frame lookup, so subclass state is reset even when no frame exists
            // and Init returns early.
            reset();
            collectionChanged = new NotifyCollectionChangedEventHandler(Annotationas_Changed);
            gallery.ActiveTool = this;
            setupHandlers(gallery, true);

            RecognitionFrame rf = CurrentRF;
            if (rf == null)
            {
                return;
            }
            // Paired with EndUpdate below; the early return above happens before this call, so no
            // update is left open.
            rf.BeginUpdate();   // To prevent from two redraws.
            if (!initialized)
            {
                InitializeMeasurementTools();
            }

            // Switches the corner panel to annotations only when it is already shown and no field
            // animation or swap is in progress.
            if ((rf.VisibleCornerControl != RecognitionFrame.CornerControl.Invisible) && !IsFovAnimating && !rf.IsFieldSwapping)
            {
                rf.VisibleCornerControl = RecognitionFrame.CornerControl.Annotations;
            }
            rf.EndUpdate();
        }

        internal void InitializeMeasurementTools()
        {
            RecognitionFrame rf = CurrentRF;
            if (rf != null)
            {
                initialized = true;
                bool needHook = true;
                if (toolGroup.ViewModel != null)
                {
                    List<Field> list = new List<Field>();
                    FieldViewModel ifvm;
                    foreach (IFieldViewModel vm in toolGroup.ViewModel.Fields)
                    {
                        ifvm = (FieldViewModel)vm;
                        list.Add(ifvm.Field);
                    }
                    // Rebinds only when the current view model holds a field that is not in the
                    // frame's list. For example, view-model fields {A,B} against frame fields
                    // {A,B,C} give an empty difference and keep the binding, while {A,D} leaves D
                    // and forces a rebind. A null view model always rebinds.
                    needHook = (list.Except<Field>(rf.FList.Fields).Count() > 0);
                }

                if (needHook)
                {
                    // unhookViewModel does nothing for a null view model, so the first binding
                    // passes through here without error.
                    unhookViewModel(toolGroup.ViewModel);
                    toolGroup.ViewModel = hookUpViewModel(rf.FList);
                }
            }
        }

        private FieldListViewModel hookUpViewModel(FieldList list)
        {
            FieldListViewModel fvm = new FieldListViewModel(list);
            FieldViewModel ifvm;
            foreach (IFieldViewModel vm in fvm.Fields)
            {
                ifvm = (FieldViewModel)vm;
                // Both the selection and the annotation list feed the same handler, so a change to
                // either one schedules a redraw.
                ifvm.Annotations.SelectedAnnotations.CollectionChanged += collectionChanged;
                ifvm.Annotations.Annotations.CollectionChanged += collectionChanged;
            }
            return fvm;
        }

        private void unhookViewModel(FieldListViewModel vm)
        {
            if (vm != null)
            {
                FieldViewModel ifvm;
                foreach (IFieldViewModel fvm in vm.Fields)
                {
                    ifvm = (FieldViewModel)fvm;
                    ifvm.Annotations.SelectedAnnotations.CollectionChanged -= collectionChanged;
                    ifvm.Annotations.Annotations.CollectionChanged -= collectionChanged;
                }
            }
        }

        protected void Annotationas_Changed(System.Object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removing before adding keeps a single pending Idle subscription, so a burst of
            // collection changes produces one refresh.
            Application.Idle -= new EventHandler(ApplicationIdelRedraw);
            Application.Idle += new EventHandler(ApplicationIdelRedraw);
        }

        protected void ApplicationIdelRedraw(object sender, EventArgs e)
        {
            // Unsubscribes before refreshing, so the redraw runs once per batch of changes instead
            // of on every idle pass.
            Application.Idle -= new EventHandler(ApplicationIdelRedraw);
            gallery.Refresh();
        }

        public override void Clear()
        {
            base.Clear();
            // Detaches the unit-change subscription added in Init before resetting subclass state.
            setupHandlers(gallery, false);
            reset();
        }

        /// <summary>
        /// Check visibility of annotations.
        /// </summary>
        public override bool CheckVisible(int locale)
        {
            // Annotations are treated as visible at every locale.
            return true;
        }
        #endregion

        protected bool DrawSingleAnnotation(IAnnotationViewModel region, int locale,
            Graphics g, RectangleF clip, int z, int t, float scale)
        {
            // The result of Draw is ignored and true is returned regardless.
            region.Draw(g, clip, z, t, locale, scale);
            return true;
        }

        protected void setupHandlers(FieldGallery hookedGallery, bool addHandlers)
        {
            if (addHandlers)
            {
                RecognitionFrame rf = CurrentRF;
                if (rf != null)
                {
                    rf.XYTUnitChanged += new RecognitionFrame.RecognitionFrameEvent(onXYTUnitChanged);
                    // Removing first prevents a second FListSet subscription when Init runs again.
                    rf.Viewer.FListSet -= new EventHandler(OnFieldSwappedOut);
                    rf.Viewer.FListSet += new EventHandler(OnFieldSwappedOut);
                }
            }
            else
            {
                RecognitionFrame rf = CurrentRF;
                if (rf != null)
                {
                    rf.XYTUnitChanged -= new RecognitionFrame.RecognitionFrameEvent(onXYTUnitChanged);
                }
            }
        }

        protected ContextMenu createContextMenu()
        {
            // The shortcut in the caption is only a label; the key itself is handled in OnKeyDown.
            MenuItem deleteAll = new System.Windows.Forms.MenuItem("Delete All     Ctrl + Shift + Delete");
            deleteAll.Click += new EventHandler((sender, e) =>
                {
                    AnnotationUtil.ClearAll(ApplicationStateModel.ActionController, toolGroup.ViewModel);
                });

            return new ContextMenu(new System.Windows.Forms.MenuItem[]{deleteAll});
        }

        protected virtual void AddRegion(IAnnotationViewModel region)
        {
            // Uses the region's Locale as an index into the field list, so it must be a valid
            // field position.
            FieldViewModel fvm = ToolGroup.ViewModel.Fields[region.Locale] as FieldViewModel;
            fvm.Annotations.Add(region);
        }

        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip,
            int z, int t, float scale)
        {
            // An inactive tool draws nothing but still reports true.
            if (!this.Active)
            {
                return true;
            }

            // Becomes true if any matching annotation's Draw returns true, and stays false when no
            // annotation belongs to this locale.
            bool b = false;
            FieldViewModel vm;
            foreach (IFieldViewModel ifvm in ToolGroup.ViewModel.Fields)
            {
                vm = ifvm as FieldViewModel;
                for (int i = 0; i < vm.Annotations.Count; ++i)
                {
                    if (vm.Annotations[i].Locale == locale)
                    {
                        b |= vm.Annotations[i].Draw(g, clip, z, t, locale, scale);
                    }
                }
            }
            return b;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The key is marked handled up front, and the flag is cleared only in the final
            // branch, so unmatched keys stay unhandled.
            e.Handled = true;
            if (e.KeyData == Keys.Delete)
            {
                AnnotationUtil.ClearSelected(ApplicationStateModel.ActionController,
                    toolGroup.ViewModel);
            }
            else if (e.KeyData == (Keys.Shift | Keys.Control | Keys.Delete))
            {
                AnnotationUtil.ClearAll(ApplicationStateModel.ActionController,
                    toolGroup.ViewModel);
            }
            else
            {
                e.Handled = false;
            }
        }

        private void onXYTUnitChanged(RecognitionFrame sender, DravoNia.Utility.DataEventArgs e)
        {
            FieldViewModel vm;
            foreach (IFieldViewModel ifvm in ToolGroup.ViewModel.Fields)
            {
                vm = ifvm as FieldViewModel;
                // Every field receives the resolution from the event data; a payload that is not a
                // FourRes sets it to null.
                vm.PixelResolution = e.Data as FourRes;
            }
        }

        private void OnFieldSwappedOut(object sender, EventArgs e)
        {
            RecognitionFrame rf = CurrentRF;
            // Outside a swap, the annotations corner panel is torn down: if it is the active panel
            // the frame returns to Home, its WPF key handler is detached, and then the panel is
            // removed.
            if (!rf.IsFieldSwapping)
            {
                if (rf.ActiveCornerControl == RecognitionFrame.CornerControl.Annotations)
                {
                    rf.ActiveCornerControl = RecognitionFrame.CornerControl.Home;
                }
                (ToolGroup.AnnotationsDisplay as System.Windows.UIElement).KeyDown -= rf.HandleWPFKeyDown;
                rf.RemoveCornerControl(RecognitionFrame.CornerControl.Annotations);
            }
            if (toolGroup.ViewModel != null)
            {
                unhookViewModel(toolGroup.ViewModel);
            }
            // Binds new view models to the field list the frame now holds, after the old ones have
            // been detached.
            toolGroup.ViewModel = hookUpViewModel(rf.FList);
        }
    }
}
