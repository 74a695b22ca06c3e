using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;

using DravoNia.Imaging;
using DravoNia.Modeling;
using Syncfusion.Windows.Forms.Tools;
using ValbeVio.MainGUI.ViewModels.BioCT;


namespace SVCell.TelmeRen
{

    /// <summary>
    /// User control that is embedded in a top-level teaching form
    /// </summary>
    public class TelmeRenUserControl : UserControl
    {

        private FieldViewer viewer;

        /// <summary>
        /// Notifier to the teaching form that the viewer it is encapsulating has changed
        /// </summary>
        public event System.EventHandler ActiveViewerChanged;

        public TelmeRenUserControl()
        {
        }

        /// <summary>
        /// Encapsulates automatic connection to FieldViewer's change events
        /// </summary>
        protected FieldViewer activeViewer
        {
            set
            {
                // The comparison is made before the swap, so reassigning the same viewer re-hooks
                // the gallery handlers without raising ActiveViewerChanged.
                bool activeViewerChanged = (viewer != value);
                // The handlers are removed from the old gallery before they are added to the new
                // one. If the same viewer is set twice, it still ends up with exactly one
                // subscription of each.
                if (viewer != null && viewer.Gallery != null)
                {
                    viewer.Gallery.ActiveFovChanged -= HandleFovChanged;
                    viewer.Gallery.Disposed -= HandleGalleryDisposed;
                }
                viewer = value;
                if (viewer.Gallery != null)
                {
                    if (viewer.Gallery.ActiveFov != null)
                        setFovStatusText(viewer.Gallery.ActiveFov.Name);

                    viewer.Gallery.ActiveFovChanged += HandleFovChanged;
                    viewer.Gallery.Disposed += HandleGalleryDisposed;
                }
                if (activeViewerChanged && ActiveViewerChanged != null)
                {
                    // The sender is the new viewer, not this control.
                    ActiveViewerChanged(viewer, new System.EventArgs());
                }
            }
            get { return viewer; }
        }

        /// <summary>
        /// Allow the viewer to display masks in its display, or respect the user's
        /// settings.
        /// </summary>
        public virtual bool AllowMaskViewing
        {
            get { return false; }
        }

        /// <summary>
        /// Teaching Form's subscription to this delegate can then be handled by the 
        /// teaching Form's Cancel Click delegate.
        /// </summary>
        public event System.EventHandler CancelClick;

        /// <summary>
        /// Teaching Form's subscription to this delegate can then be handled by the 
        /// teaching Form's Finish Click delegate.
        /// </summary>
        public event System.EventHandler FinishClick;

        protected bool backClick;

        /// <summary>
        /// Viewer currently active on the teaching form
        /// </summary>
        public virtual FieldViewer Viewer
        {
            get { return null; }
        }

        public virtual WizardMode Mode
        {
            get { return WizardMode.StandAlone; }
        }

        /// <summary>
        /// Call the teaching form's handler to the Cancel Click delegate
        /// </summary>
        /// <param name="e">Arguments for the event</param>
        protected void OnCancelClick(System.EventArgs e)
        {
            if (CancelClick != null)
            {
                CancelClick(this, e);
            }
        }

        /// <summary>
        /// Call the teaching form's handler to the Finish Click delegate
        /// </summary>
        /// <param name="e">Arguments for the event</param>
        protected void OnFinishClick(System.EventArgs e)
        {
            if (FinishClick != null)
            {
                FinishClick(this, e);
            }
        }

        /// <summary>
        /// Event handler for the Wizard's Before Next click, to allow or deny the function.
        /// </summary>        
        protected virtual void HandleBeforeNextClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // backClick records the direction of the last page change, so page handlers can tell
            // Back from Next.
            this.backClick = false;
        }

