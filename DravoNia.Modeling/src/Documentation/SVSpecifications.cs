/*
 * Groups integer constants into three classes by subject area. In each class every identifier is
 * an S-prefixed number followed by a sentence, and the constant's value equals that number. The
 * classes hold no state and no behavior; code reads the constants by name wherever the numbers are
 * needed. Because they are public const, their values are compile-time constants. They can serve
 * as switch case labels or attribute arguments, and the compiler copies them into each referencing
 * assembly. Changing a value therefore only reaches callers that are rebuilt. Across this file and
 * the license constants, no two constants share a value.
 */
namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// Ten constants with the consecutive values 2638 through 2647. The range starts just after the
    /// license constants, which end at 2632, so 2633 to 2637 belong to none of the classes here.
    /// </summary>
    public class RecipeExecutorSpecConstants
    {
        /// <summary>
        /// Identifiers must be referenced exactly as written, including the doubled underscores in
        /// later names such as S2645 and S2646. Renaming a constant breaks compilation of every
        /// reference to it, even though its value stays the same.
        /// </summary>
        public const int S2638_The_remote_application_process_communicates_with_CLQuant_via_the_SVRecipeExecutor_module = 2638;
        public const int S2639_The_SVRecipeExecutor_module_communicates_with_remote_processes_via_IPC_using_CQDist_library = 2639;
        public const int S2640_SVRecipeExecutor_responds_to_remote_process_requests_through_CQDists_postCallback_method = 2640;
        public const int S2641_SVRecipeExecutor_sends_requests_to_the_remote_process_requests_through_CQDists_Post_method = 2641;
        public const int S2642_The_remote_application_process_retrieves_the_list_of_available_recipe_applications_by_posting_a_QueryApplicationsList_request = 2642;
        public const int S2643_The_remote_application_process_retrieves_the_list_of_available_recipes_by_posting_a_QueryRecipeList_request = 2643;
        public const int S2644_The_remote_application_process_loads_an_image_into_CLQuant_by_posting_a_LoadFile_request = 2644;
        public const int S2645_The_remote_application_process_executes_a_recipe_on__an_image_by_posting_a_ProcessJob__request = 2645;
        public const int S2646_The_remote_application_process_aborts_a_recipeexecution_job__by_posting_a_AbortProcessing__request = 2646;
        /// <summary>
        /// Last of the recipe executor range. Continuing the sequence would give 2648, which no
        /// class in this file or the license file holds.
        /// </summary>
        public const int S2647_The_remote_application_process_shuts_down_CLQuant_process__by_posting_a_CQMsgShutdown__request = 2647;
    
    }


    /// <summary>
    /// Twenty-six constants with the values 2585 to 2610 and no gaps. A value v therefore sits at
    /// zero-based offset v - 2585 in declaration order; for example, S2597 gives 2597 - 2585 = 12
    /// and is the thirteenth constant.
    /// </summary>
    public class MeasurementSpecConstants
    {
        public const int S2585_The_Measurement_Wizard_window_shall_be_shown_when_a_recipe_is_created_or_edited = 2585;
        public const int S2586_The_user_shall_be_able_to_select_the_measurements_type_of_measurements_and_channel_indexes_within_the_Measurement_Wizard = 2586;
        public const int S2587_Applying_the_measurement_recipe_alone_or_within_a_procedure_shall_produce_measurments_for_the_applicable_objects = 2587;
        public const int S2588_The_Measurement_procedure_shall_take_input_from_Channel_Images_and_Mask_Images_associated_with_the_input_objects = 2588;
        public const int S2589_The_Measurement_Recipe_shall_output_data_per_object_to_the_Spreadsheet = 2589;
        public const int S2590_The_Measurement_Recipe_shall_output_data_available_to_each_applicable_Chart = 2590;
        /// <summary>
        /// The "should" in this identifier, and the "shall" in most others, is only part of the
        /// name; it has no effect on the value 2591.
        /// </summary>
        public const int S2591_Output_Measurement_data_in_the_SpreadsheetChart_should_Calibrated_to_the_proper_scaling_and_unit_set_from_the_image_or_user = 2591;
        public const int S2592_The_Measurement_Recipe_shall_create_ROI_Objects_objects_when_the_input_mask_is_not_associated_with_Tracks = 2592;
        public const int S2593_Clicking_on_FilePrint_To_Excel_shall_export_ObjectTrackField_measurements_to_an_XLS_file_in_a_location_selectable_by_the_user = 2593;
        public const int S2594_Clicking_on_FilePrint_Tracks_To_Excel_shall_export_Track_measurements_to_an_XLS_file_in_a_location_selectable_by_the_user = 2594;
        public const int S2595_Clicking_on_FileSave_Track_Locations_to_CSV_should_save_the_coordinates_of_the_tracks_to_a_CSV_file_in_a_location_selectable_by_the_user = 2595;
        public const int S2596_Clicking_on_FileSave_Track_Measurements_to_CSV_should_save_the_Track_Measurements_to_a_CSV_file_in_a_location_selectable_by_the_user = 2596;
        public const int S2597_The_user_shall_be_able_to_toggle_the_Annotation_Tools_on_and_off_by_clicking_on_the_Annotation_Tool_Icon = 2597;
        public const int S2598_The_user_shall_be_able_to_select_the_Line_Annotation_Tool_Freehand_Annotation_Tool_and_the_Angle_Annotation_Tool_within_the_Annotation_Pane = 2598;
        public const int S2599_When_in_the_Line_Annotation_Tool_clicking_on_the_image_should_add_a_Line_Annotation_from_the_start_and_end_points = 2599;
        public const int S2600_Annotation_Lines_Freehand_Region_Annotations_and_Angle_Annotation_shall_be_visible_only_on_the_timeframe_they_have_been_added_on = 2600;
        public const int S2601_Corresponding_measurements_for_each_Annotation_shall_be_visible_with_proper_calibration_on_the_Image_next_to_the_Annotation_Rendering_and_within_the_Annotation_Pane = 2601;
        public const int S2602_When_in_the_Freehand_Region_tool_clicking_and_dragging_on_the_image_should_start_creating_a_region_under_the_users_mouse_location = 2602;
        public const int S2603_When_in_the_Freehand_Region_tool_double_clicking_shall_complete_the_object_and_display_the_proper_Measurement = 2603;
        public const int S2604_When_in_the_Angle_Annotation_Tool_the_user_shall_be_able_to_click_once_to_draw_the_outside_of_the_caliper_line_twice_to_draw_the_connecting_point_and_a_third_time_to_add_an_outer_line_complete_the_caliper = 2604;
        public const int S2605_Individual_Measurements_can_be_selected_through_onoff_checkboxes_within_the_Measurement_Wizard_or_Measurement_Properties_Window = 2605;
        public const int S2606_The_Measurement_Recipe_can_be_updated_through_the_Wizard_or_Edited_with_a_properties_window = 2606;
        public const int S2607_The_Measurement_Wizard_shall_be_able_to_select_the_type_of_objects_to_measure_through_comboboxes = 2607;
        public const int S2608_The_user_should_be_able_to_accept_changes_or_cancel_changes_from_the_Measurement_Wizard = 2608;
        public const int S2609_The_user_shall_be_able_to_toggle_on_measurements_per_channel_and_mask_combination_in_the_Measurement_Wizard_from_the_FOVs_available_Masks = 2609;
        /// <summary>
        /// S2610 ends the measurement range. The next class drops to values in the 1500s and 1600s,
        /// so values do not rise from one class to the next within this file.
        /// </summary>
        public const int S2610_The_Measurement_Wizard_shall_take_an_input_FOV_to_specify_the_available_measurement_channelmask_combinations = 2610;  
    }

    /// <summary>
    /// Forty-four constants covering 1576 to 1621, with 1582 and 1583 not declared. Code that walks
    /// the numeric range, or assumes consecutive values, meets those two numbers with no matching
    /// constant.
    /// </summary>
    public class TrackingSpecConstants
    { 
        public const int S1576_The_Recipe_Properties_window_shall_be_shown_when_a_recipe_is_created_or_edited = 1576;
        public const int S1577_The_user_shall_be_able_to_acceptdecline_parameter_changes_within_the_recipe_properties_window = 1577;
        public const int S1578_Tracks_shall_be_visible_to_the_user_after_applying_the_recipe = 1578;
        public const int S1579_The_inputs_to_the_recipe_are_Temporal_Images = 1579;
        public const int S1580_The_input_to_Motility_Cell_Tracking_is_a_Background_Mask_and_Confidence_Image = 1580;
        public const int S1581_The_output_from_Motility_Cell_Tracking_is_a_Tracked_mask_and_Track_Objects = 1581;
        /// <summary>
        /// The step from S1581 to S1584 is where the two undeclared values, 1582 and 1583, fall.
        /// </summary>
        public const int S1584_The_Cell_Tracking_recipe_parameters_shall_be_as_shown_in_the_following_dialog = 1584;
        public const int S1585_The_input_to_Nuclei_Tracking_is_a_Background_Mask_and_Confidence_Image = 1585;
        public const int S1586_The_output_from_Nuclei_Tracking_is_a_Tracked_mask_and_Track_Objects = 1586;
        public const int S1587_The_Nuclei_Tracking_recipe_parameters_shall_be_as_shown_in_the_following_dialog = 1587;
        public const int S1588_Clicking_on_the_Edit_Tracks_Tab_shall_bring_up_the_Track_Edit_Grid = 1588;
        public const int S1589_The_Track_Edit_Grid_shall_be_as_shown_in_the_figure_below = 1589;
        public const int S1590_Clicking_on_the_Track_Editing_Mode_button_shall_toggle_onoff_Track_Editing = 1590;
        public const int S1591_Exiting_out_of_track_editing_shall_cause_remeasurement_if_a_valid_measurement_has_been_applied = 1591;
        public const int S1592_In_track_edit_mode_single_track_point_click_shall_select_an_individual_track_point_on_the_viewer = 1592;
        public const int S1593_In_track_edit_mode_Control_clicking_an_unselected_track_point_shall_add_the_track_point_to_the_selection_on_the_viewer = 1593;
        public const int S1594_In_track_edit_mode_Shift_selecting_a_range_shall_select_all_of_the_contiguous_track_points_within_the_firstlast_selected_range_on_the_viewer = 1594;
        public const int S1595_In_track_edit_mode_Double_clicking_shall_select_all_of_the_track_points_on_a_track_on_the_viewer = 1595;
        public const int S1596_In_Track_Edit_mode_Selected_trackstrack_points_shall_be_deleted_when_the_delete_operation_is_executed_through_the_context_menu_or_through_the_delete_key = 1596;
        public const int S1597_In_Track_Edit_mode_right_clicking_on_the_viewer_and_clicking_the_context_menu_will_allow_the_user_to_create_a_track = 1597;
        public const int S1598_In_Track_Edit_mode_left_clicking_and_dragging_a_track_point_in_the_viewer_will_move_it = 1598;
        public const int S1599_In_Track_Edit_mode_holding_control_left_clicking_and_dragging_a_track_point_to_another_valid_time_point_will_connect_the_tracks = 1599;
        public const int S1600_In_Track_Edit_Grid_entering_the_Snap_To_Peak_mode_will_make_moving_tracks_on_the_viewer_snap_to_a_near_highintensity_value = 1600;
        public const int S1601_In_Track_Edit_Grid_using_Sync_to_Timeframe_will_move_the_grids_bottom_timeframe_to_the_viewers = 1601;
        public const int S1602_In_Track_Edit_Grid_using_the_Cut_Trajectory_mode_will_bring_up_an_icon_and_allow_the_user_to_cutsplit_a_track = 1602;
        public const int S1603_Selected_tracks_selected_from_the_viewer_will_appear_in_the_Track_Edit_Grid = 1603;
        /// <summary>
        /// Its wording is close to S1590, but it is a separate constant holding 1604; the two names
        /// resolve to different numbers.
        /// </summary>
        public const int S1604_Clicking_the_Track_Edit_button_will_enterexit_track_editing_mode = 1604;
        public const int S1605_Clicking_the_Lineage_Editing_button_enterexit_track_Lineage_editing_mode_within_the_grid = 1605;
        public const int S1606_Clicking_on_one_of_the_Timeframe_headers_will_move_the_timeframe_to_the_clicked_header_cell = 1606;
        public const int S1607_In_Track_Edit_Grid_left_clicking_on_a_grid_cell_will_select_the_track_point_visible_in_the_grid_and_viewer = 1607;
        public const int S1608_In_Track_Edit_Grid_control_and_left_clicking_will_add_the_point_to_selection_if_unselected_or_unselect_the_point_if_it_is_not_the_last_point = 1608;
        public const int S1609_In_Track_Edit_Grid_shift_clicking_points_will_select_the_range_from_the_last_selected_point_to_the_point_selected = 1609;
        /// <summary>
        /// The same sentence appears again in S1613. The two are distinct constants, so a lookup by
        /// the value 1610 never finds S1613.
        /// </summary>
        public const int S1610_In_Track_Edit_Grid_double_clicking_a_track_will_select_the_entire_track_range = 1610;
        public const int S1611_In_Track_Edit_Grid_deleting_a_track_will_remove_those_points_creating_new_unlinked_tracks_as_necessary_for_points_that_still_exist = 1611;
        public const int S1612_In_Track_Edit_Grid_unpinning_a_track_will_remove_it_from_the_selection = 1612;
        /// <summary>
        /// Shares its wording with S1610 but holds 1613. A reference to this name always yields
        /// 1613, never 1610.
        /// </summary>
        public const int S1613_In_Track_Edit_Grid_double_clicking_a_track_will_select_the_entire_track_range = 1613;
        public const int S1614_Frames_connected_over_time_will_be_interpolated_estimated = 1614;
        public const int S1615_In_Track_Edit_Grid_clicking_and_dragging_will_present_a_black_line_connecting_to_a_cell = 1615;
        public const int S1616_In_Track_Edit_Grid_a_valid_potential_connection_will_be_highlighted_as_the_base_tracks_color = 1616;
        public const int S1617_In_Track_Edit_Grid_left_clicking_and_dragging_on_another_timepoint_will_connect_it_if_valid = 1617;
        public const int S1618_In_Track_Edit_Grid_in_lineage_mode_a_lineage_can_be_connected_by_clicking_and_dragging_from_a_parent_node_to_the_two_child_nodes_one_frame_in_the_future = 1618;
        public const int S1619_In_Track_Edit_Grid_in_lineage_mode_a_lineage_can_be_disconnected_by_clicking_and_dragging_down_from_the_parent_node = 1619;
        public const int S1620_In_Track_Edit_Grid_undoredo_shall_be_supported_through_buttons_and_controlZ__controlY_for_track_modification_operations = 1620;
        /// <summary>
        /// Highest value in this class; it closes the range that begins at 1576.
        /// </summary>
        public const int S1621_Exiting_track_edit_mode_after_tracks_have_been_edited_will_prompt_the_user_if_they_would_like_to_remeasure = 1621;

    }
}
