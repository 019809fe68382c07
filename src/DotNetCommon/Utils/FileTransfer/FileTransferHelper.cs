using JalraLia.NET.Common.Localization;
using static ElriNex.FileTransfer;

namespace DotNetCommon.Utils.FileTransfer
{
	public static class FileTransferHelper
	{
		/// <summary>
		/// Text of a transfer error, told apart by the side it happened on and led by the device
		/// name where there is one
		/// </summary>
		public static string GetErrorText(DTError error, string devName, bool isSenderError)
		{
			var text = string.Format(DTLocalization.GetString(isSenderError ? 6401 : 6400), (int)error);
			return string.IsNullOrEmpty(devName) ? text : devName + ": " + text;
		}
	}
}
