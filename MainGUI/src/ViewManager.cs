using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;

using System.Windows.Forms;
using DravoNia.Mining;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Modules;

namespace ValbeVio.MainGUI {
  /// <summary>
  /// Manages the display and modification of C3Image-based objects.
  /// </summary>
  /// <remarks>
  /// The benefit of this class is that is allows us to separate forms and 
  /// display management from the data model and provides
  /// the ability to display objects/forms through the ViewManager's methods.
  /// <para/>
  /// When we need to display an object, we simply call the ViewManager's 
  /// methods and it takes care of knowing which form should reside behind the data object,
  /// allows multiple displays/forms/views, and reuses forms when possible.  
  /// </remarks>
  public class ViewManager {

    /// <summary> Clipboard name for any model object</summary>
    public const string ClipboardObjects = "SVCell Objects";

    /// <summary> Clipboard name for view only (no models)</summary>
    public const string ClipboardViews = "SVCell Views";
    
    internal static LogMessenger Msg = new LogMessenger("ViewManager");
    private static ViewManager instance = null;
    protected MainForm mainForm;

    private Views.Imaging.RecognitionFrame preparedRFrame;

    /// <summary>
    /// Occurs when a data object is displayed
    /// </summary>
    public event EventHandler<ObjectDisplayedEventArgs> ObjectDisplayed;

    /// <summary>
    /// Occurs when a data object's view is closed
    /// </summary>
    public event EventHandler<ObjectHiddenEventArgs> ObjectHidden;

    /// <summary>
    /// The Singleton VieManager instance
    /// </summary>
    public static ViewManager Instance {
      [System.Diagnostics.DebuggerStepThrough]
      get { return instance; }
    }

    /// <summary>
    /// Gets the focused data object.
    /// </summary>
    /// <value>The focused object.</value>
    public IModel FocusedObject {
      get {
        IView view = mainForm.ActiveMdiChild as IView;
        if (view == null)
          return null;
        else
          return view.Model;
      }
    }
    /// <summary>
    /// Gets the focused view
    /// </summary>
    /// <value>The focused view.</value>
    public IView FocusedView {
      get {
        return mainForm.ActiveMdiChild as IView;
      }
    }
    /// <summary>
    /// Constructor for display management.
    /// </summary>
    public ViewManager() {

      // The latest instance created replaces the singleton, and each instance subscribes to
      // ObjectsRemoved for good.
      instance = this;

      // handle when objects are removed
      ObjectManager.Instance.ObjectsRemoved += HandleObjectsRemoved;

      mainForm = MainForm.Instance;
    }

    /// <summary> 
    /// The last chance you have to do something about an error in display.
    /// If policy is not set, this is the behavior on Display failures.
    /// </summary>
    public ErrorPolicy ErrorPolicy = ErrorPolicy.OutputOnly;

    protected Dictionary<IModel, List<IView>> viewsByData = new Dictionary<IModel, List<IView>>();
    private ArrayList suspendingRedrawOn = new ArrayList();

    #region Views
    /// <summary>
    /// Registers a view to a data object so that the view manager can keep track of it.
    /// </summary>
    /// <param name="view">The IView to register</param>
    public void Register(IView view) {
      IModel data = view.Model;
      if (data == null) {
        throw new ApplicationException("Unable to register view without data object");
      }
      List<IView> list;
      if (!viewsByData.TryGetValue(data, out list)) {
        list = new List<IView>();
        viewsByData[data] = list;
        list.Add(view);
      } else if (!list.Contains(view)) {
        list.Add(view);
      }

      // make sure we keep track of when the view gets closed.
      // we can listen for disposing for IDrawings or Disposed
      // for component views
      if (view is Utility.IDrawing)
        ((Utility.IDrawing)view).Disposed += HandleViewClosed;
      else if (view is System.ComponentModel.IComponent)
        ((System.ComponentModel.IComponent)view).Disposed += HandleViewClosed;

      // keep track of the collection contained objects too
      if (data is IModelCollection) {
        IModelCollection collection = (IModelCollection)data;
        foreach (IModel item in collection.Collection) {
          if (!viewsByData.TryGetValue(item, out list)) {
            list = new List<IView>();
            viewsByData[item] = list;
            list.Add(view);
          } else if (!list.Contains(view)) {
            list.Add(view);
          }
        }
      }
    }

