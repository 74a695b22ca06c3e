/*
 * Models a dish holding four or five round wells laid out on a fixed grid. The constructor records
 * the well count and diameter, then picks a layout table. initLayoutPositions scales that table by
 * the well diameter into one SamplePosition per well. Wells are later fetched by zero-based index.
 */
using System.Drawing;
using System.Windows.Media;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Model.BioCT
{
	// Represents a multi-well dish
	public class DishVessel : Vessel
	{		
		// layout coords
		public static PointF[] Dish4LayoutPos = new []{
			new PointF(1,.5f), new PointF(2,.5f), new PointF(.5f,1.5f), new PointF(1.5f,1.5f) }; 
		/// <summary>
		/// Offsets are in units of the well diameter; initLayoutPositions multiplies them into real
		/// coordinates.
		/// </summary>
		public static PointF[] Dish5LayoutPos = new []{
			new PointF(.5f,.5f), new PointF(2.5f,.5f), new PointF(1.5f,1),
			new PointF(.5f,1.5f), new PointF(2.5f,1.5f) };

		/// <summary>
		/// Built only for well counts the layout tables support.
		/// </summary>
		SamplePosition[] positions;
		int count;

		#region Properties

		public override VesselType ContainerType { get { return VesselType.Dish; } }

		public override int ItemCount { get { return count; } }

		public float WellDiameter { get; private set; }

		#endregion


		/// <summary>
		/// The well diameter is also passed to the base constructor in both of the slots after
		/// width and height.
		/// </summary>
		public DishVessel (string id, string name, float width, float height, ImageSource macroImage, 
			int itemCount, float diameter) :  base (id, name, width, height, diameter, diameter, macroImage)
		{
			count = itemCount;
			WellDiameter = diameter;

			// Only counts 4 and 5 have layouts; any other count keeps the given count but builds
			// no positions.
			switch (count) {
			case 4:
				initLayoutPositions(Dish4LayoutPos);
				break;
			case 5:
				initLayoutPositions(Dish5LayoutPos);
				break;
			default:
				return;
			}
		}
			
		void initLayoutPositions (PointF[] layoutOffsets)
		{
			// The count is reset from the table length, so it always matches the number of
			// positions created.
			count = layoutOffsets.Length;
			positions = new SamplePosition[count];

			for (int i = 0; i < count; i++) {
				// Wells are named from one: "1", "2", and so on.
				string posName = (i + 1).ToString ();
				// With a diameter of 10, Dish4's first offset (1, 0.5) gives a well at (10, 5),
				// sized 10 by 10.
				positions [i] = new SamplePosition (posName, layoutOffsets [i].X * WellDiameter, 
					layoutOffsets [i].Y * WellDiameter, WellDiameter, WellDiameter);
			}
		}

		/// <summary>
		/// The index is zero-based, so well "1" is at index 0.
		/// </summary>
		public SamplePosition GetPosition (int pos)
		{
			return positions [pos];
		}
	}
}
