namespace DravoNia.Modeling.Documentation
{

	/// <summary>
	/// Contains numbering constants for documentation spec items.
	/// </summary>
	public class DecisionSpecConstants
	{
		/// <summary>
		/// The user creates a new Decision procedure via one of the following methods:
		/// 1. Selecting New from the context menu of the Decision Procedures folder in the Data Explorer 
		/// 2. Launching the Decision Procedure Wizard from the Wizard Launch Pad, as shown below:[IntelliSerialize:0]
		/// </summary>
		public const int S2648_The_user_creates_a_new_Decision_procedure_via_one_of_the_following_methods1_Selecting_New_from_the_context_menu_of_the_Decision_Procedures_folder_in_the_Data_Explorer2_Launching_the_Decision_Procedure_Wizard_from_the_Wizard_Launch_Pad_as_shown_below = 2648;

		/// <summary>
		/// The Decision Procedure Wizard will be launched automatically when a new Decision Procedure is created.
		/// </summary>
		public const int S2649_The_Decision_Procedure_Wizard_will_be_launched_automatically_when_a_new_Decision_Procedure_is_created = 2649;

		/// <summary>
		/// The Decision Procedure Wizard allows the user to teach or update a Decision Procedure through the following steps:
		/// 1. Select training images
		/// 2. Create classification labels
		/// 3. Teach by labeling
		/// 4. Review results
		/// 5. Set advanced options
		/// </summary>
		public const int S2650_The_Decision_Procedure_Wizard_allows_the_user_to_teach_or_update_a_Decision_Procedure_through_the_following_steps_1_Select_training_images2_Create_classification_labels3_Teach_by_labeling4_Review_results5_Set_advanced_options = 2650;

		/// <summary>
		/// The Select training images GUI is similar to the following:[Image:1]
		/// </summary>
		public const int S2651_The_Select_training_images_GUI_is_similar_to_the_following = 2651;

		/// <summary>
		/// The Create classification labels GUI is similar to the following:[Image:2]
		/// </summary>
		public const int S2652_The_Create_classification_labels_GUI_is_similar_to_the_following = 2652;

		/// <summary>
		/// The Teach by labeling GUI is similar to the following:[Image:3]
		/// </summary>
		public const int S2653_The_Teach_by_labeling_GUI_is_similar_to_the_following = 2653;

		/// <summary>
		/// The Review results GUI is similar to the following:[Image:4]
		/// </summary>
		public const int S2654_The_Review_results_GUI_is_similar_to_the_following = 2654;

		/// <summary>
		/// The Set advanced options GUI is similar to the following:[Image:5]
		/// </summary>
		public const int S2655_The_Set_advanced_options_GUI_is_similar_to_the_following = 2655;

		/// <summary>
		/// The user saves a Decision procedure by one of the following methods: 
		/// 1. Setting the procedure as the selected object and selecting Save from the File menu 
		/// 2. Selecting Save from the context menu of the Decision Proced folder in the Data Explorer
		/// </summary>
		public const int S2656_The_user_saves_a_Decision_procedure_by_one_of_the_following_methods1_Setting_the_procedure_as_the_selected_object_and_selecting_Save_from_the_File_menu2_Selecting_Save_from_the_context_menu_of_the_Decision_Proced_folder_in_the_Data_Explorer = 2656;

		/// <summary>
		/// The user loads a Decision procedure by one of the following methods: 
		/// 1. Selecting Open from the File menu and specifying the file to load from 
		/// 2. Dropping the file into CLQuant from Windows Explorer
		/// </summary>
		public const int S2657_The_user_loads_a_Decision_procedure_by_one_of_the_following_methods1_Selecting_Open_from_the_File_menu_and_specifying_the_file_to_load_from2_Dropping_the_file_into_CLQuant_from_Windows_Explorer = 2657;

		/// <summary>
		/// The user applies a Decision procedure either directly or via a recipe containing it by selecting the images to be applied, setting the procedure as the selected object and then selecting Apply from the Measure control panel.
		/// </summary>
		public const int S2658_The_user_applies_a_Decision_procedure_either_directly_or_via_a_recipe_containing_it_by_selecting_the_images_to_be_applied_setting_the_procedure_as_the_selected_object_and_then_selecting_Apply_from_the_Measure_control_panel = 2658;

	}
}
