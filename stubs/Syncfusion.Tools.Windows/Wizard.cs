// Stands in for Syncfusion.Tools.Windows' wizard: a WinForms user control that shows one page at a time
// in its page container and moves between pages with its Back/Next buttons. Written from the callers.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools.Wizard
{
    /// <summary>
    /// Imitates the library's wizard control. Selecting a page hides the other pages, moves the
    /// selected page into the page container, and copies its button settings and title texts. Back
    /// and Next first raise BeforeBack or BeforeNext and the page's ValidatePage. They then follow
    /// PreviousPage or NextPage, or the page's neighbour in WizardPages.
    /// </summary>
    public delegate void WizardPageSelectEventHandler(object sender, WizardPageSelectEventArgs e);
}

namespace Syncfusion.Windows.Forms.Tools
{
    public class WizardPageSelectEventArgs : EventArgs
    {
        public WizardPageSelectEventArgs(WizardControlPage newPage, WizardControlPage oldPage) { NewPage = newPage; OldPage = oldPage; }
        public WizardControlPage NewPage { get; private set; }
        public WizardControlPage OldPage { get; private set; }
    }

    /// <summary>Layout helper of the replaced library; the buttons keep the places the designer gives them.</summary>
    public class GridBagLayout
    {
        public Control ContainerControl { get; set; }
    }

    /// <summary>The panel that holds the wizard pages.</summary>
    public class WizardContainer : Panel { }

    /// <summary>One page of a wizard, with the buttons it allows and where Back and Next lead.</summary>
    public class WizardControlPage : GradientPanel
    {
        public WizardControlPage() : this(null) { }

        public WizardControlPage(IContainer container)
        {
            if (container != null) container.Add(this);
            BackEnabled = BackVisible = NextEnabled = NextVisible = CancelEnabled = CancelVisible = HelpVisible = true;
            FinishEnabled = FinishVisible = true;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public bool BackEnabled { get; set; }
        public bool BackVisible { get; set; }
        public bool NextEnabled { get; set; }
        public bool NextVisible { get; set; }
        public bool CancelEnabled { get; set; }
        public bool CancelVisible { get; set; }
        public bool FinishEnabled { get; set; }
        public bool FinishVisible { get; set; }
        public bool HelpVisible { get; set; }
        public bool CancelOverFinish { get; set; }
        /// <summary>
        /// FullPage and LayoutName are only stored, so the page keeps its own size and the banner
        /// stays in place. In the library, a full page covers the banner area.
        /// </summary>
        public bool FullPage { get; set; }
        public string LayoutName { get; set; }
        public WizardControlPage NextPage { get; set; }
        public WizardControlPage PreviousPage { get; set; }

        public event EventHandler BackClick;
        public event EventHandler NextClick;
        public event EventHandler PageLoad;
        public event CancelEventHandler ValidatePage;

        internal bool OnValidatePage()
        {
            var e = new CancelEventArgs();
            if (ValidatePage != null) ValidatePage(this, e);
            return !e.Cancel;
        }

        internal void OnBackClick() { if (BackClick != null) BackClick(this, EventArgs.Empty); }
        internal void OnNextClick() { if (NextClick != null) NextClick(this, EventArgs.Empty); }
        internal void OnPageLoad() { if (PageLoad != null) PageLoad(this, EventArgs.Empty); }
    }

    public class WizardControl : UserControl, ISupportInitialize
    {
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
        private WizardControlPage[] pages = new WizardControlPage[0];
        private WizardControlPage selected;
        private WizardContainer container;

        public WizardControl()
        {
            BackButton = NewButton("<< Back", OnBackButton);
            NextButton = NewButton("Next >>", OnNextButton);
            CancelButton = NewButton("Cancel", (s, e) => Raise(Cancel));
            FinishButton = NewButton("Finish", (s, e) => Raise(Finish));
            HelpButton = NewButton("Help", (s, e) => Raise(Help));
            GridBagLayout = new GridBagLayout();
            BackButtonCausesValidation = true;
        }

        private ButtonAdv NewButton(string text, EventHandler click)
        {
            var b = new ButtonAdv { Text = text };
            b.Click += click;
            Controls.Add(b);
            return b;
        }

