/*
 * Shows recipe files from a user directory and a system directory as a tree of RecipeTreeViewItem
 * entries, kept in a shared ApplicationStateModel collection. It lets the user load, unload,
 * import, export, save, rename, reload and delete them, and edit each recipe's memo text and
 * image. On first construction it scans both directories, reads only headers, drops duplicate
 * OriginalIDs and adds update recipes after the others; under one product configuration it then
 * filters by license and banned paths and fully loads what remains. Loading and unloading run
 * through RecipeLoadedEvent and RecipeUnloadedEvent, wired to LoadRecipe and UnloadRecipe. Renames
 * and saves end in an editing TextBox, where BeginSaveProcess and OverwriteRecipe resolve name
 * conflicts before SaveRecipe writes into the user directory.
 */
using DravoNia.Recipe;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Modeling;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views;
using ValbeVio.Presentation.Message;
using ValbeVio.Presentation.Support;
using SVCell.Runtime.Messaging;
using SVCell.Runtime.Support;
using ValbeVio.MainGUI.Views.Imaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValbeVio.MainGUI.Controls.RecipeManager;
using DravoNia.Utility.Security;
using Size = System.Windows.Size;
using MessageBox=System.Windows.MessageBox;
using System.Windows.Markup;

namespace ValbeVio.MainGUI.Controls
{
    using DravoNia.Utility;

    using Task = System.Threading.Tasks.Task;

