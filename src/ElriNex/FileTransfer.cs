namespace ElriNex
{
	/// <summary>
	/// Types of the file-transfer service that the toasts take from the host
	/// </summary>
	public static class FileTransfer
	{
		public enum eAuthType
		{
		}

		public struct TaskIdent
		{
			public int taskId;

			public string devId;
		}

		public enum DTError
		{
		}

		public enum DTWarning
		{
			Ok,
			PathErr,
			NotFounndErr,
			FileReadErr
		}
	}
}
