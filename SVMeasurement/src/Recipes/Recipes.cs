/*
 * Describes which measurements are selected for a project and which image masks they need. A
 * MeasurementCategory bundles three feature groups (Default, Additional, Robust) with mask and
 * channel names, and passes selection calls and counts on to those groups. MeasurementConfig keeps
 * a list of categories and passes the same calls and counts on over that list, with virtual hooks
 * for mask rules and cloning. CellMeasurementConfig supplies the cell rules: it converts cell
 * category and mask enums to and from display names, which double as category and mask keys. It
 * also works out from the chosen categories which masks must be produced, and which masks are
 * derived and from which sources. MaskAndChannelPair pairs a mask name with a channel image name
 * and two flags, and compares them field by field through SameAs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DravoNia.Shared;
using DravoNia.Measurement;

namespace ValbeVio.SVMeasurement.Recipes
{
	/// <summary>
	/// Pairs a configured mask name with a channel image name plus two flags; the flags are plain
	/// values set by the caller, not looked up from any config.
	/// </summary>
	public class MaskAndChannelPair
	{
		/// <summary>
		/// Fields start as empty strings, so after the parameterless constructor SameAs can call
		/// Equals on them without a null check.
		/// </summary>
		public string ConfigMaskName = string.Empty;
		public string ChannelImgName = string.Empty;
		public bool IsBoundaryMask = false;
		public bool IsDerivedMask  = false;

		public MaskAndChannelPair() { }

		public MaskAndChannelPair(string theMaskName, string theChannelImgName, bool theIsBoundaryMask, bool theIsDerivedMask)
		{
			ConfigMaskName = theMaskName;
			ChannelImgName = theChannelImgName;
			IsBoundaryMask = theIsBoundaryMask;
			IsDerivedMask  = theIsDerivedMask;
		}

		/// <summary>
		/// True only when all four fields match; the strings are compared with String.Equals, which
		/// is ordinal and case-sensitive, so "Nucleus" and "nucleus" differ.
		/// </summary>
		public bool SameAs(MaskAndChannelPair p)
		{
			if((this.ConfigMaskName.Equals(p.ConfigMaskName) == true) && (this.ChannelImgName.Equals(p.ChannelImgName) == true)
				&& (this.IsBoundaryMask == p.IsBoundaryMask) && (this.IsDerivedMask == p.IsDerivedMask))
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// This class maps to the category concept used in DravoNia.It is the same as the
	/// MetricsCategory class and will obsolete that.
	/// </summary>
	[Serializable]
	public class MeasurementCategory : ICloneable
	{
		/// <summary>
		/// Each category owns three groups created up front, and their names are the same strings
		/// that SelectGroupFeatures and DeselectGroupFeatures switch on.
		/// </summary>
		protected MeasurementGroup defaultGroup  = new MeasurementGroup("Default");
		protected MeasurementGroup additionalGroup = new MeasurementGroup("Additional");
		protected MeasurementGroup robustGroup = new MeasurementGroup("Robust");
		
		private string categoryName	  = String.Empty; // Mask name that defines the category
		/// <summary>
		/// Mask and channel names are plain values carried along and copied by Clone; no selection
		/// or counting logic in this class depends on them.
		/// </summary>
		private string mask1Name      = String.Empty;
		private string channel1Name   = String.Empty;
		private string mask2Name      = String.Empty;
		private string channel2Name   = String.Empty;

		
		/// <summary>
		/// The group setters replace the group object outright. The selection switches below skip a
		/// null group, but the count properties, SelectAFeature, CheckAFeature and
		/// GetSelectedFeatures call into all three groups directly and expect them to be set.
		/// </summary>
		public MeasurementGroup DefaultGroup
		{
			get
			{
				return defaultGroup;
			}
			set
			{
				defaultGroup = value;
			}
		}

		public MeasurementGroup AdditionalGroup
		{
			get
			{
				return additionalGroup;
			}
			set
			{
				additionalGroup = value;
			}
		}

		public MeasurementGroup RobustGroup
		{
			get
			{
				return robustGroup;
			}
			set
			{
				robustGroup = value;
			}
		}

		public string CategoryName
		{
			get
			{
				return categoryName;
			}
			set
			{
				categoryName = value;
			}
		}
		
		public string Mask1Name
		{
			get
			{
				return mask1Name;
			}
			set
			{
				mask1Name = value;
			}
		}

		public string Channel1Name
		{
			get
			{
				return channel1Name;
			}
			set
			{
				channel1Name = value;
			}
		}

		public string Mask2Name
		{
			get
			{
				return mask2Name;
			}
			set
			{
				mask2Name = value;
			}
		}

		public string Channel2Name
		{
			get
			{
				return channel2Name;
			}
			set
			{
				channel2Name = value;
			}
		}
		
		/// <summary>
		/// Sum over the three groups; for example, 10 default, 4 additional and 2 robust features
		/// give 16.
		/// </summary>
		public int FeatureCount
		{
			get	
			{
				return defaultGroup.FeatureCount + additionalGroup.FeatureCount + robustGroup.FeatureCount;
			}
		}

		public int SelectedFeatureCount
		{
			get
			{
				return defaultGroup.SelectedFeatureCount + additionalGroup.SelectedFeatureCount + robustGroup.SelectedFeatureCount;
			}
		}

		public int SelectedSupportedFeatureCount
		{
			get
			{
				return defaultGroup.SelectedSupportedFeatureCount + additionalGroup.SelectedSupportedFeatureCount + robustGroup.SelectedSupportedFeatureCount;
			}
		}

		public MeasurementCategory()
		{}

		/// <summary>
		/// Applies SelectGroupFeatures to each group name in turn, and the result is always true.
		/// </summary>
		public bool SelectAllFeatures()
		{
			SelectGroupFeatures("Default");
			SelectGroupFeatures("Additional");
			SelectGroupFeatures("Robust");

			return true;
		}

		public bool DeselectAllFeatures()
		{
			DeselectGroupFeatures("Default");
			DeselectGroupFeatures("Additional");
			DeselectGroupFeatures("Robust");
			
			return true;
		}

		/// <summary>
		/// The type must be exactly "Default", "Additional" or "Robust", matched case-sensitively.
		/// Any other string, null included, falls to the default branch and changes nothing. The
		/// return is true either way, so it does not report an unrecognised type.
		/// </summary>
		public bool SelectGroupFeatures(string type)
		{
			switch(type)
			{
				case "Default":

					if(defaultGroup != null)
						defaultGroup.SelectAllFeatures();
				
					break;

				case "Additional":
				
					if(additionalGroup != null)
						additionalGroup.SelectAllFeatures();
				
					break;
				
				case "Robust":
				
					if(robustGroup != null)
						robustGroup.SelectAllFeatures();
				
					break;
				
				default:
					break;
			}

			return true;
		}

		/// <summary>
		/// Same matching rules as SelectGroupFeatures, but calls DeselectAllFeatures on the chosen
		/// group.
		/// </summary>
		public bool DeselectGroupFeatures(string type)
		{
			switch(type)
			{
				case "Default":

					if(defaultGroup != null)
						defaultGroup.DeselectAllFeatures();
				
					break;

				case "Additional":
				
					if(additionalGroup != null)
						additionalGroup.DeselectAllFeatures();
				
					break;
				
				case "Robust":
				
					if(robustGroup != null)
						robustGroup.DeselectAllFeatures();
				
					break;
				
				default:
					break;
			}
			
			return true;
		}

		/// <summary>
		/// Tries the groups in the order Default, Additional, Robust and stops at the first whose
		/// SelectAFeature returns true. If a name appears in more than one group, only the first
		/// match is changed. Returns false for a null name or when no group accepts it.
		/// </summary>
		public bool SelectAFeature(string featName, bool selection)
		{
			if(featName == null)
				return false;

			if(defaultGroup.SelectAFeature(featName, selection) == true)
				return true;

			if(additionalGroup.SelectAFeature(featName, selection) == true)
				return true;

			if(robustGroup.SelectAFeature(featName, selection) == true)
				return true;

			return false;
		}

		/// <summary>
		/// Same search order and early stop as SelectAFeature, also passing the channel image name
		/// to each group's CheckAFeature.
		/// </summary>
		public bool CheckAFeature(string featName, string channelImageName, bool selection)
		{
			if(featName == null)
				return false;

			if(defaultGroup.CheckAFeature(featName, channelImageName, selection) == true)
				return true;

			if(additionalGroup.CheckAFeature(featName, channelImageName, selection) == true)
				return true;

			if(robustGroup.CheckAFeature(featName, channelImageName, selection) == true)
				return true;

			return false;
		}

		/// <summary>
		/// Hands the same caller-owned list to the three groups in order Default, Additional,
		/// Robust; returns false only for a null list.
		/// </summary>
		public bool GetSelectedFeatures(List<SingleMeasurement> selectedFeatures)
		{
			if(selectedFeatures == null)
				return false;

			defaultGroup.GetSelectedFeatures(selectedFeatures);
			additionalGroup.GetSelectedFeatures(selectedFeatures);
			robustGroup.GetSelectedFeatures(selectedFeatures);
			return true;
		}

		/// <summary>
		/// Builds a new category and gives it group copies from MeasurementGroup.Clone through an
		/// as cast, which yields null if that call returns another type. The name strings are
		/// shared, which is harmless since strings are immutable.
		/// </summary>
		public object Clone()
		{
			MeasurementCategory category = new MeasurementCategory();
			category.DefaultGroup    = defaultGroup.Clone() as MeasurementGroup;
			category.AdditionalGroup = additionalGroup.Clone() as MeasurementGroup;
			category.RobustGroup     = robustGroup.Clone() as MeasurementGroup;
			category.Mask1Name       = mask1Name;
			category.Mask2Name       = mask2Name;
			category.Channel1Name    = channel1Name;
			category.Channel2Name    = channel2Name;	
			category.CategoryName    = categoryName;
			
			return category;
		}
	}

	/// <summary>
	/// This is the container of all the feature measurement that are done on a project. This class
	/// is meant to be sub-classed into types of projects to capture their respective measurements.
	/// </summary>
	[Serializable]
	public class MeasurementConfig : ICloneable
	{
		/// <summary>
		/// Fields are protected so subclasses can read and replace them directly, as
		/// CellMeasurementConfig does in Clone and CellCategories.
		/// </summary>
		protected MeasurementConfigType configType;
		protected bool  	  isReadOnly         = false;
		protected bool  	  isFieldMeasurement = false;
		protected string      primaryMask        = string.Empty;
		/// <summary>
		/// Holds MeasurementCategory objects. It can become null through the Categories or
		/// CellCategories setters, which is why every reader below checks it and why Add recreates
		/// it.
		/// </summary>
		protected ArrayList   categories         = new ArrayList();

		public MeasurementConfigType ConfigType
		{
			get
			{
				return configType;
			}
			set
			{
				configType = value;
			}
		}

		public string PrimaryMask
		{
			get
			{
				return primaryMask;
			}
			set
			{
				primaryMask = value;
			}

		}

		/// <summary>
		/// The getter builds a fresh array on each call, so adding or removing entries in it does
		/// not change the config, though the category objects inside are shared.
		/// </summary>
		public MeasurementCategory[] Categories
		{
			get
			{
				if(categories == null)
					return null;

				return categories.ToArray(typeof(MeasurementCategory)) as MeasurementCategory[];
			}

			// Null sets the list itself to null rather than emptying it. Otherwise the array is
			// copied into a new ArrayList, so later changes to the caller's array are not seen.
			set
			{
				if(value == null)
				{
					categories = null;
				}
				else
				{
					MeasurementCategory[] val = (MeasurementCategory[]) value;
					categories = new ArrayList(val);
				}
			}
		}

		/// <summary>
		/// Sums each non-null category's SelectedFeatureCount; a null list gives 0.
		/// </summary>
		public int SelectedFeatureCount
		{
			get
			{
				if(categories == null)
					return 0;

				int count = 0;

				foreach(MeasurementCategory category in categories)
				{
					if(category != null)
						count += category.SelectedFeatureCount;
				}

				return count;
			}

		}

		/// <summary>
		/// Same as above for SelectedSupportedFeatureCount; CellCategories uses this per-category
		/// value to decide which categories are reported as active.
		/// </summary>
		public int SelectedSupportedFeatureCount
		{
			get
			{
				if(categories == null)
					return 0;

				int count = 0;

				foreach(MeasurementCategory category in categories)
				{
					if(category != null)
						count += category.SelectedSupportedFeatureCount;
				}

				return count;
			}
		}

		/// <summary>
		/// Counts every stored entry, including null ones that came in through the Categories
		/// setter, and gives 0 when the list itself is null.
		/// </summary>
		public int Count
		{
			get
			{
				if(categories == null)
					return 0;

				return categories.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return isReadOnly;
			}
			set
			{
				isReadOnly = value;
			}
		}

		public bool IsFieldMeasurement
		{
			get
			{
				return isFieldMeasurement;
			}
			set
			{
				isFieldMeasurement = value;
			}
		}

		public MeasurementConfig()
		{}
		
		/// <summary>
		/// Base versions give neutral answers: true without touching the ref arguments, an empty
		/// required-mask array rather than null, and no boundary or derived masks.
		/// CellMeasurementConfig overrides all four with cell rules.
		/// </summary>
		public virtual bool GetDerivedMaskInfo(string maskName, ref string sourceMask1Name, ref string sourceMask2Name, ref string maskOperationName, ref bool derivedFromSingleMask)
		{
			return true;
		}

		public virtual string[] GetRequiredMasks(string categoryName)
		{
			string[] req = new string[0];

			return req;
		}
		
		public virtual bool IsBoundaryMask(string maskName)
		{
			return false;
		}

		public virtual bool IsDerivedMask(string maskName)
		{
			return false;
		}

		/// <summary>
		/// Rejects null but does not check for duplicates, so the same category, or one with the
		/// same name, can be added more than once.
		/// </summary>
		public bool Add(MeasurementCategory cat)
		{
			if(cat == null)
				return false;

			if(categories == null)
				categories = new ArrayList();

			categories.Add(cat);

			return true;
		}

		/// <summary>
		/// Selects all the features in all the categories
		/// </summary>
		/// <returns></returns>
		public bool SelectAllFeatures()
		{
			// A null or empty list counts as success, and null entries are skipped.
			if(categories == null || categories.Count == 0)
				return true;
			
			foreach(MeasurementCategory cat in categories)
			{
				if(cat != null)
					cat.SelectAllFeatures();
			}

			return true;
		}

		/// <summary>
		/// Deselects all the features in all the categories
		/// </summary>
		/// <returns></returns>
		public bool DeselectAllFeatures()
		{
			if(categories == null || categories.Count == 0)
				return true;
			
			foreach(MeasurementCategory cat in categories)
			{
				if(cat != null)
					cat.DeselectAllFeatures();
			}

			return true;
		}

		/// <summary>
		/// Passes the group type through unchanged, so the exact-string rules of
		/// MeasurementCategory.SelectGroupFeatures apply to every category.
		/// </summary>
		public bool SelectGroupFeatures(string type)
		{
			if(categories == null || categories.Count == 0)
				return true;
			
			foreach(MeasurementCategory cat in categories)
			{
				if(cat != null)
					cat.SelectGroupFeatures(type);
			}

			return true;
		}

		public bool DeselectGroupFeatures(string type)
		{
			if(categories == null || categories.Count == 0)
				return true;
			
			foreach(MeasurementCategory cat in categories)
			{
				if(cat != null)
					cat.DeselectGroupFeatures(type);
			}

			return true;
		}

		/// <summary>
		/// Virtual function to clone the object. This function
		/// should be overriden by the children to return their
		/// respective copies.
		/// </summary>
		/// <returns></returns>
		public virtual object Clone()
		{
			// Base class can never create functional copies of itself because
			// it could have data that is not moved from the child class over to 
			// the parents. Do not do it.
			return null;
		}
	}

	/// <summary>
	/// This class holds the state of the current cell measurement configuration. This
	/// is a type of MeasurementConfig. Since the category concept used for Cell is different
	/// from the generic MeasurementCategory concept this class handles with a new concept called
	/// CellCat type which is defined to capture the cell categories.
	/// </summary>
	[Serializable]
	public class CellMeasurementConfig : MeasurementConfig
	{
		/// <summary>
		/// Reports, in list order, only categories that have at least one selected supported
		/// feature and whose name maps to a known CellMeasurementCategory. For example, categories
		/// "Nucleus" (3 selected supported) and "Inter Cell" (0) yield just Nucleus. A name not
		/// matched by GetCategoryFromName is dropped. A null list yields an empty array, not null.
		/// </summary>
		public CellMeasurementCategory[] CellCategories
		{
			get
			{
				if(categories == null)
					return new CellMeasurementCategory[0];

				ArrayList catList = new ArrayList();
				
				foreach(MeasurementCategory c in categories)
				{
					if(c.SelectedSupportedFeatureCount > 0)
					{
						CellMeasurementCategory cellCat = GetCategoryFromName(c.CategoryName);
						
						if(cellCat != CellMeasurementCategory.Unknown)
							catList.Add(cellCat);
					}
				}
						
				return catList.ToArray(typeof(CellMeasurementCategory)) as CellMeasurementCategory[];
			}

			// Replaces all existing categories, and with them any feature selections they held.
			// Each new category gets only a name, its freshly constructed groups and empty mask
			// and channel names. An enum value that GetCategoryName does not list produces a
			// category named "".
			set
			{
				if(value == null)
				{
					categories = null;
				}
				else
				{
					categories = new ArrayList();

					foreach(CellMeasurementCategory cat in value)
					{
						// This stores a MeasurementCategory named with each category's display name.
						MeasurementCategory measCat = new MeasurementCategory();
						measCat.CategoryName = GetCategoryName(cat);
						categories.Add(measCat);
					}
				}
			}
		}

		public CellMeasurementConfig()
		{
			// Fixes the config type at construction; Clone also copies it from the source
			// instance.
			configType = MeasurementConfigType.Cell;
		}

		public override object Clone()
		{
			// Copies the scalar settings, then clones each category so the copy and the original
			// do not share category objects. The cloned array goes through the Categories setter,
			// which wraps it in a new ArrayList. A null list is carried over as null.
			MeasurementConfig config = new CellMeasurementConfig();
			config.ConfigType  = configType;
			config.IsReadOnly  = isReadOnly;
			config.IsFieldMeasurement = isFieldMeasurement;
			config.PrimaryMask = primaryMask;

			if(categories == null)
			{
				config.Categories = null;
				return config;
			}

			MeasurementCategory[] cats = new MeasurementCategory[categories.Count];

			// Copy object do a deep copy
			int i = 0;
			
			foreach(MeasurementCategory cat in categories)
			{
				cats[i] = cat.Clone() as MeasurementCategory;
				i++;
			}

			config.Categories = cats;

			return config;
		}

		/// <summary>
		/// These display names are the CategoryName keys used throughout. GetCategoryFromName is
		/// the exact inverse for every listed value. Unknown or any other value maps to "", which
		/// GetCategoryFromName turns back into Unknown.
		/// </summary>
		public static string GetCategoryName(CellMeasurementCategory c)
		{
			switch(c)
			{
				case CellMeasurementCategory.CellBoundary:
				{
					return "Cell Boundary";
				}

				case CellMeasurementCategory.Cytoplasm:
				{
					return "Cytoplasm";
				}

				case CellMeasurementCategory.WholeCell:
				{
					return "Whole Cell";
				}

				case CellMeasurementCategory.Nucleus:
				{
					return "Nucleus";
				}

				case CellMeasurementCategory.SpotAndFiber:
				{
					return "Spot and Fiber";
				}

				case CellMeasurementCategory.CellBoundaryToSpotAndFiber:
				{
					return "Cell Boundary to Spot and Fiber";
				}

				case CellMeasurementCategory.CytoplasmToSpotAndFiber:
				{
					return "Cytoplasm to Spot and Fiber";
				}

				case CellMeasurementCategory.WholeCellToSpotAndFiber:
				{
					return "Whole Cell to Spot and Fiber";
				}

				case CellMeasurementCategory.NucleusToSpotAndFiber:
				{
					return "Nucleus to Spot and Fiber";
				}

				case CellMeasurementCategory.CellBoundaryToNucleus:
				{
					return "Cell Boundary to Nucleus";
				}

				case CellMeasurementCategory.CytoplasmToNucleus:
				{
					return "Cytoplasm to Nucleus";
				}

				case CellMeasurementCategory.WholeCellToNucleus:
				{
					return "Whole Cell to Nucleus";
				}

				case CellMeasurementCategory.WholeCellToCellBoundary:
				{
					return "Whole Cell to Cell Boundary";
				}

				case CellMeasurementCategory.CytoplasmToCellBoundary:
				{
					return "Cytoplasm to Cell Boundary";
				}

				case CellMeasurementCategory.InterCell:
				{
					return "Inter Cell";
				}

				default:
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Exact, case-sensitive match; null or any other text, for example "nucleus", gives
		/// Unknown.
		/// </summary>
		public static CellMeasurementCategory GetCategoryFromName(string c)
		{
			switch(c)
			{
				case "Cell Boundary":
				{
					return CellMeasurementCategory.CellBoundary;
				}

				case "Cytoplasm":
				{
					return CellMeasurementCategory.Cytoplasm;
				}

				case "Whole Cell":
				{
					return CellMeasurementCategory.WholeCell;
				}

				case "Nucleus":
				{
					return CellMeasurementCategory.Nucleus;
				}

				case "Spot and Fiber":
				{
					return CellMeasurementCategory.SpotAndFiber;
				}

				case "Cell Boundary to Spot and Fiber":
				{
					return CellMeasurementCategory.CellBoundaryToSpotAndFiber;
				}

				case "Cytoplasm to Spot and Fiber":
				{
					return CellMeasurementCategory.CytoplasmToSpotAndFiber;
				}

				case "Whole Cell to Spot and Fiber":
				{
					return CellMeasurementCategory.WholeCellToSpotAndFiber;
				}

				case "Nucleus to Spot and Fiber":
				{
					return CellMeasurementCategory.NucleusToSpotAndFiber;
				}

				case "Cell Boundary to Nucleus":
				{
					return CellMeasurementCategory.CellBoundaryToNucleus;
				}

				case "Cytoplasm to Nucleus":
				{
					return CellMeasurementCategory.CytoplasmToNucleus;
				}

				case "Whole Cell to Nucleus":
				{
					return CellMeasurementCategory.WholeCellToNucleus;
				}

				case "Whole Cell to Cell Boundary":
				{
					return CellMeasurementCategory.WholeCellToCellBoundary;
				}

				case "Cytoplasm to Cell Boundary":
				{
					return CellMeasurementCategory.CytoplasmToCellBoundary;
				}

				case "Inter Cell":
				{
					return CellMeasurementCategory.InterCell;
				}

				default:
				{
					return CellMeasurementCategory.Unknown;
				}
			}
		}
		
		/// <summary>
		/// Only the five single-mask categories are non-relational; every other value, including
		/// InterCell and Unknown, returns true. For example, CytoplasmToNucleus gives true and
		/// Nucleus gives false.
		/// </summary>
		public static bool IsCategoryRelational(CellMeasurementCategory c)
		{
			bool retVal = true;
			
			switch(c)
			{
				case CellMeasurementCategory.CellBoundary:
				case CellMeasurementCategory.Cytoplasm:
				case CellMeasurementCategory.WholeCell:
				case CellMeasurementCategory.Nucleus:
				case CellMeasurementCategory.SpotAndFiber:
				{
					retVal = false;
					
					break;
				}
				
				default:
				{
					retVal = true;
					
					break;
				}
			}

			return retVal;
		}

		/// <summary>
		/// The five mask names equal the display names of the matching single-mask categories, so a
		/// category name such as "Cytoplasm" is also a valid mask name here; any other value gives
		/// "".
		/// </summary>
		public static string GetMaskTypeName(CellMaskType type)
		{
			switch(type)
			{
				case CellMaskType.CellBoundary:				
				{
					return "Cell Boundary";
				}
				
				case CellMaskType.Cytoplasm:
				{
					return "Cytoplasm";
				}
				
				case CellMaskType.Nucleus:	
				{
					return "Nucleus";
				}
				
				case CellMaskType.WholeCell:
				{
					return "Whole Cell";
				}
				
				case CellMaskType.SpotAndFiber:
				{
					return "Spot and Fiber";
				}
				
				default:
				{
					return "";
				}
			}
		}
		
		/// <summary>
		/// Inverse of GetMaskTypeName; unmatched or null names fall out of the switch to Unknown.
		/// </summary>
		public static CellMaskType GetMaskTypeFromName(string typeName)
		{
			switch(typeName)
			{
				case "Cell Boundary":
				{
					return CellMaskType.CellBoundary;
				}

				case "Cytoplasm":
				{
					return CellMaskType.Cytoplasm;
				}

				case "Nucleus":
				{
					return CellMaskType.Nucleus;
				}

				case "Whole Cell":
				{
					return CellMaskType.WholeCell;
				}

				case "Spot and Fiber":
				{
					return CellMaskType.SpotAndFiber;
				}
			}

			return CellMaskType.Unknown;
		}
		
		/// <summary>
		/// True only for CellBoundary and Cytoplasm, the two types that
		/// GetSourceMasksForDerivedTypeMask has sources for; any other value, Unknown included,
		/// keeps the initial false.
		/// </summary>
		public static bool IsDerivedTypeMask(CellMaskType type)
		{
			bool retVal = false;
			
			switch(type)
			{
				case CellMaskType.CellBoundary:
				{
					retVal = true;
					break;
				}
				
				case CellMaskType.Cytoplasm:
				{
					retVal = true;
					break;
				}
				
				case CellMaskType.Nucleus:
				{
					retVal = false;
					break;
				}
				
				case CellMaskType.WholeCell:
				{
					retVal = false;
					break;
				}
				
				case CellMaskType.SpotAndFiber:
				{
					retVal = false;
					break;
				}
			}

			
			return retVal;
		}
		
		/// <summary>
		/// Returns a new array on each call, or null for any type that is not derived, so callers
		/// must check for null before iterating.
		/// </summary>
		public static CellMaskType[] GetSourceMasksForDerivedTypeMask(CellMaskType type)
		{
			switch(type)
			{
				case CellMaskType.CellBoundary:
				{
					// Cell Boundary is created from the WholeCell mask
					return new CellMaskType[] {CellMaskType.WholeCell};
				}
				
				case CellMaskType.Cytoplasm:
				{
					// Cytoplasm is created from the WholeCell subtracted by Nucleus.
					return new CellMaskType[] {CellMaskType.WholeCell, CellMaskType.Nucleus};
				}
			}
			
			return null;
		}

		/// <summary>
		/// This is the code to return what masks are to be created by the masking stage given
		/// the measurement categories selected. This sort of duplicates the recipe stage but
		/// with different categories.
		/// </summary>
		/// <param name="configs"></param>
		/// <returns></returns>
		public static CellMaskType[] GetMaskTypes(CellMeasurementCategory[] configs)
		{
			// One flag per mask type, at index mask type value minus one. Flags only ever go from
			// false to true, so categories that share a mask collapse into one entry.
			bool[] addFlags = new bool[5]{false, false, false, false, false};

			if(configs != null)
			{
				foreach(CellMeasurementCategory c in configs)
				{
					// Any unlisted category sets no flag here. Inter Cell asks for Whole Cell,
					// as GetRequiredMasks does.
					switch(c)
					{
						case CellMeasurementCategory.InterCell:
						{
							addFlags[(int) CellMaskType.WholeCell - 1] = true;
							break;
						}

						case CellMeasurementCategory.CellBoundary:
						{
							addFlags[(int) CellMaskType.CellBoundary - 1] = true;
							break;
						}

						case CellMeasurementCategory.Cytoplasm:
						{
							addFlags[(int) CellMaskType.Cytoplasm - 1] = true;
							break;
						}

						case CellMeasurementCategory.WholeCell:
						{
							addFlags[(int) CellMaskType.WholeCell - 1] = true;
							break;
						}

						case CellMeasurementCategory.Nucleus:
						{
							addFlags[(int) CellMaskType.Nucleus - 1] = true;
							break;
						}

						case CellMeasurementCategory.SpotAndFiber:
						{
							addFlags[(int) CellMaskType.SpotAndFiber - 1] = true;
							break;
						}

						case CellMeasurementCategory.CellBoundaryToSpotAndFiber:
						{
							addFlags[(int) CellMaskType.CellBoundary - 1] = true;
							addFlags[(int) CellMaskType.SpotAndFiber - 1] = true;
							break;
						}

						case CellMeasurementCategory.CytoplasmToSpotAndFiber:
						{
							addFlags[(int) CellMaskType.Cytoplasm - 1] = true;
							addFlags[(int) CellMaskType.SpotAndFiber - 1] = true;
							break;
						}

						case CellMeasurementCategory.WholeCellToSpotAndFiber:
						{
							addFlags[(int) CellMaskType.WholeCell - 1] = true;
							addFlags[(int) CellMaskType.SpotAndFiber - 1] = true;
							break;
						}

						case CellMeasurementCategory.NucleusToSpotAndFiber:
						{
							addFlags[(int) CellMaskType.Nucleus - 1] = true;
							addFlags[(int) CellMaskType.SpotAndFiber - 1] = true;
							break;
						}

						case CellMeasurementCategory.CellBoundaryToNucleus:
						{
							addFlags[(int) CellMaskType.CellBoundary - 1] = true;
							addFlags[(int) CellMaskType.Nucleus - 1] = true;
							break;
						}

						case CellMeasurementCategory.CytoplasmToNucleus:
						{
							addFlags[(int) CellMaskType.Cytoplasm - 1] = true;
							addFlags[(int) CellMaskType.Nucleus - 1] = true;
							break;
						}

						case CellMeasurementCategory.WholeCellToNucleus:
						{
							addFlags[(int) CellMaskType.WholeCell - 1] = true;
							addFlags[(int) CellMaskType.Nucleus - 1] = true;
							break;
						}

						case CellMeasurementCategory.WholeCellToCellBoundary:
						{
							addFlags[(int) CellMaskType.WholeCell - 1] = true;
							addFlags[(int) CellMaskType.CellBoundary - 1] = true;
							break;
						}

						case CellMeasurementCategory.CytoplasmToCellBoundary:
						{
							addFlags[(int) CellMaskType.Cytoplasm - 1] = true;
							addFlags[(int) CellMaskType.CellBoundary - 1] = true;
							break;
						}
					}
				}
			}

			List<CellMaskType> maskTypes = new List<CellMaskType>();

			// Walks the slots in order, so the output is sorted by mask type value rather than by
			// input order, and only values 1 to 5 can appear. For example, {CytoplasmToNucleus,
			// InterCell} sets Cytoplasm, Nucleus and WholeCell, returned in enum value order. The
			// masks a derived type is built from are not added here;
			// GetSourceMasksForDerivedTypeMask gives those. Null or empty input gives an empty
			// array.
			for(int i = 0; i < 5; i++)
			{
				if(addFlags[i])
				{
					maskTypes.Add((CellMaskType)(i + 1));	// Remember this enum starts at 1
				}
			}

			return maskTypes.ToArray();
		}

		/// <summary>
		/// Exact, case-sensitive match on "Cell Boundary" only; the name must be non-null because
		/// Equals is called on it.
		/// </summary>
		public override bool IsBoundaryMask(string maskName)
		{
			bool retVal = false;

			if(maskName.Equals("Cell Boundary") == true)
			{
				retVal = true;
			}

			return retVal;
		}

		/// <summary>
		/// String form of IsDerivedTypeMask: true only for "Cell Boundary" and "Cytoplasm", while a
		/// null or other name falls through to false.
		/// </summary>
		public override bool IsDerivedMask(string maskName)
		{
			bool retVal = false;
			
			switch(maskName)
			{
				case "Cell Boundary":
				case "Cytoplasm":
				{
					retVal = true;
					
					break;
				}
			}

			return retVal;
		}
			
		/// <summary>
		/// The outputs are reset to "None" and single-source before the switch, so they are defined
		/// even when the method returns false. "Cell Boundary" gives source "Whole Cell" with no
		/// operation. "Cytoplasm" gives "Whole Cell" Subtract "Nucleus", from two masks. Any other
		/// name returns false.
		/// </summary>
		public override bool GetDerivedMaskInfo(string maskName, ref string sourceMask1Name, ref string sourceMask2Name, ref string maskOperationName, ref bool derivedFromSingleMask)
		{
			sourceMask1Name = "None";
			sourceMask2Name = "None";
			maskOperationName = "None";
			derivedFromSingleMask = true;
			
			switch(maskName)
			{
				case "Cell Boundary":
				{
					sourceMask1Name  = "Whole Cell";
					break;
				}

				case "Cytoplasm":
				{
					sourceMask1Name    = "Whole Cell";
					sourceMask2Name    = "Nucleus";
					maskOperationName  = "Subtract";
					derivedFromSingleMask = false;
					break;
				}
				
				default:
				{
					return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// A single-mask category needs its own mask, and a relational one needs both masks in the
		/// order they appear in its name. For example, "Cytoplasm to Cell Boundary" gives
		/// {"Cytoplasm", "Cell Boundary"}. These names match the mask types GetMaskTypes sets for
		/// the same category. Unmatched names give an empty array, never null.
		/// </summary>
		public override string[] GetRequiredMasks(string categoryName)
		{
			switch(categoryName)
			{
				case "Cell Boundary":
				{
					return new string[] {"Cell Boundary"};
				}

				case "Cytoplasm":
				{
					return new string[] {"Cytoplasm"};
				}

				case "Whole Cell":
				{
					return new string[] {"Whole Cell"};
				}

				case "Nucleus":
				{
					return new string[] {"Nucleus"};
				}

				case "Spot and Fiber":
				{
					return new string[] {"Spot and Fiber"};
				}

				case "Cell Boundary to Spot and Fiber":
				{
					return new string[] {"Cell Boundary", "Spot and Fiber"};
				}

				case "Cytoplasm to Spot and Fiber":
				{
					return new string[] {"Cytoplasm", "Spot and Fiber"};
				}

				case "Whole Cell to Spot and Fiber":
				{
					return new string[] {"Whole Cell", "Spot and Fiber"};
				}

				case "Nucleus to Spot and Fiber":
				{
					return new string[] {"Nucleus", "Spot and Fiber"};
				}

				case "Cell Boundary to Nucleus":
				{
					return new string[] {"Cell Boundary", "Nucleus"};
				}

				case "Cytoplasm to Nucleus":
				{
					return new string[] {"Cytoplasm", "Nucleus"};
				}

				case "Whole Cell to Nucleus":
				{
					return new string[] {"Whole Cell", "Nucleus"};
				}

				case "Whole Cell to Cell Boundary":
				{
					return new string[] {"Whole Cell", "Cell Boundary"};
				}

				case "Cytoplasm to Cell Boundary":
				{
					return new string[] {"Cytoplasm", "Cell Boundary"};
				}

				case "Inter Cell":
				{
					return new string[] {"Whole Cell"};
				}

				default:
				{
					return new string[] {};
				}
			}
		}
	}
}
