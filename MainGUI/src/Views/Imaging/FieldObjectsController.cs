/*
 * Keeps one objects view per gallery field and pushes display settings to them. The setters for
 * coloring, field colors, labels, object labeling and line width act only on a change and then
 * call CommitConfig. ShowSelectedOnly only invalidates. CommitConfigInternal calls Update(false)
 * on each view. SortSelected reorders the overlays inside each view.
 */
namespace ValbeVio.MainGUI.Views.Imaging
{
	[DravoNia.Modeling.Documentation.Spec(44)]
	public class FieldObjectsController : AFieldDrawingsController<FieldObjectsView, FeatureOverlay2>
	{
		private bool showSelectedOnly;

		private bool colorByFov;

		private System.Collections.Hashtable fovColors;

		private bool enableLabels;

		private bool enableObjLabeling;

		private FeatureColoringMode featureColoring;

		private DravoNia.Imaging.ObjectLabel activeLabel = new DravoNia.Imaging.ObjectLabel();

		private int lineWidth = -1;

		public FeatureColoringMode FeatureColoring
		{
			get
			{
				return featureColoring;
			}
			set
			{
				if (featureColoring != value)
				{
					featureColoring = value;
					CommitConfig();
				}
			}
		}

		public bool ShowSelectedOnly
		{
			get
			{
				return showSelectedOnly;
			}
			set
			{
				if (showSelectedOnly != value)
				{
					showSelectedOnly = value;
					Invalidate();
				}
			}
		}

		public bool ColorByFov
		{
			get
			{
				return colorByFov;
			}
			set
			{
				if (colorByFov != value)
				{
					colorByFov = value;
					CommitConfig();
				}
			}
		}

		public System.Collections.Hashtable FovColors
		{
			get
			{
				// The table is created on first read. The setter compares references, so editing
				// the returned table in place does not commit.
				if (fovColors == null)
				{
					fovColors = new System.Collections.Hashtable();
				}
				return fovColors;
			}
			set
			{
				if (fovColors != value)
				{
					fovColors = value;
					CommitConfig();
				}
			}
		}

		public bool EnableLabels
		{
			get
			{
				return enableLabels;
			}
			set
			{
				if (enableLabels != value)
				{
					enableLabels = value;
					CommitConfig();
				}
			}
		}

		public DravoNia.Imaging.ObjectLabel ActiveLabel
		{
			get
			{
				return activeLabel;
			}
			set
			{
				activeLabel = value;
				// A non-null label also turns labels on, which commits through EnableLabels.
				// Assigning null leaves EnableLabels unchanged.
				if (value != null)
				{
					EnableLabels = true;
				}
			}
		}

		public bool EnableObjLabeling
		{
			get
			{
				return enableObjLabeling;
			}
			set
			{
				if (enableObjLabeling != value)
				{
					enableObjLabeling = value;
					CommitConfig();
				}
			}
		}

		public int LineWidth
		{
			get
			{
				return lineWidth;
			}
			set
			{
				if (lineWidth != value)
				{
					lineWidth = value;
					CommitConfig();
				}
			}
		}

		public FieldObjectsController()
			: base("Objects")
		{
		}

		public FieldObjectsController(string name)
			: base(name)
		{
		}

		public FieldObjectsController(FieldGallery control)
			: base("Objects", control)
		{
		}

		public FieldObjectsController(string name, FieldGallery control)
			: base(name, control)
		{
		}

		public override void Init()
		{
			// The views are rebuilt from scratch: existing views are cleared, one view is added
			// per gallery item, then Refresh runs.
			Clear();
			foreach (DravoNia.Imaging.Field item in gallery.Items)
			{
				Add(new FieldObjectsView(item));
			}
			Refresh();
		}

		protected override void CommitConfigInternal()
		{
			foreach (FieldObjectsView drawing in drawings)
			{
				drawing.Update(false);
			}
		}

		public virtual void SortSelected()
		{
			for (int i = 0; i < stack.Count; i++)
			{
				// Null views are skipped. The overlays are walked from the last index down, and a
				// selected one is moved only after an unselected one has been seen at a higher
				// index. Example: for [selected, unselected, selected], only index 0 goes to
				// MoveToTop.
				bool allSelectedAbove = true;
				FieldObjectsView fieldObjectsView = stack[i];
				if (fieldObjectsView == null)
				{
					continue;
				}
				MainGUI.Utility.DrawingList<FeatureOverlay2> drawingList = fieldObjectsView.List;
				for (int pos = drawingList.Count - 1; pos >= 0; pos--)
				{
					if (drawingList[pos].Selected)
					{
						if (!allSelectedAbove)
						{
							drawingList.MoveToTop(pos);
						}
					}
					else
					{
						allSelectedAbove = false;
					}
				}
			}
		}
	}
}
