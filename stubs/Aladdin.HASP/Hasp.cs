// Licence stand-in for the Aladdin HASP dongle API (Aladdin.HASP) that the licence control calls. It always
// refuses: no key is ever found, so every login and query ends with HaspStatus.HaspNotFound. Nothing (setting,
// file, date or environment variable) can make it grant a feature.
namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        SystemError,
        HaspNotFound,
        TerminalServiceDetected,
    }

    public enum FeatureOptions
    {
        Default,
        NotRemote,
        IgnoreTS,
    }

    public enum HaspFileId
    {
        ReadWrite,
    }

    public class HaspFeature
    {
        public int FeatureId { get; private set; }

        private HaspFeature(int featureId) { FeatureId = featureId; }

        public static HaspFeature Default { get { return new HaspFeature(0); } }

        public static HaspFeature FromFeature(int featureId) { return new HaspFeature(featureId); }

        public void SetOptions(FeatureOptions add, FeatureOptions remove) { }
    }

    public class Hasp
    {
        public Hasp(HaspFeature feature) { Feature = feature; }

        public HaspFeature Feature { get; private set; }

        public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
        {
            info = null;
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Login(string vendorCode) { return HaspStatus.HaspNotFound; }

        public HaspStatus Login(string vendorCode, string scope) { return HaspStatus.HaspNotFound; }

        public HaspStatus Logout() { return HaspStatus.HaspNotFound; }

        public bool IsLoggedIn() { return false; }

        public HaspFile GetFile(HaspFileId fileId) { return new HaspFile(); }
    }

    public class HaspFile
    {
        public bool IsLoggedIn() { return false; }

        public HaspStatus FileSize(ref int size)
        {
            size = 0;
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Read(byte[] buffer, int offset, int length) { return HaspStatus.HaspNotFound; }
    }
}
