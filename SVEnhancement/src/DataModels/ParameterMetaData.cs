/*
 * Holds a parameter's display name, annotation, visibility level and min/max expression strings as
 * binary-serializable data. A version number is stored with each instance, and after
 * deserialization a hook upgrades older data one step at a time to the current layout.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ValbeVio.Presentation.ViewModels;

namespace ValbeVio.SVEnhancement.DataModels
{
    [Serializable]
    public class ParameterMetaData
    {
        private object defaultValue;

        private string displayName = String.Empty;
        private string annotation = String.Empty;
        private string expression = string.Empty;

        private string expressionMax = string.Empty;
        private string expressionMin = string.Empty;

        /// <summary>
        /// Set to the current version on construction. During deserialization it takes the stored
        /// value, which OnDeserialized compares against SERIALIZED_VERSION.
        /// </summary>
        private int version = SERIALIZED_VERSION;
        private const int SERIALIZED_VERSION = 1;

        /// <summary>
        /// OptionalField lets data written before this field existed deserialize without it; the
        /// version 0 upgrade step then sets it to Hide.
        /// </summary>
        [OptionalField]
        private DravoNia.Utility.Values.ParameterVisibility visibilityLevel = DravoNia.Utility.Values.ParameterVisibility.Hide;

        #region Attributes
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public string Annotation
        {
            get { return annotation; }
            set { annotation = value; }
        }

        public DravoNia.Utility.Values.ParameterVisibility VisibilityLevel
        {
            get { return visibilityLevel; }
            set { visibilityLevel = value; }
        }

        public string ExpressionMax
        {
            get { return expressionMax; }
            set { expressionMax = value; }
        }

        public string ExpressionMin
        {
            get { return expressionMin; }
            set { expressionMin = value; }
        }
        #endregion

        public ParameterMetaData()
        {
            
        }

        /// <summary>
        /// Copies the display name, annotation, visibility and both expression bounds from another
        /// instance. The default value, the expression and the version keep this instance's initial
        /// values.
        /// </summary>
        public ParameterMetaData(ParameterMetaData copy)
        {
            displayName = copy.displayName;
            annotation = copy.annotation;
            visibilityLevel = copy.VisibilityLevel;
            expressionMax = copy.expressionMax;
            expressionMin = copy.expressionMin;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Each pass applies one upgrade and increments version, so data at version 0 goes
            // through case 0 once and ends at 1.
            while (version < SERIALIZED_VERSION)
            {
                switch (version)
                {
                    case 0:
                        // V0 -> V1: Add VisibilityLevel
                        visibilityLevel = DravoNia.Utility.Values.ParameterVisibility.Hide;
                        ++version;
                        break;
                }
            }
        }
    }
}
