/*
 * Serializes tracks and contact features to a binary stream and reads them back. A track is a head
 * Feature followed by the chain reached through its Successor links. Encode writes a version of 3,
 * the track count and a deduplicated table of track templates (channel, mask and primary flag).
 * For each track it then writes a head record, the point count, each point's location and bounding
 * box, and a packed bit string of overlap states. The contact section comes last. Decode reads the
 * shared header and template table, picks a per-version track reader that rebuilds the
 * Predecessor/Successor links, and then reads contacts. All fixed-layout records pass through one
 * byte buffer that is pinned and reinterpreted as each struct in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;


using DravoNia.Modeling;
using DravoNia.Utility;
using Point = System.Drawing.Point;

using DravoNia.Utility.Interfaces;

namespace DravoNia.Imaging.Codecs.Embedded
{
	/// <summary>
	/// Records are copied as raw struct memory through pinned buffers, so field order and byte
	/// order on disk follow the explicit layouts below and the host machine.
	/// </summary>
	public static class Tracks
	{


		/// <summary>
		/// The stream holds each head in tracks and the points reached from it through Successor.
		/// contacts must not be null, because WriteSuperBlobContacts reads its Length.
		/// </summary>
		public static unsafe void Encode(Stream stream, Feature[] tracks, Feature[] contacts)
		{
			
			// Decode takes version 3 as the signal to use ReadTracksV3, which expects bounding
			// boxes and overlap bits.
			ByteUtil.Write32(stream, 3);				// write a version

			// Even with no tracks, the template count is written, because Decode reads it before
			// dispatching on version. The contact section must start exactly after it.
			if (tracks == null || tracks.Length == 0) {		//no tracks and either no or with contacts
				ByteUtil.Write32(stream, tracks == null ? 0 : tracks.Length); 	//num Tracks 
				ByteUtil.Write32(stream, 0);				//num different track templates
				WriteSuperBlobContacts(stream, contacts);
				return;
			}

			ByteUtil.Write32(stream, tracks.Length); //num Tracks
			// Entry 0 keeps its default of 0, because the first track seeds templates[0] just
			// below.
			int[] trackTemplateLUT = new int[tracks.Length]; //LUT maps track index to track template index
			List<TrackTemplate> templates = new List<TrackTemplate>();
			templates.Add(new TrackTemplate(tracks[0]));
			int lastMatch = 0;

			// Each track's template is checked first against the last matched one, then against
			// every template from newest to oldest. A new template is appended only when none
			// match. Example with templates A,A,B,A: i=1 matches 0; i=2 misses A, the scan ends at
			// -1 and B is added as 1; i=3 misses B, the scan finds A at 0. LUT=0,0,1,0 and two
			// templates are written.
			for (int i = 1; i < tracks.Length; i++)	{				// log the templates
				var curFeat = templates[lastMatch];
				if (curFeat.Match(tracks[i])) {						// the last used template is the most likely match
					trackTemplateLUT[i] = lastMatch;
				}
				else {
					int matchIdx = templates.Count - 1;
					while (matchIdx >= 0 && !templates[matchIdx].Match(tracks[i])) {
						matchIdx--;
					}
					if (matchIdx == -1) { //no match found
						templates.Add(new TrackTemplate(tracks[i]));
						trackTemplateLUT[i] = lastMatch = templates.Count-1;
					}
					else { //a previous match found, index returned
						trackTemplateLUT[i] = lastMatch = matchIdx;
					}
				}
			}

			// One buffer serves every record of the track section, so it is sized to the largest
			// struct staged through it. Each write sends only the sizeof bytes of the current
			// struct.
			byte[] buf = new byte[Math.Max(sizeof(TrackTemplate), Math.Max(sizeof(TrackHeadV3), sizeof(XYZPoint)))];
			fixed (byte* bufPtr = buf) {

				ByteUtil.Write32(stream, templates.Count); 		// num track templates
				// Each template is copied into the pinned bytes and written out before the next
				// one overwrites them.
				var ttemplate = (TrackTemplate*)bufPtr;
				for (int i = 0; i < templates.Count; i++) { 	// write templates
					*ttemplate = templates[i];
					stream.Write(buf, 0, sizeof(TrackTemplate));
				}
			}

			// Per track: head record, point count, then for each point an XYZPoint followed by a
			// FeatureBoundingBox, then the overlap bit string.
			for (int track = 0; track < tracks.Length; track++) {	// write tracks
				// The list starts at the head's Successor, so the head itself is not counted. A
				// track with only a head writes a count of 0 and no bits.
				List<Feature> linkedFeatures = new List<Feature>();
				Feature f;
				for (f = tracks[track].Successor ; f != null; f = f.Successor) {
					linkedFeatures.Add(f);
				}
				fixed (byte* bufPtr = buf) {

					// objInst, trackPtr and boundingBox all alias the start of buf. Each struct
					// must be written to the stream before the next assignment overwrites those
					// bytes.
					var objInst = (TrackHeadV3*)bufPtr;

					//write the track head
					*objInst = new TrackHeadV3(tracks[track], trackTemplateLUT[track]);
					// The head record carries this track's index into the template table written
					// above.
					stream.Write(buf, 0, sizeof(TrackHeadV3));
					
					//write num points in track
					ByteUtil.Write32(stream, linkedFeatures.Count);

					var trackPtr = (XYZPoint*)bufPtr;
					var boundingBox = (FeatureBoundingBox*)bufPtr;

					//write XYZPoints of a track
					for (int trackPointIdx = 0; trackPointIdx < linkedFeatures.Count; trackPointIdx++) {

						*trackPtr = new XYZPoint(linkedFeatures[trackPointIdx]);
						// The location is written before the box, and ReadTracksV3 reads them in
						// that order.
						stream.Write(buf, 0, sizeof(XYZPoint));

						*boundingBox = new FeatureBoundingBox(linkedFeatures[trackPointIdx]);
						stream.Write(buf, 0, sizeof(FeatureBoundingBox));
					}

					//write the overlapStates in a bitString, there might not be any, if it's a single point track
					WriteOverlapStateInBitString(stream, buf, linkedFeatures);

				}
				
			}

			// Contacts follow the tracks here and in the empty-tracks branch above, so Decode
			// finds them in the same place.
			WriteSuperBlobContacts(stream, contacts);
		}


		/// <summary>
		/// Packs one OverlapState bit per point, in chunks of at most buf.Length*8 bits. Each chunk
		/// is written as (bits+7)/8 bytes, with bit i in byte i/8, least significant bit first.
		/// Example with a 16-byte buffer and 200 points: 128 bits go out as 16 bytes, then 72 bits
		/// as 9 bytes. An empty list writes nothing.
		/// </summary>
		public static void WriteOverlapStateInBitString(Stream stream, byte[] buf, List<Feature> nonHeadTrackPts)
		{
			BitArray bitArray = new BitArray(buf.Length * 8);
			int writeNum = nonHeadTrackPts.Count;
			int trackPtIdx = 0;
			while (writeNum > 0) {
				int tmpWritenum = Math.Min(writeNum, buf.Length * 8);
				// The BitArray is resized to the chunk length so CopyTo emits only the needed
				// bits. Only the last chunk can be shorter.
				if (bitArray.Count != tmpWritenum) { bitArray = new BitArray(tmpWritenum); }
				
				for (int i = 0; i < tmpWritenum; i++, trackPtIdx++) {
					bitArray[i] = nonHeadTrackPts[trackPtIdx].OverlapState;
				}
				// CopyTo overwrites the start of buf. Bytes beyond (Count+7)/8 keep old content
				// but are not written.
				bitArray.CopyTo(buf, 0);
				stream.Write(buf, 0, (bitArray.Count + 7) / 8);
				writeNum -= tmpWritenum;
			}
		}

		/// <summary>
		/// Returns one flat array: each track's head followed by its points, in stream order, then
		/// all contacts. For a version other than 0–3, no track records are read, but the contact
		/// section is still read from the current position.
		/// </summary>
		public static unsafe Feature[] Decode(Stream source)
		{
			int version = ByteUtil.Read32(source);
			int numTrajHeads = ByteUtil.Read32(source);
			var allTrajFeatures = new List<Feature>();

			//read in the track template, for adding channel, mask, and other info
			byte[] buf = new byte[Math.Max(sizeof(TrackTemplate), Math.Max(sizeof(TrackHeadV3), sizeof(XYZPoint)))];

			// Every version shares this header: version, track count, template count, templates.
			// Templates are therefore read before the version dispatch.
			int numTrackTemplates = ByteUtil.Read32(source);
			var templateList = new List<Hashtable>();
			fixed (byte* bufPtr = buf) {
				var ttemplate = (TrackTemplate*)bufPtr;
				for (int i = 0; i < numTrackTemplates; i++) {
					ReadExactly(source, buf, sizeof(TrackTemplate));
					TrackTemplate template = *ttemplate;
					Hashtable tags = new Hashtable();
					// Decoded tags hold the raw Guids from the template record.
					tags["ChannelImg"] = template.Chan;
					tags["Mask"] = template.Mask;
					// The key is added only when the flag is set, because TrackTemplate.Match
					// tests whether PrimaryObject is present, not its value.
					if (template.Primary) {
						tags["PrimaryObject"] = true;
					}
					templateList.Add(tags);
				}
			}
			// Each Hashtable is handed to every head that names its index via TemplateAt, so heads
			// sharing a template share one table instance.
			var templates = templateList.ToArray();

			//read each track
			if (version == 0 || version == 1) {
				ReadTracksV1(source, numTrajHeads, allTrajFeatures, buf, templates);
			}
			else if (version == 2) {
				ReadTracksV2(source, numTrajHeads, allTrajFeatures, buf, templates);
			}
			else if (version == 3) {
				ReadTracksV3(source, numTrajHeads, allTrajFeatures, buf, templates);
			}
			// Version 0 streams end after the tracks and have no contact section.
			if (version >= 1) {
				allTrajFeatures.AddRange(ReadSuperBlobContacts(source).ToArray());
			}
			return allTrajFeatures.ToArray();
		}
		
		/// <summary>
		/// Reads the layout Encode writes for version 3: head record, point count, then per point
		/// an XYZPoint and a FeatureBoundingBox, then the overlap bits.
		/// </summary>
		static unsafe void ReadTracksV3(Stream source, int numTrajHeads, List<Feature> allTrajFeatures, byte[] buf,
					Hashtable[] templates)
		{
			fixed (byte* bufPtr = buf) {
				var objInst = (TrackHeadV3*)bufPtr;
				var trackPtr = (XYZPoint*)bufPtr;
				var boundingBox = (FeatureBoundingBox*)bufPtr;

				for (int trajHead = 0; trajHead < numTrajHeads; trajHead++) {		// read a single track

					// ReadExactly fills just sizeof(TrackHeadV3) bytes. The struct is copied out
					// before later reads reuse the buffer.
					ReadExactly(source, buf, sizeof(TrackHeadV3));
					TrackHeadV3 trackProps = *objInst;

					//create a track head feature
					Feature trajFeature = CreateHeadFeature(templates, trackProps, trajHead);

					int numTrackPts = ByteUtil.Read32(source); 	// num points in track

					// The head goes into the list first so CreateTrackPointsToLink can link the
					// first point to it through Last().
					var linkedFeatures = new List<Feature>();
					linkedFeatures.Add(trajFeature);

					for (int trackPtIdx = 0; trackPtIdx < numTrackPts; trackPtIdx++) {
						ReadExactly(source, buf, sizeof(XYZPoint));
						XYZPoint dotLoc = *trackPtr;
						ReadExactly(source, buf, sizeof(FeatureBoundingBox));
						FeatureBoundingBox bounds = *boundingBox;

						//create a feature trackPoint and set bounding box
						Feature dashFeature = CreateTrackPointsToLink(dotLoc, trajFeature, linkedFeatures, trackPtIdx);
						SetBoundingBox(dashFeature, bounds);

						linkedFeatures.Add(dashFeature);
					}
					// Overlap bits apply to the points after the head only; the head's state comes
					// from its own record.
					ReadOverlapStates(source, buf, linkedFeatures);
					allTrajFeatures.AddRange(linkedFeatures);
				}
			}
		}

		/// <summary>
		/// Same as ReadTracksV3 but without per-point bounding boxes and with the 57-byte-layout
		/// head.
		/// </summary>
		static unsafe void ReadTracksV2(Stream source, int numTrajHeads, List<Feature> allTrajFeatures, byte[] buf,
					Hashtable[] templates)
		{
			fixed (byte* bufPtr = buf) {
				var objInst = (TrackHeadV2*)bufPtr;
				var trackPtr = (XYZPoint*)bufPtr;

				for (int trajHead = 0; trajHead < numTrajHeads; trajHead++) {		// read a single track

					ReadExactly(source, buf, sizeof(TrackHeadV2));
					TrackHeadV2 trackProps = *objInst;

					//create a track head feature
					Feature trajFeature = CreateHeadFeature(templates, trackProps, trajHead);

					int numTrackPts = ByteUtil.Read32(source); 	// num points in track

					var linkedFeatures = new List<Feature>();
					linkedFeatures.Add(trajFeature);

					for (int trackPtIdx = 0; trackPtIdx < numTrackPts; trackPtIdx++) {
						ReadExactly(source, buf, sizeof(XYZPoint));
						XYZPoint dotLoc = *trackPtr;
						Feature dashFeature = CreateTrackPointsToLink(dotLoc, trajFeature, linkedFeatures, trackPtIdx);
						linkedFeatures.Add(dashFeature);
					}
					ReadOverlapStates(source, buf, linkedFeatures);
					allTrajFeatures.AddRange(linkedFeatures);
				}
			}
		}
		/// <summary>
		/// Reads (n+7)/8 bytes per chunk, where n counts the points after the head, and assigns bit
		/// i to linkedFeatures[i+1]. Example: head plus 10 points gives 10 bits in 2 bytes, filling
		/// indices 1–10. A head-only track reads nothing.
		/// </summary>
		static void ReadOverlapStates(Stream source, byte[] buf, List<Feature> linkedFeatures)
		{
			int numValsLeft = linkedFeatures.Count - 1;
			int trackPtIdx = 1;
			while (numValsLeft > 0) {
				int numReadThisTime = Math.Min(numValsLeft, buf.Length * 8);
				ReadExactly(source, buf, (numReadThisTime + 7) / 8);
				// Read string of overlap states for all points in the track
				BitArray overlapStates = new BitArray(buf);
				for (int i = 0; i < numReadThisTime; i++, trackPtIdx++) {
					linkedFeatures[trackPtIdx].OverlapState = overlapStates[i];
				}
				numValsLeft -= numReadThisTime;
			}
		}

		/// <summary>
		/// Versions 0 and 1 have a head record with no overlap byte and no overlap bit string.
		/// Heads are wrapped in TrackHeadV2 with OverlapState 0, and points keep their default
		/// overlap state.
		/// </summary>
		static unsafe void ReadTracksV1(Stream source, int numTrajHeads, List<Feature> allTrajFeatures, byte[] buf,
					Hashtable[] templates)
		{
			fixed (byte* bufPtr = buf) {
				var objInst = (TrackHead*)bufPtr;
				var trackPtr = (XYZPoint*)bufPtr;

				for (int trajHead = 0; trajHead < numTrajHeads; trajHead++) {		// read a single track

					ReadExactly(source, buf, sizeof(TrackHead));
					TrackHead trackProps = *objInst;

					//create a track head feature
					Feature trajFeature = CreateHeadFeature(templates, new TrackHeadV2(trackProps), trajHead);

					int numTrackPts = ByteUtil.Read32(source); 	// num points in track

					var linkedFeatures = new List<Feature>();
					linkedFeatures.Add(trajFeature);

					for (int trackPtIdx = 0; trackPtIdx < numTrackPts; trackPtIdx++) {
						ReadExactly(source, buf, sizeof(XYZPoint));
						XYZPoint dotLoc = *trackPtr;
						Feature dashFeature = CreateTrackPointsToLink(dotLoc, trajFeature, linkedFeatures, trackPtIdx);
						linkedFeatures.Add(dashFeature);
					}
					allTrajFeatures.AddRange(linkedFeatures);
				}
			}
		}

		/// <summary>
		/// Names the head "Track " plus its label, or plus its track index when the label is 0.
		/// Example: label 0 at index 4 gives "Track 4", and label 17 gives "Track 17". TemplateAt
		/// turns a bad template index into InvalidDataException.
		/// </summary>
		private static Feature CreateHeadFeature(Hashtable[] templates, TrackHeadV2 objInst, int idx)
		{
			return new Feature(
				objInst.Head.Id,
				"Track " + (objInst.Head.Label == 0 ? idx.ToString() : Convert.ToString(objInst.Head.Label)),
				objInst.Head.X,
				objInst.Head.Y,
				objInst.Head.Z,
				objInst.Head.T,
				0,0,
				objInst.Head.Label,
				TemplateAt(templates, objInst.Head.Template))
			{
				ParentLabelID = objInst.Head.ParentLabel,
				Child1LabelID = objInst.Head.Child1Label,
				Child2LabelID = objInst.Head.Child2Label,
				SampleID = objInst.Head.SampleID,
				OverlapState = objInst.OverlapState > 0,
				Type = FeatureType.Track
			};
		}

		/// <summary>
		/// Same as the TrackHeadV2 overload, and also restores the head's bounding-box center and a
		/// width/height extent with depth and span of 1.
		/// </summary>
		private static Feature CreateHeadFeature(Hashtable[] templates, TrackHeadV3 objInst, int idx)
		{
			return new Feature(
				objInst.Head.Head.Id,
				"Track " + (objInst.Head.Head.Label == 0 ? idx.ToString() : Convert.ToString(objInst.Head.Head.Label)),
				objInst.Head.Head.X,
				objInst.Head.Head.Y,
				objInst.Head.Head.Z,
				objInst.Head.Head.T,
				0,0,
				objInst.Head.Head.Label,
				TemplateAt(templates, objInst.Head.Head.Template))
			{
				ParentLabelID = objInst.Head.Head.ParentLabel,
				Child1LabelID = objInst.Head.Head.Child1Label,
				Child2LabelID = objInst.Head.Head.Child2Label,
				SampleID = objInst.Head.Head.SampleID,
				OverlapState = objInst.OverlapState > 0,
				Type = FeatureType.Track,
				TrackBoundingBoxCenter = new System.Drawing.PointF(objInst.boundingBoxCenterX, objInst.boundingBoxCenterY),
				Extent = new FourSpace(objInst.width, objInst.height, 1, 1)
			};
		}

		/// <summary>
		/// Time is derived from the head: T = head T + 1 + Idx, so with head T=5 the point at Idx 2
		/// gets T=8. The new point's Predecessor is the list's last element, whose Successor is set
		/// back to it. The caller must append each returned point before the next call, or the
		/// chain links to the wrong element.
		/// </summary>
		private static Feature CreateTrackPointsToLink(XYZPoint trackPt, Feature headFeature, List<Feature> linkedFeatures,
			int Idx)
		{
			var trackPoint = new Feature
			{
				Location = new FourCoord(trackPt.X, trackPt.Y, trackPt.Z, headFeature.T + 1 + Idx),
				Predecessor = linkedFeatures.Last(),
				Type = FeatureType.Track
			};

			trackPoint.Depth = trackPoint.Span = 1;
			trackPoint.Tags.Add("PrimaryObject", true);
			trackPoint.Tags.Add("TrackPoint", true);
			trackPoint.Predecessor.Successor = trackPoint;

			return trackPoint;
		}

		/// <summary>
		/// Only width and height come from the record; depth and span keep the feature's current
		/// values.
		/// </summary>
		private static void SetBoundingBox(Feature f, FeatureBoundingBox bounds)
		{
			f.Extent = new FourSpace(bounds.Width, bounds.Height, f.Extent.Depth, f.Extent.Span);
			f.TrackBoundingBoxCenter = new System.Drawing.PointF(bounds.X, bounds.Y);
		}

		/// <summary>
		/// Stream.Read may return fewer bytes than asked, so it loops until count bytes arrive. A
		/// read of zero or less means the stream ended, and EndOfStreamException stops decoding
		/// instead of leaving stale buffer bytes in a struct.
		/// </summary>
		private static void ReadExactly(Stream source, byte[] buf, int count)
		{
			int offset = 0;
			while (offset < count) {
				int read = source.Read(buf, offset, count - offset);
				if (read <= 0) {
					throw new EndOfStreamException();
				}
				offset += read;
			}
		}

		/// <summary>
		/// Template indices come from the stream, so they are range-checked before indexing.
		/// </summary>
		private static Hashtable TemplateAt(Hashtable[] templates, int index)
		{
			if (index < 0 || index >= templates.Length) {
				throw new InvalidDataException("Track template index out of range.");
			}
			return templates[index];
		}

		/// <summary>
		/// Writes the contact section at sub-version 2: version, template count, templates, contact
		/// count, then per contact a ContactHead, points, template index, type and, for ByBlob, two
		/// mask IDs. ReadSuperBlobContacts reads the fields in this order. An empty array writes
		/// zero templates and zero contacts.
		/// </summary>
		static unsafe void WriteSuperBlobContacts(Stream stream, Feature[] contacts)
		{
			ByteUtil.Write32(stream, 2);
			if (contacts.Length == 0) {
				ByteUtil.Write32(stream, 0);
				ByteUtil.Write32(stream, 0);
				return;
			}
			byte[] buf = new byte[Math.Max(sizeof(ContactHead), sizeof(XYZPoint))];
			int[] lut = new int[contacts.Length];
			List<ContactTemplate> templates = new List<ContactTemplate>();
			// Fills lut in parallel with contacts, giving each contact's index into templates.
			createContactTemplateLUT(contacts, lut, templates);
			fixed (byte* bufPtr = buf) {
				ByteUtil.Write32(stream,templates.Count);
				var ttemplate = (ContactTemplate*)bufPtr;
				for (int i = 0; i < templates.Count; i++) {
					*ttemplate = templates[i];
					stream.Write(buf, 0, sizeof(ContactTemplate));
				}
			}

			ByteUtil.Write32(stream, contacts.Length); // num contacts

			for (int i = 0; i < contacts.Length; i++) {
				var contact = contacts[i] as ContactFeature;
				if (contact != null) {
					fixed (byte* bufPtr = buf) {
						var headPtr = (ContactHead*)bufPtr;
						var channelPtr = (ContactChannelInfo*)bufPtr;
						var trackPtr = (XYZPoint*)bufPtr;
						*headPtr = new ContactHead(contact);
						stream.Write(buf, 0, sizeof(ContactHead));

						//write contact points
						ByteUtil.Write32(stream, contact.Points.Count);
						// Each ContactPoint writes its own position count followed by that many
						// XYZPoints, and the reader rebuilds one ContactPoint per group.
						for (int j = 0; j < contact.Points.Count; j++) {
							ContactPoint cp = contact.Points[j];
							int numPointLocs = cp.ContactPositions.Count;
							ByteUtil.Write32(stream, numPointLocs);
							for (int k = 0; k < cp.ContactPositions.Count; k++) {
								*trackPtr = new XYZPoint(cp.ContactPositions[k]);
								stream.Write(buf, 0, sizeof(XYZPoint));
							}
						}

						// The template index goes after the points and before the type, because
						// superVersion 1 readers stop after the index.
						ByteUtil.Write32(stream, lut[i]);

						//write type
						ByteUtil.Write32(stream, (int) contact.ContactType);

						//write masks of two blob channels
						if (contact.ContactType == ContactType.ByBlob) {
							*channelPtr = new ContactChannelInfo(contact);
							// The mask pair is present only for ByBlob, and the reader checks the
							// same type before reading it.
							stream.Write(buf, 0, sizeof(ContactChannelInfo));
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same last-match-then-scan-backwards deduplication as Encode. It needs at least
		/// one feature, so features[0] can seed the table, and lut[0] stays 0.
		/// </summary>
		private static void createContactTemplateLUT(Feature[] features, int[] lut, List<ContactTemplate> templates)
		{
			templates.Add(new ContactTemplate(features[0]));
			int lastMatch = 0;

			for (int i = 1; i < features.Length; i++) {
				ContactTemplate curFeat = templates[lastMatch];
				if (curFeat.Match(features[i])) {
					lut[i] = lastMatch;
				}
				else {
					int matchIdx = templates.Count - 1;
					while (matchIdx >= 0 && !templates[matchIdx].Match(features[i])) {
						matchIdx--;
					}
					if (matchIdx == -1) { //no match found
						templates.Add(new ContactTemplate(features[i]));
						lut[i] = lastMatch = templates.Count - 1;
					}
					else { //a previous match found, index returned
						lut[i] = lastMatch = matchIdx;
					}
				}
			}
		}

		/// <summary>
		/// superVersion controls which fields exist. At 0 there is no template table and no
		/// per-contact index, so tags stay null. At 1 templates and indices are present. Above 1
		/// each contact also carries a type and, for ByBlob, two mask IDs.
		/// </summary>
		static unsafe Feature[] ReadSuperBlobContacts(Stream source)
		{
			int superVersion = ByteUtil.Read32(source);
			int templateSize = superVersion > 0 ? ByteUtil.Read32(source) : 0;
			Feature[] ret = null;
			byte[] buf = new byte[Math.Max(sizeof(ContactHead), sizeof(XYZPoint))];

			//read contact templates
			var templates = new List<Hashtable>();
			fixed (byte* bufPtr = buf) {
				var headPtr = (ContactHead*)bufPtr;
				var trackPtr = (XYZPoint*)bufPtr;
				var channelPtr = (ContactChannelInfo*)bufPtr;
				var ttemplate = (ContactTemplate*)bufPtr;
				for (int i = 0; i < templateSize; i++) {
					ReadExactly(source, buf, sizeof(ContactTemplate));
					ContactTemplate template = *ttemplate;
					var hashT = new Hashtable();
					// Both keys hold the Guid, so ContactTemplate.Match on a decoded contact takes
					// the MaskID branch and its Guid cast.
					hashT["MaskID"] = template.Mask;
					hashT["Mask"] = template.Mask;
					templates.Add(hashT);
				}

				int numContacts = ByteUtil.Read32(source);
				var contactList = new List<Feature>();

				for (int c = 0; c < numContacts; c++) {
					ReadExactly(source, buf, sizeof(ContactHead));
					ContactHead objInst = *headPtr;

					var posVec = new List<ContactPoint>();
					int numPoints = ByteUtil.Read32(source);
					for (int j = 0; j < numPoints; j++) { //read contact points
						int numPointLocs = ByteUtil.Read32(source);
						var pointVec = new List<Point3F>();
						for (int k = 0; k < numPointLocs; k++) {
							ReadExactly(source, buf, sizeof(XYZPoint));
							XYZPoint loc = *trackPtr;
							Point3F point = new Point3F(loc.X, loc.Y, loc.Z);
							pointVec.Add(point);
						}
						posVec.Add(new ContactPoint(pointVec));
					}

					// An index of -1 marks a contact with no template, leaving tags null.
					int tempIndex = superVersion > 0 ? ByteUtil.Read32(source) : -1;
					Guid maskid1 = Guid.Empty;
					Guid maskid2 = Guid.Empty;
					ContactType conttype = ContactType.Undefined;

					if (superVersion > 1) {
						conttype = (ContactType)ByteUtil.Read32(source);
						if (conttype == ContactType.ByBlob) {
							ReadExactly(source, buf, sizeof(ContactChannelInfo));
							ContactChannelInfo chans = *channelPtr;
							maskid1 = chans.MaskID1;
							maskid2 = chans.MaskID2;
						}
					}

					Hashtable tags = null;
					if (tempIndex >= 0) {
						if (tempIndex >= templates.Count) {
							throw new InvalidDataException("Contact template index out of range.");
						}
						tags = templates[tempIndex];
					}

					FourSpace extent = new FourSpace(objInst.width,objInst.height,objInst.depth,objInst.span);
					FourCoord location = new FourCoord(objInst.location.X,objInst.location.Y,objInst.location.Z,objInst.T);
					ContactFeature newContact = new ContactFeature(null,objInst.FirstTrajectoryLabel,
						objInst.SecondTrajectoryLabel,objInst.FirstTrackID,objInst.SecondTrackID,extent,location,posVec,tags)
					{
						ID = objInst.ID,
						Label = objInst.Label,
						MaskID1 = maskid1,
						MaskID2 = maskid2,
						ContactType = conttype,
						Name = "Contact " + objInst.NameInt,
					};
					// Adding only when missing keeps a tag table that already carries
					// PrimaryObject from receiving the key twice.
					if (!newContact.Tags.Contains("PrimaryObject")) {
						newContact.Tags.Add("PrimaryObject", true);
					}
					contactList.Add(newContact);
				}
				ret = contactList.ToArray();
			}
			return ret;
		}

		/// <summary>
		/// Match compares channel and mask IDs, using Guid.Empty when a tag is missing or not an
		/// IModel, and whether PrimaryObject is present. Two tracks share a template only if all
		/// three agree.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 31)]
		unsafe struct TrackTemplate
		{
			[FieldOffset(0)]
			public Guid Chan;

			[FieldOffset(16)]
			public Guid Mask;

			[FieldOffset(32)]
			public bool Primary;

			public TrackTemplate(Feature trajHead)
			{
				IModel chan = trajHead.Tags["ChannelImg"] as IModel;
				Chan = chan != null ? chan.ID : Guid.Empty;

				IModel mask = trajHead.Tags["Mask"] as IModel;
				Mask = mask != null ? mask.ID : Guid.Empty;

				Primary = trajHead.Tags.Contains("PrimaryObject");
			}

			public bool Match(Feature other)
			{
				IModel chan = other.Tags["ChannelImg"] as IModel;
				if (Chan != (chan != null ? chan.ID : Guid.Empty)) {
					return false;
				}
				IModel mask = other.Tags["Mask"] as IModel;
				if (Mask != (mask != null ? mask.ID : Guid.Empty)) {
					return false;
				}
				if (Primary != other.Tags.Contains("PrimaryObject")) {
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Three floats, with double coordinates narrowed to float on write.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 12)]
		struct XYZPoint
		{
			[FieldOffset(0)]
			public float X;
			[FieldOffset(4)]
			public float Y;
			[FieldOffset(8)]
			public float Z;
			public XYZPoint(Feature f)
			{
				IFourCoord loc = f.Location;
				X = (float)loc.X;
				Y = (float)loc.Y;
				Z = (float)loc.Z;
			}

			public XYZPoint(ContactPoint c)
			{
				Point3F pt = c.Location;
				X = (float)pt.X;
				Y = (float)pt.Y;
				Z = (float)pt.Z;
			}

			public XYZPoint(Point3F loc)
			{
				X = (float)loc.X;
				Y = (float)loc.Y;
				Z = (float)loc.Z;
			}
		}

		/// <summary>
		/// Center X/Y, then width and height, as written per point in version 3.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 16)]
		struct FeatureBoundingBox
		{
			[FieldOffset(0)]
			public float X;
			[FieldOffset(4)]
			public float Y;
			[FieldOffset(8)]
			public float Width;
			[FieldOffset(12)]
			public float Height;

			public FeatureBoundingBox(Feature f)
			{
				X = (float)f.TrackBoundingBoxCenter.X;
				Y = (float)f.TrackBoundingBoxCenter.Y;
				Width = (float)f.Extent.Width;
				Height = (float)f.Extent.Height;
			}
		}

		/// <summary>
		/// Embeds the TrackHeadV2 layout at offset 0, so its own OverlapState at offset 56 is the
		/// same byte as Head.OverlapState. The bounding-box fields follow at 57 onward.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 73)]
		unsafe struct TrackHeadV3
		{
			[FieldOffset(0)]
			public TrackHeadV2 Head;
			[FieldOffset(56)]
			public byte OverlapState;
			[FieldOffset(57)]
			public float width;
			[FieldOffset(61)]
			public float height;
			[FieldOffset(65)]
			public float boundingBoxCenterX;
			[FieldOffset(69)]
			public float boundingBoxCenterY;

			public TrackHeadV3(Feature feature, int template)
			{
				Head = new TrackHeadV2(feature,template);
				OverlapState = feature.OverlapState ? (byte)1 : (byte)0;
				width = (float)feature.Extent.Width;
				height = (float)feature.Extent.Height;
				boundingBoxCenterX = feature.TrackBoundingBoxCenter.X;
				boundingBoxCenterY = feature.TrackBoundingBoxCenter.Y;
			}
			/// <summary>
			/// Fills the version-3-only fields with zeros around an existing TrackHeadV2.
			/// </summary>
			public TrackHeadV3(TrackHeadV2 objInst)
			{
				Head = objInst;
				OverlapState = 0;
				boundingBoxCenterX = 0;
				boundingBoxCenterY = 0;
				width = 0;
				height = 0;
			}
		}
		/// <summary>
		/// The TrackHead layout plus one overlap byte at offset 56.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 57)]
		unsafe struct TrackHeadV2
		{
			[FieldOffset(0)]
			public TrackHead Head;
			[FieldOffset(56)]
			public byte OverlapState;


			public TrackHeadV2(Feature feature, int template)
			{
				Head = new TrackHead(feature,template);
				OverlapState = feature.OverlapState ? (byte)1 : (byte)0;
			}
			public TrackHeadV2(TrackHead objInst)
			{
				Head = objInst;
				OverlapState = 0;
			}
		}

		/// <summary>
		/// Head record of versions 0 and 1: identity, lineage labels, sample, position and time as
		/// floats, and the template index.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 56)]
		unsafe struct TrackHead
		{
			[FieldOffset(0)]
			public Guid Id;

			[FieldOffset(16)]
			public int Label;

			[FieldOffset(20)]
			public int ParentLabel;

			[FieldOffset(24)]
			public int Child1Label;

			[FieldOffset(28)]
			public int Child2Label;

			[FieldOffset(32)]
			public int SampleID;

			[FieldOffset(36)]
			public float X;

			[FieldOffset(40)]
			public float Y;

			[FieldOffset(44)]
			public float Z;

			[FieldOffset(48)]
			public float T;

			[FieldOffset(52)]
			public int Template;

			public TrackHead(Feature f, int template)
			{
				Id = f.ID;
				Label = f.Label;
				ParentLabel = f.ParentLabelID;
				Child1Label = f.Child1LabelID;
				Child2Label = f.Child2LabelID;
				SampleID = f.SampleID;
				IFourCoord md = f.Location;
				IFourSpace sz = f.Extent;
				X = (float)md.X;
				Y = (float)md.Y;
				Z = (float)md.Z;
				T = (float)md.T;
				Template = template;
			}

			/// <summary>
			/// Scales X by sx and Y by sy; Z and T are stored unscaled.
			/// </summary>
			public TrackHead(Feature f, double sx, double sy, int template)
			{
				Id = f.ID;
				Label = f.Label;
				ParentLabel = f.ParentLabelID;
				Child1Label = f.Child1LabelID;
				Child2Label = f.Child2LabelID;
				SampleID = f.SampleID;
				IFourCoord md = f.Location;
				IFourSpace sz = f.Extent;
				X = (float)(md.X * sx);
				Y = (float)(md.Y * sy);
				Z = (float)md.Z;
				T = (float)md.T;
				Template = template;
			}
		}


		/// <summary>
		/// The mask comes from a Guid under MaskID, else from the ID of an IModel under Mask, else
		/// Guid.Empty.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 16)]
		unsafe struct ContactTemplate
		{
			[FieldOffset(16)]
			public Guid Mask;

			public ContactTemplate(Feature contact)
			{
				Mask = Guid.Empty;
				if (contact != null) {
					if (contact.Tags.Contains("MaskID")) {
						Mask = (Guid) contact.Tags["MaskID"];
					}
					else if (contact.Tags.Contains("Mask")) {
						Mask = (contact.Tags["Mask"] as IModel).ID;
					}
				}
			}

			/// <summary>
			/// MaskID takes priority over Mask. A contact with neither tag matches only a template
			/// whose mask is Guid.Empty.
			/// </summary>
			public bool Match(Feature other)
			{
				if (other.Tags.Contains("MaskID")) {
					return ((Guid) other.Tags["MaskID"]) == Mask;
				}
				if (other.Tags.Contains("Mask")) {
					return (other.Tags["Mask"] as IModel).ID == Mask;
				}
				return Mask == Guid.Empty;
			}
		}

		/// <summary>
		/// The two mask IDs of a ByBlob contact, written right after its type.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 32)]
		struct ContactChannelInfo
		{
			[FieldOffset(0)]
			public Guid MaskID1;

			[FieldOffset(16)]
			public Guid MaskID2;

			public ContactChannelInfo(ContactFeature contact)
			{
				MaskID1 = contact.MaskID1;
				MaskID2 = contact.MaskID2;
			}
		}
		/// <summary>
		/// Per-contact record: identity, the labels and IDs of both tracks, time, a four-part
		/// extent, location and a name number. Decode rebuilds the name as "Contact " plus that
		/// number.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 68)]
		unsafe struct ContactHead
		{
			[FieldOffset(0)]
			public Guid ID;

			[FieldOffset(16)]
			public int Label;

			[FieldOffset(20)]
			public int FirstTrajectoryLabel;

			[FieldOffset(24)]
			public int SecondTrajectoryLabel;

			[FieldOffset(28)]
			public int FirstTrackID;

			[FieldOffset(32)]
			public int SecondTrackID;

			[FieldOffset(36)]
			public int T;

			[FieldOffset(40)]
			public float width;

			[FieldOffset(44)]
			public float height;

			[FieldOffset(48)]
			public float depth;

			[FieldOffset(52)]
			public float span;

			[FieldOffset(56)]
			public XYZPoint location;
			[FieldOffset(68)]
			public int NameInt;


			public ContactHead(ContactFeature c)
			{
				ID = c.ID;
				Label = c.Label;
				FirstTrajectoryLabel = c.TrajectoryLabel1;
				SecondTrajectoryLabel = c.TrajectoryLabel2;
				FirstTrackID = c.TrackID1;
				SecondTrackID = c.TrackID2;
				T = c.T;
				width = (float)c.Extent.Width;
				height = (float)c.Extent.Height;
				depth = (float)c.Extent.Depth;
				span = (float)c.Extent.Span;
				location = new XYZPoint((Feature)c);
				NameInt = c.GetNameInt();
			}
		}
	}
}
