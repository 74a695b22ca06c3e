/*
 * Handles application shutdown. Closing the main window may be vetoed or turned into hiding it. On
 * application exit the modules are closed and the open recipe files and explorer width are saved
 * to settings. After that the object manager is disposed and the temporary folder removed.
 * extractRecipeURIs supplies the recipe paths and picks its source by product configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ValbeVio.MainGUI.Controls.RecipeManager;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.ViewModels;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;

namespace ValbeVio.MainGUI
{
	public class ExitManager
	{
		private static LogMessenger Msg = new LogMessenger("ExitManager");

		/// <summary>
		/// The closing handler is attached only if the main form already exists at construction.
		/// The exit handler is always attached.
		/// </summary>
		public ExitManager()
		{
			if (MainForm.Instance != null)
			{
				MainForm.Instance.AppForm.Closing += HandleMainFormClosing;
			}
			Application.ApplicationExit += HandleApplicationExit;
		}

		private void HandleMainFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// In the CellQuant configuration closing is cancelled and the form is hidden, so
			// closing the window does not end the application. Otherwise the user may be asked to
			// confirm.
			if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
			{
				e.Cancel = true;
				MainForm.Instance.Hide();
			}
			else if (Settings.ConfirmExit && MessageBox.Show($"Exit {GlobalInfo.ProductName}?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
			{
				e.Cancel = true;
			}
		}

		private void HandleApplicationExit(object sender, EventArgs e)
		{
			// Each shutdown step has its own try block, so a failure is logged and the later steps
			// still run. The result of CloseModules is not checked.
			try
			{
				ModuleManager.Instance.CloseModules();
			}
			catch (Exception ex)
			{
				Msg.DebugWithData("Unable to shutdown all modules.", ex);
			}
			try
			{
				HashSet<string> hashSet = extractRecipeURIs();
				Msg.NoteWithData("Saving these recipes for reload:", hashSet);
				Settings.LastLoadedRecipes = hashSet.ToArray();
				Hashtable customSettings = Settings.CustomSettings;
				// This value goes into the settings hashtable before UpdateStore so that it is
				// included in what is stored.
				customSettings["DataExplorerWidth"] = MainForm.Instance.SVCellObjectExplorer.Width;
				ConfigurationManager.Instance.UpdateStore();
			}
			catch (Exception ex2)
			{
				Msg.DebugWithData("Unable to persist settings.", ex2);
			}
			try
			{
				ObjectManager.Instance.Dispose();
			}
			catch (Exception ex3)
			{
				Msg.DebugWithData("Unable to shutdown object manager.", ex3);
			}
			try
			{
				// Any failure deleting the temporary folder is ignored.
				if (Directory.Exists(GlobalInfo.TmpPath))
				{
					Directory.Delete(GlobalInfo.TmpPath);
				}
			}
			catch
			{
			}
		}

		private static HashSet<string> extractRecipeURIs()
		{
			HashSet<string> hashSet = new HashSet<string>();
			// The HashSet drops duplicate paths. CellQuant takes the stored path of each fully
			// loaded recipe view model. Otherwise each recipe's Uri tag, if it is a string, is
			// converted to a file path and kept only when that file exists.
			if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
			{
				foreach (SuperRecipeViewModel item in ApplicationStateModel.FlattenSet(ApplicationStateModel.RecipeManagerRecipeList))
				{
					if (item.FullyLoaded)
					{
						hashSet.Add(item.StaticLoadedPath);
					}
				}
			}
			else
			{
				IModel[] objects = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Objects;
				foreach (IModel model in objects)
				{
					IRecipe recipe = (IRecipe)(object)model;
					if (objects == null)
					{
						continue;
					}
					object obj = recipe.Tags["Uri"];
					string text = obj as string;
					if (text != null)
					{
						text = FileUtil.UrlToPath(text);
						if (File.Exists(text))
						{
							hashSet.Add(text);
						}
					}
				}
			}
			return hashSet;
		}
	}
}
