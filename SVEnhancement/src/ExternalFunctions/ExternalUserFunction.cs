using Newtonsoft.Json;
using DravoNia.Utility;
using PluginInterface_m;

namespace ValbeVio.SVEnhancement.ExternalFunctions
{
    /// <summary>
    /// A user function read from a FID file: an external function run by a user plug-in DLL
    /// (DLLName) of a given kind. The binarization and area-ratio kinds are measurements and carry
    /// the unit of what they measure.
    /// </summary>
    public class ExternalUserFunction : ExternalFunction
    {
        protected UserFIDFunctionType fidType = UserFIDFunctionType.Statistics;
        protected string dllName = string.Empty;
        protected DegreeCombo measurementType = DegreeCombo.Empty;

        [JsonProperty(PropertyName = "FIDType")]
        public UserFIDFunctionType FIDType
        {
            get { return fidType; }
            set { fidType = value; }
        }

        [JsonProperty(PropertyName = "DLLName")]
        public string DLLName
        {
            get { return dllName; }
            set { dllName = value; }
        }

        [JsonProperty(PropertyName = "MeasurementType", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public DegreeCombo MeasurementType
        {
            get { return measurementType; }
            set { measurementType = value ?? DegreeCombo.Empty; }
        }

        [JsonIgnore]
        public bool IsMeasurement
        {
            get
            {
                return fidType == UserFIDFunctionType.Statistics
                    || fidType == UserFIDFunctionType.Function_Image_Binarization
                    || fidType == UserFIDFunctionType.Function_Determine_Area_Ratio
                    || fidType == UserFIDFunctionType.Function_Determine_Area_Ratio2;
            }
        }
    }
}
