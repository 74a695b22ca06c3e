/*
 * A named field placeholder for the imaging interfaces that stores just a name, clones by that
 * name and shows that name as its text.
 */
using System;
using System.Collections.Generic;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Modeling;

namespace ValbeVio.Presentation.Support
{
    public class SupportField : IField, ICloneable
    {
        public string Name { get; set; }

        public System.Collections.Generic.ISet<Feature> Objects
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public DravoNia.Imaging.Interfaces.IImage[] ChannelsAndMasks
        {
            get { throw new NotImplementedException(); }
        }

        public System.Collections.IList Channels
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public System.Collections.IList Masks
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public int BaseDepth
        {
            get { throw new NotImplementedException(); }
        }

        public int BaseSpan
        {
            get { throw new NotImplementedException(); }
        }

        public object Clone()
        {
            // Name is the only stored state, so a clone is a new instance carrying the same name
            // string.
            return new SupportField() { Name = this.Name };
        }

        public override string ToString()
        {
            // Views that show this object as plain text display its name.
            return Name;
        }
    }
}
