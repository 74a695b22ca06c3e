/*
 * Members to start, stop and ping a communicator and report whether it runs.
 */
namespace DravoNia.Communication
{
	public interface ICommunicator
	{
		bool IsRunning { get; }
		void Start();
		void Stop();
		void Ping();
	}
}
