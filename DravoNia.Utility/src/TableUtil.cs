using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using LumenWorks.Framework.IO.Csv;

namespace DravoNia.Utility
{
	public static class TableUtil
	{
		/// <summary>
		/// Replicate the last row and column of each sub-table block in order to make all blocks the same size.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="table"></param>
		/// <param name="sublens">Size of each sub-table block.</param>
		/// <param name="filler"></param>
		/// <returns></returns>
		public static T[,] Expand<T>( T[,] table, int[] sublens, T filler )
		{
			int maxLen = FindMax( sublens );

			int len = sublens.Length * maxLen;
			T[,] result = new T[len, len];
			int x, y;
			for ( x = 0 ; x < len ; x++ )
			{
				for ( y = 0 ; y < len ; y++ )
				{
					result [x, y] = filler;
				}
			}

			int p = 0;
			int q = 0;
			for ( int i = 0 ; i < sublens.Length ; i++ )
			{
				for ( int row = 0 ; row < sublens [i] ; row++ )
				{
					for ( int j = 0 ; j < sublens.Length ; j++ )
					{
						for ( int col = 0 ; col < sublens [j] ; col++ )
						{
							result [i * maxLen + row, j * maxLen + col] = table [p, q];
							q++;
						}
					}
					p++;
					q = 0;
				}
			}
			return result;
		}

		public static T[,] Compress<T>( T[,] table, int[] sublens )
		{
			int maxLen = FindMax( sublens );

			int len = 0;
			int i;
			for ( i = 0 ; i < sublens.Length ; i++ )
			{
				len += sublens [i];
			}
			T[,] result = new T[len, len];

			int p = 0;
			int q = 0;
			for ( i = 0 ; i < sublens.Length ; i++ )
			{
				for ( int row = 0 ; row < sublens [i] ; row++ )
				{
					for ( int j = 0 ; j < sublens.Length ; j++ )
					{
						for ( int col = 0 ; col < sublens [j] ; col++ )
						{
							result [p, q] = table [i * maxLen + row, j * maxLen + col];
							q++;
						}
					}
					p++;
					q = 0;
				}
			}
			return result;
		}

		static int FindMax( int[] array )
		{
			int max = array [0];
			for ( int i = 1 ; i < array.Length ; i++ )
			{
				if ( array [i] > max )
				{
					max = array [i];
				}
			}
			return max;
		}

		/// <summary>
		/// V1.4.9
		/// Reads data from a csv file into a string[,] table.
		/// </summary>
		/// <param name="fileStream"></param>
		/// <returns></returns>
		public static string[,] ReadCsv( Stream fileStream )
		{
			using ( StreamReader reader = new StreamReader( fileStream ) )
			{
				return ReadCsv( reader );
			}
		}

		public static string[,] ReadCsv( string path )
		{
			using ( StreamReader reader = File.OpenText( path ) )
			{
				return ReadCsv( reader );
			}
		}

		public static string[,] ReadCsv( Stream fileStream, char delim )
		{
			using ( StreamReader reader = new StreamReader( fileStream ) )
			{
				return ReadCsv( reader, delim );
			}
		}

		public static string[,] ReadCsv( string path, char delim )
		{
			using ( StreamReader reader = File.OpenText( path ) )
			{
				return ReadCsv( reader, delim );
			}
		}

		public static string[,] ReadCsv( StreamReader reader )
		{
			char delim = ',';

			if ( reader.BaseStream.CanSeek && reader.BaseStream.Position == 0 )
			{
				// find a line with some data
				string line = "";
				string nextLine;
				do
				{
					if ( reader.EndOfStream )
						break;
					nextLine = reader.ReadLine();
					line = nextLine;
				} while ( nextLine == "" );
				if ( line == "" )
					return new string[0, 0]; // no data

				// try to auto-detect the delimiter
				if ( line.IndexOf( delim ) == -1 && line.IndexOf( '\t' ) != -1 )
					delim = '\t'; // hard-coded 1.4.9
				
				// rewind to beginning
				reader.BaseStream.Position = 0;
				reader.DiscardBufferedData();
			}
			else
			{
				LogMessenger.Default.Note( "CSV assumed to be comma delimited.  Unable to verify because data source does not support rewinding." );
			}
			return ReadCsv( reader, delim );
		}

		public static string[,] ReadCsv( StreamReader reader, char delim )
		{
			List<string[]> lines = new List<string[]>( 1024 );
			int maxItems = 0;
			using ( CsvReader csvReader = new CsvReader( reader, false, delim ) )
			{
				csvReader.SkipEmptyLines = true;
				csvReader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
				while ( csvReader.ReadNextRecord() )
				{
					string[] line = new string[csvReader.FieldCount];
					csvReader.CopyCurrentRecordTo( line );
					lines.Add( line );
					if ( line.Length > maxItems )
						maxItems = line.Length;
				}
			}

			// create a rectangular result
			string[,] result = new string[lines.Count, maxItems];
			for ( int i = 0 ; i < lines.Count ; i++ )
			{
				string[] line = lines [i];
				for ( int j = 0 ; j < line.Length ; j++ )
				{
					result [i, j] = line [j];
				}
				for ( int j = line.Length ; j < maxItems ; j++ )
				{
					result [i, j] = "";
				}

			}
			return result;
		}

