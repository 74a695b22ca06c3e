#region Using Directives


using DravoNia.Utility;
using DravoNia.Utility.Job;
using DravoNia.Imaging;
using DravoNia.Imaging.History;

using MainGUI = ValbeVio.MainGUI;

#endregion

#region NameSpace DravoNia.MainGUI.Examination.MaskEditUndoRedoFrame

namespace ValbeVio.RalnoTec.Tools.MaskEditTool
{
    /// <summary>
    /// An action that canbe redone/undone and committed for the selcted Region/Field for Undo/Redo functionality
    /// </summary>
    public class MaskEditSVAction : SVAction
    {
        #region Private Members

        /// <summary>
        /// Reference to the MaskEditTool
        /// </summary>
        private MaskEditTool maskToolRef;

        /// <summary>
        /// the arguments pack for this action
        /// </summary>
        private MaskEditUndoRedoArgs args;

        protected override bool OnInitState()
        {
            return true;
        }

        /// <summary>
        /// Name assigned to this action
        /// </summary>
        public override string Name
        {
            get
            {
                if (this.args != null)
                {
                    return MaskEditActions.GetActionString(this.args);
                }
                else
                {
                    return "MaskEditTool";
                }
            }
        }

        public MaskEditSVAction(MaskEditTool toolRef, MaskEditUndoRedoArgs inputArgs)
        {
            //Inputs for the action
            this.maskToolRef = toolRef;
            this.args = inputArgs;
        }
        #endregion

        protected override bool OnDo()
        {
            if (this.maskToolRef == null || this.args == null)
            {
                return false;
            }

            // The stored status decides whether Do means redoing the edit or committing it.
            switch (this.args.undoRedoStatus)
            {
                case UndoRedoStatus.Normal: //for Do status
                    this.maskToolRef.MaskActions.Redo(this.args);
                    break;

                case UndoRedoStatus.Undo://UNDo status does not invoke Do() method
                    // Returning false reports that nothing was done for an action that is only in
                    // the undo state.
                    return false;

                case UndoRedoStatus.Commit:
                    this.maskToolRef.MaskActions.OnCommit(this.args);
                    break;
            }
            // A status not listed in the switch falls through and still reports success.
            return true;
        }

        protected override bool OnUndo()
        {
            if (this.maskToolRef == null || this.args == null)
            {
                return false;
            }
            // Undo is carried out whatever the stored status is.
            this.maskToolRef.MaskActions.Undo(this.args);
            return true;
        }
    }
}
#endregion
