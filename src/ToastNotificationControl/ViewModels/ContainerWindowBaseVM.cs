/*
 * Keeps the collection of toast view models for a notification container, and creates, updates and
 * removes them as auth, transfer, backup and browsing events arrive. Each toast is found in Toasts
 * by task id, or by device id plus toast kind, so a repeated event updates the existing toast
 * instead of adding a second one. Additions run through the main dispatcher and removals are
 * queued with BeginInvoke. Each change then raises Toasts and Height notifications and fires
 * OnTasksChanged with the current count. SilentTasks and SilentBrowsing suppress toasts for the
 * ids they contain, and subclasses supply the page controls through the abstract factory methods.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.ViewModel.BindableBase;
using ElriNex;
using DotNetCommon.Utils;
using DotNetCommon.Utils.FileTransfer;
using static ElriNex.FileTransfer;
using System.Windows;
using ToastNotificationControl.Views;

// ReSharper disable once CheckNamespace
namespace ToastNotificationControl.ViewModels
{
    public abstract class ContainerWindowBaseVM : ZBindableBase
    {
        public IToastActionHandler ToastActionHandler;
        public ObservableCollection<ToastVM> Toasts { get; }

        /// <summary>
        /// Keyed by task id; only the keys are read here. OnTaskStarted skips a task found in it,
        /// and OnTaskFinished removes the entry before showing a toast anyway.
        /// </summary>
        public ConcurrentDictionary<int, int> SilentTasks { get; }

        /// <summary>
        /// Keyed by device id; OnBeingBrowsed creates no toast for a device listed here.
        /// </summary>
        public ConcurrentDictionary<string, string> SilentBrowsing { get; }

        /// <summary>
        /// Receives the number of toasts left after an add or remove, e.g. zero after the last
        /// toast is removed.
        /// </summary>
        public delegate void NoTasksHandler(int tasksCount);
        public event NoTasksHandler OnTasksChanged;

        public ContainerWindowBaseVM()
        {
            Toasts = new ObservableCollection<ToastVM>();
            SilentTasks = new ConcurrentDictionary<int, int>();
            SilentBrowsing = new ConcurrentDictionary<string, string>();
        }

        /// <summary>
        /// Computed from the toast count at 204 per toast, capped at 680. For example, 0 toasts
        /// give 0, 3 give 612, and 4 give 816, which is capped to 680. There is no backing field,
        /// so every add or remove must raise a change notification for Height explicitly.
        /// </summary>
        public int Height
        {
            get
            {
                int cnt = 0;

                if (Toasts.Count > 0)
                {
                    cnt = Toasts.Count * 204;
                }

                if (cnt >= 680)
                {
                    cnt = 680;
                }

                return cnt;
            }
        }


        public void DisplayAuthToast(string devId, string devName, string ip, FileTransfer.eAuthType authType)
        {
            // At most one auth toast exists per device and auth type; a repeated request reuses
            // it.
            var authVm = Toasts.FirstOrDefault(vm => vm.DeviceId == devId && vm is AuthVM && ((AuthVM)vm).AuthType == authType) as AuthVM;

            if (authVm == null)
            {
                authVm = new AuthVM(this, devId, devName, ip, authType);
                // The Add goes through the main dispatcher because ObservableCollection raises its
                // change notifications on the thread that modifies it.
                ThreadHelper.ExecuteInMainDispatcher(() =>  { Toasts.Add(authVm); }, true);
                OnPropertyChanged(nameof(Toasts));
                OnPropertyChanged(nameof(Height));
                ThreadHelper.ExecuteInMainDispatcher(() => { OnTasksChanged?.Invoke(Toasts.Count); }, true);
            }
            else
            {
                // The counter tracks outstanding requests. CancelAuth removes the toast only when
                // it drops back to zero, and the early return leaves the existing page in place.
                ++authVm.AuthRequests;
                return;
            }

            authVm.Content = new AuthPage();
        }

        public void CancelAuth(string devId, string devName, FileTransfer.eAuthType authType)
        {
            var authVm = Toasts.FirstOrDefault(vm => vm.DeviceId == devId && vm is AuthVM && ((AuthVM)vm).AuthType == authType) as AuthVM;

            if (authVm != null)
            {
                authVm.AuthRequests--;
                // Only an exact zero triggers removal.
                if (authVm.AuthRequests == 0)
                {
                    // Removal is queued asynchronously. The notifications and the count event run
                    // inside the same queued action, so they see the collection after the removal.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Toasts.Remove(authVm);
                        OnPropertyChanged(nameof(Toasts));
                        OnPropertyChanged(nameof(Height));
                        OnTasksChanged?.Invoke(Toasts.Count);
                    }));
                }
            }
        }

        /// <summary>
        /// Creates a sending toast with the preparing page. When a toast with this task id already
        /// exists, nothing changes.
        /// </summary>
        public void OnTaskPreparation(TaskIdent id, string devName)
        {
            // if already prepearing send toast does nothing
            var taskVm = Toasts.FirstOrDefault(vm => vm.TaskId == id.taskId) as TaskVM;

            if (taskVm == null)
            {
                taskVm = new TaskVM(this, id.devId, id.taskId, devName);
                ThreadHelper.ExecuteInMainDispatcher(() =>  {  Toasts.Add(taskVm); }, true);
                OnPropertyChanged(nameof(Toasts));
                OnPropertyChanged(nameof(Height));
                ThreadHelper.ExecuteInMainDispatcher(() => { OnTasksChanged?.Invoke(Toasts.Count); }, true);

                taskVm.Content = CreatePrepearingPage();
                // Preparation is only shown for outgoing transfers, so the direction is fixed to
                // sending here.
                taskVm.IsSend = true;
            }
        }

        public void OnTaskStarted(TaskIdent id, string devName, int fileCnt, bool isSending)
        {
            var taskVm = Toasts.FirstOrDefault(vm => vm.TaskId == id.taskId) as TaskVM;

            if (taskVm == null)
            {
                // A silent task gets no toast at start, and OnTaskProgress then finds nothing to
                // update. OnTaskFinished still creates a toast for it.
                if (SilentTasks.TryGetValue(id.taskId, out _))
                {
                    return;
                }

                taskVm = new TaskVM(this, id.devId, id.taskId, devName);
                ThreadHelper.ExecuteInMainDispatcher(() =>  { Toasts.Add(taskVm); }, true);
                OnPropertyChanged(nameof(Toasts));
                OnPropertyChanged(nameof(Height));
                ThreadHelper.ExecuteInMainDispatcher(() => { OnTasksChanged?.Invoke(Toasts.Count); }, true);
                
            }

            // The page and counters are reset even when a preparing toast already existed,
            // switching it to the progress view. The counter starts as "0 of N".
            taskVm.Content = CreateProgressPage();
            taskVm.IsSend = isSending;
            taskVm.FileCount = fileCnt;
            taskVm.Message = DTLocalization.GetString(6315);
            taskVm.ProgressNumberOf = "0 of " + taskVm.FileCount;
            taskVm.Header = DTLocalization.GetString(6239);
        }

        /// <summary>
        /// Progress for a task without a toast is dropped.
        /// </summary>
        public void OnTaskProgress(int taskId, TTaskProgressInfo progress)
        {
            var taskVm = Toasts.FirstOrDefault(vm => vm.TaskId == taskId) as TaskVM;

            if (taskVm != null)
            {
                taskVm.CurFileName = progress.bsCurrFileName;
                taskVm.CurFilePath = progress.bsCurrFilePath;
                taskVm.TaskProgress = progress.percentage;
                // Overwrites the "0 of N" counter set by OnTaskStarted, e.g. "3 of 10".
                taskVm.ProgressNumberOf = progress.currentFileNumb + " of " + progress.filesNumb;
                taskVm.StatusText = GeneralUtils.HumanReadableBytes(progress.speedBytesSec, true) + "/s";
            }
        }

        /// <summary>
        /// Finishes a task toast, creating one if none was shown. The result message comes from the
        /// error code for backup toasts, and from the log summary for the others.
        /// </summary>
        public void OnTaskFinished(TaskIdent id, int err, bool repeat, List<TaskVM.LogEntry> logs, string devName, int fileCount)
        {
            var taskVm = Toasts.FirstOrDefault(vm => vm.TaskId == id.taskId) as TaskVM;

            if (taskVm == null)
            {
                // The silent mark is cleared so the task no longer counts as silent; the finished
                // toast is then shown regardless.
                SilentTasks.TryRemove(id.taskId, out _);

                // no UI for this task, create new
                taskVm = new TaskVM(this, id.devId, id.taskId, devName);
                // FileCount must be set here because OnTaskStarted never ran for this toast, and
                // GetTaskFinishedText subtracts from it.
                taskVm.FileCount = fileCount;
                ThreadHelper.ExecuteInMainDispatcher(() => { Toasts.Add(taskVm); }, true);
                OnPropertyChanged(nameof(Toasts));
                OnPropertyChanged(nameof(Height));
                ThreadHelper.ExecuteInMainDispatcher(() => { OnTasksChanged?.Invoke(Toasts.Count); }, true);
            }

            taskVm.IsFinished = true;
            taskVm.TaskFinishTime = DateTime.Now.ToString();
            taskVm.Content = CreateFinishPage(repeat);
            taskVm.Header = DTLocalization.GetString(6136);

            // Backup toasts get a success string or the error text. Other tasks get a summary
            // built from the log entries.
            if (taskVm is BackupTaskVM)
                taskVm.Message = (err == 0) ? DTLocalization.GetString(4375) : FileTransferHelper.GetErrorText((DTError)err, devName, false);
            else
                taskVm.Message = GetTaskFinishedText(taskVm, logs, err, false);

            taskVm.LogEntries = logs;
            taskVm.RepeatTask = repeat;
        }

        /// <summary>
        /// Only updates a backup toast that already exists and never creates one. Unlike
        /// OnTaskFinished, it stores no log entries or repeat flag.
        /// </summary>
        public void OnBackupTaskFinished(int taskID, int err, string devName)
        {
            var backupVm = Toasts.FirstOrDefault(vm => vm.TaskId == taskID) as BackupTaskVM;

            if (backupVm == null)
                return;

            backupVm.IsFinished = true;
            backupVm.TaskFinishTime = DateTime.Now.ToString();
            backupVm.Content = CreateFinishPage(false);
            backupVm.Header = DTLocalization.GetString(6136);
            backupVm.Message = err == 0 ? DTLocalization.GetString(4375) : FileTransferHelper.GetErrorText((DTError)err, devName, false);
        }

        public void OnBeingBrowsed(string devId, string devName)
        {
            // At most one being-browsed toast exists per device.
            var browseVm = Toasts.FirstOrDefault(vm => vm.DeviceId == devId && vm is BeingBrowsedVM) as BeingBrowsedVM;

            if (browseVm == null)
            {
                if (SilentBrowsing.TryGetValue(devId, out _))
                {
                    return;
                }

                browseVm = new BeingBrowsedVM(this, devId, devName);
                ThreadHelper.ExecuteInMainDispatcher(() => { Toasts.Add(browseVm); }, true);
                OnPropertyChanged(nameof(Toasts));
                OnPropertyChanged(nameof(Height));
                ThreadHelper.ExecuteInMainDispatcher(() => { OnTasksChanged?.Invoke(Toasts.Count); }, true);

                browseVm.Content = new BeingBrowsedPage();
            }
        }

        public void OnAuthWarningToast(string devId, string devName)
        {
            // At most one message toast exists per device; MessageVM closes it through
            // RemoveAuthWarningToast.
            var msgVm = Toasts.FirstOrDefault(vm => vm.DeviceId == devId && vm is MessageVM) as MessageVM;

            if (msgVm == null)
            {
                msgVm = new MessageVM(this, devId, devName);
                ThreadHelper.ExecuteInMainDispatcher(() => { Toasts.Add(msgVm); }, true);
                OnPropertyChanged(nameof(Toasts));
                OnPropertyChanged(nameof(Height));
                ThreadHelper.ExecuteInMainDispatcher(() => { OnTasksChanged?.Invoke(Toasts.Count); }, true);

                msgVm.Content = new MessagePage();
            }
        }

        /// <summary>
        /// Creates a progress toast for a backup task unless one with this task id already exists.
        /// The toast is created with an empty device id.
        /// </summary>
        public void DisplayBackupToast(TBackupTaskBaseInfo info, int taskId, string devName, string taskName)
        {
            // if already preparing send toast does nothing
            var taskVm = Toasts.FirstOrDefault(vm => vm.TaskId == taskId) as BackupTaskVM;

            if (taskVm == null)
            {
                taskVm = new BackupTaskVM(this, "", taskId, devName, taskName, info);
                ThreadHelper.ExecuteInMainDispatcher(() => { Toasts.Add(taskVm); }, true);
                OnPropertyChanged(nameof(Toasts));
                OnPropertyChanged(nameof(Height));
                ThreadHelper.ExecuteInMainDispatcher(() => { OnTasksChanged?.Invoke(Toasts.Count); }, true);
                
                taskVm.Content = CreateProgressPage();
                taskVm.IsSend = true;
            }
        }

        /// <summary>
        /// Swaps the toast's page to the log view on the main dispatcher; the toast stays in
        /// Toasts.
        /// </summary>
        public void ShowLog(TaskVM task)
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                task.Content = new LogPage();
            }, true);
        }

        /// <summary>
        /// Shows the finish page without the repeat option on an auth toast.
        /// </summary>
        public void ShowTaskFinished(AuthVM task)
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                task.Content = CreateFinishPage(false);
            }, true);
        }

        public void RemoveTask(int taskId)
        {
            // Matches only toasts of the TaskVM kind with this id.
            var taskToRemove = Toasts.FirstOrDefault(t => t.TaskId == taskId && t is TaskVM);
            if (taskToRemove != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Toasts.Remove(taskToRemove);
                    OnPropertyChanged(nameof(Height));
                    OnPropertyChanged(nameof(Toasts));
                    OnTasksChanged?.Invoke(Toasts.Count);
                }));
            }
            
        }

        /// <summary>
        /// Clears every toast in one step on the calling thread rather than through the dispatcher,
        /// then raises the same notifications as the single-item removals.
        /// </summary>
        public void RemoveAllFinishedTasks()
        {
            Toasts.Clear();
            OnPropertyChanged(nameof(Height));
            OnPropertyChanged(nameof(Toasts));
            OnTasksChanged?.Invoke(Toasts.Count);
        }

        public void RemoveBeingBrowsedToast(string devId)
        {
            // Matches the being-browsed toast of this device only, leaving its other toasts in
            // place.
            var toastToRemove = Toasts.FirstOrDefault(t => t.DeviceId == devId && t is BeingBrowsedVM);
            if (toastToRemove != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Toasts.Remove(toastToRemove);
                    OnPropertyChanged(nameof(Toasts));
                    OnPropertyChanged(nameof(Height));
                    OnTasksChanged?.Invoke(Toasts.Count);
                }));
            }
        }

        public void RemoveAuthWarningToast(string devId)
        {
            // Matches the message toast of this device only.
            var toastToRemove = Toasts.FirstOrDefault(t => t.DeviceId == devId && t is MessageVM);
            if (toastToRemove != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Toasts.Remove(toastToRemove);
                    OnPropertyChanged(nameof(Toasts));
                    OnPropertyChanged(nameof(Height));
                    OnTasksChanged?.Invoke(Toasts.Count);
                }));
            }
        }

        public void RemoveAuthToast(string devId, FileTransfer.eAuthType type)
        {
            // Matches on device and auth type, so another auth type's toast for the same device
            // stays.
            var toastToRemove = Toasts.FirstOrDefault(t => t.DeviceId == devId && t is AuthVM && ((AuthVM)t).AuthType == type);
            if (toastToRemove != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Toasts.Remove(toastToRemove);
                    OnPropertyChanged(nameof(Toasts));
                    OnPropertyChanged(nameof(Height));
                    OnTasksChanged?.Invoke(Toasts.Count);
                }));
            }
        }

        /// <summary>
        /// Builds the finish summary. Log entries of type NoError or Warning count as skipped, and
        /// success is FileCount minus skipped. With FileCount 10 and two Warning entries, skipped
        /// is 2 and success is 8. A zero result gives the formatted count string with (2, 10). A
        /// nonzero result gives the error text, with that count string appended only when both
        /// success and skipped are nonzero.
        /// </summary>
        private string GetTaskFinishedText(TaskVM taskVM, List<TaskVM.LogEntry> logs, int taskResult, bool isReceive)
        {
            string result;

            int skipped = logs.Where(item => item.Type == TaskVM.LogEntry.ErrorType.NoError || 
                                             item.Type == TaskVM.LogEntry.ErrorType.Warning).Count();

            int success = taskVM.FileCount - skipped;

            if (taskResult != 0)
            {
                result = FileTransferHelper.GetErrorText((DTError)taskResult, taskVM.DeviceName, false);

                if ((success != 0) && (skipped != 0))
                {
                    // The only caller passes isReceive false, so the sending string is chosen.
                    string taskString = isReceive ? DTLocalization.GetString(6265) : DTLocalization.GetString(6228);
                    var concatStr = string.Format(taskString, skipped, taskVM.FileCount);
                    result += " " + concatStr;
                }
            }
            else
            {
                string taskString = isReceive ? DTLocalization.GetString(6265) : DTLocalization.GetString(6228);
                result = string.Format(taskString, skipped, taskVM.FileCount);
            } 

            return result;
        }

        /// <summary>
        /// Subclasses supply the page controls that the methods above assign to each toast's
        /// Content.
        /// </summary>
        protected abstract UserControl CreateFinishPage(bool repeat);
        protected abstract UserControl CreatePrepearingPage();
        protected abstract UserControl CreateProgressPage();
        protected abstract UserControl CreateTaskView();
    }
}
