/*
 * Tags assemblies with integer module numbers and defines numbered requirement identifiers for the
 * main user interface. ModuleIDAttribute stores one integer per use on an assembly.
 * MainGUISpecConstants only holds compile-time integers, so any of them can be passed straight
 * into an attribute argument, including ModuleIDAttribute. Nothing here holds state beyond the
 * attribute's stored number, and nothing depends on call order.
 */
using System;

namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// Only assembly targets are allowed, so it is written as an assembly-level attribute.
    /// AllowMultiple lets one assembly carry several of these, each with its own number, and
    /// reflection over the assembly returns one instance per use. Inherited is false, which has
    /// little effect for assemblies.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class ModuleIDAttribute : Attribute
    {
        /// <summary>
        /// The setter is private and is only called from the constructor, so callers can read the
        /// number but cannot change it after the attribute is built.
        /// </summary>
        public int ID { get; private set; }
        /// <summary>
        /// The number is stored exactly as given. Zero, negative and repeated values are all
        /// accepted, because no range or uniqueness check is made here or across the other uses on
        /// the same assembly.
        /// </summary>
        public ModuleIDAttribute(int moduleID)
        {
            // An attribute argument must be a compile-time constant, such as a literal or a const
            // field like those in MainGUISpecConstants below. That is why the only input is a
            // plain int.
            ID = moduleID;
        }
    }

    /// <summary>
    /// Each name starts with S and a number, followed by the requirement wording with spaces and
    /// punctuation dropped. Every constant's value equals the number after the S, for example
    /// S44_... is 44. These are const fields, so the compiler copies their values into any assembly
    /// that references them. Changing a value therefore does not reach consumers until they are
    /// rebuilt. The class is not static, but its members are reached through the type name and need
    /// no instance.
    /// </summary>
    public class MainGUISpecConstants
    {
        /// <summary>
        /// Values start at 9 rather than 1, and the run jumps from 12 to 18. Code must not treat
        /// these numbers as a dense range or as array indexes starting at zero.
        /// </summary>
        public const int S9_When_the_software_is_started_up_a_splash_screen_shall_be_displayed = 9;
        public const int S10_The_splash_screen_shall_display_the_product_name = 10;
        public const int S11_The_splash_screen_shall_display_version_and_licensing_information = 11;
        public const int S12_After_the_splash_screen_is_shown_the_main_application_window_shall_be_displayed = 12;
        /// <summary>
        /// Several entries, such as this one, only point at a picture of the expected layout. Their
        /// names carry no testable condition beyond that.
        /// </summary>
        public const int S18_The_main_application_window_shall_look_similar_to_the_following = 18;
        public const int S19_When_an_FOV_image_is_loaded_and_shown_it_shall_be_displayed_in_a_window_called_an_RFrame = 19;
        public const int S20_The_RFrame_shall_appear_within_the_image_display_area_of_the_main_application_window = 20;
        public const int S21_The_RFrame_will_look_similar_to_the_following = 21;
        public const int S22_The_application_shall_allow_multiple_RFrames_to_be_displayed_in_the_main_application_windows_image_display_area = 22;
        public const int S23_The_RFrames_shall_behave_like_separate_windows_within_the_application = 23;
        public const int S24_The_image_display_area_shall_provide_scroll_bars_if_part_of_any_RFrame_is_outside_the_bounds_of_the_display_area = 24;
        public const int S25_Having_multiple_RFrames_displayed_shall_look_similar_to_the_following = 25;
        public const int S26_If_FOVs_are_opened_as_an_FOV_list_then_the_RFrame_shall_display_all_of_the_listed_FOVs_within_a_single_RFrame = 26;
        /// <summary>
        /// Entries 26 to 31 are separate numbers for related grid and selection rules. Each one can
        /// be referenced on its own, even where two rules describe the same screen area.
        /// </summary>
        public const int S27_Each_RFrame_shall_allow_any_combination_of_its_FOVs_to_be_selected_as_long_as_at_least_one_is_selected = 27;
        public const int S28_The_RFrames_Viewer_shall_provide_scroll_bars_if_part_of_any_FOV_is_outside_of_the_display_area = 28;
        public const int S29_An_RFRame_with_multiple_FOVs_displayed_shall_look_similar_to_the_following = 29;
        public const int S30_The_Viewer_shall_display_one_or_more_FOVs = 30;
        /// <summary>
        /// The T and Z requirements are split across 35, 36 and 37: bars appear, the bars respond
        /// to clicks, and there are playback controls. A feature touching any of these may need all
        /// three numbers.
        /// </summary>
        public const int S31_If_multiple_FOVs_are_opened_in_the_Viewer_they_shall_be_arranged_in_a_grid_based_on_the_Col_and_Row_values_see_below = 31;
        public const int S32_Scrolling_the_middle_mouse_button_upward_shall_zoom_the_image_in_increase_the_zoom_level = 32;
        public const int S33_Scrolling_the_middle_mouse_button_downward_shall_zoom_the_image_out_decrease_the_zoom_level = 33;
        public const int S34_When_zoomed_in_holding_clicking_and_holding_the_right_mouse_button_and_moving_the_mouse_shall_pan_the_Viewer_change_the_scroll_position = 34;
        public const int S35_If_an_image_has_multiple_T_or_Z_frames_then_the_bottom_of_the_Viewer_shall_contain_bars_for_the_T_and_Z_axes_of_the_image = 35;
        public const int S36_Clicking_or_dragging_on_a_bar_shall_change_the_T_or_Z_frame_to_match_the_clicked_or_dragged_frame = 36;
        public const int S37_To_the_right_of_the_T_and_Z_bars_shall_be_controls_for_playing_the_T_or_Z_movie = 37;
        public const int S38_Below_the_Viewer_shall_be_one_or_more_tabs_representing_the_channels_of_the_image = 38;
        public const int S39_Clicking_on_a_channel_tab_shall_display_that_channel_of_the_image_and_shall_make_the_masks_belonging_to_that_channel_become_available = 39;
        public const int S40_Above_the_Viewer_shall_be_zero_or_more_tabs_representing_the_masks_that_belong_to_the_selected_channel = 40;
        public const int S41_Clicking_a_mask_tab_shall_show_or_hide_the_overlay_for_that_mask = 41;
        public const int S42_Rightclicking_on_a_channel_or_mask_tab_shall_display_a_context_menu = 42;
        public const int S43_The_context_menu_shall_provide_options_for_loading_an_image_into_the_channelmask_saving_the_channelmask_renaming_the_channelmask_deleting_the_channelmask_inserting_a_new_channelmask_and_changing_the_color_of_the_channelmask = 43;
        public const int S44_Objects_shall_be_shown_by_a_red_bounding_box_overlaid_on_the_image = 44;
        public const int S45_Tracks_shall_be_shown_by_a_line_following_the_track_path_with_dots_at_each_time_point = 45;
        public const int S46_Clicking_on_an_object_bounding_box_or_track_shall_select_it = 46;
        public const int S47_Objects_and_tracks_shall_look_similar_to_the_following = 47;
        public const int S48_Clicking_the_LUT_toggle_button_shall_turn_the_LUT_mapping_on_and_off = 48;
        public const int S49_Clicking_the_Reset_LUT_button_shall_reset_the_LUT_mapping_to_its_default_settings = 49;
        /// <summary>
        /// The name cannot hold a colon or percent sign, so the one-to-one zoom shows as 11 and the
        /// target level as 100. The constant's value is still 54, not 11 or 100.
        /// </summary>
        public const int S50_Clicking_the_Toggle_Charts_Window_button_shall_open_or_close_the_graphical_measurement_display_area_on_the_right_of_the_RFrame = 50;
        public const int S51_Clicking_Zoom_to_Selected_shall_change_the_zoom_level_and_scroll_position_to_fit_the_selected_object_within_the_viewer = 51;
        public const int S52_Clicking_Zoom_In_shall_increase_the_zoom_level_until_the_maximum_is_reached = 52;
        public const int S53_Clicking_Zoom_Out_shall_reduce_the_zoom_level_until_the_minimum_is_reached = 53;
        public const int S54_Clicking_Zoom_11_shall_change_the_zoom_level_to_100 = 54;
        public const int S55_Clicking_Zoom_Best_Fit_shall_change_the_zoom_level_to_fill_the_entire_viewer_with_the_FOV__A_scroll_bar_may_be_visible_in_one_direction = 55;
        /// <summary>
        /// Entries 60 to 65 cover the view buttons. The numbers, not the names, tell the entries
        /// apart.
        /// </summary>
        public const int S56_Clicking_Fit_to_Screen_shall_change_the_zoom_level_to_fit_the_FOV_exactly_within_the_viewer_without_the_need_for_scroll_bars = 56;
        public const int S57_Clicking_the_zoom_level_dropdown_shall_display_a_list_of_various_useful_zoom_levels_to_choose_from = 57;
        public const int S58_Choosing_a_zoom_level_shall_change_the_Viewers_zoom_level_to_the_selected_zoom_level = 58;
        public const int S59_When_multiple_FOVs_exist_in_the_RFrame_changing_the_values_of_the_Col_and_Row_numeric_updowns_shall_change_the_layout_of_the_FOVs_in_the_RFrame = 59;
        public const int S60_Clicking_the_Main_View_button_shall_switch_the_Viewer_to_Main_View_normal_view = 60;
        /// <summary>
        /// This name has the same wording as S61 but its own value, 65. Code that looks constants
        /// up by their wording after the number must expect the same text to map to more than one
        /// number.
        /// </summary>
        public const int S61_Clicking_the_Gallery_View_button_shall_switch_the_Viewer_to_Gallery_View = 61;
        public const int S62_Clicking_the_Volume_View_button_switches_the_Viewer_to_Volume_View = 62;
        public const int S63_Volume_View_shall_render_Zstack_images_as_3D_volume_images = 63;
        public const int S64_The_volume_rendered_image_shall_look_something_like_the_following = 64;
        public const int S65_Clicking_the_Gallery_View_button_shall_switch_the_Viewer_to_Gallery_View = 65;
        public const int S66_Clicking_the_Pointer_Tool_shall_enable_the_pointer_tool_and_turn_off_any_other_tool_that_was_active__The_pointer_tool_shall_allow_selection_of_FOVs_and_objects = 66;
        public const int S67_Clicking_Toggle_Objects_shall_toggle_on_or_off_the_visibility_of_object_bounding_boxes_and_tracks = 67;
        public const int S68_Clicking_Toggle_Selected_Objects_shall_toggle_on_or_off_visibility_of_selected_object_bounding_boxes_and_tracks = 68;
        public const int S69_Clicking_Track_Display_Options_shall_open_the_track_display_options_dialog = 69;
        public const int S70_The_dialog_shall_provide_various_options_for_changing_how_tracks_are_displayed = 70;
        public const int S71_The_dialog_shall_look_similar_to_the_following = 71;
        public const int S72_The_toolbars_shall_contain_other_tools_and_items_loaded_from_specific_modules = 72;
        public const int S73_The_LUTs_panel_shall_contain_the_LUTs_lookup_tables_for_the_selected_FOV = 73;
        public const int S74_It_shall_display_one_LUT_for_each_channel_of_the_FOV = 74;
        public const int S75_Each_LUT_shall_display_a_histogram_of_the_channels_intensity_values_colored_with_the_channels_color = 75;
        public const int S76_Each_LUT_shall_provide_the_ability_to_modify_the_intensity_mapping_for_its_channel = 76;
        /// <summary>
        /// Entries 81 to 109 each describe one chart type. Most chart types follow the same pattern
        /// of contents, data and a figure reference, so a chart usually maps to a block of three or
        /// four consecutive numbers.
        /// </summary>
        public const int S77_An_LUT_shall_look_similar_to_Chart_Figure_1__LUT = 77;
        public const int S78_The_charts_panel_shall_contain_a_variety_of_charts_for_graphically_displaying_data = 78;
        public const int S79_At_the_top_of_the_charts_panel_shall_be_a_row_of_buttons_for_the_different_types_of_chart_and_another_row_of_buttons_for_the_chart_tools = 79;
        public const int S80_Clicking_on_a_chart_button_shall_display_that_chart = 80;
        public const int S81_The_histogram_shall_display_timeindependent_data_for_the_current_frame = 81;
        public const int S82_It_shall_display_data_grouped_into_bins_with_the_count_of_data_points_in_each_bin_displayed_as_the_value_of_the_bar_for_that_bin = 82;
        public const int S83_The_histogram_shall_look_similar_to_Chart_Figure_2__Histogram = 83;
        public const int S84_The_dot_plot_shall_display_timeindependent_data_for_the_current_frame = 84;
        public const int S85_Each_data_point_shall_be_plotted_on_the_chart_as_a_dot = 85;
        public const int S86_The_dot_plot_shall_look_similar_to_Chart_Figure_3__Dot_Plot = 86;
        public const int S87_The_trace_plot_shall_display_data_that_varies_over_time = 87;
        public const int S88_Each_selected_track_or_field_measurement_shall_be_displayed_as_a_line_with_a_value_that_changes_over_time = 88;
        public const int S89_The_trace_plot_shall_look_similar_to_Chart_Figure_4__Trace_Plot = 89;
        public const int S90_The_trace_plots_panel_shall_display_a_list_of_trace_plots_one_for_each_selected_FOV = 90;
        public const int S91_The_trace_plots_panel_shall_look_similar_to_Chart_Figure_5__Trace_Plots = 91;
        public const int S92_The_directional_plot_shall_display_track_movement_data_that_varies_over_time = 92;
        public const int S93_The_movement_of_the_tracked_object_shall_be_plotted_with_its_position_on_the_first_frame_at_the_origin = 93;
        public const int S94_The_trace_plot_shall_look_similar_to_Chart_Figure_6__Directional_Plot = 94;
        public const int S95_The_lineage_plot_shall_display_track_lineage_relationships = 95;
        public const int S96_The_plot_shall_display_track_lineages_as_lines_with_branches_where_tracks_split = 96;
        public const int S97_The_plot_shall_also_allow_the_user_to_display_the_value_of_a_measurement_over_time_by_mapping_the_chart_color_to_the_measurement_value = 97;
        public const int S98_The_lineage_plot_shall_look_similar_to_Chart_Figure_7__Lineage_Plot = 98;
        public const int S99_The_flow_plot_shall_display_measurement_data_over_time = 99;
        public const int S100_The_plot_shall_display_track_lineages_as_lines_with_branches_where_tracks_split_or_merge = 100;
        public const int S101_The_plot_shall_allow_the_user_to_display_the_value_of_a_measurement_over_time_by_mapping_the_chart_line_thickness_to_the_measurement_value = 101;
        public const int S102_The_plot_shall_also_allow_the_user_to_display_the_value_of_a_measurement_over_time_by_mapping_the_chart_color_to_the_measurement_value = 102;
        public const int S103_The_flow_plot_shall_look_similar_to_Chart_Figure_8__Flow_Plot = 103;
        public const int S104_The_kymograph_shall_display_pixel_intensity_information_over_time = 104;
        public const int S105_The_kymograph_shall_be_an_image_composed_of_pixels_from_a_channel_in_the_FOV_taken_at_different_time_frames = 105;
        public const int S106_The_kymograph_shall_look_similar_to_Chart_Figure_9__Kymograph = 106;
        public const int S107_The_object_histogram_shall_display_timeindependent_data_for_the_current_frame = 107;
        public const int S108_It_shall_display_pixel_intensity_information_for_the_selected_objects_in_the_FOV = 108;
        public const int S109_The_object_histogram_shall_look_similar_to_Chart_Figure_10__Object_Histogram = 109;
        public const int S110_The_numerical_measurement_display_area_shall_be_a_panel_with_tabs_across_the_top = 110;
        public const int S111_When_the_user_clicks_a_tab_the_panel_shall_display_a_corresponding_control = 111;
        public const int S112_The_panel_shall_contain_a_tab_for_displaying_measurement_data_in_numerical_format_in_a_spreadsheet = 112;
        public const int S113_The_control_shall_also_contain_tabs_for_various_other_controls_used_by_tools = 113;
        public const int S114_The_spreadsheet_shall_display_measurement_information_in_a_grid = 114;
        public const int S115_At_the_bottom_of_the_spreadsheet_shall_be_tabs_for_different_types_of_measurement_data = 115;
        public const int S116_The_first_tab_shall_display_summary_data_for_the_FOV = 116;
        public const int S117_If_object_data_is_present_another_tab_shall_display_object_data = 117;
        public const int S118_If_tracks_are_present_another_tab_shall_display_track_data = 118;
        public const int S119_The_spreadsheet_shall_look_similar_to_the_following = 119;
        public const int S120_At_the_bottom_of_the_RFRame_shall_be_a_status_bar_for_displaying_FOV_status_and_metadata_information = 120;
        public const int S121_The_bar_shall_display_information_for_the_currently_viewed_and_selected_FOV_in_the_RFrame = 121;
        public const int S122_The_main_menu_shall_provide_access_to_common_functions_as_well_as_module_specific_functions_and_tools = 122;
        public const int S123_It_shall_contain_a_File_menu_an_Edit_menu_a_Tools_menu_a_Window_menu_and_a_Help_menu__It_may_also_contain_modulespecific_menus = 123;
        public const int S124_The_Open_function_shall_allow_the_user_to_load_FOVs_and_procedures_from_the_hard_disk_or_other_source = 124;
        /// <summary>
        /// This wording appears again at 166 and 183 with different values. Each constant
        /// identifies its own requirement in a separate menu context, even though the text after
        /// the number is identical.
        /// </summary>
        public const int S125_The_Open_function_shall_use_a_standard_Windows_browser_dialog_for_navigation_and_file_searching = 125;
        public const int S126_The_Open_function_shall_allow_the_user_to_open_images_in_multiple_standard_formats = 126;
        public const int S127_The_Reload_function_shall_unload_the_active_FOV_and_then_reload_it_from_the_disk = 127;
        public const int S128_The_Save_function_shall_allow_the_user_to_save_FOVs_and_procedures_onto_the_hard_disk = 128;
        public const int S129_The_Save_function_shall_use_a_standard_Windows_browser_dialog_for_navigation_and_file_naming = 129;
        public const int S130_The_Save_function_shall_allow_the_user_to_save_images_in_multiple_standard_formats = 130;
        public const int S131_The_Print_function_shall_open_the_Print_dialog = 131;
        public const int S132_The_dialog_will_have_various_options_for_arranging_the_image_to_be_printed = 132;
        public const int S133_It_will_allow_the_user_to_print_the_image_or_cancel_the_dialog = 133;
        public const int S134_The_Print_dialog_will_look_similar_to_the_following = 134;
        public const int S135_The_Import_function_shall_open_the_Import_dialog = 135;
        public const int S136_The_dialog_shall_allow_multiple_images_to_be_loaded_at_once_in_a_variety_of_different_ways_as_multiple_FOVs_as_a_T_movie_as_a_Z_movie_or_as_a_3D_TZ_movie = 136;
        public const int S137_The_dialog_shall_also_allow_various_options_related_to_loading_the_images = 137;
        public const int S138_The_dialog_shall_look_similar_to_the_following = 138;
        public const int S139_The_Export_menu_shall_provide_options_for_exporting_the_active_FOV_or_its_measurements = 139;
        public const int S140_It_shall_look_similar_to_the_following = 140;
        public const int S141_The_Options_function_shall_open_the_CLQuant_Options_dialog = 141;
        public const int S142_The_dialog_shall_provide_many_options_for_adjusting_various_settings_in_CLQuant = 142;
        public const int S143_The_dialog_shall_look_similar_to_the_following = 143;
        public const int S144_The_Open_Recent_menu_shall_provide_quick_access_to_recently_opened_files_for_quick_loading = 144;
        public const int S145_The_file_menu_shall_provide_additional_items_for_saving_the_displayed_image_in_different_ways_and_for_saving_various_measurements_to_different_file_formats = 145;
        /// <summary>
        /// Entries 146 to 151 describe undo, redo and action history as separate numbered rules.
        /// For example, a single undo feature touches at least 146 and 147.
        /// </summary>
        public const int S146_The_Undo_command_shall_reverse_the_last_action_performed_within_the_software_provided_that_the_action_supports_the_Undo_command = 146;
        public const int S147_Successive_uses_of_Undo_shall_reverse_the_nextrecent_commands_and_so_on_back_through_the_action_history = 147;
        public const int S148_The_Redo_command_shall_reperform_the_last_action_that_was_reversed_with_the_Undo_command = 148;
        public const int S149_Successive_uses_of_Redo_shall_reperform_the_nextrecently_undone_commands_and_so_on_forward_through_the_action_history = 149;
        public const int S150_The_View_Action_History_command_shall_display_a_list_of_actions_that_have_been_performed_in_the_software_since_it_started = 150;
        public const int S151_The_list_shall_look_similar_to_the_following = 151;
        public const int S152_The_Window_menu_shall_provide_various_functions_for_laying_out_the_RFrames_within_the_image_display_area = 152;
        public const int S153_HelpContents_function_shall_open_CLQuants_help_window = 153;
        public const int S154_The_help_window_shall_provide_extensive_instructions_on_the_usage_of_CLQuant = 154;
        public const int S155_The_window_shall_use_Microsofts_buildin_help_dialog = 155;
        public const int S156_The_About_CLQuant_function_shall_display_the_CLQuant_splash_screen = 156;
        public const int S157_The_status_bar_shall_be_displayed_at_the_bottom_of_the_main_application_window = 157;
        public const int S158_It_shall_display_various_pieces_of_information_related_to_loaded_FOVs_currently_executing_procedures_and_other_items_related_to_the_application_state = 158;
        public const int S159_The_Data_Explorer_FOVs_tab_shall_contain_a_tree_view_with_two_collapsible_root_folders_one_for_FOV_lists_and_another_for_FOVs = 159;
        /// <summary>
        /// The value goes from 162 straight to 164, so there is no field for 163 and looping from
        /// 159 to 190 would hit a number with no matching constant.
        /// </summary>
        public const int S160_The_FOVs_folder_shall_list_all_of_the_FOVs_currently_loaded_in_the_application_that_are_not_part_of_an_FOV_list = 160;
        public const int S161_The_FOV_Lists_folder_shall_list_all_of_the_FOV_lists_which_are_currently_loaded_in_the_application = 161;
        public const int S162_Each_FOV_list_shall_list_all_of_the_FOVs_that_are_included_in_the_list = 162;
        public const int S164_Clicking_Rename_shall_allow_the_user_to_change_the_FOV_name = 164;
        public const int S165_Clicking_Save_shall_allow_the_user_to_save_the_FOV = 165;
        public const int S166_The_Save_function_shall_use_a_standard_Windows_browser_dialog_for_navigation_and_file_naming = 166;
        public const int S167_The_Save_function_shall_allow_the_user_to_save_images_in_multiple_standard_formats = 167;
        /// <summary>
        /// This entry qualifies the action named in 170 and has no meaning on its own. Referencing
        /// 170 without 171 leaves out the rule about unsaved changes.
        /// </summary>
        public const int S168_Clicking_Display_shall_display_the_FOV_in_an_RFrame_if_it_is_not_already_displayed = 168;
        public const int S169_Clicking_Hide_shall_close_the_FOVs_RFrame_if_it_is_open = 169;
        public const int S170_Clicking_Reload_shall_unload_the_FOV_and_then_load_the_FOV_from_hard_disk_again = 170;
        public const int S171_This_action_shall_remove_unsaved_changes = 171;
        public const int S172_Clicking_Remove_shall_unload_the_FOV_and_remove_it_from_CLQuant = 172;
        public const int S173_This_action_shall_close_the_FOVs_RFrame_if_it_is_open = 173;
        public const int S174_Clicking_Properties_shall_display_the_Action_History_for_the_FOV = 174;
        /// <summary>
        /// The numbers from 175 on cover the procedures tab. Like the FOV entries above, some
        /// actions appear in both tabs under different numbers, such as Rename at 164 and 181.
        /// </summary>
        public const int S175_The_Procedures_tab_shall_contain_a_tree_view_with_multiple_collapsible_root_folders = 175;
        public const int S176_It_shall_contain_one_folder_for_each_procedure_type_one_folder_for_procedure_lists_and_one_folder_for_promoted_recipes = 176;
        public const int S177_Procedures_and_recipes_shall_be_displayed_under_the_folder_for_their_type = 177;
        public const int S178_Clicking_New_shall_create_a_new_procedure_of_the_selected_type__This_may_launch_a_modulespecific_settings_window_or_other_dialog_depending_on_the_procedure_type = 178;
        public const int S179_Clicking_Remove_All_shall_unload_and_remove_all_procedures_in_the_selected_folder_from_CLQuant = 179;
        public const int S180_Clicking_Select_All_shall_select_all_procedures_in_the_selected_folder = 180;
        public const int S181_Clicking_Rename_shall_allow_the_user_to_rename_the_procedure = 181;
        public const int S182_Clicking_Save_shall_allow_the_user_to_save_the_procedure_to_the_hard_disk = 182;
        public const int S183_The_Save_function_shall_use_a_standard_Windows_browser_dialog_for_navigation_and_file_naming = 183;
        /// <summary>
        /// This is the highest value defined, so any code that sizes a table from these numbers
        /// needs room for 187 plus one entries when indexing by value.
        /// </summary>
        public const int S184_Clicking_Reload_shall_unload_the_procedure_from_CLQuant_and_then_load_it_from_the_hard_disk_again = 184;
        public const int S185_Clicking_Remove_shall_unload_and_remove_the_procedure_from_CLQuant = 185;
        public const int S186_Clicking_Properties_shall_display_a_properties_window_that_shows_various_procedure_properties = 186;
        public const int S187_Other_modulespecific_actions_may_be_present_depending_on_the_type_of_procedure = 187;
    }
}
