using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml;
using System;
using DravoNia.Modeling;

namespace DravoNia.Imaging
{
    [Serializable]
    [ModelAttribute(Name = "State Template")]
    public class TrackingStateLabelTemplate : LabelTemplateEx, ICloneable
    {
        protected override void GetDataFromChildNodes(XPathNavigator myXPathNavigator, ref double index)
        {
            if (myXPathNavigator.HasChildren)
            {
                // An ObjectLabel node becomes a TrackingStateLabel; all other nodes go to the base
                // parser.
                if (myXPathNavigator.Name.Equals("ObjectLabel"))
                {
                    //its a label template;
                    isLabelTemplate = true;

                    // The navigator moves into the node's first child for parsing and back to the
                    // parent afterwards, so the caller's position is left as it was.
                    myXPathNavigator.MoveToFirstChild();
                    TrackingStateLabel label = new TrackingStateLabel();
                    label.RestoreFromXML(myXPathNavigator);
                    //check for Nan, and set it to index
                    if (double.IsNaN(label.Value))
                    {
                        label.Value = index;
                        index++;
                    }
 
                    AddLabel(label);
                    myXPathNavigator.MoveToParent();
                }
                else //do the regular one, leaving this here for extensibility
                {
                    base.GetDataFromChildNodes(myXPathNavigator, ref index);
                }
            }
        }

        /// <summary>
        /// Explicitly set to false to hide from list. For dirived classes that don't want to show.
        /// Important!  Even if hidden from the list, set it back to true in the dirived class Clone()
        /// </summary>
        [XmlIgnore]
        public override bool IsValidLabelTemplate
        {
            get
            {
                // A template is valid only if it was read from ObjectLabel nodes and has a measure
                // name.
                return this.isLabelTemplate && !string.IsNullOrEmpty(this.measureName);
            }
        }

        /// <summary>
        /// This is the contents of the labels if they were saved to an xml template file.
        /// </summary>
        public override string SerializedLabelsString
        {
            get
            {
                if (Labels == null)
                {
                    return string.Empty;
                }
                else
                {
                    System.Xml.XmlWriterSettings xmlSettings = new System.Xml.XmlWriterSettings();
                    xmlSettings.Indent = true;
                    xmlSettings.IndentChars = "   ";
                    System.IO.StringWriter stringWriter = new System.IO.StringWriter();
                    using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlSettings))
                    {
                        // The XmlWriter is disposed before the text is read, so all output has
                        // been flushed to the StringWriter.
                        this.SaveTemplateAsXML(xmlWriter);
                    }
                    return stringWriter.ToString();
                }
            }
            set
            {
                if (this.LoadTemplateFromXMLString(value))
                {
                    this.restoreTransitionStates();
                }
            }
        }

        public override string MeasureName
        {
            get
            {
                return this.measureName;
            }
            set
            {
                this.measureName = value;
            }
        }

        public TrackingStateLabelTemplate()
            : base()
        {
            // A state template labels the tracking state of the track points.
            this.measureName = "Tracking State";
        }

        public TrackingStateLabelTemplate(string theName)
            : this()
        {
            this.name = theName;
        }

        public override object Clone()
        {
            TrackingStateLabelTemplate labelTemplate = new TrackingStateLabelTemplate();
            // The clone does not copy isLabelTemplate, so it reports invalid until that is set. A
            // null name throws.
            labelTemplate.Name = (string)this.name.Clone();
            if (this.labels.Count > 0)
            {
                foreach (ObjectLabel label in labels)
                {
                    // Labels go straight into the Labels collection, skipping AddLabel and its
                    // conversion.
                    labelTemplate.Labels.Add(label.Clone());
                }
            }
            return labelTemplate;
        }

        // Overriding AddLabel, converts the given ObjectLabel to TrackingStateLabel
        public override bool AddLabel(ObjectLabel label)
        {
            if (null != label)
            {
                TrackingStateLabel outLabel = label as TrackingStateLabel;
                if (null == outLabel)
                {
                    // Labels of other types are rebuilt as TrackingStateLabel from name, color,
                    // value and description; all other data is lost.
                    outLabel = new TrackingStateLabel(label.Name, label.Color, label.Value, label.Description);
                }
                return base.AddLabel(outLabel);
            }
            return false;
        }

       /// <summary>
       /// Rebuilds transition links from the saved state names. Names with no matching label are
       /// skipped, and labels with no names get null.
       /// </summary>
       protected  bool restoreTransitionStates() 
        {
            foreach (ObjectLabel label in this.Labels)
            {
                var curLabel = label as TrackingStateLabel;
                if (curLabel != null)
                {
                    List<ObjectLabel> possStates = null;

                    if(curLabel.SerializedTransitionStatesNames != null && curLabel.SerializedTransitionStatesNames.Count > 0)
                    {
                        possStates = new List<ObjectLabel>();
                        foreach(string stateName in curLabel.SerializedTransitionStatesNames)
                        {
                            ObjectLabel state = this.GetLabelByName(stateName) ;
                            if(state!= null)
                            {
                                possStates.Add(state);
                            }
                        }
                    }

                    curLabel.PossibleTransitionStates = possStates;
                }

            }
            
            return true;
        }

        /// <summary>
        /// Links to other labels are not serialized directly, so they must be rebuilt after
        /// deserialization.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            restoreTransitionStates();
        }

        /// <summary>
        /// Loads a template from an XML template file.
        /// </summary>
        /// <param name="xmlPath">Template xml file path.</param>
        /// <returns>Success(true).</returns>
        public override bool LoadTemplateFromXMLFile(string xmlPath)
        {
            if (!base.LoadTemplateFromXMLFile(xmlPath))
            {
                return false;
            }
            // Transition links are rebuilt only after a successful load, when every label they may
            // name is present.
            this.restoreTransitionStates();
            return true;
        }

    }
}