        /// <summary>
        /// Event handler for when the Wizard's Before Back click, to allow or deny the function.
        /// </summary>         
        protected virtual void HandleBeforeBackClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // This is set before the page changes, so the target page's handlers see true.
            this.backClick = true;
        }

        /// <summary>
        /// Event handler for when the Gallery is disposed.
        /// Clear the appropriate status bar text display.
        /// </summary>       
        protected virtual void HandleGalleryDisposed(object sender, System.EventArgs e)
        {
            setFovStatusText(string.Empty);
        }

        /// <summary>
        /// Event handler for then the active FOV is changed.
        /// </summary>       
        protected virtual void HandleFovChanged(object sender, System.EventArgs e)
        {
            // With no active FOV, or one without channels, the status text keeps its previous
            // value.
            if (viewer.Gallery.ActiveFov == null)
            {
                return;
            }

            Field f = viewer.Gallery.ActiveFov;

            if (f == null || f.Channels.Count == 0)
            {
                return;
            }

            // now display FOV properties
            setFovStatusText(f.Name);
        }

        /// <summary>
        /// Sets the FOV text in a SV wizard
        /// </summary>
        /// <param name="text"></param>
        protected virtual void setFovStatusText(string text)
        {
        }

        /// <summary>
        /// Looks for, and loads images specific for the user's dataset products
        /// </summary>
        /// <returns></returns>
        protected FieldList LoadUserDataset()
        {
            // Answering No returns null, the same as a cancel, so callers cannot tell declining
            // from cancelling.
            if (MessageBox.Show("Would you like to load your own images?", "Load user dataset", MessageBoxButtons.YesNo)
                == DialogResult.No)
            {
                return null;
            }

            FieldList fovToReturn = new FieldList();
            // The loop repeats until at least one valid field is loaded or the user ends the
            // wizard.
            bool invalidFovs = true;
            do
            {
                // A false result means the file dialog was closed without choosing files.
                if (!CommonFileDialog.OpenFiles())
                {
                    if (MessageBox.Show("No valid images are loaded. Would you like to load more images?\n" +
                        "    Yes: Load images.\n".PadLeft(4) +
                        "    No:  End Wizard.\n".PadLeft(4),
                        "Wizard", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    {
                        return null;
                    }
                }
                else
                {
                    IModel[] objects = ObjectManager.Instance.Load(CommonFileDialog.OpenFileNames);
                    FieldList opendFieldList = new FieldList();
                    for (int i = 0; i < objects.Length; i++)
                    {
                        // Only FieldList results are kept; other model types that were loaded are
                        // ignored here.
                        if (objects[i] is FieldList)
                        {
                            opendFieldList.Add((FieldList)objects[i]);
                        }
                    }

                    // Filter out invalid fovs

                    fovToReturn = validateImages(opendFieldList);

                    // A null result means the user pressed Cancel on one of the size dialogs in
                    // IsValidField.
                    if (fovToReturn == null)
                    {
                        invalidFovs = false;
                        return null;
                    }

                    // An empty list means every loaded field was rejected, so the user is offered
                    // another load.
                    if (fovToReturn.Fields.Count == 0)
                    {
                        if (MessageBox.Show("No valid images are loaded. Would you like to load more images?\n" +
                            "    Yes: Load images.\n".PadLeft(4) +
                            "    No:  End Wizard.\n".PadLeft(4),
                                  "Load user dataset",
                                  MessageBoxButtons.YesNo)
                                == DialogResult.No)
                        {
                            invalidFovs = false;
                            return null;
                        }
                    }
                    else
                    {
                        invalidFovs = false;
                    }
                }
            } while (invalidFovs);
            return fovToReturn;
        }

        /// <summary>
        /// Process the currently loaded fovs:
        /// 1. Record the loaded fovs into an abstract list.
        /// 2. Remove any invalid FOV's
        /// 3. Inform the user and return null if there are no valid FOVs after cleaning.
        /// 4. Reload the FOV list after validation with any newly validated FOVs.
        /// </summary>        
        protected FieldList PerformFieldValidation()
        {
            // 1.        
            List<Field> loadedFovs = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetObjects<Field>();

            // Remove duplicates
            List<Field> uniqueList = new List<Field>();
            // Duplicates are removed by Name, and the first occurrence wins. For example, A, B, A
            // becomes A, B.
            loadedFovs.ForEach(fov =>
            {
                bool found = false;
                uniqueList.ForEach(newFov =>
                {
                    if (newFov.Name == fov.Name)
                    {
                        found = true;
                    }
                });
                if (!found)
                {
                    uniqueList.Add(fov);
                }
            });
            loadedFovs = uniqueList;

            List<FieldList> fieldLists = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetObjects<FieldList>();
            if (fieldLists == null)
                fieldLists = new List<FieldList>();
            // Fields from lists that are not experiment lists are appended after de-duplication,
            // so they are not compared by name.
            foreach (FieldList fl in fieldLists.Where(fl => !BioCTUtil.IsExperimentList(fl)))
            {
                loadedFovs.AddRange(fl.Fields);
            }

            FieldList validFovs;
            // Filter out invalid FOVs
            {
                // The list is presized to the field count so that adding fields does not regrow
                // it.
                FieldList loadedList = new FieldList(new List<Field>(loadedFovs.Count));
                foreach (Field FOV in loadedFovs)
                {
                    loadedList.Add(FOV);
                }

                // 2.
                validFovs = validateImages(loadedList);
            }

            // 3.
            if (validFovs == null)  // The user cancelled validation.
            {
                // A cancel during validation also runs the derived class's closing cleanup.
                CloseFromValidateFields();
                return null;
            }

            // 4.
            while (validFovs.Fields.Count == 0)
            {
                if (loadImagesDialog() == DialogResult.Yes)
                {
                    if (CommonFileDialog.OpenFiles())
                    {
                        IModel[] objects = ObjectManager.Instance.Load(CommonFileDialog.OpenFileNames);
                        FieldList opendFieldList = new FieldList();
                        for (int i = 0; i < objects.Length; i++)
                        {
                            if (objects[i] is FieldList)
                            {
                                opendFieldList.Add((FieldList)objects[i]);
                            }
                        }
                        validFovs = validateImages(opendFieldList);
                        if (validFovs == null)
                        {
                            CloseFromValidateFields();
                            return null;
                        }
                    }
                }
                else
                {
                    CloseFromValidateFields();
                    return null;
                }
            }

            return validFovs;
        }

        /// <summary>
        /// Query the user whether to load a validated version of the image list, or a null value in the
        /// superclass.
        /// </summary>
        /// <returns></returns>
        protected DialogResult loadImagesDialog()
        {
            // PadLeft(4) leaves these strings unchanged because each is already longer than four
            // characters; the indent comes from the leading spaces.
            return MessageBox.Show("No valid images are loaded. Would you like to load more images?\n" +
                "    Yes: Load images.\n".PadLeft(4) +
                "    No:  End Wizard.\n".PadLeft(4),
                "Wizard",
                MessageBoxButtons.YesNo);
        }

        /// <summary>
        /// This returns null both when the file dialog is closed and when the user cancels
        /// validation. An empty list means files loaded but none were valid.
        /// </summary>
        protected FieldList loadValidImages()
        {
            FieldList validFovs = null;
            if (CommonFileDialog.OpenFiles())
            {
                IModel[] objects = ObjectManager.Instance.Load(CommonFileDialog.OpenFileNames);
                FieldList opendFieldList = new FieldList();
                for (int i = 0; i < objects.Length; i++)
                {
                    if (objects[i] is FieldList)
                    {
                        opendFieldList.Add((FieldList)objects[i]);
                    }
                }
                validFovs = validateImages(opendFieldList);
            }
            return validFovs;
        }

        /// <summary>
        /// Teaching form has requested to close the wizard control. Perform appropiate tasks.
        /// Then, execute the operation of closing the TelmeRen USer control
        /// </summary>
        public virtual void CloseWizard()
        {
            // stop any videos
            WizardBeacon.PauseMovie(activeViewer);
            // local cleanup
            ClosingOperation();
        }

        /// <summary>
        /// Sets up the automatic movement between wizard pages
        /// </summary>
        /// <param name="wizardFlow">Teaching Steps to perform</param>
        protected void setWizardPath(params Syncfusion.Windows.Forms.Tools.WizardControlPage[] wizardFlow)
        {
            // At least two pages are required, since indexes 1 and last - 1 are read. For A, B, C:
            // A links only to B, B links back to A and on to C, and C links only back to B. With
            // two pages the loop does not run.
            int last = wizardFlow.Length - 1;
            wizardFlow[0].PreviousPage = null;
            wizardFlow[0].NextPage = wizardFlow[1];
            for (int i = 1; i < last; i++)
            {
                wizardFlow[i].PreviousPage = wizardFlow[i - 1];
                wizardFlow[i].NextPage = wizardFlow[i + 1];
            }
            wizardFlow[last].PreviousPage = wizardFlow[last - 1];
            wizardFlow[last].NextPage = null;
        }

        /// <summary>
        /// Small helper encapsulation to set the Next Page and Previous Page of 
        /// WizardControlPages.
        /// </summary>
        /// <param name="firstPage">Page that precedes nextPage</param>
        /// <param name="nextPage">Page that succeeds firstPage</param>
        protected void hookUpPages(Syncfusion.Windows.Forms.Tools.WizardControlPage firstPage, Syncfusion.Windows.Forms.Tools.WizardControlPage nextPage)
        {
            // Only these two links are set; the other links of both pages stay as they were.
            firstPage.NextPage = nextPage;
            nextPage.PreviousPage = firstPage;
        }

        /// <summary>
        /// Ensures the FOV is valid for the wizard.
        /// </summary>
        /// <param name="f">The field to validate</param>
        /// <returns>Returns whether the FOV is valid</returns>
        protected virtual bool IsValidField(Field f, ref bool wizard_canceled)
        {
            return IsValidField(f, ref wizard_canceled, false);
        }

        /// <summary>
        /// Ensures the FOV is valid for the wizard.
        /// </summary>
        /// <param name="fieldToCheck">The field to validate</param>
        /// <returns>Returns whether the FOV is valid</returns>
        protected virtual bool IsValidField(Field fieldToCheck, ref bool wizard_canceled, bool suppressDialogs)
        {
            // The limit is 400,000,000 pixels. A 20000 x 20000 image equals it exactly and passes.
            if (fieldToCheck.Extent.Width * fieldToCheck.Extent.Height >
                400000000)
            {
                // The checks run in order and only the first failing rule shows a dialog, so the
                // user sees at most one message per field.
                if (!suppressDialogs)
                    if (MessageBox.Show(fieldToCheck.Name +
                                    " is larger than the maximum image size and will not be teachable.",
                                    "Wizard",
                                    MessageBoxButtons.OKCancel)
                                == DialogResult.Cancel)
                    {
                        // Cancel sets the flag that makes validateImages stop and return null; OK
                        // only rejects this field.
                        wizard_canceled = true;
                    }
                return false;
            }

            if (fieldToCheck.BaseDepth > 300)
            {
                if (!suppressDialogs)
                    if (MessageBox.Show(fieldToCheck.Name +
                            " contains more than " + 300 + " Z frames and will not be teachable.",
                            "Wizard",
                            MessageBoxButtons.OKCancel)
                        == DialogResult.Cancel)
                    {
                        wizard_canceled = true;
                    }
                return false;
            }

            if (fieldToCheck.Channels.Count > 32)
            {
                if (!suppressDialogs)
                    if (MessageBox.Show(fieldToCheck.Name +
                                    " contains more than " + 32 + " channels and will not be teachable.",
                                    "Wizard",
                                    MessageBoxButtons.OKCancel)
                                == DialogResult.Cancel)
                    {
                        wizard_canceled = true;
                    }
                return false;
            }

            // The long cast keeps the product from overflowing int. For example, 32 channels x
            // 10000 x 12500 is exactly 4,000,000,000 and passes; one more row fails.
            if ((long)fieldToCheck.Channels.Count * fieldToCheck.Extent.Width *
                fieldToCheck.Extent.Height > 4000000000)
            {
                if (!suppressDialogs)
                    if (MessageBox.Show(fieldToCheck.Name +
                                    " is larger than the maximum FOV size and will not be teachable.",
                                    "Wizard",
                                    MessageBoxButtons.OKCancel)
                                == DialogResult.Cancel)
                    {
                        wizard_canceled = true;
                    }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Allows for specific teaching operations to be performed if the teaching operation fails its 
        /// operation.
        /// </summary>
        protected virtual void CloseFromValidateFields()
        {
            ClosingOperation();
        }

        /// <summary>
        /// A local cleanup routine to be performed if validation fails
        /// </summary>
        protected virtual void ClosingOperation()
        {
        }

        /// <summary>
        /// Ensures all the images are valid for the wizard
        /// </summary>
        /// <param name="fields">Fields to check the validity of</param>
        /// <returns>Returns a list of FOVs that can be taught, or null if the user cancelled</returns>
        protected FieldList validateImages(FieldList fields)
        {
            // A null input yields an empty list, not null; null is reserved for a user cancel.
            FieldList validFields = new FieldList();
            bool wizard_canceled = false;
            if (fields != null)
            {
                foreach (Field f in fields.Fields)
                {
                    // Null entries are skipped without a dialog.
                    if (f != null)
                        if (IsValidField(f, ref wizard_canceled))
                        {
                            validFields.Add(f);
                        }
                    // A cancel discards the fields already validated and leaves the remaining
                    // fields unchecked.
                    if (wizard_canceled)
                        return null;
                }
            }
            return validFields;
        }


        protected virtual void setActiveViewer(FieldViewer viewer)
        {
            setActiveViewer(viewer, true);
        }

        protected virtual void setActiveViewer(FieldViewer viewer, bool bringToFront)
        {
            // In TeachingMode a disabled viewer is ignored and the current viewer stays active.
            // Other modes accept it.
            if (this.Mode == WizardMode.TeachingMode && !viewer.Enabled)
            {
                return;
            }
            activeViewer = viewer;
            if (bringToFront)
            {
                // Pass false to switch viewers without changing their z-order.
                activeViewer.BringToFront();
            }
        }

        protected virtual void RemoveViewerFromParent(FieldViewer viewer)
        {
            if (viewer != null && viewer.Parent != null)
            {
                viewer.Parent.Controls.Remove(viewer);
            }
        }

        /// <summary>
        /// All viewers used by the wizard. Derived wizards supply their own viewers.
        /// </summary>
        protected virtual IEnumerable<FieldViewer> AllViewers
        {
            // By default there are no viewers, so DoOnAllViewers does nothing unless a derived
            // class overrides this.
            get { return new FieldViewer[0]; }
        }

        /// <summary>
        /// Performs an action on every viewer of the wizard.
        /// </summary>
        /// <param name="action">The action to perform</param>
        protected void DoOnAllViewers(Action<FieldViewer> action)
        {
            foreach (FieldViewer fieldViewer in AllViewers)
            {
                action(fieldViewer);
            }
        }

        #region Wizard PageLoad/Next Invokers

        /// <summary>
        /// Small class to prevent premature pressing of the next button before loading of the previous wizard page
        /// has completed. Reenables wizard buttons and changes the cursor back to default after loading.
        /// </summary>
        protected class PageLoadInvoker
        {
            private WizardControl wiz;
            private EventHandler handler;

            public PageLoadInvoker(WizardControl wizard, EventHandler eventHandler)
            {
                wiz = wizard;
                handler = eventHandler;
            }

            public void Load(object sender, EventArgs args)
            {
                // The handler runs first, so the Next button re-enables only after the page has
                // finished loading.
                handler(sender, args);
                wiz.NextButton.Enabled = true;
                wiz.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Small class to prevent premature pressing of the next button before loading of the next wizard page
        /// has completed. Disables wizard buttons and changes the wizard cursor to the wait cursor.
        /// </summary>
        protected class PageNextInvoker
        {
            private WizardControl wiz;
            private EventHandler handler;

            public PageNextInvoker(WizardControl wizard, EventHandler eventHandler)
            {
                wiz = wizard;
                handler = eventHandler;
            }

            public void Next(object sender, EventArgs args)
            {
                // The cursor and button are set before the handler runs so that Next cannot be
                // pressed again mid-load; PageLoadInvoker.Load undoes both.
                wiz.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                wiz.NextButton.Enabled = false;
                handler(sender, args);
            }
        }

        #endregion
    }
}
