/*
 * Classifies the samples of a feature data set into categories using fuzzy rules built from
 * per-feature membership functions. A recipe holds rules and the features they may use.
 * UpdateLabelTemplate turns the distinct rule categories into a label template, and
 * ApplyFuzzyLogicOnDataSet reads that template, so the template must be built before rules are
 * applied. Applying first checks through GetRequiredMeasurementNames that the data set's feature
 * names cover the rules' measurements, then maps each channel-plus-measurement key to a column. It
 * then scores every sample per category as the maximum over that category's rules of the minimum
 * membership value across each rule's features, and writes the winning category index back.
 * FuzzyLogicMembership evaluates one term as a plateau with optional linear ramps, and the two
 * Initialize methods reset the recipe to preset feature sets for color or grayscale images.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using System.Drawing;
using System.Windows.Forms;

using DravoNia.Recipe;
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Mining.RTree.Objects;

namespace SVCell.CyriRex.Recipes
{
	#region ------------- FuzzyLogicRecipe ------------------------------------

	/// <summary>
	/// CreatesObjects is false: ApplyFuzzyLogicOnDataSet only writes classification results into
	/// the data set it is given.
	/// </summary>
	[Serializable]
	[Model(Name="Fuzzy Logic Procedure")]
	public class FuzzyLogicRecipe : RecipeBase, IRecipe
	{
		#region ------------- Data Members ----------------------------------------

		/// <summary>
		/// Order matters: categories get their indices in order of first appearance here, and
		/// within a category an earlier rule keeps the lead on equal scores.
		/// </summary>
		private List<FuzzyLogicRule> rules = new List<FuzzyLogicRule>();
		/// <summary>
		/// Only these features are mapped to data set columns, so every feature used by a rule must
		/// also appear here with the same channel and measurement names for its column to be found.
		/// </summary>
		private List<FuzzyLogicFeature> availableFeatures = new List<FuzzyLogicFeature>();

		/// <summary>
		/// Built by UpdateLabelTemplate; its label names, without None, define the category indices
		/// used during classification.
		/// </summary>
		private LabelTemplate template;

		/// <summary>
		/// Backs CustomAnnotation, which reads null as an empty string.
		/// </summary>
		protected string annotation;

		#endregion

		#region ------------- Overriden IImageOperation Methods -------------------

		public override bool CreatesObjects
		{
			get{ return false; }
		}

		#endregion
 
		#region ------------- Public Methods & Properties -------------------------

		public List<FuzzyLogicRule> Rules
		{
			get{return rules;}
			set{rules = value;}
		}

		public List<FuzzyLogicFeature> AvailableFeatures
		{
			get{return availableFeatures;}
			set{availableFeatures = value;}
		}

		public LabelTemplate Template
		{
			get{return template;}
			set{template = value;}
		}

		/// <summary>
		/// Returns null rather than an empty array when there are no features; otherwise gives one
		/// measurement name per feature, in list order.
		/// </summary>
		public string[] RequiredMeasurements
		{
			get
			{
				if( availableFeatures.Count == 0 )
					return null;

				string[] measurements = new string[availableFeatures.Count];
				for( int i = 0; i < availableFeatures.Count; i++ )
					measurements[i] = (availableFeatures[i]).MeasurementName;

				return measurements;
			}
		}

		/// <summary>
		/// Duplicates are judged by List.Contains, that is by the rule type's Equals; a duplicate
		/// leaves the list unchanged and returns false.
		/// </summary>
		public bool AddRule(FuzzyLogicRule rule )
		{
			if( rules.Contains( rule ) )
				return false;

			rules.Add(rule);
			return true;
		}

		/// <summary>
		/// Replaces the template with one label per distinct rule Category. Each label's value and
		/// its DefaultColors entry use the label's index; for example, categories A, B, A, C give
		/// A=0, B=1, C=2. With no rules it returns false and keeps the old template.
		/// </summary>
		public bool UpdateLabelTemplate()
		{
			if( rules.Count == 0 )
				return false;

			// Create a new label template
			LabelTemplate lTemplate = new LabelTemplate();

			int numLabels = 0;

			// Add all categories to the new template as ObjectLabels
			foreach( FuzzyLogicRule tmpRule in rules )
			{
				// A category seen earlier already has its label, so it is skipped and numLabels is
				// not advanced.
				if( lTemplate.GetLabelByName(tmpRule.Category) == null )
				{
					ObjectLabel objLabel = new ObjectLabel(tmpRule.Category, LabelTemplate.DefaultColors[numLabels], (double) numLabels, "");
					lTemplate.AddLabel(objLabel);
					numLabels++;
				}
			}

			template = lTemplate;
			return true;
		}

		/// <summary>
		/// Returns false for a null or empty set, or when the required measurements can't be
		/// matched; otherwise labels every sample and returns true.
		/// </summary>
		public bool ApplyFuzzyLogicOnDataSet(RTreeDataSet inputDataSet)
		{
			if( inputDataSet == null || inputDataSet.NumSamples == 0 )
				return false;

			int i, j;

			// Determine if input data set contains all the required measurements
			// Also determine the indices of those required measurements
			string missingMeas = null;
			string[] features = inputDataSet.GetFeatureNames();

			// Gets one matched data set feature name per distinct rule feature; null means some
			// rule feature has no matching column.
			string[] reqFeatures = GetRequiredMeasurementNames(features, ref missingMeas);

			// The matched count must equal the data set's column count. For example, three
			// distinct rule features against a four-column set return false.
			if( reqFeatures == null || reqFeatures.Length != inputDataSet.NumFeatures )
				return false;

			int numSamples = inputDataSet.NumSamples;
			int numFeatures = inputDataSet.NumFeatures;

			// The position of a category in this array is the index later stored as the sample's
			// classification result.
			string[] categories = template.GetLabelNamesWithoutNone();
			int numCategories = categories.Length;

			// For each category, keep an array of corresponding rules for faster access
			List<FuzzyLogicRule>[] catRules = new List<FuzzyLogicRule>[numCategories];

			// Groups rules by exact Category string; a rule whose category is not in the template
			// is never evaluated.
			for( i = 0; i < numCategories; i++ )
			{
				catRules[i] = new List<FuzzyLogicRule>();

				for( j = 0; j < rules.Count; j++ )
				{
					if( categories[i].Equals(rules[j].Category) )
						catRules[i].Add(rules[j]);
				}
			}



			// Determine indices of features measurements within each sample
			Hashtable measIndicesTable = new Hashtable(numFeatures);
			string[] sampleToFeatures = inputDataSet.GetFeatureNames();
			int k;
			string chanMeas;


			// A column matches when it contains the measurement name in its given, lower or upper
			// case, and also the channel name unless the channel is "None". Later matches
			// overwrite earlier ones, so with "None" and "_Area", columns "Red-_Area" and
			// "Green-_Area" leave the key pointing at the later column.
			foreach( FuzzyLogicFeature feat in availableFeatures )
			{
				for( k = 0; k < numFeatures; k++ )
				{
					if( sampleToFeatures[k].Contains(feat.MeasurementName) ||
						sampleToFeatures[k].Contains(feat.MeasurementName.ToLower()) ||
						sampleToFeatures[k].Contains(feat.MeasurementName.ToUpper()) )
					{
						if( "None".Equals(feat.ChannelName) || 
							sampleToFeatures[k].Contains(feat.ChannelName) ||
							sampleToFeatures[k].Contains(feat.ChannelName.ToLower()) ||
							sampleToFeatures[k].Contains(feat.ChannelName.ToUpper()) )
						{
							// Keys join channel and measurement, for example "Red-_MeanIntensity"
							// or "None_Area"; rule features are looked up with the same
							// concatenation.
							chanMeas = feat.ChannelName + feat.MeasurementName;
							measIndicesTable[chanMeas] = k;
						}
					}
				}
			}

			// For each sample



			double maxCatProb, maxProb;
			int bestCatIndex;
			double sampleFeatureValue;


			double[] catsMaxProbabilities = new double[numCategories];

			for( i = 0; i < numCategories; i++ )
				catsMaxProbabilities[i] = 0.0;



			int maxPriority = 0;
			int bestPriority = -1;

			RTreeDataSample curSample = null;
			double ruleProb = 0;
			double ruleTotProb = 0;
			int ruleFeatureCnt = 0;
			double ruleAvgProb = 0;



			double featProb;
			int ci;

			// For each sample, the rules act as fuzzy AND (minimum over a rule's features) and
			// fuzzy OR (maximum over a category's rules), and the best category is then chosen
			// across categories.
			for( i = 0; i < numSamples; i++ )
			{
				curSample = inputDataSet[i];
				maxProb = 0;
				bestCatIndex = 0;
				// Starting the leader at priority -1 and probability 0 means that, when every
				// category scores 0, category 0 is kept unless a later one has a higher feature
				// average.
				maxPriority = -1;
				ruleAvgProb = 0;

				// For each category
				for( ci = 0; ci < numCategories; ci++ )
				{
					// Initialize some variables
					maxCatProb = 0;
					ruleTotProb = 0;
					ruleFeatureCnt = 0;
					bestPriority = -1;

					// Apply all rules for category and take the higest value
					for( j = 0; j < catRules[ci].Count; j++ )
					{
						// Initialize some variables
						ruleProb = Double.MaxValue;


						// For each feature of the rule
						foreach( FuzzyLogicFeature f in catRules[ci][j].Features )
						{
							// Find out the required feature measurement for 
							// the sample
							chanMeas = f.ChannelName + f.MeasurementName;
							// Column lookup through the key map built above, using the same
							// channel-plus-measurement key.
							sampleFeatureValue = curSample.Features[(int) measIndicesTable[chanMeas] ];

							// Calculate the corresponding probability of our distribution

							featProb = f.Memberships[f.SelectedMembershipIndex].CalculateProbability(sampleFeatureValue);

							// These totals run over every feature evaluation of all the category's
							// rules, not only the winning rule; they feed the average used as the
							// last tie-breaker.
							ruleTotProb += featProb;
							ruleFeatureCnt++;

							// Calculate minimum probability of all rule measurements
							if( featProb < ruleProb )
								ruleProb = featProb;
						}

						// Calculate maximum probability of all category rules
						if( ruleProb > maxCatProb )
						{
							maxCatProb = ruleProb;
							bestPriority = catRules[ci][j].Priority;
						}
					}

					// Store max category probability for this category
					catsMaxProbabilities[ci] = maxCatProb;

					// Calculate maximum probability for all categories
					if( maxCatProb > maxProb )
					{
						bestCatIndex = ci;
						maxProb = maxCatProb;
						maxPriority = bestPriority;
						ruleAvgProb = ruleFeatureCnt == 0 ? 0 : ruleTotProb / ruleFeatureCnt;
					}
					else if( maxCatProb == maxProb )
					{
						// maxPriority is reset for each sample and holds the current leader's
						// priority.
						if( bestPriority > maxPriority )
						{
							bestCatIndex = ci;
							maxProb = maxCatProb;
							maxPriority = bestPriority;
							ruleAvgProb = ruleFeatureCnt == 0 ? 0 : ruleTotProb / ruleFeatureCnt;
						}

						else if( bestPriority == maxPriority )
						{
							double avgProb = ruleFeatureCnt == 0 ? 0 : ruleTotProb / ruleFeatureCnt;

							if( avgProb > ruleAvgProb )
							{
								bestCatIndex = ci;
								maxProb = maxCatProb;
								ruleAvgProb = avgProb;
							}
						}
					}
				}

				// Store a corresponding category in sample
				inputDataSet.setClassificationResult(i, bestCatIndex);
			}

			return true;
		}

		/// <summary>
		/// Deduplicates rule features by FeatureName, so the first occurrence's channel and
		/// measurement are used, and returns null for null or empty input. On the first feature
		/// without a matching column it sets missingMeas and returns null: "Red-" with
		/// "_MeanIntensity" gives "Red-* MeanIntensity", and "None" with "_Area" gives "* Area".
		/// </summary>
		public string[] GetRequiredMeasurementNames(string[] features, ref string missingMeas)
		{
			if( features == null || features.Length == 0 )
				return null;

			List<FuzzyLogicFeature> foundFeatures = new List<FuzzyLogicFeature>();
			bool alreadyFound;
			
			foreach( FuzzyLogicRule rule in rules )
			{
				foreach( FuzzyLogicFeature f in rule.Features )
				{
					alreadyFound = false;

					foreach( FuzzyLogicFeature fF in foundFeatures )
					{
						if( fF.FeatureName.Equals( f.FeatureName ) )
						{
							alreadyFound = true;
							break;
						}
					}

					if( !alreadyFound )
						foundFeatures.Add(f);
				}
			}

			List<string> neededMeas = new List<string>();
			bool foundFlag;
			int k;

			foreach( FuzzyLogicFeature f in foundFeatures )
			{
				foundFlag = false;

				// The !foundFlag condition stops at the first matching column, so each feature
				// adds at most one name, and two features may add the same column.
				for( k = 0; k < features.Length && !foundFlag; k++ )
				{
					if( features[k].Contains(f.MeasurementName) ||
						features[k].Contains(f.MeasurementName.ToLower()) ||
						features[k].Contains(f.MeasurementName.ToUpper()) )
					{
						if( "None".Equals(f.ChannelName) || 
							features[k].Contains(f.ChannelName) ||
							features[k].Contains(f.ChannelName.ToLower()) ||
							features[k].Contains(f.ChannelName.ToUpper()) )
						{
							foundFlag = true;
							neededMeas.Add(features[k]);
						}
					}

						
				}

				if( !foundFlag )
				{
					missingMeas = String.Empty;
					if( "None".Equals(f.ChannelName) )
						missingMeas = "*" + f.MeasurementName.Replace("_", " ");
					else
						missingMeas = f.ChannelName + "*" + f.MeasurementName.Replace("_", " ");

					return null;
				}
			}

			return neededMeas.ToArray();
		}

		/// <summary>
		/// Clears all rules and sets up five features: Size, Shape, and mean intensity for the
		/// Red-, Green- and Blue- channels. Each feature has three terms, and neighbouring terms
		/// overlap on their ramps; for example, Medium area ramps 13→18, is full from 18 to 30 and
		/// falls 30→35.
		/// </summary>
		public bool InitializeAsColorImage()
		{
			// Clear rules and features
			rules.Clear();
			availableFeatures.Clear();

			FuzzyLogicMembership[] area_TriMemberships = new FuzzyLogicMembership[3];
			//          name, extendLower, lowerLimit, lowerLimitEnabled, upperLimit, upperLimitExtend, upperLimitEnabled
			area_TriMemberships[0] = new FuzzyLogicMembership("Small",   0,   0,false,10,15,true);
			area_TriMemberships[1] = new FuzzyLogicMembership("Medium",  13,  18,true,30,35,true);
			area_TriMemberships[2] = new FuzzyLogicMembership("Large",   33,  38,true, 0, 0,false);
			//          name, channelName, measName, memberships
			availableFeatures.Add(new FuzzyLogicFeature("Size", "None",   "_Area", area_TriMemberships));

			area_TriMemberships[0] = new FuzzyLogicMembership("Disk",    0,   0,false, 1, 1.5,true);
			area_TriMemberships[1] = new FuzzyLogicMembership("Oval",    1,   1.5,true,5,5.5,true);
			area_TriMemberships[2] = new FuzzyLogicMembership("Thin",    5,  5.5,true, 0, 0,false);
			availableFeatures.Add(new FuzzyLogicFeature("Shape", "None",   "_LengthWidthRatio", area_TriMemberships));

			area_TriMemberships[0] = new FuzzyLogicMembership("Low",  0,  0  ,false, 50, 60,true);
			area_TriMemberships[1] = new FuzzyLogicMembership("Medium", 50, 60 ,true, 150,160,true);
			area_TriMemberships[2] = new FuzzyLogicMembership("High",    150, 160,true, 0, 0,false);
			availableFeatures.Add(new FuzzyLogicFeature("Red Intensity", "Red-",   "_MeanIntensity", area_TriMemberships));

			area_TriMemberships[0] = new FuzzyLogicMembership("Low",  0,   0  ,false, 50, 60,true);
			area_TriMemberships[1] = new FuzzyLogicMembership("Medium", 50,  60,true, 150,160,true);
			area_TriMemberships[2] = new FuzzyLogicMembership("High",    150, 160,true, 0, 0,false);
			availableFeatures.Add(new FuzzyLogicFeature("Green Intensity", "Green-",   "_MeanIntensity", area_TriMemberships));

			area_TriMemberships[0] = new FuzzyLogicMembership("Low",  0,   0  ,false, 50, 60,true);
			area_TriMemberships[1] = new FuzzyLogicMembership("Medium", 50, 60 ,true, 150,160,true);
			area_TriMemberships[2] = new FuzzyLogicMembership("High",    150, 160,true, 0, 0,false);
			availableFeatures.Add(new FuzzyLogicFeature("Blue Intensity",   "Blue-",   "_MeanIntensity", area_TriMemberships));

			return true;
		}



		/// <summary>
		/// Same Size and Shape presets as the color version, plus a single Intensity feature on
		/// channel "None", which matches any column containing "_MeanIntensity".
		/// </summary>
		public bool InitializeAsGrayscaleImage()
		{
			// Clear rules and features
			rules.Clear();
			availableFeatures.Clear();

			FuzzyLogicMembership[] area_TriMemberships = new FuzzyLogicMembership[3];
			//          name, extendLower, lowerLimit, lowerLimitEnabled, upperLimit, upperLimitExtend, upperLimitEnabled
			area_TriMemberships[0] = new FuzzyLogicMembership("Small",   0,   0,false,10,15,true);
			area_TriMemberships[1] = new FuzzyLogicMembership("Medium",  13,  18,true,30,35,true);
			area_TriMemberships[2] = new FuzzyLogicMembership("Large",   33,  38,true, 0, 0,false);
			//          name, channelName, measName, memberships
			availableFeatures.Add(new FuzzyLogicFeature("Size", "None",   "_Area", area_TriMemberships));

			area_TriMemberships[0] = new FuzzyLogicMembership("Disk",    0,   0,false, 1, 1.5,true);
			area_TriMemberships[1] = new FuzzyLogicMembership("Oval",    1,   1.5,true,5,5.5,true);
			area_TriMemberships[2] = new FuzzyLogicMembership("Thin",    5,  5.5,true, 0, 0,false);
			availableFeatures.Add(new FuzzyLogicFeature("Shape", "None",   "_LengthWidthRatio", area_TriMemberships));

			area_TriMemberships[0] = new FuzzyLogicMembership("Low",  0,  0  ,false, 50, 60,true);
			area_TriMemberships[1] = new FuzzyLogicMembership("Medium", 50, 60 ,true, 150,160,true);
			area_TriMemberships[2] = new FuzzyLogicMembership("High",    150, 160,true, 0, 0,false);
			availableFeatures.Add(new FuzzyLogicFeature("Intensity", "None",   "_MeanIntensity", area_TriMemberships));

			return true;
		}

		#endregion

		#region ------------- Overriden RecipeBase Properties and Methods -------

		/// <summary>
		/// Returning null makes IsParameterized false.
		/// </summary>
		public override IList UserParametizedOp
		{
			get{return null;}
			set{}
		}

		public override bool IsParameterized
		{
			get{ return (UserParametizedOp != null); }
		}

		public override bool FloatUpParams
		{
			get{ return false; }
			set{}
		}

		public override string ApplicationName
		{
			get{return "";}
			set{}
		}

		/// <summary>
		/// Never returns null.
		/// </summary>
		public override string CustomAnnotation
		{
			get
			{
				if( annotation == null )
					return String.Empty;
				return annotation;
			}
			set{annotation = value;}
		}

		#endregion

		#region  ------------- ICloneable Members ---------------------------------

		/// <summary>
		/// MemberwiseClone copies fields by reference, so rules and features are then replaced with
		/// per-item clones, while template and annotation are shared with the original.
		/// </summary>
		public object Clone()
		{
			FuzzyLogicRecipe recipe = (FuzzyLogicRecipe) this.MemberwiseClone();
			recipe.rules = rules.ConvertAll(rule => (FuzzyLogicRule)rule.Clone());
			recipe.availableFeatures = availableFeatures.ConvertAll(feature => (FuzzyLogicFeature)feature.Clone());
			return recipe;
		}

		#endregion
	}

	#endregion

	#region ------------- FuzzyMembership -----------------------------------------

	/// <summary>
	/// One fuzzy term: full membership between LowerLimit and UpperLimit, with linear ramps out to
	/// the extend values; a disabled side is unbounded at full membership.
	/// </summary>
	[Serializable]
	public class FuzzyLogicMembership : ICloneable
	{
		#region ------------- Data Members -----------------------------------

		private string membershipName = "Unknown";

		private double lowerLimit = 0;
		private double lowerLimitExtend = 0;
		private bool lowerLimitEnabled = false;

		private double upperLimit = 0;
		private double upperLimitExtend = 0;
		private bool upperLimitEnabled = false;

		#endregion

		#region ------------- Constructors -----------------------------------

		public FuzzyLogicMembership()
		{
		}

		public FuzzyLogicMembership(string theMembershipName, double theLowerLimitExtend, double theLowerLimit, bool theLowerLimitEnabled,
									double theUpperLimit, double theUpperLimitExtend, bool theUpperLimitEnabled )
		{
			Update(theMembershipName, theLowerLimitExtend, theLowerLimit, theLowerLimitEnabled, 
										 theUpperLimit, theUpperLimitExtend, theUpperLimitEnabled );

		}

		#endregion

		#region ------------- Public Members ---------------------------------

		public string MembershipName
		{
			get{ return membershipName; }
			set{ membershipName = value; }
		}

		public double LowerLimit
		{
			get{ return lowerLimit; }
			set{ lowerLimit = value; }
		}

		public double LowerLimitExtend
		{
			get{ return lowerLimitExtend; }
			set{ lowerLimitExtend = value; }
		}

		public bool LowerLimitEnabled
		{
			get{ return lowerLimitEnabled; }
			set{ lowerLimitEnabled = value; }
		}

		public double UpperLimit
		{
			get{ return upperLimit; }
			set{ upperLimit = value; }
		}

		public double UpperLimitExtend
		{
			get{ return upperLimitExtend; }
			set{ upperLimitExtend = value; }
		}

		public bool UpperLimitEnabled
		{
			get{ return upperLimitEnabled; }
			set{ upperLimitEnabled = value; }
		}

		/// <summary>
		/// Checks only the enabled sides: the lower extend must not exceed the lower limit, and the
		/// upper extend must not be below the upper limit. With both sides enabled it also requires
		/// the upper limit to be at least the lower extend.
		/// </summary>
		public bool AreLimitsValid()
		{
			bool valid = true;

			if( lowerLimitEnabled )
			{
				if( UpperLimitEnabled )
				{
					if( lowerLimit < lowerLimitExtend || 
						upperLimit < lowerLimitExtend ||
						upperLimitExtend < upperLimit )
						valid = false;
				}
				else
				{
					if( lowerLimit < lowerLimitExtend )
						valid = false;
				}
			}
			else
			{
				if( UpperLimitEnabled )
				{
					if( upperLimitExtend < upperLimit )
						valid = false;
				}
			}

			return valid;
		}

		/// <summary>
		/// Copies every field from m; returns false and changes nothing when m is null.
		/// </summary>
		public bool Update(FuzzyLogicMembership m)
		{
			if( m == null )
				return false;

			membershipName = m.MembershipName;

			lowerLimit = m.LowerLimit;
			lowerLimitExtend = m.LowerLimitExtend;
			lowerLimitEnabled = m.LowerLimitEnabled;

			upperLimit = m.UpperLimit;
			upperLimitExtend = m.UpperLimitExtend;
			upperLimitEnabled = m.UpperLimitEnabled;

			return true;
		}

		/// <summary>
		/// The argument order puts the extend before the limit on the lower side but after it on
		/// the upper side, as the calls in FuzzyLogicRecipe follow.
		/// </summary>
		public bool Update(string theMembershipName, double theLowerLimitExtend, double theLowerLimit, bool theLowerLimitEnabled,
			double theUpperLimit, double theUpperLimitExtend, bool theUpperLimitEnabled )
		{
			membershipName = theMembershipName;

			lowerLimit = theLowerLimit;
			lowerLimitExtend = theLowerLimitExtend;
			lowerLimitEnabled = theLowerLimitEnabled;

			upperLimit = theUpperLimit;
			upperLimitExtend = theUpperLimitExtend;
			upperLimitEnabled = theUpperLimitEnabled;

			return true;
		}

		/// <summary>
		/// Field-by-field copy, which FuzzyLogicRecipe.Clone relies on for its deep copy.
		/// </summary>
		public object Clone()
		{
			FuzzyLogicMembership m = new FuzzyLogicMembership();
			
			m.MembershipName = membershipName;

			m.LowerLimit = lowerLimit;
			m.LowerLimitExtend = lowerLimitExtend;
			m.LowerLimitEnabled = lowerLimitEnabled;

			m.UpperLimit = upperLimit;
			m.UpperLimitExtend = upperLimitExtend;
			m.UpperLimitEnabled = upperLimitEnabled;

			return m;
		}

		/// <summary>
		/// With limits 13, 18, 30 and 35: 15 gives (15-13)/(18-13)=0.4, 20 gives 1, 33 gives
		/// (35-33)/(35-30)=0.4, and 40 gives 0. Values exactly at an extend get 0, and with both
		/// sides disabled every value gets 0.
		/// </summary>
		public double CalculateProbability(double value)
		{
			double d = 0;

			if( lowerLimitEnabled )
			{
				if( upperLimitEnabled )
				{
					if( value > lowerLimitExtend && value < lowerLimit )
						d = CalculateLowerExtendProbability(value);
					else if( value >= lowerLimit && value <= upperLimit )
						d = 1;
					else if( value > upperLimit && value < upperLimitExtend )
						d = CalculateUpperExtendProbability(value);
				}
				else
				{
					if( value > lowerLimitExtend && value < lowerLimit )
						d = CalculateLowerExtendProbability(value);
					else if( value >= lowerLimit )
						d = 1;
				}
			}
			else
			{
				if( upperLimitEnabled )
				{
					if( value <= upperLimit )
						d = 1;
					else if( value > upperLimit && value < upperLimitExtend )
						d = CalculateUpperExtendProbability(value);
				}
			}

			return d;
		}

		#endregion

		#region ------------- Private Methods --------------------------------

		/// <summary>
		/// Rises linearly from 0 at lowerLimitExtend to 1 at lowerLimit; equal limits give 0
		/// instead of dividing by zero.
		/// </summary>
		protected double CalculateLowerExtendProbability(double value)
		{
			double lowerProb = 0;

			if( lowerLimitExtend != lowerLimit )
				lowerProb = (value - lowerLimitExtend) / (lowerLimit - lowerLimitExtend);

			return lowerProb;
		}

		/// <summary>
		/// Falls linearly from 1 at upperLimit to 0 at upperLimitExtend; equal limits give 0
		/// instead of dividing by zero.
		/// </summary>
		protected double CalculateUpperExtendProbability(double value)
		{
			double upperProb = 0;

			if( upperLimitExtend != upperLimit )
				upperProb = (upperLimitExtend - value) / (upperLimitExtend - upperLimit);

			return upperProb;
		}

		#endregion
	}

	#endregion
}
