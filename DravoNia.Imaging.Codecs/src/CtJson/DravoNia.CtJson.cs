/*
 * Declares two enums with explicit numeric values: ScopeType, the level at which a piece of data
 * applies, and TVar, a set of named variable kinds.
 */
namespace DravoNia.Imaging.Codecs.CtJson
{
  /// <summary>
  /// Scope at which a piece of data applies.
  /// </summary>
  public enum ScopeType
  {
    /// <summary>
    /// Zero is also the default value of an uninitialized ScopeType field.
    /// </summary>
    Unknown = 0,

    Root = 1,

    Document = 2,

    Experiment = 3,

    Vessel = 4,

    Sample = 5,

    Dataset = 6,

    Position =7,
  }

  public enum TVar
  {
    /// <summary>
    /// None is likewise the default for an uninitialized TVar.
    /// </summary>
    None = 0,

    FreeForm = 1, 
    User = 2,
    Formula = 3,

    Ix = 4,
    Iy = 5,
    Iz = 6,
    It = 7,
    Ic = 8,
    Ip = 9, 
    Jx = 10, 
    Jy = 11,
    Jz = 12, 
    Jt = 13, 
    Jc = 14, 
    Jp = 15, 
    Rz = 16,
    Obsolete_Rz = 17,

    Nx = 18, 
    Ny = 19, 
    Nz = 20,
    Nt = 21,
    Nc = 22,
    Np = 23, 
   
    Px = 24,
    Py = 25,
    Pz = 26,

    TYr = 27,
    TMo = 28,
    TDay = 29,
    THr = 30,
    TMin = 31,
    TSec = 32,

    ChannelName = 33,
    FovName = 34,
    SampleName = 35,
    ExpName = 36,
    TemplateLocalName = 37,
    Overlap = 38, 
    Mg = 39
  }
}
