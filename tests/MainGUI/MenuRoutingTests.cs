using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>How the main window's bar items are enabled and to which module a click goes.</summary>
	public class MenuRoutingTests
	{
		/// <summary>
		/// i items are global: the menu update asks every module's Enable method (none declares one, so Edit > Undo
		/// and the Analysis tool bar stay enabled), and a click raises GlobalItemClicked, where 022 serves the
		/// object tree's WizardConvert#Handle:i.
		/// </summary>
		[Fact]
		public void IItemsAreGlobal()
		{
			MainForm form = MainWindow.Get();
			ToolBarAndMenuManager bars = ToolBarAndMenuManager.Instance;
			BaseItem undo = form.Bars["MenuBar"].Items["EditMenu"].SubItems["EditUndo#Enable:i#Handle:e{CoreModule}"];
			Assert.True(bars.GetEnablePart(undo)[0].IsGlobalItem);
			Assert.True(bars.GetEnablePart(form.Bars["AnalysisToolBar"].Items[0])[0].IsGlobalItem);
			string clicked = null;
			System.EventHandler handler = (s, e) => clicked = bars.GetItemBaseName((BaseItem)s);
			bars.GlobalItemClicked += handler;
			try { bars.Click(new ButtonItem("WizardConvert#Handle:i", "Convert Recipe")); }
			finally { bars.GlobalItemClicked -= handler; }
			Assert.Equal("WizardConvert", clicked);
		}

		/// <summary>
		/// The object tree's context menu items, the measurement table's "Export all" item (FilePrintToExcel) and the
		/// procedure windows' learn mode (ToggleLearnMode) are routed to CoreModule's On&lt;Item&gt; handlers; the decision
		/// tree's context menu (014) to CyriRex's, whose On handlers edit MiningRecipeFrame's tree, and it holds the two
		/// items the frame hooks by their full names outside any try.
		/// </summary>
		[Fact]
		public void ObjectTreeExportAllAndDecisionTreeItemsAreHandledByTheirModules()
		{
			MainForm form = MainWindow.Get();
			var items = new System.Collections.Generic.List<System.Tuple<BaseItem, string>>();
			foreach (string menu in new[] { "DataNodeContextMenu", "DataGroupContextMenu" })
				foreach (BaseItem item in form.ContextMenus[menu].SubItems)
					items.Add(System.Tuple.Create(item, "CoreModule"));
			items.Add(System.Tuple.Create(form.Bars["MenuBar"].Items["FileMenu"].SubItems["FilePrintToExcel#Enable:a#Handle:e{CoreModule}"], "CoreModule"));
			items.Add(System.Tuple.Create(form.Bars["RecipeToolBar"].Items[0], "CoreModule"));
			Assert.Equal(8, items.Count);

			var cyriRex = new SVCell.CyriRex.DesignForm();
			cyriRex.BarManager.LoadDefinition(BarTests.ModuleBarFile("CyriRex"));
			BaseItem tree = cyriRex.BarManager.ContextMenus["RTreeContextMenu"];
			Assert.NotNull(tree.SubItems["DisplayContingencyTable#Enable:i#Handle:e{CyriRex}"]);
			Assert.NotNull(tree.SubItems["DisplayNodeSamples#Enable:i#Handle:e{CyriRex}"]);
			foreach (BaseItem item in tree.SubItems)
				items.Add(System.Tuple.Create(item, "CyriRex"));
			foreach (var item in items)
				Assert.Equal(new[] { item.Item2 }, ToolBarAndMenuManager.Instance.GetHandlePart(item.Item1)[0].DataTypes);
		}
	}
}
