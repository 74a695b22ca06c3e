// Stands in for Dundas Chart for Windows Forms (Dundas.Charting.WinControl): the enumerations the program uses.
using System;

namespace Dundas.Charting.WinControl
{
	/// <summary>
	/// The stub lists fewer chart types than the library, which also has types such as Radar,
	/// Polar, Stock and Candlestick.
	/// </summary>
	public enum ChartImageFormat { Png, Jpeg, Bmp, Gif, Tiff, Emf }
	public enum MarkerStyle { None, Square, Circle, Diamond, Triangle, Cross, Star4, Star5, Star6, Star10 }
	public enum ChartDashStyle { NotSet, Dash, DashDot, DashDotDot, Dot, Solid }
	public enum SeriesChartType { Point, FastPoint, Bubble, Line, Spline, StepLine, FastLine, Bar, StackedBar, StackedBar100, Column, StackedColumn, StackedColumn100, Area, SplineArea, StackedArea, StackedArea100, Pie, Doughnut }
	public enum AxisType { Primary, Secondary }
	public enum AxisName { X, Y, X2, Y2 }
	public enum AxisEnabled { Auto, True, False }
	public enum DateTimeIntervalType { Auto, Number, Years, Months, Weeks, Days, Hours, Minutes, Seconds, Milliseconds, NotSet }
	public enum ChartValueTypes { Auto, Double, Single, Int32, Int64, UInt32, UInt64, String, DateTime, Date, Time }
	public enum ChartElementType { Nothing, Title, PlottingArea, Axis, TickMarks, Gridlines, StripLines, AxisLabelImage, AxisLabels, AxisTitle, DataPoint, DataPointLabel, LegendArea, LegendTitle, LegendHeader, LegendItem, Annotation, ToolTip }
	[Flags] public enum LabelsAutoFitStyle { None = 0, IncreaseFont = 1, DecreaseFont = 2, OffsetLabels = 4, LabelsAngleStep30 = 8, LabelsAngleStep45 = 16, LabelsAngleStep90 = 32, WordWrap = 64, LabelsAngleStep = LabelsAngleStep30 }
	public enum LegendStyle { Column, Row, Table }
	public enum LegendDocking { Top, Right, Bottom, Left }
	public enum Docking { Top, Right, Bottom, Left }
	public enum TickMarkStyle { None, Outside, Inside, Cross }
	public enum LabelMark { None, SideMark, LineSideMark, Box }
}

namespace Dundas.Charting.WinControl.Styles
{
	/// <summary>The program imports this namespace without using a type of it.</summary>
	internal static class NamespaceAnchor { }
}
