namespace DravoNia.Utility
{

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Path = System.IO.Path;
using File = System.IO.File;

using WindowsRegex = System.Text.RegularExpressions.Regex;


public static class FileUtil
{
	//
	// Constants
	//

	static       LogMessenger Msg = new LogMessenger("FileUtil");

/// <summary>
///		The maximum length of a file system path in Windows, including volume letter.
/// </summary>
	public const int MaxPath = 248;

	//
	// Path Methods
	//

/// <summary> Gets the path's filename (with extension). </summary>
static string GetFileNameCore(string path)
{
	// Anything from the first '|' on is dropped before the name is taken. "C:\d\f.txt|x" gives
	// "f.txt".
	var i = path.IndexOf('|');
	if (i != -1)
		path = path.Substring(0, i);
	return Path.GetFileName(path);
}


	/// <summary>
	///  Gets the path's filename with extension. It does not doesn't verify
	///  the existence of the path on disk, or chase down folder reparse points.
	/// </summary>
	/// <param name="path"> Any kind of file, directory or link path. </param>
	/// <returns> The full path name. 
	/// 	For an empty string, returns an empty string.
	/// 	For null, returns null.
	/// </returns>
	public static string GetFileName(
		string path)
	{
		if (string.IsNullOrEmpty(path))
			return path;

		return GetFileNameCore(path);
	}

	/// <summary>
	///  Gets the path's filename without extension. It does not verify
	///  the existence of the path on disk, or chase down folder reparse points.
	/// </summary>
	/// <param name="path"> Any kind of file, directory or link path. </param>
	/// <returns> The full path name. 
	/// 	For an empty string, returns an empty string.
	/// 	For null, returns null.
	/// </returns>
	public static string GetBaseName(
		this string path)
	{
		if (string.IsNullOrEmpty(path))
			return path;

		string name;

		try {
			// Invalid characters throw ArgumentException here. One retry is made with FixPath, and
			// "" is returned if that fails as well.
			path = GetFileNameCore(path);
		}
		catch (ArgumentException) {
			// If the path contains a invalid character/s, try to FixPath and try again.

			try {
				name = FixPath(path);
				path = Path.GetFileName(name);
			}
			catch (ArgumentException) {
				Msg.Error("The specified path '{0}' is invalid.", path);
				return "";
			}
		}

		int ext = indexOfExt(path, 0);
		if (ext == -1)
			return path;

		// "archive.tar.gz" gives "archive". A name with no extension is returned whole.
		return path.Substring(0, ext);
	}

	/// <summary>
	/// Returns the index of the dot that starts the complete extension, or -1 if there is none.
	/// Leading dots are skipped, so ".bashrc" has no extension. After that, the first dot whose
	/// remainder holds no "..", no whitespace and no trailing dot wins. For "archive.tar.gz" this
	/// gives 7, so the complete extension is "tar.gz".
	/// </summary>
	static int indexOfExt(
		string name,
		int    startIndex)
	{
		if (string.IsNullOrEmpty(name) || startIndex >= name.Length)
			return -1;

		var i = name.IndexOf('.', startIndex);
		if (i == -1)
			return -1;
			
		// A name that starts with a run of dots, such as "..a.b", moves past the whole run before
		// it looks for an extension dot. If the run reaches the end, or the last dot found is the
		// final character, there is no extension.
		if (i == startIndex)
			while (true) {
				startIndex = i;

				i = name.IndexOf('.', i + 1);
				if (i == -1 || i + 1 == name.Length)
					return -1;
				if (i != startIndex + 1)
					break;
			}
		
		// Later dots are tried in turn. In "v1.2 final.txt" the dot after "v1" is rejected because
		// whitespace follows it, so the extension starts at the dot before "txt".
		while (!isFileExtension(name, i)) {
			i = name.IndexOf('.', i + 1);
			if (i == -1 || i + 1 == name.Length)
				return -1;
		}
		return i;
	}

	static bool isFileExtension(
		string s,
		int    startIndex)
	{
		// The trailing-dot test looks at the whole string, but the ".." and whitespace tests look
		// only from startIndex onward. Whitespace in the base name therefore never disqualifies an
		// extension.
		return !string.IsNullOrEmpty(s)
			&& startIndex > -1
			&& startIndex < s.Length
			&& !s.EndsWith(".")
			&& s.IndexOf("..", startIndex) == -1
			&& !s.ContainsWhitespace(startIndex);
	}

	public static bool IsFileExtension(
		string s,
		int    startIndex)
	{
		// The public form also rejects characters that are invalid in file names. The private form
		// does not.
		return isFileExtension(s, startIndex)
			&& s.IndexOfAny(InvalidFileNameChars, startIndex) == -1;
	}


	/// <summary> Gets the path's filename with extension. </summary>
	/// <remarks> Doesn't verify path existence (or backtracking folder). </remarks>
	/// <param name="path"> Any kind of file, directory or link path. </param>
	/// <returns>
	///  The full path name. 
	/// 	For an empty string, returns an empty string.
	/// 	For null, returns null.
	/// </returns>
	public static string GetFileNameUi(
		string path)
	{
		if (string.IsNullOrEmpty(path))
			return path;

		try {
			// The path is resolved against the current directory before the name is taken, so "."
			// and ".." give real folder names. Every failure ends in "" after an error is logged.
			return GetFileNameCore(Path.GetFullPath(path));
		}
		catch (ArgumentException) {
			Msg.Error("The specified path '{0}' is invalid.", path);
			return "";
		}
		catch (PathTooLongException) {
			Msg.Error("The specified path '{0}' is too long.", path);
			return "";
		}
		catch (Exception) {
			Msg.Error("'{0}' is a bad filename.", path);
			return "";
		}
	}

	/// <summary>
	///  Gets the path's complete file extension. It does not doesn't verify
	///  the existence of the path on disk, or chase down folder reparse points.
	/// </summary>
	/// <param name="path"> Any kind of file, directory or link path. </param>
	/// <remarks>
	///  If the path uses mixed case, this will match on any case, but the
	///  returned value will use same case throughout as the source.
	/// </remarks>
	/// <returns> The complete extension. 
	/// 	For an empty string, returns an empty string.
	/// 	For null, returns null.
	/// </returns>
	public static string GetCompleteExtension(
		string path)
	{
		if (string.IsNullOrEmpty(path))
			return path;

		
		try {
			path = GetFileNameCore(path);
		}
		catch (ArgumentException) {
			// If the path contains a invalid character/s, try to FixPath and try again.

			try {
				var name = FixPath(path);
				path = Path.GetFileName(name);
			}
			catch (ArgumentException) {
				Msg.Error("The specified path '{0}' is invalid.", path);
				return "";
			}
		}

		int f = indexOfExt(path, 0);
		if ( f == -1 )
			return "";

		// "archive.tar.gz" gives "tar.gz". "" means no extension.
		return path.Substring(f + 1);
	}

	/// <summary> Converts GetCompleteExtension(path) to lowercase. </summary>
	/// <param name="path">      The path. </param>
	/// <returns> Converts the retrieved extension to lowercase.
	/// 	For an empty string, returns an empty string.
	/// 	For null, returns null.
	/// </returns>
	public static string GetCompleteExtensionLower(
		string path)
	{
		if (string.IsNullOrEmpty(path))
			return path;

		return GetCompleteExtension(path).ToLower();
	}

	/// <summary>
	///  Gets the path's file name extension. It does not doesn't verify
	///  the existence of the path on disk, or chase down folder reparse points.
	/// </summary>
	/// <param name="path"> Any kind of file, directory or link path. </param>
	/// <remarks>
	///  If the path uses mixed case, this will match on any case, but the
	///  returned value will use same case throughout as the source.
	/// </remarks>
	/// <returns>
	///  The extension, characters after the last period in the path.
	/// 	For an empty string, returns an empty string.
	/// 	For null, returns null.
	/// </returns>
	public static string GetLastExtension(
		string path)
	{
		// A null path passes through Path.GetExtension and comes back as null. "a.tar.gz" gives
		// "gz".
		string e = Path.GetExtension(path);
		// because Path.GetExtension returns a string with one leading period:
		if (!string.IsNullOrEmpty(e))
			return e.Substring(1);
		return e;
	}

	/// <summary> Converts GetLastExtension(path) to lowercase. </summary>
	/// <param name="path">      The path. </param>
	/// <returns> Converts the retrieved extension to lowercase.
	/// 	For an empty string, returns an empty string.
	/// 	For null, returns null.
	/// </returns>
	public static string GetLastExtensionLower(
		string path)
	{
		if (string.IsNullOrEmpty(path))
			return path;

		return GetLastExtension(path).ToLower();
	}

	/// <summary>
	///  Gets the path's next file extension. It does not doesn't verify
	///  the existence of the path on disk,
	///  or chase down folder reparse points.
	/// </summary>
	/// <param name="path"> Any kind of file, directory or link path. </param>
	/// <remarks>
	///  If the path uses mixed case, this will match on any case, but the
	///  returned value will use same case throughout as the source.
	/// </remarks>
	/// <returns>
	///  The extension before the last one.
	/// 	For an empty string, returns an empty string.
	/// 	For null, returns null.
	/// </returns>
	public static string GetNextExtension(
		string path)
	{
		if (string.IsNullOrEmpty(path))
			return path;

			
		try {
			path = GetFileNameCore(path);
		}
		catch (ArgumentException) {
			// If the path contains a invalid character/s, try to FixPath and try again.

			try {
				var name = FixPath(path);
				path = Path.GetFileName(name);
			}
			catch (ArgumentException) {
				Msg.Error("The specified path '{0}' is invalid.", path);
				return "";
			}
		}

		// For "a.tar.gz": pathExt is 5, f is 1 and extension is ".tar", so m is 1 and the result
		// is "tar". For "a.gz" the slice is empty and the result is "".
		var pathExt = path.LastIndexOf('.');
		var f = indexOfExt(path, 0);
		if (f == -1)
			return "";

		var extension = path.Substring(f, pathExt - f);

		var m = extension.LastIndexOf('.') + f;
		if (m != -1)
			return path.Substring(m + 1, pathExt - m - 1);
		return "";
	}

