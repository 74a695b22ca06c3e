/*
 * Implements ICommunicator with no behaviour: IsRunning is always true, and Start, Stop and Ping
 * do nothing.
 */
using System.Security.Policy;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Net.Sockets;

namespace DravoNia.Communication
{
	public class DummyCommunicator : ICommunicator
	{
		public bool IsRunning
		{
			get { return true; }
		}

		public void Start()
		{ }

		public void Stop()
		{ }

		public void Ping()
		{ }
	}
}
