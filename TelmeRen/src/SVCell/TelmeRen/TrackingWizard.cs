/*
 * Drives the tracking-procedure wizard on top of BaseWizardControl. The constructor registers
 * load, leave and header delegates keyed by page number, and the base class moves between steps by
 * calling GetNextPage and GetPreviousPage. Routing is decided at run time from the shared
 * TrackingModel (tracking type, whether measurements are wanted) and from WizardBeacon flags for
 * unrestricted settings, developer mode and the CellQuant config. Parameter and selection pages
 * are views the model supplies for each page: they are added to CurrentPage on load and removed on
 * leave. When the wizard is built from an existing recipe, InitWithRecipe replaces the model and
 * infers the tracking type from the active sub-recipe.
 */
namespace SVCell.TelmeRen
{
    using ValbeVio.MainGUI;
    using SVCell.TelmeRen.Models;
    using SVCell.TelmeRen.WizardPages;
    using ValbeVio.Presentation;
    using ValbeVio.Presentation.ViewModels;
    using ValbeVio.SVTracking;
    using ValbeVio.SVTracking.MotilityTracking;
    using ValbeVio.SVTracking.MotilityTracking_Cell3D;
    using ValbeVio.SVTracking.Recipes;
    using DravoNia.Modeling.Documentation;
    using DravoNia.Recipe;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    // Documentation metadata for the wizard. The page order it describes is decided at run time by
    // NextPage and PreviousPage, which also have plug-in and 3D fluorescent branches.
    [Documentation("Tracking Wizard",
        Category = "Wizards",
        Summary = "This is a wizard to be used for the creation and modification of tracking procedures\n\nThe user is able to:\n\n" +
        "1) Step through multiple sets of relevant options\n\n" +
        "2) Select options\n\n" +
        "3) Select measurements",
        Actions = "Move forwards through workflow\n\n" +
        "Move backwards through workflow\n\n" +
        "Save modifications to tracking procedure\n\n" +
        "Revert modifications of tracking procedure",
        Misc = "==Welcome page==\r\n\r\nThis is the welcoming page for the tracking wizard. At this point the user " +
        "has no options but to continue onwards or cancel their tracking journey. Clicking next will take the user to the [[#Select tracking type page|Select tracking type page]]. " +
        "The user cannot click back.\r\n\r\n[[File:PageWelcome.PNG]]\r\n\r\n\r\n==Select tracking type page==\r\n\r\nThis is where the user is presented " +
            "with a branching point in the procedure creation. They can select either motility or soft tracking, which will influence the pages to come. " +
            "Clicking next will take the user to the [[#Soft tracking parameters page|Soft tracking parameters page]] if the soft tracking radio button is selected, " +
            "and the [[#Motility tracking parameters page|Motility tracking parameters page]] otherwise. " +
            "Clicking back will take the user to the [[#Welcome page|Welcome page]].\r\n\r\n[[File:SelectType.PNG]]\r\n\r\n\r\n==Soft tracking parameters page" +
            "==\r\n\r\nOn this page, which is only visible if the user selected soft tracking, the user is allowed to modify parameters of the soft tracking " +
            "procedure. Clicking next will take the user to the [[#Soft tracking measurements page|Soft tracking measurements page]]. Clicking back will take the user to " +
            "the [[#Select tracking type page|Select tracking type page]].\r\n\r\n[[File:SoftSel.PNG]]\r\n\r\n\r\n==Soft tracking measurements page==\r" +
            "\n\r\nOn this page, which is only visible if the user selected soft tracking, the user is allowed to select which measurements they wish the procedure to take. " +
            "Clicking next will take the user to the [[#Procedure options page|Procedure options page]]. Clicking back will take the user to " +
            "the [[#Soft tracking parameters page|Soft tracking parameters page]].\r\n\r\n[[File:SoftMeas.PNG]]\r\n\r\n\r\n==Motility tracking parameters page==\r\n\r\nOn" +
            " this page, which is only visible if the user selected motility tracking, the user is allowed to modify parameters of the tracking procedure. " +
            "Clicking next will take the user to the [[#Motility tracking measurements page|Motility tracking measurements page]]. Clicking back will take the user to " +
            "the [[#Select tracking type page|Select tracking type page]].\r\n\r\n[[File:MotilSel.PNG]]\r\n\r\n\r\n==Motility tracking measurements page==\r\n\r" +
            "\nOn this page, which is only visible if the user selected motility tracking, the user is allowed to select which measurements they wish the procedure " +
            "to take. Clicking next will take the user to the [[#Procedure options page|Procedure options page]]. Clicking back will take the user to " +
            "the [[#Motility tracking parameters page|Motility tracking parameters page]].\r\n\r\n[[File:MotilMeas.PNG]]\r\n\r\n\r\n==Procedure options page==" +
            "\r\n\r\nThis page allows the user to edit any options pertaining to the handling of the recipe itself. Options contained on this page will not effect" +
            " the procedure execution. Clicking next will take the user to the [[#Finish page|Finish page]]. Clicking back will take the user to the " +
            "[[#Soft tracking measurements page|Soft tracking measurements page]] or the [[#Motility tracking measurements page|Motility tracking measurements page]]" +
            ", depending on which radio button was selected at the [[#Select tracking type page|Select tracking type page]].\r\n\r\n[[File:RecipeOptions.PNG]]\r\n" +
            "\r\n\r\n==Finish page==\r\n\r\nOnce the user has finished their progress through the tracking wizard, this final page informs them that they have " +
            "completed all possible steps and can either finish or return to previous steps. The user cannot click next. Clicking back will take the user to the " +
            "[[#Procedure options page|Procedure options page]].\r\n\r\n[[File:PageFinish.PNG]]\r\n")]
    public class TrackingWizard : BaseWizardControl
    {
        #region Private Members

