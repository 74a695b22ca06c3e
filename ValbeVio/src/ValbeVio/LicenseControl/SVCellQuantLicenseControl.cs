/*
 * Provides software licensing for the cell quantification configuration, with no dongle involved.
 * The constructor fills the inherited feature bundles and registers six license attributes.
 * initialize fixes the base configuration, tracking and decision features as on, in a read-only
 * table. GetEnabledFeatures filters the registered attributes against that table and caches the
 * result in enabledFeatures. The license ID properties report an empty ID and a warning text
 * instead of a key serial.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using Aladdin.HASP;
using Wintellect.PowerCollections;


namespace ValbeVio.LicenseControl
{
	[SpecAttribute( 2626 )]
	public class SVCellQuantLicenseControl : SVLicenseControl
	{
		// ==========================================
		#region DATA


		protected static LicenseAttribute unrestrictedFeatureAttr = new LicenseAttribute( 
			"<UNRESTRICTED_FEATURE_KEY>", 
			SVLicenseControl.UnrestrictedFeature, 
			"300", 
			"Unrestricted Version", 
			"" );
		protected static LicenseAttribute developerFeatureAttr = new LicenseAttribute( 
			"<DEVELOPER_FEATURE_KEY>", 
			SVLicenseControl.DeveloperFeature, 
			"600", 
			"Developer Version", 
			"" );
		protected static LicenseAttribute evaluationFeatureAttr = new LicenseAttribute( 
			"<EVALUATION_FEATURE_KEY>", 
			SVLicenseControl.EvaluationFeature, 
			"700", 
			"Evaluation Version", 
			"" );
		protected static LicenseAttribute baseconfigurationFeatureAttr = new LicenseAttribute(
			"<BASE_CONFIGURATION_FEATURE_KEY>", 
			SVLicenseControl.BaseConfigurationFeature, 
			"1300", 
			"Base Configuration Version", 
			"" );
		protected static LicenseAttribute trackingFeatureAttr = new LicenseAttribute(
			"<TRACKING_FEATURE_KEY>", 
			SVLicenseControl.TrackingFeature, 
			"317", 
			"Tracking Version", 
			"" );
		protected static LicenseAttribute decisionFeatureAttr = new LicenseAttribute(
			"<DECISION_FEATURE_KEY>",
			SVLicenseControl.DecisionFeature, 
			"318", 
			"Decision Version", 
			"" );

		internal static LogMessenger Msg = new LogMessenger( "<LOG_CATEGORY>" );


		#endregion DATA


		// ======================================
		#region CONSTRUCT / DESTRUCT


		public SVCellQuantLicenseControl()
			: base()
		{
			// Set before the registration call below, which goes through the Instance property.
			instance = this;
			// The base configuration bundle expands to segmentation and measurement; the developer
			// and evaluation bundles both expand to base configuration, tracking and decision.
			BaseConfigurationFeatures.AddRange( new List< String >( 
				new String[] { SegmentationFeature, MeasurementFeature } ) );
			DeveloperFeatures.AddRange( new List< String >( 
				new String[] { BaseConfigurationFeature, TrackingFeature, DecisionFeature } ) );
			EvaluationFeatures.AddRange( new List< String >( 
				new String[] { BaseConfigurationFeature, TrackingFeature, DecisionFeature } ) );
			// Six attributes are registered, including evaluation, which the dongle-based control
			// does not register.
			Instance.RegisterLicensedFeatures( new LicenseAttribute[] {
				unrestrictedFeatureAttr,
				developerFeatureAttr,
				evaluationFeatureAttr,
				baseconfigurationFeatureAttr,
				trackingFeatureAttr,
				decisionFeatureAttr
			} );
		}


		#endregion CONSTRUCT / DESTRUCT


		public override LicenseMethod LicenseMethod
		 {
			get
			{
				return LicenseMethod.Software;
			}
		}


		public override string LicenseID
		{
			get
			{
				return String.Empty;
			}
		}


		public override String LicenseIDText
		{
			get
			{
				// Only the wording after "Warning: " depends on whether developer mode is on.
				String warning = String.Format( "Warning: {0}",
					LicenseState.IsDeveloperMode() ? "<RUNTIME_MODE_WARNING>" : "<RUNTIME_LICENSE_WARNING>" );
				return warning;
			}
		}


        public override IList<LicenseAttribute> GetEnabledFeatures()
        {
            // Any non-null cache is returned, so an empty list stays the answer on later calls,
            // for example one built while FixedFeatures was null or empty.
            if ( enabledFeatures != null )
            {
                return enabledFeatures;
            }
            enabledFeatures = new List< LicenseAttribute >();
            if ( FixedFeatures != null && FixedFeatures.Count > 0 )
            {
                foreach ( LicenseAttribute licFeature in licensedFeatures )
                {
                    // An attribute is kept only when its ID is a key of FixedFeatures mapped to
                    // true; null entries in licensedFeatures are skipped.
                    if ( licFeature != null && FixedFeatures.ContainsKey( licFeature.ID ) && FixedFeatures[licFeature.ID] )
                    {
                        enabledFeatures.Add( licFeature );
                    }
                }
            }
            return enabledFeatures;
        }


		protected override Boolean initialize()
		{
			Dictionary< String, Boolean > fixedDictionary = new Dictionary< string, bool >();
			fixedDictionary.Add( BaseConfigurationFeature, true );
			fixedDictionary.Add( TrackingFeature, true );
			fixedDictionary.Add( DecisionFeature, true );
			// Wrapped read-only so callers cannot change the fixed set; all three entries are
			// true, so every listed key counts as enabled.
			FixedFeatures = Algorithms.ReadOnly( fixedDictionary );
			return true;
		}
	}
}