    private void HandleViewClosed(object sender, EventArgs e) {
      // A batch updater that gets disposed is dropped from the queue, so that EndUpdate is not
      // called on it later.
      if (sender is IBatchUpdater)
        suspendingRedrawOn.Remove(sender);

      IView view = sender as IView;
      if (view != null) {
        Unregister(view);
        OnObjectHidden(new ObjectHiddenEventArgs(view.Model));
      }
    }


    /// <summary>
    /// Removes a view from the list of registered views
    /// </summary>
    /// <param name="view">the view to remove</param>
    public void Unregister(IView view) {
      if (view == null || view.Model == null)
        return;

      FieldList fields = view.Model as FieldList;

      // if view is standalone, or a composite or list view, 
      // the mapping will already be there and we can just remove it.
      // this will also remove multiple and single Fields
      unregister(view, view.Model);

      // Field entries are removed for any FieldList model, because Register may have mapped each
      // field to this view.
      if (fields != null) {
        // Might not be a composite, but if it is, the fields might be there too.
        // We always check for the collection-contained objects
        foreach (Field field in fields.Fields)
          unregister(view, field);
      }
    }
    private void unregister(IView view, IModel m) {
      List<IView> list;
      if (!viewsByData.TryGetValue(m, out list)) {
        return;
      }
      int index = list.IndexOf(view);
      if (index != -1) {
        list.RemoveAt(index);
        if (list.Count < 1) viewsByData.Remove(m);
      }
    }

    /// <summary>
    /// See Display(DravoNia.Implementation.IModel, ErrorPolicy).
    /// Uses this instance's ErrorPolicy, which is propogated as default to new instances.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns>The IView instance managing the display</returns>     
    public IView Display(IModel data) {
      return Display(data, ErrorPolicy);
    }

