/*
 * A tracking-state label that keeps the states a track may change to. Clone gives the copy its own
 * lists, but both copies share the same ObjectLabel entries. SaveAsXML writes the label's fields,
 * the AllStates flag and the name of each possible state. RestoreFromXML reads those names into
 * SerializedTransitionStatesNames and does not set PossibleTransitionStates itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace DravoNia.Imaging
{
    /// <summary>
    /// A tracking state label: which other states a track may change to. The transition states are
    /// saved by name and resolved again by the label template after loading.
    /// </summary>
    public class TrackingStateLabel : ObjectLabel
    {
        public bool AllTransistionStatesPossible { get; set; } = true;

        public List<ObjectLabel> PossibleTransitionStates { get; set; } = new List<ObjectLabel>();

        /// <summary>Names read from XML, waiting to be resolved into PossibleTransitionStates.</summary>
        public List<string> SerializedTransitionStatesNames { get; set; } = new List<string>();

        public TrackingStateLabel() { }

        public TrackingStateLabel(string name, Color color, double value, string description)
            : base(name, color, value, description) { }

        public override object Clone()
        {
            var copy = new TrackingStateLabel(Name, Color, Value, Description) { AllTransistionStatesPossible = AllTransistionStatesPossible };
            // When a source list is null, the copy keeps the empty list from its property
            // initializer.
            if (PossibleTransitionStates != null) copy.PossibleTransitionStates = new List<ObjectLabel>(PossibleTransitionStates);
            if (SerializedTransitionStatesNames != null) copy.SerializedTransitionStatesNames = new List<string>(SerializedTransitionStatesNames);
            return copy;
        }

        /// <summary>The base elements, then AllStates and one TransitionState element per possible state.</summary>
        public override bool SaveAsXML(XmlWriter writer)
        {
            writer.WriteStartElement("ObjectLabel");
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("Description", Description);
            writer.WriteElementString("R", Color.R.ToString());
            writer.WriteElementString("G", Color.G.ToString());
            writer.WriteElementString("B", Color.B.ToString());
            writer.WriteElementString("Value", Value.ToString());
            // bool.ToString writes "True" or "False". RestoreFromXML compares this text with
            // bool.TrueString, so any other text reads back as false.
            writer.WriteElementString("AllStates", AllTransistionStatesPossible.ToString());
            // Only names are written, and a null list writes no TransitionState elements.
            foreach (var s in PossibleTransitionStates ?? new List<ObjectLabel>())
                writer.WriteElementString("TransitionState", s.Name);
            writer.WriteEndElement();
            return true;
        }

        public override bool RestoreFromXML(XPathNavigator nav)
        {
            base.RestoreFromXML(nav);
            // The list is replaced, not appended to, so restoring twice does not repeat names.
            SerializedTransitionStatesNames = new List<string>();
            // MoveToNext walks the siblings that follow nav's current node, and elements with
            // other names are skipped.
            while (nav.MoveToNext())
            {
                if (nav.Name == "AllStates") AllTransistionStatesPossible = nav.Value == bool.TrueString;
                else if (nav.Name == "TransitionState") SerializedTransitionStatesNames.Add(nav.Value);
            }
            return true;
        }
    }
}
