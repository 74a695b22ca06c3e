// Stands in for the LumenWorks CSV reader (LumenWorks.Framework.IO.Csv.CsvReader): a plain
// RFC 4180 reader written for the members the program calls. Fields may be quoted with '"'
// ("" inside a quoted field is one quote); quoted fields may hold the delimiter and line breaks.
// The first record fixes FieldCount: shorter records are filled as MissingFieldAction says,
// longer ones raise MalformedCsvException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
	/// <summary>What a record with too few fields gets in the missing places.</summary>
	public enum MissingFieldAction
	{
		ParseError,
		ReplaceByEmpty,
		ReplaceByNull,
	}

	public class MalformedCsvException : Exception
	{
		public MalformedCsvException(string message) : base(message) { }
	}

	public class CsvReader : IDisposable
	{
		readonly TextReader reader;
		readonly bool hasHeaders;
		readonly char delimiter;
		string[] headers;
		string[] current;
		long recordIndex = -1;

		public CsvReader(TextReader reader, bool hasHeaders) : this(reader, hasHeaders, ',') { }

		public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
		{
			if (reader == null) throw new ArgumentNullException("reader");
			this.reader = reader;
			this.hasHeaders = hasHeaders;
			this.delimiter = delimiter;
			FieldCount = -1;
			MissingFieldAction = MissingFieldAction.ParseError;
		}

		public bool SkipEmptyLines { get; set; }
		public MissingFieldAction MissingFieldAction { get; set; }
		/// <summary>Fields per record, fixed by the first record read (-1 before it).</summary>
		public int FieldCount { get; private set; }
		public long CurrentRecordIndex { get { return recordIndex; } }

		public string[] GetFieldHeaders()
		{
			EnsureFirst();
			return headers == null ? new string[0] : (string[])headers.Clone();
		}

		public string this[int field]
		{
			get
			{
				if (current == null) throw new InvalidOperationException("No current record.");
				return current[field];
			}
		}

		void EnsureFirst()
		{
			if (FieldCount >= 0) return;
			if (hasHeaders)
			{
				var h = ReadRecord();
				if (h != null) { headers = h; FieldCount = h.Length; }
			}
		}

		public bool ReadNextRecord()
		{
			EnsureFirst();
			var fields = ReadRecord();
			if (fields == null) { current = null; return false; }
			if (FieldCount < 0) FieldCount = fields.Length;
			if (fields.Length > FieldCount)
				throw new MalformedCsvException(string.Format("Record {0} has {1} fields, more than {2}.", recordIndex + 1, fields.Length, FieldCount));
			if (fields.Length < FieldCount)
			{
				if (MissingFieldAction == MissingFieldAction.ParseError)
					throw new MalformedCsvException(string.Format("Record {0} has {1} fields, fewer than {2}.", recordIndex + 1, fields.Length, FieldCount));
				var full = new string[FieldCount];
				Array.Copy(fields, full, fields.Length);
				for (int i = fields.Length; i < FieldCount; i++)
					full[i] = MissingFieldAction == MissingFieldAction.ReplaceByEmpty ? string.Empty : null;
				fields = full;
			}
			current = fields;
			recordIndex++;
			return true;
		}

		public void CopyCurrentRecordTo(string[] array)
		{
			CopyCurrentRecordTo(array, 0);
		}

		public void CopyCurrentRecordTo(string[] array, int index)
		{
			if (current == null) throw new InvalidOperationException("No current record.");
			if (array == null) throw new ArgumentNullException("array");
			Array.Copy(current, 0, array, index, current.Length);
		}

		/// <summary>Reads one record, or null at the end of the data.</summary>
		string[] ReadRecord()
		{
			while (true)
			{
				int c = reader.Peek();
				if (c < 0) return null;
				if (SkipEmptyLines && (c == '\r' || c == '\n'))
				{
					reader.Read();
					if (c == '\r' && reader.Peek() == '\n') reader.Read();
					continue;
				}
				break;
			}

			var fields = new List<string>();
			var sb = new StringBuilder();
			bool quoted = false, wasQuoted = false;
			while (true)
			{
				int c = reader.Read();
				if (quoted)
				{
					if (c < 0) throw new MalformedCsvException("Quoted field not closed at the end of the data.");
					if (c == '"')
					{
						if (reader.Peek() == '"') { reader.Read(); sb.Append('"'); }
						else quoted = false;
					}
					else sb.Append((char)c);
					continue;
				}
				if (c < 0 || c == '\n' || c == '\r')
				{
					if (c == '\r' && reader.Peek() == '\n') reader.Read();
					fields.Add(sb.ToString());
					return fields.ToArray();
				}
				if (c == delimiter)
				{
					fields.Add(sb.ToString());
					sb.Clear();
					wasQuoted = false;
				}
				else if (c == '"' && sb.Length == 0 && !wasQuoted)
				{
					quoted = wasQuoted = true;
				}
				else sb.Append((char)c);
			}
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}
