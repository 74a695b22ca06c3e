/*
 * Turns RecognitionFrame into a bare procedure frame: it labels the frame "Procedure", supplies no
 * toolbar entries or corner controls, and leaves panel layout and the dimensions display empty.
 * Once the bars load, it also disables and hides the configuration toolbar.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using SM=DravoNia.Modeling;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public class RecipeFrame : RecognitionFrame
    {
        #region Construction

        public RecipeFrame()
            : base()
        {
            this.frameTypeText = "Procedure";
            base.toolBarConfig = new string[] { };
        }

        #endregion Construction

        #region Behaviors

        protected override void InitPanelLayout()
        {
        }
        protected override List<CornerControl> defaultCornerControls
        {
            get { return new List<CornerControl>(); }
        }

        protected override void OnBarsLoaded()
        {
            base.OnBarsLoaded();
            Bar tb;
            tb = barManager.Bars["configToolBar"];
            // The bar is disabled and hidden only when a bar of that name was found.
            if (tb != null)
            {
                tb.Enabled = false;
                tb.Visible = false;
            }
        }

        #endregion Behaviors

        protected override void UpdateDimensionsDisplay()
        {
            
        }
    }
}
