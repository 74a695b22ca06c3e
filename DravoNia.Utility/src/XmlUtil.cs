/*
 * Reads typed attribute values from XmlNode and XmlReader sources, rewrites an element's
 * attributes while copying it from a reader to a writer, finds nodes with descendant XPath
 * queries, and serializes an IDictionary to and from XML. Serializing flattens the dictionary into
 * a List<DictionaryEntry>. Nested dictionaries, Color values and Version values are swapped for
 * wrapper structs. The value types the serializer must be told about are collected, and a
 * serializer with renaming overrides is built and cached per name set. Deserializing runs the same
 * serializer, unwraps the wrappers into Hashtables, and passes values left as raw XML nodes to a
 * handler that rebuilds them by reflection or throws.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Windows.Input;

namespace DravoNia.Utility
{
    /// <summary>
    /// The only mutable shared state is the serializer cache that GetDictionarySerializer reads and
    /// fills; every member is static.
    /// </summary>
    public static class XmlUtil
    {
        //centralized parsing and extraction routines
        public static bool TryParse(System.Xml.XmlNode node, string attr, ref bool val)
        {
            // Each node-based TryParse returns false and leaves val untouched when the node or
            // attribute is missing or the text does not parse, so callers can preload val with a
            // default. bool.Parse accepts "True" or "false" in any case, but not "1" or "0".
            if (node != null && node.Attributes[attr] != null)
                try { val = bool.Parse(node.Attributes[attr].Value); return true; } catch { }
            return false;
        }

        public static bool TryParse(System.Xml.XmlNode node, string attr, ref int val)
        {
            // int.Parse here uses the current culture, unlike the first double attempt below.
            if (node != null && node.Attributes[attr] != null)
                try { val = int.Parse(node.Attributes[attr].Value); return true; } catch { }
            return false;
        }

        public static bool TryParse(System.Xml.XmlNode node, string attr, ref double val)
        {
            // The invariant culture is tried first, so "1.5" reads the same under every culture.
            // Only if that fails is the current culture tried, so under a comma-decimal culture
            // "1,5" still parses as 1.5 on the second attempt.
            if (node != null && node.Attributes[attr] != null)
                try { val = double.Parse(node.Attributes[attr].Value, NumberStyles.Float, CultureInfo.InvariantCulture); return true; } catch { }
            if (node != null && node.Attributes[attr] != null)
                try { val = double.Parse(node.Attributes[attr].Value); return true; } catch { }
            return false;
        }

        public static bool TryParse(System.Xml.XmlReader reader, string attr, ref bool val)
        {
            // GetAttribute returns null for a missing attribute, and Parse then throws
            // ArgumentNullException, which is swallowed. A missing attribute therefore also yields
            // false with val unchanged.
            if (reader != null)
                try { val = bool.Parse(reader.GetAttribute(attr)); return true; } catch { }
            return false;
        }

        public static bool TryParse(System.Xml.XmlReader reader, string attr, ref int val)
        {
            if (reader != null)
                try { val = int.Parse(reader.GetAttribute(attr)); return true; } catch { }
            return false;
        }

        public static bool TryParse(System.Xml.XmlReader reader, string attr, ref long val)
        {
            if (reader != null)
                try { val = long.Parse(reader.GetAttribute(attr)); return true; } catch { }
            return false;
        }

        public static bool TryParse(System.Xml.XmlReader reader, string attr, ref double val)
        {
            // Unlike the XmlNode overload, this one parses with the current culture only.
            if (reader != null)
                try { val = double.Parse(reader.GetAttribute(attr)); return true; } catch { }
            return false;
        }

        /// <summary>
        /// The lookup is by qualified name first. The fallback matches the local name, so asking
        /// for "type" also finds "xsi:type". If several prefixed attributes share a local name, the
        /// first in document order wins.
        /// </summary>
        public static bool TryGet(XmlNode node, string attr, ref string val)
        {
            if (node == null)
                return false;
            else if (node.Attributes[attr] != null)
            {
                val = node.Attributes[attr].Value;
                return true;
            }
            else
            {
                //try comparing local names in case the attribute has a prefix/namespace
                foreach (XmlAttribute x in node.Attributes)
                    if (x.LocalName == attr) 
                    {
                        val = x.Value;
                        return true;
                    }
            }
            return false;
        }

        public static bool TryGet(XmlReader reader, string attr, ref string val)
        {
            // An attribute that is present with an empty value still returns true; a missing one
            // returns false and leaves val untouched.
            if (reader != null && reader.GetAttribute(attr) != null)
            {
                val = reader.GetAttribute(attr);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first attribute value that contains pat as an ordinal, case-sensitive
        /// substring, or null if none does. Afterwards the reader sits on an attribute node rather
        /// than on the element.
        /// </summary>
        public static string GetAttributeValueWith(XmlReader reader, string pat)
        {
            if (reader.MoveToFirstAttribute())
                do
                    if (reader.Value.Contains(pat))
                        return reader.Value;
                while (reader.MoveToNextAttribute());
            return null;
        }

        //configuration file updater helper procedures
        public static bool WriteAttributesWith(XmlReader reader, XmlWriter writer, string attr, string val)
        {
            // Copies the current element's attributes to writer in order, substituting val for the
            // one named attr; the writer must be inside a start tag. Example: for a="1" b="2"
            // c="3", with attr "b" and val "9", it writes a="1" b="9" c="3" and returns true. With
            // attr "d" it writes a, b and c, then d="9", and returns false.
            if (reader.MoveToFirstAttribute())
                do
                    if (reader.Name == attr)
                    {
                        writer.WriteAttributeString(reader.Name, val);
                        // Once the match is written, WriteAttributes copies the current attribute
                        // and every one after it in a single call, which ends the loop.
                        if (reader.MoveToNextAttribute())
                            writer.WriteAttributes(reader, false);
                        return true;
                    }
                    else
                        writer.WriteAttributeString(reader.Name, reader.Value);
                while (reader.MoveToNextAttribute());
            // Reached when nothing matched, including for an element with no attributes; the
            // attribute is appended last.
            writer.WriteAttributeString(attr, val);
            return false;//new attribute added
        }

        /// <summary>
        /// Does the same copy for several attributes at once. Keys already present on the element
        /// are rewritten in place, and the others are appended after all existing attributes in the
        /// dictionary's key order.
        /// </summary>
        public static int WriteAttributesWith(XmlReader reader, XmlWriter writer, IDictionary<string, string> attrVals)
        {
            // The list starts with every key and loses each one found on the element, so what
            // remains is exactly the set to append.
            List<string> remainingAttrs = new List<string>(attrVals.Keys);
            if (reader.MoveToFirstAttribute())
                do
                    if (attrVals.ContainsKey(reader.Name))
                    {
                        writer.WriteAttributeString(reader.Name, attrVals[reader.Name]);
                        remainingAttrs.Remove(reader.Name);
                    }
                    else
                        writer.WriteAttributeString(reader.Name, reader.Value);
                while (reader.MoveToNextAttribute());
            foreach (string attr in remainingAttrs)
                writer.WriteAttributeString(attr, attrVals[attr]);

            // Counts the keys that matched an existing attribute. With keys a, b and c and an
            // element holding a and b, c is appended and the result is 3 - 1 = 2.
            return attrVals.Count - remainingAttrs.Count;//number of new attributes added
        }


        //XML XPath procedures making it easier to find elements, values, and attributes
        public static XPathNavigator FindElement(XPathNavigator nav, string element, int skip = 0)
        {
            // The element text goes straight into a "//name" query, so it can be any XPath step
            // such as item[@id='x'], and it matches at any depth in the navigator's document.
            XPathNodeIterator i = (XPathNodeIterator)nav.Evaluate(string.Format("//{0}", element));
            XPathNavigator item = null;
            // The post-decrement makes the loop advance skip + 1 times: skip 0 returns the first
            // match and skip 2 the third. With fewer matches the last one reached is returned, and
            // with none the result is null.
            while (skip-- >= 0 && i.MoveNext())
                item = i.Current;
            return item;
        }

        public static XPathNavigator FindValue(XPathNavigator nav, string element, int skip = 0)
        {
            // Selects the text child nodes of matching elements, so an element without text yields
            // nothing and mixed content gives one match per text run.
            XPathNodeIterator i = (XPathNodeIterator)nav.Evaluate(string.Format("//{0}/text()", element));
            XPathNavigator item = null;
            while (skip-- >= 0 && i.MoveNext())
                item = i.Current;
            return item;
        }

        public static XPathNavigator FindValue(XPathNavigator nav, string element, string attribute, int skip = 0)
        {
            // Selects the named attribute of each matching element; elements lacking it do not
            // count toward skip.
            XPathNodeIterator i = (XPathNodeIterator)nav.Evaluate(string.Format("//{0}/@{1}", element, attribute));
            XPathNavigator item = null;
            while (skip-- >= 0 && i.MoveNext())
                item = i.Current;
            return item;
        }

        /// <summary>
        /// Parses a whole XML string and returns the first matching attribute's text, or null when
        /// none matches. Malformed XML makes LoadXml throw.
        /// </summary>
        public static string FindValue(string xml, string element, string attribute)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the string are not
            // fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XPathNavigator nav = doc.CreateNavigator();
            XPathNavigator val = FindValue(nav, element, attribute);
            if (val == null)
                return null;
            return val.TypedValue.ToString();
        }



        //the following are procedures for serializing/deserializing a standard dictionary
        private static List<DictionaryEntry> Convert(IDictionary dict, EventHandler typeHandler)
        {
            // XmlSerializer cannot write an IDictionary, so the dictionary is flattened into a
            // list of entries, and the Hashtable-returning Convert undoes each mapping. seen holds
            // the type names already reported through typeHandler.
            Dictionary<string, Type> seen = new Dictionary<string, Type>();
            List<DictionaryEntry> list = new List<DictionaryEntry>(dict.Count);
            foreach (DictionaryEntry x in dict)
            {
                // Branch order matters. A Hashtable is both IDictionary and ICollection, and
                // arrays and lists of dictionaries are ICollection too, so each of these must be
                // caught before the general collection branch.
                if (x.Value is IDictionary)
                {
                    list.Add(new DictionaryEntry(x.Key, Convert((IDictionary)x.Value, typeHandler)));
                }
                else if (x.Value is IDictionary[])
                {
                    IDictionary[] value = (IDictionary[])x.Value;
                    // Each child is wrapped so the array has a concrete element type; the reverse
                    // Convert turns DictWrapper[] back into IDictionary[].
                    DictWrapper[] d = new DictWrapper[value.Length];
                    for (int i = 0; i < value.Length; i++)
                        d[i] = new DictWrapper(Convert(value[i], typeHandler));
                    list.Add(new DictionaryEntry(x.Key, d));
                }
                else if (x.Value is List<IDictionary>)
                {
                    List<IDictionary> listDict = (List<IDictionary>)x.Value;
                    List<DictWrapper> l = new List<DictWrapper>(listDict.Count);
                    foreach (IDictionary childDict in listDict)
                        l.Add(new DictWrapper(Convert(childDict, typeHandler)));
                    list.Add(new DictionaryEntry(x.Key, l));
                }
                else if (x.Value is Color)
                {
                    // Color and Version become wrapper structs that are written as single
                    // attributes and unwrapped by the reverse Convert.
                    list.Add(new DictionaryEntry(x.Key, new ColorWrapper((Color)x.Value)));
                }
                else if (x.Value is Version)
                {
                    list.Add(new DictionaryEntry(x.Key, new VersionWrapper((Version)x.Value)));
                }
                else if (x.Value is ICollection)
                {
                    // Collections are stored unchanged. ConvertCheck only reports their types so
                    // those types can be added to the serializer's known types.
                    ConvertCheck((ICollection)x.Value, seen, typeHandler);
                    list.Add(x);
                }
                else
                {
                    if (typeHandler != null && x.Value != null)
                    {
                        Type t = x.Value.GetType();
                        // Null values and types accepted by TypeUtil.IsSimple are added without a
                        // report.
                        if (!seen.ContainsKey(t.Name) && !TypeUtil.IsSimple(t))
                            typeHandler.Invoke(null, new UnknownTypeEventArgs(t));
                    }
                    list.Add(x);
                }
            }
            return list;
        }
        /// <summary>
        /// Reports the collection's own type once. It then reports each non-null element type that
        /// is neither simple nor already seen, and descends into such elements when they are
        /// collections. Without a handler nothing is reported.
        /// </summary>
        private static void ConvertCheck(ICollection col, Dictionary<string, Type> seen, EventHandler typeHandler)
        {
            if (typeHandler == null) return;
            // A null map gets a fresh one that lives only for this call and its recursion.
            if (seen == null) seen = new Dictionary<string, Type>();
            Type t = col.GetType();
            if (!seen.ContainsKey(t.Name))
            {
                seen[t.Name] = t;
                typeHandler.Invoke(null, new UnknownTypeEventArgs(t));
            }
            foreach (object x in col)
            {
                if (x == null) continue;
                t = x.GetType();
                if (!seen.ContainsKey(t.Name) && !TypeUtil.IsSimple(t))
                {
                    seen[t.Name] = t;
                    typeHandler.Invoke(null, new UnknownTypeEventArgs(t));
                    if (x is ICollection)
                        ConvertCheck((ICollection)x, seen, typeHandler);
                }
            }
        }
        /// <summary>
        /// Carries raw nodes from the reverse Convert to the unexpected-value handler and brings
        /// the handler's result back.
        /// </summary>
        public class XmlNodeEventArgsEx : EventArgs
        {
            //this is the equivalent to XmlNodeEventArgs for .NET 2, which doesn't have xmlSerializer.UnknownNode
            //in order to to recursive deserialization we need access to both the XmlNode[] and the deserialize function
            //However, we can't simply subclass XmlNodeEventArgs because its constructors and fields are internal
            public XmlNode[] Nodes;
            /// <summary>
            /// Stays null unless the handler assigns it; the reverse Convert stores whatever is
            /// here, null included, under the entry's key.
            /// </summary>
            public object Deserialized;
            public XmlNodeEventArgsEx(object xml)
            { //xml is one or more XmlNodes
                // Any other argument leaves Nodes null, which the handlers test with
                // IsNullOrEmpty.
                if (xml is XmlNode)
                    Nodes = new XmlNode[] { (XmlNode)xml };
                else if (xml is XmlNode[])
                    Nodes = (XmlNode[])xml;
            }
        }
        /// <summary>
        /// Carries a value type found during flattening to the typeHandler given to the forward
        /// Convert.
        /// </summary>
        public class UnknownTypeEventArgs : EventArgs
        {
            public Type UnknownType;
            public UnknownTypeEventArgs(Type type) { UnknownType = type; }
        }
        /// <summary>
        /// Rebuilds a Hashtable from the serializer's output, reversing each wrapper. Values stored
        /// as XmlNode or XmlNode[] are replaced by the handler's result when there is a handler and
        /// kept as nodes otherwise. A duplicate key keeps its last value, because the indexer
        /// overwrites.
        /// </summary>
        private static Hashtable Convert(List<DictionaryEntry> list, EventHandler xmlHandler)
        {
            Hashtable dict = new Hashtable(list.Count);
            foreach (DictionaryEntry x in list)
            {
                // Nested entry lists become nested Hashtables, so any IDictionary type comes back
                // as a Hashtable.
                if (x.Value is List<DictionaryEntry>)
                {
                    dict[x.Key] = Convert((List<DictionaryEntry>)x.Value, xmlHandler);
                }
                else if (x.Value is DictWrapper[])
                {
                    DictWrapper[] value = (DictWrapper[])x.Value;
                    IDictionary[] d = new IDictionary[value.Length];
                    for (int i = 0; i < value.Length; i++)
                        d[i] = Convert(value[i].Dict, xmlHandler);
                    dict[x.Key] = d;
                }
                else if (x.Value is List<DictWrapper>)
                {
                    // Lists of dictionaries come back as List<IDictionary> holding Hashtables.
                    List<DictWrapper> listList = (List<DictWrapper>)x.Value;
                    List<IDictionary> l = new List<IDictionary>(listList.Count);
                    foreach (DictWrapper childDict in listList)
                        l.Add((IDictionary)Convert(childDict.Dict, xmlHandler));
                    dict[x.Key] = l;
                }
                else if (x.Value is ColorWrapper)
                {
                    dict[x.Key] = ((ColorWrapper)x.Value).C;
                }
                else if (x.Value is VersionWrapper)
                {
                    dict[x.Key] = ((VersionWrapper)x.Value).Ver;
                }
                else
                {
                    // XmlSerializer leaves object-typed content whose xsi:type it was not told
                    // about as XML nodes. The rebuilding handler looks for that type attribute in
                    // the first node.
                    if (xmlHandler != null && (x.Value is XmlNode || x.Value is XmlNode[]))
                    {
                        XmlNodeEventArgsEx e = new XmlNodeEventArgsEx(x.Value);
                        xmlHandler.Invoke(null, e);
                        dict[x.Key] = e.Deserialized;
                        // continue skips the plain store below, so the nodes are not written over
                        // the handler's result.
                        continue;
                    }
                    dict[x.Key] = x.Value;
                }
            }
            return dict;
        }
        /// <summary>
        /// Registers an XML type name for t in the override set.
        /// </summary>
        private static void OverrideTypeName(Type t, string name, XmlAttributeOverrides overrides)
        {
            XmlAttributes x = new XmlAttributes();
            x.XmlType = new XmlTypeAttribute(name);
            overrides.Add(t, x);
        }
        /// <summary>
        /// Registers the element name used for member element of t.
        /// </summary>
        private static void OverrideElementName(Type t, string element, string name, XmlAttributeOverrides overrides)
        {
            XmlAttributes x = new XmlAttributes();
            x.XmlElements.Add(new XmlElementAttribute(name));
            overrides.Add(t, element, x);
        }
        private static LogMessenger Msg = new LogMessenger("XmlUtil");
        /// <summary>
        /// Caches built serializers under the key string from GetDictionarySerializer. The
        /// framework does not cache XmlSerializer instances built with overrides, and each one
        /// generates a new assembly, so reuse keeps repeated calls cheap.
        /// </summary>
        private static Dictionary<string,XmlSerializer> ReusableStaticSerializers = new Dictionary<string,XmlSerializer>();
        /// <summary>
        /// Returns a serializer for List&lt;DictionaryEntry&gt; whose root, list type and entry
        /// type names follow the arguments, with lowercase or capitalized defaults.
        /// </summary>
        private static XmlSerializer GetDictionarySerializer(string rootName, string dictTypeName, string entryTypeName, bool caps, Type[] expect)
        {
            //we want to re-use the serializer wherever possible
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The key is built from the raw arguments before defaults fill in blanks, so null and
            // "" give the same key. Example: root null, dictTypeName "cfg", entry null, caps false
            // and no types give the key "cfgFalse".
            sb.Append(rootName);
            sb.Append(dictTypeName);
            sb.Append(entryTypeName);
            sb.Append(caps);
            // Extra types add their full names in order, so the same types in a different order
            // build a separate serializer.
            if (!ArrayUtil.IsNullOrEmpty(expect))
                foreach (Type t in expect)
                    sb.Append(t.ToString());
            string key = sb.ToString();
            if (ReusableStaticSerializers.ContainsKey(key))
                return ReusableStaticSerializers[key];
            
            if (string.IsNullOrEmpty(rootName))
                rootName = caps ? "Dictionary" : "dictionary";
            if (string.IsNullOrEmpty(dictTypeName))
                dictTypeName = caps ? "Dictionary" : "dictionary";
            if (string.IsNullOrEmpty(entryTypeName))
                entryTypeName = caps ? "Entry" : "entry";
            // These types are registered with every serializer, so wrapper values and common
            // arrays of primitives, strings and System.Drawing structs can appear as object-typed
            // values without being reported first.
            Type[] defaults = { typeof(DictWrapper)
                                       , typeof(DictWrapper[])
                                       , typeof(List<DictWrapper>)
                                       , typeof(ColorWrapper)
                                       , typeof(VersionWrapper)
                                       , typeof(char[])
                                       , typeof(sbyte[])
                                       , typeof(byte[])
                                       , typeof(short[])
                                       , typeof(ushort[])
                                       , typeof(int[])
                                       , typeof(uint[])
                                       , typeof(long[])
                                       , typeof(ulong[])
                                       , typeof(float[])
                                       , typeof(double[])
                                       , typeof(Decimal[])
                                       , typeof(String[])
                                       , typeof(Guid[])
                                       , typeof(DateTime[])
                                       , typeof(TimeSpan[])
                                       , typeof(System.Drawing.Point[])
                                       , typeof(System.Drawing.PointF[])
                                       , typeof(System.Drawing.Size[])
                                       , typeof(System.Drawing.SizeF[])
                                       , typeof(System.Drawing.Rectangle[])
                                       , typeof(System.Drawing.RectangleF[])};
            if (ArrayUtil.IsNullOrEmpty(expect))
                expect = defaults;
            else
                expect = ArrayUtil.Merge<Type>(defaults, expect);
            
            //prepare a new set of overrides
            XmlAttributeOverrides overrides = new XmlAttributeOverrides();
            // List items are written under entryTypeName. The list's own type name is used where a
            // nested list appears as a value.
            OverrideTypeName(typeof(List<DictionaryEntry>), dictTypeName, overrides);
            OverrideTypeName(typeof(DictionaryEntry), entryTypeName, overrides);
            // Lowercase mode also renames DictionaryEntry's Key and Value members to key and
            // value; capitalized mode keeps the member names.
            if (!caps)
            {
                OverrideTypeName(typeof(DictWrapper), "lookupElement", overrides);
                OverrideElementName(typeof(DictWrapper), "Dict", "entry", overrides);
                OverrideElementName(typeof(DictionaryEntry), "Key", "key", overrides);
                OverrideElementName(typeof(DictionaryEntry), "Value", "value", overrides);
            }
            else
            {
                OverrideTypeName(typeof(DictWrapper), "LookupElement", overrides);
                OverrideElementName(typeof(DictWrapper), "Dict", "Entry", overrides);
            }
            // The wrapper array and list get names as well, since they appear as value types in
            // xsi:type.
            OverrideTypeName(typeof(DictWrapper[]), caps ? "Array" : "array", overrides);
            OverrideTypeName(typeof(List<DictWrapper>), caps ? "List" : "list", overrides);
            OverrideTypeName(typeof(ColorWrapper), caps ? "Color" : "color", overrides);
            OverrideTypeName(typeof(VersionWrapper), caps ? "Version" : "version", overrides);
            // The root element is rootName; expect lists the extra types the serializer may meet
            // in object-typed Value fields.
            XmlSerializer result = new XmlSerializer(typeof(List<DictionaryEntry>), overrides, expect, new XmlRootAttribute(rootName), null);
            // Stored under the key computed from the original arguments, before defaults were
            // applied.
            ReusableStaticSerializers[key] = result;
            return result;
        }

        /// <summary>
        /// Returns "" for null, which DeserializeDictionary(string) reads back as an empty
        /// Hashtable, not null.
        /// </summary>
        public static string SerializeDictionary(IDictionary dict)
        {
            if (dict == null)
                return "";
            return SerializeDictionary(dict, null, null, null, false, null);
        }
        public static string SerializeDictionary(IDictionary dict, string rootName, string dictTypeName, string entryTypeName, bool capitalize)
        {
            return SerializeDictionary(dict, rootName, dictTypeName, entryTypeName, capitalize, null);
        }
        public static string SerializeDictionary(IDictionary dict, string rootName, string dictTypeName, string entryTypeName, bool capitalize, Type[] expect)
        {
            // The output goes through a StringWriter, so the XML declaration names UTF-16.
            using (StringWriter writer = new StringWriter())
            {
                SerializeDictionary(writer, dict, rootName, dictTypeName, entryTypeName, capitalize, expect);
                return writer.ToString();
            }
        }
        public static void SerializeDictionary(TextWriter writer, IDictionary dict, string rootName, string dictTypeName, string entryTypeName, bool capitalize)
        {
            SerializeDictionary(writer, dict, rootName, dictTypeName, entryTypeName, capitalize, null);
        }
        /// <summary>
        /// Flattening runs before a serializer is chosen because the types it reports join expect
        /// and therefore the cache key. A dictionary holding new value types gets its own
        /// serializer.
        /// </summary>
        public static void SerializeDictionary(TextWriter writer, IDictionary dict, string rootName, string dictTypeName, string entryTypeName, bool capitalize, Type[] expect)
        {
            List<Type> unexpected = new List<Type>();
            EventHandler typeHandler = delegate(object sender, EventArgs e)
            {
                UnknownTypeEventArgs args = e as UnknownTypeEventArgs;
                unexpected.Add(args.UnknownType);
            };
            List<DictionaryEntry> list = Convert(dict, typeHandler);
            expect = ArrayUtil.Merge(expect , unexpected.ToArray());
            XmlSerializer serializer = GetDictionarySerializer(rootName, dictTypeName, entryTypeName, capitalize, expect);
            serializer.Serialize(writer, list);
        }
        /// <summary>
        /// Null gives null and "" gives an empty Hashtable. Other input is read with default
        /// lowercase names, and unexpected values are rebuilt rather than rejected.
        /// </summary>
        public static Hashtable DeserializeDictionary(string source)
        {
            if (source == null)
                return null;
            if (source.Length == 0)
                return new Hashtable();
            using (StringReader reader = new StringReader(source))
                return DeserializeDictionary(reader, null, null, null, false);
        }
        /// <summary>
        /// This overload has no special case for null or empty input; a null source throws from the
        /// StringReader constructor.
        /// </summary>
        public static Hashtable DeserializeDictionary(string source, string rootName, string dictTypeName, string entryTypeName, bool expectUppercase)
        {
            using (StringReader reader = new StringReader(source))
                return DeserializeDictionary(reader, rootName, dictTypeName, entryTypeName, expectUppercase, null);
        }
        public static Hashtable DeserializeDictionary(TextReader source, string rootName, string dictTypeName, string entryTypeName, bool expectUppercase)
        {
            return DeserializeDictionary(source, rootName, dictTypeName, entryTypeName, expectUppercase, null);
        }
        /// <summary>
        /// throwIfUnexpected picks how values of unregistered types are handled. Null rebuilds
        /// them, true throws, and false leaves them as XmlNode or XmlNode[] in the result.
        /// </summary>
        public static Hashtable DeserializeDictionary(TextReader source, string rootName, string dictTypeName, string entryTypeName, bool expectUppercase, bool? throwIfUnexpected)
        {
            return DeserializeDictionary(source, rootName, dictTypeName, entryTypeName, expectUppercase, throwIfUnexpected, null);
        }
        public static Hashtable DeserializeDictionary(TextReader source, string rootName, string dictTypeName, string entryTypeName, bool expectUppercase, bool? throwIfUnexpected, Type[] expect)
        {
            // Only the rebuilding handler sets unknowns, so ClearXml runs only after at least one
            // value went through that handler.
            EventHandler unexpectedHandler = null;
            bool unknowns = false;
            if (!throwIfUnexpected.HasValue)
                unexpectedHandler = delegate(object sender, EventArgs e)
                {
                    unknowns = true;
                    XmlNodeEventArgsEx args = e as XmlNodeEventArgsEx;
                    if (args != null && !ArrayUtil.IsNullOrEmpty(args.Nodes))
                    {
                        XmlAttribute attr = args.Nodes[0] as XmlAttribute;
                        // XmlSerializer names arrays of object "ArrayOfAnyType", so such names
                        // skip the type lookup and go straight to the element-by-element path.
                        if (attr != null && attr.LocalName == "type" && !attr.InnerText.EndsWith("OfAnyType"))
                        {
                            Type t = TypeUtil.FindType(attr.InnerText, false);
                            if (t != null)
                                args.Deserialized = Deserialize(t, args.Nodes);
                        }
                        // Reached when no type was found or Deserialize returned null. Each
                        // non-attribute node is rebuilt on its own, text becoming a string, to
                        // form an object[] for the entry.
                        if (args.Deserialized == null)
                        {
                            ArrayList children = new ArrayList();
                            for (int i = 0; i < args.Nodes.Length; i++)
                                if (!(args.Nodes[i] is XmlAttribute))
                                    children.Add(Deserialize(args.Nodes[i]));
                            args.Deserialized = children.ToArray();
                        }
                    }
                };
            else if (throwIfUnexpected.Value)
                unexpectedHandler = delegate(object sender, EventArgs e)
                {
                    // The message uses the first node: an attribute contributes its value,
                    // normally the unmatched xsi:type name; otherwise the element name is used.
                    string val = "[not available]";
                    XmlNodeEventArgsEx args = e as XmlNodeEventArgsEx;
                    XmlNodeEventArgs args2 = e as XmlNodeEventArgs;
                    if (args != null && !ArrayUtil.IsNullOrEmpty(args.Nodes))
                        val = args.Nodes[0] is XmlAttribute ? args.Nodes[0].Value : args.Nodes[0].Name; 
                    else if (args2 != null)
                    {
                        if (args2.ObjectBeingDeserialized != null) return; //ignore inner nodes
                        XmlNode node = (XmlNode)TypeUtil.GetFieldValue(args2, "xmlNode");
                        val = (node is XmlAttribute) ? node.Value : node.Attributes["xsi:type"].Value;
                    }
                    // The throw happens inside the Convert call below, after the serializer has
                    // finished, so no Hashtable is returned.
                    throw new InvalidOperationException(string.Format("Unable to deserialize a {0} {1} value of type {2}.  Try supplying the target type using the 'expect' parameter.", dictTypeName, entryTypeName, val));
                };
            XmlSerializer serializer = GetDictionarySerializer(rootName, dictTypeName, entryTypeName, expectUppercase, expect);
            // XmlSerializer throws InvalidOperationException when the root element or names do not
            // match the configured ones.
            List<DictionaryEntry> result = (List<DictionaryEntry>)serializer.Deserialize(source);
            Hashtable list = Convert(result, unexpectedHandler);
            // Sets to null any value still held as XML nodes, in this table and in nested tables.
            if (unknowns) ClearXml(list);
            return list;
        }
        /// <summary>
        /// Rebuilds one node. Text becomes its string and any other non-element node null. An
        /// element is created from its type attribute, found by local name so xsi:type works, or
        /// else from its own element name.
        /// </summary>
        private static object Deserialize(XmlNode node)
        {
            if (node == null)
                return null;
            if (node is XmlText)
                return node.Value;
            if (node.NodeType != XmlNodeType.Element)
                return null;
            string key = node.Name;
            TryGet(node, "type", ref key);
            // Only ChildNodes are passed, so attributes other than type do not set members here.
            return Deserialize(TypeUtil.FindType(key, false), node.ChildNodes);
        }
        /// <summary>
        /// Creates t through its parameterless constructor and assigns its public instance
        /// properties and fields by the local names of the given element and attribute nodes.
        /// Element values are their InnerText, so nested structure is flattened to text. An
        /// exception leaves a partly filled instance, or null if construction failed.
        /// </summary>
        private static object Deserialize(Type t, IEnumerable propNodes)
        {
            // Only the program's own types, the kind its tag dictionaries hold, are created here.
            if (t == null || !StoredTypesBinder.IsProgramType(t))
                return null;
            object instance = null;
            try
            {
                instance = Activator.CreateInstance(t);
                // Only the key sets of these maps are used, to test which member names exist.
                Dictionary<string, object> props = TypeUtil.GetPropertyValues(instance, BindingFlags.Instance | BindingFlags.Public);
                Dictionary<string, object> fields = TypeUtil.GetFieldValues(instance, BindingFlags.Instance | BindingFlags.Public);
                int matched = 0, ignored = 0;
                foreach (XmlNode x in propNodes)
                {
                    object val = null;
                    // Comments, whitespace and other node kinds are skipped.
                    if (x.NodeType == XmlNodeType.Element)
                        val = x.InnerText;
                    else if (x.NodeType == XmlNodeType.Attribute)
                        val = x.Value;
                    else continue;
                    if (props.ContainsKey(x.LocalName))
                    {
                        if (TypeUtil.SetPropertyValue(instance, x.LocalName, val)) matched++;
                    }
                    else if (fields.ContainsKey(x.LocalName))
                    {
                        if (TypeUtil.SetFieldValue(instance, x.LocalName, val)) matched++;
                    }
                    else if (char.IsUpper(x.LocalName[0])) //this might be an .ini style property that isn't lowerCamelCased
                    {
                        // A capitalized name such as "Width" that matches nothing is retried as
                        // "width". Names that already start lowercase and match nothing are
                        // skipped.
                        string match = char.ToLower(x.LocalName[0]) + x.LocalName.Substring(1);
                        if (props.ContainsKey(match))
                        {
                            if (TypeUtil.SetPropertyValue(instance, match, val)) matched++;
                        }
                        else if (fields.ContainsKey(match) && TypeUtil.SetFieldValue(instance, match, val)) matched++;
                    }
                    else ignored++;
                }
            }
            catch { }
            return instance;
        }
        /// <summary>
        /// Walks nested IDictionary values, but not arrays or lists of them.
        /// </summary>
        private static void ClearXml(IDictionary dict)
        {
            if (dict == null) return;
            // Keys are gathered first and assigned afterwards, because assigning through the
            // indexer during enumeration would invalidate the enumerator.
            ArrayList emptied = new ArrayList();
            foreach (DictionaryEntry x in dict)
            {
                if (x.Value is XmlNode || x.Value is XmlNode[])
                    emptied.Add(x.Key);
                else if (x.Value is IDictionary)
                    ClearXml((IDictionary)x.Value);
            }
            foreach (object key in emptied)
                dict[key] = null;
        }
    }
    /// <summary>
    /// Gives a nested entry list its own element so arrays and lists of dictionaries serialize.
    /// GetDictionarySerializer renames Dict to entry or Entry.
    /// </summary>
    [Serializable]
    public struct DictWrapper
    {
        public List<DictionaryEntry> Dict;
        public DictWrapper(List<DictionaryEntry> dict)
        {
            Dict = dict;
        }
    }
    /// <summary>
    /// Writes a Color as a single hex attribute named value; the serializer ignores C itself.
    /// </summary>
    [Serializable]
    public struct ColorWrapper
    {
        [XmlIgnore]
        public Color C;
        /// <summary>
        /// Hex converts through StringUtil both ways. Its setter runs during deserialization and
        /// fills C.
        /// </summary>
        [XmlAttribute("value")]
        public string Hex { get { return StringUtil.ToHexArgb(C); } set { C = StringUtil.DecodeHexColor(value); } }
        public ColorWrapper(Color c) { C = c; }
        /// <summary>
        /// C is assigned first because a struct constructor must assign every field before it may
        /// call an instance property setter.
        /// </summary>
        public ColorWrapper(string hex) { C = Color.Empty; Hex = hex; }
    }
    /// <summary>
    /// Writes a Version as a single attribute named number.
    /// </summary>
    [Serializable]
    public struct VersionWrapper
    {
        [XmlIgnore]
        public Version Ver;
        /// <summary>
        /// Version.ToString gives only the defined parts, such as "1.2.3", and the setter parses
        /// that text back. Convert wraps only non-null Version values, so Ver is set when
        /// serializing.
        /// </summary>
        [XmlAttribute("number")]
        public string VersionString { get { return Ver.ToString(); } set { Ver = new Version(value); } }
        public VersionWrapper(Version v) { Ver = v; }
    }
}
