using System;
using System.Linq;

namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// Intended for use on classes to provide documentatyion describing its use
    /// </summary>
    [AttributeUsage( AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = true)]
    public class DocumentationAttribute : Attribute
    {
        /// <summary>
        /// Name of documentation
        /// </summary>
        public string Name = string.Empty;

        /// <summary>
        /// Summary of entity
        /// </summary>
        public string Summary = string.Empty;

        /// <summary>
        /// What kind of actions it performs
        /// </summary>
        public string Actions = string.Empty;

        /// <summary>
        /// Miscellaneous information
        /// </summary>
        public string Misc = string.Empty;

        /// <summary>
        /// What category it belongs to
        /// </summary>
        public string Category = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inputName"> The name of the documentation </param>
        public DocumentationAttribute( string inputName)
        {
            // Name comes only from the constructor argument, so every use of this attribute has to
            // supply a name, while Summary, Actions, Misc and Category are optional named
            // arguments that stay empty when left out. AllowMultiple is true, so one class,
            // struct, method or field can carry several of these, each under its own name. Code
            // reading them back through reflection has to expect an array of attributes and must
            // not assume one per member. A null argument is stored as null, which replaces the
            // empty-string default.
            Name = inputName;
        }
    }

    /// <summary>
    /// Documentaion for segmentation and partitioning documentaion
    /// </summary>
    public class RecognitionSpecConstants
    {
        /// <summary>
        /// Tell the user the wizard is automatically launched when creating a recognition recipe.
        /// </summary>
        public const int S514_The_wizard_is_automatically_launched_when_a_user_creates_a_new_Segmentation_Recipe_or_Fluorescent_Segmentation_Recipe_in_the_tree_view = 514;

        /// <summary>
        /// Inform the user a recognition recipe's wizard is reachable by a context menu option.
        /// </summary>
        public const int S515_You_can_update_a_Segmentation_or_Fluorescent_Segmentation_recipe_folder_in_the_tree_view_context_menu_by_clicking_Update_with_wizard = 515;

        /// <summary>
        /// Inform the user a load button adds the image to recipe's the teach set.
        /// </summary>
        public const int S516_In_the_segmentation_wizard_clicking_the_load_button_lets_the_user_add_a_new_image_to_the_recipe = 516;

        /// <summary>
        /// Informs the user a trash can icon will delete the image from the recipe.
        /// </summary>
        public const int S517_In_the_segmentation_wizard_clicking_the_trash_can_icon_will_delete_the_image_from_the_recipe = 517;

        /// <summary>
        /// Informs the user when clicking an image, the field viewer is updated with it and its regions.
        /// </summary>
        public const int S518_In_the_segmentation_wizard_clicking_an_image_will_display_it_and_its_regions_in_the_field_viewer = 518;

        /// <summary>
        /// Informs the user the on and off buttons on the soft match frame toggle soft matching on and off.
        /// </summary>
        public const int S519_In_the_segmentation_wizard_click_the_On_button_when_softmatching_is_off_to_turn_softmatching_on_Click_the_Off_button_when_softmatching_is_on_to_turn_softmatching_off = 519;

        /// <summary>
        /// Describes the three tools available.
        /// </summary>
        public const int S520__In_the_segmentation_wizard_click_on_any_of_the_Draw_Tool_buttons_will_select_a_different_region_drawing_tool_The_user_can_choose_between_three_tools_to_draw_teaching_regionso_Freehand_shape_This_lets_the_user_draw_a_freehand_enclosed_regiono_Line_region_This_lets_the_user_draw_a_straight_line_regiono_FreeHand_line_region_This_lets_the_user_draw_a_freehand_line_region = 520;

        /// <summary>
        /// Describes the region types.
        /// </summary>
        public const int S521_In_the_segmentation_wizard_the_user_can_select_from_want_dont_want_and_background_for_their_region_type = 521;

        /// <summary>
        /// Describes how to add an additional region set.
        /// </summary>
        public const int S522_In_the_segmentation_wizard_click_the_New_button_to_add_a_new_region_set_The_drop_down_lets_you_select_the_region_set_you_want_to_use = 522;

        /// <summary>
        /// Describes what the teach button does.
        /// </summary>
        public const int S523_In_the_segmentation_wizard_clicking_the_Teach_button_will_train_softmatching_on_the_current_image_whether_its_plain_softmatching_or_fluorescent_softmatching_depends_on_the_recipe_open_in_the_wizard__This_will_generate_a_preview_of_the_confidence_image_in_the_viewer = 523;

        /// <summary>
        /// Describes the threshold frame and its updates.
        /// </summary>
        public const int S524_In_the_segmentation_wizard_the_user_can_update_the_minimum_and_maximum_value_to_threshold_on_Changing_the_range_changes_the_display_of_the_overlay_which_is_a_preview_of_what_the_output_of_the_recipe_will_be = 524;

        /// <summary>
        /// Describes the rest of the threshold frame.
        /// </summary>
        public const int S525_The_user_can_also_selecto_The_type_of_the_threshold_Direct__Adaptive_Projectiono_The_offset_type_of_the_threshold_None_BiModal_Dark_BiModal_Bright_BiModalo_Units_Levels_Histogram_PercentileEach_of_these_modes_affects_how_the_minimum_and_maxim_range_are_displayed = 525;

        /// <summary>
        /// Describes what the on and off buttons do.
        /// </summary>
        public const int S526_In_the_segmentation_wizard_click_the_On_button_when_thresholding_is_off_to_turn_thresholding_on_Click_the_Off_button_when_thresholding_is_on_to_turn_thresholding_off_If_its_on_the_recipe_outputs_a_segmentation_mask = 526;

        /// <summary>
        /// Tell the user the wizard is automatically launched when creating a partition recipe.
        /// </summary>
        public const int S527_The_partition_wizard_is_automatically_launched_when_a_user_creates_a_new_Partition_Recipe_in_the_tree_view = 527;

        /// <summary>
        /// Describes how to activate the wizard.
        /// </summary>
        public const int S530_The_partition_wizard_shall_be_launched_when_the_Update_with_Wizard_item_in_the_tree_views_context_menu_is_clicked = 530;

        /// <summary>
        /// Describes the tools in the wizard.
        /// </summary>
        public const int S531_In_the_partition_wizard_the_following_tools_let_you_manipulate_and_add_regions_Pointer_tool_Lets_a_user_select_regions_they_have_drawn_Cut_region_tool_Lets_the_user_draw_cut_regions_Want_region_tool_Lets_the_user_draw_keep_regionsClicking_the_delete_button_when_a_region_is_selected_will_delete_the_region = 531;

        /// <summary>
        /// Describes the add image button.
        /// </summary>
        public const int S532_In_the_partition_wizard_clicking_the_Add_Image_button_brings_up_the_image_dialog_to_let_the_user_load_in_another_teaching_sample = 532;

        /// <summary>
        /// Describes the delete image button.
        /// </summary>
        public const int S533_In_the_partition_wizard_clicking_the_Delete_Image_button_deletes_the_selected_image_from_the_teaching_set = 533;

        /// <summary>
        /// Describes selecting an image in the viewer.
        /// </summary>
        public const int S534_In_the_partition_wizard_clicking_a_sample_in_the_viewer_will_select_it_and_let_the_user_edit_it__All_samples_are_visible_in_the_viewer_as_images = 534;

        /// <summary>
        /// Explains the teaching process for partition recipes.
        /// </summary>
        public const int S535_In_the_partition_wizard_clicking_the_Teach_button_starts_the_algorithm_to_train_on_the_recipes_teaching_set_Precondition_The_user_must_have_at_least_one_image_and_one_region = 535;

        /// <summary>
        /// Describes the threshold frame.
        /// </summary>
        public const int S536_In_the_partition_wizard_the_user_can_adjust_the_threshold_offset_and_cell_size = 536;

        /// <summary>
        /// Describes the create seeds button.
        /// </summary>
        public const int S537_In_the_partition_wizard_clicking_the_Create_Seeds_button_will_create_3_seed_masks_and_display_them_to_the_user_Precondition_The_recipe_has_been_taught = 537;

        /// <summary>
        /// Describes the apply button.
        /// </summary>
        public const int S538_In_the_partition_wizard_clicking_the_Apply_button_will_apply_the_recipe_and_display_the_confidence_image_and_partition_mask_generated_by_the_training__Precondition_The_recipe_has_been_taught = 538;

        /// <summary>
        /// Describes the region frame.
        /// </summary>
        public const int S539_In_the_partition_wizard_the_region_controls_let_the_user_modify_regions_The_user_can_enter_a_new_weight_value_into_the_Weight_column_Clicking_the_Keep_button_will_change_keep_regions_into_cut_region_Clicking_the_Cut_button_will_change_cut_regions_into_a_keep_region = 539;

        /// <summary>
        /// Explains that a confidence image will always be the end result of applying the operator.
        /// </summary>
        public const int S540_In_the_partition_wizard_clicking_the_Outputs_Confidence_Image_checkbox_marks_the_confidence_image_as_output = 540;

        //not in spec, but closely relevant and easier to place here than overwrite spec

        /// <summary>
        /// Describes what the threshold overlay toggle button does.
        /// </summary>
        public const int S541_Click_the_Toggle_Threshold_Overlay_toolbar_button_to_activate_the_threshold_overlay_when_its_inactive_Click_the_Toggle_Threshold_Overlay_button_to_deactivate_it_when_it_is_active = 541;

        /// <summary>
        /// Describes what the threshold overlay does.
        /// </summary>
        public const int S542_When_the_Threshold_Overlay_is_active_there_will_be_a_red_overlay_on_the_image__The_image_will_update_as_the_Threshold_Control_Panel_is_updated_The_display_will_update_to_whatever_threshold_that_is_described_in_the_Threshold_Control_Panel = 542;

        /// <summary>
        /// Describes what the threshold dialog allows.
        /// </summary>
        public const int S543_The_Threshold_Control_Panel_lets_the_user_adjust_values_on_a_threshold_These_values_are_as_follows1_The_minimum_value_of_the_threshold2_The_maximum_value_of_the_threshold3_The_type_of_the_threshold_Direct__Adaptive_Projection4_The_offset_type_of_the_threshold_None_BiModal_Dark_BiModal_Bright_BiModal5_Units_Levels_Histogram_Percentile6_Whether_or_not_to_include_0pixels7_Protection_range_and_setting = 543;

        //not in spec, but closely relevant and easier to place here than overwrite spec
        /// <summary>
        /// Describes the annotation tool.
        /// </summary>
        public const int S544_The_annotation_tool_and_panel_is_available_in_the_Partition_wizard = 544;

        /// <summary>
        /// Describes the save thrteshold button.
        /// </summary>
        public const int S545_Clicking_the_Save_Threshold_toolbar_item_will_bring_up_the_save_threshold_dialog = 545;

        /// <summary>
        /// Describes with T and Z revamps the save threshold dialog.
        /// </summary>
        public const int S546_If_the_image_has_no_T_or_Z___No_dialog_will_have_be_shownIf_the_image_has_T_or_as_Z___The_UI_will_display_a_range_and_a_step_value_any_dimension_that_is_bigger_than_zero___The_total_number_of_selected_frames_will_be_displayed_at_the_bottom = 546;

        /// <summary>
        /// Describes how saving works with T and Z movie frames.
        /// </summary>
        public const int S547_The_user_must_click_the_Save_button_to_save_to_the_active_mask_if_the_image_has_T_or_Z_frames_otherwise_the_threshold_will_automatically_be_savedThe_threshold_will_be_saved_to_the_active_mask___If_no_mask_exists_one_will_be_automatically_generated = 547;


        /// <summary>
        /// Informs the user that they shall right click the segmentation or fluorescent segmentation recipe in the main forms tree view and click "New" in it's context menu.
        /// </summary>
        public const int S548__Right_click_segmentation_or_fluorescent_segmentation_recipe_on_the_MainForm_tree_view_Click_New_in_the_Segmentation_or_Fluorescent_Segmentation_recipe_folder_context_menu_A_new_recipe_will_be_created_with_default_threaholding_values_and_no_training_data_The__segmentation_wizard_will_automatically_open_for_that_recipe = 548;

        /// <summary>
        /// Informs the user that shall right click the partition recipe in the main forms tree view and click on "New" in it's context menu.
        /// </summary>
        public const int S549__Click_New_in_the_Partition_recipe_folder_context_menu_A_new_recipe_will_be_created_with_default_partition_values_and_no_training_data_The__partition_wizard_will_automatically_open_for_that_recipe = 549;

        //not in spec but essential to the partition operator operation.
        public const int S550 = 550;

        /// <summary>
        /// Each constant's value is the number in its name prefix, such as S514 equal to 514. A new
        /// entry should follow that rule so the number and the text cannot disagree. The long names
        /// are the readable text of the requirement, so renaming one breaks every reference to it.
        /// S550 and S551 carry only a number and no text, so their meaning cannot be learned from
        /// this class. Numbers 528 and 529 do not appear in this class, so the sequence has a gap.
        /// S541 through S547 sit outside the spec but still follow the same number rule.
        /// </summary>
        public const int S551 = 551;
    }
}
