namespace ValbeVio.LicenseControl {
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using DravoNia.Utility;
	using DravoNia.Modeling;
	using DravoNia.Modeling.Documentation;

	/// <summary>
	/// 특정 Feature에 대한 라이선스 여부를 확인하는 Attribute class
	/// </summary>
	[Spec(2632)]
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class LicenseAttribute : Attribute {
		/// <summary>
		/// flags to identify exact feature
		/// </summary>
		public string ID;
		public string Name;
		public string Group;
		public string Text;
		public string Description;
		public string Tags;

		/// <summary>
		/// if true, feautre will not show shipping(license) list if not registered.
		/// </summary>
		public bool Visible;	

		/// <summary>
		/// if true, always enabled regardless of feature list.
		/// </summary>
		public bool Ignore;
		/// <summary>
		/// Every constructor starts from ID empty and Visible true, so omitted arguments keep those
		/// defaults.
		/// </summary>
		public LicenseAttribute() { 
			ID = string.Empty;
			Description = "";
			Visible = true;
		}
		public LicenseAttribute(string id) {
			ID = string.Empty;
			Description = "";
			Visible = true;
			ID = id;
		}
		public LicenseAttribute(string id, string name, string group, string text, string description) {
			ID = string.Empty;
			Description = "";
			Visible = true;
			ID = id;
			Name = name;
			Group = group;
			Text = text;
			Description = description;
		}

        /// <summary>
        /// Visible and Ignore are taken only from this overload; the others leave Ignore false.
        /// </summary>
        public LicenseAttribute(string id, string name, string group, string text, string description, bool visible, bool ignore, string tags) {
            ID = string.Empty;
            Description = "";
            Visible = true;
            ID = id;
            Name = name;
            Group = group;
            Text = text;
            Description = description;
			Ignore = ignore;
			Visible = visible;
			Tags = tags;
		}
	}

    /// <summary>
    /// 라이선스 처리를 하는 별 기능 없는 껍데기 라이선스 클래스
    /// 비어있는 라이선스 통과 
    /// v16 부터, data.cpt 체크만 있으면 API 호출 허용                                                                   
    /// </summary>
    [Spec(2623)]
    public class SVLicenseControl {	// Do not return null for SVRC.Config.LisenseController. If null is returned, invalid access for license is enabled.
        protected Hashtable licensedFeatureGroups;

		/// <summary>
		/// Feature Name의 List
		/// UI에서 체크박스 등 활성화에 이용
		/// </summary>
		protected List<LicenseAttribute> licensedFeatures;
		internal static DravoNia.Utility.LogMessenger Msg = 
			new DravoNia.Utility.LogMessenger("SVLicenseContol");

		/// <summary>
		/// 특정 Feature에 대한 사용 가능한 라이선스가 있는지를 체크하는 함수를 제외한 
		/// 모든 동작(라이선스 구하기, 라이선스 정보로드 등)은 simulation 기능을 위해 
		/// 항상 '동작'하도록 구현되어야 한다.
		/// </summary>
		public static readonly string UnrestrictedFeature = "Unrestricted";

		// 레시피 편집을 위한 기능.
		public static readonly string DeveloperFeature = "Developer";

		// 모든 Feature를 평가판으로 이용할 수 있는 기능.
		// 역시 Developer Feature 처럼, 특정 라이센스가 있을때, 특정 기능을 UI에 Enable 하지 않는다. 
		// 닫힌 UI관련 기능을 제외한 기능을 개발모드때 사용 가능하게 된다. 
		public static readonly string EvaluationFeature = "Evaluation";

		// 필요하여 임시로 추가(입자화 선，Line Profile）
		public static readonly string BaseConfigurationFeature = "BaseConfiguration";

		// obsolete; use TrackingModule.GetModuleName
		public static readonly string TrackingFeature = "S3DTracker";

		// obsolete; use SegmentationModule.GetModuleName
		public static readonly string SegmentationFeature = "S3DPlainsSegmentation";

		// obsolete; use MeasurementModule.GetModuleName
		public static readonly string MeasurementFeature = "S3DMeasurements";

		// obsolete; use DecisionModule.GetModuleName
		public static readonly string DecisionFeature = "S3DDecisionMaking";

		/// <summary>
		/// BaseConfigurationFeatures：BaseConfiguration
		/// 아래 목록안에 속해있으면 라이센스 체크를 하지 않음.
		/// </summary>
		[Spec(2629), Spec(2630)]
		public static List<string> BaseConfigurationFeatures = new List<string>();

