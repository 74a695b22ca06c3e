using System;
using System.IO;

namespace DravoNia.Utility
{
    /// <summary>
    /// Storage class to help resolve relative bases and file names when
    /// data is embedded.
    /// </summary>
    public class PathResolver
    {
        #region Fields
        /// <summary>
        /// The path to prepend to file names when constructing new streaming references.
        /// </summary>
        /// <remarks>
        /// If <c>null</c>, path is left as is.
        /// </remarks>
        public virtual string BasePath { get; set; }

        /// <summary>
        /// Indicates whether this resolver is allowed to try to guess at an
        /// alternate path for missing directories.
        /// </summary>
        public bool AutoFixDir;

        /// <summary>
        /// Indicates whether this resolver is allowed to try to guess at an
        /// alternate path for missing files.
        /// </summary>
        public bool AutoFixFile;

        /// <summary>
        /// Indicates whether this resolver is allowed to pick a single file
        /// if there is more than one candidate.  By default the first
        /// candidate is picked.
        /// </summary>
        public bool AutoPick = true;

        /// <summary>
        /// An error message or <c>null</c>.
        /// </summary>
        public string PathError;
        #endregion

        #region Construction
        /// <summary>
        /// Construct one with an empty path as the default path base.
        /// </summary>
        public PathResolver()
        {}

        /// <param name="basePath">Base path, eg prepends.</param>
        /// <summary>
        /// Construct one with a specific path as the default path base.
        /// </summary>
        public PathResolver(string basePath)
        {
            // Separators are normalized once here; the parameterless form leaves BasePath null, so
            // paths are used as given.
            BasePath = FileUtil.NormalizeDirSeps(basePath);
        }
        #endregion

