/*
 * Lists the operations a toast handler implements: opening folders, device authorisation and
 * blocking, and cancelling or resending tasks keyed by ints or interop structs.
 */
using ElriNex;

namespace ToastNotificationControl
{
	public interface IToastActionHandler
	{
		void ShowInFolderByPath(string path);
		void AuthDevice(string devId, int authType, bool isAuthorize, bool isSaveState);
		void CancelTask(TTaskIdent id);
		void CancelBackupTask(TBackupTaskBaseInfo info);
		void ResendTask(int taskId);
		void CancelResend(int taskId);
		void StopBrowsingMe(string devId);
		void BlockDevice(string devId);
	}
}
