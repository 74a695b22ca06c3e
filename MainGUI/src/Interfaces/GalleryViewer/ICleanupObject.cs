/*
 * Lets an object be told to clean up, with a Cleaned event to report it.
 */
using System;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface ICleanupObject
	{
		void Cleanup();
		event EventHandler Cleaned;
	}
}
