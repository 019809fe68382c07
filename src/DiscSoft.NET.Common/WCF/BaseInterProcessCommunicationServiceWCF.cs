using System.Threading;

namespace DiscSoft.NET.Common.WCF
{
	/// <summary>
	/// Shared state of the helper's service instances: the running tasks and the shutdown request
	/// that UacHelperBaseApp.Run waits for
	/// </summary>
	public class BaseInterProcessCommunicationServiceWCF
	{
		/// <summary>
		/// Tasks in progress; the helper does not exit while it is above 0
		/// </summary>
		public static int RunningTasksCounter;

		/// <summary>
		/// Set once the client asks the helper to exit
		/// </summary>
		public static volatile bool ClosePending;

		/// <summary>
		/// Context that service actions are sent to; null means they run on the calling thread
		/// </summary>
		public static SynchronizationContext SynchronizationContext { get; set; }
	}
}
