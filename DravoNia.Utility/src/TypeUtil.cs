using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml.Serialization;
using System.Xml.XPath;


namespace DravoNia.Utility
{
	/// <summary>Utilities for working with types, type names and when necessary, reflection.</summary>
	/// <remarks>TypeUtil is a bit of a grab-back for all sorts of useful kludges for working around the less useful errors you can run into using C# with reflection, .Net serialization and generally dealing with types in a dynamic environment.</remarks>
	public static class TypeUtil
	{
		/// <summary>delegate to set a client-specified property value.</summary>
		/// <typeparam name="T">the type of object with the property.</typeparam>
		/// <param name="value">the value to set.</param>
		public delegate void SetPropertyDelegate<T>(T value);

		/// <summary>delegate to get a client-specified property value.</summary>
		/// <typeparam name="T">the type of object with the property.</typeparam>
		public delegate T GetPropertyDelegate<T>();

		private static LogMessenger Msg = new LogMessenger("TypeUtil");
		private static Hashtable typeHash = new Hashtable();

		internal static readonly string[] NumericTypes = new string[]
		{
				"bool", "char",
				"byte", "sbyte", "short", "ushort", "int", "uint", "long", "ulong",
				"float", "double", "decimal"
		};

		/// <summary>Common object-member flags for a public instance data field or property.</summary>
		public const BindingFlags
			PublicObjectMembers = BindingFlags.Instance | BindingFlags.Public;

		/// <summary>Common object-member flags for an instance data field or property.</summary>
		public const BindingFlags
			ObjectMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Common flags for a public class and inherited static data field or property.</summary>
		/// <remarks>NOTE: FlattenHierarchy returns inherited static members as well as those on the exact type, though you cannot get values of inherited static members. Use <see cref="PublicStaticMembersExactType"/> if you just want static members on the exact type.</remarks>
		public const BindingFlags
			PublicStaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;

		/// <summary>Common flags for a public exact-type static data field or property.</summary>
		public const BindingFlags	// be sure to apply this to a Type and not an instance of an object
			PublicStaticMembersExactType = BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public;

		/// <summary>Common flags for a class and inherited static data field or property.</summary>
		public const BindingFlags
			StaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		/// <summary>Common flags for a public instance or inherited static data field or property.</summary>
		public const BindingFlags
			PublicMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;

		/// <summary>Common flags for a public or non-public class data field or property.</summary>
		public const BindingFlags
			AllMembersExactType = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>Common flags for a public or non-public class and/or inherited data field or property.</summary>
		public const BindingFlags
			AllMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		/// <summary>Use this constant when doing string comparisons and type checks.</summary>
		/// <example><code>if( TypeUtil.NullString == s ) ...</code></example>
		public const string NullString = "null";

		/// <summary>Wrapper around <see cref="Attribute.GetCustomAttribute"/>/<see cref="Attribute.GetCustomAttributes(MemberInfo)"/> for extended types. Provided for shorthand; when fewer generic casts are needed (like you know the return value can only be of the requested type) these can just be replaced with base static method calls (maybe with a specified type instead of generics). You'll want to do this to improve performance if you're after raw speed.</summary>
		/// <typeparam name="T">The attribute type to find.</typeparam>
		/// <param name="element">The MemberInfo element such as Assembly, or Parameter[] object to search.</param>
		/// <returns>First T attribute found on the element, if any. (Seee note)</returns>
		/// <remarks>In normal usage, you should really handle an enumeration via GetCustomAttributes to allow for multiple occurrances and more elaborate discovery patterns.</remarks>
		public static T GetCustomAttribute<T>( this MemberInfo element ) where T : Attribute
		{
			return (T) (object) Attribute.GetCustomAttribute( element, typeof( T ) );
		}

		/// <summary>Wrapper around <see cref="Attribute.GetCustomAttribute"/>/<see cref="Attribute.GetCustomAttributes(MemberInfo)"/>.</summary>
		/// <typeparam name="T">The attribute type to find.</typeparam>
		/// <param name="element">The MemberInfo element such as Assembly, or Parameter[] object to search.</param>
		/// <returns>First T attribute found on the element, if any.</returns>
		/// <remarks>In normal usage, you should really handle an enumeration via GetCustomAttributes to allow for multiple occurrances and more elaborate discovery patterns.</remarks>
		/// <see cref="GetCustomAttributes{T}(MemberInfo)"/>
		public static T GetCustomAttribute<T>( this ParameterInfo element ) where T : Attribute
		{
			return (T) (object) Attribute.GetCustomAttribute( element, typeof( T ) );
		}

		/// <summary>Wrapper around <see cref="Attribute.GetCustomAttribute"/>/<see cref="Attribute.GetCustomAttributes(MemberInfo)"/> for extended types. Provided for shorthand; when fewer generic casts are needed (like you know the return value can only be of the requested type) these can just be replaced with base static method calls (maybe with a specified type instead of generics). You'll want to do this to improve performance if you're after raw speed.</summary>
		/// <typeparam name="T">The attribute type to find.</typeparam>
		/// <param name="element">The MemberInfo element such as Assembly, or Parameter[] object to search.</param>
		/// <returns>first 0 or more T attributes found on the element; might be an empty IEnumerable set.</returns>
		/// <remarks>In normal usage, you should really handle an enumeration via GetCustomAttributes to allow for multiple occurrances and more elaborate discovery patterns.</remarks>
		public static IEnumerable<T> GetCustomAttributes<T>( this MemberInfo element ) where T : Attribute
		{
			return (IEnumerable<T>) (object) Attribute.GetCustomAttributes( element, typeof( T ) );
		}

		/// <summary>Wrapper around <see cref="Attribute.GetCustomAttribute"/>/<see cref="Attribute.GetCustomAttributes(MemberInfo)"/> for extended types. Provided for shorthand; when fewer generic casts are needed (like you know the return value can only be of the requested type) these can just be replaced with base static method calls (maybe with a specified type instead of generics). You'll want to do this to improve performance if you're after raw speed.</summary>
		/// <typeparam name="T">The attribute type to find.</typeparam>
		/// <param name="element">The MemberInfo element such as Assembly, or Parameter[] object to search.</param>
		/// <returns>first 0 or more T attributes found on the element; might be an empty IEnumerable set.</returns>
		/// <remarks>In normal usage, you should really handle an enumeration via GetCustomAttributes to allow for multiple occurrances and more elaborate discovery patterns.</remarks>
		/// <see cref="GetCustomAttributes{T}(MemberInfo)"/>
		public static IEnumerable<T> GetCustomAttributes<T>( this ParameterInfo element ) where T : Attribute
		{
			return (IEnumerable<T>) (object) Attribute.GetCustomAttributes( element, typeof( T ) );
		}

		/// <summary>Determines if a given type is numeric.</summary>
		/// <param name="type">The type to check.</param>
		/// <returns>true if it's a valid numberic (integer or floating-point) type; otherwise false.</returns>
		/// <seealso cref="TypeUtil.IsNumeric(string)"/>
		public static bool IsNumeric( Type type )
		{
			return IsNumeric( type.Name );
		}

		/// <summary>Determines if a given type reference is numeric.</summary>
		/// <param name="typeName">The fully-qualified or intrinsic type name to check.</param>
		/// <returns>true if it's a numeric (integer or floating-point) type; otherwise false.</returns>
		/// <seealso cref="TypeUtil.IsNumeric(Type)"/>
		public static bool IsNumeric( string typeName )
		{
			return GetStandardTypeName( typeName ) != null;
		}

		/// <summary>Determines the full type name based on an intrinsic or abbreviated type string.</summary>
		/// <param name="typeName">the type string to check. Can be intrinsic C# types (such as bool) or fully-qualified like System.Boolean; can use and with * reference pointers also.</param>
		/// <returns>valid type name, or null if this type string cannot be proven as a System type.</returns>
		public static string GetStandardTypeName( string typeName )
		{
			// remove pointer or reference indicators:
			typeName = typeName.Trim().Trim( '*', '&' );

			// map intrinsic types to .Net framework types. Numerics MUST be found, other well-known types should be typical .net intrinsics:
			switch( typeName )
			{
				case "bool" :
					return "System.Boolean";

				case "char" :
					return "System.Char";

				case "sbyte" :
					return "System.SByte";

				case "byte" :
					return "System.Byte";

				case "short" :
					return "System.Int16";

				case "ushort" :
					return "System.UInt16";

				case "int" :
					return "System.Int32";

				case "uint" :
					return "System.UInt32";

				case "long" :
					return "System.Int64";

				case "ulong" :
					return "System.UInt64";

				case "float" :
					return "System.Single";

				case "double" :
					return "System.Double";

				case "decimal" :
					return "System.Decimal";

				// aliases:
				case "Decimal" :
					return "System.Decimal";

				case "System.Decimal" :
					return "System.Decimal";

				default :
				{
					// see if this is a fully qualified type, else assume the .Net primitive:
					if( !typeName.StartsWith( "System." ) )
					{
						typeName = "System." + typeName;
					}

					// now return the full type name:
					Type test = Type.GetType( typeName );
					if( test == null || !test.IsPrimitive )
					{
						return null;
					}
					return typeName;
				}
			}
		}

		/// <summary>Provides a mapping from complete type names to common, language-standsrd reference types.</summary>
		/// <remarks>This is the same as <see cref="GetStandardTypeName"/>, except it returns C#-style types rather than fully-qualified types.</remarks>
		/// <seealso cref="TypeUtil.GetStandardTypeName"/>
		public static string GetCommonTypeName( string typeName )
		{
			// quick out for basic numeric types:
			if( Array.IndexOf( NumericTypes, typeName ) != -1 )
			{
				return typeName;
			}

			// need full type name verification (don't want VB.Net names).
			if( !typeName.StartsWith( "System." ) )
			{
				typeName = "System." + typeName;
			}

			switch( typeName )
			{
				case "System.Boolean" :
					return "bool";

				case "System.Char" :
					return "char";

				case "System.SByte" :
					return "sbyte";

				case "System.Byte" :
					return "byte";

				case "System.Int16" :
					return "short";

				case "System.UInt16" :
					return "ushort";

				case "System.Int32" :
					return "int";

				case "System.UInt32" :
					return "uint";

				case "System.Int64" :
					return "long";

				case "System.UInt64" :
					return "ulong";

				case "System.Single" :
					return "float";

				case "System.Double" :
					return "double";

				case "System.Decimal" :
					return "decimal";

				default :
					return null;
			}
		}

