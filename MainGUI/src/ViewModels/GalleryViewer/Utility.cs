/*
 * Static helpers for gallery views: a middle-frame calculation, plus creation of tool-window
 * dialogs that hide instead of closing so they can be shown again with ReShowWindow.
 */
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;
using ValbeVio.Presentation.Services;
using ValbeVio.Presentation.Support;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using ValbeVio.MainGUI.ViewModels.UIViewModels;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
  public static class Utility
  {
    #region Public Methods
    public static int GetMiddleFrame(int startFrame, int endFrame)
    {
      // The range is inclusive: start 10 and end 20 give length 11, half 5.5 truncated to 5, and
      // middle 15; start 0 and end 3 give middle 2.
      int length = endFrame - startFrame +1;
      int middle = startFrame + (int)(length / 2.0);
      
      return middle;
    }
    public static Window SetupDialog(UserControl content, string winTitle, ResizeMode resizeMode = ResizeMode.NoResize)
    {
      if (content == null)
        return null;

      Window win = new Window()
      {
        WindowStyle = WindowStyle.ToolWindow,
        ShowInTaskbar = false,
        SizeToContent = SizeToContent.WidthAndHeight,
        ResizeMode = resizeMode,
        Title = winTitle,
        Content = content
      };

      // Lets the WPF window receive keyboard input when it is shown modelessly from a Windows
      // Forms host.
      ElementHost.EnableModelessKeyboardInterop(win);
      // Closing is cancelled and the window is collapsed instead, so a close request from the view
      // model also only hides it.
      win.Closing += (sender, e) =>
      {
        win.Visibility = Visibility.Collapsed;
        e.Cancel = true;
      };

      DravoNia.Utility.IRequestCloseViewModel vm = content.DataContext as DravoNia.Utility.IRequestCloseViewModel;

      if (vm != null)
      {
        vm.RequestClosed += (s, e) =>
        {
          win.Close();
        };
      }
      
      // If setting the owner or showing the window throws, null is returned and the window is not
      // kept.
      try
      {
        win.SetOwner(MainForm.Instance.ActiveRecognitionFrame);
        win.Show();
      }
      catch (Exception)
      {
        return null;
      }

      return win;
    }

    public static void ReShowWindow(Window win)
    {
      if (win == null)
        return;

      if (win.Visibility == Visibility.Visible)
      {
        win.Focus();
        return;
      }
      else
        win.Visibility = Visibility.Visible;


    }
    #endregion
  }


}
