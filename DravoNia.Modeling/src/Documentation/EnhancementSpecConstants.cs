/*
 * Gives each enhancement-procedure requirement an integer constant whose value equals the number
 * passed to its Spec attribute. Code can then cite a requirement by a named constant or find it by
 * reflection over the Spec marks. The constant names spell out the requirement text. Together they
 * cover the wizard and the editor in creation and update mode, the operation menu and parameter
 * controls, image-view actions that also record operations, and applying a finished procedure.
 */
namespace DravoNia.Modeling.Documentation
{
	/// <summary>
	/// Every field pairs a Spec mark with a const of the same number, running from 552 to 577.
	/// Nothing in this class checks that the two agree, so a new entry must keep them in step by
	/// hand.
	/// </summary>
	public class EnhancementSpecConstants
	{

		/// <summary>
		/// Entry into the editor in creation mode from the tree view; 553 and 555 describe the
		/// other ways in, and 554 the update-mode path.
		/// </summary>
		[Spec(552)]
		public const int S552_The_wizard_is_automatically_launched_when_a_user_creates_a_new_enhancement_procedure_in_the_tree_view__The_Enhancement_Procedure_Editor_page_inside_the_wizard_will_be_in_creation_mode =552;

		/// <summary>
		/// Unlike the wizard path, this starts from the images already shown in the RFrame, and
		/// saving may overwrite the procedure selected in the tree.
		/// </summary>
		[Spec(553)]
		public const int S553_A_user_can_create_an_enhancement_procedure_by_clicking_the_enhancement_button_in_the_toolbar_on_the_RFrame__This_will_bring_up_the_Enhancement_Procedure_Editor_in_creation_mode_using_the_images_currently_in_the_RFrame__Clicking_the_Save_All_button_will_create_a_new_enhancement_procedure__or_overwrite_the_existing_selected_enhancement_procedure_in_the_tree_view =553;

		/// <summary>
		/// Update mode, reached from the tree's context menu, is the mode that 556, 557 and 573
		/// treat differently from creation mode.
		/// </summary>
		[Spec(554)]
		public const int S554_You_can_update_an_enhancement_procedure_by_right_clicking_the_folder_in_the_tree_and_clicking_the_Update_with_wizard_item_in_the_context_menu_In_the_wizard_the_Enhancement_Procedure_Editor_will_be_in_update_mode =554;

		/// <summary>
		/// The image picked on this first wizard page becomes the teaching image for the rest of
		/// the wizard.
		/// </summary>
		[Spec(555)]
		public const int S555_The_first_page_of_the_Enhancement_Wizard_is_an_image_load_screen__The_user_must_select_their_image_to_use_to_create_the_enhancement_procedure_then_hit_next__That_image_will_then_be_loaded_as_the_teaching_image_while_in_the_wizard__Clicking_next_will_bring_up_the_Enhancement_Procedure_Editor =555;

		/// <summary>
		/// The numbered items 1 to 4 all belong to this one requirement: the menu picks an
		/// operation in creation mode and alternatives in update mode.
		/// </summary>
		[Spec(556)]
		public const int S556_The_Enhancement_Procedure_Editor_has_a_menu_on_the_right_1_The_operations_menu_shall_organize_all_operations_by_category_then_group__2_Operations_will_then_be_grouped_by_their_name_unless_they_have_a_unique_name_in_which_case_there_will_not_be_a_sub_menu__3_In_creation_mode_Clicking_on_the_lowest_level_menu_displays_the_indicated_operation_and_replaces_the_menu4_In_update_mode_the_menu_will_be_used_to_select_alternative_operations =556;

		/// <summary>
		/// The alternatives list shown in update mode is the one filled from the menu described by
		/// 556.
		/// </summary>
		[Spec(557)]
		public const int S557_In_the_Enhancement_Procedure_Editor_added_operations_will_be_displayed_in_a_listbox_at_the_bottom_In_update_mode_the_list_of_alternative_operations_will_be_displayed_to_the_right_of_those_operations =557;

		/// <summary>
		/// Numbered items 1 to 3 cover picking an image from a dropdown, picking it by dragging,
		/// and offset options.
		/// </summary>
		[Spec(558)]
		public const int S558_In_the_Enhancement_Procedure_Editor_the_view_of_the_operation_will_display_an_image_selector1_Image_can_be_selected_from_a_dropwdown_menu_2_Images_can_be_selected_by_dragging_input_images_onto_the_selector_or_by_dragging_the_selector_onto_output_images3_The_image_selector_will_have_advanced_options_that_let_the_user_select_offset_values =558;

		/// <summary>
		/// With 560 and 561, this maps each parameter kind to its control: numeric to slider plus
		/// up-down, boolean to checkbox, categorical to combobox.
		/// </summary>
		[Spec(559)]
		public const int S559_In_the_Enhancement_Procedure_Editor_the_view_of_the_operation_will_display_a_slider_and_a_numeric_updown_to_adjust_numeric_parameters =559;

		[Spec(560)]
		public const int S560_In_the_Enhancement_Procedure_Editor_the_view_of_the_operation_will_display_a_checkbox_to_adjust_boolean_parameters =560;

		[Spec(561)]
		public const int S561_In_the_Enhancement_Procedure_Editor_the_view_of_the_operation_will_display_a_combobox_to_adjust_categorical_parameters =561;