        #region Static
        /// <summary>
        /// Tries to resolve the given path, returning <c>true</c>
        /// if a target path can be located as existing as best case.
        /// </summary>
        /// <param name="basePath">
        /// The base working path, set to the longest existing full path
        /// or <c>null</c> if given path is fully qualified.
        /// </param>
        /// <param name="offsetPath">
        /// The offset to continue the search with, or empty if the entire path is
        /// searched.
        /// </param>
        /// <returns>
        /// Whether given path was or could be expanded to a full path.
        /// </returns>
        public static bool TryResolve(ref string basePath,
            ref string offsetPath)
        {
            // A null offsetPath throws at the Length check; callers must pass a string.
            string newOffsetPath = offsetPath;
            // A drive letter at index 1 or a leading \\ UNC prefix counts as fully qualified; the
            // base is dropped and the offset is left untouched.
            if ((newOffsetPath.Length > 1) &&
                (newOffsetPath[1] == ':' ||
                newOffsetPath.StartsWith(@"\\")))
            {
                basePath = null;
                return true;
            }
            string target = FileUtil.GetAbsolutePath(basePath, newOffsetPath);
            // Splits at the deepest part of the path that exists on disk.
            newOffsetPath = FileUtil.GetLongestExistingPath(target, @"\");
            if (newOffsetPath != "")
            {
                basePath = newOffsetPath;
                // Example: target C:\a\b\c.txt with C:\a existing gives base C:\a and offset
                // \b\c.txt, keeping the leading separator.
                offsetPath = (newOffsetPath.Length < target.Length)
                    ? target.Substring(newOffsetPath.Length) : "";
                return true;
            }
            // No existing prefix at all leaves both ref arguments unchanged.
            return false;
        }

        /// <summary>
        /// Get the actual full path given a data path and a base path, with
        /// option to fix broken links if undetected albiet.
        /// </summary>
        /// <param name="basePath">The path for offsetPath to be relative to.</param>
        /// <param name="offsetPath">
        /// The actual node path in question in the base path context.
        /// </param>
        /// <param name="autoFix">
        /// Whether to try to detect a similarly named file if basePath
        /// directory yields a miss.
        /// </param>
        /// <returns>The canonical full path or <c>null</c> if unknown.</returns>
        public static string GetFullPath(string basePath,
            string offsetPath, bool autoFix)
        {
            string path = offsetPath;
            if (offsetPath != null)
            {
                // A null base leaves the offset as the full path.
                if (basePath != null)
                    path = Path.Combine(basePath, offsetPath);

                // FIXES
                if (autoFix &&
                    !File.Exists(path))
                    path = FileUtil.GetFullPath(offsetPath, basePath);
            }
            return path;
        }
        #endregion

        #region Support Methods

        /// <summary>
        /// Examine a path to locate a file matching with a possible wildcard guess.
        /// The first half is a complete given path and the second half
        /// is an extension filter.
        /// </summary>
        public virtual string FindPath(string part1, string part2)
        {
            // Fully path the offset.
            if (BasePath != null)
                part1 = Path.Combine(BasePath, part1);

            // Directory and name are split after combining, so BasePath also affects which
            // directory is searched.
            string dir = Path.GetDirectoryName(part1);

            // Resolve as much as possible up to where it is found to be invalid.
            if (!Directory.Exists(dir) &&
                !HandleMissing("Directory not found:", AutoFixDir, ref dir))
                return null;

            // The wildcard goes between name and suffix, e.g. name "img" and part2 ".png" searches
            // "img*.png".
            string fileNameTest =
                Path.GetFileName(part1) + "*" + part2;
            // Check single-extensions.
            string[] files = Directory.GetFiles(dir,
                fileNameTest, SearchOption.TopDirectoryOnly);
            if (files.Length > 0)
            {
                // Several matches are reported in PathError; with AutoPick off the search gives up
                // instead of picking.
                if (files.Length > 1)
                {
                    Note(string.Format("{0} files found for {1}",
                        files.Length, fileNameTest));
                    if (!AutoPick)
                        return null;
                }

                // Returned paths are made relative to BasePath again by cutting its length,
                // assuming the match lies under BasePath.
                if (BasePath != null)
                    files[0] = files[0].Substring(BasePath.Length);

                return files[0];
            }

            // Do a full check.
            fileNameTest = Path.Combine(dir, fileNameTest);
            // Falling back to the nearest existing path may return a directory or a partial path,
            // not a matched file.
            if (!HandleMissing("No files found for:", AutoFixFile, ref fileNameTest))
                return null;
            return fileNameTest;
        }

        /// <summary>
        /// Returns true only when fixing is allowed and some nearest path exists; path is changed
        /// only in that case.
        /// </summary>
        protected virtual bool HandleMissing(string msg, bool fix, ref string path)
        {
            // Fix everything or not warnings.
            if (!fix && !CanNote)
                return false;

            // Searched even when only noting, so the message can include the nearest existing
            // path.
            string nearest = FileUtil.FindNearest(path, true);
            if (CanNote)
            {
                string note = StringUtil.With(
                    "{} {}\n", msg, path);
                if (nearest != null)
                {
                    string nearTitle = "Nearest existing:";
                    string pad = "";
                    // Pads the shorter title so both paths line up in the note, e.g. "Directory
                    // not found:" is 20 characters and "Nearest existing:" 17, giving 3 spaces.
                    if (msg.Length > nearTitle.Length)
                        pad = "".PadLeft(msg.Length - nearTitle.Length);
                    note += StringUtil.With(
                        "{}{} {}\n", nearTitle, pad, nearest);
                }
                Note(note);
            }
            if (fix && nearest != null)
            {
                // Accept near-fix.
                path = nearest;
                return true;
            }
            // Failure.
            return false;
        }

        /// <summary>
        /// Indicates whether to store a warning in the <see cref="PathError" />.
        /// </summary>
        protected virtual bool CanNote
        {
            // Only the first warning is kept; once PathError is set, later notes are dropped until
            // it is cleared.
            get { return PathError == null; }
        }

        /// <summary>
        /// Default warning message forwarder.  Replace with
        /// a different mechanism for more details if needed.
        /// </summary>
        /// <param name="msg">The warning.</param>
        protected virtual void Note(string msg)
        {
            PathError = msg;
        }
        #endregion
    }
}
