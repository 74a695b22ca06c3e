namespace SVCell.CyriRex
{
	using System;
	using System.IO;
	using DravoNia.Imaging;
	using DravoNia.Modeling;
	using DravoNia.Utility;
	using SVCell.CyriRex.Recipes;
	using ValbeVio.MainGUI;

	public partial class CyriRex
	{
		/// <summary>
		/// Loads the fields a registered decision recipe was trained on (the learn-data files its
		/// save wrote beside the recipe file, learnedImageSavePaths relative to its "Uri") and adds
		/// them to the recipe, when the recipe has no fields yet.
		/// </summary>
		private void loadLearnedImages( IModel model, IJobController jc )
		{
			DecisionRecipe recipe = model as DecisionRecipe;
			string uri = recipe == null ? null : recipe.Tags["Uri"] as string;
			if( recipe == null || recipe.learnedImageSavePaths == null || recipe.learnedImageSavePaths.Count == 0 ||
				recipe.FovList.Count > 0 || string.IsNullOrEmpty( uri ) )
				return;

			string dirPath = Path.GetDirectoryName( FileUtil.UrlToPath( uri ) );
			int count = recipe.learnedImageSavePaths.Count;
			using( IJob job = jc.StartJob( "Loading training data..." ) )
			{
				foreach( string lis in recipe.learnedImageSavePaths )
				{
					using( IJob innerJob = jc.StartNestedJob( 1.0 / count, "Loading training data..." ) )
					{
						string imagePath = Path.Combine( dirPath, lis );
						if( !File.Exists( imagePath ) )
							continue;
						Field f = ObjectManager.Instance.Load( imagePath, ErrorPolicy.SkipAndReport ) as Field;
						if( f != null )
						{
							bool replaced = false;
							recipe.AddFov( f, ref replaced );
						}
					}
				}
			}
		}
	}
}
