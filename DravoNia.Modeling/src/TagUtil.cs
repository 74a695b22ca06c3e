/*
 * Reads typed values from a model's Tags by key and returns a default when the key is absent: null
 * for classes, new T() for structs, and an empty string from GetStringTag. A stored value of
 * another type makes the cast throw InvalidCastException.
 */
using System;

namespace DravoNia.Modeling {
	public static class TagUtil {

		public const string ChannelColor = "Color";
        public const string CombinedChannelTag = "SelectedCombinedChannel";
		

		public static string GetStringTag( IModel tagSource, string tag ) {
			return GetTag<string>( tagSource, tag ) ?? string.Empty;
		}

		public static T GetTagStruct<T>( IModel tagSource, string tag ) where T : struct {
			var tags = tagSource.Tags;
			if ( !tags.Contains( tag ) )
				return new T();

			return (T)( tags[tag] );
		}

		public static T GetTag<T>( IModel tagSource, string tag ) where T : class {
			var tags = tagSource.Tags;
			if ( !tags.Contains( tag ) )
				return null;
			
			return (T)( tags[tag] );
		}	
	}
}