	/// <summary> Converts GetNextExtension(path) to lowercase. </summary>
	/// <param name="path">      The path. </param>
	/// <returns> Converts the retrieved extension to lowercase.
	/// 	For an empty string, returns an empty string.
	/// 	For null, returns null.
	/// </returns>
	public static string GetNextExtensionLower(
		string path)
	{
		if (string.IsNullOrEmpty(path))
			return path;

		return GetNextExtension(path).ToLower();
	}

	/// <summary> Finds one of the elements that matches the end of path. </summary>
	/// <param name="exts"> A list of extensions to match. </param>
	/// <param name="path"> The complete path to test. </param>
	/// <remarks>
	///  Matching order is not guaranteed: given "a", { "ab", "a" } could return 1
	///  or 0.  For an empty list, returns -1.
	/// </remarks>
	/// <returns>
	///  The index, or -1 if none of the exts match.
	/// </returns>
	public static int IndexOfBestMatch(string[] exts, string path)
	{
		if (exts == null || exts.Length == 0)
			return -1;

		// A null path matches only a null entry in exts.
		if (path == null)
			return Array.IndexOf(exts, path);

		path = path.ToLower();

		// path was lowercased above, so exts must hold lowercase extensions without dots. They are
		// tried as last extension, next extension, then complete extension. For "x.tar.gz", "gz"
		// is tried before "tar" and "tar.gz".
		var lastExt = GetLastExtension(path);
		var index = Array.IndexOf(exts, lastExt);
		if (index != -1)
			return index;

		index = Array.IndexOf(exts, GetNextExtension(path));
		if (index != -1)
			return index;

		index = Array.IndexOf(exts, GetCompleteExtension(path));
		if (index != -1)
			return index;

		// .tar.gz probably contains .gz, but isn't .gz
		if (lastExt.Length > 1 && lastExt.EndsWith("z")) {
			index = Array.IndexOf(exts, lastExt.Substring(0, lastExt.Length - 1));
			if (index != -1)
				return index;
		}
		
		// As a final try the whole lowercased path is matched as an entry.
		return Array.IndexOf(exts, path);
	}

	/// <summary>
	///  Gets the path's parent directory. It does not doesn't verify
	///  the existence of the path on disk, or chase down folder reparse points.
	/// </summary>
	/// <param name="path"> Any kind of file, directory or link path. </param>
	/// <returns> The parent directory name. 
	/// 	For empty strings and null, returns an empty string.
	/// </returns>
	public static string GetParentDirectory(
		string path)
	{
		if (string.IsNullOrEmpty(path))
			return "";


		try {
			// A relative path is resolved against the current directory, so the parent is always
			// absolute.
			return Path.GetDirectoryName(Path.GetFullPath(path));
		}
		catch (ArgumentException) {
			// If the path contains a invalid character/s, try to FixPath and try again.

			try {
				var name = FixPath(path);
				return Path.GetDirectoryName(Path.GetFullPath(name));
			}
			catch (ArgumentException) {
				Msg.Error("The specified path '{0}' is invalid.", path);
				return "";
			}
		}
	}

	/// <summary>
	/// Finds the common root folder path, with a trailing slash, for two paths.
	/// </summary>
	public static string GetCommonRoot(
		string path1,
		string path2)
	{
		var root = "";
		if (string.IsNullOrEmpty(path1) && string.IsNullOrEmpty(path2))
			return root;
		
		// When only one path is given, its parent folder is the root.
		if (string.IsNullOrEmpty(path1) && path2 != null)
			root = Path.GetDirectoryName(path2);
		else if (string.IsNullOrEmpty(path2) && path1 != null)
			root = Path.GetDirectoryName(path1);
		else if (path1.Equals(path2, StringComparison.InvariantCultureIgnoreCase))
			root = Path.GetDirectoryName(path1);
		else {

			// Each match is one component between separators, so forward slashes, backslashes and
			// runs of either are treated alike. Components are compared without regard to case.
			var sep = new WindowsRegex("[^/\\\\]+");
			var p1 = sep.Matches(path1);
			var p2 = sep.Matches(path2);
		
			var max = Math.Min(p1.Count, p2.Count);
			var c = new NaturalStringComparer(true);
			
			for (int i = 0; i < max; i++) {
				if ( p1[i].Value.ToUpper() != p2[i].Value.ToUpper() ) {

					// e.g. C:/foo/foo.ext, D:/foo/foo.ext
					if (i == 0)
						return "";

					// When the paths diverge, the prefix is cut from the path with fewer
					// components, or from the naturally lesser one when the counts are equal.
					// "C:\a\b\x.txt" and "C:\a\c\y.txt" give "C:\a". These early returns skip the
					// step below that appends a trailing separator.
					if ( 
						p1.Count < p2.Count
						||
						( p1.Count == p2.Count && c.Compare(p1[i].Value, p2[i].Value) < 0 )
					)
						return path1.Substring(0, p1[i - 1].Index + p1[i - 1].Value.Length);
					
					return path2.Substring(0, p2[i - 1].Index + p2[i - 1].Value.Length);
				}
			}

			// No component differed, so the shorter path is itself the common root.
			root = p1.Count <= p2.Count
				? path1
				: path2;
		}

		if ( root != null && root != "" && !root.EndsWith(Path.DirectorySeparatorChar.ToString()) )
			root += Path.DirectorySeparatorChar;
		return root;
	}


	/// <summary>
	/// Gets the relative portion of path.
	/// If rootPath is not within relativePath, relativePath is returned absolute.
	/// If relativePath does not contain rootPath, path is returned as a downward
	/// path from rootPath.
	/// </summary>
	public static string GetRelativePath(
		string rootPath,
		string absPath,
		bool   ignoreVolumes)
	{
		if ( string.IsNullOrEmpty(rootPath) || string.IsNullOrEmpty(absPath) )
			return "";

		// The leading "X:" is dropped from both paths so that the drive letter never counts as a
		// shared component. A colon anywhere other than index 1 is rejected.
		if (ignoreVolumes)
		{
			int i = rootPath.IndexOf(':');
			if (i != -1)
			{
				if (i != 1)
					throw new ArgumentException("Invalid path.", "rootPath");

				rootPath = rootPath.Substring(2);
			}
	
			i = absPath.IndexOf(':');
			if (i != -1)
			{
				if (i != 1)
					throw new ArgumentException("Invalid path.", "absPath");

				absPath = absPath.Substring(2);
			}
		}

		char[] seps = new char[] {
			Path.DirectorySeparatorChar,
			Path.AltDirectorySeparatorChar,
		};
		string[] rootParts = rootPath.Trim(seps).Split(seps, StringSplitOptions.RemoveEmptyEntries);
		string[] absParts = absPath.Trim(seps).Split(seps, StringSplitOptions.RemoveEmptyEntries);
	
		int common = 0;
		for (int i = 0; i < Math.Min(rootParts.Length, absParts.Length); i++)
		{
			if ( !rootParts[i].ToUpper().Equals(absParts[i].ToUpper()) )
				break;
			common++;
		}
		
		// With no shared leading component, no relative path can be formed and "" is returned.
		if ( common == 0 )
			return "";

		string path = "";
		for (int i = common; i < rootParts.Length; i++)
		{
			if (i > common)
				path += Path.DirectorySeparatorChar;
			path += "..";
		}
		if ( path.Length == 0 )
			path = ".";
	
		for (int i = common; i < absParts.Length; i++)
		{
			path += Path.DirectorySeparatorChar;
			path += absParts[i];
		}
		
		// With root "C:\a" and absPath "C:\a\x\y.txt" the result is first ".\x\y.txt". The leading
		// "." and then the separator are stripped, leaving "x\y.txt".
		if ( path.StartsWith(".") )
			path = path.Substring(1);
		if ( path.StartsWith(Path.DirectorySeparatorChar.ToString()) )
			path = path.Substring(1);
		return path;
	}


	/// <summary>
	/// Returns the absolute path of TargetPath relative to
	/// BasePath. 
	/// BasePath is assumed to be a directory's absolute path.
	/// If the conversion fails, null is returned.
	/// </summary>
	public static string GetAbsolutePath(
		string rootPath,
		string relativePath)
	{
		if (string.IsNullOrEmpty(rootPath))
			return relativePath;
		if (string.IsNullOrEmpty(relativePath))
			return rootPath;

		try
		{
			if (rootPath == "")
				rootPath = ".";
	
			if ( !rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()) )
				rootPath += Path.DirectorySeparatorChar;

			// The separator appended just above is cut off again, so the root is always held
			// without a trailing separator.
			string absolutePath = rootPath.Substring(0, rootPath.LastIndexOf(Path.DirectorySeparatorChar));
	
			// Parts are split only on the primary separator. ".." drops one folder, and climbing
			// above the root leaves "". "C:\a\b" with "..\c" gives "C:\a\c".
			string[] relativeParts = relativePath.Split(new char[] {Path.DirectorySeparatorChar});

			foreach (string pathPart in relativeParts) {
				
				if (pathPart == ".")
					continue;
				
				else if (pathPart == "..") {
				
					if (absolutePath.LastIndexOf(Path.DirectorySeparatorChar) >= 0)
						absolutePath = absolutePath.Substring(0, absolutePath.LastIndexOf(Path.DirectorySeparatorChar));
					else
						absolutePath = "";
				}
				else {
					absolutePath += Path.DirectorySeparatorChar + pathPart;
				}	
			}
			return absolutePath;
		}
		catch
		{}
	
		return null;
	}

	/// <summary>
	/// Returns the first directory or filename in path.
	/// Returns an empty string for empty path string.
	/// </summary>
	/// <remarks>
	/// This function is compatible with UNC paths.
	/// This does not function for relative paths.  The caller must expicitly
	/// strip any leading or intermediate './' or '..' occurences.
	/// </remarks>
	public static string GetFirstComponent(
		string path)
	{
		if (string.IsNullOrEmpty(path))
			return path;

		// The scan stops at the first separator of either kind.
		for (int i = 0; i < path.Length; i++)
			if ( IsDirSepChar(path[i]) )
				return path.Slice(i);
		return path;
	}

