/*
 * Turns mouse drags on a control into rubber-band rectangle selections. Mouse-down records the
 * origin, and mouse-move rebuilds a normalized rectangle, redrawing it once its width or height
 * exceeds MinSize. Mouse-up raises SelectionMade with the rectangle, or NoSelectionMade for a
 * short or flat drag, then resets. Positions are divided by the control's ScaleFactor. A Dundas
 * Chart is drawn on through PostPaint and refreshed through FormsUtil; other controls use Paint
 * and Invalidate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DravoNia.Utility;

using Point = System.Drawing.Point;
using Dundas.Charting.WinControl;

namespace ValbeVio.MainGUI.Utility
{
	public class RubberbandSelector
	{
		#region Events

		event MouseEventHandler noSelectionMade;
		public event MouseEventHandler NoSelectionMade
		{
			add { noSelectionMade += value; }
			remove { noSelectionMade -= value; }
		}

		event SelectionEventHandler selectionMade;
		public event SelectionEventHandler SelectionMade
		{
			add { selectionMade += value; }
			remove { selectionMade -= value; }
		}

		#endregion

		#region Mouse Event Handlers

		//local variables
		protected MouseEventHandler m_handleMouseDown;
		protected MouseEventHandler m_handleMouseUp;
		protected MouseEventHandler m_handleMouseMove;
		protected System.Windows.Forms.PaintEventHandler m_handlePaint;
		protected Dundas.Charting.WinControl.PaintEventHandler m_handleChartPaint;
		protected Rectangle m_currRect = Rectangle.Empty;
        protected System.Windows.Forms.Control m_control;
		protected Pen m_selRectPen = new Pen(Color.Gray, 1.0f);
		protected bool m_mousePressed = false;
		protected bool m_isChart;

		//handle input
		public bool Enabled
		{
			get
			{
				return m_bEnabled;
			}
			// A change clears drag state and attaches or detaches the handlers, which set
			// m_bEnabled themselves; assigning the current value does nothing.
			set
			{
				if (value != m_bEnabled)
				{
					this.Reset();
					if (value)
						this.HookupEvents();
					else
						this.RemoveEvents();
				}
			}
		}
		protected bool m_bEnabled = true;
        public System.Windows.Forms.Control Control
		{
			get
			{
				return m_control;
			}
			// Handlers move from the old control to the new one; because HookupEvents sets
			// m_bEnabled, the selector ends up enabled.
			set
			{
				if (!m_control.Equals(value))
				{
					RemoveEvents();
					m_control = value;
					HookupEvents();
				}
			}
		}

		/// <summary>
		/// Returns 1.0 unless the control implements IRenderer.
		/// </summary>
		protected float ScaleFactor
		{
			get
			{
				IRenderer r = m_control as IRenderer;
				return r == null ? 1.0f : r.ScaleFactor;
			}
		}
		/// <summary>
		/// Drag threshold in scaled coordinates: if the system drag width is 4, MinSize is 2 and
		/// drawing starts once width or height reaches 3.
		/// </summary>
		public int MinSize = (SystemInformation.DragSize.Width / 2);

		#endregion

		public RubberbandSelector(System.Windows.Forms.Control control)
		{
			this.m_handleMouseUp = new MouseEventHandler(this.HandleMouseUp);
			this.m_handleMouseDown = new MouseEventHandler(this.HandleMouseDown);
			this.m_handleMouseMove = new MouseEventHandler(this.HandleMouseMove);
			this.m_handlePaint = new System.Windows.Forms.PaintEventHandler(this.HandlePaint);
			this.m_handleChartPaint = new Dundas.Charting.WinControl.PaintEventHandler(this.HandleChartPaint);
			this.m_selRectPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
			this.m_control = control;
			this.HookupEvents();
		}

		/// <summary>
		/// This function is used to set the color of the selection pen.
		/// </summary>
		/// <param name="penColor"></param>
		public void SelectionPen(Color penColor)
		{
			if (this.m_selRectPen != null)
			{
				this.m_selRectPen.Color = penColor;
			}
		}

		/// <summary>
		/// Common stuff for initial state.
		/// </summary>
		protected void Reset()
		{
			m_currRect = Rectangle.Empty;
            m_prevRect = Rectangle.Empty;
            m_paintRect = Rectangle.Empty;
            m_origPoint = DrawUtil.NaPoint;
            m_mousePressed = false;
            passedMinSize = false;
		}
        protected Rectangle m_prevRect = Rectangle.Empty;
        protected Rectangle m_paintRect = Rectangle.Empty;
        protected Point m_origPoint = DrawUtil.NaPoint;

        /// <summary>
        /// Stays false until a drag first exceeds MinSize; painting and the SelectionMade path both
        /// depend on it.
        /// </summary>
        protected bool passedMinSize;

		/// <summary>
		/// Takes care of hooking up the events.  Called when enabling the tool or changing/assigning
		/// a new control.  Must remove the events from the current control prior to calling.
		/// </summary>
		protected void HookupEvents()
		{
			m_bEnabled = true;
			m_control.MouseDown += m_handleMouseDown;
			m_control.MouseUp += this.m_handleMouseUp;
			m_control.MouseMove += this.m_handleMouseMove;
			// m_isChart picks the refresh path used by the mouse handlers.
			if (m_control is Chart)
			{
				m_isChart = true;
				Chart chart = m_control as Chart;
				chart.PostPaint += this.m_handleChartPaint;
			}
			else
			{
				m_isChart = false;
				m_control.Paint += this.m_handlePaint;
			}
		}
		/// <summary>
		/// Removes the events.  Called prior to disabling the tool or replacing it with a new
		/// control.  Should call the HookupEvents after calling this method.
		/// </summary>
		protected void RemoveEvents()
		{
			m_bEnabled = false;
			if (m_control == null)
				return;
			m_control.MouseDown -= m_handleMouseDown;
			m_control.MouseUp -= this.m_handleMouseUp;
			m_control.MouseMove -= this.m_handleMouseMove;
			if (m_control is Chart)
			{
				m_isChart = true;
				Chart chart = m_control as Chart;
				chart.PostPaint -= this.m_handleChartPaint;
			}
			else
			{
				m_isChart = false;
				m_control.Paint -= this.m_handlePaint;
			}
		}

		/// <summary>
		/// Normalizes two corners whichever way the drag went: (10,20) to (4,25) gives X 4, Y 20,
		/// width 6, height 5.
		/// </summary>
		protected void SetCurrentRect(Point p1, Point p2)
		{
			m_currRect.X = Math.Min(p1.X, p2.X);
			m_currRect.Y = Math.Min(p1.Y, p2.Y);
			m_currRect.Width = Math.Abs(p1.X - p2.X);
			m_currRect.Height = Math.Abs(p1.Y - p2.Y);
		}

		protected void HandleChartPaint(object sender, ChartPaintEventArgs e)
		{
			DoPaint(e.ChartGraphics.Graphics);
		}

		protected void HandlePaint(object sender, PaintEventArgs e)
		{
			DoPaint(e.Graphics);
		}
		protected void DoPaint(Graphics g)
		{
			if (!passedMinSize)
				return;

			if (m_mousePressed)
			{
				// Dividing by ScaleFactor keeps the outline about 0.8 pixels wide if the graphics
				// is scaled by the same factor.
				m_selRectPen.Width = 0.8f / ScaleFactor;
				g.DrawRectangle(m_selRectPen, m_currRect);
			}
		}
		protected void HandleMouseMove(object sender, MouseEventArgs e)
		{
			if (m_mousePressed)
			{
				Point newPoint = new Point((int)(e.X/ScaleFactor), (int)(e.Y/ScaleFactor));
				this.SetCurrentRect(m_origPoint, newPoint);

				if (!passedMinSize)
				{
					passedMinSize = ((m_currRect.Width > MinSize) ||
						(m_currRect.Height > MinSize));
					if (!passedMinSize)
						return;
				}
                // Converts back to pixels with a 2-pixel margin on each side so the whole outline
                // gets repainted: scale 2 and rect (10,20,30,5) give (18,38,64,14).
                m_paintRect.X = (int)(Math.Floor(m_currRect.X * ScaleFactor)) - 2;
                m_paintRect.Y = (int)(Math.Floor(m_currRect.Y * ScaleFactor)) - 2;
                m_paintRect.Width = (int)(Math.Ceiling(m_currRect.Width * ScaleFactor)) + 4;
                m_paintRect.Height = (int)(Math.Ceiling(m_currRect.Height * ScaleFactor)) + 4;
				// On the first drawn move there is no previous rectangle, so the union covers only
				// the current one.
				if (m_prevRect == Rectangle.Empty)
					m_prevRect = m_paintRect;
				if (!m_isChart)
				{
					// The union repaints both the old and the new outline; Update paints at once
					// rather than waiting for the message queue.
					m_control.Invalidate(Rectangle.Union(this.m_paintRect, m_prevRect));
					m_control.Update();
				}
				else
				{
					Chart chart = m_control as Chart;
					if (chart != null)
						FormsUtil.Refresh(chart);
				}
				m_prevRect = m_paintRect;
			}
		}

		protected void HandleMouseDown(object sender, MouseEventArgs e)
		{
			m_origPoint.X = (int)(e.X / ScaleFactor);
			m_origPoint.Y = (int)(e.Y / ScaleFactor);
			m_mousePressed = true;
		}
		protected void HandleMouseUp(object sender, MouseEventArgs e)
		{
			m_mousePressed = false;
			if (passedMinSize)
			{
				
				// m_mousePressed is already false, so this repaint erases the outline.
				if (!m_isChart)
				{
					m_control.Invalidate(m_paintRect);
					m_control.Update();
				}
				else
				{
					Chart chart = m_control as Chart;
					if (chart != null)
						FormsUtil.Refresh(chart);
				}
				// A drag past MinSize in one direction can still be flat in the other, which
				// counts as no selection.
				if (m_currRect.Width == 0 || m_currRect.Height == 0)
				{
					if (noSelectionMade != null)
						noSelectionMade(this, e);
				}
				else
				{
					// The rectangle is in scaled coordinates, while the point is the raw mouse
					// position.
					if (selectionMade != null)
						selectionMade(this, new SelectionEventArgs(m_currRect, new Point(e.X, e.Y)));
				}
			}
			else
			{
				if (noSelectionMade != null)
					noSelectionMade(this, e);
			}
			Reset();
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only an explicit Dispose detaches handlers, frees the pen and drops subscribers; the
		/// finalizer path touches nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.RemoveEvents();
				if (this.m_selRectPen != null)
					this.m_selRectPen.Dispose();
				this.noSelectionMade = null;
				this.selectionMade = null;
			}
		}
		~RubberbandSelector()
		{
			Dispose(false);
		}
		#endregion

	}
}
