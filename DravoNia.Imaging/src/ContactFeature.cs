/*
 * Holds a contact between two tracked trajectories as a list of ContactPoint objects, one per
 * consecutive time frame starting at the feature's T. The frame-to-index mapping (index = frame −
 * T) links FirstT, LastT, Count and GetContactPointAt, so the list must stay gap-free and in frame
 * order. SetContactColor picks a display color from the contact type and from which of the field's
 * masks the two stored mask IDs match. GetNameInt pulls an integer out of the feature name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;

using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>
    /// A contact between two trajectories, holding one contact point per time frame starting at T.
    /// </summary>
    [Serializable, Model(Name = "Object")]
    public class ContactFeature : Feature
    {
        /// <summary>
        /// Entry i is the contact at frame T + i; the list is stored as passed to the constructor,
        /// not copied.
        /// </summary>
        private List<ContactPoint> points;
        private int firstTrajectoryLabel;
        private int secondTrajectoryLabel;
        private int firstTrackID;
        private int secondTrackID;
        private ContactType contactType;
        /// <summary>
        /// Guid.Empty until set, so with no mask assigned neither ID matches a real mask ID in
        /// SetContactColor.
        /// </summary>
        private Guid maskID1 = Guid.Empty;
        private Guid maskID2 = Guid.Empty;

        public ContactType ContactType
        {
            get { return contactType; }
            set { contactType = value; }
        }

        public Guid MaskID1
        {
            get { return maskID1; }
            set { maskID1 = value; }
        }

        public Guid MaskID2
        {
            get { return maskID2; }
            set { maskID2 = value; }
        }

        public override bool IsInheritedFeature
        {
            get { return true; }
        }

        public List<ContactPoint> Points
        {
            get { return points; }
        }

        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        public int TrajectoryLabel1
        {
            get { return firstTrajectoryLabel; }
        }

        public int TrajectoryLabel2
        {
            get { return secondTrajectoryLabel; }
        }

        public int TrackID1
        {
            get { return firstTrackID; }
        }

        public int TrackID2
        {
            get { return secondTrackID; }
        }

        /// <summary>
        /// Returns null rather than throwing when the list is null or empty; LastContactPoint
        /// behaves the same way.
        /// </summary>
        public ContactPoint FirstContactPoint
        {
            get
            {
                if (points == null || points.Count == 0)
                    return null;
                return points[0];
            }
        }

        public ContactPoint LastContactPoint
        {
            get
            {
                if (points == null || points.Count == 0)
                    return null;
                return points[points.Count - 1];
            }
        }

        public int FirstT
        {
            get { return T; }
        }

        /// <summary>
        /// Derived from the list length, e.g. T = 5 with 3 points gives frames 5, 6 and 7, so LastT
        /// is 7; an empty list yields T − 1.
        /// </summary>
        public int LastT
        {
            get { return T + points.Count - 1; }
        }

        public int Count
        {
            get { return points.Count; }
        }

        /// <summary>
        /// The parameterless constructor marks the contact as SingleChannel, which makes
        /// SetContactColor always choose red.
        /// </summary>
        public ContactFeature()
        {
            Type = FeatureType.ContactTrajectory;
            contactType = ContactType.SingleChannel;
        }

        public ContactFeature(Field fov, int firstTrajectoryLabel, int secondTrajectoryLabel, int firstTrackID, int secondTrackID,
            FourSpace extent, FourCoord location, List<ContactPoint> points, Hashtable tagBase) : base(fov, null)
        {
            // A null tagBase keeps the base class's own tags instead of replacing them.
            if (tagBase != null)
                tags = tagBase;
            this.firstTrajectoryLabel = firstTrajectoryLabel;
            this.secondTrajectoryLabel = secondTrajectoryLabel;
            this.firstTrackID = firstTrackID;
            this.secondTrackID = secondTrackID;
            this.extent = extent;
            this.location = location;
            this.points = points;
            Type = FeatureType.ContactTrajectory;
        }

        /// <summary>
        /// Colors the contact by the pair of masks it joins.
        /// </summary>
        public void SetContactColor()
        {
            // Single-channel contacts are red whatever masks they carry, and this check comes
            // before the null-field check.
            if (contactType == ContactType.SingleChannel)
            {
                color = Color.Red;
                return;
            }
            // Without a field the masks can't be looked up, so the current color is left
            // unchanged.
            if (field == null)
                return;

            Guid firstMaskID = ImagingUtility.GetMask(field, 0, 0).ID;
            Guid secondMaskID = ImagingUtility.GetMask(field, 1, 0).ID;
            Guid thirdMaskID = ImagingUtility.GetMask(field, 2, 0).ID;

            bool hasFirst = firstMaskID == maskID1 || firstMaskID == maskID2;
            bool hasSecond = secondMaskID == maskID1 || secondMaskID == maskID2;
            bool hasThird = thirdMaskID == maskID1 || thirdMaskID == maskID2;

            // The first matching pair wins, in this order: masks 0 and 1 give gold, 0 and 2 pink,
            // 1 and 2 green; fewer than two matches gives white.
            if (hasFirst && hasSecond)
                color = Color.Gold;
            else if (hasFirst && hasThird)
                color = Color.Pink;
            else if (hasSecond && hasThird)
                color = Color.Green;
            else
                color = Color.White;
        }

        public ContactPoint GetContactPointAt(int tFrame)
        {
            // Maps a frame to a list index, e.g. T = 10 and tFrame = 12 returns points[2]; frames
            // outside the range covered by CoversT return null.
            if (CoversT(tFrame))
                return points[tFrame - T];
            return null;
        }

        public override void Connect(Field fov, IModelManager mm, Dictionary<Guid, Image> ids, Dictionary<Guid, Guid> idmap)
        {
            base.Connect(fov, mm, ids, idmap);
        }

        public int GetNameInt()
        {
            int value = 0;
            string currentName = name;
            try
            {
                // Removes every non-digit character before converting, so "Contact 12" and "C1-2"
                // both give 12.
                value = Convert.ToInt32(Regex.Replace(currentName, "\\D*", ""));
            }
            catch
            {
                // A null name, a name with no digits (an empty string after stripping) or a number
                // too large for int lands here and the method returns 0.
                Logger.Log(Level.Warning, "Dravonia.Imaging.ContactFeature", string.Format("Unable to convert {0} to an integer", currentName));
            }
            return value;
        }
    }
}
