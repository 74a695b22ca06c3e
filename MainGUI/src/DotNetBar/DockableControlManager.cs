/*
 * Manages tool windows on the main form's DotNetBar manager. The constructor registers the object
 * as Instance, and Initialize takes the bar manager from MainForm.Instance. AddControlWindow
 * copies a dock-container bar's definition into a new bar and records the owning module, which
 * ContainerLoadControl later asks to load a container. ShowControlWindow moves a bar's first
 * control into a floating tool-window form, and FixClose moves it back when that form closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.Modules;
using DravoNia.Utility;
using System.ComponentModel;

namespace ValbeVio.MainGUI.DotNetBar {
  public class DockableControlManager {
    #region Fields
    internal static LogMessenger Msg = new LogMessenger( "DockableControlManager" );
    /// <summary>
    /// Set by every AddControlWindow call, so ContainerLoadControl always loads through the module
    /// from the latest call.
    /// </summary>
    private SVModule ownerModule;
    private DotNetBarManager mainBarManager;
    #endregion

    #region Properties
    public static DockableControlManager Instance {
      get {
        return instance;
      }
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Each constructor run overwrites this, so Instance returns the most recently constructed
    /// manager, or null before any exists.
    /// </summary>
    static DockableControlManager instance = null;
    public DockableControlManager() {
      instance = this;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Must succeed before AddControlWindow, which adds to mainBarManager without checking it.
    /// </summary>
    public bool Initialize() {
      if ( MainForm.Instance == null || MainForm.Instance.BarManager == null ) {
        Msg.Error( "Got null BarManager from MainForm." );
        return false;
      }
      mainBarManager = MainForm.Instance.BarManager;
      return true;
    }
    public Bar AddControlWindow( SVModule owner,Bar bar ) {
      if ( bar.LayoutType != eLayoutType.DockContainer ) {
        return null;
      }
      ownerModule = owner;
      Bar innerBar = new Bar();
      mainBarManager.Bars.Add(innerBar);
      // A definition that fails to apply is only logged; the new bar stays in the manager and is
      // still returned.
      try {
        innerBar.Definition = bar.Definition;
      } catch( System.Exception e ) {
        Msg.Error( e.Message );
      }
      return innerBar;
    }
    public bool ContainerLoadControl( DockContainerItem container ) {
      Bar bar = container.Parent.ContainerControl as Bar;
      if ( bar == null ) {
        return false;
      }

      if ( ownerModule == null ) {
        return false;
      }

      return ownerModule.LoadControl( container );
    }
    public void ShowControlWindow( string controlName ) {
      Bar bar = ToolBarAndMenuManager.Instance.GetBar( controlName );
      if ( bar == null ) {
        Msg.Error( "The container for the control "+controlName+" is not found." );
        return;
      }
      // With no control left in the bar, no host form is created; an MDI child whose Tag equals
      // the name is brought to front if one exists.
      if ( bar.Controls.Count == 0 ) {
        foreach ( Form form in MainForm.Instance.MdiChildren ) {
          string tag = form.Tag as string;
          if ( tag == controlName ) {
            form.BringToFront();
            return;
          }
        }
        return;
      }
      Form host = new Form();
      host.Closing += FixClose;
      host.Size = bar.Size;
      host.Text = bar.Text;
      host.FormBorderStyle = FormBorderStyle.SizableToolWindow;
      // The name is stored on the moved control so FixClose can find the bar to return it to.
      bar.Controls[0].Tag = controlName;
      bar.Controls[0].Location = Point.Empty;
      bar.Controls[0].Dock = DockStyle.Fill;
      host.Tag = controlName;
      host.Controls.AddRange( new Control[]{ bar.Controls[0] } );
      host.Show();
    }
    /// <summary>
    /// Hides the host form and puts its only control back into the bar named by that control's Tag.
    /// </summary>
    void FixClose ( object sender, CancelEventArgs e ) {
      Form host = sender as Form;
      host.Hide();
      string tag = host.Controls[0].Tag as string;
      Bar bar = ToolBarAndMenuManager.Instance.GetBar( tag );
      bar.Controls.AddRange( new Control[] { host.Controls[0] } );
    }
    public void HideControlWindow( string controlName ) {
      Bar bar = ToolBarAndMenuManager.Instance.GetBar(controlName);
      if ( bar == null ) {
        return;
      }
      bar.Visible = false;
    }
    #endregion

  }
}