		/// <summary>parses a numeric type using an object instance of the type, and an optional fallback value.</summary>
		/// <param name="typeName">Valid Numeric type name; can be intrinsic or fully qualified and can include pointer or reference operators (which are ignored).</param>
		/// <param name="val">the string representation to convert.</param>
		/// <exception cref="System.FormatException">Thrown when parsing fails.</exception>
		/// <returns>an object of the requested typeName, or null if the val string is null.</returns>
		public static object ParseNumeric( string typeName, string val )
		{
			if( val == null )
			{
				return null;
			}
			if( typeName == null )
			{
				throw new ArgumentNullException( "typeName" );
			}

			return ParseNumeric( typeName, val, new FormatException( string.Format( "Unable to parse '{0}' as a {1}.", val, typeName ) ) );
		}

		/// <summary>parses a numeric type using an object instance of the type, and an optional fallback value.</summary>
		/// <param name="typeName">Valid Numeric type name; can be intrinsic or fully qualified and can include pointer or reference operators (which are ignored).</param>
		/// <param name="val">the string representation to convert.</param>
		/// <param name="fallback">Value to return if parsing fails. If this is an exception object, it is thrown if parsing fails.</param>
		/// <exception cref="System.FormatException">Thrown when parsing fails.</exception>
		/// <returns>an object of the requested typeName, or null if the val string is null.</returns>
		public static object ParseNumeric( string typeName, string val, object fallback )
		{
			return ParseNumeric( Type.GetType( GetStandardTypeName( typeName ) ), val, fallback );
		}

		/// <summary>parses a numeric type using a type object and optional fallback value.</summary>
		/// <param name="valueType">Valid Numeric type; cannot be null.</param>
		/// <param name="val">the string representation to convert.</param>
		/// <exception cref="System.FormatException">Thrown when parsing fails.</exception>
		/// <returns>an object of the requested valueType, or null if the val string is null.</returns>
		/// <remarks>On error, if the fallback parameter is an exception object, that exception is thrown. If fallback is any other object value, it's returned. If fallback is missing altogether, an exception is thrown.</remarks>
		public static object ParseNumeric( Type valueType, string val )
		{
			if( val == null )
			{
				return null;
			}
			if( valueType == null )
			{
				throw new ArgumentNullException( "valueType" );
			}

			return ParseNumeric( valueType, val, new FormatException( string.Format( "Unable to parse '{0}' as a {1}.", val, valueType.Name ) ) );
		}

		/// <summary>parses a numeric type using a type object and optional fallback value.</summary>
		/// <param name="valueType">Valid Numeric type; cannot be null.</param>
		/// <param name="val">the string representation to convert.</param>
		/// <param name="fallback">Value to return if parsing fails. If this is an exception object, it is thrown if parsing fails.</param>
		/// <exception cref="System.FormatException">Thrown when parsing fails.</exception>
		/// <returns>an object of the requested valueType, or null if the val string is null.</returns>
		/// <see cref="ParseNumeric(Type,string)"/>
		public static object ParseNumeric( Type valueType, string val, object fallback )
		{
			if( val == null )
			{
				return null;
			}
			if( valueType == null )
			{
				throw new ArgumentNullException( "valueType" );
			}

			// handle the one exception:
			if( valueType == typeof( string ) )
			{
				return val;
			}

			// check parameters:
			if( !IsNumeric( valueType.Name ) )
			{
				throw new ArgumentException( valueType.Name + " is not a valid numeric value type." );
			}

			// try to parse. We want it to be fast, so we'll specifically handle the following cases:
			//  primitives .Parse(string) exact call: returns an object
			//  primitives .Parse(string, NumberStyles.HexNumber) exact call: returns an object
			//  all other types parse(string val) (ie decimal)
			// All other types (and non-direct .Parse(string) calls) can be handled later with the Parse method.
			//
			// We do pre-process Booleans in that we'll support int as booleans (0=false, non-zero=true), but other than
			// that we'll fully delegate.
			try
			{
				// see if we want to parse hex numbers:
				if( val.StartsWith( "0x" ) )
				{
					// use the two-parameter Parse call with NumberStyles.HexNumber:
					MethodInfo method = valueType.GetMethod( "Parse", new Type[] { typeof( string ), typeof( NumberStyles ) } );
					return method.Invoke( null, new object[] { val.Substring( 2 ), NumberStyles.HexNumber } );
				}
				else
				{
					// use the single parameter Parse call to catch nearly everything:
					MethodInfo method = valueType.GetMethod( "Parse", new Type[] { typeof( string ) } );
					return method.Invoke( null, new object[] { val } );
				}
			}
			catch( TargetInvocationException ex )
			{
				if( GetStandardTypeName( valueType.Name ) == "System.Boolean" )
				{
					// special case for int-as-boolean:
					try
					{
						return ( int.Parse( val ) != 0 );
					}
					catch
					{
					}
				}

				// convert to an exception, if we can:
				Exception fallbackExcept = fallback as Exception;
				if( fallbackExcept != null )
				{
					fallbackExcept.Data.Add( "DravoNia.Utility.TypeUtil.ParseNumeric: Parse target invocation exception", ex.InnerException );
					throw( fallbackExcept );
				}

				// print a message and return the default:
				if( ex.InnerException != null )
				{
					Msg.DebugWithData( "ParseNumeric target invocation failed:", ex.InnerException );
				}

				// else last-ditch effort returns the default:
				return fallback;
			}
		}

		/// <summary>Last-ditch parse that theoretically can parse any type of object using an invoked Parse method (as would be used for intrinsic types like Int32) or explicit string constructor (which will work for types like string or URI).</summary>
		/// <param name="type">System.Type to parse; cannot be null.</param>
		/// <param name="val">the value to parse; if null, null is always returned.</param>
		/// <returns>the result of <see cref="Parse(Type,string,object)"/>; this usually works. Returns null on error or if val is null.</returns>
		/// <exception cref="System.ArgumentException">type is null, type is not numeric and has no Parse method or string constructor</exception>
		public static object Parse( Type type, string val )
		{
			if( val == null )
			{
				return null;
			}
			if( type == null )
			{
				throw new ArgumentNullException( "valueType" );
			}

			return Parse( type, val, new FormatException( string.Format( "Unable to parse '{0}' as a {1}.", val, type.Name ) ) );
		}

		/// <summary>Last-ditch parse that theoretically can parse any type of object using an invoked Parse method (as would be used for intrinsic types like Int32) or explicit string constructor (which will work for types like string or URI).</summary>
		/// <param name="type">System.Type to parse. If this is null, the fallback param is examined; if fallback is an exception it is thrown, otherwise the fallback value is returned.</param>
		/// <param name="val">the value to parse; if null, null is always returned.</param>
		/// <param name="fallback">an exception to throw, or a value to return from the method, on error.</param>
		/// <returns>the result of a Parse invocation or creation of a new instance of the object using a string constructor.</returns>
		/// <exception cref="System.ArgumentException">type is null, type is not numeric and has no Parse method or string constructor</exception>
		public static object Parse( Type type, string val, object fallback )
		{
			Exception excPassed = fallback as Exception;
			Exception mostSignificant = null;

			if( val == null )
			{
				return null;
			}

			if( type == null )
			{
				if( excPassed != null )
					throw excPassed;
				return fallback;
			}

			// handle the one exception:
			if( type == typeof( string ) )
			{
				return val;
			}

			// else try to use the built-in parse methods first:
			try
			{
				if( IsNumeric( type.Name ) )
				{
					return ParseNumeric( type, val );
				}
			}
			catch( FormatException ex )
			{
				mostSignificant = ( object) ex == ( object) excPassed ? ex.InnerException : ex;
			}

			// in theory, every type can be supported
			try
			{
				// try the Parse Method (we want speed, so try with a single parameter-string Parse):
				//  (to handle all the other constructs we could also try two-strings, etc., but this
				//   is really only needed for string construction)
				MethodInfo method = type.GetMethod( "Parse", new Type[] { typeof( string ) } );

				// try a string constructor if there's no Parse method:
				if( method == null )
				{
					// could be expensive in some cases, but attempt to find a string constructor:
					ConstructorInfo constructor = type.GetConstructor( new Type[] { typeof( string ) } );
					if( constructor == null )
					{
						throw new ArgumentException( "Type does not have a valid Parse method or string ctor" );
					}

					// invoke the constructor and return the object:
					return constructor.Invoke( new object[] { val } );
				}

				// invoke the Parse method and return the result:
				return method.Invoke( null, new object[] { val } );
			}
			catch( AmbiguousMatchException )
			{
				// ok, there's a parse method, but it's ambiguous so do Yet Another Search:
				MethodInfo[] methods = type.GetMethods( BindingFlags.Static );
				foreach( MethodInfo method in methods )
				{
					if( method.Name == "Parse" )
					{
						ParameterInfo[] parameters = method.GetParameters();
						if( parameters.Length == 1 && parameters[0].ParameterType == typeof( string ) )
						{
							try
							{
								return method.Invoke( null, new object[] { val } );
							}
							catch( TargetInvocationException we )
							{
								// eat it; we'll throw on final failure if there was no earlier successful match
								if( mostSignificant == null ) mostSignificant = we.InnerException;
							}
						}
					}
				}
			}
			catch( TargetException te )
			{
				if( mostSignificant == null ) mostSignificant = te;
			}
			catch( TargetInvocationException tie )
			{
				if( mostSignificant == null ) mostSignificant = tie.InnerException;
			}

			// invocation of a constructor or the default Parse method failed:
			if( excPassed != null )
			{
				excPassed.Data.Add( "DravoNia.Utility.TypeUtil.Parse: first encountered exception", mostSignificant );
				throw excPassed;
			}

			if( mostSignificant != null )
				Msg.DebugWithData( "Parse failed:", mostSignificant );

			// else last-ditch effort returns the default:
			return fallback;
		}

		/// <summary>Determines if a specific type is a simple numeric or string-type (not an object or struct).</summary>
		/// <returns>true if type is null, is an enumeration type, or is a numeric or string/object type; false otherwise.</returns>
		/// <remarks>this should handle the standard types for databinding, etc., since they should have ITypeConverter definitions (or not matter).</remarks>
		public static bool IsSimple( Type type )
		{
			// check parameters:
			if( type == null )
			{
				throw new ArgumentNullException( "type" );
			}

			// return success for enums, strings and objects (or numbers to be safe):
			return ( IsNumeric( type ) || type.IsEnum || type == typeof( string ) || type == typeof( object ) );
		}