        // Pending bool, float and int parameter values, each keyed by its tracking-recipe
        // parameter enum. ResetChanges replaces all three with empty maps.
        private Dictionary<TrackingRecipeBoolParameters, bool> boolChanges;
        private Dictionary<TrackingRecipeFloatParameters, float> floatChanges;
        private Dictionary<TrackingRecipeIntParameters, int> intChanges;

        // The base class's current step read back as a TrackingPage. The load and leave delegates
        // pass it to the model to get the matching view.
        private TrackingPage CurrentTrackingPage
        {
            get
            {
                return (TrackingPage)CurrentPageStep;
            }
        }

        // Forward routing for the base class. With restricted settings, Welcome skips ChooseType
        // and goes straight to MotilitySelections. On a selections page, the options page is shown
        // only when measurements are wanted and the config is not CellQuant; otherwise the step
        // jumps to whatever follows the options page. Example: MotilitySelections with
        // ShouldDoMeasurements true outside CellQuant gives MotilityOptions, which then leads to
        // RecipeOptions for a developer or to Finish otherwise.
        private TrackingPage NextPage
        {
            get
            {
                switch ((TrackingPage)CurrentPageStep)
                {
                    case TrackingPage.Welcome:
                        {
                            if (WizardBeacon.UnrestrictedSettings)
                            {
                                return TrackingPage.ChooseType;
                            }
                            else
                            {
                                return TrackingPage.MotilitySelections;
                            }
                        }
                    // This is the only branch point in the forward flow: the tracking type picked
                    // on this page selects which selections page comes next.
                    case TrackingPage.ChooseType:
                        {
                            if (Model.TrackType == TrackingType.MotilityTracking)
                            {
                                return TrackingPage.MotilitySelections;
                            }
                            if (Model.TrackType == TrackingType.MotilityTracking_3DFluorescent)
                            {
                                return TrackingPage.Motility3DFluorescentSelections;
                            }
                            else if (Model.TrackType == TrackingType.Plugin)
                            {
                                return TrackingPage.PluginSelections;
                            }
                            else
                            {
                                // Every other tracking type, soft tracking included, ends up here.
                                return TrackingPage.SoftTrackingSelections;
                            }
                        }
                    case TrackingPage.SoftTrackingOptions:
                        {
                            return GetPageAfterSoftTrackingOptions();
                        }
                    case TrackingPage.SoftTrackingSelections:
                        {
                            if (WizardBeacon.IsCellQuantConfig() || !Model.ShouldDoMeasurements)
                            {
                                return GetPageAfterSoftTrackingOptions();
                            }
                            return TrackingPage.SoftTrackingOptions;
                        }
                    case TrackingPage.MotilityOptions:
                        {
                            return GetPageAfterMotilityOptions();
                        }
                    case TrackingPage.MotilitySelections:
                        {
                            if (WizardBeacon.IsCellQuantConfig() || !Model.ShouldDoMeasurements)
                            {
                                return GetPageAfterMotilityOptions();
                            }
                            return TrackingPage.MotilityOptions;
                        }
                    case TrackingPage.RecipeOptions:
                        {
                            return TrackingPage.Finish;
                        }
                    case TrackingPage.Motility3DFluorescentOptions:
                        {
                            return GetPageAfterMotility3DFluorescentOptions();
                        }
                    // The 3D fluorescent branch uses the same skip rule as the motility and soft
                    // tracking selections pages.
                    case TrackingPage.Motility3DFluorescentSelections:
                        {
                            if (WizardBeacon.IsCellQuantConfig() || !Model.ShouldDoMeasurements)
                            {
                                return GetPageAfterMotility3DFluorescentOptions();
                            }
                            return TrackingPage.Motility3DFluorescentOptions;
                        }
                    // Plug-in options follow the motility rule: RecipeOptions for a developer
                    // outside CellQuant, otherwise Finish.
                    case TrackingPage.PluginOptions:
                        {
                            return GetPageAfterMotilityOptions();
                        }
                    // Plug-in selections go straight to Finish, whatever the measurement or
                    // developer flags are.
                    case TrackingPage.PluginSelections:
                        {
                            return TrackingPage.Finish;
                        }
                    // Finish and any step without its own case map to Finish, so asking for the
                    // next page from the last page stays on Finish.
                    default:
                        {
                            return TrackingPage.Finish;
                        }
                }
            }
        }

