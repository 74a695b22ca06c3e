/*
 * Keeps an absolute path, a root directory and the path relative to that root in step, recomputing
 * the relative part when the absolute path or the root is assigned. If the absolute path cannot be
 * expressed relative to the current root, the root moves to the path's parent directory. ToString
 * returns the absolute or the relative form, depending on DisplayMode.
 */
using System;
using System.IO;

namespace DravoNia.Utility
{
  /// <summary>
  /// 保存文件路径信息的类，包括相对路径、绝对路径和根目录
  /// </summary>
  [Serializable]
  public class PathEx
  {
    protected PathDisplayMode displayMode = PathDisplayMode.Absolute;
    protected string rootPath = "";
    protected string absolutePath = "";
    protected string relativePath = "";

    public PathEx()
    {
    }

    public PathEx(string absolutePath)
    {
      AbsolutePath = absolutePath;
    }

    public PathEx(string absolutePath, string rootPath)
    {
      // The field is assigned before AbsolutePath so that the setter computes the relative part
      // against this root and not against the empty default.
      this.rootPath = rootPath;
      AbsolutePath = absolutePath;
    }

    /// <summary>
    /// Sets and retrieves the root directory path.
    /// </summary>
    public string RootPath
    {
      get
      {
        return rootPath;
      }
      set
      {
        string data = value ?? "";
        if (data == rootPath)
          return;

        rootPath = data;
        string s = FileUtil.GetRelativePath(rootPath, absolutePath, true);
        // An empty result leaves the previous relative path unchanged, with no fallback as in the
        // AbsolutePath setter.
        if (s != "")
          relativePath = s;
      }
    }

    /// <summary>
    /// Sets and retrieves the absolute path.
    /// </summary>
    public string AbsolutePath
    {
      get
      {
        return absolutePath;
      }
      set
      {
        string data = value ?? "";
        if (data == absolutePath)
          return;

        absolutePath = data;
        string s = FileUtil.GetRelativePath(rootPath, absolutePath, true);
        if (s != "")
          relativePath = s;
        else
        {
          // For "C:\a\b.txt" the parent is "C:\a", so the root becomes "C:\a" and the relative
          // part becomes "b.txt". An exception from GetParent is swallowed and handled like a
          // missing parent.
          DirectoryInfo parent = null;
          try
          {
            parent = Directory.GetParent(absolutePath);
          }
          catch
          { }
          if (parent != null)
          {
            rootPath = parent.FullName;
            relativePath = Path.GetFileName(absolutePath);
          }
          else
          {
            // A path with no parent, such as a drive root, becomes its own root with an empty
            // relative part.
            rootPath = absolutePath;
            relativePath = "";
          }
        }
      }
    }

    /// <summary>
    /// Sets and retrieves the relative path.
    /// </summary>
    public string RelativePath
    {
      get
      {
        return relativePath;
      }
      set
      {
        // Neither the root nor the absolute path is updated, and null is stored as given, unlike
        // the other two setters.
        relativePath = value;
      }
    }

    /// <summary>
    /// 缺省显示内容，无编辑控件内容
    /// </summary>
    public PathDisplayMode DisplayMode
    {
      get
      {
        return displayMode;
      }
      set
      {
        displayMode = value;
      }
    }

    public override string ToString()
    {
      return displayMode == PathDisplayMode.Absolute ? absolutePath : relativePath;
    }

    // 显示模式
    public enum PathDisplayMode
    {
      Absolute,
      Relative
    }
  }
}