	/// <summary> Gets the path's simple or cumulative components. </summary>
	/// <remarks>
	///  For cumulative path enumeration, this returns nodes that match the
	///  right to left logic of path containment - pd.g. "a/b" is part of "x/a/b",
	/// 	while "x/a" is not.
	/// </remarks>
	/// <param name="path">        The path. </param>
	/// <param name="cumulative">  
	/// 	True for classic cumulative enumeration.
	/// 	False for simple enumeration of all of the path's individual parts.
	/// </param>
	/// <param name="rightToLeft"> 
	/// 	True to move from right most element to the left.
	/// 	False to move from left to right.
	/// </param>
	/// <returns> A parts directory list. </returns>
	public static IEnumerable<string> GetPathComponents(
		string path,
		bool   cumulative = false,
		bool   rightToLeft = false)
	{
		if ( !string.IsNullOrEmpty(path) )
			{
			var sepChars = new char[] {
				Path.DirectorySeparatorChar,
				Path.AltDirectorySeparatorChar,
			};

			var parts = path.Split(sepChars, StringSplitOptions.RemoveEmptyEntries);

			// ignore the very first double-sepchars in a UNC path
			if (parts.Length >= 2 && path.StartsWith("\\\\")) {
				parts[1] = "\\\\{}\\{}".With(parts[0], parts[1]);
				parts = parts.Copy(1, null);
			}

			var partial = "";

			if (rightToLeft) {
				for ( int i = parts.Length - 1; i >= 0; i-- ) {
					if (cumulative) {
						if (i == parts.Length -1)
							partial = parts[i];
						else
							partial = parts[i] + Path.DirectorySeparatorChar + partial;
						yield return partial;
					}
					else
						yield return parts[i];
				}
			}
			else {
				for ( int i = 0; i < parts.Length; i++ ) {
					if (cumulative) {
						if (i == 0)
							partial = parts[i];
						else
							partial = partial + Path.DirectorySeparatorChar + parts[i];
						yield return partial;
					}
					else
						yield return parts[i];
				}
			}
		}
	}

	/// <summary> Gets the longest existing portion of the missingPath. </summary>
	/// <param name="dirSuffix">
	///  When set, the path will be suffixed with a '\' if it points to a directory.
	/// </param>
	public static string GetLongestExistingPath(
		string path,
		string dirSuffix = "\\")
	{
		if (path == null)
			return null;

		var r = "";
		var found = false;

		// Components are checked left to right, cumulatively, and the walk stops at the first one
		// that is neither a file nor a folder. The suffix is added only if the last existing
		// component was a folder.
		foreach (var i in GetPathComponents(path, true, false)) {
			if (Directory.Exists(i))
				found = true;
			else if ( !File.Exists(i) ) {
				// nonexistant component found, return previous component.
				break;
			}
			else
				found = false;

			r = i;
		}

		return r + (found ? dirSuffix : "");
	}

	/// <summary> Finds the closest matching filename and path at missingPath. </summary>
	/// <remarks> Only Windows paths are supported. </remarks>
	/// <param name="missingPath">                      The missing path. </param>
	/// <param name="tryUniqueMatchWithoutSpacesFirst"> True to try unique match without spaces first. </param>
	/// <returns> The nearest item, or null on failure. </returns>
	public static string FindNearest(
		string missingPath,
		bool tryUniqueMatchWithoutSpacesFirst = true)
	{
		var existingPath = GetLongestExistingPath(missingPath);
		if (existingPath == "")
			return null;
		
		var missingTail = missingPath.Substring(existingPath.Length);
		var missingNameOrig = GetFirstComponent(missingTail);
		var missingName = missingNameOrig.ToUpper();

		var listOrig = Directory.GetFileSystemEntries(existingPath).Select(path =>
			Path.GetFileName(path)
		).ToArray();

		var list = listOrig.Select(path =>
			path.ToUpper()
		).ToArray();

		// The rest of the missing tail is put back under the matched entry when that full path
		// exists. Otherwise only the matched entry is returned.
		Func<int, string> match = delegate(int index) {
			var result = Path.Combine(
				existingPath,
				listOrig[index],
				TrimDirSeps(missingTail.Substring(missingNameOrig.Length))
			);

			if ( !File.Exists(result) && !Directory.Exists(result) )
				return Path.Combine( existingPath, listOrig[index] );
			return result;
		};

		// A match that ignores spaces and case is tried first, and is used only when exactly one
		// entry fits. After that an entry that starts or ends with the name is tried, again only
		// when it is the only such entry. Last comes the fuzzy FindNearest.
		if (tryUniqueMatchWithoutSpacesFirst) {
			var missingNameUnspaced = missingName.RemoveSpaces();
			var listUnspaced = list.Select(path => path.RemoveSpaces()).ToArray();

			var i = Array.IndexOf(listUnspaced, missingNameUnspaced);

			if (i != -1 && i == Array.LastIndexOf(listUnspaced, missingNameUnspaced))
				return match(i);

			i = Array.FindIndex(listUnspaced, s => s.StartsWith(missingNameUnspaced) || s.EndsWith(missingNameUnspaced));
			
			if (i != -1 && i == Array.FindLastIndex(listUnspaced, s => s.StartsWith(missingNameUnspaced) || s.EndsWith(missingNameUnspaced)))
				return match(i);
		}

		return match( Array.IndexOf(list, missingName.FindNearest(list)) );
	}

	/// <summary>
	///  Adds the given suffix before the filepath's extension.
	/// </summary>
	/// <remarks> 
	///  The path must have an extension.  If the suffix is null or blank,
	/// 	the path is returned unchanged.
	/// </remarks>
	public static string AddSuffix(
		this string path,
		string suffix)
	{
		if ( string.IsNullOrEmpty(suffix) || string.IsNullOrEmpty(path) )
			return path;

		return
			Path.Combine(
				GetParentDirectory(path),
				GetBaseName(path) + suffix +
				"." + GetCompleteExtension(path)
		);
	}

	/// <summary> Changes the path extension. </summary>
	/// <exception cref="ArgumentException">
	///  Cannot operate on empty paths, or paths with empty extensions.
	/// </exception>
	/// <param name="path">    The path to change. </param>
	/// <param name="newExt">
	/// 	The new extension.  This should not include the leading dot.
	/// 	The string will be correctly appended to the before extension part of path.
	/// 	If this is null or empty, the existing extension is simply removed -
	/// 	and the period, too.
	/// </param>
	/// <returns> path. with the new extension. </returns>
	public static string ChangeExtension(
		this string path,
		string newExt)
	{
		// The last extension alone is replaced. "a.tar.gz" with "zip" gives "a.tar.zip", and with
		// null gives "a.tar".
		string e = GetLastExtension(path);
		if (e == "")
			throw new ArgumentException("The path does not have an extension");

		return
			(newExt == null || newExt == "")
			? path.Slice(-e.Length - 1)
			: path.Slice(-e.Length) + newExt;
	}

	/// <summary>
	///  Gets the full path name for a relative path.  It does not doesn't 
	/// 	verify the existence of the path on disk.
	/// </summary>
	/// <remarks>
	///  If basePath is set and path starts with basePath, the basePath is removed
	///  from path, after which absolute conversion is performed.  If absolute
	///  conversion fails with both the original path and with the basePath fixed
	///  path, basePath will be tried as a simple prefix of path, at which point
	///  a failure gives up and returns null.
	/// </remarks>
	/// <param name="path">     The path to convert. </param>
	/// <param name="basePath"> The prefix removed if "path" starts with "basePath". </param>
	/// <returns> The full path name, or null.  </returns>
	public static string GetFullPath(
		string path,
		string basePath)
	{
		if (path == null)
			return null;

		// The base path is removed only as an exact, case-sensitive leading match.
		if ( !string.IsNullOrWhiteSpace(basePath) && path.StartsWith(basePath) )
			path = path.Substring(basePath.Length);

		// The attempts run from cheapest to costliest: the path as given, the path after FixPath,
		// an overlap of base and path, and finally drive letters mapped to network shares.
		var s = GetFullPathCore(path, basePath);
		
		if (s == null) {
			path     = FixPath(path);
			basePath = FixPath(basePath);
			s = GetFullPathCore(path, basePath);
		}

		if (s == null) {
			try {
				basePath.TrimEnd(Path.DirectorySeparatorChar);
				path.TrimStart(Path.DirectorySeparatorChar);

				string overlap = StringUtil.GetOverlap(basePath, path, false);
				if (overlap.Length > 0) {
					string testPath = basePath;
					if (overlap.Length < path.Length)
						testPath += path.Substring(overlap.Length);
					if (File.Exists(testPath))
						s = testPath;
				}
			}
			catch {
			}
		}

		if (s == null) {
			if ( ResolveUnc(ref path) || ResolveUnc(ref basePath) )
				s = GetFullPathCore(path, basePath);
		}

		if (s == null)
			ThrowIfTooLong( (basePath == null ? 0 : (basePath.Length + 1)) + (path == null ? 0 : path.Length) );
		return s;
	}

	static string GetFullPathCore(
		string path,
		string basePath)
	{
		try {
			// With no base path, or when the path already exists, it is resolved against the
			// current directory. Otherwise the base joined with the whole path is tried, then the
			// base joined with the file name alone.
			if (basePath == null || File.Exists(path))
				return Path.GetFullPath(path);

			var s = Path.Combine(basePath, path);
			if (File.Exists(s))
				return s;

			s = Path.Combine( basePath, Path.GetFileName(path) );
			if (File.Exists(s))
				return s;
		}
		catch {
		}

		return null;
	}

	/// <summary>
	/// Attempts to map any drive, returning path converted from UNC to drive if a match is found.
	/// </summary>
	public static bool ResolveUnc(
		ref string path)
	{
		if ( string.IsNullOrWhiteSpace(path) )
			return false;

		try {

			int length = 1024;
			StringBuilder drive = new StringBuilder(length);
			// The first character is taken as a drive letter. A non-zero result means it is not a
			// mapped network drive, and path is left unchanged.
			int check = Native.WNetGetConnection(path[0] + ":", drive, ref length);

			if (check != 0)
				return false;
			// The first three characters, the "X:\" part, are replaced by the mapped share. A bare
			// drive becomes just the share.
			if (path.Length > 3)
				path = Path.Combine( drive.ToString(), path.Substring(3) );
			else
				path = drive.ToString();
			return true;
		}
		catch {}

		return false;
	}

	/// <returns> True if any path is mapped to a drive. </returns>
	public static bool AnyMapped(params string[] paths)
	{
		foreach (var i in paths) {
			var p = i;
			if ( ResolveUnc(ref p) )
				return true;
		}

		return false;
	}

