/*
 * Registry that converts recipes through per-type delegate pairs: a check deciding whether a
 * recipe can be converted and a converter producing the new recipe. Lookups use the exact runtime
 * type, so a subclass of a registered type is not matched, and each delegate also receives this
 * converter instance.
 */
using System;
using System.Collections.Generic;
using DravoNia.Imaging;
using DravoNia.Recipe.Interface;
using DravoNia.Recipe.Models;

#pragma warning disable 1591
namespace DravoNia.Recipe
{
    public class RecipeConverter
    {
        private System.Collections.Generic.Dictionary<System.Type, ConvertRecipe> converters = new System.Collections.Generic.Dictionary<Type, ConvertRecipe>();
        private System.Collections.Generic.Dictionary<System.Type, CanConvertCheck> converterChecks = new Dictionary<Type, CanConvertCheck>();

        public delegate IRecipe ConvertRecipe( IRecipe toConvert, RecipeConverter converter );
        public delegate bool CanConvertCheck( IRecipe toCheck, RecipeConverter converter );

        public bool CanConvert( IRecipe recipe )
        {
            // Needs both a registered check and its approval; a null recipe throws
            // NullReferenceException at GetType.
            return converterChecks.ContainsKey( recipe.GetType() ) && converterChecks[ recipe.GetType() ]( recipe, this );
        }
        public void Register<RecipeType>(ConvertRecipe converter, CanConvertCheck conversionCheck) where RecipeType : IRecipe
        {
            Type type = typeof( RecipeType );
            // The first registration for a type wins; later calls leave existing entries in place,
            // each dictionary checked on its own.
            if (!converters.ContainsKey( type ))
                converters.Add( type, converter );
            if ( !converterChecks.ContainsKey(type))
                converterChecks.Add( type, conversionCheck );
        }
        public IRecipe Convert( IRecipe recipe )
        {
            if ( CanConvert( recipe ) )
                return converters[ recipe.GetType() ]( recipe, this );
            // Null means no check is registered for the exact type or the check rejected the
            // recipe.
            return null;
        }
    }
}
#pragma warning restore 1591
