/*
 * A WPF page that lets the user pick fields in the docked frame before the wizard continues. The
 * Select button is enabled only while at least one field is selected, and the gallery's
 * SelectedFovsChanged event keeps it current. Cancel closes the wizard parts as cancelled, so
 * their Finished callback is not run. Select passes the parts to a continuation supplied by the
 * caller. Load More Images reads files chosen by the user and appends the fields they contain to
 * the frame as a new list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ValbeVio.MainGUI;
using DravoNia.Imaging;
using DravoNia.Modeling;

namespace SVCell.TelmeRen.Controls
{
    /// <summary>
    /// Interaction logic for DockedWizardImageSelectPage.xaml
    /// </summary>
    public partial class DockedWizardImageSelectPage : UserControl
    {
        private DockedWizardComponents wizardControls;
        private Action<DockedWizardComponents> continueAction;
        public DockedWizardImageSelectPage(DockedWizardComponents wizardPanels, Action<DockedWizardComponents> onContinued)
        {
            InitializeComponent();
            wizardControls = wizardPanels;
            // Each gallery selection change re-evaluates the Select button.
            wizardControls.DockedFrame.Viewer.Gallery.SelectedFovsChanged += HandleSelectionChanged;
            continueAction = onContinued;
            // Sets the initial button state, because no selection event has fired yet.
            updateButtons();
        }

        private void updateButtons()
        {
            // With zero selected fields the user cannot continue.
            btnSelect.IsEnabled = wizardControls.DockedFrame.SelectedFovs.Count > 0;
        }

        private void HandleSelectionChanged(object sneder, EventArgs e)
        {
            updateButtons();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            wizardControls.Close(true);
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // The page does not close or advance itself; the caller's continuation decides what
            // happens next.
            continueAction(wizardControls);
        }

        private void btnLoadMoreImages_Click(object sender, RoutedEventArgs e)
        {
            WizardBeacon.WrapInFrozenState(() =>
                                               {
                                                   // If the open dialog is not confirmed, nothing is
                                                   // loaded and the frame is left unchanged.
                                                   if (!CommonFileDialog.OpenFiles()) return;
                                                   var newModels =
                                                       ObjectManager.Instance.Load(CommonFileDialog.OpenFileNames, ObjectManager.Instance.ErrorPolicy, false, null);
                                                   var fovCollection = new List<Field>();
                                                   // Only loaded objects that are FieldLists
                                                   // contribute, and other types are skipped. The
                                                   // fields from all of them are merged; two files of 3
                                                   // fields each give one new list of 6.
                                                   for (int i = 0; i < newModels.Length; i++)
                                                   {
                                                       if (newModels[i] is FieldList)
                                                       {
                                                           var list = (newModels[i] as FieldList);
                                                           foreach (var fov in list.Fields)
                                                           {
                                                               fovCollection.Add(fov);
                                                           }
                                                       }
                                                   }
                                                   // The merged list is added even when no FieldList
                                                   // was loaded, which adds an empty list.
                                                   wizardControls.DockedFrame.FList.Add(new FieldList(fovCollection));
                                                   // After the list is added, the frame is
                                                   // reinitialised and zoomed to fit all fields.
                                                   wizardControls.DockedFrame.Reinit();
                                                   wizardControls.DockedFrame.ZoomToAll();
                                               });
        }
    }
}
