using System;

namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// Intended for use on methods to provide documentatyion describing its use
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Field)]
    public class HelpAttribute : Attribute
    {
        /// <summary>
        /// Location of the online help documentation
        /// </summary>
        public string HelpLocation = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location"> Location in online documentation</param>
        public HelpAttribute( string location)
        {
            // The location is stored exactly as passed, with no check on its form or whether it
            // exists. Unlike DocumentationAttribute, this attribute does not set AllowMultiple, so
            // a member may carry only one help location. Putting a second one on the same member
            // causes a compile error.
            HelpLocation = location;
        }
    }

    /// <summary>
    /// The values here run from 2611 to 2622 and do not overlap the 514 to 551 range used by
    /// RecognitionSpecConstants. A requirement number therefore points to one constant no matter
    /// which class it is looked up in. As in that class, the value matches the number in the name
    /// prefix.
    /// </summary>
    public class InterfaceSpecConstants
    {
        /// <summary>
        /// Documentation for RegisterModules call
        /// </summary>
        public const int S2611_RegisterModules = 2611;

        /// <summary>
        /// Documentation for NewDataGroups call Protean >= 4.22
        /// </summary>
        public const int S2612_NewDataGroups = 2612;

        //Register Modules
        /// <summary>
        /// Constant for explaining the responsibilities of RegisterModules method.
        /// </summary>
        public const int S2613_RegisterModules_responsibility_is_to_handle_registering_a_module_and_its_components_with_the_software_It_does_this_by_extracting_the_operations_the_module_contains_Each_module_will_present_its_components_in_form_of_operators_and_these_operators_will_be_added_to_the_software = 2613;


        //New DataGroups
        /// <summary>
        /// Documenation for NewDataGroups method.
        /// </summary>
        public const int S2614_NewDataGroups_responsibility_is_to_handle_the_Create_recipe_call_for_any_given_module_This_event_occurs_once_when_the_user_requests_a_new_recipe_Once_a_request_is_called_this_function_will_determine_which_module_is_applicable_and_let_it_handle_creating_the_recipe_in_whichever_way_it_sees_fit = 2614;


        /// <summary>
        /// Documenation for NewDataGroup method.
        /// </summary>
        public const int S2615_Upon_failure_to_create_a_recipe_the_module_will_provide_an_error_message_stating_the_reason_for_the_failure = 2615;

        //Get Update Wizards
        /// <summary>
        /// Documenation for GetUpdateWizards method.
        /// </summary>
        public const int S2616_GetUpdateWizards_responsibility_is_to_handle_the_Update_recipe_call_for_any_given_module_This_event_occurs_once_when_the_user_requests_a_recipe_to_be_updated_Once_a_request_is_called_this_function_will_determine_which_module_is_applicable_and_let_it_handle_displaying_the_GUI_for_the_recipe_in_whichever_way_it_sees_fit = 2616;

        /// <summary>
        /// Documenation for GetUpdateWizards method.
        /// </summary>
        public const int S2617_Upon_failure_to_modify_the_recipe_the_module_will_provide_an_error_message_stating_the_reason_for_the_failure = 2617;

        //Apply Recipe

        /// <summary>
        /// Documenation for ApplyRecipe method.
        /// </summary>
        public const int S2618_SVInterface_provides_the_purpose_of_routing_the_recipe_to_the_proper_module__Before_that_preprocessing_is_done_to_route_it_Below_is_a_diagram_explaining_the_function_call_hierarchy = 2618;

        /// <summary>
        /// Documenation for HandleRecipeApplyStarts method.
        /// </summary>
        public const int S2619_HandleRecipeApplyStarts_responsibility_is_a_public_function_exposed_to_other_modules_to_call_into__Base_functionality1_Disable_all_Recognition_Frames_Freezes_the_UI2_Parses_out_event_args_from_the_input_DoWorkArgs____a_Input_Fields____b_Input_ZTRange____c_Input_Recipes3_Validates_Input_4_Calls_ApplyRecipeToTopLevel = 2619;

        /// <summary>
        /// Documenation for ApplyTopLevel method.
        /// </summary>
        public const int S2620_ApplyRecipeTopLevels_responsibility_is_to_set_up_recipe_specific_variables_such_as_the_ones_used_in_enhancement_and_create_threaded_jobs_which_can_be_cancelled_Base_functionality1_Creates_a_jobwhich_creates_a_progress_bar_for_the_UI_while_running2_Set_up_enhancement_variables_for_recipe_instance3_Iterate_through_each_recipe_and_call_ApplyRecipe4_Record_recipe_apply_adds_Action_History_record_viewable_in_properties_of_FOV = 2620;

        /// <summary>
        /// Documenation for ApplyRecipe method.
        /// </summary>
        public const int S2621_ApplyRecipes_responsibility_is_to_prompt_to_delete_objects_if_they_exist_and_the_current_recipes_remove_them_and_call_ApplySingleRecipe_on_each_field_Base_functionality1_Flatten_recipe_lists__procedures_2_Execute_each_recipe_individually_3_Return_RecipeApplyStatus_based_on_execution_results = 2621;
        /// <summary>
        /// S2622 carries only its number and no text, so nothing beyond that value can be stated
        /// about it.
        /// </summary>
        public const int S2622 = 2622;
    }
}