    // Attribute arguments must be constant expressions, so the Summary concatenation can use
    // RECIPE_MANAGER_EXAMPLE only because that field is a const string.
    [DravoNia.Modeling.Documentation.DocumentationAttribute("Recipe Manager",
        Category = "Controls",
        Summary = "Control that allows the user to manage recipes.\r\n\r\n" + RECIPE_MANAGER_EXAMPLE,
        Actions = @"
*Recipe Actions:
**Load/Unload:	Load or unload a recipe, an unloaded recipe only has the header of the recipe loaded at first. Loading a recipe brings in the entire recipe into memory.
**Rename:	Starts the renaming process for a recipe.	Recipes can only be renamed when in an unmodified state.
**Reload:	Removes the recipe from memory and reloads the original file from disk.
**Delete:	Removes the recipe from memory and disk.
**Import:	Brings a file from a specified location into the managed recipe library.	This action also calls the 'load' function on the imported recipe.
**Export:	Moves a recipe from the managed recipe library out to the specified location.
**Save:		Places the recipe in memory into a file state on disk.

*Any action that edits a recipe will place the recipe in a modified state. This modified state changes the availability of the actions that may be applied to that recipe.

*Recipes are loaded in a tree structure which allows the user to easily see which recipes originated from what factory recipe.

*Memo Image Box
**This box shows an image which is similar to the images the recipes should be applied to.
**Teach:	Allows the user to make a selection from the teaching data of the recipe.
**Load:		Allows the user to make a selection from a specified location on disk.

*Memo Text
**This box allows the user to specify information about the recipe.
**Edit:		Allows the user to edit the text inside of the memo text box.
",
        Misc = @"
*This user control resides in the recipe console.
*It is accessed by pressing the [[File:RecipeManagerButtonExample.png]] from the recipe console action bar.")]
    public partial class NewRecipeManager : UserControl
    {
        // Compile-time constant so it can be joined into the Summary argument of the documentation
        // attribute on this class.
        private const string RECIPE_MANAGER_EXAMPLE = @"[[File:RecipeManagerExample.png]]";
        private const string RECIPE_MANAGER_BUTTON = @"[[File:RecipeManagerButtonExample.png]]";
        // Public delegate field, not an event, so outside code can add handlers or invoke it. The
        // constructor adds LoadRecipe, and the load paths in this control call it directly to
        // import a recipe into ObjectManager and mark its tree item as fully loaded.
        public EventHandler<RecipeDataEventArgs> RecipeLoadedEvent;
        // Counterpart of RecipeLoadedEvent. The constructor adds UnloadRecipe, which removes the
        // recipe from ObjectManager but leaves its item in the tree with FullyLoaded cleared.
        public EventHandler<RecipeDataEventArgs> RecipeUnloadedEvent;
        // User recipe folder. The constructor creates it if it is missing, SaveRecipe always
        // writes here under the item's RecipeName, and imports are copied here before they are
        // loaded.
        private string USER_RECIPES_DIRECTORY = System.IO.Path.Combine(GlobalInfo.UserPath, "Recipes");
        // System recipe folder. It is scanned only if it exists at construction, it supplies the
        // factory fallback set, and it is also checked for file-name clashes during import.
        private string SYSTEM_RECIPES_DIRECTORY_CQ = System.IO.Path.Combine(GlobalInfo.AppPath, "Recipes\\System");
        // Display name captured when editing begins (and by saveButton_Click). Escape restores it,
        // and BeginSaveProcess compares the typed name against it to tell saving under the same
        // name from choosing a new one.
        private string tempRecipeName = "";
        // Shared by every instance. It receives an array of items and returns one flag per item,
        // in the same order. It is called without a null check from the constructor (outside
        // SUPER_MODE) and from import, so it must be assigned before either runs.
        private static Func<RecipeTreeViewItem[], bool[]> validateRecipeLicense;
        // Folders scanned recursively by PopulateRecipemanager: the user folder first, then the
        // system folder if it existed at construction. This order decides which file wins when two
        // files share an OriginalID.
        List<string> RECIPES_DIRECTORIES;

        public static Func<RecipeTreeViewItem[], bool[]> ValidateRecipeLicense
        {
            get { return validateRecipeLicense; }
            set { validateRecipeLicense = value; }
        }

        // Wraps DataContext. The getter returns null when DataContext holds any other type, and
        // the setter replaces the DataContext for the whole control.
        public NewRecipeManagerViewModel ViewModel
        {
            get { return this.DataContext as NewRecipeManagerViewModel; }
            set { this.DataContext = value; }
        }

        // Returns the top-level files of the system folder. The constructor uses it only as a
        // fallback when no unbanned paths remain in either folder.
        private string[] GetAllFactoryRecipePaths()
        {
            DravoNia.Utility.Logger.Log(Level.Info, "Recipe Manager", "No previously loaded recipes found, loading factory recipes from " + SYSTEM_RECIPES_DIRECTORY_CQ + ".");
            var factoryRecipePaths = getDirectoryRecipePaths(SYSTEM_RECIPES_DIRECTORY_CQ);
            return factoryRecipePaths.ToArray();
        }

        // Non-recursive listing of every file in one folder, whatever its extension. A missing
        // folder gives an empty list plus an info log, whereas scanDirectoriesForRecipes recurses
        // and shows a message box on failure.
        private List<string> getDirectoryRecipePaths(string directoryPath)
        {
            List<string> recipePaths = new List<string>();
            if (Directory.Exists(directoryPath))
            {
                var files = Directory.EnumerateFiles(directoryPath);
                foreach (var file in files)
                {
                    recipePaths.Add(file);
                }
            }
            else
            {
                DravoNia.Utility.Logger.Log(Level.Info, "Recipe Manager", string.Format("{0} directory not found.", directoryPath));
            }
            return recipePaths;
        }
        // Top-level files of the system folder, then of the user folder, gathered in a set so the
        // same path string is kept once.
        private HashSet<string> GetAllRecipePaths()
        {
            HashSet<string> paths = new HashSet<string>();
            getDirectoryRecipePaths(SYSTEM_RECIPES_DIRECTORY_CQ).ForEach((path) => paths.Add(path));
            getDirectoryRecipePaths(USER_RECIPES_DIRECTORY).ForEach((path) => paths.Add(path));
            return paths;
        }
        // InitializeComponent must run first because SuperPanel and allRecipeTreeView are created
        // by it. The rest builds the folder list, wires the load and unload handlers, and on the
        // first instance fills and loads the shared recipe list.
        public NewRecipeManager()
        {
            InitializeComponent();
            
            // SUPERMODE still has its initial false value here, so the panel starts hidden;
            // root_PreviewKeyDown toggles it later.
            SuperPanel.Visibility = 
                this.SUPERMODE ?
                Visibility.Visible: Visibility.Hidden;
            DravoNia.Utility.Logger.Log(Level.Info, "Recipe Manager", @"Recipe load beginning.");
            RECIPES_DIRECTORIES = new List<string>();
            RECIPES_DIRECTORIES.Add(USER_RECIPES_DIRECTORY);
            // The user folder must exist before the recursive scan and before SaveRecipe writes
            // into it.
            if (!Directory.Exists(USER_RECIPES_DIRECTORY))
            { 
                Directory.CreateDirectory(USER_RECIPES_DIRECTORY);
            }
            if (Directory.Exists(SYSTEM_RECIPES_DIRECTORY_CQ))
            {
                RECIPES_DIRECTORIES.Add(SYSTEM_RECIPES_DIRECTORY_CQ);
            }

            DravoNia.Utility.Logger.Log(Level.Info, "Recipe Manager", @"Reading from the following directories:");
            foreach (var directory in RECIPES_DIRECTORIES)
            {
                DravoNia.Utility.Logger.Log(Level.Info, "Recipe Manager", directory);
            }

            // These handlers are what LoadRecipe and UnloadRecipe do when any part of this control
            // invokes the events.
            RecipeLoadedEvent += LoadRecipe;
            RecipeUnloadedEvent += UnloadRecipe;
            // The tree collection lives in ApplicationStateModel and is built only once. Later
            // instances skip scanning, license filtering and loading, and this constructor assigns
            // ViewModel only in this branch, leaving DataContext as it is otherwise.
            if (ApplicationStateModel.RecipeManagerRecipeList == null)
            {
                ApplicationStateModel.RecipeManagerRecipeList = new System.Collections.ObjectModel.ObservableCollection<RecipeTreeViewItem>();
                ViewModel = new NewRecipeManagerViewModel(ApplicationStateModel.RecipeManagerRecipeList);
                // Called directly and synchronously with null arguments. It fills the view model
                // with header-only items from every scanned file before the load step below looks
                // them up by path.
                DoLoadRecipes(this, null);

                // Only under this one product configuration are recipes fully loaded at startup;
                // otherwise every item stays header-only until the user loads it.
                if (ProductConfig.CellQuant == GlobalInfo.ProductConfiguration)
                {
                    // Banned paths are those the user unloaded through loadButton_Click. Removing
                    // them here keeps an unloaded recipe unloaded across restarts.
                    var recipePaths = GetAllRecipePaths();
                    foreach (var path in Settings.BannedPaths)
                    {
                        recipePaths.Remove(path);
                    }

                    // If every path was banned or none were found, all system files are loaded and
                    // unbanned. For example, after a user unloads every recipe, the next start
                    // brings back the full factory set.
                    if (recipePaths.Count <= 0)
                    {
                        foreach (var path in GetAllFactoryRecipePaths())
                        {
                            recipePaths.Add(path);
                            Settings.Unban(path);
                        }
                    }

                    DravoNia.Utility.Logger.Log(Level.Info, "Recipe Manager", @"Loading the following recipe paths:");
                    foreach (var occurence in recipePaths)
                    {
                        DravoNia.Utility.Logger.Log(Level.Info, "Recipe Manager", occurence);
                    }

                    // An empty array makes the removal loop below run zero times, so in SUPER_MODE
                    // no item is removed for licensing.
                    bool[] validLicenseSet = new bool[0];
                    if (!SUPER_MODE)
                    {
                        validLicenseSet = ValidateRecipeLicense(ViewModel.RecipesViewModel.ToArray());
                    }

                    // count indexes the live top-level list, which shrinks on each removal, while
                    // i walks the flags. For flags [true, false, true]: i=0 keeps item 0 and count
                    // becomes 1; i=1 removes item 1, count drops to 0 and returns to 1; i=2 then
                    // checks the item that moved into slot 1, the original third. Any valid flag
                    // sets ApplicationStateModel.IsLicensed.
                    int count = 0;
                    for (int i = 0; i < validLicenseSet.Length; i++)
                    {
                        if (!validLicenseSet[i])
                        {
                            ObjectManager.Instance.Remove(ViewModel.RecipesViewModel[count].RecipeModel);
                            this.ViewModel.RemoveSuperRecipe(ViewModel.RecipesViewModel[count]);
                            count--;
                        }
                        else
                        {
                            ApplicationStateModel.IsLicensed = true;
                        }
                        count++;
                    }
                    // Each remaining path is matched against the flattened tree, children
                    // included. Items removed for licensing are no longer found, and a miss is
                    // only logged by FindRecipeByLoadPath.
                    foreach (string path in recipePaths)
                    {
                        var recipe = FindRecipeByLoadPath(
                            ApplicationStateModel.FlattenSet(ViewModel.RecipesViewModel),
                            path);
                        if (recipe != null && recipe.RecipeModel != null)
                        {
                            // The invoke runs LoadRecipe, which completes the header-only recipe,
                            // imports it into ObjectManager and marks its item loaded.
                            RecipeLoadedEvent.Invoke(this, new RecipeDataEventArgs(recipe.RecipeModel as SuperRecipe));
                            recipe.FullyLoaded = true;
                        }
                    }
                }
            }
        }

        // Calls RefreshProperties on each top-level item between BeginInit and EndInit of the tree
        // view; child items get no direct call here.
        public void UpdateRecipes()
        {
            allRecipeTreeView.BeginInit();
            foreach (var recipe in ViewModel.RecipesViewModel)
            {
                recipe.RefreshProperties();
            }
            allRecipeTreeView.EndInit();
        }

        /// <summary>
        /// To be called only when initializing the Recipemanager.
        /// </summary>
        public void PopulateRecipemanager()
        {
            // Recursive list of every file under the configured folders, user folder first. Each
            // file is read as a header; a throwing read is logged and skipped.
            List<string> recipePaths = scanDirectoriesForRecipes(this.RECIPES_DIRECTORIES);
            List<RecipeTreeViewItem> recipes = new List<RecipeTreeViewItem>();
            List<Guid> validIDs = new List<Guid>();

            foreach (var recipePath in recipePaths)
            {
                SuperRecipe recipe = null;// empty recipe header
                try
                {
                    // Header-only read, so populating the tree does not bring whole recipes into
                    // memory.
                    recipe = SuperRecipe.Load(recipePath, true);//This call does not actually load values into the recipe, it just preloads the necessary things.
                }
                catch (Exception e)
                {
                    DravoNia.Utility.Logger.Log(Level.Error, "Recipe Manager", "Error loading recipe: " + recipePath + " " + e.Message);
                }

                if (recipe != null)
                {
                    // The first file seen with a given OriginalID wins and later ones are skipped.
                    // Because the user folder is scanned first, a user copy sharing an OriginalID
                    // with a system file hides the system file.
                    if (validIDs.Contains(recipe.OriginalID))
                    {
                        DravoNia.Utility.Logger.Log(Level.Error, "Recipe Manager", "Conflicting Guids quietly not loading recipe: " + recipe.Name);
                        continue;//At this point, we have found a duplicate recipe, so we preform damage control.
                    }
                    DravoNia.Utility.Logger.Log(Level.Error, "Recipe Manager", "Loading header of recipe: " + recipe.Name);

                    validIDs.Add(recipe.OriginalID);
                    // The display name is the last path segment, including any extension, and
                    // replaces the name stored in the file. For example, a file at Recipes\Alpha
                    // is shown as Alpha.
                    string[] splitRecipePath = recipePath.Split(Path.DirectorySeparatorChar);
                    recipe.Name = splitRecipePath[splitRecipePath.Length - 1];
                    recipes.Add(new RecipeTreeViewItem(recipe, recipePath));
                }
            }
            // An empty list is a no-op; otherwise update recipes are added after all others.
            SortRecipeListForRelationsAndAdd(recipes);
        }
        // Matches by reference over top-level items and their direct children only, so deeper
        // items are never found. Returns null on a miss, and LoadRecipe and UnloadRecipe then skip
        // updating FullyLoaded.
        public RecipeTreeViewItem GetModelFromRecipe(SuperRecipe recipe)
        {
            foreach (var model in ViewModel.RecipesViewModel)
            {
                if (model.RecipeModel == recipe)
                {
                    return model;
                }

                foreach (var subModel in model.Children)
                {
                    if (subModel.RecipeModel == recipe)
                    {
                        return subModel;
                    }
                }
            }
            return null;
        }

        // Selects the first item, at any depth, whose recipe is this exact instance; nothing
        // changes if none matches.
        public void SetSelectedRecipe(SuperRecipe recipe)
        {
            foreach (var model in ApplicationStateModel.FlattenSet(ViewModel.RecipesViewModel))
            {
                if (model.RecipeModel == recipe)
                {
                    model.IsSelected = true;
                    break;
                }
            }
        }

        // A null recipe produces a message box, deletes the file at path, and returns false; any
        // non-null recipe returns true.
        private bool CheckRecipeLoadedStatus(string path, SuperRecipe tempRecipe)
        {
            if (tempRecipe == null)
            {
                MessageBox.Show("Recipe was not able to be loaded from path: " + path +
                    "\r\nThis could possibly be because" +
                    "\r\n  The recipe is a procedure list or" +
                    "\r\n  The recipe is invalid.", "Unable to load", MessageBoxButton.OK);
                File.Delete(path);
                return false;
            }
            return true;
        }

        // Besides the null check, which also deletes the file, this overload resolves OriginalID
        // clashes with top-level items. It gives the recipe a fresh Guid and resaves it. SUPERMODE
        // is forced on around SaveRecipe so the save is not skipped for an unmodified recipe; in
        // that mode a factory recipe also keeps its factory type.
        private bool CheckRecipeLoadedStatus(string path, RecipeTreeViewItem tempModel)
        {
            if (tempModel.RecipeModel == null)
            {
                MessageBox.Show("Recipe was not able to be loaded from path: " + path +
                    "\r\nThis could possibly be because" +
                    "\r\n  The recipe is a procedure list or" +
                    "\r\n  The recipe is invalid.", "Unable to load", MessageBoxButton.OK);
                File.Delete(path);
                return false;
            }
            if (!RecipeIsValid(tempModel.RecipeModel as SuperRecipe))
            {
                ((SuperRecipe)tempModel.RecipeModel).OriginalID = Guid.NewGuid();
                DravoNia.Utility.Logger.Log(Level.Error, "Recipe Manager", "Guid conflict found. Giving " + tempModel.RecipeName + " a new Guid. Resaving recipe with new Guid.");
                SUPERMODE = true;
                this.SaveRecipe(tempModel);
                SUPERMODE = false;
            }
            return true;
        }

        // An empty OriginalID always passes. Otherwise the recipe is invalid if any top-level item
        // already has the same OriginalID; children are not checked.
        private bool RecipeIsValid(SuperRecipe tempRecipe)
        {
            if (tempRecipe.OriginalID != Guid.Empty)
            {
                for (int i = 0; i < ViewModel.RecipesViewModel.Count; i++)
                {
                    if (ViewModel.RecipesViewModel[i].RecipeModel != null &&
                        ViewModel.RecipesViewModel[i].RecipeModel.OriginalID == tempRecipe.OriginalID)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        // Returns files found on disk whose paths do not match any StaticLoadedPath at the top two
        // levels of the tree. Except also drops repeated paths, because it yields distinct
        // elements.
        public List<string> scanDirectoriesForChanges(List<string> directories)
        {
            List<string> existingStaticDirectoryList = new List<string>();
            List<string> loadedPathsFromModels = new List<string>();

            foreach (var recipe in ViewModel.RecipesViewModel)
            {
                loadedPathsFromModels.Add(recipe.StaticLoadedPath);
                foreach (var subRecipe in recipe.Children)
                {
                    loadedPathsFromModels.Add(subRecipe.StaticLoadedPath);
                }
            }

            existingStaticDirectoryList = scanDirectoriesForRecipes(directories);
            return existingStaticDirectoryList.Except(loadedPathsFromModels).ToList();
        }

        // Exact, case-sensitive comparison of StaticLoadedPath. A miss is logged as an error and
        // returns null.
        public RecipeTreeViewItem FindRecipeByLoadPath(IEnumerable<RecipeTreeViewItem> recipeSet, string path)
        {
            var recipe = FindFirst(recipeSet, (item) => 
                item.StaticLoadedPath == path);
            if (recipe == null)
            {
                DravoNia.Utility.Logger.Log(Level.Error, "Recipe Manager", "Could not find matching recipe for " + path);
            }

            return recipe;
        }

        // Returns the first item, in enumeration order, that satisfies alienVersusPredicate, or
        // null if none does.
        public RecipeTreeViewItem FindFirst(IEnumerable<RecipeTreeViewItem> recipeSet, Predicate<RecipeTreeViewItem> alienVersusPredicate)
        {
            foreach (RecipeTreeViewItem occurence in recipeSet)
            {
                if (alienVersusPredicate(occurence))
                {
                    return occurence;
                }
            }
            return null;
        }

        // Index among top-level items only, or -1 when no top-level item has that OriginalID.
        public int FindRecipeViewIndex(Guid parentID)
        {
            for (int i = 0; i < ViewModel.RecipesViewModel.Count; i++)
            {
                if (ViewModel.RecipesViewModel[i].OriginalID == parentID)
                {
                    return i;
                }
            }
            return -1;
        }
       
        // Results are concatenated in folder order without removing duplicates.
        private List<string> scanDirectoriesForRecipes(List<string> directories)
        {
            List<string> recipeFilePaths = new List<string>();
            foreach (var directory in directories)
            {
                recipeFilePaths.AddRange(scanDirectoriesForRecipes(directory));
            }
            return recipeFilePaths;
        }

        // Depth first: a folder's files come before those of its subfolders. Each recursive call
        // has its own try, so a failing subfolder shows a message box and contributes nothing,
        // while paths gathered elsewhere are kept.
        private List<string> scanDirectoriesForRecipes(string directory)
        {
            List<string> recipeFilePaths = new List<string>();
            
            try
            {
                var files = Directory.EnumerateFiles(directory, "*");
                foreach (var file in files)
                {
                    recipeFilePaths.Add(file);
                }

                var directories = Directory.EnumerateDirectories(directory);
                foreach (var subDirectory in directories)
                {
                    recipeFilePaths.AddRange(scanDirectoriesForRecipes(subDirectory));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not find recipes folder." + e.Message, "Error", MessageBoxButton.OK);
            }

            return recipeFilePaths;
        }

        private BitmapSource ResizeImageTo512(BitmapSource source)
        {
            // An image with both sides under 512 is returned as is.
            if (source.Height < 512 && source.Width < 512)
            {
                return source;
            }
            var rect = new Rect(0, 0, 512, 512);

            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawImage(source, rect);
            }
            return source;
        }

        // Two passes: every item that is not an UpdateRecipe is added first, then the update
        // recipes. This way each update recipe is added only after all the other items are already
        // in the view model.
        private void SortRecipeListForRelationsAndAdd(List<RecipeTreeViewItem> recipes)
        {
            if (recipes.Count == 0)
            {
                return;
            }

            List<RecipeTreeViewItem> deferredModels = new List<RecipeTreeViewItem>();
            foreach (var recipe in recipes)
            {
                if (recipe.GeneratedType == RecipeGeneratedType.UpdateRecipe)
                {
                    deferredModels.Add(recipe);
                    continue;
                }
                ViewModel.AddRecipe(recipe);
            }
            foreach (var recipe in deferredModels)
            {
                ViewModel.AddRecipe(recipe);
            }

        }

        /// <summary>
        /// Check to see if the recipe name inputted already exists in the loaded recipes in the ViewModel
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool CheckFileNameExistsInViewModel(string fileName)
        {
            var allRecipes = ApplicationStateModel.FlattenSet(ViewModel.RecipesViewModel);
            foreach (var recipe in allRecipes)
            {
                if (recipe.RecipeName.Equals(fileName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the recipe data to the user directory.  Does not check to see if the recipe is factory.
        /// Checks if name already exists and throws up a rename window.  May modify inparam fileName.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool PlacePathItemInUserDirectory(string path, ref string fileName)
        {
            try
            {
                // The rename prompt appears only when a file of that name exists in either folder
                // and a tree item already has that name. For example, importing Alpha while both
                // hold an Alpha asks again until the user enters a name unused in the tree, or
                // returns false on cancel. The copy then overwrites any user-folder file with the
                // final name.
                var pathInfo = Path.Combine(USER_RECIPES_DIRECTORY, fileName);
                var cqPathInfo = Path.Combine(SYSTEM_RECIPES_DIRECTORY_CQ, fileName); 
                if (File.Exists(pathInfo) || File.Exists(cqPathInfo))
                {
                    if (CheckFileNameExistsInViewModel(fileName))
                    {
                        do                        
                        {
                            bool result = RenameDialog(fileName, "Recipe already exists, please rename.", ref fileName);
                            if (result == false)
                            {
                                return false;
                            }
                        } while (CheckFileNameExistsInViewModel(fileName));
                    }
                }
                // Copies into the user folder under the possibly changed fileName; the ref
                // parameter lets the caller load from that same name.
                File.Copy(path, USER_RECIPES_DIRECTORY + Path.DirectorySeparatorChar + fileName, true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error Saving.", MessageBoxButton.OK);
                return false;
            }
            return true;
        }
        // Modal name prompt owned by the parent Window, or by the main form's handle through
        // WindowInteropHelper when hosted elsewhere. realName changes only when DialogResult comes
        // back true; otherwise it keeps the value passed in.
        private bool RenameDialog(string fileName, string title, ref string realName)
        {
            var fileNameBox = new FloatingTextBox(fileName, false);

            var cd = new Window();
            if (this.Parent is Window)
            {
                cd.Owner = (Window)Parent;
            }
            else
            {
                WindowInteropHelper winHelper;
                winHelper = new WindowInteropHelper(cd);
                winHelper.Owner = MainForm.Instance.AppForm.Handle;
            }
            cd.Width = 275;
            cd.Height = 75;
            cd.Topmost = true;
            cd.Content = fileNameBox;
            cd.ResizeMode = ResizeMode.NoResize;
            cd.Title = title;
            cd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            cd.ShowDialog();
            bool? dialogResult = cd.DialogResult;
            if (dialogResult.HasValue ? dialogResult.GetValueOrDefault() : false)
            {
                realName = fileNameBox.GetText();
                return true;
            }
            return false;
            
        }
        public RecipeTreeViewItem GetSelectedModel()
        {
            // Null when nothing is selected; a selected item of any other type makes the cast
            // throw.
            return (RecipeTreeViewItem)allRecipeTreeView.SelectedItem;
        }

        // Toggles editing. On entering edit mode it records the current name so Escape and
        // BeginSaveProcess can compare against it.
        private void ChangeEditingState(RecipeTreeViewItem model)
        {
            model.Editing = !model.Editing;
            if (model.Editing)
            {
                this.tempRecipeName = model.RecipeName;
            }
        }

        // Sets editing explicitly; like the toggle, it records the name only when edit is true.
        private void ChangeEditingState(RecipeTreeViewItem model, bool edit)
        {
            model.Editing = edit;
            if (model.Editing)
            {
                this.tempRecipeName = model.RecipeName;
            }
        }

        // Finds the item at any depth whose recipe is this exact instance, then reloads it from
        // disk.
        public void ReloadRecipe(SuperRecipe recipe)
        {
            var model = FindFirst(ApplicationStateModel.FlattenSet(ViewModel.RecipesViewModel), (item) =>
                item.RecipeModel == recipe);
            reloadRecipe(model);
        }

        // Unloads the item if it was loaded, removes it, and rebuilds it from StaticLoadedPath
        // while keeping its display name and reattaching its old children. If the file no longer
        // exists, the item stays removed and only a message is shown.
        private void reloadRecipe(RecipeTreeViewItem model)
        {
            if (model.FullyLoaded)
            {
                this.RecipeUnloadedEvent(this, new RecipeDataEventArgs(model.RecipeModel as SuperRecipe));
            }

            var path = model.StaticLoadedPath;
            var name = model.RecipeName;
            // Children are captured before RemoveSuperRecipe so they can be added back under the
            // rebuilt item.
            var children = model.Children;
            ViewModel.RemoveSuperRecipe(model);
            if (!File.Exists(path))
            {
                MessageBox.Show("Error reloading recipe, invalid loaded path.", "Invalid Path", MessageBoxButton.OK);
                return;
            }
            // Rereads only the header, which gives a fresh recipe object; the old one was already
            // removed from ObjectManager by the unload above.
            SuperRecipe tempRecipe = SuperRecipe.Load(path, true);
            if (tempRecipe != null)
            {
                if (CheckRecipeLoadedStatus(path, tempRecipe) == false)
                {
                    return;
                }
                RecipeTreeViewItem tempModel = new RecipeTreeViewItem(tempRecipe, path);

                // The previous display name is restored instead of the file name.
                tempRecipe.Name = name;
                if (tempModel != null)
                {
                    ViewModel.AddRecipe(tempModel);
                    tempModel.FullyLoaded = true;
                    // The rebuilt item is fully loaded and selected whether or not the old one had
                    // been loaded.
                    RecipeLoadedEvent.Invoke(this, new RecipeDataEventArgs(tempModel.RecipeModel as SuperRecipe));
                    SetSelectedRecipe(tempModel.RecipeModel as SuperRecipe);
                    foreach (var child in children)
                    {
                        // Each old child goes back through the view model's AddRecipe rather than
                        // straight into the new item's Children.
                        ViewModel.AddRecipe(child);
                    }
                }
            }
        }

        #region Events
        // Has the signature of a DoWorkEventHandler, but the constructor calls it directly on the
        // UI thread.
        private void DoLoadRecipes(object sender, DoWorkEventArgs e)
        {
            this.PopulateRecipemanager();
        }

        // Keeps every tree node expanded. Marking the event handled stops the Collapsed routed
        // event from bubbling up to ancestor TreeViewItems.
        private void UncollapseTreeNodeEvent(object sender, RoutedEventArgs e)
        {
            e.Handled = true;//Prevent multiple collapse events
            (sender as TreeViewItem).IsExpanded = true;
        }

        // Toggles the selected item between loaded and unloaded. Unloading bans the path so the
        // constructor skips it at the next start, and loading unbans it. Outside SUPER_MODE, the
        // last fully loaded recipe of an application type cannot be unloaded.
        private void loadButton_Click(object sender, RoutedEventArgs e)
        {
            if (allRecipeTreeView.SelectedItem != null)
            {
                RecipeTreeViewItem selectedRecipe = (RecipeTreeViewItem)allRecipeTreeView.SelectedItem;
                if (selectedRecipe.FullyLoaded)
                {
                    if (CheckIfLastRecipeOfType(selectedRecipe) && !SUPER_MODE)
                    {
                        MessageBox.Show("Unable to unload all recipes of one type.", "", MessageBoxButton.OK);
                        return;
                    }
                    Settings.Ban(selectedRecipe.StaticLoadedPath);
                    this.RecipeUnloadedEvent.Invoke(this, new RecipeDataEventArgs(selectedRecipe.RecipeModel as SuperRecipe));
                }
                else
                {
                    Settings.Unban(selectedRecipe.StaticLoadedPath);
                    this.RecipeLoadedEvent.Invoke(this, new RecipeDataEventArgs(selectedRecipe.RecipeModel as SuperRecipe));
                }
                selectedRecipe.RefreshProperties();
            }
        }

        // Imports any number of files. Each is copied into the user folder, read as a header,
        // checked, and license-validated; accepted items are then added, fully loaded and the last
        // one selected.
        private void importButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog loadRecipeDialog = new OpenFileDialog();
            loadRecipeDialog.Title = "Select a recipe to import.";
            loadRecipeDialog.Multiselect = true;
            List<RecipeTreeViewItem> modelCollection = new List<RecipeTreeViewItem>();

            if (loadRecipeDialog.ShowDialog() == true)
            {
                var files = loadRecipeDialog.FileNames;

                for (var count = 0; count < files.Length; count++)
                {
                    var location = files[count];

                    string fileName = System.IO.Path.GetFileName(location);
                    
                    // Names whose last four characters contain a dot are treated as non-recipes.
                    // For example, a.xml (last four ".xml") is rejected, while Alpha or a.b.recipe
                    // (last four "cipe") pass.
                    if (fileName.Length >= 4 && fileName.Substring(fileName.Length-4).Contains('.'))
                    {
                        MessageBox.Show(fileName + " is not a recipe and will not be imported.", "Invalid File", MessageBoxButton.OK);
                        continue;
                    }
                    if (PlacePathItemInUserDirectory(location, ref fileName))
                    {
                        String path = System.IO.Path.Combine(USER_RECIPES_DIRECTORY, fileName);
                        // Reads from the copy in the user folder, not from the picked location, so
                        // the new item's StaticLoadedPath points into the managed folder.
                        SuperRecipe recipe = SuperRecipe.Load(path, true);
                        if (recipe == null)
                        {
                            MessageBox.Show(string.Format("{0} is not a valid recipe file.", fileName), "Error loading file");
                            File.Delete(path);
                            // An invalid file is skipped; files later in the selection are still
                            // processed.
                            continue;
                        }
                        RecipeTreeViewItem item = new RecipeTreeViewItem(recipe, path);
                        // This overload may give the recipe a new Guid and resave it if its
                        // OriginalID clashes with a top-level item.
                        if (CheckRecipeLoadedStatus(path, item))
                        {
                            recipe.Name = fileName;
                            // The validator gets a one-item array and only its first flag is read;
                            // SUPER_MODE skips the check.
                            if (SUPER_MODE || ValidateRecipeLicense(new RecipeTreeViewItem[] { item })[0])
                            {
                                modelCollection.Add(item);
                            }
                            else
                            {
                                MessageBox.Show("Invalid license for recipe: " + recipe.Name, "Invalid License", MessageBoxButton.OK);
                                // A recipe that fails the license check is removed from memory and
                                // from disk, which deletes the copy just made in the user folder.
                                ViewModel.DeleteRecipeFromMemoryAndDisk(item);
                            }
                        }
                    }
                }
                // Items are added before the load events fire, so LoadRecipe can find each one and
                // mark it loaded.
                if (modelCollection.Count > 0)
                {
                    this.SortRecipeListForRelationsAndAdd(modelCollection);
                }
                foreach (var model in modelCollection)
                {
                    RecipeLoadedEvent.Invoke(this, new RecipeDataEventArgs(model.RecipeModel as SuperRecipe));
                }
                if (modelCollection.Count > 0)
                {
                    // Selecting the last accepted import puts it in the details pane.
                    modelCollection[modelCollection.Count - 1].IsSelected = true;
                }
            }
        }

        // Does nothing without a selection. Otherwise it exports the selected recipe, then
        // restores its static path and, if it was one, its factory type.
        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            if (allRecipeTreeView.SelectedItem == null)
            {
                return;
            }
            // These reads require a selection.
            var previousGeneratedType = this.GetSelectedModel().GeneratedType == RecipeGeneratedType.FactoryRecipe;
            // Captured before saving because the export can change the recipe's path and generated
            // type.
            var previousStaticPath = this.GetSelectedModel().StaticLoadedPath;
            if (allRecipeTreeView.SelectedItem != null)
            {
                // Links a progress dialog to a one-step job; the using block disposes the job
                // scope once Save returns or throws.
                var jobC = new DravoNia.Utility.Job.ProgressJobController();
                GlobalOperations.CreateAndLinkProgressDialog(jobC, 1, 1, "Exporting Recipe");
                using (jobC.StartJob(1, "Exporting"))
                {
                    //The in-memory managed recipe has a dynamic path that 
                    //changes every time we import a recipe to the managed
                    //library.	The path currently stashed in the logical tree
                    //is then annointed as the app-wide actual managed
                    //recipe file.	This is undesirable as we use the logical
                    //tree to determine the relationship between generated
                    //recipes and their parents.	To fix this we preserve
                    //the currently set static path on the managed recipe.
                    //We then save the recipe to the file system.	Once
                    //the save is complete we can replace the static path
                    //as well as the GeneratedType if it has changed
                    //due to exportation.
                    CoreModule.Instance.Save(new IModel[] {GetSelectedModel().RecipeModel},
                                                ErrorPolicy.Warn, "", jobC, true); // export to file path
                }

            }
            // Only the factory type is put back. Other types keep whatever the export left, while
            // the static path is always restored.
            this.GetSelectedModel().StaticLoadedPath = previousStaticPath;
            if (previousGeneratedType)
            {
                (GetSelectedModel().RecipeModel as SuperRecipe).recipeGeneratedType = RecipeGeneratedType.FactoryRecipe;
            }
        }

        // Edits the memo in a modal text dialog prefilled with the current memo. On OK it writes
        // to the item bound to memoTextBox and marks it modified, so SaveRecipe will not skip it.
        private void editMemoTextButton_Click(object sender, RoutedEventArgs e)
        {
            if (allRecipeTreeView.SelectedItem == null)
            {
                return;
            }
            var floatingTextBox = new FloatingTextBox(memoTextBox.Text, true);

            Window cd = new Window();
            if (this.Parent is Window)
            {
                cd.Owner = (Window)Parent;
            }
            else
            {
                WindowInteropHelper winHelper;
                winHelper = new WindowInteropHelper(cd);
                winHelper.Owner = MainForm.Instance.AppForm.Handle;
            }

            cd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            cd.Height = 300;
            cd.Width = 500;
            cd.Content = floatingTextBox;
            cd.Title = "Enter Memo Text.";
            
            // A null or false result, such as closing the window, leaves the memo untouched.
            bool? result = cd.ShowDialog();
            if (result.HasValue ? result.GetValueOrDefault() : false)
            {
                RecipeTreeViewItem selectedModel = memoTextBox.DataContext as RecipeTreeViewItem;
                if (selectedModel != null)
                {
                    selectedModel.MemoText = floatingTextBox.GetText();
                    selectedModel.IsModified = true;
                }
            }
        }

        // Loads the chosen image file and uses the first field's first channel, rendered as an
        // icon at size 512, as the memo image. The item is then marked modified.
        private void editMemoImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (allRecipeTreeView.SelectedItem == null)
            {
                return;
            }
            OpenFileDialog pickOutImageDialog= new OpenFileDialog();
            pickOutImageDialog.Filter = "Images | *.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff";
            pickOutImageDialog.Title = "Select an image.";
            pickOutImageDialog.Multiselect = false;

            bool? result = pickOutImageDialog.ShowDialog();
            if (result.HasValue ? result.GetValueOrDefault() : false)
            {
                RecipeTreeViewItem selectedModel = memoTextBox.DataContext as RecipeTreeViewItem;
                if (selectedModel != null)
                {
                    Subset[] subsets;
                    var field = MultiLoadOp.Load(pickOutImageDialog.FileName,
                        ObjectManager.Instance, false, false, false, out subsets, null).Fields[0];
                    selectedModel.MemoImage = WPFUtil.CreateBitmapSource(
                        ImageVis.RenderImageIcon(field.Channels[0], 512, 0,0));
                    selectedModel.IsModified = true;
                }
            }
        }

        // Gathers learning-set fields from every IUpdatableRecipe sub-recipe of the selected
        // recipe and lets the user pick one as the memo image.
        private void editMemoImageTeachButton_Click(object sender, RoutedEventArgs e)
        {
            var fields = new FieldList();
            var selectedItem = allRecipeTreeView.SelectedItem as RecipeTreeViewItem;
            if (selectedItem != null)
            {
                var recipe = selectedItem.RecipeModel as SuperRecipe;
                if (recipe != null)
                {
                    foreach (var singleRecipe in recipe.SubRecipes)
                    {
                        if (singleRecipe is IUpdatableRecipe)
                        {
                            foreach (var learningSetField in ((IUpdatableRecipe)singleRecipe).LearningSet.Fields)
                            {
                                fields.Add(learningSetField);
                            }
                        }
                    }
                }
            }

            // An empty list, or one whose first entry is null, counts as having no teaching
            // images.
            if (fields.Fields.Count == 0 || (fields.Fields.Count > 0 && fields.Fields[0] == null))
            {
                MessageBox.Show("No available teaching images were found.", "Info", MessageBoxButton.OK);
                return;
            }
            var fieldPicker = new FieldPicker(fields.Fields);
            // Removes the context menus from the picker viewer's bars.
            fieldPicker.Viewer.TBar.BarContextMenu = null;
            fieldPicker.Viewer.ZBar.BarContextMenu = null;
            var dialogResult = fieldPicker.ShowDialog();

            // FieldPicker returns a Windows Forms DialogResult; Abort and Cancel leave the memo
            // image unchanged.
            switch (dialogResult)
            {
                case System.Windows.Forms.DialogResult.Abort:
                case System.Windows.Forms.DialogResult.Cancel:
                    return;
            }
            if (fieldPicker.SelectedFields.Count == 0)
            {
                return;
            }

            // Only the first selected field is used.
            var field = fieldPicker.SelectedFields[0];
            var selectedModel = memoTextBox.DataContext as RecipeTreeViewItem;
            if (selectedModel != null)
            {
                // OnMissing.ReturnNull yields null instead of throwing when the field cannot be
                // rendered, and the memo image then stays as it was.
                var image = ImageVis.ToBitmap(field, 0, 0, OnMissing.ReturnNull);
                if (image != null)
                {
                    var bitmap = WPFUtil.CreateBitmapSource(image);
                    selectedModel.MemoImage =
                                BitmapFrame.Create(ResizeImageTo512(bitmap));
                    selectedModel.IsModified = true;
                }
            }
        }

        // Serialises the whole source document as RTF into memory, rewinds the stream, and loads
        // it into an empty range at the target's end. The target's existing content is kept and
        // the copy is appended.
        public void CopyDocument(System.Windows.Documents.FlowDocument from, System.Windows.Documents.FlowDocument to)
        {
            System.Windows.Documents.TextRange tr = new System.Windows.Documents.TextRange(from.ContentStart, from.ContentEnd);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            tr.Save(ms, System.Windows.DataFormats.Rtf);
            ms.Position = 0;

            System.Windows.Documents.TextRange tr2 = new System.Windows.Documents.TextRange(to.ContentEnd, to.ContentEnd);
            tr2.Load(ms, System.Windows.DataFormats.Rtf);
        }

        #endregion
        #region deleting, exporting, renaming

        // Needs the control's Parent to be a Window; with any other parent the cast throws.
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            ((Window)Parent).Close();
        }

        // Deletes the selected recipe from the tree and its file from disk after confirmation. A
        // fully loaded recipe that is the last of its application type is refused, with no
        // SUPER_MODE bypass.
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (allRecipeTreeView.SelectedItem == null)
            {
                return;
            }
            var recipeModel = this.GetSelectedModel();
            if (recipeModel.FullyLoaded && CheckIfLastRecipeOfType(allRecipeTreeView.SelectedItem as RecipeTreeViewItem))
            {
                MessageBox.Show("Unable to delete all recipes of one type.", "", MessageBoxButton.OK);
                return;
            }

            if (MessageBox.Show(string.Format("Confirm deletion of recipe {0}?", recipeModel.RecipeName),
                "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    var location = recipeModel.StaticLoadedPath;
                    if (location != null)
                    {
                        // Unloading first removes the recipe from ObjectManager before its item
                        // and file go away.
                        if (recipeModel.FullyLoaded)
                        {
                            RecipeUnloadedEvent.Invoke(this, new RecipeDataEventArgs(recipeModel.RecipeModel as SuperRecipe));
                        }
                        allRecipeTreeView.BeginInit();
                        // Tries the top level first, then the direct children of each top-level
                        // item, stopping at the first parent that held it. Deeper items are not
                        // searched.
                        if (!ViewModel.RecipesViewModel.Remove(recipeModel as RecipeTreeViewItem))
                        {
                            foreach (var model in ViewModel.RecipesViewModel)
                            {
                                if (model.Children.Remove(recipeModel as RecipeTreeViewItem))
                                {
                                    break;
                                }
                            }
                        }
                        allRecipeTreeView.EndInit();
                        // The file is deleted only after the item leaves the tree. Any exception
                        // along the way is shown and stops the rest of this block.
                        File.Delete(location);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                }
            }
        }

        // Does not write anything. It proposes a save-as name and turns on editing; the save
        // happens when editing ends in BeginSaveProcess, which sees a name different from
        // tempRecipeName.
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedModel = this.GetSelectedModel();
            tempRecipeName = selectedModel.RecipeName;

            var isGenerated = selectedModel.GeneratedType == RecipeGeneratedType.FactoryRecipe;

            if (isGenerated)
            {
                // A factory recipe gets its child count plus one as a suffix. For example, Base
                // with 2 children becomes Base (3).
                var childrenCount = selectedModel.Children.Count + 1;
                selectedModel.RecipeName = string.Format("{0} ({1})",
                    selectedModel.RecipeName,
                    childrenCount
                    );
            }
            else
            {
                // For other recipes the suffix comes from the parent's child count plus one; with
                // no parent the count stays 0 and no suffix is added.
                var count = 0;

                var parent = ViewModel.FindParent(selectedModel);

                if (parent != null)
                {
                    count = parent.Children.Count + 1;
                }


                string onlyRootTitle = selectedModel.RecipeName;
                // Any name containing '(' loses its last four characters before the new suffix
                // goes on. For example, Base (2) under a parent with 2 children becomes Base and
                // then Base (3).
                if (selectedModel.RecipeName.Contains('('))
                {
                    onlyRootTitle = selectedModel.RecipeName.Remove(selectedModel.RecipeName.Length - 4);
                }
                onlyRootTitle = string.Format("{0}{1}",
                        onlyRootTitle,
                        count > 0 ? " ("+count+")" : "");
                selectedModel.RecipeName = onlyRootTitle;
            }
            selectedModel.Editing = true;
        }
        // Saves the selected recipe and selects it again, since SaveRecipe can remove items and
        // add them back to the tree.
        public void SaveSelectedRecipe()
        {
            if (allRecipeTreeView.SelectedItem == null)
            {
                return;
            }
            var selectedModel = this.GetSelectedModel();
            this.SaveRecipe(selectedModel);
            selectedModel.IsSelected = true;
        }

        // Writes an item to the user folder under its RecipeName, so the display name becomes the
        // file name. Category items are skipped, and unmodified items are skipped unless
        // SUPER_MODE is on. The window is disabled for the whole operation.
        public void SaveRecipe(RecipeTreeViewItem model)
        {
            if (model.LoadedString == "Category")
                return;
            if (!model.IsModified && !SUPER_MODE)
                return;

            bool isFactory = model.GeneratedType == RecipeGeneratedType.FactoryRecipe;
            string previousLoadPath = model.StaticLoadedPath;

            Window.GetWindow(this).IsEnabled = false;
            var loaded = model.FullyLoaded;
            var superRecipe = (SuperRecipe)model.RecipeModel;
            // Brings the full recipe into memory before it is written, since tree items may hold
            // only a header.
            superRecipe.EnsureLoaded();
            var jobC = new DravoNia.Utility.Job.ProgressJobController();
            GlobalOperations.CreateAndLinkProgressDialog(jobC, 1, 1, "Saving");
            using (jobC.StartJob(1, "Saving Recipe"))
            {

                try
                {
                    // ErrorPolicy.Throw sends failures to the catch below. A false return shows a
                    // message and sets the name back to the previous file name without its
                    // extension.
                    if( CoreModule.Instance.Save(new IModel[] { model.RecipeModel }, ErrorPolicy.Throw, 
                        this.USER_RECIPES_DIRECTORY + Path.DirectorySeparatorChar + model.RecipeName,
                        jobC, true ) ) // match name and file path.  Filter for naming in the file finder.
                    {
                        model.IsModified = false;
                    }
                    else
                    {
                        MessageBox.Show("Unable to save: " + model.RecipeName);
                        model.RecipeName = Path.GetFileNameWithoutExtension(previousLoadPath);
                    }
                }
                catch (Exception pError)
                {
                    // On an exception the window is re-enabled and the method returns at once, so
                    // the item stays in editing mode with its new name.
                    MessageBox.Show("Error in saving: " + pError.Message);
                    Window.GetWindow(this).IsEnabled = true;
                    return;
                }

                // A factory item saved outside SUPER_MODE becomes an update recipe. Its tree item
                // is removed, the original factory file is reread from its old path and fully
                // loaded, and the old children plus the newly saved item become children of that
                // reread factory item. In SUPER_MODE the factory type is restored instead.
                if (isFactory)
                {
                    if (SUPER_MODE)
                    {
                        (model.RecipeModel as SuperRecipe).recipeGeneratedType = RecipeGeneratedType.FactoryRecipe;
                    }
                    else
                    {
                        var children = model.Children;
                        // The children are detached before RemoveSuperRecipe so they survive and
                        // can be moved under the reread factory item.
                        model.Children = new System.Collections.ObjectModel.ObservableCollection<RecipeTreeViewItem>();
                        model.DemoteToUpdated();
                        this.ViewModel.RemoveSuperRecipe(model);
                        var tempTreeViewItem = LoadRecipeIntoViewModelFromPath(previousLoadPath, true);
                        tempTreeViewItem.Children = children;
                        tempTreeViewItem.Children.Add(model);
                        model.IsSelected = true;
                    }
                }
                else if (!loaded)
                {
                    // A non-factory item that was not loaded before the save is loaded now.
                    RecipeLoadedEvent.Invoke(this, new RecipeDataEventArgs(model.RecipeModel as SuperRecipe));
                }
                ChangeEditingState(model, false);
            }
            Window.GetWindow(this).IsEnabled = true;
        }

        // Reads a header from disk, marks the new item loaded, adds it to the view model and, when
        // autoLoad is set, fires the load event. Only FileLoadException is caught, which shows a
        // message and returns null; other exceptions reach the caller.
        private RecipeTreeViewItem LoadRecipeIntoViewModelFromPath(string loadPath, bool autoLoad)
        {
            try
            {
                var recipeItem = new RecipeTreeViewItem(
                SuperRecipe.Load(loadPath, true), loadPath);

                recipeItem.FullyLoaded = true;

                ViewModel.AddRecipe(recipeItem);

                if (autoLoad)
                {
                    RecipeLoadedEvent.Invoke(this, new RecipeDataEventArgs(recipeItem.RecipeModel as SuperRecipe));
                }
                return recipeItem;
            }
            catch (System.IO.FileLoadException)
            {
                System.Windows.MessageBox.Show("Unable to find original recipe on disk, unable to reload file at location " + loadPath);
            }
            return null;
        }

        // Counts fully loaded recipes per converted application name across top-level items and
        // their direct children. For example, two loaded recipes of application X give X → 2.
        private Dictionary<string, int> getApplicationRecipeCount()
        {
            Dictionary<string, int> applicationNameCount = new Dictionary<string, int>();
            foreach (var staticRecipe in ViewModel.RecipesViewModel)
            {
                foreach (var occurence in staticRecipe.Children)//Only updatable recipes stored in the children of each model
                {
                    if (occurence.FullyLoaded)
                    {
                        var recipe = occurence.RecipeModel;
                        var application = RecipeUtil.convertApplicationName(recipe.ApplicationName);
                        if (applicationNameCount.ContainsKey(application))
                        {
                            applicationNameCount[application]++;
                        }
                        else
                        {
                            applicationNameCount[application] = 1;
                        }
                    }
                }

                if (staticRecipe.FullyLoaded)
                {
                    var recipe = staticRecipe.RecipeModel;
                    var application = RecipeUtil.convertApplicationName(recipe.ApplicationName);
                    if (applicationNameCount.ContainsKey(application))
                    {
                        applicationNameCount[application]++;
                    }
                    else
                    {
                        applicationNameCount[application] = 1;
                    }
                }
            }

            return applicationNameCount;
        }

        /// <summary>
        /// Check if the passed in model is the last recipe of its type.  (factory, junction, image file, etc)
        /// This is used for dead recipe prevention.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private bool CheckIfLastRecipeOfType(RecipeTreeViewItem model)
        {
            if (model == null)
            {
                return false;
            }
            var applicationNameCount = this.getApplicationRecipeCount();
            string applicationName = RecipeUtil.convertApplicationName(model.RecipeModel.ApplicationName);
            return (applicationNameCount.ContainsKey(applicationName) && applicationNameCount[applicationName] == 1);
        }

        // Reloads the selected item from disk; does nothing without a selection.
        private void reloadButton_Click(object sender, RoutedEventArgs e)
        {
            RecipeTreeViewItem model = (RecipeTreeViewItem)allRecipeTreeView.SelectedItem;
            if (model == null)
            {
                return;
            }
            reloadRecipe(model);
        }

        #endregion

        #region LoadingUnloadingEvents
        /// <summary>
        /// This function will be called when the Recipe Manager control is instanitated, as long as
        /// the RecipeLoadedEvent is hooked up to this.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="recipeArgs"></param>
        public void UnloadRecipe(object sender, RecipeDataEventArgs recipeArgs)
        {
            ObjectManager.Instance.Remove(recipeArgs.Recipe);
            var model = GetModelFromRecipe(recipeArgs.Recipe);
            if (model != null)
            {
                model.FullyLoaded = false;
            }
        }

        // Completes the header-only recipe, imports it into ObjectManager, and marks its item
        // loaded if it is found within the top two levels of the tree.
        public void LoadRecipe(object sender, RecipeDataEventArgs recipeArgs)
        {
            recipeArgs.Recipe.EnsureLoaded();
            ObjectManager.Instance.Import(recipeArgs.Recipe);
            var model = GetModelFromRecipe(recipeArgs.Recipe);
            if (model != null)
            {
                model.FullyLoaded = true;
            }
        }
        #endregion

        /// <summary>
        /// This begins the process of renaming the recipe.  The renaming process between recipes
        /// and non-recipes is different.  The name of a recipe is saved when it is loaded.  This
        /// allows us to see if the name was changed and if we need to move a file to a
        /// different location on disk.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void renameButton_Click(object sender, RoutedEventArgs e)
        {
            if (allRecipeTreeView.SelectedItem == null)
            {
                return;
            }
            var selectedGridItem = allRecipeTreeView.SelectedItem as RecipeTreeViewItem;

            inRenamingState = true;
            
            ChangeEditingState(selectedGridItem);
        }

        // Tells rename (old file deleted) apart from save-as (old file kept or reloaded). It is
        // cleared when BeginSaveProcess finishes and on Escape, but it stays set while a
        // validation failure keeps the user editing.
        private bool inRenamingState = false;

        // Selects the first top-level recipe when the tree appears so the details pane is filled.
        private void allRecipeTreeView_Loaded(object sender, RoutedEventArgs e)
        {
            if (ApplicationStateModel.RecipeManagerRecipeList.Count > 0)
            {
                ApplicationStateModel.RecipeManagerRecipeList[0].IsSelected = true;
            }
        }

        // Moves focus into the edit box when it appears. An item that is not fully loaded cannot
        // be edited, so its editing is switched off at once.
        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox.IsVisible)
            {
                FocusManager.SetFocusedElement(Parent, textBox);

                RecipeTreeViewItem model = textBox.DataContext as RecipeTreeViewItem;
                if (!model.FullyLoaded)
                {
                    model.Editing = false;
                }
            }

        }

        // If focus moves to the TreeViewItem of the same item being edited, focus returns to the
        // box and editing goes on; any other target commits the name through BeginSaveProcess.
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            RecipeTreeViewItem model = textBox.DataContext as RecipeTreeViewItem;

            if (model != null && model.Editing)
            {
                //Decides if we get clicked off onto an event we should cancel onto
                TreeViewItem newFocus = e.NewFocus as TreeViewItem;
                if (newFocus == null || textBox.DataContext != newFocus.DataContext)
                {
                    BeginSaveProcess(textBox, model);
                }
                else
                {
                    Keyboard.Focus(textBox);
                }
                model.RefreshProperties();
            }

            //This has to be set to true whether we are editing or not, otherwise recipes that weren't selected won't loose focus
            e.Handled = true;
        }

        /// <summary>
        /// BeginSaveProcess is called from either the TextBox_LostKeyboardFocus or TextBox_KeyDown event
        /// handlers.  According to that textbox that's focued, we make local copies, and call this function.
        /// Of course we follow that with a thorough saveRecipe once we have moved everything around
        /// on disk and we have the new file names.
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="recipe"></param>
        public void BeginSaveProcess(TextBox textBox, RecipeTreeViewItem recipe)
        {
            textBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
            string strNewName = textBox.Text.Trim();
            // Whitespace-only names are trimmed to empty and rejected, leaving the box in editing
            // mode.
            if (string.IsNullOrEmpty(strNewName))
            {
                MessageBox.Show("A recipe name cannot be blank.", "Invalid recipe name", MessageBoxButton.OK);
                textBox.Focus();
                System.Windows.Input.Keyboard.Focus(textBox);
                textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                return;
            }

            //The name was the same as the editing state started.
            if (strNewName == tempRecipeName)
            {
                // Keeping the same name goes through OverwriteRecipe with the item as its own
                // conflict. A factory item is refused, a rename simply saves, and a save-as asks
                // whether to overwrite.
                if (OverwriteRecipe(textBox, recipe, strNewName, recipe) == false)
                {
                    return;
                }
            }
            else
            {
                //This is so that we can, along with a set of other checks, tell the file system the directory doesn't exist
                char invalidChar;
                // For example, a name containing '/' is rejected with that character shown to the
                // user.
                bool result = CheckInvalidCharactersInName(strNewName, out invalidChar);
                if (result == true)
                {
                    MessageBox.Show("The character "+invalidChar+" is not allowed in recipe names.", "Invalid character in name", MessageBoxButton.OK);
                    textBox.Focus();
                    System.Windows.Input.Keyboard.Focus(textBox);
                    textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                    return;
                }
                //This resolves the name to the location of the recipe if the file system already exists
                RecipeTreeViewItem f = ViewModel.FindRecipeByNameExcludingRecipe(strNewName, recipe);
                try
                {
                    if (f != null)
                    {
                        //In this section we overwrite the recipe in an effort to make the file system agree with the recipe manager.
                        //If we are saving a recipe, we do not allow the user to save a recipe in place of a factory recipe, that would be Beserk.
                        if (OverwriteRecipe(textBox, recipe, strNewName, f) == false)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // The name is unused. The item is renamed and saved; in save-as mode a
                        // non-factory item's old file is then reloaded as its own item, and in
                        // rename mode the old file is deleted. A factory item's old file is
                        // already reloaded inside SaveRecipe.
                        if (strNewName != recipe.RecipeName)
                        {
                            recipe.RecipeName = strNewName;
                            recipe.IsModified = true;
                        }
                        ChangeEditingState(recipe, false);


                        // Both values are captured before SaveRecipe, because saving changes the
                        // item's path and can demote a factory item.
                        var modelStaticPathPreSaving = recipe.StaticLoadedPath;
                        var isUpdatableRecipe = recipe.GeneratedType != RecipeGeneratedType.FactoryRecipe;
                        this.SaveRecipe(recipe);

                        if (isUpdatableRecipe && !inRenamingState)
                        {
                            this.LoadRecipeIntoViewModelFromPath(modelStaticPathPreSaving, true);
                        }
                        else if (inRenamingState)
                        {
                            File.Delete(modelStaticPathPreSaving);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error during saving: " + e.Message);
                }
            }
            // Reached only after a completed save or a failed one; validation failures returned
            // earlier with editing still on.
            inRenamingState = false;
            textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
        }

        /// <summary>
        /// This is the resolution used when the file system has found a recipe with a conflicting name.
        /// The user has to accept that the current recipe in memory will overwrite the saved recipe
        /// on disk.
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="recipe"></param>
        /// <param name="newRecipeName"></param>
        private bool OverwriteRecipe(TextBox textBox, RecipeTreeViewItem recipe, string newRecipeName, RecipeTreeViewItem existingRecipe)
        {
            if (existingRecipe.GeneratedType == RecipeGeneratedType.FactoryRecipe)
            {
                MessageBox.Show("This name is conflicting with a factory recipe. Please enter a new name.", "Naming Conflict", MessageBoxButton.OK);
                textBox.Focus();
                System.Windows.Input.Keyboard.Focus(textBox);
                textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                return false;
            }
            //The textbox is for renaming the currently selected model or a GeneratedUpdatesRecipe is currently the one selected
            if (inRenamingState && recipe == existingRecipe)
            {
                ChangeEditingState(recipe, false);
                if (newRecipeName != recipe.RecipeName)
                {
                    recipe.RecipeName = newRecipeName;
                    recipe.IsModified = true;
                }
                this.SaveRecipe(recipe);
                return true;
            }
            //Otherwise the user is saving the recipe under a new already existing name, and the old recipe needs to be overwritten
            if (MessageBox.Show("This name is conflicting with another recipe. Overwrite the recipe?", "Naming Conflict", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                var modelStaticPathPreSaving = recipe.StaticLoadedPath;
                if (newRecipeName != recipe.RecipeName)
                {
                    recipe.RecipeName = newRecipeName;
                }
                // True when this item came from a different file than the recipe it replaces and
                // is not a factory recipe. For example, saving update recipe A over existing B
                // reloads A's old file afterwards unless renaming.
                var shouldItBeReloaded = (modelStaticPathPreSaving != existingRecipe.StaticLoadedPath
                        && recipe.GeneratedType != RecipeGeneratedType.FactoryRecipe)
                    || (recipe == existingRecipe && newRecipeName != existingRecipe.RecipeName);

                //Unset this recipe because we want it to become available for deleting
                RecipeUnloadedEvent.Invoke(this, new RecipeDataEventArgs(existingRecipe.RecipeModel as SuperRecipe));


                // Taking the item out of the tree before deletion lets
                // DeleteRecipeFromMemoryAndDisk remove it cleanly; when the item conflicts with
                // itself and is not factory, it stays in the tree.
                if (recipe != existingRecipe || recipe.GeneratedType == RecipeGeneratedType.FactoryRecipe)
                {
                    //The logical tree has to be unset for the recipe to become available for deleting properly
                    ViewModel.RemoveSuperRecipe(existingRecipe);
                }
                if (recipe != existingRecipe)
                {
                    ViewModel.DeleteRecipeFromMemoryAndDisk(existingRecipe);
                }

                ViewModel.RefreshProperties();
                ChangeEditingState(recipe, false);
                // Forced to true so SaveRecipe does not skip the write even if only the name
                // changed.
                recipe.IsModified = true;
                this.SaveRecipe(recipe);
                if (shouldItBeReloaded && !inRenamingState)
                {
                    this.LoadRecipeIntoViewModelFromPath(modelStaticPathPreSaving, true);
                }
                else if (inRenamingState)
                {
                    File.Delete(modelStaticPathPreSaving);
                }
            }
            else
            {
                Keyboard.Focus(textBox);
                textBox.Focus();
                textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                return false;
            }
            return true;
        }

        // Escape restores the name recorded when editing began, cancels any rename and toggles
        // editing off. Return commits through BeginSaveProcess. Both find the edit box through the
        // focused element of the parent's focus scope.
        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                var element = FocusManager.GetFocusedElement(this.Parent);
                TextBox textBox = element as TextBox;
                if (textBox != null)
                {
                    RecipeTreeViewItem model = textBox.DataContext as RecipeTreeViewItem;
                    textBox.Text = tempRecipeName;
                    inRenamingState = false;
                    ChangeEditingState(model);
                    model.RecipeName = tempRecipeName;
                    model.RefreshProperties();
                }
            }
            else if (e.Key == Key.Return)
            {
                var element = FocusManager.GetFocusedElement(this.Parent);
                TextBox textBox = element as TextBox;
                if (textBox != null)
                {
                    RecipeTreeViewItem model = textBox.DataContext as RecipeTreeViewItem;
                    this.BeginSaveProcess(textBox, model);
                }
            }
        }

        /// <summary>
        /// This function will check to see if the name provided is valid based
        /// on file naming convention.
        /// </summary>
        /// <param name="newInputFileName"></param>
        /// <returns>Returns true if invalid, false if valid</returns>
        private bool CheckInvalidCharactersInName(string newInputFileName, out char invalidChar)
        {
            // Returns the first character, in the order GetInvalidFileNameChars lists them, that
            // appears in the name, with invalidChar set to it. When none appear it returns false
            // and sets invalidChar to '\0'.
            char[] invalidCharacters = System.IO.Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidCharacters.Length; i++)
            {
                if (newInputFileName.Contains(invalidCharacters[i]))
                {
                    invalidChar = invalidCharacters[i];   
                    return true;
                }
            }
            invalidChar = (char)0;
            return false;
        }

        #region SecretStuff
        // Off at construction. The key chord toggles it, and CheckRecipeLoadedStatus sets it
        // briefly to force a resave. It bypasses license checks, the unload guard, and the
        // modified check in SaveRecipe.
        private bool SUPERMODE = false;

        // Read-only view of SUPERMODE for callers outside this control.
        public bool SUPER_MODE
        {
            get
            {
                return this.SUPERMODE;
            }
        }

        private void allRecipeTreeView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        // Works only when Settings.AreSecretOptionsEnabled is true. Ctrl+Alt+Shift+F12 toggles
        // SUPERMODE and the panel. Ctrl+Alt+Shift+F, while SUPERMODE is on, switches the selected
        // recipe between FactoryRecipe and UpdateRecipe. The modifier tests use bitwise AND, so
        // extra held modifiers still match.
        private void root_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Settings.AreSecretOptionsEnabled == false)
            {
                return;
            }
            if (e.Key == Key.F12 && (ModifierKeys.Alt & Keyboard.Modifiers) == ModifierKeys.Alt && (ModifierKeys.Control & Keyboard.Modifiers) == ModifierKeys.Control && (ModifierKeys.Shift & Keyboard.Modifiers) == ModifierKeys.Shift)
            {
                SUPERMODE = !SUPERMODE;

                SuperPanel.Visibility = SUPERMODE ?
                    Visibility.Visible : Visibility.Hidden;

            }
            else if (e.Key == Key.F && (ModifierKeys.Alt & Keyboard.Modifiers) == ModifierKeys.Alt && (ModifierKeys.Control & Keyboard.Modifiers) == ModifierKeys.Control && (ModifierKeys.Shift & Keyboard.Modifiers) == ModifierKeys.Shift && SUPERMODE)
            {
                var selectedModel = GetSelectedModel();
                if (selectedModel != null)
                {
                    SuperRecipe superRecipe = selectedModel.RecipeModel as SuperRecipe;
                    if (superRecipe != null)
                    {
                        superRecipe.recipeGeneratedType = selectedModel.GeneratedType == RecipeGeneratedType.FactoryRecipe ? RecipeGeneratedType.UpdateRecipe : RecipeGeneratedType.FactoryRecipe;
                        selectedModel.RefreshProperties();
                    }
                }
            }
            
        }

        // Opens each recipe folder that exists through the shell, which normally shows it in a
        // file browser.
        private void directoryButton_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(USER_RECIPES_DIRECTORY))
            {
                System.Diagnostics.Process.Start(USER_RECIPES_DIRECTORY);
            }

            if (Directory.Exists(SYSTEM_RECIPES_DIRECTORY_CQ))
            {
                System.Diagnostics.Process.Start(SYSTEM_RECIPES_DIRECTORY_CQ);
            }
        }

        // Opens a modal property editor for the selected recipe and refreshes the item afterwards
        // so edited values appear in the tree.
        private void PropertiesButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetSelectedModel() == null)
            {
                return;
            }
            var model = new ViewModels.RecipeProperties.RecipePropertyListViewModel(GetSelectedModel().RecipeModel);
            Window w = new Window
            {
                Title = model.RecipeModel.Name + " Properties",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
            };

            w.Content = new Views.RecipePropertiesView() { ViewModel = model };
            w.ShowDialog();
            this.GetSelectedModel().RefreshProperties();

        }
        #endregion

    }
}
