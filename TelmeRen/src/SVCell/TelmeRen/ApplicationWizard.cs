using System;
using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Recipe;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// The application wizard panel (written from its callers in TelmeRen): the recipe list being
    /// applied and the images it works on, held in an ApplicationWizardModel; Finish (only with a
    /// list) applies the list to the images and Cancel only closes; closing releases the model and the panel.
    /// </summary>
    public class ApplicationWizard : TelmeRenUserControl
    {
        private readonly ApplicationWizardModel model = new ApplicationWizardModel();

        public ApplicationWizard(IRecipeCollection list, MainForm form, FieldList inputImages)
        {
            model.MainList = list as RecipeList;
            if (inputImages != null)
            {
                model.InputImages = inputImages;
            }

            activeViewer = new FieldViewer() { Dock = DockStyle.Fill };
            activeViewer.FList = model.InputImages;
            WizardNavPanel nav = new WizardNavPanel() { Dock = DockStyle.Bottom, Height = 32 };
            nav.BackButton.Visible = nav.NextButton.Visible = nav.HelpButton.Visible = false;
            nav.FinishButton.Enabled = model.MainList != null;
            nav.FinishButton.Click += (s, e) =>
            {
                // The list goes to the shown images the way the Apply command sends recipes.
                ValbeVio.SVInterface.SVInterface.Instance.ApplyRecipes(new IRecipe[] { model.MainList }, model.InputImages.Fields.ToArray(), ApplicationStateModel.RecipeApplyRange);
                OnFinishClick(e);
                CloseWizard();
            };
            nav.CancelButton.Click += (s, e) => { OnCancelClick(e); CloseWizard(); };
            Controls.Add(activeViewer);
            Controls.Add(new Label() { Dock = DockStyle.Top, Text = list == null ? "" : list.Name });
            Controls.Add(nav);
        }

        public override FieldViewer Viewer
        {
            get { return activeViewer; }
        }

        public override WizardMode Mode
        {
            get { return WizardMode.ApplicationWizardUpdate; }
        }

        protected override void ClosingOperation()
        {
            model.Dispose();
            Dispose();
        }
    }
}
