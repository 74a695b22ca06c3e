/*
 * Plain value types that describe an experiment and the raw data taken from it, plus a holder for
 * two node-name strings. Experiment gathers the image plane size, a YZTCM of counts, and arrays of
 * ChanInfo, MaskInfo and TagInfo, with the channel array sized from the channel count. ChanData,
 * MaskData and TagData carry a byte payload tagged with an integer experiment ID and, for channels
 * and masks, a YZTCM position. YZTCM serves both as a position and as a set of counts. Copying one
 * of these structs copies the array references, so the copies share the same array contents.
 */
using System;
using System.Drawing;

namespace CQDistWrapper {
	public class BCCDef {
		/// <summary>
		/// The private constructor keeps the class from being instantiated, so it only serves as a
		/// holder for the static strings below.
		/// </summary>
		private BCCDef() {
		}
		static public readonly string NODENAME_BIOCT = "bioct";
		static public readonly string NODENAME_CTBCC = "ctbcc";
	}

	//
	// 実験情報・取得データ構造
	//

	public struct YZTCM {
		public int Strip; // スリップ枚数.
		public int Z;     // z スタック位置.
		public int T;     // タイムポイント位置.
		public int C;     // チャンネル位置.
		public int M;     // マスク(隔膜)の位置.
		//---------------------------------------------
		public YZTCM(int strip, int z, int t, int c, int m) {
			this.Strip = strip;
			this.Z     = z;
			this.T     = t;
			this.C     = c;
			this.M     = m;
		}
		//---------------------------------------------
		public override string ToString() {
			return String.Format("Strip={0} Z={1} T={2} C={3} M={4}", Strip, Z, T, C, M);
		}
	}
	/// <summary>
	/// The constructor takes integers, and they are widened to the double fields.
	/// </summary>
	public struct RealXYZT {
		public double X;
		public double Y;
		public double Z;
		public double T;
		//---------------------------------------------
		public RealXYZT(int x, int y, int z, int t) { this.X=x; this.Y=y; this.Z=z; this.T=t; }
		//---------------------------------------------
		public override string ToString() {
			return String.Format("X={0} Y={1} Z={2} T={3}", X, Y, Z, T);
		}
	}
	public struct ChanInfo {
		public string      Name;      // CQ1での名称.
		public Color       Color;     // 表示色.
		public int         Bits;      // 保存bit数.
		public int         Precision; // 計測の精度.
		//---------------------------------------------
		public ChanInfo(string name, int bits) {
			this.Name      = name;
			this.Color     = Color.Empty;
			this.Bits      = bits;
			this.Precision = bits;
		}
		//---------------------------------------------
		public ChanInfo(string name, Color c, int bits, int prec) {
			this.Name      = name;
			this.Color     = c;
			this.Bits      = bits;
			this.Precision = prec;
		}
		//---------------------------------------------
		public override string ToString() {
			// Color.Empty has zero components, so a channel built without a color prints as
			// #000000.
			return String.Format(
				"\"{0}\" Color=#{1:X2}{2:X2}{3:X2} Bits={4} Precision={5}",
				Name, Color.R, Color.G, Color.B, Bits, Precision
			);
		}
	}
	public struct MaskInfo {
		public string      Name;
		public Color       Color;
		public bool        Deep;
		public bool        Rle;
		public YZTCM       Pos;
		public int         ZLen;
		public int         TLen;
		//---------------------------------------------
		public MaskInfo(string name, YZTCM pos, int zlen, int tlen) {
			this.Name      = name;
			this.Color     = Color.Empty;
			this.Deep      = false;
			this.Rle       = false;
			this.Pos       = pos;
			this.ZLen      = zlen;
			this.TLen      = tlen;
		}
		//---------------------------------------------
		public MaskInfo(
			string name, Color c, bool deep, bool rle,
			YZTCM pos, int zlen, int tlen
		) {
			this.Name      = name;
			this.Color     = c;
			this.Deep      = deep;
			this.Rle       = rle;
			this.Pos       = pos;
			this.ZLen      = zlen;
			this.TLen      = tlen;
		}
		//---------------------------------------------
		public override string ToString() {
			// Pos.Strip is not included in the output.
			return String.Format(
				"\"{0}\" Color=#{1:X2}{2:X2}{3:X2} Deep={4} Rle={5} Pos=[Z={6} T={7} C={8} M={9}] ZLen={10} TLen={11}",
				Name, Color.R, Color.G, Color.B, Deep, Rle, Pos.Z, Pos.T, Pos.C, Pos.M, ZLen, TLen
			);
		}
	}
	public struct TagInfo {
		public string      Name;
		public int         Size;
		//---------------------------------------------
		public TagInfo(string name, int size) { this.Name=name; this.Size=size; }
		//---------------------------------------------
		public override string ToString() { return String.Format("Name={0} Size={1}", Name, Size); }
	}
	public struct Experiment {
		public int         ID;
		public string      Name;
		public Size        PlaneSize;
		/// <summary>
		/// Here the YZTCM fields hold totals rather than a position, and C sets the length of
		/// Chans.
		/// </summary>
		public YZTCM       Counts;
		public ChanInfo[]  Chans;
		public MaskInfo[]  Masks;
		public TagInfo[]   Tags;
		/// <summary>
		/// Neither constructor sets Intervals, so it stays at zero from the this() call.
		/// </summary>
		public RealXYZT    Intervals;
		//---------------------------------------------
		public Experiment(int id, string name, Size planeSize, YZTCM counts, int maskCount, int tagCount) : this() {
			this.ID        = id;
			this.Name      = name;
			this.PlaneSize = planeSize;
			this.Counts    = counts;
			this.Chans     = new ChanInfo[counts.C];
			this.Masks     = new MaskInfo[maskCount];
			this.Tags      = new TagInfo[tagCount];
		}
		//---------------------------------------------
		public Experiment(int id, string name, Size planeSize, YZTCM counts, int chanBits) : this() {
			this.ID         = id;
			this.Name       = name;
			this.PlaneSize  = planeSize;
			this.Counts     = counts;
			this.Chans      = new ChanInfo[counts.C];
			this.Masks      = new MaskInfo[0];
			this.Tags       = new TagInfo[0];
			for(int i=0; i<Chans.Length; ++i)
				Chans[i] = new ChanInfo(i.ToString(), chanBits);
		}
		//---------------------------------------------
		public override string ToString() {
			System.Text.StringBuilder sb;
			sb = new System.Text.StringBuilder();
			sb.AppendFormat("ID: {0}\n", ID);
			sb.AppendFormat("Name: {0}\n", Name);
			sb.AppendFormat("Size: {0} x {1}\n", PlaneSize.Width, PlaneSize.Height);
			sb.AppendFormat("Counts: {0}\n", Counts);
			sb.AppendLine("Chans:");
			foreach(var ch in Chans)
				sb.AppendFormat("  {0}\n", ch);
			if(Chans.Length == 0) sb.AppendLine("  <none>");
			sb.AppendLine("Masks:");
			foreach(var m in Masks)
				sb.AppendFormat("  {0}\n", m);
			if(Masks.Length == 0) sb.AppendLine("  <none>");
			sb.AppendLine("Tags:");
			foreach(var t in Tags)
				sb.AppendFormat("  {0}\n", t);
			if(Tags.Length == 0) sb.AppendLine("  <none>");
			return sb.ToString();
		}
	}
	public struct ChanData {
		public int      Experiment;
		public YZTCM    Pos;
		public byte []  Data;
		/// <summary>
		/// None of the constructors set Location, so it stays zero unless a caller assigns it.
		/// </summary>
		public RealXYZT Location;
		//---------------------------------------------
		public ChanData(int expID               ) : this() { this.Experiment=expID; }
		public ChanData(int expID, YZTCM  pos   ) : this() { this.Experiment=expID; this.Pos=pos; }
		public ChanData(int expID, YZTCM  pos, byte[] data) : this() { this.Experiment=expID; this.Pos=pos; this.Data=data; }
	}
	public struct MaskData {
		public int      Experiment;
		public int      Index;
		public YZTCM    Pos;
		public byte []  Data;
		//---------------------------------------------
		public MaskData(int expID                           ) : this() { this.Experiment=expID; }
		public MaskData(int expID, int index, YZTCM  pos    ) : this() { this.Experiment=expID; this.Index=index; this.Pos=pos; }
		/// <summary>
		/// This constructor assigns all four fields itself, so it does not chain to this().
		/// </summary>
		public MaskData(int expID, int index, YZTCM  pos, byte[] data) { this.Experiment=expID; this.Index=index; this.Pos=pos; this.Data=data; }
	}
	public struct TagData {
		public int      Experiment;
		public int      Index;
		public byte []  Data;
		//---------------------------------------------
		public TagData(int expID                     ) : this() { this.Experiment=expID; }
		public TagData(int expID, int index          ) : this() { this.Experiment=expID; this.Index=index; }
		/// <summary>
		/// This constructor assigns all three fields, so it needs no this() chaining.
		/// </summary>
		public TagData(int expID, int index, byte[] data) { this.Experiment=expID; this.Index=index; this.Data=data; }
	}
}
