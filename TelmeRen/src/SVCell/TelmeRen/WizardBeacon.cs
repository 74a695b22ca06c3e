/*
 * Gives wizard code a static access point to application-wide objects: singletons such as the main
 * form, object manager, toolbar manager, partition and wizard instances, plus product
 * configuration, icons and settings flags. It also holds shared frame and wizard helpers. These
 * show a recipe frame in place of a parent form and back, dock WinForms or WPF wizard windows over
 * the main form, freeze the main form around batches of UI changes, pause a playing movie, build
 * blank wizard pages, set viewer intensity mappings and toggle a page's cancel, next and finish
 * buttons. Many helpers branch on the CellQuant configuration, which skips freezing and MDI
 * parenting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

using ValbeVio.MainGUI.Controls; 
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVRecognition.PostProcessing;
using SVCell.TelmeRen;
using SVCell.TelmeRen.Controls;
using SVCell.TelmeRen.PartitionWizard;
using DravoNia.Imaging;
using DravoNia.Modeling;
using Action = System.Action;
using DravoNia.Utility;

namespace SVCell.TelmeRen
{
    public static class WizardBeacon
    {
        public const string PROCESSING_MESSAGE = "Processing...";

        private static readonly LogMessenger MSG = new LogMessenger("WizardBeacon");

        public delegate void voidDel();

        #region Settings Flag
        /// <summary>
        /// Mirrors the main settings' support-license flag; it has no setter here.
        /// </summary>
        public static bool UnrestrictedSettings
        {
            get { return ValbeVio.MainGUI.Settings.IsSupportLicensed; }
        }

        public static bool IsDeveloper
        {
            get { return ValbeVio.MainGUI.Settings.IsDeveloper; }
        }

        /// <summary>
        /// Reads false when there is no main form or no menu bar; in those cases the setter does
        /// nothing.
        /// </summary>
        [Obsolete("Use MainMenu view model property instead.")]
        public static bool IsMainMenuBarVisible
        {
            get
            {
                var mainForm = GetMainForm();
                return mainForm != null && mainForm.MainMenuBar != null && mainForm.MainMenuBar.Visible;
            }

            set
            {
                var mainForm = GetMainForm();
                if (mainForm != null && mainForm.MainMenuBar != null)
                    mainForm.MainMenuBar.Visible = value;
            }
        }

        #endregion

        public static ObjectManager GetObjectManager()
        {
        	return ObjectManager.Instance;
        }
        
        public static ObjectTreeView GetRecipesTreeView()
        {
        	// Requires that the main form already exists, as do the other helpers that chain off
        	// GetMainForm().
        	return GetMainForm().SVCellObjectExplorer.RecipesTreeView;
        }

        public static ToolBarAndMenuManager GetToolbarMenuManager()
        {
            return ToolBarAndMenuManager.Instance;
        }

        /// <summary>
        /// Only the CellQuant configuration swaps the main form's icon for the frame icon; other
        /// configurations keep their icon.
        /// </summary>
        public static void SetFrameIconIfNeeded()
        {
            if (IsCellQuantConfig())
                GetMainForm().Icon = GetFrameIcon();
        }

        public static Icon GetFrameIcon()
        {
        	return GlobalInfo.FrameIcon;
        }

        public static Icon GetAppIcon()
        {
        	return GlobalInfo.AppIcon;
        }
        
        public static PartitionLearning GetPartitionInstance()
        {
        	return PartitionLearning.Instance;
        }
        
        public static TelmeRen GetWizardInstance()
        {
        	return TelmeRen.Instance;
        }
        
        public static MainForm GetMainForm()
        {
        	return MainForm.Instance;
        }
        
        public static RecognitionFrame GetActiveRecognitionFrame()
        {
            return GetMainForm().ActiveRecognitionFrame;
        }
        
        public static Form GetActiveMdiChild()
        {
            return GetMainForm().ActiveMdiChild;
        }

        public static ProductConfig GetProductConfig()
        {
            return GlobalInfo.ProductConfiguration;
        }

        public static bool IsCellQuantConfig()
        {
            return GlobalInfo.ProductConfiguration == ProductConfig.CellQuant;
        }

        public static Form[] GetMdiChildren()
        {
            return GetMainForm().MdiChildren;
        }

        /// <summary>
        /// Prevent screen from flashing repaint or redraw when switching frames
        /// </summary>
        public static void WrapInFrozenState(params Action[] actions)
        {
            // CellQuant never freezes. In other configurations the finally block unfreezes even
            // when an action throws, so the main form is not left frozen. Actions run in the order
            // given, and an empty list just freezes and unfreezes.
            bool isCellQuant = GlobalInfo.ProductConfiguration == ProductConfig.CellQuant;
            try
            {
                if (!isCellQuant)
                    FreezeScreen();
                foreach (var action in actions)
                    action();
            }
            finally
            {
                if (!isCellQuant)
                    UnFreezeScreen();
            }
        }

        #region Frame Helper Methods
        /// <summary>
        /// So the GUI is still showing in a nice format
        /// </summary>
        [Obsolete]
        public static void RemaximizeFrame(Form input)
        {
            GlobalOperations.RemaximizeFrame(input);
        }
        
        public static void ShowRecipeFrame(Form parentForm, RecognitionFrame recipeFrame)
        {
            var isCellQuant = GlobalInfo.ProductConfiguration == ProductConfig.CellQuant;

            // A maximized parent is first set to normal, then hidden once the frame has been
            // shown.
            if (parentForm.WindowState == FormWindowState.Maximized)
                parentForm.WindowState = FormWindowState.Normal;

            // Need to maximize child whenever inside parent form for best visibility.
            recipeFrame.WindowState = FormWindowState.Maximized;

            // Set this immediately so the toolstrips might update.
            MainForm.Instance.ActiveMdiChild = recipeFrame;

            // In CellQuant the frame stays a top-level window instead of becoming an MDI child.
            if (!isCellQuant)
                recipeFrame.MdiParent = MainForm.Instance; // Otherwise, wizard bar will be hidden.

            try
            {
                if (!isCellQuant)
                    FreezeScreen();

                recipeFrame.Show();

                // Uses the same test as isCellQuant; the executor menu is hidden only in that
                // configuration.
                if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                	recipeFrame.HideRecipeExecutorMenu();

                recipeFrame.FormBorderStyle = FormBorderStyle.Fixed3D;
                
                parentForm.Hide();
            }
            catch (Exception ex)
            {
                // A failure between showing the frame and hiding the parent is logged and not
                // rethrown; the finally block still unfreezes.
                LogMessenger.Default.Error("Could not embed recipe frame: {0}", ex.Message);
            }
            finally
            {
                if (!isCellQuant)
                    UnFreezeScreen();
            }
        }
        
        /// <summary>
        /// Reverses ShowRecipeFrame only in part: the frame is un-maximized but not hidden, and the
        /// parent is maximized and shown again.
        /// </summary>
        public static void HideRecipeFrame(Form parentForm, RecognitionFrame recipeFrame)
        {
            if (recipeFrame.WindowState == FormWindowState.Maximized)
                recipeFrame.WindowState = FormWindowState.Normal;

            parentForm.WindowState = FormWindowState.Maximized;
            parentForm.Show();
        }

        public static void FreezeScreen()
        {
            // Callers pair this with UnFreezeScreen in a finally block, as WrapInFrozenState and
            // ShowRecipeFrame do, so the flag is cleared after a failure.
            GetMainForm().Frozen = true;
        }

        public static void UnFreezeScreen()
        {
            GetMainForm().Frozen = false;
        }

        #endregion

        #region Wizard Helper Methods

        /// <summary>
        /// Docks a WinForms wizard. The data explorer splitter is collapsed and hidden. The wizard
        /// is then shown either as a separate maximized window with the app form hidden (CellQuant)
        /// or as an MDI child of the main form, and the main menu bar is hidden last. Layout stays
        /// suspended throughout and is resumed in finally.
        /// </summary>
        public static void DisplayAndDockWizard(TelmeRenForm wizardForm, MainForm mainForm)
        {
            try
            {
                mainForm.SuspendLayout();
            
                // Need to hide the grab window for now     
                mainForm.DataExplorerPanelSplitter.Expanded = false;
                mainForm.DataExplorerPanelSplitter.Expandable = false;
                mainForm.DataExplorerPanelSplitter.Visible = false;

				if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant) {
                    wizardForm.MdiParent = null;
                    MainForm.Instance.AppForm.Hide();
                    
                    // Not the most elegant solution but it works.
                    wizardForm.WindowState = FormWindowState.Normal;
                    wizardForm.Show();
                    wizardForm.WindowState = FormWindowState.Maximized;
				} else {
                    // Records whether the active child was maximized so the wizard can take its
                    // place maximized. For example, a maximized recipe frame makes the wizard open
                    // maximized; otherwise the wizard keeps its designer size.
                    var hasMaximized = false;
                    // Otherwise, when wizard loads, the maximized MdiChild will hide the bar.
                    if (MainForm.Instance.ActiveMdiChild != null && MainForm.Instance.ActiveMdiChild.WindowState == FormWindowState.Maximized)
                    {
                        MainForm.Instance.ActiveMdiChild.WindowState = FormWindowState.Normal;
                        hasMaximized = true;
                    }

                    wizardForm.MdiParent = MainForm.Instance; // Otherwise, wizard bar will be hidden.
                    wizardForm.Show();

                    // Not the most elegant solution but it works.
                    if (hasMaximized)
                    {
                        wizardForm.WindowState = FormWindowState.Maximized;
                    }
				}

                // Goes through the obsolete setter, which does nothing if the main form has no
                // menu bar.
                IsMainMenuBarVisible = false;
            }
            finally
            {
                mainForm.ResumeLayout();
            }
        }

        /// <summary>
        /// WPF variant: the whole main form is hidden. Outside CellQuant, the window's prior state
        /// is saved in OldWindowState and a maximized window is set to normal. The wizard is then
        /// shown at normal size and maximized after showing.
        /// </summary>
        public static void DisplayAndDockWizard(TelmeRenWpfForm wizardForm, MainForm mainForm)
        {
            try
            {
                mainForm.SuspendLayout();

                // The movie working canvas is on the main form.
                mainForm.Hide();
                
				if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant) {
                    MainForm.Instance.AppForm.Hide();
				} else {
	                wizardForm.OldWindowState = null;
                    // The cast yields null when the wizard is not a WPF Window, which leaves
                    // OldWindowState null.
                    var oldForm = wizardForm as System.Windows.Window;
                    if (oldForm != null)
                    {
                        wizardForm.OldWindowState = oldForm.WindowState;
                        if (oldForm.WindowState == System.Windows.WindowState.Maximized)
                            oldForm.WindowState = System.Windows.WindowState.Normal;
                    }
				}

                // Not the most elegant solution but it works.
                wizardForm.WindowState = System.Windows.WindowState.Normal;
                wizardForm.Show(); // Otherwise the MainCanvasBar will be hidden.
                wizardForm.WindowState = System.Windows.WindowState.Maximized;
            }
            finally
            {
                mainForm.ResumeLayout();
            }
        }
        
        public static void PauseMovie(FieldViewer activeViewer)
        {
            // A null viewer, a null guide or a guide that is not playing leaves everything
            // unchanged.
            if (activeViewer != null && activeViewer.Gallery.Guide != null && activeViewer.Gallery.Guide.IsPlaying)
            {
                activeViewer.Gallery.Guide.Pause();
            }
        }

        /// <summary>
        /// Builds a page with no next or previous page and with finish hidden, adds it to the
        /// container's controls and returns it; each call names its page "BlankPage".
        /// </summary>
        public static WizardControlPage getBlankPage(WizardContainer container, string description, string title)
        {
            WizardControlPage page = new WizardControlPage
                                         {
                                             BorderColor = Color.Black,
                                             BorderStyle = BorderStyle.None,
                                             Description = description,
                                             FinishEnabled = false,
                                             FinishVisible = false,
                                             FullPage = false,
                                             LayoutName = "Card1",
                                             Location = new Point(0, 0),
                                             Name = "BlankPage",
                                             NextPage = null,
                                             PreviousPage = null,
                                             Size = new Size(709, 426),
                                             TabIndex = 0, 
                                             Title = title
                                         };
            container.Controls.Add(page);
            return page;
        }

        public static string GetDefaultProcedureName(string procedurePrefix, Type procedureType)
        {
            return GlobalOperations.GetDefaultProcedureName(procedurePrefix, procedureType);
        }
        
        /// <summary>
        /// Set the mode of the viewer to have correctly mapped images
        /// </summary> 
        public static void SetViewerLUTSettings(FieldViewer viewer, bool autoAdjust)
        {
            // Builds one array of intensity maps per field and applies it with the final argument
            // false; null fields are skipped, and pixels are refreshed once after the loop.
            foreach (var field in viewer.FList.Fields) {
                if (field == null) continue;
                
                var intensityMaps = new List<IntensityMap>();

                // When the soft-matching tag is substituted, the field is shown through one tagged
                // image, so a single mapping is built. For example, a three-channel field then
                // gets one map instead of three.
                if (viewer.ImageSubstitutionTag == ValbeVio.SVRecognition.SoftMatching.SoftMatching.ModuleTag)
                {
                    var topHatImage = ValbeVio.SVRecognition.SoftMatching.SoftMatching.getTaggedImage(field, 0, 0, viewer.ImageSubstitutionTag, true);
                    intensityMaps.Insert(0, GlobalOperations.GetChannelMapping(topHatImage, autoAdjust));
                }
                // Otherwise, we will still be displaying the actual images of the field, so autoadjust here as per usual.
                else
                {
                    for (int i = 0; i < field.Channels.Count; i++)
                    {
                        // Insert at i on a list of length i is an append, so map i matches channel
                        // i.
                        intensityMaps.Insert(i, GlobalOperations.GetChannelMapping((DravoNia.Imaging.Image)field.Channels[i], autoAdjust));
                    }
                }

                viewer.Model.SetMappings(field, intensityMaps.ToArray(), false);
            }
            viewer.RefreshPixels();
        }
        
        public static void SetCancelAndNextButtonShown(WizardControlPage target, bool shouldShowCancelAndNext)
        {
            // Cancel and next follow the flag while finish takes its opposite: true shows cancel
            // and enables next, and false hides cancel and shows and enables finish. Next is only
            // disabled, never hidden.
            target.CancelEnabled = shouldShowCancelAndNext;
            target.CancelOverFinish = shouldShowCancelAndNext;
            target.CancelVisible = shouldShowCancelAndNext;
            target.NextEnabled = shouldShowCancelAndNext;
            target.FinishEnabled = !shouldShowCancelAndNext;
            target.FinishVisible = !shouldShowCancelAndNext;
        }

        #endregion
    }
}
