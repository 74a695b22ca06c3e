using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;

namespace DravoNia.Utility
{
  //// A 'Form' wrapper around CacheAdmin
  public class CacheMonitorForm : Form, ICacheAdmin
  {
    #region designer created code
    private System.ComponentModel.IContainer components;
    private TabControl tabControl1;

    /// <summary>Clean up any resources being used.</summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && ( components != null ))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
    private void InitializeComponent()
    {
      this.tabControl1 = new TabControl();
      this.SuspendLayout();
      // 
      // tabControl1
      // 
      this.tabControl1.Appearance = TabAppearance.Buttons;
      this.tabControl1.Dock = DockStyle.Fill;
      this.tabControl1.Location = new Point( 0, 0 );
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new Size( 414, 634 );
      this.tabControl1.TabIndex = 0;
      // 
      // CacheAdminForm
      // 
      this.AutoScaleDimensions = new SizeF( 6F, 13F );
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size( 414, 638 );
      this.Controls.Add( this.tabControl1 );
      this.Name = "CacheAdminForm";
      this.Text = "Cache Administrator";
      this.ResumeLayout( false );
    }

    #endregion
    #endregion


    protected int next = 1; //// tab page sequence

    public CacheMonitorForm()
    {
      this.InitializeComponent();
      // The first monitor created registers itself in the call context so caches created later on
      // this logical call path add themselves to it; an existing registration is kept.
      ICacheAdmin ca = CallContext.GetData( "CacheAdmin" ) as ICacheAdmin; //// If there's anything that is created before monitor, hook it in.
      if (ca == null) CallContext.SetData( "CacheAdmin", this );
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);
      ICacheAdmin ca = CallContext.GetData( "CacheAdmin" ) as ICacheAdmin;
      // Only the registered instance clears the slot, so closing a second monitor leaves the first
      // one's registration in place.
      if ( object.ReferenceEquals( ca, this ) )
        CallContext.FreeNamedDataSlot( "CacheAdmin" );
    }

    public void Add(ICache cache)
    {
      var cm = new CacheMonitor( cache );
      cm.Dock = DockStyle.Fill;
      // Tab titles are a running number and are not reused after removal.
      var tp = new TabPage( ( next++ ).ToString() );
      tp.Controls.Add( cm );
      this.tabControl1.TabPages.Add( tp );
      this.Refresh();
    }

    public void Remove(ICache cache)
    {
      for ( int i = 0; i < this.tabControl1.TabCount; i++ )
      {
        // Each tab is assumed to hold a CacheMonitor as its first control.
        var cm = this.tabControl1.TabPages[i].Controls[0] as CacheMonitor;
        if ( cm != null && object.ReferenceEquals( cm.Cache, cache ) )
        {
          TabPage tp = this.tabControl1.TabPages[i];
          this.tabControl1.TabPages.RemoveAt( i ); 
          tp.Dispose(); //// to avoid memory leaks
          break;
        }
      }
    }

    public void Clear()
    {
      var l = new List<Control>(); //// prepare for deleting Monitors inside
      // Pages are copied first because disposing them while still in the collection would change
      // it during iteration.
      foreach ( TabPage tp in this.tabControl1.TabPages ) l.Add( tp );
      this.tabControl1.TabPages.Clear(); //// otherwise parent tab cannot be disposed and is left for GC - memory leak
      foreach ( var c in l ) c.Dispose();
    }
  }
}