        // The three GetPageAfter helpers share one rule: only a developer outside the CellQuant
        // config sees RecipeOptions before Finish.
        private static TrackingPage GetPageAfterMotilityOptions()
        {
            if (WizardBeacon.IsDeveloper && !WizardBeacon.IsCellQuantConfig())
            {
                return TrackingPage.RecipeOptions;
            }
            else
            {
                return TrackingPage.Finish;
            }
        }

        private static TrackingPage GetPageAfterMotility3DFluorescentOptions()
        {
            if (WizardBeacon.IsDeveloper && !WizardBeacon.IsCellQuantConfig())
            {
                return TrackingPage.RecipeOptions;
            }
            else
            {
                return TrackingPage.Finish;
            }
        }

        private static TrackingPage GetPageAfterSoftTrackingOptions()
        {
            if (WizardBeacon.IsDeveloper && !WizardBeacon.IsCellQuantConfig())
            {
                return TrackingPage.RecipeOptions;
            }
            else
            {
                return TrackingPage.Finish;
            }
        }

        // Backward routing, the mirror of NextPage. Welcome maps to itself. The motility and 3D
        // fluorescent selections pages go back to ChooseType only with unrestricted settings,
        // because otherwise ChooseType was skipped on the way forward. Steps without a case, the
        // plug-in pages among them, go back to Welcome.
        private TrackingPage PreviousPage
        {
            get
            {
                switch ((TrackingPage)CurrentPageStep)
                {
                    case TrackingPage.Welcome:
                        {
                            return TrackingPage.Welcome;
                        }
                    case TrackingPage.ChooseType:
                        {
                            return TrackingPage.Welcome;
                        }
                    case TrackingPage.SoftTrackingOptions:
                        {
                            return TrackingPage.SoftTrackingSelections;
                        }
                    case TrackingPage.SoftTrackingSelections:
                        {
                            return TrackingPage.ChooseType;
                        }
                    case TrackingPage.MotilityOptions:
                        {
                            return TrackingPage.MotilitySelections;
                        }
                    case TrackingPage.MotilitySelections:
                        {
                            if (WizardBeacon.UnrestrictedSettings)
                            {
                                return TrackingPage.ChooseType;
                            }
                            else
                            {
                                return TrackingPage.Welcome;
                            }
                        }
                    // RecipeOptions goes back to the options or selections page of the chosen
                    // branch, worked out again from the model rather than remembered.
                    case TrackingPage.RecipeOptions:
                        {
                            return GetPreviousPageFromRecipeOptions();
                        }
                    // From Finish, the wizard steps back to RecipeOptions only under the same
                    // condition that made NextPage show it; otherwise it returns to the last page
                    // of the chosen branch.
                    case TrackingPage.Finish:
                        {
                            if (WizardBeacon.IsDeveloper && !WizardBeacon.IsCellQuantConfig())
                            {
                                return TrackingPage.RecipeOptions;
                            }
                            else
                            {
                                return GetPreviousPageFromRecipeOptions();
                            }
                        }
                    case TrackingPage.Motility3DFluorescentOptions:
                        {
                            return TrackingPage.Motility3DFluorescentSelections;
                        }
                    case TrackingPage.Motility3DFluorescentSelections:
                        {
                            if (WizardBeacon.UnrestrictedSettings)
                            {
                                return TrackingPage.ChooseType;
                            }
                            else
                            {
                                return TrackingPage.Welcome;
                            }
                        }
                    default:
                        {
                            return TrackingPage.Welcome;
                        }
                }
            }
        }

