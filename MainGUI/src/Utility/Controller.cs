using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Dundas.Charting.WinControl;


using DravoNia.Utility;



namespace ValbeVio.MainGUI.Utility
{
	/// <summary>
	/// Provides custom drawing and interaction with a control.
	/// </summary>
	public class Controller<D> : UIEventMonitor, IBatchUpdater, ICustomRefresher, IController where D : class, IDrawing
	{

		#region Fields





		/// <summary>
		/// Drawing list view over the same backing list as drawings; it must be rebuilt whenever
		/// drawings is replaced, as Clear does.
		/// </summary>
		protected DrawingList<D> stack;
		
		/// <summary>
		/// Determines whether to automatically begin painting with the association 
		/// is made with a control.
		/// </summary>

		protected bool autoPaintEnabled = false;



		private bool prepaintCharts = false;
		/// <summary>
		/// Nesting depth of BeginUpdate calls; while above zero, Update and Refresh return without
		/// doing anything.
		/// </summary>
		protected int updating = 0;



		internal LogMessenger Msg = new LogMessenger("controller");
		protected string name = "";

		protected List<D> drawings = new List<D>();
		/// <summary>
		/// Index into drawings of the drawing under the pointer, or -1 for none. prevHit holds the
		/// value from the previous hit test, so enter and leave can be told apart.
		/// </summary>
		protected int hit = -1;
		protected int prevHit = -1;

		#endregion






		#region Events

		#region Mouse

		public event EventHandler<PointerEventArgs> DrawingEnter;
		public event EventHandler<PointerEventArgs> DrawingLeave;
		public event EventHandler<PointerEventArgs> DrawingHover;
		public event EventHandler<PointerEventArgs> DrawingClick;

		#endregion

		#endregion

		#region Properties

		public LogMessenger Log
		{
			get { return Msg; }
		}




		public string Name
		{
			get { return name; }
			set { name = value; Msg.Source = name + " controller"; }
		}

		/// <summary>
		/// Determines whether to automatically paint the associated control.
		/// </summary>
		public bool AutoPaintEnabled
		{
			// Reports false once the controller is disposed, even if painting was enabled.
			get { return autoPaintEnabled && !base.IsDisposed; }
			set
			{
				// Only a real change hooks or unhooks paint handlers, so setting the same value
				// twice never subscribes a control twice.
				if (value != autoPaintEnabled)
				{
					autoPaintEnabled = value;

					if (value)
					{
						foreach (Control control in monitoredControls)
							BeginPaintListening(control);
					}
					else
					{
						foreach (Control control in monitoredControls)
							StopPaintListening(control);
					}

					Update();
				}
			}
		}
		
		/// <summary>
		/// Gets a list of drawing objects that is handled by the controller.
		/// </summary>
		public DrawingList<D> List
		{
			get { return stack; }
		}
		
		public virtual bool EnableDraw
		{
			// With no drawings, drawing counts as disabled whatever the stack's own visibility is.
			get { return drawings.Count > 0 && stack.Visible; }
			set { stack.Visible = value; }
		}

		public int Updating { get { return updating; } }


		#endregion

		#region Constructors

		public Controller()
		{
			stack = new DrawingList<D>(drawings);
		}
		public Controller(string name)
		{
			stack = new DrawingList<D>(drawings);
			Name = name;
		}
		public Controller(Control control)
		{
			stack = new DrawingList<D>(drawings);
			AddControl(control);
		}
		public Controller(string name, Control control)
		{
			stack = new DrawingList<D>(drawings);
			Name = name;
			AddControl(control);
		}

		#endregion

		#region Disposal
		protected override void Cleanup()
		{
			base.Cleanup();

			// Subscribers are dropped before Clear, so disposing the drawings raises no enter,
			// leave, hover or click events.
			DrawingEnter = null; DrawingLeave = null; DrawingHover = null; DrawingClick = null;

			// Detaches each drawing before disposing it, so a drawing's own cleanup does not call
			// back into RemoveDrawing here.
			Clear();   // dispose all DrawingBase contained, therefore dispose controller also
		}

