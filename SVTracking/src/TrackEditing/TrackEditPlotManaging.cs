/*
 * Builds and orders the rows of a track-editing plot, where each TrackPlotLine is one trajectory.
 * Lines are kept in row order in plotLines and keyed by their head feature's label in plotDict.
 * Adding a line records a lineage link to any parent or child line already present, so each link
 * appears once, whichever of the pair is added second. organizeByLabelList and organizeLineage
 * reorder plotLines and renumber Row to match the list index; organizeLineage also rebuilds the
 * pending links.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DravoNia.Imaging;

namespace ValbeVio.SVTracking.TrackEditing
{
    //manage the plotting of cell and tracks, assign rows to tracks.
    public class TrackEditPlotManaging
    {
        /// <summary>
        /// Display order; after either organize call, each line's Row equals its index, and
        /// addPlotLines and addNewPlotLineToEnd use Count as the next row.
        /// </summary>
        public List<TrackPlotLine> plotLines;
        /// <summary>
        /// Holds the same line objects as plotLines; a repeated head label overwrites the entry
        /// while plotLines keeps both lines.
        /// </summary>
        public Dictionary<int, TrackPlotLine> plotDict { get; set; }

        /// <summary>
        /// Links from a parent line's last cell to a child line's first cell, added only by
        /// addPotentialLineage and not rebuilt when rows are reordered.
        /// </summary>
        public List<PlotCellsToConnect> lineageConnections { get; set; }
        /// <summary>
        /// Rebuilt by refreshPendingLineageConnections, which drops any pair whose tracks have no
        /// line in plotDict.
        /// </summary>
        public List<PlotCellsToConnect> pendingLineageConnections { get; set; }

        /// <summary>
        /// Labels in preference order for organizeByLabelList; labels with no line are skipped.
        /// </summary>
        public List<int> lastSelectedLabels = new List<int>();
        /// <summary>
        /// Pinned value given to lines created here; addPlotLines keeps the state of the lines
        /// passed in. Both constructors set it true.
        /// </summary>
        public bool pinTracksByDefault { get; set; }

        public List<Feature> headFeatures;
        
        public TrackEditPlotManaging()
        {
            plotLines = new List<TrackPlotLine>();
            lineageConnections = new List<PlotCellsToConnect>();
            pendingLineageConnections = new List<PlotCellsToConnect>();
            plotDict = new Dictionary<int, TrackPlotLine>();

            pinTracksByDefault = true;
        }

        /// <summary>
        /// Row i is headList index i; lineage links form as soon as both ends of a parent-child
        /// pair are in plotDict.
        /// </summary>
        public TrackEditPlotManaging(List<Feature> headList)
        {
            plotLines = new List<TrackPlotLine>();
            lineageConnections = new List<PlotCellsToConnect>();
            pendingLineageConnections = new List<PlotCellsToConnect>();
            plotDict = new Dictionary<int, TrackPlotLine>();

            pinTracksByDefault = true;

            for (int i = 0; i < headList.Count; i++)
            {
                addNewPlotLine(headList[i], i);
            }
        }

        /// <summary>
        /// The caller chooses the row; neither duplicates nor row collisions are checked.
        /// </summary>
        public TrackPlotLine addNewPlotLine(Feature headToAdd, int row)
        {
            TrackPlotLine plotLine = new TrackPlotLine(headToAdd, row);
            plotLine.Pinned = pinTracksByDefault;

            plotLines.Add(plotLine);
            plotDict[headToAdd.Label] = plotLine;

            addPotentialLineage(plotLine);

            return plotLine;
        }

        /// <summary>
        /// A head equal (by ==) to an existing line's head is ignored; otherwise the line takes the
        /// next row.
        /// </summary>
        public void addNewPlotLineToEnd(Feature headToAdd)
        {
            int row = plotLines.Count;
            bool newHead = true;

            foreach (TrackPlotLine line in plotLines)
            {
                if (headToAdd == line.head)
                {
                    newHead = false;
                    break;
                }
            }

            if (newHead)
            {
                TrackPlotLine plotLine = new TrackPlotLine(headToAdd, row);
                plotLine.Pinned = pinTracksByDefault;

                plotLines.Add(plotLine);
                plotDict[headToAdd.Label] = plotLine;

                addPotentialLineage(plotLine);
            }
        }

        /// <summary>
        /// Rows continue after existing lines: with 3 lines present, two added lines get rows 3 and
        /// 4.
        /// </summary>
        public void addPlotLines(List<TrackPlotLine> plotLinesToAdd)
        {
            foreach (TrackPlotLine plotLine in plotLinesToAdd)
            {
                plotLine.Row = plotLines.Count();

                plotDict[plotLine.head.Label] = plotLine;
                plotLines.Add(plotLine);

                addPotentialLineage(plotLine);
            }
        }

        /// <summary>
        /// Both directions are checked so the link is made when the second of a pair arrives;
        /// cells.First()/Last() throw if a line has no cells.
        /// </summary>
        void addPotentialLineage(TrackPlotLine lineToAdd)
        { 
            //check if there is a potential lineage for the track
            if(lineToAdd.head.Parent != null)
            {               
                Feature parentFeature = lineToAdd.head.Parent;

                if (parentFeature != null)
                { 
                    if(plotDict.ContainsKey(parentFeature.Label) == true)
                    {
                        lineageConnections.Add(new PlotCellsToConnect(plotDict[parentFeature.Label].cells.Last(), lineToAdd.cells.First()));
                    }
                }
            }

            if (lineToAdd.head.Child1 != null)
            {
                Feature childFeature = lineToAdd.head.Child1;

                if (childFeature != null)
                { 
                    if(plotDict.ContainsKey(childFeature.Label) == true)
                    {
                        lineageConnections.Add(new PlotCellsToConnect(lineToAdd.cells.Last(), plotDict[childFeature.Label].cells.First()));
                    }
                }
            }
            if (lineToAdd.head.Child2 != null)
            {
                Feature childFeature = lineToAdd.head.Child2;

                if (childFeature != null)
                { 
                    if(plotDict.ContainsKey(childFeature.Label) == true)
                    {
                        lineageConnections.Add(new PlotCellsToConnect(lineToAdd.cells.Last(), plotDict[childFeature.Label].cells.First()));
                    }
                }
            }
        }

        /// <summary>
        /// Example: lines labelled 5, 7, 9 and lastSelectedLabels [9, 4, 5] give order 9, 5, 7 with
        /// rows 0, 1, 2; label 4 has no line and is skipped.
        /// </summary>
        public void organizeByLabelList()
        {
            if (plotLines == null || plotLines.Count == 0) return;

            List<TrackPlotLine> newList = new List<TrackPlotLine>();

            //disregard order
            List<TrackPlotLine> restOfPlots = new List<TrackPlotLine>(plotLines);

            //go through the preference list
            foreach (int labelToMatch in lastSelectedLabels)
            {
                TrackPlotLine currentLineHead = null;
                plotDict.TryGetValue(labelToMatch, out currentLineHead);

                if (currentLineHead != null)
                {
                    newList.Add(currentLineHead);
                    restOfPlots.Remove(currentLineHead);
                }
            }

            //go through the rest and add to back of plot.
            newList.AddRange(restOfPlots);

            plotLines = newList;

            for (int i = 0; i < newList.Count; i++)
            {
                plotLines[i].Row = i;
            }
        }

        /// <summary>
        /// Each pass picks the remaining line with the smallest head.TrajectoryTail.T (the first
        /// one wins ties because of the strict &lt;), then places its descendants around it.
        /// </summary>
        public void organizeLineage()
        {
            if (plotLines == null || plotLines.Count == 0) return;

            //duplicate plotLines
            List<TrackPlotLine> tempPlotLines = new List<TrackPlotLine>(plotLines);
            List<TrackPlotLine> sortedPlot = new List<TrackPlotLine>();

            //while there are still lines to be added into the new plot;
            while (sortedPlot.Count != plotLines.Count)
            {
                int smallestT = int.MaxValue;
                TrackPlotLine smallestTHead = null;

                foreach (TrackPlotLine line in tempPlotLines)
                {
                    int currentT = line.head.TrajectoryTail.T;

                    if (currentT < smallestT)
                    {
                        smallestT = currentT;
                        smallestTHead = line;
                    }
                }

                sortedPlot.Add(smallestTHead);
                // Child lines enter sortedPlot here, which is why the loop compares counts rather
                // than emptying tempPlotLines.
                addParentChildPlotLine(smallestTHead, sortedPlot);

                //remove the new element from temp plot
                foreach (TrackPlotLine tempLine in sortedPlot)
                {
                    // Removes placed children too, so they are never picked again as roots.
                    tempPlotLines.Remove(tempLine);
                }
            }

            plotLines = sortedPlot;

            for (int i = 0; i < sortedPlot.Count; i++)
            {
                plotLines[i].Row = i;
            }

            // Pending links are re-resolved to the current lines' end cells.
            refreshPendingLineageConnections();
        }

        /// <summary>
        /// Each pending pair is resolved through the trajectory head label of each cell's
        /// ParentFeature; a pair is kept as first line's last cell to second line's first cell only
        /// when both lines are found.
        /// </summary>
        public void refreshPendingLineageConnections()
        {
            List<PlotCellsToConnect> plotCells = new List<PlotCellsToConnect>();

            foreach (PlotCellsToConnect pendingLin in pendingLineageConnections)
            {
                TrackPlotLine firstLine = null;
                TrackPlotLine secondLine = null;

                if(pendingLin.first.ParentFeature != null)
                    plotDict.TryGetValue(pendingLin.first.ParentFeature.TrajectoryHead.Label, out firstLine);
                if(pendingLin.second.ParentFeature != null)
                    plotDict.TryGetValue(pendingLin.second.ParentFeature.TrajectoryHead.Label, out secondLine);

                if (firstLine != null && secondLine != null)
                {
                    TrackPlotCell firstCell = firstLine.cells.Last();
                    TrackPlotCell secondCell = secondLine.cells.First();

                    plotCells.Add(new PlotCellsToConnect(firstCell, secondCell));
                }
            }

            pendingLineageConnections = plotCells;
        }

        /// <summary>
        /// Child1 is inserted directly above its parent and Child2 directly below: parent P with
        /// children A and B goes [P] → [A, P] → [A, P, B], recursing into each child before the
        /// next insert.
        /// </summary>
        void addParentChildPlotLine(TrackPlotLine parentLine, List<TrackPlotLine> newPlotList)
        {
            // Guards the case where organizeLineage found no line to place.
            if (parentLine == null)
            {
                return;
            }

            TrackPlotLine firstLine = null;
            TrackPlotLine secondLine = null;
            
            if (parentLine.head.Child1 != null)
            {
                plotDict.TryGetValue(parentLine.head.Child1.Label, out firstLine);
            }
            if (parentLine.head.Child2 != null)
            {
                plotDict.TryGetValue(parentLine.head.Child2.Label, out secondLine);
            }

            if (firstLine != null)
            {
                newPlotList.Insert(newPlotList.IndexOf(parentLine), firstLine);
                addParentChildPlotLine(firstLine, newPlotList);
            }

            if (secondLine != null)
            {
                newPlotList.Insert(newPlotList.IndexOf(parentLine) + 1, secondLine);
                addParentChildPlotLine(secondLine, newPlotList);
            }
        }

        /// <summary>
        /// Returns null when row is at or past the end; the column lookup is left to the line's
        /// getCol.
        /// </summary>
        public TrackPlotCell getRowCol(int row, int col)
        {
            TrackPlotCell resultCell = null;

            if (plotLines.Count > row)
                resultCell = plotLines[row].getCol(col);

            return resultCell;
        }
    }

    public class PlotCellsToConnect
    {
        public TrackPlotCell first;
        public TrackPlotCell second;

        public System.Drawing.Point startPoint;
        public System.Drawing.Point endPoint;

        /// <summary>
        /// Inclusive column span between the two cells, used by withinRange.
        /// </summary>
        private int startRange, endRange;

        public PlotCellsToConnect(TrackPlotCell firstInput, TrackPlotCell secondInput)
        {
            first = firstInput;
            second = secondInput;

            if(first!= null && second != null)
            {
                // Order-independent: first.Col 7 and second.Col 3 give the range 3..7.
                startRange = Math.Min(first.Col, second.Col);
                endRange = Math.Max(first.Col, second.Col);
            }
            else
            {
                // With a missing cell the range is -1..-1, so only -1 counts as within it.
                startRange = -1;
                endRange = -1;
            }
        }

        /// <summary>
        /// Both bounds are inclusive: for the range 3..7, inputs 3, 5 and 7 return true, while 8
        /// returns false.
        /// </summary>
        public bool withinRange(int inputNum)
        {
            return (inputNum >= startRange && inputNum <= endRange);
        }
    }
}