        // Rebuilds the page that came before RecipeOptions or Finish from the same flags NextPage
        // uses: the options page if measurements are wanted outside CellQuant, else the selections
        // page. Example: soft tracking with ShouldDoMeasurements false gives
        // SoftTrackingSelections.
        TrackingPage GetPreviousPageFromRecipeOptions()
        {
            if (Model.TrackType == TrackingType.MotilityTracking)
            {
                return (Model.ShouldDoMeasurements && !WizardBeacon.IsCellQuantConfig()) ? TrackingPage.MotilityOptions : TrackingPage.MotilitySelections;
            }
            if (Model.TrackType == TrackingType.MotilityTracking_3DFluorescent)
            {
                return (Model.ShouldDoMeasurements && !WizardBeacon.IsCellQuantConfig()) ? TrackingPage.Motility3DFluorescentOptions : TrackingPage.Motility3DFluorescentSelections;
            }
            if (Model.TrackType == TrackingType.Plugin)
            {
                return (Model.ShouldDoMeasurements && !WizardBeacon.IsCellQuantConfig()) ? TrackingPage.PluginOptions : TrackingPage.PluginSelections;
            }
            else
            {
                return (Model.ShouldDoMeasurements && !WizardBeacon.IsCellQuantConfig()) ? TrackingPage.SoftTrackingOptions : TrackingPage.SoftTrackingSelections;
            }

        }

        // Shared state for every page delegate. The delegates read this property only when they
        // run, so a model replaced by InitWithRecipe is seen by all of them without registering
        // them again.
        protected TrackingModel Model { get; set; }

        // Tells the base class which kind of wizard this is.
        protected override WizardType WizType
        {
            get
            {
                return WizardType.Tracking;
            }
        }
        #endregion

        #region Private methods

