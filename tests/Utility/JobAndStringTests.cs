/*
 * Checks progress and abort in ProgressJobController, natural sorting, props text formatting and
 * parsing, string distances, array slicing, and XML tag sheets read back by StringUtil.Parse.
 */
using System;
using System.Linq;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using Xunit;

namespace ValbeVio.Tests.Utility
{
	public class JobAndStringTests
	{
		[Fact]
		public void ProgressFollowsAdvancedItemsAndFinishes()
		{
			var pc = new ProgressJobController();
			bool finished = false;
			pc.ProgressFinished += (s, e) => finished = true;
			using (var job = pc.StartJob(4, "outer"))
			{
				job.Advance();
				using (var sub = pc.StartNestedJob(2.0))
				{
					sub.Advance();
					// One outer Advance gives 1/4, the nested job then covers the next quarter,
					// and one of its two steps adds half of that, so 0.25 + 0.125 = 0.375.
					Assert.Equal(0.375, pc.TopBarProgress, 6);
				}
				Assert.False(finished);
			}
			// Disposing the outer job finishes it, so the bar reaches 1.0 and ProgressFinished
			// fires only then, not when the nested job ends.
			Assert.Equal(1.0, pc.TopBarProgress);
			Assert.True(finished);
		}

		[Fact]
		public void AbortedControllerStopsTheJob()
		{
			var pc = new ProgressJobController();
			var job = pc.StartJob(3, "work");
			pc.KillAllJobs();
			Assert.True(((IJobController)pc).IsAbortFlag());
			// After KillAllJobs the abort flag is up, and the job's next Advance throws
			// AbortException.
			Assert.Throws<AbortException>(() => job.Advance());
		}

		[Fact]
		public void NaturalOrderSortsNumbersByValue()
		{
			var names = new[] { "img10.tif", "img2.tif", "Img1.tif", "img1.tif" };
			var sorted = names.OrderBy(n => n, new NaturalStringComparer(false)).ToArray();
			// Digits compare by value, so img2 comes before img10.
			Assert.Equal(new[] { "Img1.tif", "img1.tif", "img2.tif", "img10.tif" }, sorted);
		}

		[Fact]
		public void PropsTextKeepsEveryPairThroughFormatAndParse()
		{
			var d = new System.Collections.SortedList { { "a", new System.Collections.Hashtable() }, { "b", "1" } };
			var back = StringUtil.ParsePropsTable(StringUtil.FormatProps(d));
			Assert.Empty((System.Collections.Hashtable)back["a"]);
			Assert.Equal("1", back["b"]);
			Assert.Equal("xyz", StringUtil.ParsePropsTable("ab=xyz")["ab"]);

			var skipped = new System.Collections.SortedList { { "a", null }, { "b", "1" } };
			// While this scope is open, values listed in FormatSkipValues, here null, are left out
			// of the output.
			using (new StringUtil.FormatSkipValues(new object[] { null }))
				Assert.Equal("b=1", StringUtil.FormatProps(skipped));
		}

		[Fact]
		public void StringDistancesMeasureEditsAndCommonParts()
		{
			var sd = new StringDistance();
			// Turning kitten into sitting takes 3 edits: k→s, e→i and an added g.
			Assert.Equal(3, sd.LevenshteinDistance("kitten", "sitting"));
			Assert.Equal(4, sd.LongestCommonSubstring("xabcdy", "zabcdw"));
			// A substring must be contiguous ("abcd", length 4), while a subsequence may skip
			// letters, such as BCBA, also length 4.
			Assert.Equal(4, sd.LongestCommonSubsequence("ABCBDAB", "BDCABA"));
			Assert.Equal("channel", "chanel".FindNearest(new[] { "mask", "channel", "field" }));
		}

		[Fact]
		public void ArraySlicesAndInsertsKeepEveryElement()
		{
			var five = new[] { 0, 1, 2, 3, 4 };
			Assert.Equal(new[] { 0, 2, 4 }, ArrayUtil.Slice(five, null, null, 2));
			// A negative step walks from the end back towards the start.
			Assert.Equal(new[] { 4, 2, 0 }, ArrayUtil.Slice(five, null, null, -2));
			Assert.Equal(new[] { 7 }, ArrayUtil.Insert(new int[0], 0, 7));

			var rows = new int[10, 1];
			for (int i = 0; i < 10; i++) rows[i, 0] = i;
			// Stepping by 3 from row 0 yields rows 0, 3, 6 and 9.
			Assert.Equal(new[] { 0, 3, 6, 9 }, ArrayUtil.CopyCol(rows, 0, 0, 3, -1));
		}

		[Fact]
		public void TagSheetsCreateOnlyTheProgramsOwnTypes()
		{
			var tags = new System.Collections.Hashtable { { "light", new DravoNia.Imaging.Codecs.CtJson.LightSource { Name = "DAPI" } } };
			var back = StringUtil.Parse(XmlUtil.SerializeDictionary(tags, "tags", "lookup", "entry", false));
			Assert.Equal("DAPI", ((DravoNia.Imaging.Codecs.CtJson.LightSource)back["light"]).Name);

			string sheet = "<?xml version=\"1.0\" encoding=\"utf-16\"?><tags xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" "
				+ "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><entry><key xsi:type=\"xsd:string\">note</key>"
				+ "<value xsi:type=\"System.Text.StringBuilder\" /></entry></tags>";
			// Parse must not create the StringBuilder this sheet names in xsi:type, while the
			// LightSource above comes back with its Name.
			Assert.False(StringUtil.Parse(sheet)["note"] is System.Text.StringBuilder);
		}
	}
}
