/*
 * Creates each licence control in turn and checks that the shared Instance then refuses the base
 * configuration and every listed feature. The checks run through Grants, so a check that throws
 * counts as a refusal. The HASP and licence-runtime controls are also expected to report no
 * enabled features.
 */
using System;
using ValbeVio.LicenseControl;
using Xunit;

namespace ValbeVio.Tests.LicenseControl
{
    /// <summary>
    /// Every licence control refuses the base configuration and each feature: the HASP, licence runtime and
    /// component licence stand-ins grant nothing. A check that throws counts as refused, as MainApplication
    /// treats it.
    /// </summary>
    public class LicenseControlTests
    {
        private static readonly string[] Features =
        {
            SVLicenseControl.BaseConfigurationFeature, SVLicenseControl.UnrestrictedFeature,
            SVLicenseControl.DeveloperFeature, SVLicenseControl.EvaluationFeature,
            SVLicenseControl.TrackingFeature, SVLicenseControl.SegmentationFeature,
            SVLicenseControl.MeasurementFeature, SVLicenseControl.DecisionFeature,
        };

        /// <summary>
        /// Turns an exception from a check into false, so "refused" covers both a false result and
        /// a throw.
        /// </summary>
        private static bool Grants(Func<bool> check)
        {
            try { return check(); }
            catch (Exception) { return false; }
        }

        private static void AssertRefusesAll(SVLicenseControl control)
        {
            // Constructing a control must make it the static Instance; otherwise the checks below
            // would test a different control.
            Assert.Same(control, SVLicenseControl.Instance);
            foreach (string feature in Features)
                Assert.False(Grants(() => SVLicenseControl.Instance.Check(feature)), feature);
        }

        [Fact]
        public void HaspControlRefusesWithoutADongle()
        {
            AssertRefusesAll(new SVHaspLicenseControl());
            // The numeric overload of Check is expected to refuse 1 and 101 as well.
            Assert.False(SVLicenseControl.Instance.Check(1));
            Assert.False(SVLicenseControl.Instance.Check(101));
            Assert.Empty(SVLicenseControl.Instance.GetEnabledFeatures());
        }

        [Fact]
        public void LicenseRuntimeControlRefusesWithoutALicence()
        {
            // Active is a static flag that is expected to be true before any control of this type
            // is built.
            Assert.True(SVNetReactorLicenseControl.Active);
            AssertRefusesAll(new SVNetReactorLicenseControl());
            Assert.Empty(SVLicenseControl.Instance.GetEnabledFeatures());
        }

        [Fact]
        public void QuantControlRefusesEveryFeature()
        {
            AssertRefusesAll(new SVCellQuantLicenseControl());
        }
    }
}