        public ButtonAdv BackButton { get; private set; }
        public ButtonAdv NextButton { get; private set; }
        public new ButtonAdv CancelButton { get; private set; }
        public ButtonAdv FinishButton { get; private set; }
        public ButtonAdv HelpButton { get; private set; }
        public GridBagLayout GridBagLayout { get; private set; }
        public bool BackButtonCausesValidation { get; set; }
        /// <summary>
        /// Banner and BannerPanel are only stored, and this stub draws nothing in them, while the
        /// library shows its banner there.
        /// </summary>
        public Control Banner { get; set; }
        public Control BannerPanel { get; set; }
        public Label Title { get; set; }
        public Label Description { get; set; }

        public WizardContainer WizardPageContainer
        {
            get { return container; }
            set { container = value; }
        }

        public WizardControlPage[] WizardPages
        {
            get { return pages; }
            set
            {
                pages = value ?? new WizardControlPage[0];
                if (selected == null && pages.Length > 0) SelectedWizardPage = pages[0];
            }
        }

        public event EventHandler Back;
        public event EventHandler Next;
        public new event EventHandler Cancel;
        public event EventHandler Finish;
        public event EventHandler Help;
        public event CancelEventHandler BeforeBack;
        public event CancelEventHandler BeforeNext;
        public event Wizard.WizardPageSelectEventHandler AfterPageSelect;

        private void Raise(EventHandler handler) { if (handler != null) handler(this, EventArgs.Empty); }

        /// <summary>Shows the page, sets the buttons and banner texts from it, then raises PageLoad and AfterPageSelect.</summary>
        public WizardControlPage SelectedWizardPage
        {
            get { return selected; }
            set
            {
                if (value == null || value == selected) return;
                var old = selected;
                selected = value;
                foreach (var p in pages) if (p != value) p.Visible = false;
                if (container != null && value.Parent != container) container.Controls.Add(value);
                value.Visible = true;
                value.BringToFront();
                UpdateButtons();
                if (Title != null) Title.Text = value.Title;
                if (Description != null) Description.Text = value.Description;
                value.OnPageLoad();
                if (AfterPageSelect != null) AfterPageSelect(this, new WizardPageSelectEventArgs(value, old));
            }
        }

        public WizardControlPage SelectedPage
        {
            get { return SelectedWizardPage; }
            set { SelectedWizardPage = value; }
        }

        private void UpdateButtons()
        {
            var p = selected;
            BackButton.Enabled = p.BackEnabled; BackButton.Visible = p.BackVisible;
            NextButton.Enabled = p.NextEnabled; NextButton.Visible = p.NextVisible;
            FinishButton.Enabled = p.FinishEnabled; FinishButton.Visible = p.FinishVisible;
            CancelButton.Enabled = p.CancelEnabled;
            CancelButton.Visible = p.CancelVisible && !(p.CancelOverFinish && p.FinishVisible);
            HelpButton.Visible = p.HelpVisible;
        }

        private void OnNextButton(object sender, EventArgs e)
        {
            var page = selected;
            if (page == null) return;
            var ce = new CancelEventArgs();
            if (BeforeNext != null) BeforeNext(this, ce);
            if (ce.Cancel || !page.OnValidatePage()) return;
            page.OnNextClick();
            Raise(Next);
            if (selected != page) return;
            int i = Array.IndexOf(pages, page);
            var target = page.NextPage ?? (i >= 0 && i + 1 < pages.Length ? pages[i + 1] : null);
            if (target != null) SelectedWizardPage = target;
        }

        private void OnBackButton(object sender, EventArgs e)
        {
            var page = selected;
            if (page == null) return;
            var ce = new CancelEventArgs();
            if (BeforeBack != null) BeforeBack(this, ce);
            if (ce.Cancel || (BackButtonCausesValidation && !page.OnValidatePage())) return;
            page.OnBackClick();
            Raise(Back);
            if (selected != page) return;
            int i = Array.IndexOf(pages, page);
            var target = page.PreviousPage ?? (i > 0 ? pages[i - 1] : null);
            if (target != null) SelectedWizardPage = target;
        }
    }
}