		/// <summary>
		/// Executing both records the operation and applies it; 563 adds a chosen apply range to
		/// the same step.
		/// </summary>
		[Spec(562)]
		public const int S562_In_the_Enhancement_Procedure_Editor_while_adjusting_an_operation_clicking_the_execute_button_will_add_that_operation_to_the_procedure__It_will_also_apply_that_operation_to_the_image =562;

		[Spec(563)]
		public const int S563_In_the_Enhancement_Procedure_Editor_the_execute_button_will_have_a_dropdown_that_lets_the_user_specify_the_apply_range__Clicking_it_will_add_the_operation_to_the_procedure_and_apply_the_operation_to_that_image_using_the_indicated_range =563;

		/// <summary>
		/// From 564 to 569, each channel or mask action in the image view records an operation: add
		/// records Add Image, insert records Insert Image, delete records Delete Image.
		/// </summary>
		[Spec(564)]
		public const int S564_In_the_Enhancement_Procedure_Editor_clicking_Add_Channel_in_the_image_view_will_perform_its_normal_operation_as_well_as_add_an_Add_Image_operation_to_the_enhancement_procedure =564;

		[Spec(565)]
		public const int S565_In_the_Enhancement_Procedure_Editor_clicking_Add_Mask_in_the_image_view_will_perform_its_normal_operation_as_well_as_add_an_Add_Image_operation_to_the_enhancement_procedure =565;

		[Spec(566)]
		public const int S566_In_the_Enhancement_Procedure_Editor_clicking_Insert_Channel_in_the_image_view_will_perform_its_normal_operation_as_well_as_add_an_Insert_Image_operation_to_the_enhancement_procedure =566;

		[Spec(567)]
		public const int S567_In_the_Enhancement_Procedure_Editor_clicking_Insert_Mask_in_the_image_view_will_perform_its_normal_operation_as_well_as_add_an_Insert_Image_operation_to_the_enhancement_procedure =567;

		[Spec(568)]
		public const int S568_In_the_Enhancement_Procedure_Editor_clicking_Delete_Channel_in_the_image_view_will_perform_its_normal_operation_as_well_as_add_a_Delete_Image_operation_to_the_enhancement_procedure =568;

		[Spec(569)]
		public const int S569_In_the_Enhancement_Procedure_Editor_clicking_Delete_Mask_in_the_image_view_will_perform_its_normal_operation_as_well_as_add_a_Delete_Image_operation_to_the_enhancement_procedure =569;

		/// <summary>
		/// Channel and mask color changes, here and in 571, record the same Change Image Color
		/// operation.
		/// </summary>
		[Spec(570)]
		public const int S570_In_the_Enhancement_Procedure_Editor_changing_the_color_of_a_channel_will_add_a_Change_Image_Color_operation =570;

		[Spec(571)]
		public const int S571_In_the_Enhancement_Procedure_Editor_changing_the_color_of_a_mask_will_add_a_Change_Image_Color_operation =571;

		/// <summary>
		/// This is the only requirement that merges repeated edits. A new opacity overwrites the
		/// previous Change Image Opacity operation only when that operation is last in the list.
		/// </summary>
		[Spec(572)]
		public const int S572_In_the_Enhancement_Procedure_Editor_changing_the_transparency_of_a_mask_will_add_a_Change_Image_Opacity_operation__Repeatedly_changing_the_transparency_will_update_the_previous_Change_Image_Opacity_operation_to_the_new_opacity_if_its_the_last_operation_in_the_list =572;

		/// <summary>
		/// In creation mode the menu offers Delete, Update and Apply; in update mode it offers only
		/// Edit, which opens the dialog that 574 specifies.
		/// </summary>
		[Spec(573)]
		public const int S573_In_the_Enhancement_Procedure_Editor_right_clicking_the_operation_list_at_the_bottom_will_bring_up_a_context_menuIn_creation_mode1_Delete_will_remove_the_operation_from_the_procedure2_Update_will_display_the_operation_on_the_right_again_and_let_the_user_change_the_parameters3_Apply_will_apply_the_operation_again_to_the_imageIn_update_mode1_Edit_will_open_the_parameterize_dialog_to_let_the_user_adjust_the_display_of_the_operation_in_the_Recipe_Console =573;

		[Spec(574)]
		public const int S574_The_parameterize_dialog_will_let_the_user1_Pick_which_parameters_will_be_shown_in_the_Recipe_Console2_Pick_whether_they_are_basic_parameters_or_will_only_be_shown_in_advance_mode3_Pick_a_display_name_the_default_is_the_name_of_the_operation4_Add_an_annotation5_Select_a_min_and_max_range_for_the_parameter6_Create_a_variable_expression_for_that_parameter =574;

		/// <summary>
		/// Applying needs no editor, and a procedure can also run as part of another procedure or a
		/// recipe.
		/// </summary>
		[Spec(575)]
		public const int S575_Any_enhancement_procedure_can_be_applied_by_selecting_it_in_the_tree_view_and_clicking_the_Apply_button_It_can_also_be_applied_if_its_in_another_procedure_or_recipe =575;

		/// <summary>
		/// Renames of channels here and of masks in 577 record the same Rename Image operation.
		/// </summary>
		[Spec(576)]
		public const int S576_In_the_Enhancement_Procedure_Editor_changing_the_name_of_a_channel_will_add_a_Rename_Image_operation =576;

		[Spec(577)]
		public const int S577_In_the_Enhancement_Procedure_Editor_changing_the_name_of_a_mask_will_add_a_Rename_Image_operation =577;

    }
}
