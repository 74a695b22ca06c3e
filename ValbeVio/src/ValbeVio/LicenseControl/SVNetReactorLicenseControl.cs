/*
 * Registers this program's licensed features with the shared license control and answers feature
 * queries from the state that LicenseState reports. The constructor stores itself as the shared
 * instance, extends the base-configuration, developer and evaluation feature groups, and registers
 * six feature attributes. initialize turns LicenseState's feature values into FixedFeatures
 * (true/false flags) and FixedLists (comma-separated values). GetEnabledFeatures filters the
 * registered features against FixedFeatures once and caches the result. When the license state is
 * inactive, Check returns true for any feature, and LicenseIDText returns contact text instead of
 * license details.
 */
namespace ValbeVio.LicenseControl
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;
	using DravoNia.Modeling.Parameter;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Text;
    using System.Management;
    using DravoNia.Modeling.Documentation;
    using DravoNia.Utility;
    using Wintellect.PowerCollections;
    using global::DravoNia.Modeling;

	/// <summary>
	/// License control used with Reactor license class.
	/// </summary>
    [Spec(SecurityLevel.Level1)]
    [Obfuscation]
	public class SVNetReactorLicenseControl:SVLicenseControl
	{
		#region license registration

        /// <summary>
        /// Each attribute pairs a display name with a feature ID from the base class, a default
        /// value of "false" and a fixed key string, and the constructor registers all six together.
        /// </summary>
        protected static LicenseAttribute unrestrictedFeatureAttr = new LicenseAttribute("Unrestricted", SVLicenseControl.UnrestrictedFeature, "false", "+niWKBBx+zUkKn//fcrmCasA==", "");
        // backward compatiblilty
        protected static LicenseAttribute developerFeatureAttr = new LicenseAttribute("Developer", SVLicenseControl.DeveloperFeature, "false", "pMqvwV6aCu/XKrdMxWVkm1w==", "");
		protected static LicenseAttribute evaluationFeatureAttr = new LicenseAttribute("Evaluation", SVLicenseControl.EvaluationFeature, "false", "yXMuD/43Jq1So3NMd/uFRhw==", "");

        /// <summary>
        /// These three feature IDs are also placed in the developer and evaluation groups in the
        /// constructor, so changing them changes those groups too.
        /// </summary>
        protected static LicenseAttribute baseconfigurationFeatureAttr = new LicenseAttribute("BaseConfiguration", SVLicenseControl.BaseConfigurationFeature, "false", "0qIVLEvqlE7R0mbKX7flXes=", "");
        protected static LicenseAttribute trackingFeatureAttr = new LicenseAttribute("TrackingLicense", SVLicenseControl.TrackingFeature, "false", "IF+Vy9qP0Ubiyi5GS9O3kH4=", "");
        protected static LicenseAttribute decisionFeatureAttr = new LicenseAttribute("DecisionLicense", SVLicenseControl.DecisionFeature, "false", "ozb6zGlPyV3W12qDk3MU5JU=", "");


        
		/// <summary>
		/// Static logger shared by every instance, which initialize uses to record each feature
		/// value at debug level.
		/// </summary>
		internal static LogMessenger Msg = new LogMessenger("LicenseControl");

		/// <summary>
		/// Gets the Active status of the license control.
		/// </summary>
		public static bool Active
		{
			// Queries LicenseState on every read with no caching, so Check and LicenseIDText
			// follow changes in license state at once.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return LicenseState.isActive(); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SVNetReactorLicenseControl()
		{
			// The shared static field is replaced on each construction, so the most recently built
			// object becomes the instance.
			SVLicenseControl.instance = this;
			// The group lists are static and appended to, so a second construction appends the
			// same IDs again.
			SVLicenseControl.BaseConfigurationFeatures.AddRange(new List<string>(new string[] { SVLicenseControl.SegmentationFeature, SVLicenseControl.MeasurementFeature }));
			
            // Developer and evaluation grant the same three IDs, and base configuration in turn
            // covers segmentation and measurement through the line above.
            SVLicenseControl.DeveloperFeatures.AddRange(new List<string>(new string[] { SVLicenseControl.BaseConfigurationFeature, SVLicenseControl.TrackingFeature, SVLicenseControl.DecisionFeature}));
			SVLicenseControl.EvaluationFeatures.AddRange(new List<string>(new string[] { SVLicenseControl.BaseConfigurationFeature, SVLicenseControl.TrackingFeature, SVLicenseControl.DecisionFeature }));
			SVLicenseControl.Instance.RegisterLicensedFeatures(new LicenseAttribute[] { unrestrictedFeatureAttr, developerFeatureAttr, evaluationFeatureAttr, 
                baseconfigurationFeatureAttr, trackingFeatureAttr, decisionFeatureAttr });

		}

        // (17.05.6) license method property
        public override LicenseMethod LicenseMethod
        {
            // Reports the software method whatever the license state is.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return LicenseMethod.Software; }
        }

        // (17.15.0) available license IDs
        public override string LicenseID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return string.Empty; }
        }
                

        /// <summary>
        /// Returns the license ID along with the license type in case of lease and trial licenses.
        /// The license typs is not shown in case of Fixed type licenses.
        /// </summary>
        /// <returns>License ID, Type</returns>
        public override string LicenseIDText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                StringBuilder licInfo = new StringBuilder();

                // The text always starts with a closing bracket and a line break, whether or not
                // the license is active.
                licInfo.Append("]\r\n");
                if (Active)
                {
                    // typeStr collects the sections, and each section checks whether typeStr is
                    // still empty to decide whether a separator goes before it.
                    string typeStr = "";
                    if (LicenseState.isSoftLicenses()) 
                    {
                        // typeStr is still empty at this point, so the prefix is empty and only
                        // the soft-license string is added.
                        typeStr += string.Format("{0}{1}", string.IsNullOrEmpty(typeStr) ? "": "\r\n", LicenseState.getSoftLicensesString());

                    }
                    if (LicenseState.isSVACELicense())
                    {
                        // The format uses only placeholder {0}, so the output is the separator
                        // followed by the fixed label.
                        typeStr += string.Format("{0}SV7 License",
                            string.IsNullOrEmpty(typeStr) ? "" : "\r\n 8 SVC",
                            LicenseState.getLicenseDate().ToShortDateString());
                    }
                    if (LicenseState.isHardLicenses())
                    {
                        // Example: hard license ID 1234 of type 0 with no earlier text gives "1234
                        // ()", and any nonzero type gives "1234 (Lease)".
                        typeStr += string.Format("{0}{1} ({2})",
                            string.IsNullOrEmpty(typeStr) ? "" : "\r\n   5 ",
                            LicenseState.getHardLicenseID(),
                            (int)LicenseState.getHardLicenseType() == 0 ? "" : "Lease");

                    }
                    licInfo.Append(typeStr);
                }
                else
                {
                    // The inactive case adds only support-contact text after the leading bracket.
                    licInfo.Append("please contact Northwind Support e.g. by email: support@northwind.example");
                }

                return licInfo.ToString();
            }
        }

        // (17.06.5) get enabled features
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<LicenseAttribute> GetEnabledFeatures()
        {
            // The list is built once and cached, so later calls return the same list even if
            // FixedFeatures is reassigned by a later initialize.
            if (enabledFeatures != null)
                return enabledFeatures;

            enabledFeatures = new List<LicenseAttribute>();
            // If there are no fixed features, an empty list is cached and returned.
            if (FixedFeatures != null && FixedFeatures.Count > 0)
            {
                foreach (LicenseAttribute licAttr in licensedFeatures)
                {
                    // A feature is enabled only when its ID maps to true, and null entries,
                    // missing IDs and IDs mapped to false are skipped.
                    if (licAttr != null && FixedFeatures.ContainsKey(licAttr.ID) && FixedFeatures[licAttr.ID] == true)
                        enabledFeatures.Add(licAttr);
                }
            }

            return enabledFeatures;
        }



        // (17.05.4) feature check
		/// <summary>
		/// Verifies that the HASP dongle is plugged in and can be used.
		/// </summary>
		/// <param name="featureName">
		/// LicenseID or FeatureID of application and used feature.
		/// May be a comma seperated list with different feature IDs to be checked.
		/// In this case all feature IDs need to be enabled else it is expected to be disabled.
		/// </param>
		/// <param name="noHasp">Set to true if no HASP dongle could be recognized; otherweise, false.</param>
		/// <returns>true if the feature is enabled; otherweise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Check(string featureName, out bool noHasp)
		{
			// On the inactive path noHasp stays false, and on the active path the base check sets
			// it.
			noHasp = false;

			// When the license state is inactive, this returns true for any featureName without
			// calling the base check.
			if (!Active)
				return true;	// allow SVReactor.dll to be used for developer edition (com dev)

			return base.Check(featureName, out noHasp);
		}

		#endregion license registration
		#region user interface

		// set license-numbers for ui
        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool initialize()
		{
			var fixedfeatures = new Dictionary<string, bool>(); 
			var fixedlists = new Dictionary<string, IList<string>>();

            // Writes the feature count and the collection to the console on every call, whether or
            // not the license is active.
            Console.WriteLine("aa {0}, {1}" , LicenseState.getFeatureValues().Count, LicenseState.getFeatureValues());
            if (LicenseState.isActive())
            {
                for (int i = 0; i < LicenseState.getFeatureValues().Count; ++i)
                {
                    string featureID = LicenseState.getFeatureValues().GetKey(i).ToString();
                    // The value is lowercased, so "True" and "TRUE" both count as flags, and list
                    // values are stored in lowercase too.
                    string val = LicenseState.getFeatureValues().GetByIndex(i).ToString().ToLower();
                    Msg.Debug("Feature Values: FeatureID: {0}, Value: {1}", featureID, val);
                    if (val.ToString().ToLower() == "true")
                    {
                        fixedfeatures.Add(featureID, true);
                    }
                    else if (val.ToString().ToLower() == "false")
                    {
                        fixedfeatures.Add(featureID, false);
                    }
                    else
                    {
                        IList<string> getAllLicenses = new List<string>();
                        // Example: "a,,b" splits into "a", "" and "b", and the empty entry is
                        // dropped to give "a" and "b". Spaces are not trimmed, so "a, b" gives "a"
                        // and " b".
                        string[] arrLics = val.Split(',');
                        
                        for (int z = 0; z < arrLics.Length; z++)
                        {
                            if (arrLics[z] != "")
                                getAllLicenses.Add(arrLics[z]);
                                                        
                        }
                        // Each list is wrapped read-only before it is stored.
                        fixedlists.Add(featureID, Algorithms.ReadOnly(getAllLicenses));
                    }
                }
            }

            // These are assigned even when the license state is inactive, leaving both as empty
            // read-only dictionaries, and the method always returns true.
            FixedFeatures = Algorithms.ReadOnly(fixedfeatures);
            FixedLists = Algorithms.ReadOnly(fixedlists);

            return true;
        }
        #endregion user interface

    }
}
