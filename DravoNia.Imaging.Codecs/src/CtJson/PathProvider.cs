/*
 * Builds file paths for each frame of a channel from its path template. Init fills the template's
 * inputs that hold for the whole channel (names, tile counts, stage position, indices,
 * magnification), compiles it, and tries to merge the base path with the first text segment.
 * GetPath then fills the per-frame inputs for a given z, t, col and row and compiles again. If no
 * unknown input remains, it returns the text; otherwise it falls back to the base-class FindPath
 * search. Pregenerate can store every path in a table, and once that table exists GetPath reads
 * only from it.
 */
using System;
using System.IO;
using System.Linq;

using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.CtJson
{
	public class PathProvider : PathResolver
	{
		/// <summary>
		/// Indexed [z, t, col, row]. It stays null until Pregenerate or an empty template sets it;
		/// an empty table makes GetPath return null.
		/// </summary>
		string[,,,] Pregen;

		public Channel Chan { get; private set; }
		public bool IsSearchRequired { get { return !PathPattern.IsWellFormed; } }
		/// <summary>
		/// True when any input depends on the z index or z position, so paths differ between
		/// planes.
		/// </summary>
		public bool IsZRequired { get { return PathPattern.Inputs.Any(inp => inp.Var == TVar.Iz || inp.Var == TVar.Jz || inp.Var == TVar.Pz || inp.Var == TVar.Rz || inp.Var == TVar.Obsolete_Rz); } }

		Template PathPattern = new Template();

		private PathProvider() { }
		public PathProvider(Channel chan, string basePath)
		{
			AutoPick = true;
			AutoFixDir = false;
			AutoFixFile = false;

			Chan = chan;
			BasePath = basePath;

			Init(chan.PathTemplate ?? "");
		}

		void Init(string text)
		{
			PathPattern = Template.Parse(FileUtil.NormalizeDirSeps(text));

			// An empty pattern yields no per-frame paths; an empty table makes GetPath
			// return null.
			if (PathPattern.Inputs.Count == 0 && string.IsNullOrEmpty(text))
			{
				Pregen = new string[0, 0, 0, 0];
				BasePath = null;
				return;
			}

			foreach (var inp in PathPattern.Inputs)
			{
				switch (inp.Var)
				{
					case TVar.TemplateLocalName: inp.ValStr = Chan.Fov.PathTemplateLocalName; break;
					case TVar.ExpName:           inp.ValStr = Chan.Fov.ExpName; break;
					case TVar.SampleName:        inp.ValStr = Chan.Fov.SampleName; break;
					case TVar.FovName:           inp.ValStr = Chan.Fov.FovName; break;
					case TVar.ChannelName:       inp.ValStr = Chan.Name; break;

					case TVar.Nx:  inp.ValNum = Chan.Fov.TileCols; break;
					case TVar.Ny:  inp.ValNum = Chan.Fov.TileRows; break;
					case TVar.Nz:  inp.ValNum = Chan.ZCount; break;
					case TVar.Nt:  inp.ValNum = Chan.TCount; break;
					case TVar.Nc:  inp.ValNum = Chan.Fov.C.Length; break;
					case TVar.Np:  inp.ValNum = Chan.Fov.Root.FovCount; break;
					case TVar.Px:  inp.ValNum = (decimal)(double)Chan.Fov.X; break;
					case TVar.Py:  inp.ValNum = (decimal)(double)Chan.Fov.Y; break;
					case TVar.Ic:  inp.ValNum = Chan.Index; break;
					case TVar.Ip:  inp.ValNum = Chan.Fov.Index; break;
					case TVar.Jc:  inp.ValNum = Chan.Index + 1; break;
					case TVar.Jp:  inp.ValNum = Chan.Fov.Index + 1; break;
					case TVar.Mg:  inp.ValNum = (decimal)Chan.Fov.Magnification; break;
				}
			}

			// Compiling here folds the channel-wide values into the text. Inputs that are still
			// unset are filled per frame in GeneratePath.
			PathPattern = PathPattern.Compile();

			if (BasePath != null)
			{
				BasePath = FileUtil.NormalizeDirSeps(BasePath);

				var b = BasePath;
				var p = PathPattern.Text[0];
				// Both values are replaced only if TryResolve succeeds; otherwise the base path
				// and first segment stay as normalized.
				if (TryResolve(ref b, ref p))
				{
					BasePath = b;
					PathPattern.Text[0] = p;
				}
			}
		}

		internal void Pregenerate()
		{
			var zc = Chan.ZCount;
			var tc = Chan.TCount;
			var fwc = Chan.Fov.TileCols;
			var fhc = Chan.Fov.TileRows;
			var bank = new string[zc, tc, fwc, fhc];
			for (int t = 0; t < tc; t++)
			{
				for (int z = 0; z < zc; z++)
				{
					// Missing frames are skipped and stay null in the table, so GetPath later
					// returns null for them.
					if (Chan.IsMissing(z, t))
						continue;
					
					for (int row = 0; row < fhc; row++)
					{
						for (int col = 0; col < fwc; col++)
						{
							// Pregen is still null here, so GetPath generates the path instead of
							// reading the table.
							bank[z, t, col, row] = GetPath(z, t, col, row);
							if (bank[z, t, col, row] == null)
							{
								// An empty table is stored before throwing, so later GetPath calls
								// return null instead of searching again.
								Pregen = new string[0, 0, 0, 0];
								throw new DravoNiaException("Unable to recover missing path information", true);
							}
						}
					}
				}
			}
			Pregen = bank;
		}

		public string GetPath(int z, int t, int col, int row)
		{
			if (Pregen != null)
				return Pregen.Length > 0 ? Pregen[z, t, col, row] : null;

			var pt = GeneratePath(z, t, col, row);

			if (pt.Inputs.Count == 0)
				return pt.Text[0];

			if (pt.Inputs.Count > 1)
				Note("Path pattern contains more than one unknown element");

			// Searches using the first and last text segments of the compiled pattern.
			return FindPath(pt.Text.First(), pt.Text.Last());
		}

		Template GeneratePath(int z, int t, int col, int row)
		{
		  // The timestamp is read once per call and shared by all the date inputs.
		  var date = Chan.GetT(t);
		  foreach (var inp in PathPattern.Inputs)
		  {
		  	switch (inp.Var)
		  	{
		  		case TVar.Ix:  inp.ValNum = col; break;
		  		case TVar.Iy:  inp.ValNum = row; break;
		  		case TVar.Iz:  inp.ValNum = z; break;
		  		case TVar.It:  inp.ValNum = t; break;
		  		// The J variables are one-based, so col 0 gives 1.
		  		case TVar.Jx:  inp.ValNum = col + 1; break;
		  		case TVar.Jy:  inp.ValNum = row + 1; break;
		  		case TVar.Jz:  inp.ValNum = z + 1; break;
		  		case TVar.Jt:  inp.ValNum = t + 1; break;
		  		case TVar.Rz:
		  		// The z index relative to the timepoint's home plane: z 5 with home 3 gives 2.
		  		case TVar.Obsolete_Rz:  inp.ValNum = z - Chan.GetZHome(t); break;
		  		case TVar.Pz:  inp.ValNum = (decimal)(double)Chan.GetZ(z, t); break;

		  		case TVar.TYr: inp.ValNum = date.Year; break;
		  		case TVar.TMo: inp.ValNum = date.Month; break;
		  		case TVar.TDay: inp.ValNum = date.Day; break;
		  		case TVar.THr: inp.ValNum = date.Hour; break;
		  		case TVar.TMin: inp.ValNum = date.Minute; break;
		  		case TVar.TSec: inp.ValNum = date.Second; break;
		  	}
		  }

		  return PathPattern.Compile();
		}

		protected override bool CanNote
		{
			// True only until a first message is recorded, so Note keeps the earliest path error.
			get { return Chan.Fov.PathError == null; }
		}

		protected override void Note(string msg)
		{
			Chan.Fov.PathError = msg;
		}
	}
}
