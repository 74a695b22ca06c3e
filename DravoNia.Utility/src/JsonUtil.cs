/*
 * Reads, validates and writes JSON with Newtonsoft.Json. Whole files are validated against a
 * schema, serialized as indented text, or deserialized into a given type, while the JsonTextWriter
 * and JsonTextReader helpers write properties or pull typed arrays from a token stream. Each file
 * method opens and disposes its own reader or writer, and the methods share only the Msg logger.
 * The reader extensions share one contract: either the reader has just consumed the array's
 * StartArray (gotStartArray true) or its next token must be StartArray, and on return it has
 * consumed the matching EndArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json.Schema;

namespace DravoNia.Utility
{
    using Key_value_pair = KeyValuePair<string, string>;

    public static class JsonUtil
    {

        internal static LogMessenger Msg = new LogMessenger("JsonUtil");

        #region File handling, Validation, Parsing

        /// <summary>
        /// Returns an empty array when the file is a JSON object that satisfies schema, and the
        /// schema's error messages otherwise. Any read or parse failure, including a top-level
        /// array, which JObject.Parse rejects, becomes a one-element array holding the exception
        /// message, so no exception reaches the caller.
        /// </summary>
        public static string[] Validate(string path, JsonSchema schema)
        {
            IList<string> validation_errors;
            try
            {
                var contents = File.ReadAllText(path);
                var json = JObject.Parse(contents);
                if (json.IsValid(schema, out validation_errors))
                {
                    return new string[0];
                }
                return validation_errors.ToArray();
            }
            catch (Exception e)
            {
                return new[] { e.Message };
            }
        }

        /// <summary>
        /// A null input or path makes this a silent no-op. The writer overwrites any existing file
        /// and uses StreamWriter's default UTF-8 encoding without a byte order mark.
        /// </summary>
        public static void serializeToJSON(Object input, string fileToWriteTo)
        {
            if ((input == null) || (fileToWriteTo == null)) return;
            using (var sw = new StreamWriter(fileToWriteTo))
            {
                var json = JsonConvert.SerializeObject(input, Newtonsoft.Json.Formatting.Indented);
                sw.Write(json);
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// Disposing the StreamWriter also closes fs, so the caller cannot write to or reposition
        /// that stream afterwards.
        /// </summary>
        public static void serializeToJSON(Object input, FileStream fs)
        {
            if ((input == null) || (fs == null)) return;
            using (var sw = new StreamWriter(fs))
            {
                var json = JsonConvert.SerializeObject(input, Newtonsoft.Json.Formatting.Indented);
                sw.Write(json);
                sw.Flush();
                sw.Close();
            }
        }

        public static void serializeToJSON_UTF8WithBOM(Object input, string fileToWriteTo)
        {
            if ((input == null) || (fileToWriteTo == null)) return;
            // Passing true makes the encoding emit the UTF-8 byte order mark at the start of the
            // file, and append is false, so an existing file is replaced.
            var encoding = new UTF8Encoding(true);
            using (var sw = new StreamWriter(fileToWriteTo, false, encoding))
            {
                var json = JsonConvert.SerializeObject(input, Newtonsoft.Json.Formatting.Indented);
                sw.Write(json);
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// Returns null both for a null path and for any failure, such as a missing file, bad JSON
        /// or a type mismatch, after logging the exception. Callers must null-check the result and
        /// cast it to type.
        /// </summary>
        public static Object deserializeFromJSON(string fileToRead, Type type)
        {
            Object result = null;
            if (fileToRead == null) return result;
            try
            {
                using (var sr = new StreamReader(fileToRead))
                {
                    result = JsonConvert.DeserializeObject(sr.ReadToEnd(), type);
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Msg.Info("Could not deserialize {0}....{1}", fileToRead, ex.ToString());
                
            }
            return result;
        }

        /// <summary>
        /// A null writer is ignored, and the writer must currently be inside an object for a
        /// property name to be accepted.
        /// </summary>
        public static void writeProp(JsonTextWriter writer, string objectName, Object value)
        {
            if (writer == null) return;
            writer.WritePropertyName(objectName);
            writer.WriteValue(value);
        }

        /// <summary>
        /// A null list writes nothing, not even the property name. Each pair becomes its own
        /// one-property object, so duplicate keys survive, e.g. pairs ("a","1") and ("a","2") give
        /// [{"a":"1"},{"a":"2"}].
        /// </summary>
        public static void writeArrayStringKVP(JsonTextWriter writer, string arrayName, List<Key_value_pair> list)
        {
            if ((writer == null) || (list == null)) return; //null check...
            //write array name first
            writer.WritePropertyName(arrayName);
            //now open array type...
            writer.WriteStartArray();
            //allows you to write an array of objects(anonymous type)
            //[{"k1":"v1"},{"k2":"v2"},....]
            foreach (var prop in list)
            {
                writer.WriteStartObject();
                writer.WritePropertyName(prop.Key);
                writer.WriteValue(prop.Value);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        #endregion

        #region JsonTextReader Helpers

        /// <summary>
        /// Collects integers up to the matching EndArray and skips comments. Any other token, such
        /// as a string, null or nested array, throws FormatException.
        /// </summary>
        public static int[] ReadIntegers(this JsonTextReader reader, bool gotStartArray)
        {
            if (!gotStartArray)
            {
                if (!reader.Read() || reader.TokenType != JsonToken.StartArray)
                {
                    throw new FormatException("Unable to read array of integers");
                }
            }
            var integers = new List<int>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.Integer:
                    case JsonToken.Float:
                        // Float tokens are rounded by Convert, which rounds halves to even, so 3.7
                        // gives 4 and 2.5 gives 2; values outside the int range throw
                        // OverflowException.
                        integers.Add((int)Convert.ChangeType(reader.Value, typeof(int)));
                        break;
                    case JsonToken.EndArray:
                        return integers.ToArray();
                    case JsonToken.Comment:
                        break;
                    default:
                        throw new FormatException("Unable to read array of integers");
                }
            }
            throw new FormatException("Unexpected end of document");
        }


        /// <summary>
        /// Reads an array of number arrays as jagged rows. startArrays counts open arrays, starting
        /// at 1 for the outer one, so 2 means inside a row and a third level throws. For
        /// [[1,2],[3]], rows [1,2] and [3] are added as the depth returns to 1, and the outer
        /// EndArray returns both. A flat [1,2] yields one row [1,2], and an empty [] yields one
        /// empty row.
        /// </summary>
        public static double[][] ReadDoubles2D(this JsonTextReader reader, bool gotStartArray)
        {
            if (!gotStartArray)
            {
                if (!reader.Read() || reader.TokenType != JsonToken.StartArray)
                {
                    throw new FormatException("Unable to read array of integers");
                }
            }
            var doublesArrays = new List<double[]>();
            var values = new List<double>();
            int startArrays = 1; // count since the last array started
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.Integer:
                    case JsonToken.Float:
                        values.Add((double)Convert.ChangeType(reader.Value, typeof(double)));
                        break;
                    case JsonToken.StartArray:
                        startArrays++;
                        if (startArrays > 2)
                        {
                            throw new FormatException("Unable to read 2D array of numbers");
                        }
                        // Each new row starts from an empty buffer.
                        values.Clear();
                        break;
                    case JsonToken.EndArray:
                        startArrays--;
                        if (startArrays == 1)
                        {
                            // ToArray copies the buffer, so clearing it for the next row leaves
                            // this row intact.
                            doublesArrays.Add(values.ToArray());
                        }
                        else if (doublesArrays.Count == 0)
                        {
                            //a flat or empty outer array has no inner EndArray, so its values are added here
                            doublesArrays.Add(values.ToArray());
                            return doublesArrays.ToArray();
                        }
                        else
                        {
                            return doublesArrays.ToArray();
                        }
                        break;
                    case JsonToken.Comment:
                        break;
                    default:
                        throw new FormatException("Unable to read 2D array of numbers");
                }
            }
            throw new FormatException("Unexpected end of document");
        }

        /// <summary>
        /// Passes every numeric, date or string element through StringUtil.ParseTime in document
        /// order. Comments are skipped, and any other token throws FormatException.
        /// </summary>
        public static DateTimeOffset[] ReadTimes(this JsonTextReader reader, bool gotStartArray)
        {
            if (!gotStartArray)
            {
                if (!reader.Read() || reader.TokenType != JsonToken.StartArray)
                {
                    throw new FormatException("Unable to read array of integers");
                }
            }
            var integers = new List<DateTimeOffset>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.Integer:
                    case JsonToken.Float:
                    case JsonToken.Date:
                    case JsonToken.String:
                        integers.Add(StringUtil.ParseTime(reader.Value));
                        break;
                    case JsonToken.EndArray:
                        return integers.ToArray();
                    case JsonToken.Comment:
                        break;
                    default:
                        throw new FormatException("Unable to read array of time stamps");
                }
            }
            throw new FormatException("Unexpected end of document");
        }

        #endregion

    }
}