		public static void WriteCsv<T>( T[,] table, string path )
		{
			WriteCsv<T>( table, path, Encoding.Default );
		}

		public static void WriteCsv<T>( T[,] table, string path, Encoding encoding )
		{
			if ( table == null )
				throw new ArgumentNullException( "Table is null" );
			if ( table.Rank != 2 )
				throw new ArgumentException( "Table is not 2 dimensional" );

			using ( StreamWriter stream = new StreamWriter( path, false, encoding ) )
			{
				for ( int i = table.GetLowerBound( 0 ) ; i <= table.GetUpperBound( 0 ) ; i++ )
				{
					// write a line
					for ( int j = table.GetLowerBound( 1 ) ; j <= table.GetUpperBound( 1 ) ; j++ )
					{
						// write an item
						if ( j != table.GetLowerBound( 1 ) )
							stream.Write( ", " );
						if ( (object)(table[i, j]) != null )
						{
							string output = table [i, j].ToString();
							string escaped = output.Replace( "\"", "\"\"" );
							stream.Write( output.IndexOf( "," ) != -1 || output.IndexOf( "\"" ) != -1 || output.IndexOf( "\n" ) != -1 || output.IndexOf( "\r" ) != -1 ? "\"" + escaped + "\"" : output );
						}
					}
					stream.WriteLine();
				}
			}
		}

		public static double[,] Parse( string[,] table )
		{
			return Parse( table, table.GetLowerBound( 0 ), table.GetUpperBound( 0 ) + 1, table.GetLowerBound( 1 ), table.GetUpperBound( 1 ) + 1, true );
		}

		public static double[,] Parse( string[,] table, bool throws )
		{
			return Parse( table, table.GetLowerBound( 0 ), table.GetUpperBound( 0 ) + 1, table.GetLowerBound( 1 ), table.GetUpperBound( 1 ) + 1, throws );
		}

		public static double[,] Parse( string[,] table, int start0, int start1, bool throws )
		{
			return Parse( table, start0, table.GetUpperBound( 0 ) + 1, start1, table.GetUpperBound( 1 ) + 1, throws );
		}

		/// <summary>
		/// v1.5.2
		/// Converts a table of strings into a table of doubles.  If a cell fails to convert and
		/// <paramref name="throws"/> is set to <c>true</c>, an exception is thrown.  Otherwise, 
		/// <c>double.NaN</c> is used.
		/// </summary>
		/// <param name="table">Table to convert.</param>
		/// <param name="start0">First dimension start of bounds.</param>
		/// <param name="end0">First dimension end of bounds.</param>
		/// <param name="start1">Second dimension start of bounds.</param>
		/// <param name="end1">Second dimension end of bounds.</param>
		/// <param name="throws">If <c>true</c> an exception is thrown for cells that fail to convert correctly, 
		/// otherwise <c>double.NaN</c> is used.</param>
		/// <returns>Converted table.</returns>
		/// <exception cref="System.FormatException"><paramref name="throws"/>==<c>true</c> A cell is improperly formatted.</exception>
		public static double[,] Parse( string[,] table, int start0, int end0, int start1, int end1, bool throws )
		{
			if ( table == null )
				throw new ArgumentNullException( "table" );
			if ( end0 <= start0 || end1 <= start1 )
				throw new ArgumentException( "Invalid bounds." );

			// for exceptions
			if ( throws )
				return ParseThrows( table, start0, end0, start1, end1 );

			// create output
			double[,] result = (double[,])Array.CreateInstance( typeof( double ), new int[] { end0 - start0, end1 - start1 }, new int[] { table.GetLowerBound( 0 ), table.GetLowerBound( 1 ) } );

			// convert
			for ( int i = start0 ; i < end0 ; i++ )
			{
				for ( int j = start1 ; j < end1 ; j++ )
				{
					try
					{
						result [i - start0, j - start1] = double.Parse( table [i, j] );
					}
					catch ( FormatException )
					{
						result [i - start0, j - start1] = double.NaN;
					}
				}
			}
			return result;
		}

		private static double[,] ParseThrows( string[,] table, int start0, int end0, int start1, int end1 )
		{
			// create output
			double[,] result = (double[,])Array.CreateInstance( typeof( double ), new int[] { end0 - start0, end1 - start1 }, new int[] { table.GetLowerBound( 0 ), table.GetLowerBound( 1 ) } );

			// convert
			for ( int i = start0 ; i < end0 ; i++ )
			{
				for ( int j = start1 ; j < end1 ; j++ )
				{
					result [i - start0, j - start1] = double.Parse( table [i, j] );
				}
			}
			return result;
		}
	}
}