        //개발 모드일 때만 체크 하도록, 즉 라이센스 특징에 있으면 라이선스 상관없이 체크.
        //클라이언트 라이센스 Developer 체크 일 때는 일부 모듈이 보이지 않도록
        [Spec(2629), Spec(2630)]
        public static List<string> DeveloperFeatures = new List<string>();

        //체험판 라이센스. Developer "Evaluation" 체크만 변경. 
        [Spec(2630), Spec(2629)]
        public static List<string> EvaluationFeatures = new List<string>();

		/// <summary>
		/// Feature Name에 따른 Feature Attribute의 Table
		/// </summary>
        protected IDictionary<string, bool> FixedFeatures;

		/// <summary>
		/// Key와 List의 Table
		/// </summary>
        protected IDictionary<string, IList<string>> FixedLists;
		/// <summary>
		/// Set by every constructor, so the most recently built instance, including a derived one,
		/// is what Instance returns.
		/// </summary>
		protected static SVLicenseControl instance = null;

		/// <summary>
		/// 현재 활성화된 Feature Name의 List
		/// (Protected) hasp에 따른 List
		/// (Public) 외부에서 해당 Feature의 활성/비활성 여부 결정 
		/// </summary>
        protected IList<LicenseAttribute> enabledFeatures;

        /// <summary>
        /// 등록된 Feature Attribute에 대한 목록을 Hasp와 연동안은 라이선스 List에 등록시킴
        /// </summary>
        /// <param name="features"></param>
		public void RegisterLicensedFeatures(LicenseAttribute[] features) {
			if (features == null)
				return;
			foreach (LicenseAttribute at in features) {
				// Contains compares by reference because the attribute does not override Equals,
				// so two equal-looking attributes are both kept.
				if (!this.licensedFeatures.Contains(at))
					this.licensedFeatures.Add(at);
			}
		}

        /// <summary>
        /// Feature Name에 따른 Feature Attribute를 반환
        /// </summary>
        /// <param name="featureName"></param>
        [Spec(2632)]
		public LicenseAttribute GetFeatureAttributes(string featureName) {
			// Only attributes with a non-empty Name can match; the first match in registration
			// order wins.
			foreach (LicenseAttribute at in this.licensedFeatures)
				if (at != null&&!string.IsNullOrEmpty(at.Name) && at.Name == featureName)
					return at;
			return null;
		}

		/// <summary>
		/// 자기 자신의 Static 객체 (Singleton형 사용)
		/// </summary>
		public static SVLicenseControl Instance {
			get {
				// The constructor stores itself in instance, so the created object needs no
				// assignment here.
				if (instance == null)
					new SVLicenseControl();
				return instance;
			}
		}
        public SVLicenseControl() {
            licensedFeatureGroups = new System.Collections.Hashtable();
            licensedFeatures = new List<LicenseAttribute>();
            // Assigned before initialize runs, so an override that reads Instance already sees
            // this object.
            instance = this;
			initialize();
		}

        /// <summary>
		/// 라이센스 객체의 초기화 함수
		/// </summary>
		/// <returns></returns>
		protected virtual bool initialize() {
			// Both tables start empty and are wrapped read-only, so later writes through
			// FixedFeatures or FixedLists throw.
			Dictionary<string, bool> dictionary1 = new Dictionary<string, bool>();
			Dictionary<string, IList<string>> dictionary2 = new Dictionary<string, IList<string>>();
			this.FixedFeatures = Wintellect.PowerCollections.Algorithms.ReadOnly<String, bool>(dictionary1);
			this.FixedLists = Wintellect.PowerCollections.Algorithms.ReadOnly<String, IList<string>>(dictionary2);
			return true;
		}

		/// <summary>
		/// 라이선스 업데이트. Timer 주기는 ini에서 정의
		/// 적용될 항목은 고정 여부에 따라 달라저, 라이선스 업데이트 필요
		/// </summary>
		/// <returns></returns>
        [Spec(2631)]
		public virtual IList<LicenseAttribute> GetEnabledFeatures() 
		{
				// The base class enables nothing, so only the global switch or a tier feature can
				// pass Check; derived classes supply the real list.
				return new List<LicenseAttribute>();
		}

		/// <summary>
		/// Feature별 라이선스 체크 여부 확인
		/// </summary>
		/// <param name="featureName"></param>
		/// <returns></returns>
        [Spec(2631)]
		public bool Check(string featureName) {
			bool noHasp;
			return this.Check(featureName, out noHasp);
		}