	/// <summary>
	/// Renames the extension to all lower-case if it and its file exist.  Returns
	/// the path with all lower-case letters in the extension.  If file does not
	/// exist or has an empty extension, path is returned unchanged.
	/// </summary>
	public static string QuellUppercaseExtension(
		string path)
	{
		if (path == null)
			return null;

		var extLower = GetLastExtensionLower(path);
		if (extLower == "")
			return path;

		// Only the extension is lowercased. The rest of the name keeps its case.
		var pathLower = path.Slice(-extLower.Length) + extLower;

		// path exists, it doesn't already have a lower cased extension,
		// and we were able to lower case the extension:
		if (path != pathLower && File.Exists(path)) {
			try {
				// On a case-insensitive file system, pathLower names the same file as path. Equal
				// attributes then let the rename go ahead. Differing attributes are taken to mean
				// a separate file already holds the lower-case name.
				if ( File.Exists(pathLower) && File.GetAttributes(pathLower) != File.GetAttributes(path) ) {
					Msg.Debug( "Unable to lower case the extension on disk because {0} already exists.", Path.GetFileName(pathLower) );
					return path;
				}

				File.Move(path, pathLower);
			}
			catch (Exception x) {
				Msg.Debug("Unable to lower case the extension on disk:  {0}", x.Message);
				return path;
			}
		}

		return pathLower;
	}

	public static string[] QuellUppercaseExtension(
		string[] paths)
	{
		if (paths == null)
			return null;

		for (int i = 0; i < paths.Length; i++) {
			// The array is changed in place and is also returned.
			paths[i] = QuellUppercaseExtension(paths[i]);
		}
		return paths;
	}

	//
	// Filename Methods
	//

	internal static char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

	static char[] InvalidPathNameChars = InvalidFileNameChars
		.Where(c => !IsDirSepChar(c) && c != Path.VolumeSeparatorChar).ToArray();

	/// <summary> Returns a dot appended to <see cref="Path.GetInvalidFileNameChars()"/>. </summary>
	public static char[] GetInvalidFileNameCharsPlusDot()
	{
		return ArrayUtil.Extend(InvalidFileNameChars, '.');
	}

	/// <summary>
	///  Replaces invalid path characters with an underscore (or a specified
	/// 	character), and trims it to <see cref="MaxPath"/> from the right
	/// 	(or an optional base path length is added to the maximum).
	/// </summary>
	/// <remarks>
	///  A leading "_" in the result is changed to the cutoffPrefix, if not empty.
	/// </remarks>
	/// <param name="text">         A single file or folder name, not a full path. </param>
	/// <param name="baseLen">      A additional length to include in the maximum count.  </param>
	/// <param name="invalid">      The replacement for invalid characters.  </param>
	/// <param name="cutoffPrefix"> The prefix to place in place of a leading underscore. </param>
	public static string ConvertToFileName(
		string text,
		int    baseLen      = 0,
		string invalid      = "_",
		string cutoffPrefix = "_")
	{
		string fileName = ConvertToFileNameCore(text, invalid);
		// Trimming is from the left, so the end of the name is kept. baseLen allows room for a
		// folder that will be prepended later.
		return StringUtil.TrimStart(fileName, MaxPath, baseLen, 1, cutoffPrefix);
	}

	/// <summary>
	///  Replaces invalid path characters with an underscore (or a specified
	/// 	character), and trims it to <see cref="MaxPath"/> from the right
	/// 	(or an optional base path length is added to the maximum).
	/// </summary>
	/// <remarks>
	///  A leading "_" in the result is changed to the cutoffPrefix, if not empty.
	/// </remarks>
	/// <param name="path">         A full path, or just individual components.</param>
	/// <param name="baseLen">      A additional length to include in the maximum count.  </param>
	/// <param name="sep">          The separator between path components in the result. May be empty.  </param>
	/// <param name="invalid">      The replacement for invalid characters.  </param>
	/// <param name="cutoffPrefix"> The prefix to place in place of a leading underscore. </param>
	/// <remarks>The sep parameter may be null. </remarks>
	public static string ConvertPathToFileName(
		string path,
		int    baseLen      = 0,
		string sep          = "_",
		string invalid      = "_",
		string cutoffPrefix = "_")
	{
		string fileName = string.Join(
			sep ?? "",
			GetPathComponents(path).Select(i => ConvertToFileNameCore(i, invalid) )
		);

		return StringUtil.TrimStart(fileName, MaxPath, baseLen, 1, cutoffPrefix);
	}

	/// <summary>
	/// Replaces invalid path characters with an underscore (or a specified character),
	/// trims it to <see cref="MaxPath"/> from the right (or an optional base path length
	/// is added to the maximum), and removes all non-alphanumeric characters.  The first
	/// character of each component will be upper case, and all other characters will be
	/// changed to lower case.
	/// </summary>
	/// <remarks> A leading "_" in the result is changed to the cutoffPrefix, if not empty. </remarks>
	/// <param name="path">  A full path, or just individual parts.</param>
	/// <param name="baseLen">Anoth length to factor in. </param>
	/// <param name="cutoffPrefix"> The prefix to place in place of a leading underscore. </param>
	public static string ConvertPathToCompactFileName(
		string path,
		int    baseLen      = 0,
		string cutoffPrefix = "_")
	{
		string fileName = string.Concat(
			GetPathComponents(path)
			.Select(i => Compactify(i) )
		);

		return StringUtil.TrimStart(fileName, MaxPath, baseLen, 1, cutoffPrefix);
	}

	static string ConvertToFileNameCore(
		string text,
		string invalid)
	{
		// The dot counts as invalid here as well, so "a.b" becomes "a_b". The result can never be
		// mistaken for a name with an extension.
		var invalids = GetInvalidFileNameCharsPlusDot();
		var trimStart = true;

		return StringUtil.Replace( text, c => invalids.Contains(c), invalid, trimStart );
	}

	static string Compactify(string s)
	{
		var result = new StringBuilder();

		// Only letters and digits are kept. Each component starts with a capital and the rest is
		// lowercase, so "Docs/my file-2" becomes "DocsMyfile2".
		for ( int i = 0; i < s.Length; i++ ) {
			if ( char.IsLetterOrDigit( s[i] ) )
				result.Append(
					(result.Length == 0)
					? char.ToUpper( s[i] )
					: char.ToLower( s[i] )
				);
		}

		return result.ToString();
	}

	/// <summary>
	///  Verifies that a the path is valid for Windows.
	///  Invalid characters checked are restricted to any of the InvalidFileName characters.
	///  Other reasons for a fail include overly long paths or invalid spacing in the path, i.e.:
	///  - Trailing or leading whitespace
	///  - Multiple directory separators
	/// </summary>
	public static bool IsValidPath(
		string path)
	{
		if (path == null)
			return false;

		if ( path.Length > MaxPath || path.IndexOfAny(InvalidPathNameChars) != -1 ) {
			Msg.Debug(
				path.Length > MaxPath
				? "Path exceeds " + MaxPath + " characters."
				: "Path contains invalid characters."
			);
			return false;
		}

		// A UNC path may not contain any volume separator. A local path may have at most one, and
		// only after a single drive letter. Where the volume separator is also a directory
		// separator there are no drive letters to check.
		if ( path.StartsWith(@"\\") ) {
			path = path.Substring(2);
			if (path.IndexOf(Path.VolumeSeparatorChar) != -1) {
				Msg.Debug("UNC path contains volume separator.");
				return false;
			}
		}
		else if ( !IsDirSepChar(Path.VolumeSeparatorChar) ) {
			var volsplit = path.Split(Path.VolumeSeparatorChar);
			if (volsplit.Length > 2) {
				Msg.Debug("Path contains more than one volume separator.");
				return false;
			}
			if (volsplit.Length == 2) {
				if (volsplit[0].Length != 1 || !char.IsLetter(volsplit[0][0])) {
					Msg.Debug("Path contains invalid drive letter character.");
					return false;
				}
				path = volsplit[1];
			}
		}

		// Every character in InvalidFileNameChars other than the separators was rejected above, so
		// its first entry, which is not a separator, cannot occur in the path. That makes it usable
		// as a neutral split marker for both separator kinds.
		var sep = InvalidFileNameChars[0];
		path = path.Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		path = path.Replace(Path.DirectorySeparatorChar, sep).Replace(Path.AltDirectorySeparatorChar, sep);
		string[] comp = path.Split(sep);
		foreach (string s in comp) {
			// An empty component means doubled separators. A component that changes when trimmed
			// has leading or trailing spaces.
			if ((s == "") || (s.Trim() != s)) {
				Msg.Debug(s == "" ? "Path contains runs of directory separators." : "Path contains invalid spaces. Component: '" + s + "'");
				return false;
			}
		}
		return true;
	}

	/// <remarks>
	/// Invalid characters checked are restricted to InvalidFileName characters
	/// and any directory or volume separator characters.
	/// </remarks>
	public static bool IsValidFilename(
		string fileName)
	{
		if (string.IsNullOrEmpty(fileName))
			return false;
		// Both kinds of separator and the volume separator are rejected here, so the name has to
		// be a single component.
		return fileName.IndexOfAny(InvalidFileNameChars) == -1
			&& !fileName.Contains(Path.DirectorySeparatorChar)
			&& !fileName.Contains(Path.AltDirectorySeparatorChar)
			&& !fileName.Contains(Path.VolumeSeparatorChar)
		;
	}