		/// <summary>Provides a method to reflectively search for a particular class. Optimized to check the exact assembly name first based on the filename.</summary>
		/// <param name="typeName">the fully-qualified type name to search. Type names should match a namespace name for best results, and if they don't, could result in the framework iterating over all classes in all the assemblies until a class with the specified name is found (VERY slow!).</param>
		/// <param name="includeLowerCaseDlls">if true, includes DLLs whose name begins with a lower case letter (ie, COM libraries, system libraries, etc). Running with this set to true will invoke Load on every library name in the application path, which could theoretically be a lot. This does not affect COM libraries that aren't loaded.</param>
		/// <returns>null if not found or a valid System.Type otherwise.</returns>
		public static Type FindType( string typeName, bool includeLowerCaseDlls = false)
		{
			if( typeName == null ) throw new ArgumentNullException( "typeName" );
			if( typeName == "" ) throw new ArgumentOutOfRangeException( "typeName" );

			if( typeName == "SVCell.MainGUI.Controls.ZTRange" )
				return null;
			if( typeName == "SVCell.MainGUI.Modules.StitchAlignment" )
				typeName = "DravoNia.Imaging.Codecs.StitchAlignment";
			if( typeName.StartsWith( "KeyValuePairOf" ) )
				return null;

			try
			{
				// see if it has a '.' in the name and we get it back easy:
				Type t = Type.GetType( typeName, false, true );
				if( t != null )
				{
					return t;
				}

				// see if this is a qualified type:
				bool isQual = ( typeName.IndexOf( '.' ) != -1 );

				// get an index of currently loaded assemblies (which we'll want to check anyway):
				Assembly[ ] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
				List<string> loadedFiles = new List<string>( loadedAssemblies.Length );

				// check for a fully qualified type name:
				if( isQual )
				{
					// iterate over all loaded assemblies and see if one of them has the type:
					foreach( Assembly assemb in loadedAssemblies )
					{
						if( !assemb.IsDynamic )
						{
							// see if it works "as is":
							t = assemb.GetType( typeName );
							if( t != null )
							{
								return t;
							}

							// didn't match; stash for use in case we strip off a type name and look again:
							loadedFiles.Add( assemb.Location );
						}
					}
				}

				// get the base name (if they didn't specify a fully-qualified name):
				string baseName = getTypeBaseName( typeName );

				// as a final alternative, look in all loaded assemblies for the type base match:
				t = getTypeFromAssembly( baseName, loadedAssemblies, loadedFiles );
				if( t != null )
				{
					return t;
				}

				// alternate app domains are safer than iterating over the current domain, but are slower:
				AppDomain bindingDomain = AppDomain.CreateDomain( "Search Domain" );

				// get the app path:
				string path = Runtime.GetGlobalProp( "AppPath" ) as string;
				if( path == null )
				{
					path = Path.GetDirectoryName( ( Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly() ).GetModules()[0].FullyQualifiedName );
				}

				// iterate over possible libraries to find the assembly. This should be optimized somehow: the assembly/type relationships
				// should be cataloged somewhere, but we should at least check all loaded assemblies first. Note that unless the user
				// specifies to do so, we won't try to FindType in unmanaged COM DLLs (they're commonly used for native utilities, MS
				// components like libxml or IMGDECMP.DLL, etc).
				foreach( string fn in Directory.GetFiles( path, "*.dll" ) )
				{
					string simpleFileName = Path.GetFileNameWithoutExtension( fn );
					try
					{
						if( ( includeLowerCaseDlls || !char.IsLower( simpleFileName, 0 ) ) && loadedFiles.IndexOf( fn ) == -1 && IsComDll( fn ) )
						{
							// load the assembly:
							Assembly assemb = bindingDomain.Load( simpleFileName );

							// fast check for qualified name:
							if( isQual )
							{
								t = assemb.GetType( typeName );
								if( t != null )
								{
									AppDomain.Unload( bindingDomain );
									Runtime.GCFullCollect();
									return t;
								}
							}
							else
							{
								// check all types in the assembly until we get a match:
								Type[ ] types = assemb.GetTypes();
								foreach( Type t2 in types )
								{
									if( t2.FullName == typeName || t2.FullName.EndsWith( "." + typeName ) || t2.FullName.EndsWith( "+" + typeName ) )
									{
										AppDomain.Unload( bindingDomain );
										Runtime.GCFullCollect();
										return t2;
									}
								}
							}
						}
					}
					catch( Exception ex )
					{
						if( !( ex is BadImageFormatException || ex is FileNotFoundException ) )
						{
							Msg.DebugWithData( "Unable to find type " + typeName + " in " + simpleFileName, ex );
						}
					}
				}

				AppDomain.Unload( bindingDomain );
				Runtime.GCFullCollect();
			}
			catch( Exception ex )
			{
				Msg.DebugWithData( "Error searching for type " + typeName, ex );
			}

			Msg.Debug( "Unable to find type " + typeName );
			return null;
		}

		/// <summary>Determines if the specified file is a COM library.</summary>
		/// <param name="path">the path to the file to check.</param>
		public static bool IsComDll( string path )
		{
			FileStream fs = null;
			try
			{
				fs = File.OpenRead(path);
				BinaryReader reader = new BinaryReader(fs);
				fs.Position = 0x3C;
				long newHeader = reader.ReadUInt32();
				fs.Position = newHeader + 4;
				uint type = reader.ReadUInt16();
				long start = ( type == 0x8664 ) ? 0x70 : 0x60;
				fs.Position = newHeader + 24 + start + 0x70;
				type = reader.ReadUInt32();
				return ( type != 0 );
			}
			catch
			{
			}
			finally
			{
				if( fs != null )
				{ 
					fs.Close();
				}
			}
			return false;
		}

        #region Assembly Search Utilities

        /// <summary>Attempts to find a type in an assembly given a reduced type base name.</summary>
        /// <param name="typeName">Expected type base name. Should not be fully-qualified.</param>
        /// <param name="loadedAssemblies">An array of assemblies in the application domain to examine. If a match is found, it is cached.</param>
        /// <param name="loadedFiles">File locations for or all assemblies, so that files can be examined  after the assembly search space is exhausted. If a file isn't loaded into the application domain, it adds it to the list.</param>
        private static Type getTypeFromAssembly( string typeName, Assembly[ ] loadedAssemblies, List<string> loadedFiles )
        {
            if( typeHash.ContainsKey( typeName ) )
            {
                return (Type) typeHash[ getTypeBaseName( typeName ) ];
            }

            // check all loaded assemblies (we can't unload them anyway because we've already loaded it):
            foreach( Assembly assemb in loadedAssemblies )
            {
                if( !assemb.IsDynamic )
                {
                    try
                    {
                        Type[ ] types = assemb.GetTypes();
                        foreach( Type t in types )
                        {
                            if( t.FullName == typeName || t.FullName.EndsWith( "." + typeName ) || t.FullName.EndsWith( "+" + typeName ) )
                            {
                                lock( typeHash )
                                {
                                    if( !typeHash.ContainsKey( typeName ) )
                                    {
                                        typeHash.Add( typeName, t );
                                    }
                                }

                                return t;
                            }
                        }

                        loadedFiles.Add( assemb.Location );
                    }
                    catch( Exception ex )
                    {
                        Msg.DebugWithData( "Unable to find type " + typeName + " in " + assemb.GetName().Name, ex );
                    }
                }
            }

            lock( typeHash )
            {
                if( !typeHash.ContainsKey( typeName ) )
                {
                    typeHash.Add( typeName, null );
                }
            }
            return null;
        }

        /// <summary>Strips the namespace from a type name.</summary>
        /// <param name="fullTypeName">the type name, qualified or not.</param>
        /// <returns>the part after the last '.', or the whole name if there is no such part.</returns>
        private static string getTypeBaseName( string fullTypeName )
        {
            int start = fullTypeName.LastIndexOf( '.' ) + 1;
            if( fullTypeName.LastIndexOf( '.' ) <= 0 )
            {
                return fullTypeName;
            }
            return fullTypeName.Substring( start );
        }

        /// <summary>Returns an array of members that have a specified attribute contained within.</summary>
        /// <typeparam name="T">the member type, based on MemberInfo}, such as FieldInfo, PropertyInfo, MethodInfo, etc.</typeparam>
        /// <param name="members">An array of MemberInfo values.</param>
        /// <param name="attribute">A System.Attribute type or null to match non-empty attribute lists.</param>
        /// <returns>An array of zero or more MemberInfo elements from the members array that have the attribute specified.</returns>
        public static T[ ] GetMembersWithAttribute<T>( T[ ] members, System.Type attribute ) where T : MemberInfo
        {
            List<T> list = new List<T>();
            foreach( T member in members )
            {
                if( member.GetCustomAttributes( attribute, true ).Length > 0 )
                {
                    list.Add( member );
                }
            }
            return list.ToArray();
        }

        /// <summary>Returns an array of members that have a specified attribute contained within.</summary>
        /// <typeparam name="T">the member type, based on MemberInfo}, such as FieldInfo, PropertyInfo, MethodInfo, etc.</typeparam>
        /// <param name="members">An array of MemberInfo values.</param>
        /// <param name="attributes">0 or more System.Attribute types to exclude - methods in members that have 0 or more of these exact attributes are excluded.</param>
        /// <returns>An array of zero or more MemberInfo elements that have no Attribute attributes</returns>
        public static T[ ] GetMembersWithoutAttributes<T>( T[ ] members, params Type[ ] attributes ) where T : MemberInfo
        {
            List<T> list = new List<T>();
            foreach( T field in members )
            {
                bool attrs = false;
                foreach( Type attrib in attributes )
                {
                    if( field.GetCustomAttributes( attrib, true ).Length > 0 )
                    {
                        attrs = true;
                        break;
                    }
                }
                if( !attrs )
                {
                    list.Add( field );
                }
            }
            return list.ToArray();
        }

        #endregion

        #region IndexedAccess Access Methods

        /// <summary>Gets the current value of the specified field on an object - no exception is ever thrown on error, the case-insensitive field name <see cref="Missing.Value"/> is returned instead. </summary>
        /// <param name="objOrType">Either an object instance or a Type reference (to retrieve a static member. </param>
        /// <param name="field">A string naming the data or constant member to retrieve.</param>
        /// <returns>The <see cref="Missing.Value"/> if there's no matching data or constant field member, otherwise the field's value (which could, of course, be a legitmate null reference).</returns>
        /// <example>string s = TypeUtil.GetFieldValue(someObj, "title").ToString();</example>
        public static object GetFieldValue( object objOrType, string field )
        {
            return GetFieldValue( objOrType, field, Missing.Value );
        }

        /// <summary>Gets the current value of the specified field on an object - no exception is ever thrown on error. </summary>
        /// <param name="objOrType">Either an object instance or a Type reference (to retrieve a static member).</param>
        /// <param name="field">A string naming the data or constant member to retrieve.</param>
        /// <param name="ifMissing">The value of the field (only the display value if the property is ReadOnly or non-displayable in a PropertyGrid).</param>
        /// <returns></returns>
        public static object GetFieldValue( object objOrType, string field, object ifMissing )
        {
            if( objOrType == null )
                return ifMissing;
            object obj; Type type;
            Decode( objOrType, out obj, out type );

