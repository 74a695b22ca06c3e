// Stands in for CQDistNode, the node of the CQDist inter-process messaging library that the
// CQDistWrapper assembly wraps. Plain stand-in, own code: a registered node listens on a loopback TCP
// port chosen by the system and publishes it in <temp>/cqdist/<name>.port, so named nodes in any
// process of this machine reach each other. Posts are handed in order to the target's post callback
// on the target's own thread; requests are answered by the target's callbacks, and an exception
// thrown there comes back to the requester as a CQDistException.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CQDistWrapper {
	public class CQDistNode {
		enum Kind : byte { Post = 1, Experiment, Chan, Mask, Tag, Ping }

		CQDistVerbosity verbosity;
		CQDistLogHandler log;
		TcpListener listener;
		CQDistPostHandler onPost;
		CQDistExperimentHandler onExperiment;
		CQDistChanHandler onChan;
		CQDistMaskHandler onMask;
		CQDistTagHandler onTag;
		readonly BlockingCollection<int> posts = new BlockingCollection<int>();

		static string PortFile(string node) { return Path.Combine(Path.GetTempPath(), "cqdist", node + ".port"); }

		public void StartLog(CQDistVerbosity level, CQDistLogHandler handler) {
			verbosity = level;
			log = handler;
		}

		void Log(CQDistVerbosity level, string format, params object[] args) {
			CQDistLogHandler h = log;
			if(h != null && level <= verbosity) h(level, String.Format(format, args));
		}

		public void Register(string name, CQDistPostHandler post, CQDistExperimentHandler experiment,
		                     CQDistChanHandler chan, CQDistMaskHandler mask, CQDistTagHandler tag) {
			onPost = post; onExperiment = experiment; onChan = chan; onMask = mask; onTag = tag;
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Directory.CreateDirectory(Path.GetDirectoryName(PortFile(name)));
			File.WriteAllText(PortFile(name), ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
			new Thread(Accept) { IsBackground = true, Name = "CQDist " + name }.Start();
			new Thread(DeliverPosts) { IsBackground = true, Name = "CQDist posts " + name }.Start();
			Log(CQDistVerbosity.Verbose, "Node '{0}' registered", name);
		}

		public void Post(string node, int id) {
			Log(CQDistVerbosity.Trace, "Post {0} to '{1}'", id, node);
			Send(node, Kind.Post, w => w.Write(id), r => 0);
		}

		public Experiment Request(string node, int id) {
			return Send(node, Kind.Experiment, w => w.Write(id), ReadExperiment);
		}

		public void Request(string node, ref ChanData data) {
			ChanData d = data;
			data = Send(node, Kind.Chan, w => { w.Write(d.Experiment); WritePos(w, d.Pos); },
				r => new ChanData(r.ReadInt32(), ReadPos(r), ReadBytes(r)) {
					Location = new RealXYZT { X = r.ReadDouble(), Y = r.ReadDouble(), Z = r.ReadDouble(), T = r.ReadDouble() } });
		}

		public void Request(string node, ref MaskData data) {
			MaskData d = data;
			data = Send(node, Kind.Mask, w => { w.Write(d.Experiment); w.Write(d.Index); WritePos(w, d.Pos); },
				r => new MaskData(r.ReadInt32(), r.ReadInt32(), ReadPos(r), ReadBytes(r)));
		}

		public void Request(string node, ref TagData data) {
			TagData d = data;
			data = Send(node, Kind.Tag, w => { w.Write(d.Experiment); w.Write(d.Index); },
				r => new TagData(r.ReadInt32(), r.ReadInt32(), ReadBytes(r)));
		}

		public void Ping(string node) {
			Send(node, Kind.Ping, w => { }, r => 0);
		}

		T Send<T>(string node, Kind kind, Action<BinaryWriter> args, Func<BinaryReader, T> reply) {
			int port;
			string file = PortFile(node);
			if(!File.Exists(file) || !Int32.TryParse(File.ReadAllText(file), out port))
				throw new CQDistException(CQDistError.NOT_FOUND, String.Format("Node '{0}' is not registered", node));
			using(TcpClient client = new TcpClient()) {
				try {
					client.Connect(IPAddress.Loopback, port);
				} catch(SocketException) {
					throw new CQDistException(CQDistError.NOT_FOUND, String.Format("Node '{0}' is not reachable", node));
				}
				NetworkStream s = client.GetStream();
				BinaryWriter w = new BinaryWriter(s);
				BinaryReader r = new BinaryReader(s);
				w.Write((byte)kind);
				args(w);
				w.Flush();
				if(r.ReadBoolean())
					return reply(r);
				CQDistError error = (CQDistError)r.ReadInt32();
				string message = r.ReadString();
				Log(CQDistVerbosity.Error, "Request {0} to '{1}' failed: {2}", kind, node, message);
				throw new CQDistException(error, message);
			}
		}

		void Accept() {
			try {
				while(true) {
					TcpClient c = listener.AcceptTcpClient();
					new Thread(() => Serve(c)) { IsBackground = true }.Start();
				}
			} catch(SocketException) { } catch(ObjectDisposedException) { }
		}

		void DeliverPosts() {
			foreach(int id in posts.GetConsumingEnumerable()) {
				try {
					onPost(id);
				} catch(Exception e) {
					Log(CQDistVerbosity.Error, "Post handler failed for {0}: {1}", id, e.Message);
				}
			}
		}

		void Serve(TcpClient c) {
			using(c) {
				NetworkStream s = c.GetStream();
				BinaryReader r = new BinaryReader(s);
				BinaryWriter w = new BinaryWriter(s);
				MemoryStream body = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(body);
				Kind kind = (Kind)r.ReadByte();
				Log(CQDistVerbosity.Trace, "Received {0}", kind);
				try {
					switch(kind) {
					case Kind.Post:
						posts.Add(r.ReadInt32());
						break;
					case Kind.Experiment:
						WriteExperiment(bw, onExperiment(r.ReadInt32()));
						break;
					case Kind.Chan: {
						ChanData d = onChan(r.ReadInt32(), ReadPos(r));
						bw.Write(d.Experiment); WritePos(bw, d.Pos); WriteBytes(bw, d.Data);
						bw.Write(d.Location.X); bw.Write(d.Location.Y); bw.Write(d.Location.Z); bw.Write(d.Location.T);
						break;
					}
					case Kind.Mask: {
						int exp = r.ReadInt32(), index = r.ReadInt32();
						MaskData d = onMask(exp, index, ReadPos(r));
						bw.Write(d.Experiment); bw.Write(d.Index); WritePos(bw, d.Pos); WriteBytes(bw, d.Data);
						break;
					}
					case Kind.Tag: {
						int exp = r.ReadInt32(), index = r.ReadInt32();
						TagData d = onTag(exp, index);
						bw.Write(d.Experiment); bw.Write(d.Index); WriteBytes(bw, d.Data);
						break;
					}
					}
					bw.Flush();
					w.Write(true);
					w.Write(body.ToArray());
				} catch(Exception e) {
					CQDistException cq = e as CQDistException;
					w.Write(false);
					w.Write((int)(cq != null ? cq.Error : CQDistError.FAILED));
					w.Write(e.Message ?? "");
				}
				w.Flush();
			}
		}

		static void WritePos(BinaryWriter w, YZTCM p) { w.Write(p.Strip); w.Write(p.Z); w.Write(p.T); w.Write(p.C); w.Write(p.M); }
		static YZTCM ReadPos(BinaryReader r) { return new YZTCM(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32()); }

		static void WriteBytes(BinaryWriter w, byte[] b) {
			w.Write(b == null ? -1 : b.Length);
			if(b != null) w.Write(b);
		}
		static byte[] ReadBytes(BinaryReader r) {
			int n = r.ReadInt32();
			return n < 0 ? null : r.ReadBytes(n);
		}

		static void WriteString(BinaryWriter w, string s) { w.Write(s != null); if(s != null) w.Write(s); }
		static string ReadString(BinaryReader r) { return r.ReadBoolean() ? r.ReadString() : null; }

		static void WriteArray<T>(BinaryWriter w, T[] a, Action<T> item) {
			w.Write(a == null ? -1 : a.Length);
			if(a != null) foreach(T x in a) item(x);
		}
		static T[] ReadArray<T>(BinaryReader r, Func<T> item) {
			int n = r.ReadInt32();
			if(n < 0) return null;
			T[] a = new T[n];
			for(int i = 0; i < n; ++i) a[i] = item();
			return a;
		}

		static void WriteExperiment(BinaryWriter w, Experiment e) {
			w.Write(e.ID); WriteString(w, e.Name); w.Write(e.PlaneSize.Width); w.Write(e.PlaneSize.Height); WritePos(w, e.Counts);
			WriteArray(w, e.Chans, c => { WriteString(w, c.Name); w.Write(c.Color.ToArgb()); w.Write(c.Bits); w.Write(c.Precision); });
			WriteArray(w, e.Masks, m => {
				WriteString(w, m.Name); w.Write(m.Color.ToArgb()); w.Write(m.Deep); w.Write(m.Rle);
				WritePos(w, m.Pos); w.Write(m.ZLen); w.Write(m.TLen);
			});
			WriteArray(w, e.Tags, t => { WriteString(w, t.Name); w.Write(t.Size); });
			w.Write(e.Intervals.X); w.Write(e.Intervals.Y); w.Write(e.Intervals.Z); w.Write(e.Intervals.T);
		}

		static Experiment ReadExperiment(BinaryReader r) {
			Experiment e = new Experiment();
			e.ID = r.ReadInt32(); e.Name = ReadString(r); e.PlaneSize = new Size(r.ReadInt32(), r.ReadInt32()); e.Counts = ReadPos(r);
			e.Chans = ReadArray(r, () => new ChanInfo(ReadString(r), Color.FromArgb(r.ReadInt32()), r.ReadInt32(), r.ReadInt32()));
			e.Masks = ReadArray(r, () => new MaskInfo(ReadString(r), Color.FromArgb(r.ReadInt32()), r.ReadBoolean(), r.ReadBoolean(),
				ReadPos(r), r.ReadInt32(), r.ReadInt32()));
			e.Tags = ReadArray(r, () => new TagInfo(ReadString(r), r.ReadInt32()));
			e.Intervals = new RealXYZT { X = r.ReadDouble(), Y = r.ReadDouble(), Z = r.ReadDouble(), T = r.ReadDouble() };
			return e;
		}
	}
}
