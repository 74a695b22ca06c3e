/*
 * Builds a tree of Scope nodes from a JSON experiment description read token by token with
 * Json.NET, where each nested JSON object becomes a child scope named after the property that
 * holds it. Load or Parse start at a synthetic root. ParseScope sends scalars to ParseValue,
 * channel objects to ParseC and time or z arrays to reader helpers. It opens child scopes through
 * Enclose, which copies the values read so far down so settings cascade. When an object closes,
 * Commit fills defaults, checks tile sizes and numbers positions on the shared root, while Lookup
 * and ToString read back the raw key/value strings kept per scope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.Text;

using static DravoNia.Imaging.Codecs.BioCt;
using Newtonsoft.Json;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.CtJson
{
    /// <summary>
    /// Node of the parsed tree; public fields hold typed settings that children inherit when
    /// created, while the properties hold tree links, raw key/value strings and field-of-view
    /// numbering.
    /// </summary>
    public class Scope
    {
        #region Fields
        /// <summary>
        /// Backing store for PathError; once it holds a non-null message, later assignments are
        /// ignored.
        /// </summary>
        string pathError;
        public string Version, SerialNumber, ExpID, ExpName, User;
        public DateTimeOffset Published;
        public string VesselType, VesselProductId, MacroPath, StageMode;
        public string SampleID, SampleName, SamplePos, PlateID;
        public int TileWidth, TileHeight;
        public string FovType, FovName;
        public string PathTemplate, PathTemplateLocalName, LocalName;
        public int Magnification, TileCols, TileRows, TileOverlap;
        /// <summary>
        /// NaN marks a value that was never read; GotXY relies on this for X and Y, and Commit
        /// treats a scope without both as not being a position.
        /// </summary>
        public double XInterval = double.NaN, YInterval = double.NaN;
        public double X = double.NaN, Y = double.NaN;
        /// <summary>
        /// Rows from ReadDoubles2D, or a single scalar wrapped as one row of one value;
        /// IgnoreDefaultZ turns all-zero data into null, e.g. "Z": 0 gives null and "Z": 2.5 gives
        /// [[2.5]].
        /// </summary>
        public double[][] Z;
        /// <summary>
        /// Commit replaces a null or empty T with a single DateTimeOffset.MinValue for scopes that
        /// have X and Y.
        /// </summary>
        public DateTimeOffset[] T;
        /// <summary>
        /// Starts empty so ParseC can append with Extend and use the current length as the next
        /// channel index; Commit replaces the array with one built for this position.
        /// </summary>
        public Channel[] C = new Channel[0];
        public double FPS = double.NaN;
        #endregion

        #region Properties for folder info
        /// <summary> Total number of fields in Scope (or experiment) </summary>
        public int FovCount { get; set; }

        /// <summary> Overall index of FOV within Scope (or experiment) </summary>
        public int Index { get; set; }

        /// <summary> Label identifying this Scope as being part of an MWA-defined position </summary>
        public string PositionLabel { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Child scopes in the order their JSON objects were opened; a leaf has none.
        /// </summary>
        public List<Scope> Enclosed { get; set; }
        public Scope Parent { get; set; }
        /// <summary>
        /// Shared by the whole tree: Parse points the root at itself and Enclose copies it into
        /// each child; FovCount on it is the running total used to number positions.
        /// </summary>
        public Scope Root { get; set; }
        public string ScopeName { get; set; }
        /// <summary>
        /// Names from the root down to this scope, e.g. root, document, experiment, built by
        /// extending the parent's path with this name.
        /// </summary>
        public string[] ScopePath { get { return Parent == null ? ScopeName.Wrap() : Parent.ScopePath.Extend(ScopeName); } }

        /// <summary>
        /// Classifies the scope by its own name after lowercasing and removing spaces, so "Plates"
        /// and "plate" both give Vessel and names outside the list give Unknown. ParseValue uses
        /// this to decide where a "name" or "id" value goes.
        /// </summary>
        public ScopeType Type
        {
            get
            {
                switch(Normalize(ScopeName))
                {
                    case "root": return ScopeType.Root;
                    case "document": return ScopeType.Document;
                    case "experiments":
                    case "experiment": return ScopeType.Experiment;
                    case "vessels":
                    case "vessel":
                    case "plates":
                    case "plate":
                    case "dishes":
                    case "dish":
                    case "flasks":
                    case "flask": return ScopeType.Vessel;
                    case "samples":
                    case "sample":
                    case "wells":
                    case "well": return ScopeType.Sample;
                    case "datasets":
                    case "dataset": return ScopeType.Dataset;
                    case "positions":
                    case "position": return ScopeType.Position;
                    default: return ScopeType.Unknown;
                }
            }
        }

        /// <summary>
        /// Raw text of each value ParseValue read in this scope, keyed by the property name as
        /// written; keys matching a case in ParseValue go to ScopeKnown, the rest to ScopeUnknown.
        /// </summary>
        public Dictionary<string, string> ScopeKnown { get; set; }
        public Dictionary<string, string> ScopeUnknown { get; set; }

        /// <summary>
        /// Looks only at this scope; an unknown key takes precedence over a known one with the same
        /// name.
        /// </summary>
        public string LocalLookup(string k)
        {
            return ScopeUnknown.GetOrCreateDefault(k) ?? ScopeKnown.GetOrCreateDefault(k);
        }
        /// <summary>
        /// Searches this scope, then each ancestor up to the root, returning the first non-null
        /// string, so a path template can pick up a name given in an enclosing object.
        /// </summary>
        public string Lookup(string k)
        {
            return Parent != null ? LocalLookup(k) ?? Parent.Lookup(k) : LocalLookup(k);
        }

        /// <summary>
        /// The test for whether a scope is a field-of-view position.
        /// </summary>
        public bool GotXY { get { return !double.IsNaN(X) && !double.IsNaN(Y); } }
        public int Width
        {
            get
            {
                // Grid width minus the overlap between adjacent columns, rounded down to a
                // multiple of TileCols. E.g. TileWidth 512, TileCols 3, TileOverlap 10: 1536 - 20
                // = 1516, and 1516 % 3 = 1 gives 1515. Commit raises TileCols to at least 1.
                var w = TileWidth * TileCols - TileOverlap * (TileCols - 1);
                return w - w % TileCols;
            }
        }
        public int Height
        {
            get
            {
                // Same rule as Width applied to rows, e.g. TileHeight 400, TileRows 2, TileOverlap
                // 0 gives 800.
                var w = TileHeight * TileRows - TileOverlap * (TileRows - 1);
                return w - w % TileRows;
            }
        }

        /// <summary>
        /// Line where ParseScope began this scope, or -1 when the reader has no line info; used in
        /// the missing-tile-size error.
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// Only the first non-null message is kept and passed to Msg.Note; once one is stored,
        /// later assignments are dropped without a note.
        /// </summary>
        public string PathError
        {
            get
            {
                return pathError;
            }
            set
            {
                if(pathError != null)
                {
                    return;
                }
                pathError = value;
                Msg.Note(value);
            }
        }
        #endregion
        
        #region Ctors
        /// <summary>
        /// Private so scopes come only from Parse, for the root, and from Enclose, for children,
        /// which set the Root link. Index starts at -1, meaning no field-of-view number, which
        /// Append checks.
        /// </summary>
        private Scope(string name)
        {
            Index = -1;
            ScopeName = name;
            Enclosed = new List<Scope> ();
            ScopeKnown = new Dictionary<string, string>();
            ScopeUnknown = new Dictionary<string, string>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Renders the whole subtree with two-space indentation through Append.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            return Append(sb, "  ", 0).ToString();
        }

        /// <summary>
        /// Writes one line per scope: the lowered type name, or the raw name when Type is the
        /// enum's zero value, then the 1-based position number out of the root's FovCount when one
        /// was assigned, and the scope path for leaves. Unknown key/value pairs follow one level
        /// deeper. A leaf with X and Y then lists its public values, and any other scope recurses
        /// into its children.
        /// </summary>
        public StringBuilder Append(StringBuilder sb, string indent, int level)
        {
            var ind1 = "";
            for(var i = 0; i < level; i++)
            {
                ind1 += indent;
            }
            sb.Append(ind1)
                .Append(Type == 0 ? ScopeName : Type.ToString().ToLower());
            if(Index != -1)
            {
                sb.AppendFormat(" ({0}/{1})", Index + 1, Root.FovCount);
            }
            if(Enclosed.Count == 0)
            {
                sb.AppendFormat(" ({0})", string.Join("/", ScopePath));
            }
            sb.AppendLine();
            
            var ind2 = ind1 + indent;
            foreach(var kv in ScopeUnknown)
            {
                sb.AppendFormat("{0}[{1} : {2}]\n", ind2, kv.Key, kv.Value);
            }

            if(Enclosed.Count == 0 && GotXY)
            {
                foreach(var kv in GetFieldDict())
                {
                    var enumerable = kv.Value as IEnumerable;
                    // Strings are IEnumerable too, so they are excluded here and printed as plain
                    // values below.
                    if(enumerable != null && !(kv.Value is string))
                    {
                        sb.AppendFormat("{0}{1} :\n", ind2, kv.Key);
                        // The using block disposes the settings scope even when leaving through
                        // continue, so its settings apply only to this collection, and continue
                        // skips the scalar line for it.
                        using(new PrettyPrinter.SettingsScope(level + 7, indent, ""))
                        {
                            sb.Append(PrettyPrinter.FormatContents(enumerable, level + 2));
                            continue;
                        }
                    }
                    // Null values are left out of the listing.
                    if(kv.Value != null)
                    {
                        sb.AppendFormat("{0}{1} : {2}\n", ind2, kv.Key, kv.Value);
                    }
                }
            }
            else
            {
                foreach(var e in Enclosed)
                {
                    e.Append(sb, indent, level + 1);
                }
            }

            return sb;
        }

        /// <summary>
        /// Reflection snapshot of public instance values keyed by name, used both to copy settings
        /// into children and to print leaves.
        /// </summary>
        private Dictionary<string, object> GetFieldDict()
        {
            return this.GetFieldValues(BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Creates a child linked to this scope and the shared root and copies in the values read
        /// so far, so settings given before a nested object act as its defaults. Values this scope
        /// reads after the child opened are not passed on.
        /// </summary>
        private Scope Enclose(string name)
        {
            var child = new Scope(name) { Parent = this, Root = Root };
            Enclosed.Add(child);
            // pass down known fields
            foreach(var kv in GetFieldDict())
            {
                child.SetFieldValue(kv.Key, kv.Value);
            }
            return child;
        }

        /// <summary>
        /// Runs when ParseScope reaches this object's closing brace. It refreshes the path template
        /// name, and only for scopes with X and Y checks tile sizes, fills defaults, rebuilds
        /// channels and assigns the position index.
        /// </summary>
        private Scope Commit()
        {
            // expand any paths using already found fields
            if(LocalLookup("path") != null)
            {
                // Recomputed here because "name" may follow "path" in the same object, and
                // ParseValue only saw names read up to that point.
                PathTemplateLocalName = Lookup("name");
            }

            if(!GotXY) // nothing is committed until the parser gets to the XY block
            {
                // any field put into the enclosing scope after this will not be passed on
                return this;
            }

            // Tile sizes are required: a position without a positive width and height aborts the
            // whole parse with a FormatException naming its start line.
            if(TileWidth <= 0 || TileHeight <= 0)
            {
                throw new FormatException("Missing tile dimensions for position at line {}.".With(LineNumber));
            }

            // other critical defaults
            Magnification = Math.Max(Magnification, 1);
            // Zero or negative counts become 1, so Width and Height always have at least one
            // column and row.
            TileCols = Math.Max(TileCols, 1);
            TileRows = Math.Max(TileRows, 1);
            if(T.IsNullOrEmpty())
            {
                T = DateTimeOffset.MinValue.Wrap();
            }

            // back link in order to accept this position in the doc tree
            if(C.IsNullOrEmpty())
            {
                // Without channel data, a single default channel named Ch0 is created and bound to
                // this position.
                C = new Channel { Name = "Ch0" }.Commit(this).Wrap();
            }
            else
            {
                // Channels may have been copied from the parent by Enclose, so each is rebuilt
                // with new Channel(...) before Commit(this), giving this position its own array of
                // channel objects.
                var chans = C;
                C = new Channel[chans.Length];
                for(var i = 0; i < chans.Length; C[i] = new Channel(chans[i]).Commit(this), i++);
            }

            // A scope without a parent numbers itself 0 of 1.
            if(Parent == null)
            {
                Index = 0;
                FovCount = 1;
            }
            else if(!Parent.GotXY)
            {
                // find index of this fov within experiment
                Index = Root.FovCount;
                Parent.IncrFovCount();
            }

            return this;
        }

        private void IncrFovCount()
        {
            // Each enclosing scope thus counts the positions committed beneath it, and the root
            // holds the total.
            FovCount++;
            if(Parent != null)
            {
                Parent.IncrFovCount();
            }
        }

        /// <summary> Recursive search </summary>
        public List<Scope> GetScopes(Predicate<Scope> pred)
        {
            // Pre-order search: a matching scope is returned without looking into its children, so
            // matches below a match are not reported.
            var set = new List<Scope>();
            if(pred(this))
            {
                set.Add(this);
            }
            else
            {
                foreach(var s in Enclosed)
                {
                    set.AddRange(s.GetScopes(pred));
                }
            }
            return set;
        }

        private static string Normalize(string key)
        {
            // Null or blank keys become the empty string, which matches no case label in the
            // switches here.
            return string.IsNullOrWhiteSpace(key)
                ? ""
                : key.ToLower().RemoveSpaces(false);
        }

        /// <summary> Replaces known synonyms with a canonical key name </summary>
        private static string NormAndSub(string key)
        {
            // Order matters: time and z synonyms are tested first. E.g. "Z Range" maps to "z",
            // "Timestamps" to "t" through the "times" prefix, "Exposure Time" to "exposure", "Z
            // Offset Setting" to "offsets", and "Light Sources" to "lightsource" once trailing s
            // characters are trimmed.
            var k = Normalize(key);
            if(IsSynonymOfT(k))
            {
                return "t";
            }
            if(IsSynonymOfZ(k))
            {
                return "z";
            }
            if(k == "focuses")
            {
                return "focus";
            }
            if(k.StartsWith("exposure"))
            {
                return "exposure";
            }
            if(k.EndsWith("offsetsetting"))
            {
                return "offsets";
            }
            if(k.TrimEnd('s').EndsWith("lightsource"))
            {
                return "lightsource";
            }
            return k;
        }

        private static string NormAndSubFocusKeys(string key)
        {
            // Stripping a leading "focus" lets "Focus Type" and "Type" both reach the "type" case
            // in ParseFocus.
            var k = Normalize(key);
            if(k.StartsWith("focus"))
            {
                k = k.Substring(5);
            }
            return k;
        }
        
        private static bool IsSynonymOfT(string key)
        {
            return key == "t" || key.StartsWith("trange") || key.StartsWith("times") || key.StartsWith("tpos");
        }
        private static bool IsSynonymOfZ(string key)
        {
            return key == "z" || key.StartsWith("zpos") || key.StartsWith("zrange");
        }
        private static bool IsSynonymOfC(string key)
        {
            // Only exact names count as channel blocks, unlike the prefix rules for t and z.
            return key == "c" || key == "channels" || key == "channel";
        }
        #endregion

        #region Static methods
        public static Scope Load(string path)
        {
            // The whole file is read into memory, and the reader returns dates as DateTimeOffset
            // so their offsets survive until ParseTime.
            var txt = File.ReadAllText(path);
            JsonTextReader reader;
            reader = new JsonTextReader(new StringReader(txt)) { DateParseHandling = DateParseHandling.DateTimeOffset };
            return Parse(reader);
        }

        public static Scope Parse(JsonTextReader reader)
        {
            // The returned scope is this synthetic root; the document's top-level object becomes
            // its child named "document", the starting property name in ParseScope.
            var root = new Scope("root");
            root.Root = root;
            return root.ParseScope(reader);
        }

        private Scope ParseScope(JsonTextReader reader)
        {
            // Reads tokens until this scope's own EndObject. depth counts arrays entered without
            // special handling: scalars inside them are dropped, but objects inside them still
            // become child scopes named after the array's property, so an array of wells gives one
            // child per element, all with the same name.
            LineNumber = reader.HasLineInfo() ? reader.LineNumber : -1;
            var pname = "document";
            var depth = 0;
            // For the root the loop runs to the end of input and returns this below; nested scopes
            // return from Commit at their EndObject.
            while(reader.Read())
            {
                switch(reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        pname = reader.Value.ToString();
                        break;
                    case JsonToken.Float:
                    case JsonToken.Integer:
                    case JsonToken.Boolean:
                    case JsonToken.Date:
                    case JsonToken.String:
                        // Scalars inside an unhandled array are ignored; only this object's own
                        // values are parsed.
                        if(depth != 0)
                        {
                            break;
                        }
                        ParseValue(pname, reader.Value);
                        break;
                    case JsonToken.StartArray:
                        var skip = false;
                        // special arrays
                        switch(NormAndSub(pname)) // normalize, substitute, and remove spaces
                        {
                            case "t":
                                // Time and z arrays are consumed whole here, replacing any values
                                // inherited from the parent.
                                T = reader.ReadTimes(true);
                                break;
                            case "z":
                                Z = IgnoreDefaultZ(reader.ReadDoubles2D(true));
                                break;
                            default:
                                depth++;
                                skip = true;
                                break;
                        }
                        if(skip)
                        {
                            continue;
                        }
                        break;
                    case JsonToken.EndArray:
                        depth--;
                        break;
                    case JsonToken.StartObject:
                        // A channel block is a c, channel or channels property: depth 0 is a
                        // single object, depth 1 an array of objects, and deeper nesting is
                        // rejected.
                        if(IsSynonymOfC(Normalize(pname)))
                        {
                            if(depth > 1)
                            {
                                throw new FormatException("Unable to read channel info");
                            }
                            // ignore depth for channels : they open an array, but their pos. counts as level 0
                            ParseC(reader);
                            break;
                        }
                        // The child's ParseScope returns at its own EndObject, after which reading
                        // continues here with this scope's next token.
                        Enclose(pname).ParseScope(reader);
                        break;
                    case JsonToken.EndObject:
                        return Commit();
                    case JsonToken.Comment:
                        break;
                    default:
                        Msg.Debug("Parse skipping {0}", reader.TokenType);
                        break;
                }
            }
            return this;
        }
        
        private void ParseValue(string pname, object val)
        {
            // Maps one scalar to a typed field by its normalized key and records the raw text
            // under the key as written, in ScopeKnown or ScopeUnknown. Conversion errors are
            // logged and swallowed; the key then stays in ScopeKnown and the field keeps its
            // previous or inherited value.
            bool known = true;
            // Stays "NULL" only if val.ToString() throws.
            string strVal = "NULL";
            try
            {
                strVal = val.ToString();
                // Names and values of general interest may be localized out of the doc in which they appear in an expt,
                // so keep track of the local doc first:
                switch(NormAndSub(pname))
                {
                    case "version":
                        {
                            Version = strVal;
                            return;
                        }
                    case "publishdate":
                        {
                            Published = val.ParseTime();
                            return;
                        }
                    case "name":
                        {
                            // LocalName is set in every scope, while the type-specific field
                            // depends on this scope's own name, e.g. a "name" inside an object
                            // held by "wells" becomes SampleName. Other scope types keep only
                            // LocalName.
                            LocalName = strVal;
                            switch(Type)
                            {
                                case ScopeType.Experiment:
                                    {
                                        ExpName = strVal;
                                        return;
                                    }
                                case ScopeType.Sample:
                                    {
                                        SampleName = strVal;
                                        return;
                                    }
                                case ScopeType.Position:
                                    {
                                        FovName = strVal;
                                        return;
                                    }
                            }
                            break;
                        }
                    case "serial":
                        {
                            SerialNumber = strVal;
                            return;
                        }
                    case "user":
                        {
                            User = strVal;
                            return;
                        }
                    case "vesselid":
                        {
                            VesselType = strVal; // MWA3
                            return;
                        }
                    case "vesselproductid":
                        {
                            VesselProductId = strVal; // MWA3
                            return;
                        }
                    case "macro":
                        {
                            MacroPath = strVal;
                            return;
                        }
                    case "stagemode":
                        {
                            StageMode = strVal;
                            return;
                        }
                    case "sampleposition":
                        {
                            SamplePos = strVal; // MWA3
                            return;
                        }
                    case "id":
                        {
                            // Ids outside sample scopes are dropped but still recorded as known.
                            if(Type == ScopeType.Sample)
                            {
                                SampleID = strVal; // MWA3
                            }
                            return;
                        }
                    case "headersampleid":
                        {
                            PlateID = strVal; // MWA3
                            return;
                        }
                    case "tilewidth":
                        {
                            // Convert.ChangeType accepts the Int64 values Json.NET gives for
                            // integers as well as numeric strings; a failure is caught below.
                            TileWidth = (int)Convert.ChangeType(val, typeof(int));
                            return;
                        }
                    case "tileheight":
                        {
                            TileHeight = (int)Convert.ChangeType(val, typeof(int));
                            return;
                        }
                    case "fovtype":
                        {
                            FovType = strVal;
                            return;
                        }
                    case "fovname":
                        {
                            FovName = strVal; // MWA3
                            return;
                        }
                    case "path":
                        {
                            PathTemplate = strVal;
                            // Captures the name visible now; Commit refreshes it when the object
                            // closes in case the name came later.
                            PathTemplateLocalName = Lookup("name");
                            return;
                        }
                    case "magnification":
                        {
                            Magnification = (int)Convert.ChangeType(val, typeof(int)); ;
                            return;
                        }
                    case "tilecolumns":
                        {
                            TileCols = (int)Convert.ChangeType(val, typeof(int)); ;
                            return;
                        }
                    case "tilerows":
                        {
                            TileRows = (int)Convert.ChangeType(val, typeof(int)); ;
                            return;
                        }
                    case "tileoverlap":
                        {
                            TileOverlap = (int)Convert.ChangeType(val, typeof(int));
                            return;
                        }
                    case "xinterval":
                        {
                            XInterval = (double)Convert.ChangeType(val, typeof(double));
                            return;
                        }
                    case "yinterval":
                        {
                            YInterval = (double)Convert.ChangeType(val, typeof(double));
                            return;
                        }
                    case "x":
                        {
                            X = (double)Convert.ChangeType(val, typeof(double));
                            return;
                        }
                    case "y":
                        {
                            Y = (double)Convert.ChangeType(val, typeof(double));
                            return;
                        }
                    case "z":
                        {
                            // A scalar z becomes a one-by-one array, and a value of 0 becomes null
                            // through IgnoreDefaultZ.
                            Z = IgnoreDefaultZ(((double)Convert.ChangeType(val, typeof(double))).Wrap().Wrap());
                            return;
                        }
                    case "t":
                        {
                            // A single time becomes a one-element array, replacing any inherited
                            // times.
                            T = val.ParseTime().Wrap();
                            return;
                        }
                    case "fps":
                        {
                            FPS = (double)Convert.ChangeType(val, typeof(double));
                            return;
                        }
                    default:
                        {
                            // Unmatched keys are not an error; they go to ScopeUnknown and Append
                            // prints them.
                            known = false;
                            break;
                        }
                }
            }
            catch(Exception e)
            {
                // Parsing goes on after a bad value; the exception reaches only the debug log.
                Msg.Debug(e);
            }
            finally
            {
                // Runs after the early returns above as well, so every scalar reaching this method
                // is recorded.
                if(known)
                {
                    ScopeKnown[pname] = strVal;
                }
                else
                {
                    ScopeUnknown[pname] = strVal;
                }
            }
        }

        private void ParseC(JsonTextReader reader)
        {
            // Reads one channel object into a new Channel whose Index is the number of channels
            // already in C, inherited ones included, and appends it when the object closes. The
            // object must carry a non-blank name, and input must not end inside it.
            var c = new Channel() { Index = C.Length };
            var pname = "channels";
            while(reader.Read())
            {
                switch(reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        pname = reader.Value.ToString();
                        // ParseLightSources consumes the value right after this property name, so
                        // it never reaches the cases below.
                        if(NormAndSub(pname) == "lightsource")
                        {
                            ParseLightSources(reader, c);
                        }
                        break;
                    case JsonToken.Float:
                    case JsonToken.Integer:
                    case JsonToken.Boolean:
                    case JsonToken.Date:
                    case JsonToken.String:
                        // Scalar keys not listed here are ignored.
                        switch(NormAndSub(pname))
                        {
                            case "name":
                                c.Name = reader.Value.ToString();
                                break;
                            case "path":
                                c.PathTemplate = reader.Value.ToString();
                                break;
                            case "color":
                                c.Color = reader.Value.ToString().DecodeHexColor();
                                break;
                            case "bits":
                                c.BitDepth = int.Parse(reader.Value.ToString());
                                break;
                            case "z":
                                // String form uses ';' between rows and ',' inside a row, e.g.
                                // "1,2;3".
                                c.Z = ParseZ(reader.Value.ToString());
                                break;
                            case "t":
                                // A string t is an ordered integer list such as "0,1,2";
                                // out-of-order or repeated entries throw.
                                c.T = ParseT(reader.Value.ToString(), true);
                                break;
                            case "offsets":
                                c.Offsets = ParseZ(reader.Value.ToString());
                                break;
                        }
                        break;
                    case JsonToken.StartArray:
                        // Unrecognized arrays are skipped whole so their contents are not read as
                        // channel keys.
                        switch(NormAndSub(pname))
                        {
                            case "zstacks":
                                ParseZStacks(reader, c);
                                break;
                            case "z":
                                c.Z = IgnoreDefaultZ(reader.ReadDoubles2D(true));
                                break;
                            case "t":
                                c.T = reader.ReadIntegers(true);
                                break;
                            case "offsets":
                                // Offsets use a looser all-zero test than z; see
                                // IgnoreDefaultOffsets.
                                c.Offsets = IgnoreDefaultOffsets(reader.ReadDoubles2D(true));
                                break;
                            case "focus":
                                ParseFocus(reader, c, true);
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                        break;
                    case JsonToken.EndObject:
                        // A channel without a name aborts the parse.
                        if(string.IsNullOrWhiteSpace(c.Name))
                        {
                            throw new FormatException("Unable to read channel info");
                        }
                        C = C.Extend(c);
                        return;
                    case JsonToken.Comment:
                        break;
                    default:
                        // Other tokens, such as nested objects under unrecognized keys, are
                        // skipped whole.
                        reader.Skip();
                        break;
                }
            }
            throw new FormatException("Unexpected end of document");
        }

        private void ParseZStacks(JsonTextReader reader, Channel chan)
        {
            // Called with the reader on the opening bracket of a zstacks array. Only the first
            // object in it is read; later objects and objects under other properties are skipped
            // whole. A "z" array inside sets the channel's Z, and the method returns at the first
            // EndArray token it reads itself.
            var pname = "zstacks";
            // expect to enter scope at pos 1
            var depth = 0;
            while(reader.Read())
            {
                switch(reader.TokenType)
                {
                    case JsonToken.StartObject:
                        if(pname != "zstacks")
                        {
                            reader.Skip();
                            break;
                        }
                        // depth++ > 0 is false only for the first object, so later stacks are
                        // skipped.
                        if(depth++ > 0)
                        {
                            reader.Skip();
                        }
                        break;
                    case JsonToken.EndObject:
                        pname = "zstacks";
                        break;
                    case JsonToken.PropertyName:
                        pname = reader.Value.ToString();
                        break;
                    case JsonToken.StartArray:
                        // get value then tail end
                        switch(NormAndSub(pname))
                        {
                            case "z":
                                chan.Z = IgnoreDefaultZ(reader.ReadDoubles2D(true));
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                        break;
                    case JsonToken.EndArray:
                        return;
                    case JsonToken.Comment:
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            throw new FormatException("Unexpected end of document");
        }

        private static int[] ParseT(string s, bool ordered = false, bool collapse = false)
        {
            // Parses comma-separated integers: entries of three or more characters go to
            // Range.Parse and are expanded from Min to Max by Interval, e.g. "1,5" gives [1, 5].
            // With ordered set, each entry's value, a range's Max, must exceed the previous one.
            // With collapse set and several values all equal, only the first is returned. A blank
            // string gives an empty array, and failures become a FormatException wrapping the
            // cause.
            if(string.IsNullOrWhiteSpace(s))
            {
                return new int[0];
            }
            try
            {
                var substrings = s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var values = new List<int>();
                int min = int.MaxValue, max = int.MinValue;
                var last = -1;
                int p;

                foreach(var substr in substrings)
                {
                    if(substr.Length < 3)
                    {
                        p = int.Parse(substr);
                        values.Add(p);
                        if(collapse)
                        {
                            min = Math.Min(min, p);
                            max = Math.Max(max, p);
                        }
                    }
                    else
                    {
                        var range = Range.Parse(substr, null);
                        p = range.Max;
                        for(var pos = range.Min; pos <= p; pos += range.Interval)
                        {
                            values.Add(pos);
                        }
                        if(collapse)
                        {
                            min = Math.Min(min, range.Min);
                            max = Math.Max(max, range.Max);
                        }
                    }
                    if(ordered && last >= p)
                    {
                        throw new FormatException("Integer list is out of order or contains duplicates");
                    }
                    last = p;
                }
                return collapse && values.Count > 1 && min == max ? values[0].Wrap() : values.ToArray();
            }
            catch(Exception e)
            {
                throw new FormatException("Unabled to read integer list", e);
            }
        }

        private static double[][] ParseZ(string s)
        {
            // Splits rows on ';' and values on ',', e.g. "0,1.5;2" gives [[0, 1.5], [2]], then
            // applies IgnoreDefaultZ. Blank input gives null and parse errors become a
            // FormatException.
            if(string.IsNullOrWhiteSpace(s))
            {
                return null;
            }
            try
            {
                var substrings = s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                var a = new double[substrings.Length][];
                for(var k = 0; k < a.Length; k++)
                {
                    var subsubstrings = substrings[k].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    a[k] = new double[subsubstrings.Length];
                    for(var j = 0; j < subsubstrings.Length; j++)
                    {
                        a[k][j] = double.Parse(subsubstrings[j]);
                    }
                }
                return IgnoreDefaultZ(a);
            }
            catch(Exception e)
            {
                throw new FormatException("Unabled to read nested list of floating point values", e);
            }
        }

        private static double[][] IgnoreDefaultZ(double[][] array)
        {
            // Returns the array unchanged as soon as one row has more than one value or a single
            // non-zero value, and null otherwise: [[0], [0]] gives null, while [[0], [3]] and [[0,
            // 0]] are kept.
            var rowCount = array.CountElements();
            for(var i = 0; i < rowCount; i++)
            {
                var iarr = array[i].CountElements();
                // non-default positions may be array or single element:
                if(iarr > 1 || (iarr == 1 && array[i][0] != 0))
                {
                    return array;
                }
            }
            return null;
        }

        private static double[][] IgnoreDefaultOffsets(double[][] array)
        {
            // With several rows the z rule applies. A single row is kept only if one of its values
            // is non-zero, so [[0, 0]] becomes null here though IgnoreDefaultZ would keep it.
            var count = array.CountElements();
            if(count > 1)
            {
                return IgnoreDefaultZ(array);
            }
            if(count == 1)
            {
                count = array[0].CountElements();
                for(var i = 0; i < count; i++)
                {
                    if(array[0][i] != 0)
                    {
                        return array;
                    }
                }
            }
            return null;
        }

        private void ParseFocus(JsonTextReader reader, Channel chan, bool gotStartArray)
        {
            // Reads an array of focus objects, one row each, into parallel type and teach columns
            // with values normalized like keys. A column stays empty, leaving the channel field
            // null, until some row has a non-default value; UpdateColumn then backfills earlier
            // rows. A nested object or a bare value in the array throws.
            if(!gotStartArray)
            {
                // Callers that have not consumed the opening bracket pass false so it is checked
                // here.
                if(!reader.Read() || reader.TokenType != JsonToken.StartArray)
                {
                    throw new FormatException("Unable to read array of focus information");
                }
            }
            var types = new List<string>();
            var teaching = new List<string>();
            var type = "normal";
            var teach = "no";
            var depth = 0;
            var row = 0;
            var skipped = new List<string>();
            while(reader.Read())
            {
                switch(reader.TokenType)
                {
                    case JsonToken.StartObject:
                        depth++;
                        if(depth > 1)
                        {
                            throw new FormatException("Unable to read array of focus information");
                        }
                        type = "normal";
                        teach = "no";
                        break;
                    case JsonToken.EndObject:
                        // row is counted before UpdateColumn so backfilling knows how many earlier
                        // rows exist.
                        row++;
                        UpdateColumn(types, type, "normal", row);
                        UpdateColumn(teaching, teach, "no", row);
                        depth--;
                        if(depth < 0)
                        {
                            throw new FormatException("Unable to read array of focus information");
                        }
                        break;
                    case JsonToken.PropertyName:
                        var p = reader.Value.ToString();
                        // The value is read at once, so value tokens never reach the outer switch.
                        var v = Normalize(reader.ReadAsString());
                        switch(NormAndSubFocusKeys(p))
                        {
                            case "type":
                                type = v;
                                break;
                            case "teach":
                                teach = v;
                                break;
                            default:
                                // Each ignored key is logged once per call.
                                if(!skipped.Contains(p))
                                {
                                    Msg.Debug("ParseFocus ignoring {0}", p);
                                    skipped.Add(p);
                                }
                                break;
                        }
                        break;
                    case JsonToken.EndArray:
                        chan.FocusTypes = types.Count == 0 ? null : types.ToArray();
                        chan.FocusTeaching = teaching.Count == 0 ? null : teaching.ToArray();
                        return;
                    default:
                        throw new FormatException("Unable to read array of focus information");
                    case JsonToken.Comment:
                        break;
                }
            }
            throw new FormatException("Unexpected end of document");
        }

        private void ParseLightSources(JsonTextReader reader, Channel chan)
        {
            // Builds one LightSource per flattened dictionary: the name comes from "name", else
            // "wavelength", and exposure and luminance are integer lists read by ParseT. Keys are
            // only lowercased and stripped of spaces, so "Exposure Time" does not match
            // "exposure". An entry is kept when l.Name.Or(l.Exposures, l.Luminances) holds, and
            // the channel's Lights are replaced.
            var ctx = Flatten(reader, false);
            var lights = new List<LightSource>();
            LightSource l;
            string v;
            foreach(var c in ctx)
            {
                l = new LightSource();
                if (c.TryGetValue("name", out v) || c.TryGetValue("wavelength", out v))
                {
                    l.Name = v;
                }
                if(c.TryGetValue("exposure", out v))
                {
                    l.Exposures = ParseT(v);
                }
                if(c.TryGetValue("luminance", out v))
                {
                    l.Luminances = ParseT(v);
                }
                if(l.Name.Or(l.Exposures, l.Luminances))
                {
                    lights.Add(l);
                }
            }
            chan.Lights = lights.ToArray();
        }

        private static List<Dictionary<string, string>> Flatten(JsonTextReader reader, bool gotVal, Dictionary<string, string>
            context = null)
        {
            // Turns nested JSON into a flat list: each object or array holding no nested container
            // yields one dictionary of its scalars plus values inherited from its ancestors. The
            // inherited values are a copy taken when the nested container opened, so only keys
            // read before it pass down. E.g. {"wavelength": 488, "levels": [{"exposure": 10},
            // {"exposure": 20}]} yields two dictionaries, each with wavelength 488 and its own
            // exposure.
            if(!gotVal)
            {
                // When called for a property value, the first token read is that value.
                reader.Read();
            }
            JsonToken end;
            if(reader.TokenType == JsonToken.StartObject)
            {
                end = JsonToken.EndObject;
            }
            else if(reader.TokenType == JsonToken.StartArray)
            {
                end = JsonToken.EndArray;
            }
            else
            {
                throw new FormatException("Expected object or array");
            }
            var list = new List<Dictionary<string, string>>();
            context = context == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(context);
            // Scalars directly inside an array are stored under "value", each replacing the
            // previous one.
            var pname = "value";
            var empty = true;
            while(reader.Read() && reader.TokenType != end)
            {
                switch(reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        pname = Normalize(reader.Value.ToString());
                        break;
                    case JsonToken.Float:
                    case JsonToken.Integer:
                    case JsonToken.Boolean:
                    case JsonToken.Date:
                    case JsonToken.String:
                        // A repeated key at the same level overwrites the earlier value.
                        context[pname] = reader.Value.ToString();
                        break;
                    case JsonToken.StartObject:
                    case JsonToken.StartArray:
                        list.AddRange(Flatten(reader, true, context));
                        empty = false;
                        break;
                    case JsonToken.Comment:
                        break;
                    default:
                        // Tokens such as null are logged and skipped.
                        Msg.Debug("Ignoring {0}", pname);
                        reader.Skip();
                        break;
                }
            }
            // A container that held nested containers contributes only through them.
            if(empty)
            {
                list.Add(context);
            }
            return list;
        }

        private static void UpdateColumn(List<string> vals, string val, string defaultVal, int rowCount)
        {
            // Keeps a column empty while only defaults have been seen. The first non-default value
            // at row n first adds n-1 defaults so the column lines up with the rows, and every
            // later value is appended. E.g. rows normal, normal, fine, normal give [normal,
            // normal, fine, normal].
            if(val == defaultVal)
            {
                if(vals.Count > 0)
                {
                    vals.Add(val);
                }
                return; // wait until a non-default value shows up to move on
            }
            if(vals.Count == 0) // backfill past values if new values do make it in
            {
                for(var i = 1; i < rowCount; i++)
                {
                    vals.Add(defaultVal);
                }
            }
            vals.Add(val);
        }
        #endregion
    }
}
