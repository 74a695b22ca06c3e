using System;
using System.IO;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The main window's bars, read from DesignForm.barManager.xml beside MainGUI.dll.</summary>
	public class BarTests
	{
		/// <summary>A module's bar file where the program reads it: out/&lt;Module&gt;/, beside the module's DLL.</summary>
		internal static string ModuleBarFile(string module)
		{
			return Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "..", module, "DesignForm.barManager.xml");
		}

		[Fact]
		public void MainFormLoadsItsBarsFromTheDefinitionFile()
		{
			MainForm form = MainWindow.Get();

			Bar menu = form.Bars["MenuBar"];
			Assert.NotNull(form.MainMenuBar);
			BaseItem file = menu.Items["FileMenu"];
			BaseItem exit = file.SubItems["Exit#Enable:a#Handle:e{CoreModule}"];
			Assert.Equal("E&xit", exit.Text);
			Assert.NotNull(menu.Items["EditMenu"].SubItems["EditUndo#Enable:i#Handle:e{CoreModule}"]);
			Assert.NotNull(form.LeftStatusPanel);

		}

		/// <summary>
		/// The image window's bars, loaded as RecognitionFrame loads them (its definition name, beside MainGUI.dll;
		/// RecognitionFrame itself holds WPF fields, which Mono cannot load): DefinitionLoaded finds bars, so
		/// OnBarsLoaded runs, and the names it and the derived frames look up are there.
		/// </summary>
		[Fact]
		public void ImageWindowBarsLoadWithTheItemsTheFramesLookUp()
		{
			MainWindow.Get();
			ToolBarAndMenuManager tbamm = ToolBarAndMenuManager.Instance;
			DotNetBarManager manager = new DotNetBarManager { DefinitionName = "RecognitionFrame.barManager.xml" };
			bool barsLoaded = false;
			manager.DefinitionLoaded += (s, e) => barsLoaded = manager.Bars.Count > 0;
			manager.LoadDefinition(Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), manager.DefinitionName));

			Assert.True(barsLoaded);
			Bars bars = manager.Bars;
			Assert.IsType<ButtonItem>(bars["configToolBar"].Items[0]);
			Assert.NotNull(bars["configToolBar"].GetItem("configButton"));
			Assert.NotNull(bars["statusBar"]);
			Assert.NotNull(bars["MainMenu"].Items["ViewMenu"].SubItems["OverlayMenu"]);
			Assert.NotNull(bars["MainMenu"].Items["ViewMenu"].SubItems["ZoomMenu"]);
			foreach (string name in new[] { "leftStatusPanel", "middleStatusPanel", "fovTitleStatusPanel", "rightStatusPanel", "trackStatusPanel" })
				Assert.IsType<LabelItem>(tbamm.GetBarItem(bars, name));
			foreach (string name in new[] { "defaultPerPixel", "muPerPixel", "ToggleLUT", "ResetLUT", "ZoomFitToWindow", "ZoomBestFit", "ZoomActualPixels", "ViewOverlay" })
				Assert.IsType<ButtonItem>(tbamm.GetBarItem(bars, name));
			Assert.NotNull(tbamm.GetBarItem(bars["zoomToolBar"], "ZoomToSelected"));
			// getResolutionItem reads the unit from the text before "PerPixel" of every unit item.
			foreach (BaseItem unit in tbamm.GetBarItem(bars, "unitPerPixel").SubItems)
				Assert.Contains("PerPixel", unit.Name);
		}

		/// <summary>
		/// File > Import starts the import (SVInterface.HandleGlobalItemClicked), the track colourings are toggles
		/// of one group, Gate by Rules and the spatial-temporal channels are toggles, the recognition tool bar's
		/// FreehandRegion toggle reaches ToggleItemClicked checked (EventSoftMatching.HandleToggleItemClicked), and
		/// its PartitionLearningMode is a hidden item that SVRecognition's ToolbarItemsToInclude shows.
		/// </summary>
		[Fact]
		public void MainBarItemsStartImportAndToggle()
		{
			MainForm form = MainWindow.Get();
			ToolBarAndMenuManager tbamm = ToolBarAndMenuManager.Instance;
			BaseItem clicked = null;
			EventHandler handler = (s, e) => clicked = (BaseItem)s;
			tbamm.GlobalItemClicked += handler;
			tbamm.Click(tbamm.GetBarItem(form.Bars["MenuBar"], "FileImportFOVList"));
			tbamm.GlobalItemClicked -= handler;
			Assert.Equal("FileImportFOVList", tbamm.GetItemBaseName(clicked));

			Bar analysis = form.Bars["AnalysisToolBar"];
			ButtonItem byState = (ButtonItem)tbamm.GetBarItem(analysis, "ColorTrajByState");
			ButtonItem byLineage = (ButtonItem)tbamm.GetBarItem(analysis, "ColorTrajByLineage");
			ButtonItem gate = (ButtonItem)tbamm.GetBarItem(analysis, "GateByRules");
			ButtonItem std = (ButtonItem)tbamm.GetBarItem(form.Bars["MenuBar"], "GenSTDChannels");
			Assert.True(tbamm.IsToggleItem(byState) && tbamm.IsToggleItem(byLineage) && tbamm.IsToggleItem(gate) && tbamm.IsToggleItem(std));
			Assert.Equal(ePopupType.Container, std.PopupType);
			tbamm.SetItemCheckedState(byState, true, true);
			tbamm.SetItemCheckedState(byLineage, true, true);
			Assert.False(byState.Checked);
			tbamm.SetItemCheckedState(byLineage, false, true);

			var recognition = new ValbeVio.SVRecognition.DesignForm();
			recognition.BarManager.LoadDefinition(ModuleBarFile("SVRecognition"));
			ButtonItem freehand = (ButtonItem)tbamm.GetBarItem(recognition.Bars["RecognitionToolBar"], "FreehandRegion");
			ButtonItem toggled = null;
			EventHandler onToggle = (s, e) => toggled = (ButtonItem)s;
			tbamm.ToggleItemClicked += onToggle;
			tbamm.Click(freehand);
			tbamm.ToggleItemClicked -= onToggle;
			Assert.True(toggled == freehand && freehand.Checked);
			Assert.False(tbamm.GetBarItem(recognition.Bars["RecognitionToolBar"], "PartitionLearningMode").Visible);
		}

		/// <summary>
		/// The names 018 and 017 look up: MaskEditTool and ToggleTrackEditing on tool bars of the main window
		/// (GetToolBarItem; 018's bar is added there by SVModule.RegisterToolBars), ToggleOverlay on the
		/// ExaminationToolBar the frame copies in (LoadToolBars) and ViewOverlay in the frame's menu
		/// (GetActiveContainerItem).
		/// </summary>
		[Fact]
		public void ItemsTheTrackingAndRecognitionModulesLookUpAreDefined()
		{
			MainForm form = MainWindow.Get();
			ToolBarAndMenuManager tbamm = ToolBarAndMenuManager.Instance;
			Bar examination = form.Bars["ExaminationToolBar"];
			Assert.True(!examination.MenuBar && examination.LayoutType == eLayoutType.Toolbar);
			Assert.NotNull(tbamm.GetBarItem(examination, "MaskEditTool"));

			DotNetBarManager frame = new DotNetBarManager();
			frame.LoadDefinition(Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "RecognitionFrame.barManager.xml"));
			Bar copy = new Bar();
			frame.Bars.Add(copy);
			copy.Definition = examination.Definition;
			Assert.NotEmpty(tbamm.GetBarItem(frame.Bars, "ToggleOverlay").SubItems);
			Assert.True(tbamm.IsToggleItem(tbamm.GetBarItem(frame.Bars, "ViewOverlay")));

			var tracking = new ValbeVio.SVTracking.DesignForm();
			tracking.BarManager.LoadDefinition(ModuleBarFile("SVTracking"));
			Bar trackingBar = tracking.Bars["TrackingToolBar"];
			Assert.True(!trackingBar.MenuBar && trackingBar.LayoutType == eLayoutType.Toolbar);
			Assert.True(tbamm.IsToggleItem(tbamm.GetBarItem(trackingBar, "ToggleTrackEditing")));
		}
	}
}
