/*
 * Helpers for drawing annotation labels with System.Drawing and for removing annotations across
 * all fields as one action sequence. Callers position text with TransformForText, draw it at the
 * origin with DrawText, then restore the matrix it returned.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Utility.WPF;

using DravoNia.Imaging;
using DravoNia.Imaging.Properties;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Utility.Job;

namespace ValbeVio.SVMeasurement.Objects
{
    internal static class AnnotationUtil
    {
        private static readonly Brush SELECTED_TEXT_BACKGROUND = Brushes.Yellow;
        private static readonly Brush UNSELECTED_TEXT_BACKGROUND = Brushes.White;

        /// <summary>
        /// Keeps the current rotation and shear scaled by scale, and moves the origin to the old
        /// offset plus start divided by scale. When end lies right of or below start, the box is
        /// moved left or up by its own size so it sits on the side away from end. Example: offset
        /// 10, scale 2, start.X 40 puts the text origin at 30. Returns the previous matrix so the
        /// caller can put it back.
        /// </summary>
        public static Matrix TransformForText(Graphics g, float scale, PointF start, PointF end, SizeF textArea)
        {
            Matrix matOld = g.Transform.Clone();
            Matrix mat = matOld.Clone(); // winform Matrix

            mat.Translate(-matOld.OffsetX, -matOld.OffsetY, MatrixOrder.Append);
            mat.Scale(scale, scale, MatrixOrder.Append);

            float textX = matOld.OffsetX + start.X / scale;
            float textY = matOld.OffsetY + start.Y / scale;

            if (end.X > start.X) {
                textX -= textArea.Width;
            }

            if (end.Y > start.Y) {
                textY -= textArea.Height;
            }

            //Final Translation is the starting point           
            mat.Translate(textX, textY, MatrixOrder.Append);

            g.Transform = mat;

            return matOld;
        }

        /// <summary>
        /// Same placement without the shift, so start is always the box's top-left corner.
        /// </summary>
        public static Matrix TransformForText(Graphics g, float scale, PointF start, SizeF textArea)
        {
            Matrix matOld = g.Transform.Clone();
            Matrix mat = matOld.Clone(); // winform Matrix

            mat.Translate(-matOld.OffsetX, -matOld.OffsetY, MatrixOrder.Append);
            mat.Scale(scale, scale, MatrixOrder.Append);

            float textX = matOld.OffsetX + start.X / scale;
            float textY = matOld.OffsetY + start.Y / scale;

            //Final Translation is the starting point           
            mat.Translate(textX, textY, MatrixOrder.Append);

            g.Transform = mat;

            return matOld;
        }

        /// <summary>
        /// Draws at (0, 0), relying on TransformForText to have moved the origin; the box is yellow
        /// when the annotation is selected and white otherwise.
        /// </summary>
        public static void DrawText(this IAnnotationViewModel region, Font drawFont, Graphics g, string measurementText, SizeF textArea)
        {
            Brush stringBrush = region.IsSelected ? SELECTED_TEXT_BACKGROUND : UNSELECTED_TEXT_BACKGROUND;
            g.FillRectangle(stringBrush, 0, 0, textArea.Width, textArea.Height);
            g.DrawRectangle(Pens.Black, 0, 0, textArea.Width, textArea.Height);
            g.DrawString(measurementText, drawFont, Brushes.Red, 0, 0);
        }

        /// <summary>
        /// Collects one removal action per field, skipping fields that return null, and runs them
        /// through the controller as a single sequence named after the first. Nothing runs when no
        /// field yields an action. Each field must be a FieldViewModel, or the cast throws.
        /// </summary>
        public static void ClearSelected(SVActionController controller, IFieldListViewModel fields) {
            List<SVAction> actions = new List<SVAction>();

            foreach (IFieldViewModel f in fields.Fields) {
                FieldViewModel field = (FieldViewModel)f;
                SVAction action = field.Annotations.RemoveSelectedAction();
                if (action != null) {
                    actions.Add(action);
                }
            }

            if (actions.Count > 0) {
                var seq = new SVActionSequence(actions[0].Name, actions);
                controller.DoAction(seq);
            }
        }


        /// <summary>
        /// Same pattern as ClearSelected, using each field's clear action.
        /// </summary>
        public static void ClearAll(SVActionController controller, IFieldListViewModel fields) {
            List<SVAction> actions = new List<SVAction>();

            foreach (IFieldViewModel f in fields.Fields) {
                FieldViewModel field = (FieldViewModel)f;
                SVAction action = field.Annotations.ClearAction();
                if (action != null) {
                    actions.Add(action);
                }
            }

            if (actions.Count > 0) {

                var seq = new SVActionSequence(actions[0].Name, actions);
                controller.DoAction(seq);
            }
        }
    }
}
