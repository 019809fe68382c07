/*
 * Task toast for a backup, headed by the task name. Its cancel action passes the stored backup
 * info to the host's action handler and then drops the toast by task id.
 */
using ElriNex;

// ReSharper disable once CheckNamespace
namespace ToastNotificationControl.ViewModels
{
    /// <summary>
    /// Toast for a backup task, headed by the task name.
    /// </summary>
    public class BackupTaskVM : TaskVM
    {
        #region private members

        private readonly string _taskName;
        private readonly TBackupTaskBaseInfo _info;

        #endregion

        #region public propertyes

        public override string HeaderText => _taskName;

        #endregion

        #region protected

        protected override void CancelTask()
        {
            // The host gets the cancel before the toast is removed. It receives the stored info
            // rather than the task id.
            Parent.ToastActionHandler.CancelBackupTask(_info);
            Parent.RemoveTask(TaskId);
        }

        #endregion

        #region public methods

        public BackupTaskVM(ContainerWindowBaseVM parent, string devId, int taskId, string devName, string taskName, TBackupTaskBaseInfo info) : base(parent, devId, taskId, devName)
        {
            _taskName = taskName;
            _info = info;
        }

        #endregion
    }
}