        /// <summary>
		/// Feature별 라이선스 체크 여부 확인
		/// </summary>
		/// <param name="featureName"></param>
		/// <returns></returns>
        public virtual bool Check(string featureName, out bool noHasp) {
			noHasp = false;
            // The global switch passes every feature, including the tier features themselves,
            // before any list is consulted.
            if (DravoNia.Utility.Runtime.GetGlobalProp("NO_LICENSE_CHECK") == "TRUE") // for migration env
                return true;
            //auto interface of all features when UnrestrictedFeature is enabled.
            if (featureName != UnrestrictedFeature && this.Check(UnrestrictedFeature))
                return true;

            // 임시로 UnrenttrictedFeature 대신 BaseConfigureFeature 추가(Line Profile)
            if (featureName != BaseConfigurationFeature && SVLicenseControl.BaseConfigurationFeatures.Contains(featureName))
				if (this.Check(BaseConfigurationFeature))
                    return true;

            //auto interface of all features when EvaluationFeature is enabled.
            if (featureName != EvaluationFeature && SVLicenseControl.EvaluationFeatures.Contains(featureName))
				if (this.Check(EvaluationFeature))
					return true;

			//check feature by name.
			if (featureName != DeveloperFeature && SVLicenseControl.DeveloperFeatures.Contains(featureName))
				if (this.Check(DeveloperFeature))
					return true;

            // Each tier check above excludes its own name, so the recursion ends after one level.
            // For example, Check("X") tests Unrestricted, then Check("Unrestricted") goes straight
            // to the attribute lookup. A feature listed in several tiers passes if any of those
            // tiers is enabled.
            LicenseAttribute at = GetFeatureAttributes(featureName);			// check feature by list's attribute.
			// A name with no registered attribute is never enabled by the list.
			if (at == null)
				return false;
			// The list is fetched anew on every call, and membership uses the same reference
			// comparison as registration.
			IList<LicenseAttribute> list = GetEnabledFeatures();
			return list.Contains(at);
        }

		// obsolete. use Check(string featureName)
		public virtual bool Check(int featureNum) {
            // Always denies; numeric feature ids are not mapped to anything.
            return false;
		}

		/// <summary>
		/// Derived 라이선스 객체에 구현된 함수로
		/// 해당 라이선스의 방법을 반환
		/// </summary>
        [Spec(2628)]
        public virtual LicenseMethod LicenseMethod {
#pragma warning disable 0219
			get { return ValbeVio.LicenseControl.LicenseMethod.Undefined; }
#pragma warning restore 0219
			}
		/// <summary>
		/// Derived 라이선스 객체에 구현된 함수로
		/// 해당 라이선스의 프로젝트 ID를 반환
		/// </summary>
        [Spec(2627)]
        public virtual string LicenseID {
#pragma warning disable 0219
			get { return (string)null; }
#pragma warning restore 0219
			}

		/// <summary>
		/// Derived 라이선스 객체에 구현된 함수로
		/// 해당 라이선스의 프로젝트 ID Text를 반환
		/// </summary>
        [Spec(2625)]
        public virtual string LicenseIDText {
#pragma warning disable 0219
			get { return (string)null; }
#pragma warning restore 0219
		}
	}

#pragma warning restore 0219
	/// <summary>
	/// Carries the same Spec attributes as the members of SVLicenseControl, using methods in place
	/// of fields and properties; nothing reads license state from it.
	/// </summary>
	public class SVLicenseControl_forDoc {
		#region XML 문서를 만드는 과정에서 필요(실제 개체는 위의 클래스에서 사용)
        [Spec(2630), Spec(2629)]
		public static List<string> BaseConfigurationFeatures() { return new List<string>(); }
        [Spec(2629), Spec(2630)]
        public static List<string> DeveloperFeatures() { return new List<string>(); }
        [Spec(2630), Spec(2629)]
        public static List<string> EvaluationFeatures() { return new List<string>(); }
		[Spec(2628)]
		public LicenseMethod LicenseMethod() { return ValbeVio.LicenseControl.LicenseMethod.Undefined; }
		[Spec(2627)]
		public virtual string LicenseID() { return null; }
		[Spec(2625)]
		public virtual string LicenseIDText() { return null; }
		#endregion XML 문서를 만드는 과정에서 필요(실제 개체는 위의 클래스에서 사용)
	}

}
