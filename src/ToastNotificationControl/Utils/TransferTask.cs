/*
 * Holds one transfer's byte totals, pending flag, device name, file count and log entries;
 * LogEntry comes from TaskVM.
 */
using System.Collections.Generic;

using static ToastNotificationControl.ViewModels.TaskVM;


namespace ToastNotificationControl.Utils
{
	public class TransferTask
	{
		public TransferTask(string name = "")
		{
			deviceName = name;
			// Creating the list here means logs starts empty rather than null.
			logs = new List<LogEntry>();
		}

		public ulong Size { get; set; }
		public ulong CurrentlyTransferred { get; set; }
		public bool IsPending { get; set; }
		public string deviceName;
		public int FileCount { get; set; }
		public List<LogEntry> logs;
	}
}
