/*
 * Licenses features against a HASP dongle. Registered feature attributes and numbered recipes are
 * turned into HASP feature IDs and checked by logging in with each vendor code in turn; the index
 * of the code that worked is kept in activeVendorCode. Enabled features are cached in
 * enabledFeatures under featuresLock. The cache is cleared when the base configuration check or
 * the status poll fails, so the next GetEnabledFeatures call asks the dongle again. The license ID
 * shown as the serial text is read from the dongle's read/write memory file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using Aladdin.HASP;
using Wintellect.PowerCollections;


namespace ValbeVio.LicenseControl
{
	[SpecAttribute( 2625 )]
	public class SVHaspLicenseControl : SVLicenseControl
	{
		
		// ======================================
		#region OFFSET CONSTANTS

		protected const Int32 PRODUCT_RECIPE_OFFSET = 1;
		/// <summary>
		/// Recipe numbers 1 to 30 map through productRecipeIDs and 101 to 155 through
		/// customRecipeIDs; these counts match the array lengths, 30 and 55.
		/// </summary>
		protected const Int32 NUM_PRODUCT_RECIPES = 30;
		protected const Int32 CUSTOM_RECIPE_OFFSET = 101;
		protected const Int32 NUM_CUSTOM_RECIPES = 55;

		#endregion OFFSET CONSTANTS


		// ==========================================
		#region STATIC DATA


		protected static String scope = "<hasp><license_manager address=127.0.0.1 /></hasp>";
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
		/// <summary>
		/// Indexed by recipe number minus 1; the entries are HASP feature IDs and are not in
		/// numeric order.
		/// </summary>
		protected static Int32[] productRecipeIDs = {
			1,2,3,4,5,6,7,8,9,11, 
			12,93,13,14,15,16,17,18,19,27, 
			28,29,30,31,32,33,34,35,36,97 };
		/// <summary>
		/// Indexed by recipe number minus 101.
		/// </summary>
		protected static Int32[] customRecipeIDs = {
			37,38,39,41,42,43,44,45,46,47, 
			48,49,51,52,53,54,55,56,57,58, 
			59,60,61,62,63,64,65,66,67,68, 
			69,70,71,72,73,74,75,76,77,78, 
			79,80,81,82,83,84,85,86,87,88, 
			89,90,91,92,96 };
		protected static System.Windows.Forms.Timer pollTimer = null;

		#endregion STATIC DATA


		// ===========================================
		#region INSTANCE DATA


		protected object featuresLock = new object();
		/// <summary>
		/// Index into vendorCodes of the last code that logged in, or -1 before any success.
		/// </summary>
		protected static Int32 activeVendorCode = -1;
		protected static Int32 haspPollInterval = 10*1000;


		#endregion INSTANCE DATA


		// ======================================
		#region CONSTRUCT / DESTRUCT


		static SVHaspLicenseControl()
		{
		}

		
		public SVHaspLicenseControl()
			: base()
		{
			// Also makes Active report true from here on.
			instance = this;
			BaseConfigurationFeatures.AddRange( new List< String >( 
				new String[] { SegmentationFeature, MeasurementFeature } ) );
			DeveloperFeatures.AddRange( new List< String >( 
				new String[] { BaseConfigurationFeature, TrackingFeature, DecisionFeature } ) );
			Instance.RegisterLicensedFeatures( new LicenseAttribute[] {
                unrestrictedFeatureAttr,
                developerFeatureAttr,
                baseconfigurationFeatureAttr,
                trackingFeatureAttr,
                decisionFeatureAttr,
            } );
		}


		void pollTimer_Tick( Object sender, EventArgs e )
		{
			// A failed status drops the cached feature list so the next GetEnabledFeatures call
			// rechecks every feature on the dongle.
			HaspStatus haspStatus = getHaspStatus();
			if ( haspStatus != HaspStatus.StatusOk )
			{
				lock ( featuresLock )
				{
					enabledFeatures = null;
				}
			}
		}


		#endregion CONSTRUCT / DESTRUCT


		#region PROPS


		/// <summary>
		/// Hides the base member and is true once any instance of this class has been constructed.
		/// </summary>
		new public static Boolean Active
		{
			get
			{
				return instance != null;
			}
		}


		public override Boolean Check( String featureName, out Boolean noHasp )
		{
			// Only the base configuration feature is checked on the dongle directly; other names
			// follow the inherited logic.
			if ( featureName != BaseConfigurationFeature )
			{
				return base.Check( featureName, out noHasp );
			}
			Int32 featureId = Int32.Parse( baseconfigurationFeatureAttr.ID );
			Boolean isEnabled = checkHaspFeature( featureId, out noHasp );
			// A failed check discards the cache, so features reported earlier as enabled are
			// rechecked.
			if ( !isEnabled )
			{
				lock ( featuresLock )
				{
					enabledFeatures = null;
				}
			}
			return isEnabled;
		}


		public override Boolean Check( Int32 featureNum )
		{
			Msg.Info( "Try=" + featureNum );
			// Accepts 1 to 30 and 101 to 155; && binds tighter than ||, so the middle clause
			// rejects 31 to 100.
			if ( featureNum < 1
				|| featureNum > NUM_PRODUCT_RECIPES && featureNum < CUSTOM_RECIPE_OFFSET
				|| featureNum > 155 )
			{
				Msg.Error( "Feature number out of range:" + featureNum );
				return false;
			}
			Int32 actualFeatureNum = featureNum;
			Int32 realFeatureNum = -1;
			// Example: recipe 12 becomes index 11 and maps to feature 93; recipe 101 becomes index
			// 0 and maps to 37; recipe 155 becomes index 54 and maps to 96.
			if ( featureNum < 101 )
			{
				actualFeatureNum--;
				if ( actualFeatureNum < 0
					|| actualFeatureNum >= productRecipeIDs.Length )
				{
					return false;
				}
				realFeatureNum = productRecipeIDs[ actualFeatureNum ];
			}
			else
			{
				actualFeatureNum -= 101;
				if ( actualFeatureNum < 0
					|| actualFeatureNum >= customRecipeIDs.Length )
				{
					return false;
				}
				realFeatureNum = customRecipeIDs[ actualFeatureNum ];
			}
			// The no-dongle flag is discarded here; callers of this overload only get true or
			// false.
			Boolean noHasp = false;
			Msg.Info( "Mapped Feature= " + realFeatureNum );
			return checkHaspFeature( realFeatureNum, out noHasp );
		}


		public override IList< LicenseAttribute > GetEnabledFeatures()
		{
			lock ( featuresLock )
			{
				// Only a non-empty cache is returned, so while no feature is enabled every call
				// queries the dongle again.
				if ( enabledFeatures != null  &&  enabledFeatures.Count > 0 )
				{
					return enabledFeatures;
				}
				enabledFeatures = new List< LicenseAttribute >();
				Msg.Info( "*** GetEnabledFeatures ***" );
				foreach ( LicenseAttribute licFeature in licensedFeatures )
				{
					if ( licFeature == null )
					{
						continue;
					}
					try
					{
						// An ID that does not parse, or any exception from the dongle check,
						// silently leaves that feature out.
						Int32 feature = Int32.Parse( licFeature.ID );
						Boolean noHasp;
						if ( checkHaspFeature( feature, out noHasp ) )
						{
							enabledFeatures.Add( licFeature );

							Msg.Info( "    Feature Enabled: " + feature + " " );
						}
						else
						{
							Msg.Info( "    Feature Not Enabled: " + feature + " " );
						}
					}
					catch ( Exception )
					{
					}
				}
				return enabledFeatures;
			}
		}


		protected static HaspStatus getHaspStatus()
		{
			String errMsg = null;
			HaspStatus status = HaspStatus.SystemError;
			Int32 firstVendor = 0;
			Int32 lastVendor = vendorCodes.Length - 1;
			// Once a vendor code has succeeded, only that code is queried; otherwise all codes are
			// tried in order and the status of the last attempt is returned.
			if ( activeVendorCode >= 0 )
			{
				firstVendor = lastVendor = activeVendorCode;
			}
			for ( Int32 iVendorCode = firstVendor; iVendorCode <= lastVendor; iVendorCode++ )
			{
				status = Hasp.GetInfo( scope, queryFormat, vendorCodes[ iVendorCode ], ref errMsg );
				if ( status == HaspStatus.StatusOk )
				{
					activeVendorCode = iVendorCode;
					break;
				}
			}
			return status;
		}


		protected Boolean checkHaspFeature( Int32 featureID, out Boolean noHasp )
		{
            noHasp = false;
			// With the global LicenseMechanism property set to Unlicensed, every feature reports
			// as enabled and noHasp stays false.
			if ( Runtime.GetGlobalProp( "LicenseMechanism" ) == "Unlicensed" )
			{
                return true;
			}

            HaspFeature feature = Aladdin.HASP.HaspFeature.FromFeature( featureID );
            feature.SetOptions( FeatureOptions.NotRemote, FeatureOptions.Default );
            feature.SetOptions( FeatureOptions.IgnoreTS, FeatureOptions.Default );

            Hasp hasp = new Hasp( feature );
			HaspStatus status = HaspStatus.HaspNotFound;
			for ( Int32 iVendorCode = 0; iVendorCode < vendorCodes.Length; iVendorCode++ )
			{
				status = hasp.Login( vendorCodes[ iVendorCode ] );
                // Each login is followed at once by logout, so the call only tests whether the
                // feature can be opened.
                hasp.Logout();

                // A terminal-service status is accepted the same as success.
                if ( status == HaspStatus.StatusOk  || status == HaspStatus.TerminalServiceDetected )
				{
					activeVendorCode = iVendorCode;
					return true;
				}
			}
			// noHasp reflects only the status of the last vendor code tried.
			noHasp = status == HaspStatus.HaspNotFound;
			return false;
		}


		public override LicenseMethod LicenseMethod
		{
			get
			{
				return LicenseMethod.Hasp;
			}
		}


		public override String LicenseID
		{
			get
			{
				String foundDraremexLicenseID;
				foreach ( String vendorCode in vendorCodes )
				{
					String vendorDraremexLicenseID = null;
					// Only a result of 1 counts; an ID read with a marker mismatch (result 0) is
					// passed over and the next vendor code is tried.
					if ( readDraremexHaspId( vendorCode, ref vendorDraremexLicenseID ) == 1 )
					{
						foundDraremexLicenseID = vendorDraremexLicenseID;
						return foundDraremexLicenseID;
					}
				}
				return null;
			}
		}


		public override String LicenseIDText
		{
			get
			{
				// Falls back to placeholder text when no vendor code yielded a plausible ID.
				String licenseText = String.Format( "HASP Serial Number: {0}", LicenseID ?? "<No Valid Key>" );
				return licenseText;
			}
		}


		#endregion PROPS


		#region METHODS


		private static String[] vendorCodes = { "<HASP_VENDOR_CODE_1>", "<HASP_VENDOR_CODE_2>" };


		static String queryFormat = 
			"<haspformat format=\"status,keysninfo,localkey1,localkey2,localkeyids,logins,keytime\" />";


		protected static byte[] draremexMagicNumber = { 49, 53, 57 };


		protected int readDraremexHaspId( String VendorCode, ref String outDraremexHaspId )
		{
			HaspFeature feature = HaspFeature.Default;
			// Logs in against the first cached enabled feature when there is one, otherwise
			// against the default feature.
			if ( enabledFeatures != null  &&  enabledFeatures.Count > 0 )
			{
				var featureId = Int32.Parse( enabledFeatures[0].ID );
				feature = HaspFeature.FromFeature( featureId );
				feature.SetOptions( FeatureOptions.NotRemote, FeatureOptions.Default );
				feature.SetOptions( FeatureOptions.IgnoreTS, FeatureOptions.Default );
			}
			if ( VendorCode == null )
			{
				return -1;
			}

			Hasp hasp = new Hasp( feature );

			HaspStatus haspStatus = hasp.Login( VendorCode, scope );
			if ( HaspStatus.TerminalServiceDetected == haspStatus )
			{
				Console.WriteLine( "Login Scope Not Found" );
			}
			else if 
				( haspStatus != HaspStatus.StatusOk )
			{
				Console.WriteLine( "HASP_LOGIN_FAILED (" + haspStatus.ToString() );
			}

			// Failed logins above only print a message; this check is what ends the method with
			// -1.
			if ( hasp == null || !hasp.IsLoggedIn() )
			{
				return -1;
			}

			HaspFile haspFile = hasp.GetFile( HaspFileId.ReadWrite );
			if ( !haspFile.IsLoggedIn() )
			{
				Console.WriteLine( "HaspFile.IsLoggedIn() Failed" );
				return -1;
			}

			Int32 fileSize = 0;
			haspStatus = haspFile.FileSize( ref fileSize );
			if ( haspStatus != HaspStatus.StatusOk )
			{
				return -1;
			}
			// The whole read/write file is read; the layout used below is three marker bytes then
			// eight ID bytes, so the file must hold at least 11 bytes.
			byte[] fileBuffer = new byte[ fileSize ];
			haspStatus = haspFile.Read( fileBuffer, 0, fileBuffer.Length );
			hasp.Logout();

			if ( haspStatus != HaspStatus.StatusOk )
			{
				return -1;
			}

			Boolean plausible = true;
			Int32 i;
			// Every marker byte is compared, even after a mismatch; plausible ends false if any
			// byte differs.
			for ( i = 0; i < draremexMagicNumber.Length; i++ )
			{
				if ( fileBuffer[ i ] != draremexMagicNumber[ i ] )
				{
					plausible = false;
				}
			}
			// The ID comes from the eight bytes after the marker and is upper-cased; it is written
			// to the out parameter even when the marker did not match.
			Char[] chars = new Char[ 8 ];
			for ( i = 0; i < chars.Length; i++ )
			{
				chars[ i ] = (Char)fileBuffer[ i + draremexMagicNumber.Length ];
			}
			String draremexLicenseID = new String( chars );
			outDraremexHaspId = draremexLicenseID.ToUpper();

			hasp.Logout();

			// Result codes: -1 for a null vendor code or any login or file failure, 0 for a marker
			// mismatch, 1 for a plausible ID.
			if ( !plausible )
			{
				return 0;
			}
			return 1;
		}


		#endregion METHODS
	}
}