    /// <summary>
    /// Displays the specified data item.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="policy"></param>
    /// <returns>The IView instance managing the display</returns>
    [Spec(typeof(IView))]
    [Spec(typeof(ErrorPolicy))]
    [Spec(typeof(FieldList))]
    [Spec(typeof(ObjectManager))]
    public IView Display(IModel data, ErrorPolicy policy) {

      // if calling from a different thread, run on the GUI thread.
      if (MainForm.Instance.InvokeRequired) {
        // Invoke blocks until the UI thread finishes and returns its result. Exceptions are
        // handled by the nested call on that thread.
        return (IView)MainForm.Instance.Invoke(new Func<IView>(() => Display(data, policy)));
      }

      // TryOnce skips all handling, so any exception reaches the caller.
      if (policy == ErrorPolicy.TryOnce) {
        return DisplayPropagate(data);
      }

      try {
        return DisplayPropagate(data);

      } catch (LowMemoryException) {
        // failed...clean up...
        switch (policy) {
          case ErrorPolicy.Ignore:
            break;
          default:
            TypeInfo info = (ObjectManager.Instance.GetTypeInfo(data.GetType()));
            MessageBox.Show(GlobalInfo.GetLowMemMessage("to display the " + (info == null ? "item" : info.Name)), "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Information);
            break;
        }
      } catch (Exception e) {
        if (policy != ErrorPolicy.Ignore) {
          string fail = "";
          if (MainForm.IsWithinUserContext(e))
            fail = e.Message;
          else {
            // Reflection wrappers are unwrapped so the log shows the actual failure.
            if (e is System.Reflection.TargetInvocationException &&
                e.InnerException != null)
              e = e.InnerException;
            fail = "Unexpected error displaying data object";
          }
          Msg.ErrorWithData(fail, e);
        }
      }
      return null;
    }

    /// <summary>
    /// Displays a sequence of models (typically a homogenous collection of the same type).
    ///  See Display(Implementation.IModel[], ErrorPolicy).
    /// Uses this instance's ErrorPolicy, which is propogated as default to new instances.
    /// </summary>  
    /// <param name="data">The data objects to displays.</param>
    /// <returns>IView[] an array with non-null entries for every data object successfully displayed.</returns>
    public IView[] Display<T>(IList<T> data) where T : IModel {
      return Display(data, ErrorPolicy);
    }

    /// <summary>
    /// Batches up a sequence of models (typically a homogenous collection of the same type) to
    /// suspend display while they work.  Then releases them all to update all at
    /// once after everything is done.
    /// </summary>
    /// <param name="data">The data objects to displays.</param>
    /// <param name="policy">The policy for handling exceptions arising in display operations of one or more objects.</param>
    /// <returns>IView[] an array with non-null entries for every data object successfully displayed.</returns>
    public IView[] Display<T>(IList<T> data, ErrorPolicy policy) where T : IModel {

      if (data == null)
        throw new ArgumentNullException("data", "Null data object list");
      // if calling from a different thread, run on the GUI thread.
      if (MainForm.Instance.InvokeRequired) {
        return (IView[])MainForm.Instance.Invoke(new Func<IView[]>(() => Display(data, policy)));
      }

      // turn off drawing while we display 
      SuspendRedraw = true;
      IView[] views = new IView[data.Count];
      try {
        for (int i = 0; i < data.Count; i++) {
          if (data[i] != null) {
            if (policy == ErrorPolicy.TryOnce) {
              views[i] = DisplayPropagate(data[i]);
            } else {      // catch to try and fix the problem
              DialogResult r;
              while (true) {
                // Reset on every pass so that a failure handled without a dialog (Ignore) leaves
                // the loop instead of repeating the last answer.
                r = DialogResult.OK;
                try {
                  views[i] = DisplayPropagate(data[i]);
                } catch (LowMemoryException ex) {
                  GlobalInfo.PrintMemEstimate(Msg, "view display", ex);
                  switch (policy) {
                    case ErrorPolicy.Ignore:
                      break;
                    default:
                      TypeInfo info = (ObjectManager.Instance.GetTypeInfo(data[i].GetType()));
                      r = MessageBox.Show(GlobalInfo.GetLowMemMessage("to display the " + (info == null ? "item" : info.Name)), "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Information);
                      // A low-memory failure under any policy except Ignore ends the whole batch
                      // after the message. The views shown so far are returned with nulls for the
                      // rest, and the finally block still ends redraw suspension.
                      return views;
                  }
                } catch (Exception e) {
                  if (e is System.Reflection.TargetInvocationException &&
                      e.InnerException != null)
                    e = e.InnerException;
                  string fail = string.Format("Unable to display {0}: {1}", data[i].Name, MainForm.IsWithinUserContext(e) ? e.Message : "Unexpected error.");
                  switch (policy) {
                    case ErrorPolicy.Ignore:
                      Msg.DebugWithData("Ignoring error in display of " + data[i].Name, e);
                      break;
                    case ErrorPolicy.Propagate: {
                        Msg.ErrorWithData(fail, e);
                        goto exit;
                      }
                    case ErrorPolicy.OutputOnly:
                      Msg.Debug(e);
                      // The last item gets RetryCancel because Abort and Ignore only make sense
                      // while more items remain. Cancel falls through and leaves this entry null.
                      r = MessageBox.Show(fail, "Error", i < (data.Count - 1) ? MessageBoxButtons.AbortRetryIgnore : MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation);
                      break;
                  }
                }
                switch (r) {
                  case DialogResult.Abort: goto exit;
                  case DialogResult.Retry:
                    // Retry runs DisplayPropagate again for the same model. The loop only ends
                    // when the dialog returns something other than Retry.
                    continue;
                  case DialogResult.Ignore:
                    // Answering Ignore switches the rest of the batch to the Ignore policy. Later
                    // failures are logged at debug level only, with no further dialogs.
                    policy = ErrorPolicy.Ignore;
                    views[i] = null;
                    break;
                }
                break;
              } // while (infinite loop break condition)
            }
          }
        }
      } finally {
        SuspendRedraw = false;
      }
      return views;

    // Reached only from the Propagate policy or an Abort answer. It closes every view of every
    // model in the batch, including ones shown before the failure, and returns null instead of a
    // partial array. The finally block has already ended batching, but a Hide that ran under
    // SuspendRedraw may have queued new updaters, so redraw is released again here.
    exit:
      foreach (T model in data) {
        IModel m = (IModel)model;
        if (m != null) {
          // Hide is not allowed to throw errors, this is for cleanup.
          try { Hide(m); } catch { }
        }
      }
      SuspendRedraw = false;
      return null;
    }

    /// <summary> 
    /// Indicates whether the redrawing of the display is expensive and should 
    /// accumulate changes before invoking its updates.
    /// </summary>
    public bool SuspendRedraw {
      get { return suspendRedraw; }
      set {
        // fix any batching views
        if (!value && suspendingRedrawOn.Count > 0) {
          // EndUpdate is called once for each updater that Hide queued with BeginUpdate. The list
          // is then cleared, so turning suspension off a second time does nothing.
          foreach (IBatchUpdater b in suspendingRedrawOn) {
            b.EndUpdate();
          }
          suspendingRedrawOn.Clear();
        }
        suspendRedraw = value;
      }
    }

    // Only call if you're already on the GUI Thread (use Invoke() to access the GUI Thread from background thread)
    private IView DisplayPropagate(IModel data) {

      IView view = GetTopView(data);

      // An existing view is reused only when its ContainerForm is itself an IView. Otherwise the
      // owning module builds a new view.
      if (view != null && 
          view.ContainerForm is IView)
        view = view.ContainerForm as IView;
      else
        view = null;

      if (view == null) {
        SVModule module = ObjectManager.Instance.GetOwner(data.GetType());
        try {
          if (module == null)
            view = null;
          else
            view = module.GetObjectView(data, null);
          // A null result (no owning module or no view) is returned as null without registering,
          // showing or raising ObjectDisplayed.
          if (view == null) return null;
        } catch (Exception) {
          view = null;
          Msg.Debug("No view available for " + data.GetType().Name);

          // Propogate outside of the factory builder so we're prepared.
          throw new LowMemoryException("Not enough memory to display " + data.GetType().Name);
        }
      }
      if (view.Model != null)
        Register(view);
      Form form = view as Form;
      var rf = form as RecognitionFrame;
      bool newForm;
      if (form != null) {
        if (MainForm.IsMdiMode) {
          if (form.MdiParent != mainForm)
            form.MdiParent = mainForm;
        } else {
          form.MdiParent = null;
        }

        if (!form.Visible) {
          // magic to make it look right in all cases...
          try {
            // With fewer than two MDI children, the form is placed at the origin. Otherwise it
            // goes to the origin only when no other child already sits at Point.Empty, which
            // avoids stacking two windows exactly on top of each other.
            if (mainForm.MdiChildren.Length < 2) {
              form.StartPosition = FormStartPosition.Manual;
              form.Location = new Point(0, 0);
            } else {
              newForm = false;
              foreach (Form other in mainForm.MdiChildren) {
                if (other.Location == Point.Empty && other != form) {
                  newForm = true;
                  break;
                }
              }
              if (!newForm) {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(0, 0);
              }
            }
            if (rf != null) rf.AutoLayout();
            // If the active child is maximized, it is restored and the new form is shown maximized
            // instead, so the maximized state moves to the new form.
            if (MainForm.IsMdiMode && MainForm.Instance.ActiveMdiChild != null &&
              MainForm.Instance.ActiveMdiChild.WindowState == FormWindowState.Maximized) {
              MainForm.Instance.ActiveMdiChild.WindowState = FormWindowState.Normal;
              form.Show();
              form.WindowState = FormWindowState.Maximized;
            } else {
              form.Show();
            }
          } catch (Exception e) {
            // The half-shown form is closed before rethrowing. Win32 and ObjectDisposed failures
            // are wrapped with the object's name, and any other error is rethrown unchanged.
            form.Close();
            if (e is System.ComponentModel.Win32Exception ||
                e is System.ObjectDisposedException) {
              throw new ApplicationException("Windows Error.  Unable to display " + data.Name, e);
            } else {
              throw;
            }
          }
        } else if (form.WindowState == FormWindowState.Minimized) {
          form.WindowState = FormWindowState.Normal;
        }
        if (!form.Focused)
          MainForm.Instance.ActiveMdiChild = form;

        // magic to make it look right in all cases...
        if (rf != null && !Settings.FasterDisplayDefaults) rf.Gallery.ZoomFitToWindow();
      }

      if (!view.Visible) {
        view.Visible = true;
      }

      // keep the explorer selection in sync with the displayed object
      if (!MainForm.Instance.SVCellObjectExplorer.IsSelected(data))
        MainForm.Instance.SVCellObjectExplorer.SelectedObject = data;

      OnObjectDisplayed(new ObjectDisplayedEventArgs(data, view));
      return view;
    }

    /// <summary>
    /// Displays the specified data into the specified view. 
    /// </summary>
    /// <param name="view">The view.</param>
    /// <param name="data">The data.</param>
    public void Display(IView view, IModel data) {
      Display(view, data, ErrorPolicy);
    }

    /// <summary>
    /// See Display(SVCell.MainGUI.Views.IView, DravoNia.Implementation.IModel).
    /// </summary>        
    /// <param name="view">The view.</param>
    /// <param name="data">The data.</param>
    /// <param name="policy"></param>
    public void Display(IView view, IModel data, ErrorPolicy policy) {

      if (policy == ErrorPolicy.TryOnce) {
        DisplayPropagate(view, data);
        return;
      }

      try {
        DisplayPropagate(view, data);
      } catch (Exception e) {
        if (policy != ErrorPolicy.Ignore) {
          string fail = "";
          if (MainForm.IsWithinUserContext(e))
            fail = e.Message;
          else {
            if (e is System.Reflection.TargetInvocationException &&
                e.InnerException != null)
              e = e.InnerException;
            fail = "Unexpected error displaying data object";
          }
          Msg.ErrorWithData(fail, e);
        }
      }
    }

    // Only call if you're already on the GUI Thread (use Invoke() to access the GUI Thread from background thread)
    private void DisplayPropagate(IView view, IModel data) {
      // The view is removed under its old model before the switch, so it ends up tracked only
      // under the new one.
      Unregister(view);
      view.Model = data;
      Register(view);
    }

    /// <summary>
    /// Hides and removes the view from the view list
    /// This closes all views associated with the specified data object
    /// </summary>
    /// <param name="data">The data object whose views will be closed</param>
    /// <returns>TRUE if at least one view was found</returns>
    public bool Hide(IModel data) {
      if (data == null)
        return false;

      List<IView> list;
      if (!viewsByData.TryGetValue(data, out list))
        return false;

      // stop drawing until all forms have closed
      if (SuspendRedraw)
        foreach (IView view in list)
        {
          // Each container form is queued for BeginUpdate only once, however many views share it.
          IBatchUpdater updater = view.ContainerForm as IBatchUpdater;
          if (updater != null && !suspendingRedrawOn.Contains(updater))
          {
            updater.BeginUpdate();
            suspendingRedrawOn.Add(updater);
          }
        }

      // remove the view
      viewsByData.Remove(data);

      // close all older views
      foreach (IView view in list) {
        view.Close(); // The Disposed event handler will remove from the viewsByData collection.
      }

      return true;
    }

    /// <summary>
    /// Returns the top view attached to the current selected object.
    /// </summary>
    /// <returns>The view on top if one exists for the selected object, or null if not</returns>
    public IView GetTopView() {
      var o = mainForm.SVCellObjectExplorer.GetSelectedObjectOfActiveTreeView();
      return GetTopView(o);
    }
    /// <summary>
    /// See GetTopView(IModel, Type).  If the form has been disposed,
    /// it will return null and remove it from the list.
    /// </summary>
    public IView GetTopView(IModel data) {
      return GetTopView(data, null);
    }

    /// <summary>
    /// Topmost working view on a model.  Does not create one automatically like AcquireView.
    /// </summary>
    /// <param name="m">The model upon which to search for views.</param>
    /// <returns>if one is found, the view if one exists for the specified object, otherwise returns null</returns>
    public IView GetTopView(IModel m, Type viewType) {
      if (m == null) {
        return null;
      }
      IView view = null;
      List<IView> list;
      if (!viewsByData.TryGetValue(m, out list))
        return null;

      List<IView> disposed = null;
      // The search runs from the end so the most recently registered view wins. Disposed controls
      // are collected and pruned from the list after the search.
      for (int i = (list.Count - 1); i >= 0; i--) {
        IView v = list[i];
        if (v is Control && ((Control)v).IsDisposed) {
          if (disposed == null)
            disposed = new List<IView>();
          disposed.Add(v);
        } else if (viewType == null || v.GetType().Equals(viewType)) {
          view = v;
          break;
        }
      }
      if (disposed != null) {
        foreach (IView v in disposed)
          list.Remove(v);
        if (list.Count < 1)
          viewsByData.Remove(m);
      }
      return view;
    }

    /// <summary>
    /// Gets the topmost view of the specified type.
    /// </summary>
    /// <typeparam name="T">view type</typeparam>
    /// <param name="m">the model upon which to search for views</param>
    /// <returns>the topmost view of specific type or null if there is none</returns>
    public T GetTopView<T>(IModel m) where T : class, IView {
      return GetTopView(m, typeof(T)) as T;
    }

    /// <summary>
    /// Does not display the view...
    /// </summary>
    public IView AcquireView(IModel m, Type viewType) {
      return this.AcquireView(m, viewType, true);
    }
    public IView AcquireView(IModel m, Type viewType, bool register) {
      IView view = GetTopView(m, viewType);
      if (view == null) {
        SVModule module = ObjectManager.Instance.GetOwner(m.GetType());
        view = module == null ? null : module.GetObjectView(m, viewType);
        if (view == null) return null;
        // A new view is registered only for models the ObjectManager contains. Otherwise it is
        // returned untracked.
        if (register &&
            ObjectManager.Instance.Contains(m)) {
          Register(view);
        }
      }
      return view;
    }

    /// <summary>
    /// Gets all views for a model...sometimes this is needed....
    /// </summary>
    /// <param name="data">the data object whose views you want</param>
    /// <returns>an array of views.</returns>
    public IView[] GetViews(IModel data) {
      if (data == null) {
        return null;
      }
      List<IView> list;
      if (viewsByData.TryGetValue(data, out list)) {
        return list.ToArray();
      }
      // An untracked model gives an empty array, while a null model gives null.
      return new IView[0];
    }
    #endregion Views

    private bool suspendRedraw;

    /// <summary>
    /// This takes effect only when both models have the same type. Views of type IDrawing, and
    /// views that throw when given the new model, are not moved and end up untracked.
    /// </summary>
    internal void HijackViews(IModel old, IModel nw) {
      List<IView> list;
      if (nw.GetType().Equals(old.GetType()) &&
        viewsByData.TryGetValue(old, out list)) {
        List<IView> nlist = new List<IView>(list.Count);
        foreach (IView view in list) {
          if (!(view is Utility.IDrawing)) {
            try {
              view.Model = nw;
              nlist.Add(view);
            } catch { }
          }
        }
        viewsByData[nw] = nlist;
        viewsByData.Remove(old);
      }
    }

    /// <summary>
    /// Raises the ObjectDisplayed event.
    /// </summary>
    /// <param name="args">The event arguments.</param>
    public void OnObjectDisplayed(ObjectDisplayedEventArgs args) {
      EventHandler<ObjectDisplayedEventArgs> evt = ObjectDisplayed;
      if (evt != null) evt(this, args);
    }

    /// <summary>
    /// Called when views are no longer visible
    /// </summary>
    /// <param name="args">The event data.</param>
    public void OnObjectHidden(ObjectHiddenEventArgs args) {
      EventHandler<ObjectHiddenEventArgs> evt = ObjectHidden;
      if (evt != null) evt(this, args);
    }
    [NonSerialized]
    private List<IModel> removed = null;
    /// <summary>
    /// Closing is deferred to Application.Idle so that views are not closed while the removal is
    /// still in progress. Removals that arrive before the idle event add to the same pending list.
    /// </summary>
    private void HandleObjectsRemoved(object sender, ObjectsEventArgs e) {
      if (viewsByData.Count == 0)
        return;


      for (int i = 0; i < e.Objects.Length; i++)
        if (viewsByData.ContainsKey(e.Objects[i])) {
          if (removed == null)
            removed = new List<IModel>();
          // With only one model tracked, only the matching object is queued. Otherwise every
          // removed object is queued, and the idle handler skips the ones that have no views.
          if (viewsByData.Count == 1)
            removed.Add(e.Objects[i]);
          else
            removed.AddRange(e.Objects);
          break;
        }
      if (removed != null) {
        // Removing before adding keeps exactly one subscription, even when several removals happen
        // before the application goes idle.
        Application.Idle -= HandleIdleAfterObjectsRemoved;
        Application.Idle += HandleIdleAfterObjectsRemoved;
      }
    }
    /// <summary>
    /// OnIdle handler for HandleObjectsRemoved()
    /// </summary>
    public void HandleIdleAfterObjectsRemoved(object sender, EventArgs e) {
      Application.Idle -= HandleIdleAfterObjectsRemoved;
      if (removed == null) return;
      List<Utility.IDrawing> controllerDrawings = null;
      foreach (IModel m in removed) {
        List<IView> views;
        if (viewsByData.TryGetValue(m, out views)) {
          viewsByData.Remove(m);
          foreach (IView view in views) {
            if (view is Utility.IDrawing) {
              if (controllerDrawings == null)
                controllerDrawings = new List<Utility.IDrawing>();
              controllerDrawings.Add((Utility.IDrawing)view);
            } else if (view != null) {
              FieldList m_fields = view.Model as FieldList;
              // A non-drawing view is closed only if it shows the removed model itself, or a
              // FieldList whose only field is the removed Field. Other views sharing the model
              // stay open, though they are no longer tracked.
              if (view.Model == m || (m is Field && m_fields != null && m_fields.Fields.Count == 1 && m_fields.Fields.IndexOf((Field)m) == 0))
                view.Close();
            }
          }
          // Once nothing is tracked, the remaining removed models cannot match, so the loop stops
          // early.
          if (viewsByData.Count == 0)
            break;
        }
      }
      // Drawings are detached from their controller and disposed after the loop instead of closed
      // inside it. Their Disposed handler unregisters them, which changes the view lists.
      if (controllerDrawings != null)
        foreach (Utility.IDrawing drawing in controllerDrawings)
          if (!drawing.IsDisposed && drawing.Controller != null) {
            drawing.Controller.RemoveDrawing(drawing);
            drawing.Dispose();
          }
      // Cleared so that the next removal starts a new pending list.
      removed = null;
    }
  }

  #region EventArgs
  public class ObjectDisplayedEventArgs : EventArgs {
    private IModel obj;
    private IView display;

    public IModel Object {
      get { return obj; }
    }

    public IView Display {
      get { return display; }
    }

    [System.Diagnostics.DebuggerStepThrough]
    public ObjectDisplayedEventArgs(IModel obj, IView display) {
      this.obj = obj;
      this.display = display;
    }
  }

  public class ObjectHiddenEventArgs : EventArgs {
    private IModel data;

    public IModel Model {
      get { return data; }
    }

    [System.Diagnostics.DebuggerStepThrough]
    public ObjectHiddenEventArgs(IModel data) {
      this.data = data;
    }
  }

  /// <summary>
  /// EventArgs for focused change event in ViewManager
  /// </summary>
  public class ViewFocusChangedEventArgs : EventArgs {
    private IModel previous;
    private IModel current;
    private IView focusedView;

    /// <summary>
    /// The previously focused data object
    /// </summary>
    /// <value>IModel object</value>
    public IModel PreviouslyFocused {
      get { return previous; }
    }

    /// <summary>
    /// The currently focused data object.
    /// </summary>
    /// <value>IModel object</value>
    public IModel CurrentlyFocused {
      get { return current; }
    }

    /// <summary>
    /// The currently focused view.
    /// </summary>
    public IView FocusedView {
      get { return focusedView; }
    }

    [System.Diagnostics.DebuggerStepThrough]
    public ViewFocusChangedEventArgs(IModel oldFocus, IModel current, IView focusedView)
      : base() {
      this.previous = oldFocus;
      this.current = current;
      this.focusedView = focusedView;
    }

  }

  #endregion EventArgs
}
