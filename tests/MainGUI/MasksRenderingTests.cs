/*
 * Builds a field with one image channel and two masks, gives each mask one surface object, then
 * has the masks group refill a node named after the first mask and checks that the node lists the
 * surfaces of both masks. The node's private rows are read by reflection, and each row's GetVolume
 * result is compared in order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using DravoNia.Imaging;
using FENDEVO;
using ValbeVio.MainGUI.Controls.RenderingTreeControls;
using Image = DravoNia.Imaging.Image;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The 3-D view's masks group refilling its mask node after the surfaces are made.</summary>
	public class MasksRenderingTests
	{
		/// <summary>
		/// Makes a one-slice 4×4 surface object bound to the given mask ID at time 0; each call
		/// gets a fresh ID of its own.
		/// </summary>
		static VolumeObject Surface(Guid maskID)
		{
			var stack = new SVImageStack(1);
			stack.SetImage(new SVImage(new byte[4 * 4], 4, 4), 0);
			return new VolumeObject(stack) { ID = Guid.NewGuid(), MaskID = maskID, T = 0, Type = VolumeDisplayType.Surfaces };
		}

		[Fact]
		public void MaskNodeShowsTheSurfacesOfEveryMaskOfTheChannel()
		{
			var field = new Field();
			field.AddChannel(new Image(field, 4, 4, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() });
			var first = new Image(field, 4, 4, 1, 1, 8) { Name = "M0", ID = Guid.NewGuid() };
			var second = new Image(field, 4, 4, 1, 1, 8) { Name = "M1", ID = Guid.NewGuid() };
			field.AddMask(first, 0);
			field.AddMask(second, 0);
			VolumeObject a = Surface(first.ID), b = Surface(second.ID);
			// Surfaces are stored per mask ID, one list for each mask, so the refill has to gather
			// from both lists to pass.
			field.VolumeObjects[first.ID] = new List<VolumeObject> { a };
			field.VolumeObjects[second.ID] = new List<VolumeObject> { b };

			var masks = new MasksRenderingSettingsPanel(0, 0, new RenderSettingsModel(), new VolumeDisplayModel());
			var node = new SettingsNode("M0", new MaskRenderingSettingsPanel(new List<VolumeObject>(), 0, 0, new RenderSettingsModel()));
			// The node is handed to the group first and is only then refilled from the field.
			masks.MaskNodeAdded(node);
			masks.RepopulateMaskNode(field, node);

			// The panel's rows are private, so the field is read by reflection and GetVolume is
			// looked up by name; renaming either fails at run time rather than at compile time.
			var rows = (IList)typeof(MaskRenderingSettingsPanel).GetField("volumeObjects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(node.Panel);
			var shown = new List<VolumeObject>();
			foreach (object row in rows)
				shown.Add((VolumeObject)row.GetType().GetMethod("GetVolume").Invoke(row, null));
			// Order is checked too: M0's surface, then M1's, the order in which the masks were
			// added.
			Assert.Equal(new[] { a, b }, shown);
		}
	}
}
