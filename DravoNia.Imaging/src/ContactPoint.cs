/*
 * Represents one contact between objects: it keeps the raw contact positions and caches their mean
 * as the single Location.
 */
using System;
using System.Collections.Generic;

using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>
    /// A single contact between objects, located at the average of its contact positions.
    /// </summary>
    [Serializable, Model(Name = "Object")]
    public class ContactPoint
    {
        public Point3F Location
        {
            get;
            private set;
        }

        public List<Point3F> ContactPositions
        {
            get;
            private set;
        }

        /// <summary>
        /// Location is the plain average, e.g. (0,0,0) and (2,4,6) give (1,2,3); an empty list
        /// divides by zero and gives NaN coordinates.
        /// </summary>
        public ContactPoint(List<Point3F> contactPositions)
        {
            // The list is kept by reference, so later changes to it don't update Location.
            ContactPositions = contactPositions;
            float x = 0f, y = 0f, z = 0f;
            foreach (Point3F position in contactPositions)
            {
                x += position.X;
                y += position.Y;
                z += position.Z;
            }
            x /= contactPositions.Count;
            y /= contactPositions.Count;
            z /= contactPositions.Count;
            Location = new Point3F(x, y, z);
        }
    }
}
