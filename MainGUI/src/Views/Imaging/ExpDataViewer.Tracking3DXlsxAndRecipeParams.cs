/*
 * Writes 3D tracking results and recipe parameters of fields into spreadsheet workbooks, and
 * exposes part of the viewer control's state as properties. Export3DTrackingXLSX sorts a field's
 * trajectories and links each one to its contacts through SetContactAssociations. It then fills
 * three worksheets: one row per track point with that frame's contacts alongside, one row per
 * contact per frame, and one summary row per contact. The two recipe exporters read each field's
 * recipe-execution history record, parse its nested JSON details, and stack name and parameter
 * rows onto a shared "<Parameters>" sheet, reusing sheets counted by reuse before adding new ones.
 * The properties keep the active tab, grid, group, measure, format and scale factors in step with
 * the tab control and the grids, and a scale change resets cached column statistics and refreshes
 * volatile entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using GalaSoft.MvvmLight.Messaging;

using DravoNia.Utility;

using DravoNia.Modeling;

using DravoNia.Imaging;
using DravoNia.Imaging.History;

using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.XlsIO;

using OfficeOpenXml;
using OfficeOpenXml.Style;

using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Control to display various measurements taken on the experimental data.
    /// </summary>
    public sealed partial class ExpDataViewer : UserControl, IFrameSynced, IGVControl, IGVDataLinkBroadcaster, IDataLinkBroadcaster, IGVDataLinkListener, IDataLinkListener
    {
    #region Helper subroutine.

    public static void Export3DTrackingXLSX(Field fov, string path)
    {
        // A field with no trajectories returns before the file at path is opened, so nothing is
        // created or changed on disk.
        ISet<Feature> trajs = fov.GetTrajectories();
        if (trajs.Count == 0)
        {
            return;
        }

        Feature[] trajArr = new Feature[trajs.Count];
        trajs.CopyTo(trajArr, 0);
        // Sorting with ModelComparer.Default fixes the order in which trajectories, and so their
        // blocks of rows, appear on the Tracks sheet.
        Array.Sort(trajArr, ModelComparer.Default);

        FourRes res = fov.BaseRes;
        // The suffix is appended to every time header on all three sheets and stays empty when the
        // field has no time unit.
        string timeUnit = "";
        if (fov.BaseRes.TUnit != TimeUnit.None)
        {
            timeUnit = " (" + FourRes.Abbreviate(fov.BaseRes.TUnit) + ")";
        }

        System.IO.FileInfo wbFile = new System.IO.FileInfo(path);
        using (ExcelPackage wbPkg = new ExcelPackage(wbFile))
        {
            try
            {
                ExcelWorkbook wb = wbPkg.Workbook;

                // Worksheets are addressed as 1, 2 and 3 below, so the workbook is padded with
                // placeholder sheets until it has at least three; any existing sheets at those
                // positions are renamed and overwritten.
                if (wb.Worksheets.Count < 3)
                {
                    for (int i = wb.Worksheets.Count; i < 3; i++)
                    {
                        wb.Worksheets.Add(String.Format("Temp {0}", i));
                    }
                }

                // Measure names are read from the first sorted trajectory only, and they are then
                // used as headers and as series keys for every trajectory and contact.
                string[] measures = DataManager.Instance.GetSeriesMeasures(trajArr[0]);

                // These defaults stay as headers and series keys unless a measure name starts with
                // the same word; chStr and ch2Str are never replaced.
                string xStr ="X", yStr = "Y", zStr = "Z",
                    volStr = "Volume",
                    velStr = "Velocity",
                    ang1Str = "Direction Change Angle",
                chStr = "Channel 1", ch2Str = "Channel 2";

                // No match breaks the loop, so when several measures share a prefix the last one
                // in the array wins; for example, "X" followed by "X (um)" leaves xStr as "X
                // (um)".
                for (int i = 0; i < measures.Length; i++)
                {
                    if (measures[i].StartsWith("X")) { xStr = measures[i]; }
                    else if (measures[i].StartsWith("Y")) { yStr = measures[i]; }
                    else if (measures[i].StartsWith("Z")) { zStr = measures[i]; }
                    else if (measures[i].StartsWith("Volume")) { volStr = measures[i]; }
                    else if (measures[i].StartsWith("Velocity")) { velStr = measures[i]; }
                    else if (measures[i].StartsWith("Direction")) { ang1Str = measures[i]; }
                }

                ExcelWorksheet sheet_1 = wb.Worksheets[1];
                sheet_1.Name = "Tracks";

                // Columns 1 to 10 hold the per-point values of the track itself.
                sheet_1.SetValue(1, 1, "Cell ID");
                sheet_1.SetValue(1, 2, "Channel");
                sheet_1.SetValue(1, 3, "Frame");
                sheet_1.SetValue(1, 4, "Time" + timeUnit);
                sheet_1.SetValue(1, 5, xStr);
                sheet_1.SetValue(1, 6, yStr);
                sheet_1.SetValue(1, 7, zStr);
                sheet_1.SetValue(1, 8, volStr);
                sheet_1.SetValue(1, 9, velStr);
                sheet_1.SetValue(1, 10, ang1Str);

                // Ten blocks of eight contact columns follow, block i spanning columns 8i+11 to
                // 8i+18, so block 0 covers 11 to 18 and block 9 covers 83 to 90.
                for (int i = 0; i < 10; i++)
                {
                    int col = i * 8 + 10;
                    sheet_1.SetValue(1, col + 1, "CID");
                    sheet_1.SetValue(1, col + 2, xStr);
                    sheet_1.SetValue(1, col + 3, yStr);
                    sheet_1.SetValue(1, col + 4, zStr);
                    sheet_1.SetValue(1, col + 5, "Cell ID");
                    sheet_1.SetValue(1, col + 6, volStr);
                    sheet_1.SetValue(1, col + 7, velStr);
                    sheet_1.SetValue(1, col + 8, ang1Str);
                }

                // This call must come before the row loop, which reads ContactPointAssociations to
                // find each trajectory's contacts.
                SetContactAssociations(fov, trajArr);

                int row = 2;
                for (int i = 0; i < trajArr.Length; i++)
                {
                    if (trajArr[i] != null)
                    {
                        // zt is passed by reference to all three GetSeries calls, so any change
                        // one call makes to it is what the next call receives.
                        ZTRange zt = ZTRange.FirstIndex;
                        double[] volume = DataManager.Instance.GetSeries(volStr, trajArr[i], ref zt);
                        double[] vel = DataManager.Instance.GetSeries(velStr, trajArr[i], ref zt);
                        double[] ang = DataManager.Instance.GetSeries(ang1Str, trajArr[i], ref zt);
                        // A trajectory is skipped entirely when any of its three series is missing
                        // or the series lengths differ, because index k reads all three in step.
                        if (volume == null || vel == null || ang == null || volume.Length != vel.Length || volume.Length != ang.Length)
                            continue;
                        List<ContactFeature> contacts = new List<ContactFeature>();
                        if (trajArr[i].ContactPointAssociations.Count > 0)
                        {
                            // Each stored label is looked up again in the field; labels that
                            // resolve to nothing, or to a model that is not a ContactFeature, are
                            // dropped.
                            foreach (int label in trajArr[i].ContactPointAssociations)
                            {
                                IModel contact = DataManager.Instance.GetTrackByLabel(fov.ID, label);
                                if (contact != null && contact is ContactFeature)
                                {
                                    contacts.Add(contact as ContactFeature);

                                }
                            }
                        }
                        // The walk starts at the trajectory's head and follows Successor links,
                        // writing one row per point while k advances through the series in step.
                        Feature track = trajArr[i];
                        int k = 0;
                        int label_track = track.Label;
                        while (track != null)
                        {
                            // Name and Channel are read from the trajectory, not the current
                            // point, so they repeat on every row of the chain, while frame and
                            // location change per point.
                            sheet_1.SetValue(row, 1, trajArr[i].Name);
                            double value = DataManager.Instance.GetValue("Channel", trajArr[i]);
                            sheet_1.SetValue(row, 2, value);
                            sheet_1.SetValue(row, 3, track.T);
                            // Time is the frame index times the time resolution; for example, T =
                            // 4 with TRes = 0.5 gives 2. Coordinates are scaled the same way by
                            // each axis resolution.
                            sheet_1.SetValue(row, 4, track.T * res.TRes);
                            sheet_1.SetValue(row, 5, track.Location.X * res.XRes);
                            sheet_1.SetValue(row, 6, track.Location.Y * res.YRes);
                            sheet_1.SetValue(row, 7, track.Location.Z * res.ZRes);
                            sheet_1.SetValue(row, 8, volume[k]);
                            sheet_1.SetValue(row, 9, vel[k]);
                            sheet_1.SetValue(row, 10, ang[k]);

                            if (contacts.Count > 0)
                            {
                                // a counts only contacts that have a point at this frame, so
                                // blocks are packed from the left; a contact missing at this frame
                                // leaves no empty block.
                                int a = 0;
                                double vel_1 = 0;
                                double ang_1 = 0;
                                double volume_1 = 0;
                                foreach (ContactFeature contact in contacts)
                                {
                                    ContactPoint cp = contact.GetContactPointAt(track.T);
                                    // The sample ID of the contact itself, not of the track, is
                                    // used as the key for its per-frame volume, velocity and
                                    // angle.
                                    int column_name = DataManager.Instance.GetSampleID(contact);
                                    // The partner is whichever of the contact's two track IDs is
                                    // not the current track's label.
                                    int id_tr = contact.TrackID1 == label_track ? contact.TrackID2 : contact.TrackID1;
                                    if (cp != null)
                                    {
                                        // With more than ten contacts at one frame, a reaches 10
                                        // and values go into column 91 and beyond, which have no
                                        // header.
                                        int col = a * 8 + 10;
                                        sheet_1.SetValue(row, col + 1, contact.Name);
                                        sheet_1.SetValue(row, col + 2, cp.Location.X * res.XRes);
                                        sheet_1.SetValue(row, col + 3, cp.Location.Y * res.YRes);
                                        sheet_1.SetValue(row, col + 4, cp.Location.Z * res.ZRes);
                                        sheet_1.SetValue(row, col + 5, "Track " + id_tr);
                                        // The writes go to columns 7, 8 and 6 in that order; each
                                        // call names its column, so the order of calls does not
                                        // change the layout.
                                        vel_1 = DataManager.Instance.GetValueAt(velStr, column_name, 0, track.T);
                                        sheet_1.SetValue(row, col + 7, vel_1);
                                        ang_1 = DataManager.Instance.GetValueAt(ang1Str, column_name, 0, track.T);
                                        sheet_1.SetValue(row, col + 8, ang_1);
                                        volume_1 = DataManager.Instance.GetValueAt(volStr, column_name, 0, track.T);
                                        sheet_1.SetValue(row, col + 6, volume_1);
                                        a++;
                                    }
                                }
                            }
                            // row runs on across all trajectories, so the sheet holds every point
                            // of every kept track one after another, with no blank rows.
                            row++; k++; // next row.
                            track = track.Successor;
                        }
                    }
                }

                // Sheet 2 lists each contact once per frame at which it has a contact point.
                ExcelWorksheet sheet_2 = wb.Worksheets[2];
                sheet_2.Name = "Contact_connection_tracks";
                sheet_2.SetValue(1, 1, "CID");
                sheet_2.SetValue(1, 2, "Frame");
                sheet_2.SetValue(1, 3, "Time" + timeUnit);
                sheet_2.SetValue(1, 4, xStr);
                sheet_2.SetValue(1, 5, yStr);
                sheet_2.SetValue(1, 6, zStr);
                sheet_2.SetValue(1, 7, chStr);
                sheet_2.SetValue(1, 8, ch2Str);
                sheet_2.SetValue(1, 9, "Cell ID 1");
                sheet_2.SetValue(1, 10, "Cell ID 2");
                sheet_2.SetValue(1, 11, volStr);
                sheet_2.SetValue(1, 12, velStr);
                sheet_2.SetValue(1, 13, ang1Str);
                // trajs is reused for the field's contacts, and its count also decides below
                // whether the summary sheet gets rows.
                trajs = fov.GetObjectsByType(FeatureType.Contact);
                ContactFeature[] contacts_arr = null;
                if (trajs.Count > 0)
                {
                    contacts_arr = new ContactFeature[trajs.Count];
                    trajs.CopyTo(contacts_arr, 0);
                    Array.Sort(contacts_arr, ModelComparer.Default);
                    row = 2;
                    for (int i = 0; i < contacts_arr.Length; i++)
                    {
                        if (contacts_arr[i] != null)
                        {
                            ContactPoint cp = null;
                            // Every frame from FirstT to LastT inclusive is checked; frames
                            // without a contact point write no row, so gaps in time are simply
                            // absent.
                            for (int t = contacts_arr[i].FirstT; t <= contacts_arr[i].LastT; t++)
                            {
                                cp = contacts_arr[i].GetContactPointAt(t);
                                if (cp != null)
                                {
                                    int column_name = DataManager.Instance.GetSampleID(contacts_arr[i]);
                                    sheet_2.SetValue(row, 1, contacts_arr[i].Name);
                                    sheet_2.SetValue(row, 2, t);
                                    sheet_2.SetValue(row, 3, t * res.TRes);
                                    sheet_2.SetValue(row, 4, cp.Location.X * res.XRes);
                                    sheet_2.SetValue(row, 5, cp.Location.Y * res.YRes);
                                    sheet_2.SetValue(row, 6, cp.Location.Z * res.ZRes);
                                    double valueChannel = DataManager.Instance.GetValueAt(chStr, column_name, 0, t);
                                    sheet_2.SetValue(row, 7, valueChannel);
                                    double value2Channel = DataManager.Instance.GetValueAt(ch2Str, column_name, 0, t);
                                    // A NaN second-channel value is written as the text "n/a",
                                    // while the first channel is written as it is.
                                    if (Double.IsNaN(value2Channel))
                                    {
                                        sheet_2.SetValue(row, 8, "n/a");
                                    }
                                    else
                                    {
                                        sheet_2.SetValue(row, 8, value2Channel);
                                    }
                                    sheet_2.SetValue(row, 9, "Track " + contacts_arr[i].TrackID1);
                                    sheet_2.SetValue(row, 10, "Track " + contacts_arr[i].TrackID2);
                                    double vel_1 = DataManager.Instance.GetValueAt(velStr, column_name, 0, t);
                                    sheet_2.SetValue(row, 12, vel_1);
                                    double ang_1 = DataManager.Instance.GetValueAt(ang1Str, column_name, 0, t);
                                    sheet_2.SetValue(row, 13, ang_1);
                                    double volume_1 = DataManager.Instance.GetValueAt(volStr, column_name, 0, t);
                                    sheet_2.SetValue(row, 11, volume_1);
                                    row++;
                                }
                            }
                        }
                    }
                }

                // Sheet 3 gives one summary row per contact, in the same sorted order as sheet 2.
                ExcelWorksheet sheet_3 = wb.Worksheets[3];
                sheet_3.Name = "Contacts_connections";
                sheet_3.SetValue(1, 1, "CID");
                sheet_3.SetValue(1, 2, "Channel 1");
                sheet_3.SetValue(1, 3, "Channel 2");
                sheet_3.SetValue(1, 4, "Cell ID 1");
                sheet_3.SetValue(1, 5, "Cell ID 2");
                sheet_3.SetValue(1, 6, "Start Frame");
                sheet_3.SetValue(1, 7, "Start Time" + timeUnit);
                sheet_3.SetValue(1, 8, "Period" + timeUnit);
                // trajs here holds the contacts, so a non-zero count means contacts_arr was
                // created above.
                if (trajs.Count > 0)
                {
                    row = 2;
                    for (int i = 0; i < contacts_arr.Length; i++)
                    {
                        if (contacts_arr[i] != null)
                        {
                            sheet_3.SetValue(row, 1, contacts_arr[i].Name);
                            double value = DataManager.Instance.GetValue(chStr, contacts_arr[i]);
                            sheet_3.SetValue(row, 2, value);
                            double value_ch2 = DataManager.Instance.GetValue(ch2Str, contacts_arr[i]);
                            if (Double.IsNaN(value_ch2))
                            {
                                sheet_3.SetValue(row, 3, "n/a");
                            }
                            else
                            {
                                sheet_3.SetValue(row, 3, value_ch2);
                            }
                            sheet_3.SetValue(row, 4, "Track " + contacts_arr[i].TrackID1);
                            sheet_3.SetValue(row, 5, "Track " + contacts_arr[i].TrackID2);
                            sheet_3.SetValue(row, 6, contacts_arr[i].FirstT);
                            sheet_3.SetValue(row, 7, contacts_arr[i].FirstT * res.TRes);
                            // Period counts frames inclusively and then scales by time; FirstT =
                            // 3, LastT = 7, TRes = 2 gives (7 - 3 + 1) * 2 = 10.
                            sheet_3.SetValue(row, 8, (contacts_arr[i].LastT - contacts_arr[i].FirstT + 1) * res.TRes);
                            row++;
                        }
                    }
                }
                // Saving happens only inside the try, and any exception is passed on to the
                // caller.
                wbPkg.Save();
            }
            catch (Exception)
            {
                // The bare throw passes the exception on with its stack trace, and the using block
                // still disposes the package.
                throw;
            }
        }
    }

    /// <summary>
    /// Helper method to set the <see cref="Feature.ContactPointAssociations"/> entries
    /// of the given <see cref="Feature"/>s from the contacts found in the field.
    /// </summary>
    /// <param name="fov">The <see cref="Field"/> to take the contacts from.</param>
    /// <param name="trajectoriesToSet">The <see cref="Feature"/>s to set <see cref="Feature.ContactPointAssociations"/> entries of.</param>
    public static void SetContactAssociations(Field fov, Feature[] trajectoriesToSet)
    {
        // Null or empty input returns at once, and so does a field with no contacts below; in both
        // cases associations already on the tracks are left as they are.
        if (fov == null || trajectoriesToSet == null || trajectoriesToSet.Length == 0)
        {
            return;
        }

        List<ContactFeature> contacts = ImagingUtility.GetContacts(fov, null);

        if (contacts == null || contacts.Count == 0)
        {
            return;
        }

        // byLabel maps each track label to the first track given with it; later tracks with the
        // same label are neither cleared nor filled.
        Dictionary<int, Feature> byLabel = new Dictionary<int, Feature>();
        for (int i = 0; i < trajectoriesToSet.Length; i++)
        {
            if (!byLabel.ContainsKey(trajectoriesToSet[i].Label))
            {
                if (trajectoriesToSet[i].ContactPointAssociations != null)
                {
                    // Clearing before refilling keeps repeated exports from stacking the same
                    // contact labels again.
                    trajectoriesToSet[i].ContactPointAssociations.Clear();
                }
                byLabel[trajectoriesToSet[i].Label] = trajectoriesToSet[i];
            }
        }

        Feature track1, track2;
        // Each contact adds its own label to both of its tracks when they are among the given
        // ones; a side whose track ID is not present is skipped, so one contact can be linked to
        // just one track.
        foreach (ContactFeature contact in contacts)
        {
            track1 = track2 = null;
            byLabel.TryGetValue(contact.TrackID1, out track1);
            byLabel.TryGetValue(contact.TrackID2, out track2);

            if (track1 != null)
            {
                track1.ContactPointAssociations.Add(contact.Label);
            }
            if (track2 != null)
            {
                track2.ContactPointAssociations.Add(contact.Label);
            }
        }
    }

    /// <summary>
    /// Exports the recipe parameters of the most recent recipe execution onto a worksheet.
    /// </summary>
    /// <param name="fieldList">The collection of <see cref="Field"/>s to export the data from.</param>
    /// <param name="wb">The [new] workbook to dump the results onto.</param>
    /// <param name="reuse">
    /// The number of worksheets that had been exported where the results can be dumped onto.
    /// If more worksheets are exported than available, new worksheets will be created.
    /// </param>
    /// <returns>
    /// <code>true</code> if the operation succeeds; otherwise <code>false</code>.
    /// </returns>
    protected static bool exportRecipeParameters(FieldList fieldList, IWorkbook wb, ref int reuse)
    {
        // sheet and row are declared outside the field loop, so every field writes into the same
        // sheet, one block below the previous one.
        IWorksheet sheet = null;
        int row = 1;

        Dictionary<DateTime, ActionHistoryRecord> history;
        ActionHistoryRecord rec;

        foreach (Field fov in fieldList.Fields)
        {
            KeyValuePair<string, string> recipe;

            // ActionHistory maps time stamps to records, and the filter keeps only records whose
            // source is a recipe execution.
            history = fov.ActionHistory;
            // A field with no recipe-execution record is skipped. The record picked is the last
            // one in dictionary enumeration order.
            rec = history.Values.LastOrDefault(r => r.Source == HistorySource.RecipeExecution);

            if (rec == null)
            {
                continue;
            }

            try
            {
                // Details must hold a JSON key/value pair: the key is written as the recipe name,
                // and the value is itself JSON that is parsed into parameter groups further down.
                recipe = Newtonsoft.Json.JsonConvert.DeserializeObject<KeyValuePair<string, string>>(rec.Details);
            }
            catch
            {
                Msg.Warning("FOV {0} does not contain a valid recipe parameters record.", fov.Name);
                continue;
            }

            // The same "<Parameters>" sheet is looked up for every field. When it is found, it is
            // cleared only before the first field writes to it, so later fields append below.
            if (wb.Worksheets.Count > 0)
            {
                sheet = wb.Worksheets["<Parameters>"];
            }
            if (sheet == null)
            {
                // reuse counts sheets at the end of the workbook that may be taken over; with five
                // sheets and reuse = 2 the zero-based index 3, the second to last, is renamed.
                // reuse is passed by reference, so the caller sees how many were used.
                if (reuse > 0)
                {
                    sheet = wb.Worksheets[wb.Worksheets.Count - reuse];
                    sheet.Name = "<Parameters>";
                    reuse--;
                }
                else
                {
                    sheet = wb.Worksheets.Create("<Parameters>");
                }
            }
            else if (row == 1)
            {
                sheet.ClearData();
            }

            // Each label goes in column 1 with its value in column 2, and row advances only after
            // the value is written, so each pair shares a row.
            IRange IR1 = sheet.Range[row, 1];
            IR1.Text = "FOV Name";

            IR1 = sheet.Range[row++, 2];
            IR1.Text = fov.Name;

            IR1 = sheet.Range[row, 1];
            IR1.Text = "Recipe Name";

            IR1 = sheet.Range[row++, 2];
            IR1.Text = recipe.Key;

            IR1 = sheet.Range[row, 1];
            IR1.Text = "Parameters";
            // The parameter JSON maps group names to lists of strings, each of which is again a
            // JSON object of parameter names and values; parse errors here are not caught and
            // leave the method.
            var prm = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(recipe.Value);

            // A group name is written in column 2 on the row of its first parameter, so
            // "Parameters" shares a row with the first group; a group with no parameters does not
            // advance row, and the next group name lands on the same row.
            foreach (string k in prm.Keys)
            {
                IR1 = sheet.Range[row, 2];
                IR1.Text = k;

                var lines = prm[k];
                foreach (string line in lines)
                {
                    var param = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(line);
                    foreach (string key in param.Keys)
                    {
                        sheet[row, 3].Text = key;
                        sheet[row, 4].Text = param[key];
                        row++;
                    }
                }
            }
            // One blank row separates the blocks of consecutive fields.
            row++;
        }

        // The shown code returns true on every path that completes; fields without a usable record
        // are skipped with or without a warning.
        return true;
    }

    /// <summary>
    /// Exports the recipe parameters of the most recent recipe execution onto a worksheet.
    /// </summary>
    /// <param name="fieldList">The collection of <see cref="Field"/>s to export the data from.</param>
    /// <param name="wb">The [new] workbook to dump the results onto.</param>
    /// <param name="reuse">
    /// The number of worksheets that had been exported where the results can be dumped onto.
    /// If more worksheets are exported than available, new worksheets will be created.
    /// </param>
    /// <returns>
    /// <code>true</code> if the operation succeeds; otherwise <code>false</code>.
    /// </returns>
    private static bool exportRecipeParametersXlsx(FieldList fieldList, ExcelWorkbook wb, ref int reuse)
    {
        // This variant writes the same layout through EPPlus, where sheets are indexed from one;
        // unlike the Syncfusion variant it never clears an existing "<Parameters>" sheet, and it
        // styles columns 1 and 2 for each field.
        int row = 1;

        Dictionary<DateTime, ActionHistoryRecord> history;

        foreach (Field fov in fieldList.Fields)
        {
            KeyValuePair<string, string> recipe;

            history = fov.ActionHistory;

            try
            {
                // Last throws when no record matches, and the catch below turns that into the same
                // warning as a bad JSON record, so a field without a recipe execution is reported
                // rather than skipped silently.
                var rec = history.Values.Last(
                    r => r.Source == HistorySource.RecipeExecution);
                if (rec == null)
                    throw new Exception();
                recipe = Newtonsoft.Json.JsonConvert.DeserializeObject<KeyValuePair<string, string>>(rec.Details);
            }
            catch
            {
                Msg.Warning("FOV {0} does not contain a valid recipe parameters record.", fov.Name);
                continue;
            }

            ExcelWorksheet sheet = null;
            if (wb.Worksheets.Count > 0)
            {
                // The sheet is found by exact name; when several match, the last one is used.
                sheet = wb.Worksheets.LastOrDefault(s => s.Name.Equals("<Parameters>"));
            }
            if (sheet == null)
            {
                if (reuse > 0)
                {
                    // The "+ 1" accounts for one-based indexing, so five sheets with reuse = 2
                    // again selects the second-to-last sheet (index 4).
                    sheet = wb.Worksheets[wb.Worksheets.Count - reuse + 1];
                    sheet.Name = "<Parameters>";
                    reuse--;
                }
                else
                {
                    sheet = wb.Worksheets.Add("<Parameters>");
                }
            }

            ApplyStyle(sheet.Column(1).Style, "Title");
            ApplyStyle(sheet.Column(2).Style, "Special");

            sheet.SetValue(row, 1, "FOV Name");
            sheet.SetValue(row++, 2, fov.Name);

            sheet.SetValue(row, 1, "Recipe Name");
            sheet.SetValue(row++, 2, recipe.Key);

            sheet.SetValue(row, 1, "Parameters");
            var prm = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(recipe.Value);

            // Group names and parameters are laid out exactly as in the Syncfusion variant, with
            // row carrying over from field to field.
            foreach (string k in prm.Keys)
            {
                sheet.SetValue(row, 2, k);

                var lines = prm[k];
                foreach (string line in lines)
                {
                    var param = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(line);
                    foreach (string key in param.Keys)
                    {
                        sheet.SetValue(row, 3, key);
                        sheet.SetValue(row, 4, param[key]);
                        row++;
                    }
                }
            }
            row++;
        }

        return true;
    }
    #endregion //Helper subroutine

        #region Member variables

        internal DisplayModel Model
        {
            get;
            set;
        }

        #endregion  //Member variables

        #region Accessor properties

        /// <summary>
        /// Gets whether we are in GV Mode.
        /// </summary>
        public bool IsInGVMode { get; private set; }

        /// <summary>
        /// These backing delegates hold the subscribers for the custom event accessors below.
        /// </summary>
        private EventHandler activeMeasureChanged;
        private EventHandler<EventArg<String>> toggleSorted;

        /// <summary>
        /// Event that is raised when <see cref="ActiveMeasure"/> is changed.
        /// </summary>
        public event EventHandler ActiveMeasureChanged
        {
            add { activeMeasureChanged += value; }
            remove { activeMeasureChanged -= value; }
        }

        /// <summary>
        /// Event that is raised when a request to toggle a group in or out of sorted order is made.
        /// </summary>
        public event EventHandler<EventArg<String>> ToggleSorted
        {
            add { toggleSorted += value; }
            remove { toggleSorted -= value; }
        }

        /// <summary>
        /// Gets the total number of measures available to display on this control.
        /// </summary>
        public int MeasureCount
        {
            get
            {
                // The total adds the five measure lists; the same name in two lists counts twice.
                return FieldMeasures.Count + ObjMeasures.Count + TrackMeasures.Count + ContactTrackMeasures.Count + ConfocalObjMeasures.Count;
            }
        }

        /// <summary>
        /// Gets or sets the width in pixels of cells within this control.
        /// </summary>
        public int ColWidth
        {
            get
            {
                return colWidth;
            }
            set
            {
                // Values of 10 or less, or not below the control's width, are ignored without
                // notice; with a width of 400, only 11 to 399 are accepted.
                if (value > 10 && value < this.Width)
                {
                    colWidth = value;
                }
            }
        }

        private bool InSummary
        {
            get
            {
                return tabControl.ActivePage == summaryPage;
            }
            set
            {
                if (value == InSummary)
                {
                    return;
                }
                // Leaving the summary selects the page at index 1, and only when there is more
                // than one page; otherwise the summary stays active.
                if (value)
                {
                    tabControl.ActivePage = summaryPage;
                }
                else
                {
                    if (tabControl.TabBarPages.Count > 1)
                    {
                        tabControl.ActivePage = tabControl.TabBarPages[1];
                    }
                }
            }
        }

        internal AGridSource ActiveInfo
        {
            get
            {
                // grids is indexed in parallel with the tab pages, so no active page (index -1) or
                // a shorter grid list yields null.
                if (tabControl.ActivePageIndex >= 0 && grids.Count > tabControl.ActivePageIndex)
                {
                    return grids[tabControl.ActivePageIndex];
                }
                return null;
            }
        }

        internal GridControl ActiveGrid
        {
            get
            {
                AGridSource ags = ActiveInfo;
                if (ags != null)
                {
                    return ags.Grid;
                }
                return null;
            }
        }

        internal IModel ActiveGroup
        {
            get
            {
                AGridSource ags = ActiveInfo;
                if (ags != null)
                {
                    return ags.Group;
                }
                return null;
            }

            set
            {
                if (value == null)
                {
                    return;
                }
                // Pages are matched by reference equality between their Tag and the given model; a
                // null or unmatched value leaves the active page unchanged.
                foreach (TabBarPage p in tabControl.TabBarPages)
                {
                    if (p.Tag == value)
                    {
                        tabControl.ActivePage = p;
                        break;
                    }
                }
            }
        }

        internal string ActiveTab
        {
            get
            {
                if (tabControl.ActivePage != null)
                {
                    return tabControl.ActivePage.Text;
                }
                return null;
            }

            set
            {
                if (value == null)
                {
                    return;
                }
                // The first page whose text matches exactly is selected; duplicate titles always
                // resolve to the earliest page.
                foreach (TabBarPage p in tabControl.TabBarPages)
                {
                    if (p.Text == value)
                    {
                        tabControl.ActivePage = p;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the active measure.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ActiveMeasure
        {
            get
            {
                return activeMeas;
            }
            set
            {
                // The new index is checked only against the object-measure count, and the
                // statistics preview is refreshed before the event is raised, so handlers see
                // updated stats.
                if (value != activeMeas && value < ObjMeasures.Count)
                {
                    activeMeas = value;
                    UpdateStatsPreview();
                    // Copying the delegate to a local first means an unsubscribe between the null
                    // check and the call cannot turn it into a null call.
                    EventHandler handler = activeMeasureChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }

        }

        /// <summary>
        /// Gets or sets whether the statistics panel is shown.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowStatPanel
        {
            get
            {
                // The panel state lives in the toggle button's Checked value, so setting the
                // property is the same as clicking the button.
                return toggleStatsButton.Checked;
            }
            set
            {
                toggleStatsButton.Checked = value;
            }
        }

        /// <summary>
        /// Gets or sets the display format.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Format
        {
            get
            {
                return format;
            }

            set
            {
                // The format is stored and pushed into the "Standard" base style of every non-null
                // grid, so cells that use that style take the new format.
                format = value;
                for (int i = 0; i < grids.Count; i++)
                {
                    if (grids[i] != null)
                    {
                        grids[i].Grid.BaseStylesMap["Standard"].StyleInfo.Format = value;
                    }
                }

                // Force volatile entries to refresh manually
                RefreshVolatile();
            }
        }

        /// <summary>
        /// Gets or sets the multiplier to apply to only <see cref="Z"/> readings.
        /// </summary>
        public double ZScaleBy
        {
            get
            {
                return zScaleBy;
            }
            set
            {
                // Changes smaller than double.Epsilon are treated as no change and skip the reset
                // and refresh below.
                if (Math.Abs(zScaleBy - value) < double.Epsilon)
                {
                    return;
                }

                zScaleBy = value;
                // Every cached column statistic is set to negative infinity before the volatile
                // entries refresh.
                for (int i = 0; i < summarySrc.ColStats.Length; i++)
                {
                    summarySrc.ColStats[i] = double.NegativeInfinity;
                }
                RefreshVolatile();
            }
        }

        /// <summary>
        /// Gets or sets the multiplier to apply to all readings other than the scale column.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double ScaleBy
        {
            get
            {
                return scaleBy;
            }
            set
            {
                // Unlike ZScaleBy, this compares the values exactly, so any different value resets
                // the column statistics and refreshes.
                if (value != scaleBy)
                {
                    scaleBy = value;
                    for (int i = 0; i < summarySrc.ColStats.Length; i++)
                    {
                        summarySrc.ColStats[i] = double.NegativeInfinity;
                    }
                    RefreshVolatile();
                }
            }
        }
        #endregion
    }
}