        #region Initializers

        // Only Welcome gets a header. Its delegate adds a new label panel to HeaderPanel each time
        // it runs.
        private void PrepareInitialHeaderMethods()
        {
            PageHeaderMethods.Add((int)TrackingPage.Welcome, () =>
            {
                var headerPanel = new Panel();
                headerPanel.Controls.Add(new Label()
                {
                    Text = "Welcome to the Tracking Wizard",
                    Anchor = AnchorStyles.Bottom,
                    Dock = System.Windows.Forms.DockStyle.Fill
                });
                HeaderPanel.Controls.Add(headerPanel);
            });
        }

        void PrepareInitialLeaveMethods()
        {
            // Removes the view for CurrentTrackingPage, so it removes the right view only while
            // CurrentPageStep still names the page being left.
            LeavePageMethod leave = () => CurrentPage.Controls.Remove(Model.GetView(CurrentTrackingPage));

            // Every page backed by a model view gets the same leave delegate.
            PageLeaveMethods.Add((int)TrackingPage.MotilityOptions, () => leave());
            PageLeaveMethods.Add((int)TrackingPage.MotilitySelections, () => leave());

            PageLeaveMethods.Add((int)TrackingPage.PluginOptions, () => leave());
            PageLeaveMethods.Add((int)TrackingPage.PluginSelections, () => leave());

            PageLeaveMethods.Add((int)TrackingPage.Motility3DFluorescentOptions, () => leave());
            PageLeaveMethods.Add((int)TrackingPage.Motility3DFluorescentSelections, () => leave());

            PageLeaveMethods.Add((int)TrackingPage.SoftTrackingOptions, () => leave());
            PageLeaveMethods.Add((int)TrackingPage.SoftTrackingSelections, () => leave());

            // With restricted settings ChooseType is never shown, so leaving Welcome fixes the
            // type to motility tracking. This matches the MotilitySelections page that NextPage
            // picks in that case.
            if (!WizardBeacon.UnrestrictedSettings)
            {
                PageLeaveMethods.Add((int)TrackingPage.Welcome, () =>
                {
                    Model.TrackType = TrackingType.MotilityTracking;
                });
            }
        }

