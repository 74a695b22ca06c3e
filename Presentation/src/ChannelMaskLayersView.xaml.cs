using Microsoft.Practices.Prism.Events;
using ValbeVio.Presentation.Events;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.Views.TaskViews;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.Presentation
{
    ///<summary>
    /// <para> 
    /// The Channel Mask Manager’s function is to provide a concise and cohesive view for managing the current Recognition Frame’s channels & masks.  
    /// In a user context, the CMM (Channel Mask Manager) seamlessly displays the settings of the current
    /// Recognition frame.  </para> 
    /// 
    /// <para> [[File:3dchan_options.PNG|500px|border|3D mask Options]] </para>
    /// 
    /// <para> The user can expand the channel with the triangle icon to see the masks below it, or collapse it to hide the masks.
    /// This panel is auto-populated based on the selection.
    /// </para> 
    /// 
    /// <para> ==Mask Settings== 
    /// The user can make changes to the mask that reflects the display in the RFrame. 
    /// </para>
    /// <para> 
    /// \* Mask show/hidden 
    /// \* Name 
    /// \* Color 
    /// \* Color By Label 
    /// \* Transparency 
    /// </para>
    /// <para> 
    /// [[File:CMM_MaskInfo.png|border|Mask Info for Channel Mask Manager]] 
    /// </para>
    /// <para> ==Channel Settings== 
    /// The user can make changes to the channels in the CMM. 
    /// </para>
    /// <para> 
    /// \* Name 
    /// \* RGB contribution Color 
    /// \* RGB channel inclusion 
    /// \* Expand/Collapse the mask display rows 
    /// \** The rows below (which contain Masks) will be shown when the arrow points down, hidden when it points to the right 
    /// </para>
    /// <para> 
    /// [[File:CMM_ChannelInfo.png|border|Channel Info for Channel Mask Manager]] 
    /// </para>
    /// <para> == Color Picking==
    /// Clicking on the dropdown color for channels or masks will bring up the color picker.  Clicking on ‘Advanced’ will allow the user to select the specific RGB values of the color. Clicking on a color will pick and change that channel or mask’s color. 
    /// </para>
    /// <para> 
    /// [[File:CMM_ColorPicker.png|border|ColorPicker for Channel Mask Manager]] 
    /// </para>
    /// <para> == Synchronization== 
    /// The CMM should reflect the current RFrame.  It serves as a model that the CMM can modify & receive change updates from. 
    /// The selected RFrame can occur from the following: 
    /// </para>
    /// <para> 
    /// \* Opening a new RFrame 
    /// \* Open existing RFrame 
    /// \* Click on a different RFrame 
    /// \* Selection from within an FOV List 
    /// </para>
    /// <para> 
    /// ''Mask Changes that should be synced'' 
    /// 
    /// {\| class="wikitable" 
    /// !Setting !Inside Recognitionframe ! Inside Channel Mask Manager 
    /// {\| 
    /// !Mask Name | Text on the mask tab \t\t\t\t\t\t\t\t[[File:maskRenameRF.png|250px|border|Channel Info for Channel Mask Manager RF]] | Text on the mask row \t\t\t\t\t\t\t\t[[File:maskRenameCMM.png|250px|border|Channel Info for Channel Mask Manager CMM]] 
    /// {\| 
    /// !Mask Color | Color in the mask tab context menu color picker	[[File:maskColorRF.png|250px|border|Channel Info for Channel Mask Manager RF]] | Color on the mask row \t\t\t\t\t\t\t\t[[File:maskColorCMM.png|250px|border|Channel Info for Channel Mask Manager CMM]] 
    /// {\| 
    /// !Color by Label | Checkbox in context menu \t\t\t\t\t\t\t[[File:maskColorByLabelRF.png|250px|border|Color by Label RF]] | Color by label Icon \t\t\t\t\t\t\t\t[[File:maskColorByLabelCMM.png|250px|border|Color by Label CMM]] 
    /// {\| 
    /// !Mask Visibility | Clicking the top tabs/Sub menu of Overlays		[[File:maskTurnOnRF.png|250px|border|Mask Visibility RF]] | Eye toggled on/off \t\t\t\t\t\t\t\t[[File:maskTurnOnCMM.png|250px|border|Mask Visibility CMM]] 
    /// {\| 
    /// !Transparency | Clicking the top tabs/Sub menu of Overlays		[[File:maskTransparencyRF.png|250px|border|Transparency RF]] | Eye toggled on/off \t\t\t\t\t\t\t\t[[File:maskTransparencyCMM.png|250px|border|Transparency CMM]] 
    /// {\| 
    /// |} 
    /// 
    /// 
    /// 
    /// ''Channel Changes that should be synced'' 
    /// 
    /// {\| class="wikitable" 
    /// !Setting !Inside Recognitionframe ! Inside Channel Mask Manager 
    /// {\| 
    /// !Channel Name | Text on the channel tab 			[[File:channelRenameRF.png|250px|border|Channel Name RF]] | Text on the channel row				[[File:channelRenameCMM.png|250px|border|Channel Name CMM]] 
    /// {\| 
    /// !Channel Color | Color in the Channel tab context menu color picker[[File:channelColorRF.png|250px|border|Channel Color RF]] | Color on the mask row \t\t\t\t\t\t\t\t[[File:channelColorCMM.png|250px|border|Channel Color CMM]] 
    /// {\| 
    /// !RGB Inclusion | Include/Exclude RGB in channel tab context menu	[[File:channelRGBInclusionRF.png|250px|border|RGB Inclusion RF]] | RGB Button in channel row				[[File:channelRGBInclusionCMM.png|250px|border|RGBInclusion CMM]] 
    /// {\| 
    /// |} 
    /// 
    /// 
    /// 
    /// </para>
    /// </summary>
    ///
    [Documentation("Channel Mask Manager", Category = "Tools",
        Summary = @"The Channel Mask Manager’s function is to provide a concise and cohesive view for managing the current Recognition Frame’s channels & masks.   In a user context, the CMM (Channel Mask Manager) seamlessly displays the settings of the current Recognition frame.  

[[File:3dchan_options.PNG|500px|border|3D mask Options]]

The user can expand the channel with the triangle icon to see the masks below it, or collapse it to hide the masks.  This panel is auto-populated based on the selection.
	
== Mask Settings ==
The user can make changes to the mask that reflects the display in the RFrame.

*	Mask show/hidden
*	Name
*	Color
*	Color By Label
*	Transparency

[[File:CMM_MaskInfo.png|border|Mask Info for Channel Mask Manager]]

== Channel Settings ==
The user can make changes to the channels in the CMM.

*	Name
*	RGB contribution Color
*	RGB channel inclusion
*	Expand/Collapse the mask display rows
**	The rows below (which contain Masks) will be shown when the arrow points down, hidden when it points to the right

[[File:CMM_ChannelInfo.png|border|Channel Info for Channel Mask Manager]]

== Color Picking ==

Clicking on the dropdown color for channels or masks will bring up the color picker.  Clicking on ‘Advanced’ will allow the user to select the specific RGB values of the color. Clicking on a color will pick and change that channel or mask’s color.

[[File:CMM_ColorPicker.png|border|ColorPicker for Channel Mask Manager]]

== Synchronization ==

The CMM should reflect the current RFrame.  It serves as a model that the CMM can modify & receive change updates from.
The selected RFrame can occur from the following:

*	Opening a new RFrame 
*	Open existing RFrame 
*	Click on a different RFrame 
*	Selection from within an FOV List 


{| class=""wikitable""
|+ align=""top"" |''Mask Changes that should be synced''
|-
! scope=""col""| Setting
! scope=""col""| Inside Recognitionframe
! scope=""col""| Inside Channel Mask Manager
|-
! scope=""row""| Mask Name
| Text on the mask tab								[[File:maskRenameRF.png|250px|border|Channel Info for Channel Mask Manager RF]]
| Text on the mask row								[[File:maskRenameCMM.png|250px|border|Channel Info for Channel Mask Manager CMM]]
|-			  
! scope=""row""| Mask Color
| Color in the mask tab context menu color picker	[[File:maskColorRF.png|250px|border|Channel Info for Channel Mask Manager RF]]
| Color on the mask row								[[File:maskColorCMM.png|250px|border|Channel Info for Channel Mask Manager CMM]]
|-
! scope=""row""| Color by Label
| Checkbox in context menu							[[File:maskColorByLabelRF.png|250px|border|Color by Label RF]]
| Color by label Icon								[[File:maskColorByLabelCMM.png|250px|border|Color by Label CMM]]
|-	
! scope=""row""| Mask Visibility
| Clicking the top tabs/Sub menu of Overlays		[[File:maskTurnOnRF.png|250px|border|Mask Visibility RF]]
| Eye toggled on/off								[[File:maskTurnOnCMM.png|250px|border|Mask Visibility CMM]]
|-		
! scope=""row""| Transparency
| Clicking the top tabs/Sub menu of Overlays		[[File:maskTransparencyRF.png|250px|border|Transparency RF]]
| Eye toggled on/off								[[File:maskTransparencyCMM.png|250px|border|Transparency CMM]]
|-		
|}


{| class=""wikitable""
|+ align=""top"" |''Channel Changes that should be synced''
|-
! scope=""col""| Setting
! scope=""col""| Inside Recognitionframe
! scope=""col""| Inside Channel Mask Manager
|-
! scope=""row""| Channel Name
| Text on the channel tab 							[[File:channelRenameRF.png|250px|border|Channel Name RF]]
| Text on the channel row							[[File:channelRenameCMM.png|250px|border|Channel Name CMM]]
|-			  
! scope=""row""| Channel Color
| Color in the Channel tab context menu color picker[[File:channelColorRF.png|250px|border|Channel Color RF]]
| Color on the mask row								[[File:channelColorCMM.png|250px|border|Channel Color CMM]]
|-
! scope=""row""| RGB Inclusion
| Include/Exclude RGB in channel tab context menu	[[File:channelRGBInclusionRF.png|250px|border|RGB Inclusion RF]]
| RGB Button in channel row							[[File:channelRGBInclusionCMM.png|250px|border|RGBInclusion CMM]]
|-		
|}


",Misc="")]
    [Spec(312)]
    [Spec(313)]
    [Spec(314)]
    [Spec(315)]
    [Spec(318)]
    [Spec(316)]
    [Spec(317)]
    public partial class ChannelMaskLayersView : UserControl
    {
        // Just another name for DataContext; setting either one changes both.
        public object ViewModel
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        public ChannelMaskLayersView()
        {
            this.InitializeComponent();
        }
    }
}
