/*
 * Writes the 3D tracking results of one field of view to an Excel workbook with three sheets:
 * per-frame track rows, per-frame contact rows and one summary row per contact. Trajectories and
 * contact features come from the field, and their measured series come from DataManager.Instance,
 * looked up by series name. Column titles for position, volume, velocity and angle take the names
 * of the series measured on the first sorted track, and the same names are used for the later
 * lookups. Frame indices and pixel coordinates are scaled by the field's BaseRes, and the workbook
 * is saved to the given path only after all three sheets are filled.
 */
namespace ValbeVio.MainGUI.Views.Imaging
{
    public sealed partial class ExpDataViewer : System.Windows.Forms.UserControl, 
        DravoNia.Imaging.IFrameSynced,
        ValbeVio.MainGUI.Interfaces.GalleryViewer.IGVControl, 
        ValbeVio.MainGUI.Utility.IGVDataLinkBroadcaster, 
        ValbeVio.MainGUI.Utility.IDataLinkBroadcaster, 
        ValbeVio.MainGUI.Utility.IGVDataLinkListener, 
        ValbeVio.MainGUI.Utility.IDataLinkListener
    {
        /// <summary>
        /// Builds and saves the workbook at path, and returns without creating any file when the
        /// field has no trajectories. The ExcelEngine is disposed on every exit path.
        /// </summary>
        public static void Export3DTrackingXls(DravoNia.Imaging.Field fov, string path)
        {
            var trk = fov.GetTrajectories();
            if (trk.Count == 0) return;

            var tracks = new DravoNia.Imaging.Feature[trk.Count];
            trk.CopyTo(tracks, 0);
            // Sorting fixes the row order of the Tracks sheet, and the first sorted track is the
            // one whose series names label the columns.
            System.Array.Sort(tracks, DravoNia.Modeling.ModelComparer.Default);

            // BaseRes holds the scale factors that turn frames and pixel positions into physical
            // units, for example Location.X = 12 with XRes = 0.5 gives 6.
            var fourRes = fov.BaseRes;
            string timeUnit = "";
            // When the time unit is undefined, the suffix stays empty and the time headers read
            // just "Time", "Start Time" and "Period".
            if (fov.BaseRes.TUnit != DravoNia.Imaging.TimeUnit.Undefined)
            {
                timeUnit = " (" + DravoNia.Imaging.FourRes.Abbreviate(fov.BaseRes.TUnit) + ")";
            }

            var xlsEngine = new Syncfusion.XlsIO.ExcelEngine();
            try
            {
                var excelApp = xlsEngine.Excel;
                excelApp.UseNativeStorage = false;

                Syncfusion.XlsIO.IWorkbook workbook = xlsEngine.Excel.Workbooks.Add();
                // Later code indexes sheets 0, 1 and 2, so new sheets are created until the
                // workbook holds at least three.
                if (workbook.Worksheets.Count < 3)
                {
                    for (int si = workbook.Worksheets.Count; si < 3; si++)
                    {
                        workbook.Worksheets.Create();
                    }
                }

                //
                // Tracks.
                //

                var expSeries = DravoNia.Imaging.DataManager.Instance.GetSeriesMeasures(tracks[0], false);
                string xName = "X";
                string yName = "Y";
                string zName = "Z";
                string volName = "Volume";
                string velName = "Velocity";
                string angName = "Direction Change Angle";
                string ch1Name = "Channel 1";
                string ch2Name = "Channel 2";
                // Each default name is replaced by the first measured series whose name starts
                // with the matching prefix. A later match with the same prefix replaces it again,
                // so the last match wins. The channel names are never replaced.
                for (int si = 0;  si < expSeries.Length; si++)
                {
                    if (expSeries[si].StartsWith("X"))
                        xName = expSeries[si];
                    else if (expSeries[si].StartsWith("Y"))
                        yName = expSeries[si];
                    else if (expSeries[si].StartsWith("Z"))
                        zName = expSeries[si];
                    else if (expSeries[si].StartsWith("Volume"))
                        volName = expSeries[si];
                    else if (expSeries[si].StartsWith("Velocity"))
                        velName = expSeries[si];
                    else if (expSeries[si].StartsWith("Direction"))
                        angName = expSeries[si];
                }

                var wsTracks = workbook.Worksheets[0];
                wsTracks.Name = "Tracks";
                wsTracks.Range[1, 1].Text = "Cell ID";
                wsTracks.Range[1, 2].Text = "Channel";
                wsTracks.Range[1, 3].Text = "Frame";
                wsTracks.Range[1, 4].Text = "Time" + timeUnit;
                wsTracks.Range[1, 5].Text = xName;
                wsTracks.Range[1, 6].Text = yName;
                wsTracks.Range[1, 7].Text = zName;
                wsTracks.Range[1, 8].Text = volName;
                wsTracks.Range[1, 9].Text = velName;
                wsTracks.Range[1, 10].Text = angName;
                // Headers for ten contact groups of eight columns each follow the ten fixed
                // columns, where kk = k * 8 + 10: k = 0 covers columns 11 to 18 and k = 9 covers
                // columns 83 to 90.
                for (int k = 0; k < 10; k++)
                {
                    int kk = k * 8 + 10;
                    wsTracks.Range[1, kk + 1].Text = "CID";
                    wsTracks.Range[1, kk + 2].Text = xName;
                    wsTracks.Range[1, kk + 3].Text = yName;
                    wsTracks.Range[1, kk + 4].Text = zName;
                    wsTracks.Range[1, kk + 5].Text = "Cell ID";
                    wsTracks.Range[1, kk + 6].Text = volName;
                    wsTracks.Range[1, kk + 7].Text = velName;
                    wsTracks.Range[1, kk + 8].Text = angName;
                }

                // Make sure contact association is computed.
                SetContactAssociations(fov, tracks);

                // The same roi variable, starting from its default value, is passed by reference
                // to every GetSeries call.
                DravoNia.Imaging.ZTRange roi = default(DravoNia.Imaging.ZTRange);
                // Rows are shared across all tracks, so each track's frames are written directly
                // below the previous track's.
                int row = 2;
                for (int tc = 0; tc < tracks.Length; tc++)
                {
                    if (tracks[tc] == null) continue;

                    double[] vols = DravoNia.Imaging.DataManager.Instance.GetSeries(volName, tracks[tc], ref roi);
                    double[] vels = DravoNia.Imaging.DataManager.Instance.GetSeries(velName, tracks[tc], ref roi);
                    double[] angs = DravoNia.Imaging.DataManager.Instance.GetSeries(angName, tracks[tc], ref roi);

                    // A track is skipped without any rows unless all three series exist and have
                    // equal length, because one index reads all three arrays together.
                    if (vols == null || vels == null || angs == null || vols.Length != vels.Length || vols.Length != angs.Length) continue;

                    var contactTracks = new System.Collections.Generic.List<DravoNia.Imaging.ContactFeature>();
                    // Only associations that resolve to a ContactFeature in this field are kept.
                    // Other labels are silently ignored.
                    if (tracks[tc].ContactPointAssociations.Count > 0)
                    {
                        foreach (int ctrkID in tracks[tc].ContactPointAssociations)
                        {
                            var trk1 = DravoNia.Imaging.DataManager.Instance.GetTrackByLabel(fov.ID, ctrkID);
                            if (trk1 != null && trk1 is DravoNia.Imaging.ContactFeature)
                            {
                                contactTracks.Add(trk1 as DravoNia.Imaging.ContactFeature);
                            }
                        }
                    }

                    int idx = 0;
                    // Walks the track from its first feature through the Successor links. idx
                    // counts the steps, so the n-th node in the chain is paired with the n-th
                    // value of each series.
                    for (var t = tracks[tc] as DravoNia.Imaging.Feature;
                        t != null; t = t.Successor)
                    {
                        wsTracks.Range[row, 1].Text = tracks[tc].Name;
                        // The channel is read from the whole track, so every row of one track
                        // repeats the same value.
                        double chId = DravoNia.Imaging.DataManager.Instance.GetValue(
                            "Channel", tracks[tc]);
                        wsTracks.Range[row, 2].Value2 = chId;
                        wsTracks.Range[row, 3].Value2 = t.T;
                        // Time is the frame index times the time resolution, for example T = 4 and
                        // TRes = 2.5 give 10.
                        wsTracks.Range[row, 4].Value2 = t.T * fourRes.TRes;
                        wsTracks.Range[row, 5].Value2 = t.Location.X * fourRes.XRes;
                        wsTracks.Range[row, 6].Value2 = t.Location.Y * fourRes.YRes;
                        wsTracks.Range[row, 7].Value2 = t.Location.Z * fourRes.ZRes;
                        wsTracks.Range[row, 8].Value2 = vols[idx];
                        wsTracks.Range[row, 9].Value2 = vels[idx];
                        wsTracks.Range[row, 10].Value2 = angs[idx];

                        // For each frame, contacts are packed into the groups from left to right
                        // in list order. Only contacts that have a point at this frame take a
                        // group, so the same contact can land in different groups on different
                        // rows.
                        if (contactTracks.Count > 0)
                        {
                            int cc = 0;
                            double cVel = 0;
                            double cAng = 0;
                            double cVol = 0;
                            foreach (var ctrk in contactTracks)
                            {
                                var p = ctrk.GetContactPointAt(t.T);
                                int contactTrackSampleID = DravoNia.Imaging.DataManager.Instance.GetSampleID(ctrk);
                                // A contact links two tracks, and the cell ID column names the end
                                // that is not the current track.
                                int otherTrkID = (ctrk.TrackID1 == tracks[tc].Label) ? ctrk.TrackID2 : ctrk.TrackID1;
                                // A contact with no point at this frame writes nothing and does
                                // not advance cc, so the next present contact uses the same group.
                                if (p != null)
                                {
                                    int kk = cc * 8 + 10;
                                    wsTracks.Range[row, kk + 1].Text = ctrk.Name;
                                    wsTracks.Range[row, kk + 2].Value2 = p.Location.X * fourRes.XRes;
                                    wsTracks.Range[row, kk + 3].Value2 = p.Location.Y * fourRes.YRes;
                                    wsTracks.Range[row, kk + 4].Value2 = p.Location.Z * fourRes.ZRes;
                                    wsTracks.Range[row, kk + 5].Text = "Track " + otherTrkID;
                                    // Velocity, angle and volume of the contact are read at the
                                    // current frame through the contact's sample ID and written to
                                    // its group's columns 7, 8 and 6.
                                    cVel = DravoNia.Imaging.DataManager.Instance.GetValueAt(velName, contactTrackSampleID, 0, t.T);
                                    wsTracks.Range[row, kk + 7].Value2 = cVel;
                                    cAng = DravoNia.Imaging.DataManager.Instance.GetValueAt(angName, contactTrackSampleID, 0, t.T);
                                    wsTracks.Range[row, kk + 8].Value2 = cAng;
                                    cVol = DravoNia.Imaging.DataManager.Instance.GetValueAt(volName, contactTrackSampleID, 0, t.T);
                                    wsTracks.Range[row, kk + 6].Value2 = cVol;
                                    cc++;
                                }
                            }
                        }
                        row++;
                        idx++;
                    }
                }

                var wsConn = workbook.Worksheets[1];
                wsConn.Name = "Contact_connection_tracks";
                wsConn.Range[1, 1].Text = "CID";
                wsConn.Range[1, 2].Text = "Frame";
                wsConn.Range[1, 3].Text = "Time" + timeUnit;
                wsConn.Range[1, 4].Text = xName;
                wsConn.Range[1, 5].Text = yName;
                wsConn.Range[1, 6].Text = zName;
                wsConn.Range[1, 7].Text = ch1Name;
                wsConn.Range[1, 8].Text = ch2Name;
                wsConn.Range[1, 9].Text = "Cell ID 1";
                wsConn.Range[1, 10].Text = "Cell ID 2";
                wsConn.Range[1, 11].Text = volName;
                wsConn.Range[1, 12].Text = velName;
                wsConn.Range[1, 13].Text = angName;

                // trk now holds the field's contact objects. Its count also decides below whether
                // the pair sheet gets any data rows.
                trk = fov.GetObjectsByType(DravoNia.Imaging.FeatureType.Contact);
                DravoNia.Imaging.ContactFeature[] contacts = null;
                if (trk.Count > 0)
                {
                    contacts = new DravoNia.Imaging.ContactFeature[trk.Count];
                    trk.CopyTo(contacts, 0);
                    System.Array.Sort(contacts, DravoNia.Modeling.ModelComparer.Default);

                    // Starts again at row 2 because this is a new sheet with its own header row.
                    row = 2;
                    for (int k = 0; k < contacts.Length; k++)
                    {
                        if (contacts[k] == null) continue;

                        DravoNia.Imaging.ContactPoint cp = null;
                        // Frames run from FirstT to LastT inclusive, and a frame without a contact
                        // point produces no row.
                        for (int t = contacts[k].FirstT; t <= contacts[k].LastT; t++)
                        {
                            cp = contacts[k].GetContactPointAt(t);
                            if (cp == null) continue;
                            int contactSampleID = DravoNia.Imaging.DataManager.Instance.GetSampleID(contacts[k]);

                            wsConn.Range[row, 1].Text = contacts[k].Name;
                            wsConn.Range[row, 2].Value2 = t;
                            wsConn.Range[row, 3].Value2 = t * fourRes.TRes;
                            wsConn.Range[row, 4].Value2 = cp.Location.X * fourRes.XRes;
                            wsConn.Range[row, 5].Value2 = cp.Location.Y * fourRes.YRes;
                            wsConn.Range[row, 6].Value2 = cp.Location.Z * fourRes.ZRes;

                            double ch1Vol = DravoNia.Imaging.DataManager.Instance.GetValueAt(ch1Name, contactSampleID, 
                                0, t);
                            wsConn.Range[row, 7].Value2 = ch1Vol;

                            double ch2Vol = DravoNia.Imaging.DataManager.Instance.GetValueAt(ch2Name, contactSampleID,
                                0, t);
                            // Only the channel 2 value is checked for NaN and written as the text
                            // "n/a", so that cell holds text instead of a number.
                            if (double.IsNaN(ch2Vol))
                            {
                                wsConn.Range[row, 8].Text = "n/a";
                            }
                            else
                            {
                                wsConn.Range[row, 8].Value2 = ch2Vol;
                            }

                            wsConn.Range[row, 9].Text = "Track " + contacts[k].TrackID1;
                            wsConn.Range[row, 10].Text = "Track " + contacts[k].TrackID2;

                            double vel = DravoNia.Imaging.DataManager.Instance.GetValueAt(velName, contactSampleID,
                                0, t);
                            wsConn.Range[row, 12].Value2 = vel;

                            double ang = DravoNia.Imaging.DataManager.Instance.GetValueAt(angName, contactSampleID,
                                0, t);
                            wsConn.Range[row, 13].Value2 = ang;

                            double vol = DravoNia.Imaging.DataManager.Instance.GetValueAt(volName, contactSampleID,
                                0, t);
                            wsConn.Range[row, 11].Value2 = vol;

                            row++;
                        }
                    }
                }

                var wsPair = workbook.Worksheets[2];
                wsPair.Name = "Contacts_connections";
                wsPair.Range[1, 1].Text = "CID";
                wsPair.Range[1, 2].Text = "Channel 1";
                wsPair.Range[1, 3].Text = "Channel 2";
                wsPair.Range[1, 4].Text = "Cell ID 1";
                wsPair.Range[1, 5].Text = "Cell ID 2";
                wsPair.Range[1, 6].Text = "Start Frame";
                wsPair.Range[1, 7].Text = "Start Time" + timeUnit;
                wsPair.Range[1, 8].Text = "Period" + timeUnit;
                // contacts was filled above whenever this count is above zero, so it is not null
                // inside this block.
                if (trk.Count > 0)
                {
                    row = 2;
                    for (int k = 0; k < contacts.Length; k++)
                    {
                        if (contacts[k] == null) continue;

                        wsPair.Range[row, 1].Text = contacts[k].Name;
                        
                        // These values come from the contact as a whole rather than from a single
                        // frame, giving one row per contact.
                        double v = DravoNia.Imaging.DataManager.Instance.GetValue(ch1Name,
                                contacts[k] as DravoNia.Modeling.IModel);
                        wsPair.Range[row, 2].Value2 = v;
                        
                        v = DravoNia.Imaging.DataManager.Instance.GetValue(ch2Name,
                            contacts[k] as DravoNia.Modeling.IModel);
                        if (double.IsNaN(v))
                        {
                            wsPair.Range[row, 3].Text = "n/a";
                        }
                        else
                        {
                            wsPair.Range[row, 3].Value2 = v;
                        }
                        wsPair.Range[row, 4].Value2 = "Track " + contacts[k].TrackID1;
                        wsPair.Range[row, 5].Value2 = "Track " + contacts[k].TrackID2;
                        wsPair.Range[row, 6].Value2 = contacts[k].FirstT;
                        wsPair.Range[row, 7].Value2 = contacts[k].FirstT * fourRes.TRes;
                        // The period counts both end frames, for example FirstT = 5, LastT = 9 and
                        // TRes = 2 give 5 frames and a period of 10.
                        wsPair.Range[row, 8].Value2 = 
                            (contacts[k].LastT - contacts[k].FirstT + 1) * fourRes.TRes;
                        row++;
                    }
                }

                // The file is written only if every step above completed. An exception skips the
                // save and is passed on to the caller.
                workbook.SaveAs(path);
            }
            catch (System.Exception)
            {
                // throw; with no operand keeps the original stack trace.
                throw;
            }
            finally
            {
                // Any exception from Dispose is swallowed. Otherwise an exception raised in the
                // finally block would replace the one already being passed to the caller, or turn
                // a successful save into a failure.
                try
                {
                    xlsEngine.Dispose();
                }
                catch { }
            }
        }
    }
}