            // get the field info with case-insensitive names, as we normally want for the UI:
            FieldInfo fi = type.GetField( field,
                ( BindingFlags.IgnoreCase
                | BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.Instance
                | BindingFlags.Static
                | BindingFlags.FlattenHierarchy ) );
            if( fi == null )
                return ifMissing;

            try
            {
                return fi.GetValue( obj );
            }
            catch( Exception )
            {
                return ifMissing;
            }
        }

        /// <summary>Attempts to set the value of a field by name.</summary>
        /// <param name="objOrType">The object or type on which to set the value.</param>
        /// <param name="field">The field name to set.</param>
        /// <param name="value">The value to set.</param>
        /// <remarks>This is a no-throw implementation; it returns false if the field isn't valid or access fails for any reason.</remarks>
        /// <returns>true on success, false on any field name or access error.</returns>
        public static bool SetFieldValue( this object objOrType, string field, object value )
        {
            if( objOrType == null )
                return false;
            object obj; Type type;
            Decode( objOrType, out obj, out type );

            // get the field info with case-insensitive names, as we normally want for the UI:
            FieldInfo fi = type.GetField( field,
                ( BindingFlags.IgnoreCase
                | BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.Instance
                | BindingFlags.Static
                | BindingFlags.FlattenHierarchy ) );
            if( fi == null )
                return false;

            // try to set the value:
            try
            {
                if( value != null && !fi.FieldType.IsAssignableFrom( value.GetType() ) )
                {
                    value = TypeUtil.Parse( fi.FieldType, value.ToString(), null );
                    if( value == null )
                        return false;
                }
                fi.SetValue( obj, value );
            }
            catch( Exception )
            {
                return false;
            }
            return true;
        }

        /// <summary>Attempts to clear the value of a field by name.</summary>
        /// <remarks>This is a no-throw implementation; it returns false if the property isn't valid or access fails for any reason.</remarks>
        /// <returns>true on success, false on any property name or access error.</returns>
        /// <remarks>Currently this function clears structs and classes to new instances. Non-special object types are set to null.</remarks>
        public static bool ClearFieldValue( object objOrType, string field )
        {
            if( objOrType == null )
                return false;
            object obj; Type type;
            Decode( objOrType, out obj, out type );

            // get the field info with case-insensitive names, as we normally want for the UI:
            FieldInfo fi = type.GetField( field,
                ( BindingFlags.IgnoreCase
                | BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.Instance
                | BindingFlags.Static
                | BindingFlags.FlattenHierarchy ) );
            if( fi == null )
                return false;

            // try to clear the value:
            try
            {
                // set everything to its default values (or null)
                if( fi.FieldType.IsClass )
                {
                    fi.SetValue( obj, null );
                }
                else
                {
                    fi.SetValue( obj, Activator.CreateInstance( fi.FieldType ) );
                }
            }
            catch( Exception )
            {
                return false;
            }

            // success
            return true;
        }

        /// <summary>Determines if a PropertyInfo has a value that can be resolved.</summary>
        /// <param name="prop">System.Reflection.PropertyInfo to examine.</param>
        /// <returns>true if the property is not null, is readable and accepts no index parameters; false otherwise.</returns>
        private static bool PropertyHasValue( PropertyInfo prop )
        {
            return prop != null && prop.CanRead && prop.GetIndexParameters().Length == 0;
        }

        /// <summary>Gets the current value of the specified property on an object. </summary>
        /// <param name="objOrType">An object instance or a Type reference (to retrieve a static member. </param>
        /// <param name="property">A property to retrieve the value that can be via an int indexer using [n] syntax - no other index parameter types are supported.</param>
        /// <returns>The property's value (only the display value if the property is ReadOnly or non-displayable in a PropertyGrid).</returns>
        /// <example>string s = TypeUtil.GetPropertyValue(someObj, "Title").ToString();</example>
        public static object GetPropertyValue( object objOrType, string property )
        {
            return GetPropertyValue( objOrType, property, Missing.Value );
        }

        /// <summary>Gets the current value of the specified property on an object - no exception is ever thrown on error. </summary>
        /// <param name="objOrType">An object instance or a Type reference (to retrieve a static member. </param>
        /// <param name="property">A property to retrieve the value that can be via an int indexer using [n] syntax - no other index parameter types are supported.</param>
        /// <param name="ifMissing">The property value to return (only the display value if the property is ReadOnly or non-displayable in a PropertyGrid).</param>
        /// <returns></returns>
        public static object GetPropertyValue( object objOrType, string property, object ifMissing )
        {
            if( objOrType == null )
                return ifMissing;
            object obj; Type type;
            Decode( objOrType, out obj, out type );

            PropertyInfo pi = type.GetProperty( property,
                ( BindingFlags.IgnoreCase
                | BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.Instance
                | BindingFlags.Static
                | BindingFlags.FlattenHierarchy ) );
            if( !PropertyHasValue( pi ) )
                return ifMissing;

            try
            {
                return pi.GetValue( obj, null );
            }
            catch( Exception )
            {
                return ifMissing;
            }
        }

        /// <summary>Attempts to set the value of a property by name.</summary>
        /// <param name="objOrType">The object or type on which to set the value.</param>
        /// <param name="property">The property name to set.</param>
        /// <param name="value">The value to set.</param>
        /// <remarks>This is a no-throw implementation; it returns false if the property isn't valid or access fails for any reason.</remarks>
        /// <returns>true on success, false on any property name or access error.</returns>
        public static bool SetPropertyValue( object objOrType, string property, object value )
        {
            if( objOrType == null )
                return false;
            object obj; Type type;
            Decode( objOrType, out obj, out type );

            PropertyInfo pi = type.GetProperty( property,
                ( BindingFlags.IgnoreCase
                | BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.Instance
                | BindingFlags.Static
                | BindingFlags.FlattenHierarchy ) );
            if( pi == null )
                return false;
            if( !pi.CanWrite )
                return false;

            try
            {
                if ( value != null && !pi.PropertyType.IsAssignableFrom( value.GetType() ) )
                {
                    value = TypeUtil.Parse( pi.PropertyType, value.ToString(), null );
                    if ( value == null )
                        return false;
                }
                pi.SetValue( obj, value, null );
            }
            catch( Exception )
            {
                return false;
            }
            return true;
        }

        /// <summary>Attempts to clear the value of a property by name.</summary>
        /// <remarks>This is a no-throw implementation; it returns false if the property isn't valid or access fails for any reason.</remarks>
        /// <returns>true on success, false on any property name or access error.</returns>
        /// <remarks>Currently this function clears structs and classes to new instances. Non-special object types are set to null.</remarks>
        public static bool ClearPropertyValue( object objOrType, string property )
        {
            if( objOrType == null )
                return false;
            object obj; Type type;
            Decode( objOrType, out obj, out type );

            PropertyInfo pi = type.GetProperty(property,
                ( BindingFlags.IgnoreCase
                | BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.Instance
                | BindingFlags.Static
                | BindingFlags.FlattenHierarchy ) );
            if( pi == null )
                return false;
            if( !pi.CanWrite )
                return false;

            // try to clear the value:
            try
            {
                // set everything to its default values (or null)
                if( pi.PropertyType.IsClass )
                {
                    pi.SetValue( obj, null, null );
                }
                else
                {
                    pi.SetValue( obj, Activator.CreateInstance( pi.PropertyType ), null );
                }
            }
            catch( Exception )
            {
                return false;
            }

            // return success:
            return true;
        }

        /// <summary>Gets the values of all field members for a particular Type of Object or a live object instance - only copies readable values.</summary>
        /// <param name="objOrType">The object instance or Type</param>
        /// <param name="flags">A System.Reflection.BindingFlags argument - see comments for valid flags for FieldInfo.</param>
        /// <returns>A copy of the member values at the time of the call; no use will update this collection or the object - fixed snapshot.</returns>
        public static Dictionary<string, object> GetFieldValues( this object objOrType, BindingFlags flags )
        {
            Dictionary<string, object> results = new Dictionary<string, object>();
            if( objOrType == null )
                return results;

            // decode obj/type params:
            object obj; Type type;
            Decode( objOrType, out obj, out type );

            // get them inorder:
            FieldInfo[] fields = type.GetFields( flags );
            foreach( FieldInfo fi in fields )
            {
                try
                {
                    results[ fi.Name ] = fi.GetValue( obj );
                }
                catch( Exception )
                {
                    // continue
                }
            }
            return results;
        }

        /// <summary>Gets the values of all readable or gettable (method call) property members for a particular Type of Object or a live object instance.</summary>
        /// <param name="objOrType">The object instance or Type</param>
        /// <param name="flags">A System.Reflection.BindingFlags argument - see comments for valid flags for FieldInfo.</param>
        /// <returns>A copy of the member values at the time of the call; no use will update this collection or the object - fixed snapshot.</returns>
        public static Dictionary<string, object> GetPropertyValues( object objOrType, BindingFlags flags )
        {
            return GetPropertyValues( objOrType, flags, delegate ( string name, Exception x ) { return null; } );
        }

        /// <summary>Gets the values of all readable or gettable (method call) property members for a particular Type of Object or a live object instance.</summary>
        /// <param name="flags">A System.Reflection.BindingFlags argument - see comments for valid flags for FieldInfo.</param>
        /// <returns>A copy of the member values at the time of the call; no use will update this collection or the object - fixed snapshot.</returns>
        public static Dictionary<string, object> GetPropertyValues( object objOrType, BindingFlags flags, Func<string, Exception, object> onError )
        {
            Dictionary<string, object> results = new Dictionary<string, object>();
            if( objOrType == null )
                return results;

            object obj; 
            Type type;
            Decode( objOrType, out obj, out type );

            foreach( PropertyInfo pi in type.GetProperties( flags ) )
            {
                try
                {
                    if( PropertyHasValue( pi ) )
                    {
                        results[ pi.Name ] = pi.GetValue( obj, null );
                    }
                }
                catch( Exception x )
                {
                    if( onError != null )
                    { 
                    object val = onError( pi.Name, x );
                    if( val != null )
                    {
                        results[ pi.Name ] = val;
                    }
                    }
                }
            }
            return results;
        }

        /// <summary>Decodes an object/type pair to set properties.</summary>
        private static void Decode( object objOrType, out object obj, out Type type )
        {
            obj = null;
            type = objOrType as Type;
            if( type == null )
            {
                obj = objOrType;
                type = obj.GetType();
            }
        }
        #endregion

		#region Attributes Access Methods