	/// <summary>
	/// Attempts to fix an invalid path.
	/// < para />
	/// Any invalid characters are replaced with '_' from left to right, and any segment
	/// with trailing or leading spaces are cleaned up such that the full path is valid
	/// for Windows OS.
	/// < para />
	/// Returns null if:
	/// <list type="bullet">
	///  <item> path is null
	///  <item> too long
	///  <item> final result is invalid
	/// </list>
	/// </summary>
	public static string FixPath(
		string path)
	{
		if (path == null)
			return null;

		// Surrounding whitespace and quotes are removed before any character is replaced, so a
		// quoted path is fixed rather than having its quotes turned into underscores.
		string fixPath = path.Trim().Trim('\'', '"');
		path = fixPath.Replace( c => InvalidPathNameChars.Contains(c), '_', false );

		if (path.Length > MaxPath)
		{
			// An overlong path is shortened by cutting its base name and marking the cut with
			// dots. Base names of four characters or fewer (three with an extension) are too short
			// to shorten, and null is returned for them.
			var name = GetBaseName(path);
			var ext = GetCompleteExtension(path);
			bool noExt = ext == "";

			if ( name.Length <= (noExt ? 4 : 3) )
				// can't work with very short filenames
				return null;

			// length already greater than max minus the short base filename
			int length = ( path.Length + (noExt ? 0 : (ext.Length + 1)) ) - name.Length;
			if (length > MaxPath - (noExt ? 4 : 3))
				return null;

			length = MaxPath - ( length + (noExt ? 3 : 2) );

			path = path.Replace(name, name.Slice(length) + (noExt ? "..." : "..") );
		}

		bool isUnc = path.StartsWith(@"\\");

		// Invalid characters were already replaced with '_', so this marker cannot collide with
		// text in the path.
		var sep = InvalidFileNameChars[0];
		path = path.Replace(Path.DirectorySeparatorChar, sep).Replace(Path.AltDirectorySeparatorChar, sep);
		var sb = new StringBuilder(path.Length + 3);
		// Blank components are dropped and the rest are trimmed. The separator after the last kept
		// component is then removed.
		foreach (var s in path.Split(sep)) {
			if (s.Trim() != "") {
				sb.Append( s.Trim() );
				sb.Append(isUnc ? '\\' : Path.DirectorySeparatorChar);
			}
		}
		if (sb.Length > 0)
			sb.Remove(sb.Length - 1, 1);
		if (isUnc)
			sb.Insert(0, @"\\");
		path = sb.ToString();

		// The rebuilt path must still pass IsValidPath, or null is returned.
		if ( !IsValidPath(path) )
			return null;
		return path;
	}

	public static bool IsDirSepChar(
		char c)
	{
		return c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar;
	}

	/// <summary> Removes both forward and backwards slashes. </summary>
	/// <param name="s">   A path. </param>
	/// <remarks> The string is trimmed such that a path the begins with a slash is valid. </remarks>
	/// <returns> null if s is null. </returns>
	public static string TrimDirSeps(
		string s)
	{
		if (s == null)
			return null;

		return s.Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
	}

	/// <summary>
	/// 	Replaces each AltDirectorySeparatorChar with DirectorySeparatorChar.
	/// 	Removes any multiple successive separators.
	/// </summary>
	/// <returns> A normalized path string. </returns>
	public static string NormalizeDirSeps(
		this string path)
	{
		if (path == null)
			return null;

		path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

		var p = path.Replace(
			Path.DirectorySeparatorChar + "" + Path.DirectorySeparatorChar,
			Path.DirectorySeparatorChar.ToString()
		);

		// A single collapsed pair that changed the second character can only be the leading pair
		// of a UNC path such as "\\srv\share". In that case the path is returned as it was, so the
		// UNC prefix is kept.
		if ( p.Length == path.Length - 1 && p[1] != path[1] )
			return path;

		return p;
	}

	/// <summary>
	/// 	Determines whether the name has a protocol string (e.g. "http:" or "ms-patterns:").
	/// </summary>
	/// <returns>
	/// 	True if the specified name has a protocol; otherwise, false.
	/// </returns>
	public static bool HasProtocol(
		string name)
	{
		if (name == null)
			return false;

		for (int i = 0; i < name.Length; i++) {
			// Two or more letters are required before the colon, so "C:" drive letters are not
			// taken for protocols.
			if (name[i] == ':')
				return i > 1;

			if (!char.IsLetter(name[i]))
				return false;
		}

		return false;
	}

	public static string QuotePath(
		this string path)
	{
		bool dQuote =  path.StartsWith("\"") && path.EndsWith("\"");
		bool sQuote =  path.StartsWith("'" ) && path.EndsWith("'");
		return ( dQuote || sQuote ) ? path : ('"' + path + '"');
	}


	//
	// Uri Methods
	//

	class WorkaroundUri : Uri
	{
		///<summary>
		///  Uri constructor that does nothing. Using this to get at Uri's Escape method.
		///</summary>
		public WorkaroundUri()
			: base("")
		{ }

		public static string Escape(
			string s)
		{
			// EscapeUriString is protected on Uri, so this nested subclass exposes it. '#' is
			// escaped by hand because EscapeUriString leaves it alone.
			s = EscapeUriString(s);
			return s.Replace("#", "%23");
		}
	}


	/// <summary>
	/// Returns true if the path parses as a uri without a fragment.
	/// </summary>
	public static bool IsValidUrl(
		string path)
	{
		if ( string.IsNullOrEmpty(path) )
			return false;

		try {
			var uri = new Uri(path);
			// A URL with a fragment is rejected as well as one that fails to parse.
			if (uri.Fragment != "")
				return false;
		}
		catch (UriFormatException) { return false; }
		return true;
	}

	/// <summary>
	///  Converts a file URI (RFC 1738) to a path name. Does not verify the
	///  existense of the file on disk.
	/// </summary>
	/// <param name="url">   An RFC 1738 formatted file url, such as in foo.html. </param>
	public static string UrlToPath(
		string url)
	{
		if ( string.IsNullOrEmpty(url) )
			return null;

		Uri	uri = new Uri(url);
		string	p = uri.LocalPath;

		// LocalPath leaves out the fragment. Putting it back keeps a '#' that was part of the file
		// name.
		if (uri.Fragment != null && uri.Fragment.Length > 0)
			p += uri.Fragment;
		return p;
	}

	/// <summary>
	/// Prepends "file://" to the argument. 
	/// </summary>
	public static string PathToUrl(
		string path)
	{
		if ( string.IsNullOrEmpty(path) )
			return null;

		if ( path.StartsWith("\\\\") )
			path = path.Substring(2);
		else
			path = '/' + path;

		return
			"file://" +
			WorkaroundUri.Escape(
				path
				.Replace(Path.AltDirectorySeparatorChar   , '/')
				.Replace(Path.DirectorySeparatorChar      , '/')
			);
	}


	//
	// Extraction
	//

	/// <summary>
	/// Guesses the path from text, which may be an HTML anchor or any arbitrary text,
	/// but which must include the path somewhere.
	/// </summary>
	public static string ExtractPath(
		string text)
	{
		if ( string.IsNullOrEmpty(text) )
			return null;

		// find the start of the path
		int start = -1;
		// The start is taken as the first single letter followed by a colon, as in a drive letter.
		// A colon with two letters before it, as in "http:", is passed over.
		for (int ic = 1; ic < text.Length; ic++) {
			ic = text.IndexOf(':', ic);
			if (ic == -1)
				break;

			if ( char.IsLetter( text[ic - 1] ) ) {
				if (ic < 2 || !char.IsLetter( text[ic - 2] ) ) {
					start = ic - 1;
					break;
				}
			}
		}
		if (start == -1)
			start = Math.Max(text.IndexOf(@"\\"), 0);

		// if the path was inside quotes, use those quotes as the text
		if (start > 0) {
			// Opening and closing characters are paired by index, so a path after a backtick ends
			// at a single quote.
			var start2 = new char[] { '\'', '"', '`', '<', '[', '(' };
			var end    = new char[] { '\'', '"', '\'', '>', ']', ')' };
			int i = Array.IndexOf(start2, text[start - 1]);
			if (i != -1) {
				int j = text.IndexOf(end[i], start + 1);
				if (j != -1)
					text = text.Slice(start, j);
			}
			else {
				text = text.Substring(start);
			}
		}

		// cut line off before first newline - that's where the path should have ended
		int nl = text.IndexOf('\n');
		if (nl == -1)
			nl = text.Length;
		else {
			// Any carriage return, wherever it falls, moves the cut point to that character.
			int x = text.IndexOf('\r');
			if (x != -1)
				nl = x;
		}
		// A path that breaks across lines is tried twice: first with the line breaks turned into
		// spaces, then with them removed. Only after both fail is the text cut at the first line
		// break.
		if (nl < text.Length) {
			string single = text.Replace('\r', ' ').Replace('\n', ' ').TrimEnd();
			if ( ExtractPathCore(ref single) )
				return single;
			single = text.Replace("\r", "").Replace("\n", "").TrimEnd();
			if ( ExtractPathCore(ref single) )
				return single;
		}

		// otherwise, cut up to \n and remove trailing whitespace
		text = text.Slice(nl).TrimEnd();
		if ( !ExtractPathCore(ref text) )
			return null;

		return text;
	}

	static bool ExtractPathCore(
		ref string path)
	{
		// The path is cut at the first character Windows rejects in paths, such as a quote or '<',
		// which usually ends a path embedded in markup.
		int start = path.IndexOfAny( Path.GetInvalidPathChars() );
		if (start != -1)
			path = path.Slice(start);

		if (path.Length == 0)
			return false;

		if ( CompletePath(ref path) )
			return true;

		try {
			// try to terminate after the path's extension - if inside another html element, it
			// would still be within quotes or something, so the first rule would have worked
			start = path.LastIndexOf('.');
			if (start == -1)
				return false;
			if (start == path.Length - 1) {
				path = path.Slice(-1);
				return CompletePathCore(ref path);
			}
			else {
				// whitespace
				char[] ws = StringUtil.GetWhitespaceChars();
				start = path.IndexOfAny(ws, start);
				if (start != -1) {
					path = path.Slice(start);
					return CompletePathCore(ref path);
				}
			}
		}
		catch {
		}

		return false;
	}

	static bool CompletePath(
		ref string path)
	{
		try {
			// Completion may rewrite path partway through, so the caller's value is restored when
			// it fails.
			string original = path;
			if ( CompletePathCore(ref path) )
				return true;
			else
				path = original;
		}
		catch {
		}
		return false;
	}

