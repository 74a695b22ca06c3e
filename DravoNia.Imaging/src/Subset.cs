/*
 * Holds a named set of Feature objects, with gating presets kept in the Tags table. The object set
 * is not serialized: OnSerializing records each Feature's ID in disconnected, and OnSerialized
 * clears that array. After deserialization the set starts empty until Connect maps the saved IDs
 * back to Feature instances. Clones copy the name and tags into a fresh set.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;
using System.ComponentModel;

using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Modeling;

namespace DravoNia.Imaging
{
	[Serializable]
	[Model(Name="Object Set")]
	public class Subset : ModelBase, ICloneable
	{
		#region data

		[NonSerialized]
		protected ISet<Feature> objects;

		// ids of the objects in the Field, used for serialization
		protected Guid[] disconnected;

		#endregion

		#region lookup and access

		[ModelRelation(ManyToMany = typeof(Feature))]
		public ISet<Feature> Objects
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return objects; }
			[System.Diagnostics.DebuggerStepThrough]
			set {
				// Only a change of reference raises OnAttributeChanged, so editing the same set in
				// place raises no event.
				if (!ReferenceEquals(value, objects)) {
					object oldValue = objects;
					objects = value;
					OnAttributeChanged("Objects", oldValue, value);
				}
			}
		}

		#region gating specific presets

		public string GatingMeasure1
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return Tags["Meas1"] as string; }
			[System.Diagnostics.DebuggerStepThrough]
			set { Tags["Meas1"] = value; }
		}

		public string GatingMeasure2
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return Tags["Meas2"] as string; }
			[System.Diagnostics.DebuggerStepThrough]
			set { Tags["Meas2"] = value; }
		}

		public PointF[] GatingRegion
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return Tags["Region"] as PointF[]; }
			[System.Diagnostics.DebuggerStepThrough]
			set { Tags["Region"] = value; }
		}

		[Browsable(false)]
		public string[] GatingMeasures
		{
			get
			{
				// Empty strings count as unset. For example, Meas1 "" and Meas2 "Area" give
				// {"Area"}, and both unset give null.
				if (GatingMeasure1 != null && GatingMeasure1 != "") {
					if (GatingMeasure2 != null && GatingMeasure2 != "")
						return new string[] { GatingMeasure1, GatingMeasure2 };
					else
						return new string[] { GatingMeasure1 };
				}
				else if (GatingMeasure2 != null && GatingMeasure2 != "")
					return new string[] { GatingMeasure2 };
				else
					return null;
			}
		}

		#endregion

		#endregion

		#region Constructor

		public Subset()
		{
			objects = new HashSet<Feature>();
		}

		public Subset(ICollection<Feature> objs)
		{
			objects = new HashSet<Feature>(objs);
		}

		private Subset CloneBase()
		{
			Subset clone = new Subset();
			clone.name = name;
			// tags is copied into a new Hashtable so that tag edits on the clone do not reach the
			// original; the clone's object set is left empty here.
			if (tags != null)
				clone.tags = new Hashtable(tags);
			return clone;
		}

		public Subset Clone()
		{
			Subset clone = CloneBase();
			clone.objects.UnionWith(objects);
			return clone;
		}

		#endregion

		#region serialization

		object ICloneable.Clone()
		{
			return Clone();
		}

		[OnSerializing]
		void OnSerializing(StreamingContext context)
		{
			// An existing disconnected array is kept as it is, such as one from deserialization
			// that has not yet been passed to Connect, so its IDs are written again.
			if (this.disconnected == null)
			{
				this.disconnected = new Guid[this.objects.Count];
				int ind = 0;
				foreach (Feature feature in this.objects)
					this.disconnected[ind++] = feature.ID;
			}
		}

		[OnSerialized]
		void OnSerialized(StreamingContext context)
		{
			this.disconnected = null;
		}

		[OnDeserialized()]
		void OnDeserialized(StreamingContext context)
		{
			objects = new HashSet<Feature>();
		}

		public void Connect(Dictionary<Guid, Feature> objs)
		{
			if (ArrayUtil.IsNullOrEmpty(disconnected))
				return;

			List<Feature> feats = new List<Feature>(disconnected.Length);
			Feature obj;
			// IDs with no match in objs are dropped without notice. Afterwards disconnected is
			// null, so a second call does nothing.
			foreach (Guid id in disconnected)
				if (objs.TryGetValue(id, out obj))
					feats.Add(obj);
			objects.UnionWith(feats);
			disconnected = null;
		}

		#endregion

		#region Utility

		public Feature[] ToArray()
		{
			if (objects == null)
				return null;
			Feature[] array = new Feature[objects.Count];
			objects.CopyTo(array, 0);
			return array;
		}

		public bool EquivalentTo(Subset other)
		{
			// Compares names only; the contained objects are not checked.
			if (other == null || Name != other.Name)
				return false;
			return true;
		}

		public Subset GetIntersection(ISet<Feature> s)
		{
			Subset sub = CloneBase();
			// The intersection is taken on a copy, so this subset's own objects stay unchanged.
			sub.objects = new HashSet<Feature>(objects);
			sub.objects.IntersectWith(s);
			return sub;
		}

		#endregion
	}
}
