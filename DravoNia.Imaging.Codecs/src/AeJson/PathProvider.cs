using System.IO;
using System.Linq;
using DravoNia.Imaging.Codecs.CtJson;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.AeJson {
  class PathProvider : DravoNia.Utility.PathResolver {
    public StitchRegionInfo Info { get; private set; }
    private Template Template = new Template();

    private PathProvider() { }
    // Uses the region info and the base path to initialize the pathProvider
    public PathProvider(StitchRegionInfo info, string basePath) {
      Info=info;
      // A null pattern becomes empty, and directory separators are normalized before parsing.
      info.PathPattern=(info.PathPattern ?? "").NormalizeDirSeps();
      Template=Template.Parse(info.PathPattern);
      // This will look for a BasePath which exists and use it
      if (basePath!=null) {
        basePath=basePath.NormalizeDirSeps();
        // Only the template's first literal part takes part in resolving the base path, and it is
        // updated to match when resolving succeeds.
        string pat = Template.Text[0];
        if (DravoNia.Utility.PathResolver.TryResolve(ref basePath, ref pat)) {
          BasePath=basePath;
          Template.Text[0]=pat;
        } 
      }
      // Auto-picking stays off, so GetOffsetPath returns null for any pattern with an unresolved
      // input.
      AutoPick=false ;
      AutoFixDir=false;
      AutoFixFile=false;
    } // constructor

    public string GetFullPath(int col, int row) { // Meta function which just wraps a few other functions
      return DravoNia.Utility.PathResolver.GetFullPath(BasePath, GetOffsetPath(col, row), AutoFixDir);
    } // GetFullPath

    public string GetOffsetPath(int col, int row) { // Another meta function which wraps around Apply
      Template t = Apply(col, row);
      if (t.Inputs.Count==0) return t.Text[0];
      // With more than one input, only the first and last text parts are used to search.
      if (t.Inputs.Count>1) Note("Path pattern contains more than one unknown element");
      if (AutoPick) return FindPath(t.Text.First(), t.Text.Last());
      return null;
    } // GetOffsetPath


    // Offsets col and row by the region's start and fills the template's index inputs to get the file name.
    private Template Apply(int col, int row) {
      // Region-local col and row are turned into global indexes; Jx and Jy are 1-based and Ix and
      // Iy 0-based, so global column 0 gives Jx 1 and Ix 0.
      col+=Info.StartCol; // All these are global indexes
      row+=Info.StartRow;
      foreach (TemplateInput t in Template.Inputs ) {
        switch (t.Var) {
          case TVar.Jx: t.ValNum=col+1; break;
          case TVar.Jy: t.ValNum=row+1; break;
          case TVar.Ix: t.ValNum=col; break;
          case TVar.Iy: t.ValNum=row; break;
        }
      }
      // The template's inputs are changed in place, so calls from more than one thread would get
      // in each other's way.
      return Template.Compile();
    } // Apply

  }
}