	static bool CompletePathCore(
		ref string path)
	{
		if ( Exists(ref path) )
			return true;

		string name = Path.GetFileName(path);
		if ( string.IsNullOrEmpty(name) )
			return false;
		name = name.Trim();

		path = Path.Combine( Path.GetDirectoryName(path), name );
		if ( Exists(ref path) )
			return true;

		// if we had an invalid filename, try checking only the part that was preceding it using a wild card
		string dir = path.Slice(-name.Length);
		if ( Directory.Exists(dir) ) {
			string[] searchResults = Directory.GetFiles(dir, name + "*", SearchOption.TopDirectoryOnly);
			if ( ArrayUtil.IsNullOrEmpty(searchResults) )
				return false;
			if (searchResults.Length == 1) {
				path = searchResults[0];
				return ExistsCore(ref path);
			}
		}
		else {
			// If the folder is missing, these folder-name rewrites are tried in turn and the whole
			// completion runs again on the result.
			if ( dir.Contains("DevUser\\") ) {
				path = path.Replace("DevUser\\", "");
				return CompletePathCore(ref path);
			}

			if ( dir.Contains("ImageDatabase\\") ) {
				path = path.Replace("ImageDatabase\\", "Biology\\ImageDatabase\\");
				return CompletePathCore(ref path);
			}
		}

		return false;
	}

	static bool Exists(
		ref string path)
	{
		try {
			// ExistsCore may replace path with a shortcut target, so the original is restored when
			// the check fails.
			string original = path;
			if ( ExistsCore(ref path) )
				return true;
			else
				path = original;
		}
		catch {
		}
		return false;
	}

	static bool ExistsCore(
		ref string path)
	{
		if ( !(File.Exists(path) || Directory.Exists(path)) )
			return false;

		// If path is a LNK, see where it points to
		if ( !path.ToUpper().EndsWith(".LNK") )
			return true;

		path = ShellUtil.FollowShortcut(path);
		// A shortcut is followed only one level. A target that is itself a .lnk is treated as not
		// existing, so shortcut chains and loops end here.
		return path != null && !path.ToUpper().EndsWith(".LNK") && ExistsCore(ref path);
	}
		
		
	//
	// Filtering
	//
		

	public static string GetRegex(
		string[] exts)
	{
		return @"(?i:\." + StringUtil.FormatList(exts, @"|\.") + @")\z";
	}

	public static string[] Filter(
		string   path,
		string[] exts)
	{
		return Filter(path, GetRegex(exts) );
	}

	public static string[] FilterOut(
		string   path,
		string[] exts)
	{
		return FilterOut( path, GetRegex(exts) );
	}

	public static string[] Filter(
		string path,
		string regex)
	{
		// The last argument picks the mode: true keeps names that match, false keeps names that do
		// not.
		RegexFilter filter = new RegexFilter(regex, true);
		return Filter(path, filter.Filter );
	}

	public static string[] FilterOut(
		string path,
		string regex)
	{
		RegexFilter filter = new RegexFilter(regex, false);
		return Filter(path, filter.Filter );
	}

	class RegexFilter
	{
		WindowsRegex r = new WindowsRegex(".*");
		bool accepting = true;

		public RegexFilter()
		{ }

		public RegexFilter(
			string regex,
			bool   accepting)
		{
			r = new WindowsRegex(regex);
			this.accepting = accepting;
		}

		public bool Filter(
			string text)
		{
			bool b = r.IsMatch(text);
			return accepting ? b : !b;
		}
	}


	public static string[] Filter(
		string            path,
		Predicate<string> filter)
	{
		string[] files;
		try {
			// An unreadable folder returns null, not an empty array.
			files = Directory.GetFiles(path);
		}
		catch (Exception x) {
			Msg.Error("Unable to open folder '{0}': {1}", path, x.Message);
			return null;
		}

		var filtered = new List<string>();
		for (int i = 0; i < files.Length; i++) {
			if ( filter(files[i] ) )
				filtered.Add(files[i]);
		}

		return filtered.ToArray();
	}


	//
	// Saving
	//
	
	
/// <summary>
/// Files paths can become used more than once due to fixing or autorenaming.
/// This confirms overwrites after all fixing and autorenaming are done.
/// </summary>
	public static string PrepForSavingUi(
		string path)
	{
		// Fresh null answers mean every question may be asked. The overloads that take ref bool?
		// carry the user's answers back so that later calls can skip the prompts.
		bool? autoRename = null;
		bool? allowReplace = null;
		string[] paths = PrepForSavingUi(new string[] { path }, ref autoRename, ref allowReplace);
		if (paths != null)
			return paths[0];
		return null;
	}

/// <param name="autoRename">
///  When null, a dialog will prompt the user about automatically cleaning up the path.
///  When true, the path will automatically be fixed or renamed as needed.
///  When false,  paths with a duplicate path or an invalid filename will not have
///  the file saved.
/// </param>
/// <param name="allowReplace">
///  When null, a dialog will prompt the user if existing files can be overwritten.
///  When true, existing files are overwritten.
///  When false, existing files are renamed if autoRename is true, otherwise the file is not saved.
/// </param>
	public static string PrepForSavingUi(
		string   path,
		ref bool? autoRename,
		ref bool? allowReplace)
	{
		string[] paths = PrepForSavingUi(new string[] { path }, ref autoRename, ref allowReplace);
		if (paths != null)
			return paths[0];
		return null;
	}

