/*
 * Gathers operators and user operators from modules into two lists, and exposes the most recently
 * constructed manager through the static Instance.
 */
using System.Collections.Generic;
using DravoNia.Modeling;
using ValbeVio.MainGUI.Modules;

namespace ValbeVio.MainGUI
{
    public class OpsManager
    {
        #region Instance

        protected static OpsManager instance;
        public static OpsManager Instance { get { return instance; } }

        #endregion

        public List<IOperator> Ops { get { return ops; } }

        protected List<IOperator> ops = new List<IOperator>();

        public List<IOperator> UserOps { get { return userops; } }

        protected List<IOperator> userops = new List<IOperator>();

        public OpsManager()
        {
            instance = this;
        }

        /// <summary>
        /// Appends without checking for duplicates, so extracting the same module twice lists its
        /// operators twice.
        /// </summary>
        public void ExtractOps(ISVModule module)
        {
            ops.AddRange(module.ExtractOps());
            userops.AddRange(module.ExtractUserOps());
        }
    }
}
