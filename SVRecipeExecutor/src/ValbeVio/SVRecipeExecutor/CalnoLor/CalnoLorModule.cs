/*
 * Module whose constructor deletes registry state through RegistryIO and turns off the object
 * manager's load restrictions. Start creates and starts a CalnoLorCommunicator, then posts a
 * Startup notice; a failed post is only logged at debug level. ForceShutdown acts only after
 * Start.
 */
using System;
using System.Runtime.Remoting;
using CQDistWrapper;
using DravoNia.Communication;
using DravoNia.Utility;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI;

namespace ValbeVio.SVRecipeExecutor.CalnoLor
{
	[Module("CLQ-WebPath")]
	public class CalnoLorModule
	{
		internal static LogMessenger Msg = new LogMessenger("CLQ-WebPath");
		CalnoLorCommunicator commNode = null;

		public CalnoLorModule()
		{
			RegistryIO.DeleteRegistry();

			ObjectManager.Instance.ApplyLoadRestrictions = false;
		}

		public void ForceShutdown()
		{
			if (commNode != null)
				commNode.ForceShutdown();
		}

		public void Start()
		{
			commNode = new CalnoLorCommunicator();
			commNode.Start();
			try
			{
				commNode.Post(CQIDCode.Startup);
			}
			catch (Exception ex)
			{
				Msg.Debug("Unabled to notify other process of our startup because: {0}", ex.Message);
			}
		}
	}
}