	public static string[] PrepForSavingUi(
		string[] paths)
	{
		bool? autoRename = null;
		bool? allowReplace = null;
		return PrepForSavingUi(paths, ref autoRename, ref allowReplace);
	}

/// <summary>
/// Files paths can become used more than once due to fixing or autorenaming.
/// This confirms overwrites after all fixing and autorenaming are done.
/// </summary>
/// <param name="autoRename">
///  When null, a dialog will prompt the user about automatically cleaning up the path.
///  When true, the path will automatically be fixed or renamed as needed.
///  When false,  paths with a duplicate path or an invalid filename will not have
///  the file saved.
/// </param>
/// <param name="allowReplace">
///  When null, a dialog will prompt the user if existing files can be overwritten.
///  When true, existing files are overwritten.
///  When false, existing files are renamed if autoRename is true, otherwise the file is not saved.
/// </param>
	public static string[] PrepForSavingUi(
		string[]  paths,
		ref bool? autoRename,
		ref bool? allowReplace)
	{
		// Note that setting OverwritePrompt to false and passing false to allowOverwrite are
		// different!  When OverwritePrompt is false, we can overwrite any file on the system.
		// If allowOverwrite is false, we can only overwrite an existing file that we are not
		// overwriting *now*.

		if (paths == null)
			throw new ArgumentNullException("paths");

		string dupeMsg =
			"Some paths are used more than once.\n\n" +
			"Rename all duplicates automatically?";
		string invalidMsg =
			paths.Length == 1
			? string.Format("The path '{0}' is invalid.\n\nAttempt to fix automatically?", paths[0] ?? "")
			: "Some paths are invalid.\n\nAttempt to fix all automatically?";
		string replaceMsg =
			paths.Length == 1
			? string.Format( "The file '{0}' already exists.\n\nOverwrite?", paths[0] != null ? Path.GetFileName(paths[0]) : "" )
			: "Some files already exist.\n\nOverwrite all?.";
		string replaceMsgDir =
			paths.Length == 1
			? string.Format("The folder '{0}' already exists.\n\nReplace?", paths[0] != null ? Path.GetFileName(paths[0]) : "")
			: "Some folders already exist.\n\nReplace all?.";
		string renameMsg =
			"Rename automatically?";

		string[] result = (string[]) paths.Clone();

		var needsUserPath = new System.Collections.BitArray( result.Length );

		DialogResult dr = DialogResult.None;

		//
		// Deal with dupes
		//
		for (int i = 0; i < result.Length; i++) {

			// Deal with dupes
			if ( !string.IsNullOrEmpty( result[i] ) && Array.IndexOf(result, result[i], 0, i) != -1 ) {

				if ( !autoRename.HasValue ) {
					dr = MessageBox.Show(dupeMsg, "Duplicate path", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

					if (dr == DialogResult.Cancel)
						return null;

					autoRename = (dr == DialogResult.Yes);
				}

				// The rename is checked only against the other entries in this batch, not against
				// the disk. Existing files are handled in the later pass.
				if ( autoRename == true )
				    result[i] = AutoRename(result[i], result);
				else {
					result[i] = null;
					needsUserPath[i] = true;
				}
			}

		}

		//
		// Deal with invalid filenames
		//
		for (int i = 0; i < result.Length; i++) {

			// Deal with any invalid path name character/s
			if ( !string.IsNullOrEmpty( result[i] ) && !IsValidPath( result[i] ) ) {

				if ( !autoRename.HasValue ) {
					dr = MessageBox.Show(invalidMsg, "Invalid path", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

					if (dr == DialogResult.Cancel)
						return null;

					autoRename = (dr == DialogResult.Yes);
				}

				if (autoRename == true) {
					var autoName = FixPath( result[i] );

					// The fixed name can collide with another entry in the batch, and FixPath can
					// return null. Either way the entry falls back to a numbered name.
					if (autoName == null || Array.IndexOf(result, autoName) != -1)
						result[i] = AutoRename(autoName, result);
					else
						result[i] = autoName;
				}
				else {
					result[i] = null;
					needsUserPath[i] = true;
				}
			}

		}


		//
		// Skip if overwriting is all allowed
		//
		if ( allowReplace != true )
			for (int i = 0; i < result.Length; i++) {
				if ( !string.IsNullOrEmpty( result[i] ) ) {
				
					// Deal with any existing files
					if ( File.Exists( result[i] ) ) {

						if ( !allowReplace.HasValue ) {
							dr = MessageBox.Show(replaceMsg, "Existing file", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

							if (dr == DialogResult.Cancel)
								return null;

							allowReplace = (dr == DialogResult.Yes);
						}

						// Once replacing is allowed, the rest of the batch needs no check, so the
						// loop ends instead of going on to the next entry.
						if (allowReplace == true)
							break;

						if ( !autoRename.HasValue ) {
							dr = MessageBox.Show(renameMsg, "Existing file", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

							if (dr == DialogResult.Cancel)
								return null;

							autoRename = (dr == DialogResult.Yes);
						}

						if (autoRename == true) {
							result[i] = AutoRename( result[i] );
						}
						else {
							result[i] = null;
							needsUserPath[i] = true;
						}
					}


					// Deal with any colliding folders folders
					else if ( Directory.Exists( result[i] ) ) {

						if ( !allowReplace.HasValue ) {
							dr = MessageBox.Show(replaceMsgDir, "Existing folder", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

							if (dr == DialogResult.Cancel)
								return null;
							allowReplace = (dr == DialogResult.Yes);
						}

						if (allowReplace == true)
							break;

						if ( !autoRename.HasValue ) {
							dr = MessageBox.Show(renameMsg, "Existing folder", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

							if (dr == DialogResult.Cancel)
								return null;

							autoRename = (dr == DialogResult.Yes);
						}

						if (autoRename == true) {
							result[i] = AutoRename( result[i] );
						}
						else {
							result[i] = null;
							needsUserPath[i] = true;
						}
					}
				}
			}


		for (int i = 0; i < result.Length; i++) {
			if ( needsUserPath[i] ) {
				var dialog = new SaveFileDialog();
				try {
					// The dialog still asks before overwriting unless replacing was granted. The
					// original, unfixed path is offered as the starting name.
					dialog.OverwritePrompt = (allowReplace != true);
					dialog.FileName = paths[i];
					dr = dialog.ShowDialog();
					if (dr == DialogResult.Cancel)
						return null;
					result[i] = dialog.FileName;
				}
				finally {
					dialog.Dispose();
				}
			}
		}


		return result;
	}


	//
	// Reading
	//


	/// <summary> Returns an array of lines from the file (provides no other input options). </summary>
	/// <param name="path"> Location on disk to read. </param>
	/// <returns> List of lines from the file. </returns>
	public static string[] ReadLines(
		string path)
	{
		var lines = new List<string>();

		using (var f = new System.IO.StreamReader(path)) {
			while (true) {
				var text = f.ReadLine();
				if (text == null) break;

				lines.Add(text);
			}
		}

		return lines.ToArray();
	}


	//
	// Helpers
	//


	static string AutoRename(
		string   path,
		string[] paths)
	{
		// A name is free when no other entry in the batch uses it.
		return AutoRename(path, test => Array.IndexOf(paths, test) == -1);
	}

	static string AutoRename(
		string path)
	{
		// A name is free when neither a file nor a folder has that path.
		return AutoRename(
			path,
			test => !(File.Exists(test) || Directory.Exists(test) )
		);
	}

	static string AutoRename(
		string           path,
		Predicate<string> validate)
	{
		if (path == "")
			path = null;

		// Numbering starts at 2 and the suffix goes before the complete extension. "a.tar.gz"
		// becomes "a (2).tar.gz", then "a (3).tar.gz", until validate accepts one. With a null or
		// empty path the names are simply "2", "3" and so on.
		int i = 2;
		string s;
		do {
			// When path is null, AddSuffix is skipped and the bare number becomes the name.
			s = path == null
				? i.ToString()
				: AddSuffix(path, string.Format(" ({0})", i));
			i++;
		} while ( !validate(s) );

		return s;
	}


	//
	// Archives
	// 

	public static Stream OpenUnpacked(
		FileStream fs,
		bool       throwOnNotSupported)
	{
		var path = fs.Name;
		
		if ( string.IsNullOrEmpty(path) )
			throw new ArgumentException("Input stream Name property does not contain path string.");

		var ext = GetLastExtension(path).ToUpper();

			
		try {
			switch (ext) {
				
			// The switch is on the last extension only, so "x.tar.gz" is gzip-decoded and the tar
			// stays packed.
			case "GZ":
				return StreamUtil.GetDecoder(fs, CompressionType.Gzip, true);

			case "BZ2":
				return StreamUtil.GetDecoder(fs, CompressionType.Bzip2, true);

			case "LZMA":
				return StreamUtil.GetDecoder(fs, CompressionType.Lzma, true);

			case "Z":
				throw new NotSupportedException("LZW or Pack compression not supported.");

			case "LZO":
				throw new NotSupportedException("LZO compression not supported.");

			case "ZIP": {
				using (var zip = new ZipFile(fs)) {
					// Use the common root as the reference, the longest name is probably
					// the positive match, and the shortest is proabably the negative match.
					if ( !(zip.Count < 1) ) {
						if ( !(zip.Count < 2) ) {
							ZipEntry result = null;
							int b = 0;
							var filename = System.IO.Path.GetFileName(path);

							foreach (ZipEntry i in zip) {
								int c = StringUtil.GetCommonRoot(filename, i.Name, false).Length;
								if (c > b) {
									result = i;
									b = c;
								}
							}

							if (result != null) {
								// Setting IsStreamOwner to false stops the ZipFile from closing fs
								// when the using block disposes it.
								zip.IsStreamOwner = false;
								return zip.GetInputStream(result);
							}
						}

						// single-file zipped or none were matching
						zip.IsStreamOwner = false;
						return zip.GetInputStream(0);
					}

					throw new Exception("Empty zip archive.");
				}
			}

			case "7Z":
				throw new NotSupportedException("7-Zip archives not supported.");

			case "LZH":
			case "LHZ":
			case "LZX":
			case "RAR":
			case "SIT":
			case "SITX":
				throw new NotSupportedException(ext + " archives not supported.");

			default:
				// A file with an unknown extension is returned as is, unchanged and still open.
				return fs;
			}
		}
		catch (Exception x) {
			if ( x is NotSupportedException && throwOnNotSupported )
				throw x;

			Msg.Debug(x);
			fs.Seek(0, SeekOrigin.Begin);
		}
			
		return fs;
	}
	
	public static Stream OpenUnpacked(
		string archivePath,
		string entryPath)
	{
		var ext = GetLastExtensionLower(archivePath);
		
		switch (ext) {
		case "zip":
			// Only zip archives are supported. An entry that is not found throws instead of
			// returning null.
			using (var zip = new ZipFile(archivePath)) {
				ZipEntry ze = zip.GetEntry(entryPath);
				if (ze != null) {
					zip.IsStreamOwner = false;
					return zip.GetInputStream(ze);
				}
			}
			throw new Exception(entryPath + " not found in zip archive.");

		default:
			throw new NotSupportedException(
				GetLastExtension(archivePath).ToUpper() + " is not a supported archive format."
			);
		}
	}

	public static MemoryStream ReadUnpacked(
		string path,
		bool   throwOnNotSupported)
	{
		using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read) ) {
			using ( Stream s = OpenUnpacked(fs, throwOnNotSupported) ) {
				// The content is copied into memory so the result stays usable after the file and
				// decoder are closed.
				return s.Copy();
			}
		}
	}

	public static MemoryStream ReadUnpacked(
		string archivePath,
		string entryPath)
	{
		using ( Stream s = OpenUnpacked(archivePath, entryPath) ) {
			return s.Copy();
		}
	}

	public static bool Exists(
		string archivePath,
		string entryPath)
	{
		var ext = GetLastExtensionLower(archivePath);

		switch (ext) {
		case "zip":
			// Any failure to open or read the zip counts as the entry not existing. Other formats
			// throw even so.
			try {
				using (var zip = new ZipFile(archivePath)) {
					ZipEntry ze = zip.GetEntry(entryPath);
					if (ze != null)
						return true;
				}
			}
			catch {}
			break;

		default:
			throw new NotSupportedException(
				GetLastExtension(archivePath).ToUpper() + " is not a supported archive format."
			);
		}

		return false;
	}

	public static string[] ReadList(
		Stream fileStream)
	{
		using ( var reader = new StreamReader(fileStream) )
			return ReadList(reader, false);
	}

	public static string[] ReadList(
		string path)
	{
		return ReadList(path, false);
	}

	public static string[] ReadList(
		string path,
		bool   skipFirst)
	{
		using ( StreamReader reader = File.OpenText(path) )
			return ReadList(reader, skipFirst);
	}

	public static string[] ReadList(
		StreamReader reader,
		bool         skipFirst)
	{
		if (reader == null)
			return new string[0];

		List<string> results = new List<string>();
		string line;
		while ( (line = reader.ReadLine() ) != null ) {
			// Blank lines and comment-only lines are skipped.
			line = line.TrimComment().Trim();
			if (line != "")
				results.Add(line);
		}

		// The first entry is removed after comments and blank lines are stripped.
		if (skipFirst)
			results.RemoveAt(0);

		return results.ToArray();
	}

	public static void WriteList(
		string path,
		string[] list)
	{
		using ( StreamWriter writer = File.CreateText(path) ) {
			foreach (string s in list)
				writer.WriteLine(s);
		}
	}

	public static void WriteString(
		string path,
		string data)
	{
		using ( StreamWriter writer = File.CreateText(path) )
			writer.Write(data);
	}

	public static void Write(
		string path,
		Stream data)
	{
		using ( FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write) ) {
			byte[] buffer = new byte[4096];
			int read = -1;
			// Chunks of 4096 bytes are copied until Read returns 0.
			do {
				read = data.Read(buffer, 0, buffer.Length);
				fs.Write(buffer, 0, read);
			}
			while (read > 0);
		}
	}

	public static void Write(
		string path,
		byte[] data)
	{
		using ( FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write) )
			fs.Write(data, 0, data.Length );
	}

	public static void Write(
		string path,
		byte[] data,
		int offset,
		int count)
	{
		using ( FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write) )
			fs.Write(data, offset, count);
	}

	public static void Write(
		string path,
		string text)
	{
		using ( StreamWriter writer = File.CreateText(path) )
			writer.Write(text);
	}

	public static void Serialize(
		object data,
		string path)
	{
		Serialize(data, path, ErrorPolicy.Throw);
	}

	public static void Serialize(
		object            data,
		string            path,
		SerializationMethod method)
	{
		Serialize(data, path, method, CompressionType.None, ErrorPolicy.Throw);
	}

	public static void Serialize(
		object            data,
		string            path,
		CompressionType   compression)
	{
		Serialize(data, path, SerializationMethod.Any, compression, ErrorPolicy.Throw);
	}

	public static bool Serialize(
		object            data,
		string            path,
		ErrorPolicy       onError)
	{
		return Serialize(data, path, SerializationMethod.Any, CompressionType.None, onError);
	}

	public static bool Serialize(
		object            data,
		string            path,
		SerializationMethod method,
		CompressionType   compression,
		ErrorPolicy       onError)
	{
		if (onError == ErrorPolicy.Throw) {
			SerializeOrThrow(data, path, method, compression);
			return true;
		}

		// With Prompt, a new path from the dialog leaves the switch through break and the while
		// loop retries the save. Cancel returns false.
		while (true) {
			try {
				SerializeOrThrow(data, path, method, compression);
				return true;
			}
			catch (Exception x) {
				Msg.Debug(x);

			switch (onError) {
			case ErrorPolicy.Prompt:
				var dialog = new SaveFileDialog();
				try {
					dialog.DefaultExt = GetLastExtension(path);
					dialog.FileName = path;
					dialog.Title = "Save failed. Try again?";
					if (dialog.ShowDialog() == DialogResult.OK) {
						path = dialog.FileName;
						break;
					}
				}
				finally {
					dialog.Dispose();
				}

				return false;

			case ErrorPolicy.Notify:
				Msg.Error("Error saving {0}: {1}", path, x.Message);
				return false;

			case ErrorPolicy.Ignore:
				return false;

			default:
				// The bare throw rethrows the caught exception with its stack intact.
				throw;
			}
			}
		}
	}

	static void SerializeOrThrow(
		object            data,
		string            path,
		SerializationMethod method,
		CompressionType   compression)
	{
		// Null data writes nothing and creates no file.
		if (data == null)
			return;

		try {
			// The encoder is disposed before the file, so compressed data is flushed before the
			// file closes.
			using ( FileStream fs = new FileStream(path, FileMode.Create) ) {
				using ( var zs = StreamUtil.GetEncoder(fs, compression) ) {
					TypeUtil.Serialize(data, zs, StreamingContextStates.File, method, ErrorPolicy.Throw);
				}
			}
		}
		catch (UnauthorizedAccessException) {
			Msg.Debug("Could not write data to {0} - file must be writeable or not exist", path);
			throw;
		}
		catch (IOException x) {
			Msg.DebugWithData("Could not write data to " + path + ":", x);
			throw;
		}
	}

	public static object Deserialize(
		string path)
	{
		return Deserialize(path, ErrorPolicy.Throw);
	}

	public static object Deserialize(
		string path,
		Type type)
	{
		return Deserialize(path, type, ErrorPolicy.Throw);
	}

	public static object Deserialize(
		string path,
		SerializationMethod method)
	{
		return Deserialize(path, method, ErrorPolicy.Throw);
	}

	public static object Deserialize(
		string      path,
		ErrorPolicy onError)
	{
		// Only an .xml extension selects XML. Every other file is read as binary with no type
		// given.
		var method =
			(GetLastExtensionLower(path) == "xml")
			? SerializationMethod.XML
			: SerializationMethod.Binary
		;

		return Deserialize(path, method, null, onError);
	}

	public static object Deserialize(
		string      path,
		Type        type,
		ErrorPolicy onError)
	{
		return Deserialize(path, SerializationMethod.Any, type, onError);
	}

	public static object Deserialize(
		string            path,
		SerializationMethod method,
		ErrorPolicy       onError)
	{
		// XML needs the target type, and this overload cannot supply one.
		if (method == SerializationMethod.XML)
			throw new ArgumentException("XML deserialization requires Type parameter");

		return Deserialize(path, method, null, onError);
	}

	public static object Deserialize(
		string            path,
		SerializationMethod method,
		Type              type,
		ErrorPolicy       onError)
	{
		if (onError == ErrorPolicy.Throw)
			return DeserializeOrThrow(path, method, type);

		// With Prompt, each file picked in the dialog is retried until a read succeeds or the
		// dialog is cancelled.
		while (true) {
			try {
				return DeserializeOrThrow(path, method, type);
			}
			catch (Exception x) {
				Msg.Debug(x);

			switch (onError) {
			case ErrorPolicy.Prompt:
				var dialog = new OpenFileDialog();
				try {
					dialog.FileName = path;
					dialog.Title = "Deserialization failed. Try again?";
					if (dialog.ShowDialog() == DialogResult.OK) {
						path = dialog.FileName;
						break;
					}
				}
				finally
				{
					dialog.Dispose();
				}

				return null;

			case ErrorPolicy.Notify:
				Msg.Error("Error deserializing {0}: {1}", path, x.Message);
				return null;

			case ErrorPolicy.Ignore:
				return null;

			default:
				throw;
			}
			}
		}
	}


	static object DeserializeOrThrow(
		string path,
		SerializationMethod method,
		Type type)
	{
		using ( FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read) ) {
			return TypeUtil.Deserialize(fs, method, type, ErrorPolicy.Throw);
		}
	}