        /// <summary>Determines if an attribute is assigned to a class.</summary>
        /// <param name="target">the on-which to search.</param>
        /// <param name="attributeType">the type of attribute to find associated with statcls.</param>
        /// <param name="inheritAttrs">true to include attributes inherited by statcls from base classes.</param>
        /// <returns>true if statcls has an attribute of type attrType, false otherwise.</returns>
        public static bool HasAttribute( System.Type target, System.Type attributeType, bool inheritAttrs )
		{
			if( target == null )
			{
				throw new ArgumentNullException( "target" );
			}
			if( attributeType == null )
			{
				throw new ArgumentNullException( "attributeType" );
			}

			return target.GetCustomAttributes( attributeType,  inheritAttrs ).Length > 0;
		}

		/// <summary>Gets the value of an attribute custom property from a static continuation class. Will test for null-safety.</summary>
		/// <param name="target">the on-which to search.</param>
		/// <param name="attributeType">the attribute type to find.</param>
		/// <param name="property">the name of the property on attributeType, such as "GlobalFunction" or "Name"; should not be empty.</param>
        /// <param name="inheritAttrs">if true, examines attributes inherited by statcls from its base classes.</param>
        /// <param name="inheritProps">if true, examines properties defined by attrType (or non-derived types) from the base types of attrType.</param>
		/// <returns>the property value of any matching attributes, or null if attributeType was not found or has no property named property.</returns>
		public static object GetAttributeProperty( System.Type target, System.Type attributeType, string property, bool inheritAttrs, bool inheritProps )
		{
			if( target == null )
			{
				throw new ArgumentNullException( "target" );
			}
			if( attributeType == null )
			{
				throw new ArgumentNullException( "attributeType" );
			}
			if( string.IsNullOrEmpty( property ) )
			{
				throw new ArgumentNullException( "property" );
			}

			// get all matching attributes:
			object[ ] attrs = target.GetCustomAttributes( attributeType, inheritAttrs );

			// find the first match which supports the property:
            BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | ( inheritProps ? BindingFlags.FlattenHierarchy : BindingFlags.DeclaredOnly);
			foreach( object attr in attrs )
			{
				PropertyInfo info = attributeType.GetProperty( property, bf );
				if( info != null )
				{
					object value = info.GetValue( attr, null );
					if( value != null )
					{
						return value;
					}
				}
			}

			// no valid property:
			return null;
		}

		/// <summary>Returns an array of the values of a named or positional constructor argument specified by an attribute with that argument applied to a language element.</summary>
		/// <param name="target">the class, method, etc. to search.</param>
		/// <param name="attributeType">A valid attribute type, such as System.ComponentModel.DesignerAttribute.</param>
		/// <returns>array of properties for all attributes of attributeType, or an empty array if there are none.</returns>
		public static object[ ] GetAttributeProperties( System.Reflection.Assembly target, Type attributeType )
		{
			if( target == null )
			{
				throw new ArgumentNullException( "target" );
			}
			if( attributeType == null )
			{
				throw new ArgumentNullException( "attributeType" );
			}

			// get attributes:
			object[ ] attrs = target.GetCustomAttributes( attributeType, false );
			ArrayList items = new ArrayList();
			BindingFlags bf = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public;
			foreach( object attr in attrs )
			{
				foreach( PropertyInfo info in attributeType.GetProperties( bf ) )
				{
					items.Add( info.GetValue( attr, null ) );
				}
			}

			// done!
			return items.ToArray();
		}

        /// <summary>Returns an array of the values of a named or positional constructor argument specified by an attribute with that argument applied to a language element.</summary>
        /// <param name="target">the class, method, etc. to search.</param>
        /// <param name="attributeType">A valid attribute type, such as System.ComponentModel.DesignerAttribute.</param>
        /// <param name="inheritAttrs">if true, examines attributes inherited by statcls from its base classes.</param>
        /// <param name="inheritProps">if true, examines properties defined by attrType (or non-derived types) from the base types of attrType.</param>
        /// <returns>array of properties for all attributes of attributeType, or an empty array if there are none.</returns>
        public static object[ ] GetAttributeProperties( Type target, Type attributeType, bool inheritAttrs, bool inheritProps )
        {
            if( target == null )
            {
                throw new ArgumentNullException( "target" );
            }
            if( attributeType == null )
            {
                throw new ArgumentNullException( "attributeType" );
            }

            // get attributes:
            object[ ] attrs = target.GetCustomAttributes( attributeType, inheritAttrs );
            ArrayList items = new ArrayList();
            BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | ( inheritProps ? BindingFlags.FlattenHierarchy : BindingFlags.DeclaredOnly);
            foreach( object attr in attrs )
            {
                foreach( PropertyInfo info in attributeType.GetProperties( bf ) )
                {
                    items.Add( info.GetValue( attr, null ) );
                }
            }

            // done!
            return items.ToArray();
        }
		#endregion

        #region Named Object Helpers

        /// <summary>Gets the value of the "Name" property or field for an object.</summary>
        /// <param name="obj">An object that has a "Name" member.</param>
        /// <returns>The value of the Name field or property, or null if none exists or the Name has no matching string representation.</returns>
        public static string GetName( object obj )
        {
            return GetName( obj, null );
        }

        /// <summary>Gets the value of the "Name" property or field for an object.</summary>
        /// <param name="obj">An object that has a "Name" member.</param>
        /// <param name="defaultValue">The default value to return if there's no "Name" field of Property.</param>
        /// <returns>The value of the Name field or property, or null if none exists or the Name has no matching string representation.</returns>
        public static string GetName( object obj, string defaultValue )
        {
            if( obj == null )
            {
                return null;
            }
            string output = GetPropertyValue( obj, "Name" ) as string;
            if( output == null )
            {
                output = GetFieldValue( obj, "Name" ) as string;
            }
            if( output != null )
            {
                return output;
            }
            return defaultValue;
        }

        /// <summary>Sets the Name property of a FrameworkElement.</summary>
        /// <param name="obj">An object that has a "Name" member.</param>
        /// <returns>True on success (the field or property was assigned), false if not. A name of an empty string is interpreted as explicitly clearing the name.</returns>
        public static bool SetName( object obj, string name )
        {
            if( SetPropertyValue( obj, "Name", name ) )
            {
                return true;
            }
            return SetFieldValue( obj, "Name", name );
        }

        #endregion

        #region Dynamic Delegate Generation

        /// <summary>Creates a strongly typed delegate to set a property value on an instance contained in a closure.</summary>
        /// <param name="type">Type of object to get a property for.</param>
        /// <param name="instance">An instance of a valid object type.</param>
        /// <param name="name">the name of the property to retrieve.</param>
        /// <returns>A typed delegate closure to set a property value.</returns>
        public static System.Delegate CreateSetPropertyDelegate( System.Type type, object instance, string name )
        {
            PropertyInfo info = type.GetProperty( name );
            return Delegate.CreateDelegate( typeof( SetPropertyDelegate<> ).MakeGenericType( info.PropertyType ), instance, type.GetProperty( name ).GetSetMethod(), true );
        }

        /// <summary>Creates a strongly typed delegate to set a static property value.</summary>
        /// <param name="type">Type of object to get a property for.</param>
        /// <param name="name">the name of the property to retrieve.</param>
        /// <returns>A static method.</returns>
        public static System.Delegate CreateSetPropertyDelegate( System.Type type, string name )
        {
            PropertyInfo info = type.GetProperty( name );
            return Delegate.CreateDelegate( typeof( SetPropertyDelegate<> ).MakeGenericType( info.PropertyType ), type.GetProperty( name ).GetSetMethod() );
        }

        /// <summary>Creates a strongly typed delegate to get a property value on an instance contained in a closure.</summary>
        /// <param name="type">Type of object to get a property for.</param>
        /// <param name="instance">An instance of a valid object type.</param>
        /// <param name="name">the name of the property to retrieve.</param>
        /// <returns>A typed delegate closure to get a property value.</returns>
        public static System.Delegate CreateGetPropertyDelegate( System.Type type, object instance, string name )
        {
            PropertyInfo info = type.GetProperty( name );
            return Delegate.CreateDelegate( typeof( GetPropertyDelegate<> ).MakeGenericType( info.PropertyType ), instance, type.GetProperty( name ).GetGetMethod(), true );
        }

        /// <summary>Creates a strongly typed delegate to get a static property value.</summary>
        /// <param name="type">Type of object to get a property for.</param>
        /// <param name="name">the name of the property to retrieve.</param>
        /// <returns>A typed method.</returns>
        public static System.Delegate CreateGetPropertyDelegate( System.Type type, string name )
        {
            PropertyInfo info = type.GetProperty( name );
            return Delegate.CreateDelegate( typeof( GetPropertyDelegate<> ).MakeGenericType( info.PropertyType ), type.GetProperty( name ).GetGetMethod() );
        }
        #endregion

        #region Nullable Serialization Helpers

        /// <summary>Adds a nullable object value to a SerializationInfo structure.</summary>
        /// <param name="name">the default name of the value; cannot be null (requires a key).</param>
        /// <param name="val">the object value to store; generally accepts anything except a null reference (which is interpreted as a request not to serialize). Note: the object must be marked serializable and be of a type also serializable.</param>
        /// <param name="info">the serialization info structure to store the object in.</param>
        /// <remarks>This function also registers itself as a real serialized object so that .Net knows to rebind the type on readback if need be.</remarks>
        public static void AddNullable( string name, object val, SerializationInfo info )
        {
            // check
            if( name == null )
            {
                throw new ArgumentNullException( "name" );
            }
            if( info == null )
            {
                throw new ArgumentNullException( "info" );
            }

            if( val == null )
            {
                // cant use nullable - no built-in
                info.AddValue( name, "NULL" );
                return;
            }

            // store the typed value:
            info.AddValue( name, val );
        }

        /// <summary>Restores a nullable object value from a SerializationInfo structure.</summary>
        /// <param name="name">the name of the value to retrieve; cannot be null (requires a key).</param>
        /// <param name="info">the serialization info structure to get the object from.</param>
        /// <returns>a nullable value of an object in info, 0 if a zero value was found, or a null reference if the value hadn't been serialized.</returns>
        public static object GetNullable( string name, SerializationInfo info )
        {
            // check
            if( name == null )
            {
                throw new ArgumentNullException( "name" );
            }
            if( info == null )
            {
                throw new ArgumentNullException( "info" );
            }

            // get the object:
            object obj = info.GetValue( name, typeof( object ) );

            // when we reload, we'll decode the null marker as null:
            if( obj.Equals( "NULL" ) )
            {
                obj = null;
            }

            // success:
            return obj;
        }

        #endregion

        #region Object Serialization Helpers

