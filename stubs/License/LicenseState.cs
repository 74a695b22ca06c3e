// Licence stand-in for the licence runtime (LicenseState, License.Status). The licence protection is in force
// (isActive), but no licence is held and no feature is granted: every query answers "none", and the details of
// a licence that is not there throw. Nothing (setting, file, date or environment variable) can make it grant.
using System;
using System.Collections;

public static class LicenseState
{
    /// <summary>The licence protection is in force; it never steps aside.</summary>
    public static bool isActive() { return true; }

    public static bool isSoftLicenses() { return false; }
    public static bool isHardLicenses() { return false; }
    public static bool isSVACELicense() { return false; }
    public static bool IsDeveloperMode() { return false; }

    /// <summary>Feature values granted by the licence: none.</summary>
    public static SortedList getFeatureValues() { return new SortedList(); }

    /// <summary>The process's environment variables, sorted by name.</summary>
    public static SortedList GetEnvVarDict() { return new SortedList(Environment.GetEnvironmentVariables()); }

    public static string getSoftLicensesString() { throw NoLicense(); }
    public static DateTime getLicenseDate() { throw NoLicense(); }
    public static string getHardLicenseID() { throw NoLicense(); }
    public static int getHardLicenseType() { throw NoLicense(); }

    private static Exception NoLicense() { return new InvalidOperationException("No licence is held."); }
}

namespace License
{
    /// <summary>Public state of the licence runtime: no licence.</summary>
    public static class Status
    {
        public static bool Licensed { get { return false; } }
    }
}