	public static long TryGetDiskAvail(
		string path,
		bool   withQuotas = true)
	{
		try {
			var drive = new DriveInfo(
				new DirectoryInfo(path).Root.Name
			);
			// withQuotas gives the space free to the current user. Otherwise the whole drive's
			// free space is returned. Any failure returns 0.
			return
				withQuotas
				? drive.AvailableFreeSpace
				: drive.TotalFreeSpace
			;
		}
		catch {}

		return 0;
	}

/// <summary> Gets the number of files in a directory. </summary>
/// <param name="path">      The path. </param>
/// <param name="recursive"> True for recursive. </param>
	public static int GetFolderFileCount(
		string path,
		bool   recursive)
	{
		var d = new DirectoryInfo(path);
		return GetFolderFileCount(d, recursive);
	}
		
/// <summary> Gets the number of files in a directory. </summary>
/// <param name="d">         A DirectoryInfo. </param>
/// <param name="recursive"> True for recursive. </param>
	public static int GetFolderFileCount(
		DirectoryInfo d,
		bool          recursive)
	{
		var searchOption =
			recursive
			? SearchOption.AllDirectories
			: SearchOption.TopDirectoryOnly;
		// Hidden and system files are counted as well, since "*" matches every file.
		return
			d.EnumerateFiles("*", searchOption)
			.Count();
	}
	
/// <summary> Gets the size of a directory. </summary>
/// <param name="path">      The path. </param>
/// <param name="recursive"> If path is a directory, this option whether or not to include files located in sub-directories. </param>
	public static long GetFolderSize(
		string path,
		bool   recursive)
	{
		var d = new DirectoryInfo(path);
		return GetFolderSize(d, recursive);
	}
		
/// <summary> Gets the size of a directory. </summary>
/// <param name="d">         A DirectoryInfo. </param>
/// <param name="recursive"> If path is a directory, this option whether or not to include files located in sub-directories. </param>
	public static long GetFolderSize(
		DirectoryInfo d,
		bool          recursive)
	{
		var searchOption =
			recursive
			? SearchOption.AllDirectories
			: SearchOption.TopDirectoryOnly;
		return
			d.EnumerateFiles("*", searchOption)
			.Sum( f => f.Length );
	}

/// <summary> Refreshes and returns the same directory object. </summary>
/// <param name="i"> A FileSystemInfo. </param>
	[System.Diagnostics.DebuggerStepThrough]
	public static FileSystemInfo Refreshed(
		this FileSystemInfo i)
	{
		if (i != null)
			i.Refresh();

		return i;
	}

/// <summary>	Gets the folder size, but does not throw on invalid directories. </summary>
/// <param name="refresh">
///  Updates the directory information before getting the apparent folder size.
///  Default is false.
/// </param>
	public static long GetSizeOrZero(
		this DirectoryInfo d,
		bool               recursive,
		bool               refresh = false)
	{
		// Only IOException is absorbed. Any other exception reaches the caller.
		try {
			if (d == null)
				return 0;

			if (refresh)
				d.Refresh();

			if ( !d.Exists )
				return 0;

			return GetFolderSize(d, recursive);
		}
		catch (IOException) {
			return 0;
		}
	}

/// <summary>
/// 	Deletes the folder if it is empty. Folders with files in them are not
///  deleted.
/// </summary>
/// <returns> True if the the folder was successfully deleted. </returns>
	public static bool TryDeleteIfEmpty(
		this DirectoryInfo d)
	{
		// A missing folder counts as deleted, so null and absent paths return true.
		if (d == null)
			return true;

		// DirectoryInfo caches Exists, so it is refreshed before and after the delete.
		if ( !(Refreshed(d).Exists) )
			return true;

		try {
			// Failures are ignored. The result comes from whether the folder still exists
			// afterwards.
			d.Delete();  // throws if not empty
		}
		catch {};

		return !(Refreshed(d).Exists);
	}

/// <summary> Removes all files and folders and the given folder. </summary>
/// <returns> True if the folder was successfully deleted. </returns>
	public static bool TryDeleteAll(
		this DirectoryInfo d)
	{
		if (d == null)
			return true;

		if ( !(Refreshed(d).Exists) )
			return true;

		try {
			d.Delete(true);
		}
		catch {};

		return !(Refreshed(d).Exists);
	}

/// <summary>	Gets the folder size, but does not throw on invalid directories. </summary>
/// <param name="refresh">
///  Updates the directory information before getting the apparent folder size.
///  Default is false.
/// </param>
	public static long GetSizeOrZero(
		string path,
		bool   recursive,
		bool   refresh = false)
	{
		if (path == null)
			return 0;

		return GetSizeOrZero(new DirectoryInfo(path), recursive, refresh);
	}

/// <summary>
/// 	Deletes the folder if it is empty. Folders with files in them are not
///  deleted.
/// </summary>
/// <returns> True if the the folder was successfully deleted. </returns>
	public static bool TryDeleteIfEmpty(
		string path)
	{
		return path == null || TryDeleteIfEmpty( new DirectoryInfo(path) );
	}

/// <summary> Removes all files and folders and the given folder. </summary>
/// <returns> True if the folder was successfully deleted. </returns>
	public static bool TryDeleteAll(
		string path)
	{
		return path == null || TryDeleteAll( new DirectoryInfo(path) );
	}

	public static bool Execute(
		string executable,
		string arguments,
		int    wait = 0)
	{
		Msg.Debug("{0} {1}", GetFileName(executable), arguments);

		using ( var proc = new System.Diagnostics.Process() ) {
			proc.StartInfo.CreateNoWindow  = true;
			proc.StartInfo.UseShellExecute = false;

			proc.StartInfo.FileName  = executable;
			proc.StartInfo.Arguments = arguments;
			proc.Start();

			// With wait set to 0, the call returns at once and is true only if the process has
			// already exited. The process is not killed when it is disposed.
			return proc.WaitForExit(wait);
		}
	}

	public static void ThrowIfTooLong(
		string path)
	{
		if (path != null)
			ThrowIfTooLong( path.Length );
	}

	public static void ThrowIfTooLong(
		int pathLength)
	{
		if (pathLength > MaxPath)
			throw new System.ArgumentException("Windows path length limit exceeded.");
	}
}

}