        private void PrepareInitialLoadMethods()
        {
            PageLoadMethods.Add((int)TrackingPage.Welcome, () =>
            {
                var welcomePanel = new Panel();
                welcomePanel.Controls.Add(new Label()
                {
                    Text = "Welcome to the Tracking Wizard",
                    Anchor = AnchorStyles.Bottom,
                    Dock = System.Windows.Forms.DockStyle.Fill
                });
                CurrentPage.Controls.Add(welcomePanel);
            });
            // ChooseType builds three radio buttons in one TableLayoutPanel, which WinForms treats
            // as one mutually exclusive group. Each button starts checked if it matches
            // Model.TrackType.
            PageLoadMethods.Add((int)TrackingPage.ChooseType, () =>
            {
                TableLayoutPanel vertPanel = new TableLayoutPanel()
                {
                    Dock = System.Windows.Forms.DockStyle.Fill,
                    ColumnCount = 1
                };
                vertPanel.Controls.Add(new Label() { Text = "Select a tracking type", AutoSize = true });

                var btnSoftTracking = new RadioButton()
                {
                    Text = "Soft Tracking",
                    Checked = Model.TrackType == TrackingType.SoftTracking
                };

                // Makes the soft tracking button 100 pixels wider than its default width.
                btnSoftTracking.Size = new Size(btnSoftTracking.Width + 100, btnSoftTracking.Height);
                btnSoftTracking.CheckedChanged += new EventHandler(btnSoftTracking_CheckedChanged);
                vertPanel.Controls.Add(btnSoftTracking);

                var btnMotility = new RadioButton()
                {
                    Text = "Motility",
                    Checked = Model.TrackType == TrackingType.MotilityTracking
                };

                // Each handler writes only when its button becomes checked. Unchecking the
                // previous button also raises CheckedChanged and must not overwrite the new
                // choice.
                btnMotility.CheckedChanged += new EventHandler((s, e) =>
                {
                    if (btnMotility.Checked)
                    {
                        Model.TrackType = TrackingType.MotilityTracking;
                    }
                });
                vertPanel.Controls.Add(btnMotility);

                var btnPlugin = new RadioButton()
                {
                    Text = "Plug-in",
                    Checked = Model.TrackType == TrackingType.Plugin
                };

                btnPlugin.CheckedChanged += new EventHandler((s, e) =>
                {
                    if (btnPlugin.Checked)
                    {
                        Model.TrackType = TrackingType.Plugin;
                    }
                });
                vertPanel.Controls.Add(btnPlugin);

                CurrentPage.Controls.Add(vertPanel);
            });
            // The motility options view is sized to the page before it is added.
            PageLoadMethods.Add((int)TrackingPage.MotilityOptions, () =>
            {
                var control = Model.GetView(CurrentTrackingPage);
                control.Size = CurrentPage.Size;
                CurrentPage.Controls.Add(Model.GetView(CurrentTrackingPage));
            });
            // The other model-backed pages add the view the model returns for the current page,
            // without resizing it.
            PageLoadMethods.Add((int)TrackingPage.SoftTrackingOptions, () => CurrentPage.Controls.Add(Model.GetView(CurrentTrackingPage)));
            PageLoadMethods.Add((int)TrackingPage.MotilitySelections, () => CurrentPage.Controls.Add(Model.GetView(CurrentTrackingPage)));
            PageLoadMethods.Add((int)TrackingPage.Motility3DFluorescentOptions, () => CurrentPage.Controls.Add(Model.GetView(CurrentTrackingPage)));
            PageLoadMethods.Add((int)TrackingPage.SoftTrackingSelections, () => CurrentPage.Controls.Add(Model.GetView(CurrentTrackingPage)));
            PageLoadMethods.Add((int)TrackingPage.Motility3DFluorescentSelections, () => CurrentPage.Controls.Add(Model.GetView(CurrentTrackingPage)));
            PageLoadMethods.Add((int)TrackingPage.PluginOptions, () => CurrentPage.Controls.Add(Model.GetView(CurrentTrackingPage)));
            PageLoadMethods.Add((int)TrackingPage.PluginSelections, () => CurrentPage.Controls.Add(Model.GetView(CurrentTrackingPage)));

            PageLoadMethods.Add((int)TrackingPage.RecipeOptions, () =>
            {
                TableLayoutPanel vertPanel = new TableLayoutPanel()
                {
                    Dock = System.Windows.Forms.DockStyle.Fill
                };

                vertPanel.Controls.Add(new Label() { Text = "Select recipe options", AutoSize = true });

                CheckBox chkCanDisableRecipe = new CheckBox();
                chkCanDisableRecipe.Text = "Allow end user to disable this procedure.";
                chkCanDisableRecipe.AutoSize = true;
                chkCanDisableRecipe.Checked = Model.CanBeDisabledByUser;
                // Each toggle writes CanBeDisabledByUser straight back to the model.
                chkCanDisableRecipe.CheckedChanged += (s, e) =>
                {
                    Model.CanBeDisabledByUser = chkCanDisableRecipe.Checked;
                };

                // Placed in column 0, row 1, below the heading label.
                vertPanel.Controls.Add(chkCanDisableRecipe, 0, 1);

                CurrentPage.Controls.Add(vertPanel);
            });
            // The Finish page only shows a completion label.
            PageLoadMethods.Add((int)TrackingPage.Finish, () =>
            {
                var outerPanel = new Panel()
                {
                    Dock = System.Windows.Forms.DockStyle.Fill
                };

                Label lbl = new Label()
                {
                    Text = string.Format("Congratulations, you have successfully created a Tracking Procedure."),
                    Dock = System.Windows.Forms.DockStyle.Fill
                };

                outerPanel.Controls.Add(lbl);

                CurrentPage.Controls.Add(outerPanel);
            });
        }