		#endregion





		#region Painting

		protected override void BeginListening(Control control)
		{
			base.BeginListening(control);

			if (autoPaintEnabled)
				BeginPaintListening(control);
		}

		protected override void StopListening(Control control)
		{
			base.StopListening(control);

			// Unhooks without checking autoPaintEnabled; removing a handler that was never added
			// has no effect.
			StopPaintListening(control);
		}

		protected virtual void BeginPaintListening(Control control)
		{
			if (control == null) return;
			Dundas.Charting.WinControl.Chart chart = control as Dundas.Charting.WinControl.Chart;
			if (chart != null)
			{
				// Charts are painted on PrePaint (under the chart) or PostPaint (over it). Other
				// controls use their Paint event.
				if (prepaintCharts)
					chart.PrePaint += new Dundas.Charting.WinControl.PaintEventHandler(this.HandleChartPaint);
				else chart.PostPaint += new Dundas.Charting.WinControl.PaintEventHandler(this.HandleChartPaint);
			}
			else control.Paint += new System.Windows.Forms.PaintEventHandler(this.HandlePaint);
		}
		
		protected virtual void StopPaintListening(Control control)
		{
			if (control == null) return;
			Dundas.Charting.WinControl.Chart chart = control as Dundas.Charting.WinControl.Chart;
			if (chart != null)
			{
				// Both chart events are unhooked because the handler may sit on either one,
				// depending on prepaintCharts.
				chart.PrePaint -= new Dundas.Charting.WinControl.PaintEventHandler(this.HandleChartPaint);
				chart.PostPaint -= new Dundas.Charting.WinControl.PaintEventHandler(this.HandleChartPaint);
			}
			else control.Paint -= new System.Windows.Forms.PaintEventHandler(this.HandlePaint);
		}
		
		protected override void ClearState()
		{
			base.ClearState();

			// Cached hit indexes go stale whenever the list is cleared or reordered.
			hit = prevHit = -1;
		}

		#endregion



		#region Methods

		#region Public

