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
		/// The object tree's context menu items and the measurement table's "Export all" item
		/// (FilePrintToExcel) and the procedure windows' learn mode (ToggleLearnMode) are routed to CoreModule's On&lt;Item&gt; handlers (CoreModule, a module class,
		/// cannot load under Mono; the handlers were followed by reading).
		/// </summary>
		[Fact]
		public void ObjectTreeAndExportAllItemsAreHandledByCoreModule()
		{
			MainForm form = MainWindow.Get();
			var items = new System.Collections.Generic.List<BaseItem>();
			foreach (string menu in new[] { "DataNodeContextMenu", "DataGroupContextMenu" })
				foreach (BaseItem item in form.ContextMenus[menu].SubItems)
					items.Add(item);
			items.Add(form.Bars["MenuBar"].Items["FileMenu"].SubItems["FilePrintToExcel#Enable:a#Handle:e{CoreModule}"]);
			items.Add(form.Bars["RecipeToolBar"].Items[0]);
			Assert.Equal(8, items.Count);
			foreach (BaseItem item in items)
				Assert.Equal("CoreModule", ToolBarAndMenuManager.Instance.GetHandlePart(item)[0].DataTypes[0]);
		}
	}
}