        /// <summary>Serializes an object using native or Xml serialization.</summary>
        /// <param name="obj">the Object to serialize.</param>
        /// <param name="stream">a valid stream in which to serialize the object. We'll update the CanRead and/or CanSeek properties of the stream.</param>
        /// <exception cref="ArgumentNullException">obj or stream are null.</exception>
        /// <exception cref="ArgumentException">stream is not writable.</exception>
        /// <remarks>This is a variant of the serialization code that uses reflection to find the type of the object, so that a specific, strongly-typed serializer (such as SoapFormatter or BinaryFormatter) is not needed.
        ///
        /// This uses the SerializationMethod.Any by default. Any uses CanSeek on the stream and if that's false, reverts to XML serialization on every occurrance (since that's a one-way stream); use <see cref="Serialize(object,Stream,SerializationMethod)"/> instead to force serialization when streams are unseekable.
        /// </remarks>
        public static void Serialize( this object obj, Stream stream )
        {
            Serialize( obj, stream, SerializationMethod.Any, ErrorPolicy.Throw );
        }

        /// <summary>Serializes an object using native or Xml serialization.</summary>
        /// <param name="obj">the Object to serialize.</param>
        /// <param name="stream">a valid stream in which to serialize the object. This function updates CanRead, CanWrite and CanSeek properties of the stream. In most cases, this needs to be CanWrite; this function will update CanRead and CanSeek as implementations are determined.</param>
        /// <param name="method">the serialization method, such as Xml, Soap, Binary, or Any. If soap isn't supported (no Serializable attributes) and Binary fails, the code will fallback on Xml.</param>
        /// <exception cref="ArgumentNullException">obj or stream are null.</exception>
        /// <exception cref="ArgumentException">stream is not writable.</exception>
        /// <remarks>This is a variant of the serialization code that uses reflection to find the type of the object, so that a specific, strongly-typed serializer (such as SoapFormatter or BinaryFormatter) is not needed.
        /// </remarks>
        public static void Serialize( object obj, Stream stream, SerializationMethod method )
        {
            Serialize( obj, stream, method, ErrorPolicy.Throw );
        }

        /// <summary>Serializes an object using native or Xml serialization.</summary>
        /// <param name="obj">the Object to serialize.</param>
        /// <param name="stream">a valid stream in which to serialize the object. We'll update the CanRead and/or CanSeek properties of the stream.</param>
        /// <param name="policy">the error handling policy of the function.</param>
        /// <exception cref="ArgumentNullException">obj or stream are null.</exception>
        /// <exception cref="ArgumentException">stream is not writable.</exception>
        /// <remarks>This is a variant of the serialization code that uses reflection to find the type of the object, so that a specific, strongly-typed serializer (such as SoapFormatter or BinaryFormatter) is not needed.
        ///
        /// This uses the SerializationMethod.Any by default. Any uses CanSeek on the stream and if that's false, reverts to XML serialization on every occurrance (since that's a one-way stream); use <see cref="Serialize(object,Stream,SerializationMethod)"/> instead to force serialization when streams are unseekable.
        /// </remarks>
        public static bool Serialize( object obj, Stream stream, ErrorPolicy policy )
        {
            return Serialize( obj, stream, SerializationMethod.Any, policy );
        }

        /// <summary>Serializes an object using native or Xml serialization.</summary>
        /// <param name="obj">the Object to serialize.</param>
        /// <param name="stream">a valid stream in which to serialize the object. This function updates CanRead, CanWrite and CanSeek properties of the stream. In most cases, this needs to be CanWrite; this function will update CanRead and CanSeek as implementations are determined.</param>
        /// <param name="method">the serialization method, such as Xml, Soap, Binary, or Any. If soap isn't supported (no Serializable attributes) and Binary fails, the code will fallback on Xml.</param>
        /// <param name="policy">pass true to throw all exceptions instead of returning success or false.</param>
        /// <exception cref="ArgumentNullException">obj or stream are null.</exception>
        /// <exception cref="ArgumentException">stream is not writable.</exception>
        /// <remarks>This is a variant of the serialization code that uses reflection to find the type of the object, so that a specific, strongly-typed serializer (such as SoapFormatter or BinaryFormatter) is not needed.
        /// </remarks>
        public static bool Serialize( object obj, Stream stream, SerializationMethod method, ErrorPolicy policy )
        {
            return Serialize( obj, stream, StreamingContextStates.All, method, policy );
        }

        /// <summary>Serializes an object using native or Xml serialization.</summary>
        /// <param name="obj">the Object to serialize.</param>
        /// <param name="stream">a valid stream in which to serialize the object. This function updates CanRead, CanWrite and CanSeek properties of the stream. In most cases, this needs to be CanWrite; this function will update CanRead and CanSeek as implementations are determined.</param>
        /// <param name="method">the serialization method, such as Xml, Soap, Binary, or Any. If soap isn't supported (no Serializable attributes) and Binary fails, the code will fallback on Xml.</param>
        /// <param name="context">the context in which the serialization occurs, such as remotely or if data is being shared between applications.</param>
        /// <exception cref="ArgumentNullException">obj or stream are null.</exception>
        /// <exception cref="ArgumentException">stream is not writable.</exception>
        /// <remarks>This is a variant of the serialization code that uses reflection to find the type of the object, so that a specific, strongly-typed serializer (such as SoapFormatter or BinaryFormatter) is not needed.
        /// </remarks>
        public static bool Serialize( object obj, Stream stream, StreamingContextStates context, SerializationMethod method )
        {
            return Serialize( obj, stream, context, method, ErrorPolicy.Throw );
        }

        /// <summary>Serializes an object using native or Xml serialization.</summary>
        /// <param name="obj">the Object to serialize.</param>
        /// <param name="stream">a valid stream in which to serialize the object. This function updates CanRead, CanWrite and CanSeek properties of the stream. In most cases, this needs to be CanWrite; this function will update CanRead and CanSeek as implementations are determined.</param>
        /// <param name="method">the serialization method, such as Xml, Soap, Binary, or Any. If soap isn't supported (no Serializable attributes) and Binary fails, the code will fallback on Xml.</param>
        /// <param name="policy">pass true to throw all exceptions instead of returning success or false.</param>
        /// <param name="context">the context in which the serialization occurs, such as remotely or if data is being shared between applications.</param>
        /// <exception cref="ArgumentNullException">obj or stream are null.</exception>
        /// <exception cref="ArgumentException">stream is not writable.</exception>
        /// <remarks>This is a variant of the serialization code that uses reflection to find the type of the object, so that a specific, strongly-typed serializer (such as SoapFormatter or BinaryFormatter) is not needed.
        /// </remarks>
        public static bool Serialize( object obj, Stream stream, StreamingContextStates context, SerializationMethod method, ErrorPolicy policy )
        {
            // no need to narrow scope; these hide on purpose:
            if( policy == ErrorPolicy.Throw )
            {
                SerializePropagate( obj, stream, context, method );
                return true;
            }

            try
            {
                SerializePropagate( obj, stream, context, method );
            }
            catch( Exception ex )
            {
                switch( policy )
                {
                    case ErrorPolicy.Ignore :
                        return false;

                    case ErrorPolicy.Prompt :
                    case ErrorPolicy.Notify :
                        Msg.Error( "Error serializing {0}: {1}", obj.GetType().Name, ex.Message );
                        return false;
                    default :
                        throw;
                }
            }
            return true;
        }

        /// <summary>Serializes an object using native or Xml serialization while allowing exceptions to be propagated.</summary>
        /// <param name="obj">the Object to serialize.</param>
        /// <param name="method">the serialization method, such as Xml, Soap, Binary, or Any. If soap isn't supported (no Serializable attributes) and Binary fails, the code will fallback on Xml.</param>
        /// <param name="stream">a valid stream in which to serialize the object. This function updates CanRead, CanWrite and CanSeek properties of the stream. In most cases, this needs to be CanWrite; this function will update CanRead and CanSeek as implementations are determined.</param>
        /// <param name="context">the context in which the serialization occurs, such as remotely or if data is being shared between applications.</param>
        /// <exception cref="ArgumentNullException">obj or stream are null.</exception>
        /// <exception cref="ArgumentException">stream is not writable.</exception>
        /// <remarks>This is a variant of the serialization code that uses reflection to find the type of the object, so that a specific, strongly-typed serializer (such as SoapFormatter or BinaryFormatter) is not needed.
        /// </remarks>
        private static void SerializePropagate( object obj, Stream stream, StreamingContextStates context, SerializationMethod method )
        {
            // check the obvious:
            if( obj == null )
                throw new ArgumentNullException( "obj" );
            if( stream == null )
                throw new ArgumentNullException( "stream" );
            if( !stream.CanWrite )
                throw new InvalidOperationException( "Stream is not writable." );

            // cache original stream position:
            long spos = stream.CanSeek ? stream.Position : 0;

            // prepare context:
            StreamingContext scntx = new StreamingContext( context );

            // vars for later:
            SoapFormatter soap = null;
            BinaryFormatter bf = null;

            switch( method )
            {
                case SerializationMethod.Binary :
                    bf = new BinaryFormatter( null, scntx );
                    bf.Serialize( stream, obj );
                    return;

                case SerializationMethod.SOAP :
                    soap = new SoapFormatter( null, scntx );
                    soap.Serialize( stream, obj );
                    return;

                case SerializationMethod.XML :
                    // can't use a surrogate but WE CAN! I mean to say the object must be a ReplaceReadySurrogate (or whatever it's really called) but optionally if that's
                    // true, the Deserialize function can serialize the object and then deserialize it so that it can be properly replaced. The trick is the object must allow
                    // rebinding (not much of an issue) and it wouldn't be very efficient. But otherwise it does work!
                    new XmlSerializer( obj.GetType() ).Serialize( stream, obj );
                    return;

                case SerializationMethod.Any :
                    System.Type type = obj.GetType();
                    if( ( type.Attributes & TypeAttributes.Serializable ) == 0 )
                    {
                        // no choice - we can only do XML:
                        // can't use a surrogate but WE CAN! I mean to say the object must be a ReplaceReadySurrogate (or whatever it's really called) but optionally if that's
                        // true, the Deserialize function can serialize the object and then deserialize it so that it can be properly replaced. The trick is the object must allow
                        // rebinding (not much of an issue) and it wouldn't be very efficient. But otherwise it does work!
                        new XmlSerializer( type ).Serialize( stream, obj );
                        return;
                    }
                    // technically XmlSerializer never throws an exception if the type is marked Serializable so we need to do this check to ensure that a MemberwiseSerializer
                    // from .Net (like BinaryFormatter.Serialize()) doesn't silently ignore objects it shouldn't. XmlSerializer will fail because the type lacks CustomAttributes.
                    // We presume that any object with CustomAttributes is a user-desired replacement for the standard serialization mechanism.
                    if( type.GetCustomAttributes( typeof( XmlTypeAttribute ), true ).Length > 0 || type.GetCustomAttributes( typeof( XmlRootAttribute ), true ).Length > 0 )
                    {
                        // try the XML serializer:
                        try
                        {
                            // can't use a surrogate but WE CAN! I mean to say the object must be a ReplaceReadySurrogate (or whatever it's really called) but optionally if that's
                            // true, the Deserialize function can serialize the object and then deserialize it so that it can be properly replaced. The trick is the object must allow
                            // rebinding (not much of an issue) and it wouldn't be very efficient. But otherwise it does work!
                            new XmlSerializer( type ).Serialize( stream, obj );
                            return;
                        }
                        catch( Exception xe )
                        {
                            // prepare to serialize:
                            if( stream.CanSeek )
                            {
                                stream.Position = spos;
                            }

                            // try binary:
                            try
                            {
                                bf = new BinaryFormatter( null, scntx );
                                bf.Serialize( stream, obj );
                                return;
                            }
                            catch( Exception be )
                            {
                                // prepare to serialize:
                                if( stream.CanSeek )
                                {
                                    stream.Position = spos;
                                }

                                // try soap:
                                try
                                {
                                    soap = new SoapFormatter( null, scntx );
                                    soap.Serialize( stream, obj );
                                    return;
                                }
                                catch( Exception se )
                                {
                                    throw new SerializationRetryException( "Unable to serialize to XML, binary, or SOAP formats.", new Exception[ ] { xe, be, se } );
                                }
                            }
                        }
                    }
                    // try binary first:
                    try
                    {
                        bf = new BinaryFormatter( null, scntx );
                        bf.Serialize( stream, obj );
                    }
                    catch( Exception be )
                    {
                        // prepare to serialize:
                        if( stream.CanSeek )
                        {
                            stream.Position = spos;
                        }

                        // try soap:
                        try
                        {
                            soap = new SoapFormatter( null, scntx );
                            soap.Serialize( stream, obj );
                            return;
                        }
                        catch( Exception se )
                        {
                            // prepare to serialize:
                            if( stream.CanSeek )
                            {
                                stream.Position = spos;
                            }

                            // try final XML:
                            // can't use a surrogate but WE CAN! I mean to say the object must be a ReplaceReadySurrogate (or whatever it's really called) but optionally if that's
                            // true, the Deserialize function can serialize the object and then deserialize it so that it can be properly replaced. The trick is the object must allow
                            // rebinding (not much of an issue) and it wouldn't be very efficient. But otherwise it does work!
                            try
                            {
                                new XmlSerializer( type ).Serialize( stream, obj );
                                return;
                            }
                            catch( Exception xe )
                            {
                                throw new SerializationRetryException( "Unable to serialize to binary, SOAP, or simple XML formats.", new Exception[ ] { be, se, xe } );
                            }
                        }
                    }
                    return;
                default :
                    throw new NotImplementedException( "Missing implementation of SerializationMethod " + method );
            }
        }

