/*
 * Declares integer constants, each named with an S-prefixed number followed by a sentence about
 * the license control module, and each holding that same number as its value. Because they are
 * public const fields, the compiler copies their values into every assembly that references them.
 * Changing a value therefore takes effect only after those callers are rebuilt.
 */
namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// Ten constants with the consecutive values 2623 through 2632. None of them shares a value
    /// with the recipe, measurement or tracking constants in the specification file.
    /// </summary>
    public class LicenseControlSpecConstants
    {
        public const int S2623_The_SVLicenseControl_modules_public_functionality_and_data_shall_be_accessed_through_a_base_class = 2623;
        public const int S2624_A_derived_class_shall_implement_the_specialized_functionality_to_support_a_softwarebased_license_control_mechanism = 2624;
        public const int S2625_A_derived_class_shall_implement_the_specialized_functionality_to_support_a_hardwarebased_license_control_mechanism = 2625;
        public const int S2626_A_derived_class_shall_implement_the_specialized_functionality_to_support_running_CLQuant_without_a_license_control_mechanism = 2626;
        public const int S2627_Calling_a_method_or_property_on_the_public_base_class_shall_return_a_string_that_represents_the_ID_of_the_current_license = 2627;
        public const int S2628_Calling_a_method_or_property_on_the_public_base_class_shall_return_an_enum_that_identifies_the_current_licenses_licensing_mechanism = 2628;
        /// <summary>
        /// Holds only the number 2629; the three feature levels named in the identifier are not
        /// defined anywhere in this class.
        /// </summary>
        public const int S2629_The_module_shall_define_three_levels_of_available_features_Base_Configuration_Features_Developer_Features_and_Evaluation_Features = 2629;
        public const int S2630_Calling_a_method_or_property_on_the_public_base_class_shall_return_the_list_of_features_that_are_available_for_a_given_feature_level = 2630;
        public const int S2631_Calling_a_method_or_property_on_the_public_base_class_shall_return_the_list_of_all_features_that_are_enabled_by_the_current_license = 2631;
        public const int S2632_Calling_a_method_or_property_on_the_public_base_class_shall_return_information_about_a_given_feature = 2632;

    }
}