        // Casts sender, so it must be wired only to a RadioButton. It sets soft tracking only when
        // that button becomes checked.
        void btnSoftTracking_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton ck = (RadioButton)sender;
            if (ck.Checked)
            {
                Model.TrackType = TrackingType.SoftTracking;
            }
        }

        void btnMotility_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton ck = (RadioButton)sender;
            if (ck.Checked)
            {
                Model.TrackType = TrackingType.MotilityTracking;
            }
        }

        // Sets the 3D fluorescent type only when the sending radio button becomes checked.
        void btnMotilityTracking_3DFluorescent_CheckChanged(object sender, EventArgs e)
        {
            RadioButton ck = (RadioButton)sender;
            if (ck.Checked)
            {
                Model.TrackType = TrackingType.MotilityTracking_3DFluorescent;
            }
        }

        void PrepareSaveMethods()
        {

        }
        #endregion

        // Replaces the three pending-change maps with new empty ones. The constructor calls it
        // last.
        private void ResetChanges()
        {
            boolChanges = new Dictionary<TrackingRecipeBoolParameters, bool>();
            floatChanges = new Dictionary<TrackingRecipeFloatParameters, float>();
            intChanges = new Dictionary<TrackingRecipeIntParameters, int>();
        }
        #endregion

        #region Outwards communication

        /// <summary>
        /// Get the wizard parameters
        /// </summary>
        /// <returns>Wizard parameters</returns>
        protected override WizardModel GetModel()
        {
            return Model;
        }

        /// <summary>
        /// Get the type of navigation bar that the page will expose
        /// </summary>
        /// <param name="pageStep">Step of current page</param>
        /// <returns>Current page's NavBarType</returns>
        protected override NavBarType GetPageNavType(int pageStep)
        {
            // Chooses the bar from CurrentPageStep: Welcome gets the first-page bar, Finish the
            // last-page bar, and every other page the default bar.
            switch ((TrackingPage)CurrentPageStep)
            {
                case TrackingPage.Welcome:
                    return NavBarType.FirstPage;
                case TrackingPage.Finish:
                    return NavBarType.LastPage;
                default:
                    return NavBarType.Default;
            }
        }

        /// <summary>
        /// Revert the actions done to models done in this wizard
        /// </summary>
        protected override void RevertActions()
        {
            // Undoing the wizard's changes is left entirely to the model.
            Model.RevertWizard();
        }

        /// <summary>
        /// Gets the HTML file of the correct wizard page help
        /// </summary>
        /// <param name="page">The selected wizard page</param>
        /// <returns>The HTML file of the wizard page help</returns>
        protected override string GetHelpFileLocation(int page)
        {
            // Maps each page to a help file. RecipeOptions and the plug-in pages have no case and
            // fall through to the welcome help file.
            switch ((TrackingPage)page)
            {
                case TrackingPage.MotilitySelections:
                    return "configureamotilityrecipe.html";
                case TrackingPage.MotilityOptions:
                    return "define_motility_measurements.html";
                case TrackingPage.ChooseType:
                case TrackingPage.SoftTrackingOptions:
                case TrackingPage.SoftTrackingSelections:
                case TrackingPage.Finish:
                case TrackingPage.Motility3DFluorescentOptions:
                case TrackingPage.Motility3DFluorescentSelections:
                    return "trackmeasurements.html";
                case TrackingPage.Welcome:
                default:
                    return "teachatrackingrecipe.html";
            }
        }

        /// <summary>
        /// Get the next page number
        /// </summary>
        /// <returns>Next page number</returns>
        protected override int GetNextPage()
        {
            // The base class works with page numbers, so the enum value is cast to int.
            return (int)NextPage;
        }

        /// <summary>
        /// Get the previous page number
        /// </summary>
        /// <returns>Previous page number</returns>
        protected override int GetPreviousPage()
        {
            return (int)PreviousPage;
        }

        protected override void ClosingOperation()
        {
            // Closing the wizard disposes this control.
            Dispose();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Constructor of the TrackingWizard
        /// </summary>
        /// <param name="viewMode">Controls whether the edit is made in Teaching/Debug/Production mode</param>
        public TrackingWizard(WizardMode viewMode = WizardMode.TeachingMode)
        {
            // The model is built first, then the leave, load and header delegate tables, then the
            // step is set to 0 and the change maps are emptied.
            Model = new TrackingModel(viewMode);
            PrepareInitialLeaveMethods();
            PrepareInitialLoadMethods();
            PrepareInitialHeaderMethods();
            PrepareSaveMethods();
            CurrentPageStep = 0;
            ResetChanges();
        }

        // Chains to the mode constructor, which builds a default model that InitWithRecipe then
        // replaces.
        public TrackingWizard(IRecipe recipeList) : this(WizardMode.TeachingMode)
        {
            InitWithRecipe(recipeList, WizardMode.TeachingMode);
        }

        public TrackingWizard(IRecipe recipeList, bool removeWhenDisposed, WizardMode viewMode)
            : this(viewMode)
        {
            InitWithRecipe(recipeList, viewMode);
            // Set after InitWithRecipe because that call replaces Model; a value set earlier would
            // be lost with the discarded model.
            Model.RemoveWhenCancelled = removeWhenDisposed;
        }

        // Public, so a caller can also load a recipe into a wizard that already exists. It resets
        // the base wizard and replaces Model.
        public void InitWithRecipe(IRecipe recipeList, WizardMode viewMode = WizardMode.TeachingMode)
        {
            Initialize();
            // A recipe that is not a TrackingRecipe is passed on as null, the type checks below
            // are skipped, and TrackType stays as the new model set it.
            Model = new TrackingModel(viewMode, recipeList as TrackingRecipe);
            var trackingRecipeList = recipeList as TrackingRecipe;
            // Each link of the active channel and sub-recipe chain is checked for null before the
            // tracking sub-recipe's type is tested.
            if (trackingRecipeList != null
                && trackingRecipeList.ActiveChannelRecipe != null
                && trackingRecipeList.ActiveChannelRecipe.SubRecipes != null
                && trackingRecipeList.ActiveChannelRecipe.SubRecipes[trackingRecipeList.ActiveChannelRecipe.ActiveSubRecipeIndex] != null)
            {
                // The tracking type follows the class of the active sub-recipe's TrackingRecipe:
                // plug-in, motility, 3D fluorescent motility, or soft tracking for anything else.
                if (trackingRecipeList.ActiveChannelRecipe.SubRecipes[trackingRecipeList.ActiveChannelRecipe.ActiveSubRecipeIndex].TrackingRecipe is PluginTrackingSubRecipe)
                {
                    Model.TrackType = TrackingType.Plugin;
                }
                else if (trackingRecipeList.ActiveChannelRecipe.SubRecipes[trackingRecipeList.ActiveChannelRecipe.ActiveSubRecipeIndex].TrackingRecipe is MotilityTrackingSubRecipe)
                {
                    Model.TrackType = TrackingType.MotilityTracking;
                }
                else if (trackingRecipeList.ActiveChannelRecipe.SubRecipes[trackingRecipeList.ActiveChannelRecipe.ActiveSubRecipeIndex].TrackingRecipe is MotilityTracking_Cell3D_SubRecipe)
                {
                    Model.TrackType = TrackingType.MotilityTracking_3DFluorescent;
                }
                else
                {
                    Model.TrackType = TrackingType.SoftTracking;
                }
            }
        }
        #endregion
    }
}