        /// <summary>Serializes an object using default-deserialization libraries.</summary>
        /// <returns>an object of the specified type in the stream.</returns>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <remarks>Exceptions are never thrown. Change the default parameter overloads to this function (or use the private member with an EPHandlerPolicy parameter) to control the error-handling.
        ///
        /// This uses the SerializationMethod.Any by default. Any uses CanSeek on the stream and if that's false, reverts to XML serialization on every occurrance (since that's a one-way stream); use <see cref="Serialize(object,Stream,SerializationMethod)"/> instead to force serialization when streams are unseekable.
        /// </remarks>
        public static object Deserialize( Stream stream )
        {
            return Deserialize( stream, SerializationMethod.Any, ErrorPolicy.Throw );
        }

        /// <summary>Serializes an object using default-deserialization libraries.</summary>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="type">The type to deserialize. Required if serializing an object that isn't marked serializable or is a structure.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception from the underlying serialization code.</exception>
        /// <returns>an object of the specified type in the stream.</returns>
        /// <remarks>Change the default parameter overloads to this function (or use the private member with an EPHandlerPolicy parameter) to control the error-handling.
        ///
        /// This uses the SerializationMethod.Any by default. Any uses CanSeek on the stream and if that's false, reverts to XML serialization on every occurrance (since that's a one-way stream); use <see cref="Serialize(object,Stream,SerializationMethod)"/> instead to force serialization when streams are unseekable.
        /// </remarks>
        public static object Deserialize( Stream stream, System.Type type )
        {
            return Deserialize( stream, type, ErrorPolicy.Throw );
        }

        /// <summary>Serializes an object using default-deserialization libraries.</summary>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="context">The streaming context to deserialize in. Because the object pointer is static, this has no affect unless ObjectReplacementOnGet is set to disabled.</param>
        /// <param name="obj">The object to populate. Must already be created.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception from the underlying serialization code.</exception>
        /// <remarks>Change the default parameter overloads to this function (or use the private member with an EPHandlerPolicy parameter) to control the error-handling.
        ///
        /// This uses the SerializationMethod.Any by default. Any uses CanSeek on the stream and if that's false, reverts to XML serialization on every occurrance (since that's a one-way stream); use <see cref="Serialize(object,Stream,SerializationMethod)"/> instead to force serialization when streams are unseekable.
        /// </remarks>
        public static void Deserialize( Stream stream, StreamingContextStates context, IReplaceable obj )
        {
            Deserialize( stream, context, obj, ErrorPolicy.Throw );
        }

        /// <summary>Serializes an object using default-deserialization libraries.</summary>
        /// <returns>an object that is serialized in the specified stream.</returns>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="method">the de-serialization method, such as Binary or SOAP.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception from the underlying serialization code.</exception>
        /// <remarks>Change the default parameter overloads to this function (or use the private member with an EPHandlerPolicy parameter) to control the error-handling.
        ///
        /// This uses the SerializationMethod.Any by default. Any uses CanSeek on the stream and if that's false, reverts to XML serialization on every occurrance (since that's a one-way stream); use <see cref="Serialize(object,Stream,SerializationMethod)"/> instead to force serialization when streams are unseekable.
        /// </remarks>
        public static object Deserialize( Stream stream, SerializationMethod method )
        {
            return Deserialize( stream, method, ErrorPolicy.Throw );
        }

        /// <summary>Serializes an object using default-deserialization libraries.</summary>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="context">The streaming context to deserialize in. Because the object pointer is static, this has no affect unless ObjectReplacementOnGet is set to disabled.</param>
        /// <param name="obj">The object to populate. Must already be created.</param>
        /// <param name="method">the de-serialization method, such as Xml, Binary, or SOAP.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception from the underlying serialization code.</exception>
        /// <remarks>Change the default parameter overloads to this function (or use the private member with an EPHandlerPolicy parameter) to control the error-handling.
        ///
        /// This uses the SerializationMethod.Any by default. Any uses CanSeek on the stream and if that's false, reverts to XML serialization on every occurrance (since that's a one-way stream); use <see cref="Serialize(object,Stream,SerializationMethod)"/> instead to force serialization when streams are unseekable.
        /// </remarks>
        public static void Deserialize( Stream stream, StreamingContextStates context, SerializationMethod method, IReplaceable obj )
        {
            Deserialize( stream, context, method, obj, ErrorPolicy.Throw );
        }

        /// <summary>Serializes an object using default-deserialization libraries with user-specified error handling.</summary>
        /// <returns>an object of the specified type in the stream.</returns>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="policy">the error-handling policy.</param>
        /// <remarks>This uses the SerializationMethod.Any by default.</remarks>
        /// <exception cref="System.IO.IOException">Thrown on any exception that can't otherwise be supressed as per the policy parameter.</exception>
        public static object Deserialize( Stream stream, ErrorPolicy policy )
        {
            return Deserialize( stream, SerializationMethod.Any, null, policy );
        }

        /// <summary>Serializes an object using default-deserialization libraries with user-specified error handling.</summary>
        /// <returns>an object of the specified type in the stream.</returns>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="type">The type to deserialize. Required if serializing an object that isn't marked serializable or is a structure.</param>
        /// <param name="policy">the error-handling policy.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception that can't otherwise be supressed as per the policy parameter.</exception>
        /// <remarks>This uses the SerializationMethod.Any by default.</remarks>
        public static object Deserialize( Stream stream, System.Type type, ErrorPolicy policy )
        {
            return Deserialize( stream, SerializationMethod.Any, type, policy );
        }

        /// <summary>Serializes an object using default-deserialization libraries and user-specified error-handling.</summary>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="context">The streaming context to deserialize in. Because the object pointer is static, this has no affect unless ObjectReplacementOnGet is set to disabled.</param>
        /// <param name="obj">The object to populate. Must already be created.</param>
        /// <param name="policy">the error-handling policy.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception that can't otherwise be supressed as per the policy parameter.</exception>
        /// <remarks>This uses the SerializationMethod.Any by default.</remarks>
        public static void Deserialize( Stream stream, StreamingContextStates context, IReplaceable obj, ErrorPolicy policy )
        {
            Deserialize( stream, context, SerializationMethod.Any, obj, policy );
        }

        /// <summary>Serializes an object using default-deserialization libraries and user-specified error-handling.</summary>
        /// <returns>an object that is serialized in the specified stream.</returns>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="method">the de-serialization method, such as Xml, Binary, or SOAP.</param>
        /// <param name="policy">the error-handling policy.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception that can't otherwise be supressed as per the policy parameter.</exception>
        public static object Deserialize( Stream stream, SerializationMethod method, ErrorPolicy policy )
        {
            if( method == SerializationMethod.XML )
            {
                throw new ArgumentException( "XML deserialization requires Type parameter." );
            }
            return Deserialize( stream, method, null, policy );
        }

        /// <summary>Serializes an object using default-deserialization libraries and user-specified error-handling.</summary>
        /// <returns>an object that is serialized in the specified stream.</returns>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="method">the de-serialization method, such as Xml, Binary, or SOAP.</param>
        /// <param name="type">The type to deserialize. Required if serializing an object that isn't marked serializable or is a structure.</param>
        /// <param name="policy">the error-handling policy.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception that can't otherwise be supressed as per the policy parameter.</exception>
        public static object Deserialize( Stream stream, SerializationMethod method, System.Type type, ErrorPolicy policy )
        {
            // this is the fastest mechanism for most implementations:
            if( policy == ErrorPolicy.Throw )
            {
                return DeserializePropagate( stream, method , type );
            }

