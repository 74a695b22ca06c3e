/*
 * Pairs a list of models with the label template applied alongside them, both kept as public
 * fields that are set through the constructor or assigned directly.
 */
using System.Collections.Generic;

using System.Windows.Forms;

using SVCell.CyriRex.Recipes;
using DravoNia.Modeling;
using DravoNia.Mining;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Imaging;

using System.Security.Policy;
using System.Windows;
namespace SVCell.CyriRex
{
    public class RTreeAppliedData
    {
        public List<IModel> AppliedObjects;
        public DravoNia.Imaging.LabelTemplate AppliedTemplate;

        /// <summary>
        /// Leaves both fields null until a caller assigns them.
        /// </summary>
        public RTreeAppliedData() { }

        public RTreeAppliedData(List<IModel> appliedObjects, DravoNia.Imaging.LabelTemplate appliedTemplate)
        {
            AppliedObjects = appliedObjects;
            AppliedTemplate = appliedTemplate;
        }
    }
}
