/*
 * A gallery tool for drawing a freehand spine-edit shape over a field that holds a dendrite. On
 * activation it looks up the first dendrite in the active field of the enclosing RecognitionFrame,
 * and it will not switch on without one. A left click inside the field then starts a
 * SpineEditShape at the clicked point, each drag step appends a point, and the drawing loop paints
 * the current overlay. Mouse-up goes to HandleMouseUp through a handler attached in Init and
 * detached on deactivation.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using ValbeVio.MainGUI.Views.Imaging;
using SVCell.ZenreRo.Neuron;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace SVCell.ZenreRo.Tool
{
    public class SpineEditTool:GalleryToolUIBase
    {
        public SpineEditTool()
        {
        }

        private bool _handlersSetup;
        private float _lineWidth = 1.5f;

        private SpineEditOverlay _currentOverlay;
        private Dendrite _dendrite;

        /// <summary>
        /// Setting the current value again does nothing. Without a dendrite the tool shows a
        /// message and sets Active to false, which runs the else branch to reset the cursor, clear
        /// state and detach the handler.
        /// </summary>
        public override bool Active
        {
            get { return InputEnabled; }
            set
            {
                if (value == InputEnabled) return;
                InputEnabled = value;
                if(value)
                {
                    RecognitionFrame rFrame = gallery.FindForm() as RecognitionFrame;
                    if (rFrame == null || rFrame.ActiveFov == null) return;

                    // Only the first object whose ConfocalType is DENDRITE is used; the as-cast
                    // gives null if that object is not a Dendrite.
                    _dendrite = rFrame.ActiveFov.Objects.FirstOrDefault(x => x.ConfocalType == ConfocalType.DENDRITE) as Dendrite;
                    if(_dendrite == null)
                    {
                        MessageBox.Show("No dendrite detected. This tool can't be activated withouth an dendrite present.");
                        Active = false;
                        return;
                    }

                    gallery.ActiveTool = this;
                    gallery.Cursor = Cursors.Cross;
                    Init();
                }
                else
                {
                    inputEnabled = false;
                    gallery.Cursor = Cursors.Default;
                    Clear();
                    // ActiveTool is reset only while it still points at this tool, so a tool that
                    // has already taken over keeps its place.
                    if (gallery.ActiveTool == this)
                        gallery.ActiveTool = null;
                    setupHandlers(false);
                }
            }
        }

        public override string Name
        {
            get { return "Spine Edit Tool"; }
        }

        protected override void OnMouseDown(PointerEventArgs e)
        {
            base.OnMouseDown(e);
            OnMouseDownExposed(e);
        }

        /// <summary>
        /// Acts only on left clicks inside a field view. It selects the clicked field if it is not
        /// already selected and passes that selection to the frame, then maps the click to field
        /// coordinates. It starts a new shape only if none is in progress, so later clicks do not
        /// replace the current one.
        /// </summary>
        public void OnMouseDownExposed(PointerEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            //create new shape if clicked on the tool canvas
            int locale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);       //svcellnotranslation
            if (locale == -1) return;
            Field activeField = gallery.GetFieldView(locale).Fov;

            RecognitionFrame rFrame = gallery.FindForm() as RecognitionFrame;
            if (rFrame == null) return;

            if (!ArrayUtil.Contains(gallery.SelectedFovs, activeField))
            {
                gallery.SelectedFovs = new Field[] { activeField };
                rFrame.SelectedFovs = gallery.SelectedFovs;
            }
            PointF clickedPos = gallery.MapToFov(e.Location);
            if (!isWithinCurrentGalleryBounds(clickedPos)) return;

            // PointF.IsEmpty is true at (0, 0), so a click exactly on the field origin is ignored.
            if (!InputEnabled || clickedPos.IsEmpty) return;
            if (_currentOverlay == null)
                CreateMaskShape(clickedPos, locale);
        }
        protected override void OnMouseDrag(PointerEventArgs e, float xOffset, float yOffset)
        {
            OnMouseDragExposed(e, xOffset, yOffset);
        }

        public void OnMouseDragExposed(PointerEventArgs e, float xOffset, float yOffset)
        {
            base.OnMouseDrag(e, xOffset, yOffset);
            // Points are appended only while a shape exists, that is after a mouse-down has
            // created one, and only when the mapped point lies inside the field.
            if (!InputEnabled || _currentOverlay == null) return;
            PointF clickedPos = gallery.MapToFov(e.Location);
            if (!isWithinCurrentGalleryBounds(clickedPos)) return;
            AppendPointToOverlay(clickedPos);
        }

        private void AppendPointToOverlay(PointF p2)
        {
            // Points that DrawUtil.IsNaPoint flags are dropped; each accepted point triggers a
            // repaint.
            if (_currentOverlay == null || DrawUtil.IsNaPoint(p2)) return;
            _currentOverlay.Shape.AddPointForce(p2);
            gallery.Invalidate();
        }

        private bool isWithinCurrentGalleryBounds(PointF point)
        {
            // The field is found from the stored mouseLocation, not from the point itself. The
            // point must lie inside the rectangle from (0, 0) to that field's active size.
            int locale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);       //svcellnotranslation 
            if (locale == -1) return false;
            Field currentField = gallery.GetFieldView(locale).Fov;

            var boundingBox = new RectangleF(new PointF(0, 0), gallery.GetActiveSize(currentField));
            return DrawUtil.Within(point, boundingBox);
        }

        private void CreateMaskShape(PointF p1, int locale)
        {
            var istField = gallery.GetFieldView(locale).Fov;
            // The shape records the field ID and the gallery's current T and Z, which ties it to
            // the plane and time point on screen when the click happened.
            SpineEditShape spineEditShape = new SpineEditShape()
                                {
                                    FieldID = istField.ID,
                                    T = gallery.T,
                                    Z = gallery.Z
                                };
            spineEditShape.AddPoint(p1);
            _currentOverlay = new SpineEditOverlay() { Shape = spineEditShape };
            gallery.Invalidate();
        }

        private Feature createSpineFeature(Field field)
        {
            Feature newSpine = new Feature();
            return newSpine;
        }

        public override void Init()
        {
            // The handler is attached only while _handlersSetup is false.
            if (!_handlersSetup) setupHandlers(true);
        }

        private void setupHandlers(bool add)
        {
            if(add)
            {
                gallery.MouseUp += HandleMouseUp;
            }
            else
            {
                gallery.MouseUp -= HandleMouseUp;
            }
        }

        public override bool CheckVisible(int locale)
        {
            // Visibility follows the input state and ignores locale.
            return inputEnabled; ;
        }

        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
        }
        
        
        private void HandleMouseUp(object sender, MouseEventArgs e)
        {
            throw new NotImplementedException("Need to differentiate 2D and 3D spine..");
        }

        public void CommitAddShape(SpineEditOverlay overlayToCommit)
        {
        }


        #region DrawingLoop

        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            return DrawLocalExposed(locale, g, clip, z, t, scale);

        }

        public bool DrawLocalExposed(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            // Draws nothing and returns false when input is off, there is no gallery, or no shape
            // is in progress. Otherwise it draws the overlay for the given clip, plane, time point
            // and scale and returns true.
            if (!inputEnabled || gallery == null || _currentOverlay == null)
                return false;

            if (_currentOverlay != null)
            {
                _currentOverlay.Draw(g, clip, z, t, scale);
            }
            return true;
        }
        #endregion
    }
}
