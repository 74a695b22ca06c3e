// Licence stand-in for LicensedComponent.ComponentLicenseProvider. It grants nothing: LicenseManager.Validate
// throws LicenseException for every type. Nothing (setting, file, date or environment variable) can change that.
using System;
using System.ComponentModel;

namespace LicensedComponent
{
    public class ComponentLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions)
                throw new LicenseException(type, instance, "No licence is granted for " + type.FullName + ".");
            return null;
        }
    }
}