		/// <summary>
		/// Adds an object to the controller.
		/// </summary>
		/// <returns>True if success.</returns>
		public virtual bool Add(D drawing)
		{
			// Duplicates are rejected, so each drawing is stored at most once and has a single
			// owning controller.
			if (!drawings.Contains(drawing))
			{
				drawings.Add(drawing);
				drawing.Controller = this;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes an object from the controller.
		/// </summary>
		/// <returns>True if success.</returns>
		public virtual bool Remove(D drawing)
		{
			if (drawings.Remove(drawing))
			{
				hit = prevHit = -1;
				drawing.Controller = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears all objects in the controller.
		/// </summary>
		/// <returns>True if success.</returns>
		public virtual bool Clear()
		{
			// Hit state is reset first because the old indexes point into the list that is about
			// to be replaced.
			ClearState();
			if (drawings.Count > 0)
			{
				List<D> oldDrawings = drawings;
				// The list is swapped before disposing. Each disposal would otherwise call
				// RemoveDrawing and change the list while it is being looped over.
				drawings = new List<D>();     // rather than use: for each in drawings Remove(drawing)
				stack = new DrawingList<D>(drawings);
				for (int i=0; i<oldDrawings.Count; i++)
					if (oldDrawings[i] != null)
					{
						oldDrawings[i].Controller = null;  // prevent drawing trigger controller without event handling 
						oldDrawings[i].Dispose();
					}
				// Refresh does nothing inside a BeginUpdate block, so the cleared view shows when
				// the outermost EndUpdate runs.
				Refresh();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reorders all objects in the controller.
		/// </summary>
		public virtual void Reorder(int[] map)
		{
			// Hit indexes refer to the old order, so they are discarded before reordering.
			ClearState();
			stack.Reorder(map);
		}


		public bool CheckVisible(int index)
		{
			// Out-of-range indexes and a disabled controller both give false instead of throwing.
			return (EnableDraw && index >= 0 && index < drawings.Count) ? drawings[index].Visible : false;
		}

		/// <summary>
		/// Draws all drawing objects.
		/// </summary>
		public bool DrawAll(Graphics g, System.Drawing.RectangleF clip, int z, int t, float scale)
		{
			return stack.Draw(g, clip, z, t, scale);
		}
		/// <summary>
		/// Draws the drawing object with the specified index.
		/// </summary>
		public virtual bool Draw(int index, Graphics g, RectangleF clip, int z, int t, float scale)
		{
			return stack.Draw(index, g, clip, z, t, scale);
		}

		/// <summary>
		/// Gets the bounds of the drawing objects.
		/// </summary>
		protected virtual RectangleF GetBounds(int z, int t, float scale)
		{
			return stack.GetBounds(z, t, scale);
		}

		/// <summary>
		/// Tests whether a point intersects with controller drawings.
		/// </summary>
		protected virtual int HitTest(PointF pt, int z, int t, float scale, float minTarget)
		{
			// prevHit is recorded before hit is overwritten; UpdateMouseOver compares the two to
			// choose which events to raise.
			this.prevHit = this.hit;
			this.hit = stack.GetDrawingIndexAt(pt, z, t, scale, minTarget);
			return this.hit;
		}
		/// <summary>
		/// Tests whether a point intersects with controller drawings.
		/// </summary>
		protected virtual int HitTest(PointerEventArgs e)
		{
			// The minimum target is scaled into world units, so the clickable area stays the same
			// size on screen at any zoom. With a setting of 8 and a scale of 2, the target is 4
			// world units.
			return HitTest(e.WorldLoc, e.Z, e.T, e.WorldScale, Settings.MinimumMouseTarget / e.WorldScale);
		}


		#endregion



		#region Helper

		protected virtual void InvalidateControl(Control control, RectangleF area)
		{
			// The IRenderer check comes first because a renderer also passes the Control test. It
			// needs world coordinates, not pixels.
			if (control is IRenderer)   // can be inside layout corner in a WPF, so check this first
				((IRenderer)control).InvalidateWorld(area);
			else if (control is Dundas.Charting.WinControl.Chart)
				((Dundas.Charting.WinControl.Chart)control).Invalidate();
			else control.Invalidate(DrawUtil.RoundOut(area));
		}

		protected virtual void RefreshControl(Control control)
		{
			try
			{ FormsUtil.Refresh(control); }
			catch (OverflowException x) 
			{ 
				Msg.ErrorWithData("Drawing error", x);
			}
		}
		#endregion


		#region Public

		/// <summary>
		/// Invalidates the client area in the associated control.
		/// </summary>
		public void Invalidate(Rectangle area)
		{
			for (int i=0; i<monitoredControls.Count; i++)
				InvalidateControl(monitoredControls[i], area);
		}
		/// <summary>
		/// Invalidates the client area in the associated control.
		/// </summary>
		public void Invalidate(RectangleF area)
		{
			for (int i=0; i<monitoredControls.Count; i++)
				InvalidateControl(monitoredControls[i], area);
		}
		/// <summary>
		/// Invalidates the client area in the associated control.
		/// </summary>
		public void Invalidate()
		{
			for (int i=0; i<monitoredControls.Count; i++)
				FormsUtil.Invalidate(monitoredControls[i]);
		}

		/// <summary>
		/// Synchronous update.
		/// </summary>
		public void Update()
		{
			if (updating > 0) return;  // updating
			for (int i=0; i<monitoredControls.Count; i++)
				monitoredControls[i].Update();
		}

		/// <summary>
		/// Asynchronous update.
		/// </summary>
		public void Refresh()
		{
			if (updating > 0) return;  // updating
			for (int i=0; i<monitoredControls.Count; i++)
				RefreshControl(monitoredControls[i]);
		}


		public void BeginUpdate()
		{
			updating++;
		}
		public bool EndUpdate()
		{
			return EndUpdate(true);
		}
		/// <summary>
		/// Extra EndUpdate calls never push the counter below zero. Only the call that brings it to
		/// zero can refresh; it returns true only when it does.
		/// </summary>
		public bool EndUpdate(bool refresh)
		{
			if (updating > 0) updating--;
			if (updating == 0)
			{
				if (refresh)
				{
					this.Refresh();
					return true;
				}
			}

			return false;
		}
		#endregion

		#endregion

		#region Handlers

		/// <summary>
		/// Called when a mouse moves over a control.
		/// </summary>
		protected override void OnMouseMove(PointerEventArgs e, float xOffset, float yOffset)
		{
			UpdateMouseOver(e);
		}
		/// <summary>
		/// Called when a mouse enters a control.
		/// </summary>
		protected override void OnMouseEnter(PointerEventArgs e)
		{
			UpdateMouseOver(e);
		}
		/// <summary>
		/// Called when a mouse leaves a control.
		/// </summary>
		protected override void OnMouseLeave(PointerEventArgs e)
		{
			// Hands over a location that should hit no drawing, so a leave is raised for the one
			// that was last under the pointer.
			if (hit != -1)
				UpdateMouseOver(PointerEventArgs.MinLocation);
		}

		/// <summary>
		/// Called when a mouse is clicked over a control.
		/// </summary>
		protected override void OnMouseClick(PointerEventArgs e)
		{
			// Relies on the last mouse move; a click with no current hit raises nothing.
			if (hit != -1)
				OnDrawingClick(e);
		}


		protected virtual void UpdateMouseOver(PointerEventArgs e)
		{
			// get mouse position 
			HitTest(e);

			// differentiate drawing states
			if (prevHit == hit)
			{
				if (prevHit != -1)
					OnDrawingHover(e);
			}
			else
			{   // change of hover state
				if (prevHit != -1)
					OnDrawingLeave(e);
				if (hit != -1)
					OnDrawingEnter(e);
			}
		}


		protected virtual void OnDrawingEnter(PointerEventArgs e)
		{
			if (hit < 0 || hit >= drawings.Count) return;
			if (DrawingEnter != null)
				DrawingEnter(drawings[hit], e);
		}
		protected virtual void OnDrawingLeave(PointerEventArgs e)
		{
			if (prevHit < 0 || prevHit >= drawings.Count) return;
			if (DrawingLeave != null)
				DrawingLeave(drawings[prevHit], e);
		}
		/// <summary>
		/// Does not check bounds as enter and leave do; it relies on hit having just been set by
		/// the latest hit test.
		/// </summary>
		protected virtual void OnDrawingHover(PointerEventArgs e)
		{
			if (DrawingHover != null)
				DrawingHover(drawings[hit], e);
		}
		protected virtual void OnDrawingClick(PointerEventArgs e)
		{
			if (DrawingClick != null)
				DrawingClick(drawings[hit], e);
		}

		#endregion








		public Form FindForm()
		{
			Control control = Control;
			return control == null ? null : control.FindForm();
		}



		#region Paint Handlers

		protected void HandlePaint(object sender, PaintEventArgs e)
		{
			IRenderer renderer = sender as IRenderer;
			if (renderer != null)
				stack.Draw(e.Graphics, renderer.MapToWorld(e.ClipRectangle), renderer.Z, renderer.T, renderer.ScaleFactor);
			else stack.Draw(e.Graphics, e.ClipRectangle, 0, 0, 1f);
		}


		protected void HandleChartPaint(object sender, ChartPaintEventArgs e)
		{
			Graphics g = e.ChartGraphics.Graphics;
			stack.Draw(g, g.ClipBounds, 0, 0, 1f);
		}

		#endregion

		#region IController Implementation

		Control IController.FindHost()
		{
			return Control;
		}
		bool IController.AddDrawing(IDrawing drawing)
		{
			return Add((D)drawing);
		}
		bool IController.RemoveDrawing(IDrawing drawing)
		{
			return Remove((D)drawing);
		}

		#endregion
	}
}