            // do deserialization but intercept exceptions:
            try
            {
                return DeserializePropagate( stream, method, type );
            }
            catch( Exception e )
            {
                switch( policy )
                {
                    case ErrorPolicy.Ignore :
                        break;

                    case ErrorPolicy.Prompt :
                    case ErrorPolicy.Notify :
                        if( type != null )
                        {
                            Msg.Error( "Error deserializing {0}: {1}", type.Name, e.Message );
                        }
                        else
                        {
                            Msg.Error( "Deserialization error: {0}", e.Message );
                        }
                        break;

                    default :
                        throw;
                }
            }
            return null;
        }


        /// <summary>Serializes an object using default-deserialization libraries with type-aware fallbacks and providing native exception propagation.</summary>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="method">the de-serialization method, such as Xml, Binary, or SOAP.</param>
        /// <param name="type">The type to deserialize. Required if serializing an object that isn't marked serializable or is a structure - when this is specified, the function also attempts to use XmlForamtter on the object first.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception from the underlying serialization code.</exception>
        private static object DeserializePropagate( Stream stream, SerializationMethod method, System.Type type )
        {
            // check the obvious:
            if( stream == null )
                throw new ArgumentNullException( "stream" );
            if( !stream.CanRead )
                throw new InvalidOperationException( "Stream is not readable." );

            // cache original stream position:
            long spos = stream.CanSeek ? stream.Position : 0;

            // the continuation method (param method):
            object output = null;
            switch( method )
            {
                case SerializationMethod.Binary :
                    output =
                        new BinaryFormatter()
                           { AssemblyFormat = FormatterAssemblyStyle.Simple, Binder = new SerializationFallbackBinder() }
                               .Deserialize( stream );
                    break;

                case SerializationMethod.SOAP :
                    output =
                        new SoapFormatter()
                           { Binder = new SerializationFallbackBinder() }
                               .Deserialize( stream );
                    break;

                case SerializationMethod.XML :
    				return new XmlSerializer( type ).Deserialize( stream);

                case SerializationMethod.Any :
                    if( type == null || type == typeof( object ) )
                    {
                        // try the usual native serializers (binary and SOAP):
                        try
                        {
                            return new BinaryFormatter().Deserialize( stream )  ;
                        }
                        catch( Exception be )
                        {
                            // prepare to serialize:
                            if( stream.CanSeek )
                            {
                                stream.Position = spos;
                            }

                            // try soap serialization:
                            try
                            {
                                return new SoapFormatter().Deserialize( stream );
                            }
                            catch( Exception se )
                            {
                                throw new SerializationRetryException( "Unable to deserialize as binary or SOAP format.", new Exception[ ] { be, se } );
                            }
                        }
                    }

                    // try xml first:
                    try
                    {
                        return new XmlSerializer( type ).Deserialize( stream );
                    }
                    catch( Exception xe )
                    {
                        // prepare to serialize:
                        if( stream.CanSeek )
                        {
                            stream.Position = spos;
                        }

                        // try binary:
                        try
                        {
                            output = new BinaryFormatter().Deserialize( stream );
                        }
                        catch( Exception be )
                        {
                            // prepare to serialize:
                            if( stream.CanSeek )
                            {
                                stream.Position = spos;
                            }

                            // try soap:
                            try
                            {
                                output = new SoapFormatter().Deserialize( stream );
                            }
                            catch( Exception se )
                            {
                                throw new SerializationRetryException( "Unable to deserialize as XML, binary, or SOAP format.", new Exception[ ] { xe, be, se } );
                            }
                        }
                    }
                    return output;

                default :
                    throw new NotImplementedException( "Missing implementation of SerializationMethod " + method );
            }
            return output;
        }

        /// <summary>Serializes an object using default-deserialization libraries with user-specified error-handling.</summary>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="context">The streaming context to deserialize in. Because the object pointer is static, this has no affect unless ObjectReplacementOnGet is set to disabled.</param>
        /// <param name="obj">The object to populate. Must already be created.</param>
        /// <param name="method">the de-serialization method, such as Xml, Binary, or SOAP.</param>
        /// <param name="policy">the error-handling policy.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception that can't otherwise be supressed as per the policy parameter.</exception>
        public static void Deserialize( Stream stream, StreamingContextStates context, SerializationMethod method, IReplaceable obj, ErrorPolicy policy )
        {
            // this is the fastest mechanism for most implementations:
            if( policy == ErrorPolicy.Throw )
            {
                DeserializePropagate( stream, context, method, obj );
            }
            else
            {
                // do deserialization but intercept exceptions:
                try
                {
                    DeserializePropagate( stream, context, method, obj );
                }
                catch( Exception e )
                {
                    switch( policy )
                    {
                        case ErrorPolicy.Ignore :
                            break;

                        case ErrorPolicy.Prompt :
                        case ErrorPolicy.Notify :
                            Msg.Error( "Error deserializing {0}: {1}", obj.GetType().Name, e.Message );
                            break;

                        default :
                            throw;
                    }
                }
            }
        }

        /// <summary>Serializes an object using default-deserialization libraries.</summary>
        /// <param name="stream">the stream in which the object is serialized; might be modified on calls to Position and CanSeek properties.</param>
        /// <param name="context">The streaming context to deserialize in. Because the object pointer is static, this has no affect unless ObjectReplacementOnGet is set to disabled.</param>
        /// <param name="obj">The object to populate. Must already be created.</param>
        /// <param name="method">the de-serialization method, such as Xml, Binary, or SOAP.</param>
        /// <exception cref="System.IO.IOException">Thrown on any exception that can't otherwise be supressed as per the policy parameter.</exception>
        private static void DeserializePropagate( Stream stream, StreamingContextStates context, SerializationMethod method, IReplaceable obj )
        {
            // check the obvious:
            if( stream == null )
                throw new ArgumentNullException( "stream" );
            if( !stream.CanRead )
                throw new InvalidOperationException( "Stream is not readable." );
            if( obj == null )
                throw new ArgumentNullException( "obj" );

            // cache original stream position:
            long spos = stream.CanSeek ? stream.Position : 0;

            // prepare context:
            StreamingContext scntx = new StreamingContext( context );

            // get the runtime type object:
            System.Type rtype = obj.GetType();

            // build the surrogate for replacement:
            SurrogateSelector ss = new SurrogateSelector();
            ss.AddSurrogate( rtype, scntx, new ReplacementSurrogate( obj ) );

            // deserialize with binary deserializer:
            BinaryFormatter bf;
            SoapFormatter soap;

            switch( method )
            {
                case SerializationMethod.Binary :
                    bf = new BinaryFormatter( ss, scntx );
                    bf.Deserialize( stream );
                    return;

                case SerializationMethod.SOAP :
                    soap = new SoapFormatter( ss, scntx );
                    soap.Deserialize( stream );
                    return;

                case SerializationMethod.XML :
                    // if it's not explicitly xml serialized, we need to do a very expensive conversion first:
                    bf = new BinaryFormatter( ss, scntx );
                    DeserializeXmlReplacement( stream, rtype, bf );
                    return;

                case SerializationMethod.Any :
                    bf = new BinaryFormatter( ss, scntx );
                    if( ( rtype.Attributes & TypeAttributes.Serializable ) == 0 )
                    {
                        // no choice - we can only do XML:
                        DeserializeXmlReplacement( stream, rtype, bf );
                        return;
                    }
                    // technically XmlSerializer never throws an exception if the type is marked Serializable so we need to do this check to ensure that a MemberwiseSerializer
                    // from .Net (like BinaryFormatter.Serialize()) doesn't silently ignore objects it shouldn't. XmlSerializer will fail because the type lacks CustomAttributes.
                    // We presume that any object with CustomAttributes is a user-desired replacement for the standard serialization mechanism.
                    if( rtype.GetCustomAttributes( typeof( XmlTypeAttribute ), true ).Length > 0 || rtype.GetCustomAttributes( typeof( XmlRootAttribute ), true ).Length > 0 )
                    {
                        // try the XML serializer:
                        try
                        {
                            DeserializeXmlReplacement( stream, rtype, bf );
                            return;
                        }
                        catch( Exception xe )
                        {
                            // prepare to serialize:
                            if( stream.CanSeek )
                            {
                                stream.Position = spos;
                            }

                            // try binary:
                            try
                            {
                                bf.Deserialize( stream );
                                return;
                            }
                            catch( Exception be )
                            {
                                // prepare to serialize:
                                if( stream.CanSeek )
                                {
                                    stream.Position = spos;
                                }

                                // try soap:
                                try
                                {
                                    soap = new SoapFormatter( ss, scntx );
                                    soap.Deserialize( stream );
                                    return;
                                }
                                catch( Exception se )
                                {
                                    throw new SerializationRetryException( "Unable to serialize to XML, binary, or SOAP formats.", new Exception[ ] { xe, be, se } );
                                }
                            }
                        }
                    }
                    // try binary first:
                    try
                    {
                        bf.Deserialize( stream );
                    }
                    catch( Exception be )
                    {
                        // prepare to serialize:
                        if( stream.CanSeek )
                        {
                            stream.Position = spos;
                        }

                        // try soap:
                        try
                        {
                            soap = new SoapFormatter( ss, scntx );
                            soap.Deserialize( stream );
                            return;
                        }
                        catch( Exception se )
                        {
                            // prepare to serialize:
                            if( stream.CanSeek )
                            {
                                stream.Position = spos;
                            }

                            // try final XML:
                            try
                            {
                                DeserializeXmlReplacement( stream, rtype, bf );
                                return;
                            }
                            catch( Exception xe )
                            {
                                throw new SerializationRetryException( "Unable to serialize to binary, SOAP, or simple XML formats.", new Exception[ ] { be, se, xe } );
                            }
                        }
                    }
                    return;
                default :
                    throw new NotImplementedException( "Missing implementation of SerializationMethod " + method );
            }
        }

        /// <summary>Deserializes an XML object into the runtime type, and then re-serializes it as a replaceable BinaryFormatter stream.</summary>
        /// <param name="stream">the stream to examine.</param>
        /// <param name="t">The type of the object to deserialize.</param>
        /// <param name="bf">the serializer/deserializer for which to serialize the xml object.</param>
        private static void DeserializeXmlReplacement( Stream stream, System.Type t, BinaryFormatter bf )
        {
            // XML deserialize the object first (need a full instance):
            XmlSerializer xs = new XmlSerializer( t );
            IReplaceable repl = (IReplaceable) xs.Deserialize( stream );

            // now we need to serialize it into a memory stream:
            using( MemoryStream xstr = new MemoryStream( 1024 ) )
            {
                bf.Serialize( xstr, repl );
                xstr.Position = 0;

                // now serialize back onto the provided object:
                bf.Deserialize( xstr );
            }
            return;
        }
        #endregion
    }
}
