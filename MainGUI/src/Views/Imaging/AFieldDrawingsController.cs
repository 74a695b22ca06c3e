/*
 * Extends the drawing controller to two levels: each top-level drawing is a group of inner
 * drawings tied to a field, and hit testing first finds a group, then reads that group's last
 * inner hit index. With a gallery attached, its moused view picks the group directly; otherwise
 * the groups are searched in list order. Inner enter, leave and click events fire after the
 * matching group-level handling. Config blocks nest over the base update counter, and the commit
 * step runs only when the outermost block closes with commit set.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using ValbeVio.MainGUI.Utility;
using DravoNia.Utility;
using DravoNia.Imaging;



namespace ValbeVio.MainGUI.Views.Imaging
{
	public abstract class AFieldDrawingsController<D1, D2> : Controller<D1> 
		where D1 : AFieldDrawingsGroup<D2> 
		where D2 : class, IDrawing
	{

		protected FieldGallery gallery = null;

		/// <summary>
		/// Nesting depth of BeginConfig calls; each level also holds one level of the base update
		/// counter.
		/// </summary>
		protected int updatingConfig = 0;

		public FieldGallery Gallery { get { return gallery; } }

		protected D1 hitGroup = default(D1);
		protected D1 lastHitGroup = default(D1);
		protected int innerhit = -1;
		protected int prevInnerHit = -1;

		public AFieldDrawingsController() { }
		public AFieldDrawingsController(string name) : base(name) { }
		public AFieldDrawingsController(FieldGallery control) : base(control) { gallery = control; }
		public AFieldDrawingsController(string name, FieldGallery control) : base(name, control) { gallery = control; }

		protected override void ClearState()
		{
			base.ClearState();

			hitGroup = default(D1);
			innerhit = prevInnerHit = -1;
		}


		public D1 CurrentView { get { return hitGroup; } }
		public D1 LastView { get { return lastHitGroup; } }
		public Field CurrentFov { get { return (this.hitGroup != null) ? this.hitGroup.Fov : null; } }
		public D2 CurrentOverlay
		{
			get
			{
				if ((this.hit >= 0) && (this.hit < drawings.Count))
				{
					D1 view = drawings[this.hit];
					return view.LastHit;
				}
				else return default(D2);
			}
		}



		public void BeginConfig()
		{
			updatingConfig++;
			this.BeginUpdate();
		}
		
		public bool EndConfig()
		{
			return this.EndConfig(true);
		}
		/// <summary>
		/// Always calls EndUpdate once to match BeginConfig. Example: after two BeginConfig calls,
		/// the first EndConfig drops the depth to 1 and ends the update without a refresh; the
		/// second reaches 0, commits and refreshes. Returns true only when the commit ran.
		/// </summary>
		public bool EndConfig(bool commit)
		{
			if (updatingConfig > 0) updatingConfig--;
			if (updatingConfig == 0)
			{
				if (commit)
				{
					CommitConfigInternal();
					this.EndUpdate(true);
					return true;
				}
			}
			this.EndUpdate(false);
			return false;
		}
		/// <summary>
		/// Does nothing inside an open config block, because the closing EndConfig commits.
		/// Otherwise the update block holds back repaints during the commit, and one refresh
		/// follows when the counter returns to zero.
		/// </summary>
		public void CommitConfig()
		{
			if (updatingConfig > 0) return;
			this.BeginUpdate();
			CommitConfigInternal();
			this.EndUpdate(true);
		}

		protected abstract void CommitConfigInternal();
		
		public abstract void Init();


		/// <summary>
		/// Any control that is not a FieldGallery sets gallery to null, which switches hit testing
		/// to the sequential search.
		/// </summary>
		public override bool AddControl(Control control)
		{
			this.gallery = control as FieldGallery;
			return base.AddControl(control);
		}





		protected override int HitTest(PointF pt, int z, int t, float scale, float minTarget)
		{
			prevHit = hit;
			hit = -1;   // reset before search
			hitGroup = default(D1);

			// In the gallery branch, hitGroup stays set to the moused view even when the point
			// misses it, so CurrentView follows the view under the mouse. In the loop branch, when
			// nothing is hit, it is left at the last group tried. ClearState never resets
			// lastHitGroup.
			if (this.gallery != null)
			{
				int index = gallery.MousedView;
				// The early return still moves the inner hit into prevInnerHit and clears innerhit.
				if (index < 0 || index >= drawings.Count) { prevInnerHit = innerhit; innerhit = -1; return (-1); }
				hitGroup = drawings[index];
				lastHitGroup = drawings[index];
				hit = hitGroup.HitTest(pt, z, t, scale, minTarget) ? index : -1;
			}
			else
			{
				int i = 0;
				foreach (D1 group in drawings)
				{
					this.hitGroup = group;
					lastHitGroup = group;
					if (hitGroup.HitTest(pt, z, t, scale, minTarget))
					{
						hit = i;
						break;
					}
					i++;
				}
			}

			// Secondly search enclosed drawing
			prevInnerHit = innerhit;
			// When no group is hit, the inner index is -1.
			innerhit = (hit >= 0 && hit < drawings.Count) ? drawings[hit].List.LastHit : -1;

			return hit;
		}






		protected override void UpdateMouseOver(PointerEventArgs e)
		{
			base.UpdateMouseOver(e);
			// Also fires when the group changes but the inner index does not. For example, moving
			// from inner 0 of group 2 to inner 0 of group 3 leaves the old item and enters the new
			// one.
			if (prevInnerHit != innerhit || prevHit != hit)
			{   // change of hover state
				if (prevInnerHit != -1)
					OnInnerDrawingLeave(e);
				if (innerhit != -1)
					OnInnerDrawingEnter(e);
			}
		}



		protected virtual void OnInnerDrawingEnter(PointerEventArgs e)
		{
			if (hit < 0 || hit >= drawings.Count) return;
			D1 group = drawings[hit];
			if (innerhit < 0 || innerhit >= group.List.Count) return;
			if (InnerDrawingEnter != null) 
				InnerDrawingEnter(group.List[innerhit], e);
		}
		protected virtual void OnInnerDrawingLeave(PointerEventArgs e)
		{
			// Reads prevHit and prevInnerHit, so the leave event receives the drawing that was
			// under the pointer before, taken from its old group.
			if (prevHit < 0 || prevHit >= drawings.Count) return;
			D1 group = drawings[prevHit];
			if (prevInnerHit < 0 || prevInnerHit >= group.List.Count) return;
			if (InnerDrawingLeave != null)
				InnerDrawingLeave(group.List[prevInnerHit], e);
		}
		protected override void OnDrawingClick(PointerEventArgs e)
		{
			// Raises the group click first; the inner click follows only if an inner drawing is
			// also hit.
			base.OnDrawingClick(e);
			if (hit < 0 || hit >= drawings.Count) return;
			D1 group = drawings[hit];
			if (innerhit < 0 || innerhit >= group.List.Count) return;
			if (InnerDrawingClick != null)
				InnerDrawingClick(group.List[innerhit], e);
		}




		#region Events



		public event EventHandler<PointerEventArgs> InnerDrawingEnter;
		public event EventHandler<PointerEventArgs> InnerDrawingLeave;
		public event EventHandler<PointerEventArgs> InnerDrawingClick;

		#endregion
	}
}
