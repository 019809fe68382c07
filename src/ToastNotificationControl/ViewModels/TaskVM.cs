/*
 * Holds the state of one transfer toast, whose page in Content the container view model replaces
 * as the task moves from preparing to progress to finish, while it pushes progress text, counts
 * and logs into these properties. The show-in-folder and retry flags are worked out from the
 * current page, the send direction, the finish state and the log entries. The commands pass user
 * actions to the parent's ToastActionHandler or back to the parent. Closing a toast while it is
 * preparing or in progress adds its id to the parent's SilentTasks, so a later start event does
 * not bring it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using ElriNex;
using ToastNotificationControl.Utils;
using ToastNotificationControl.Views;

// ReSharper disable once CheckNamespace
namespace ToastNotificationControl.ViewModels
{
    /// <summary>
    /// Toast for a single transfer task, moving through preparing, progress and finish pages via
    /// Content.
    /// </summary>
    public class TaskVM : ToastVM
    {
        #region private members

        private string _header;
        private string _taskCreationTime;
        private string _taskFinishTime;
        private string _curFileName;
        private string _curFilePath;
        private int _taskProgress;
        private string _progressNumberOf;
        /// <summary>
        /// Starts as an empty list so that IsLogAvailable and IsShowInFolderVisible can read it
        /// before a finish event assigns the real logs.
        /// </summary>
        private List<LogEntry> _logEntries = new List<LogEntry>();
        /// <summary>
        /// Also decides whether CloseTask cancels a pending resend.
        /// </summary>
        private bool _repeatTask = false;
        private bool _isLogsOpened;
        private bool _isFinished;

        #endregion

        #region public proedures
        /// <summary>
        /// A plain property with no change notification; the parent uses it for the "0 of N" text
        /// and subtracts the skipped log entries from it to get the success count.
        /// </summary>
        public int FileCount { get; set; }

        /// <summary>
        /// Defaults to the device name; it is virtual so a subclass can show other text.
        /// </summary>
        public virtual string HeaderText => DeviceName;

        /// <summary>
        /// The constructor sets it to the initial message, and the parent replaces it with
        /// localized text when the task starts and again when it finishes.
        /// </summary>
        public string Header { get => _header; set => SetProperty(ref _header, value); }

        /// <summary>
        /// Stored as text from DateTime.Now.ToString(), so its format follows the current culture.
        /// </summary>
        public string TaskCreationTime
        {
            get => _taskCreationTime;
            set { if (SetProperty(ref _taskCreationTime, value)) { OnPropertyChanged(nameof(TaskCreationTime)); } }
        }

        public string TaskFinishTime
        {
            get => _taskFinishTime;
            set { if (SetProperty(ref _taskFinishTime, value)) { OnPropertyChanged(nameof(TaskFinishTime)); } }
        }

        public string CurFileName { get => _curFileName; set => SetProperty(ref _curFileName, value); }

        public string CurFilePath { get => _curFilePath; 
            // Path changes affect whether the show-in-folder button appears.
            set { if (SetProperty(ref _curFilePath, value)) { OnPropertyChanged(nameof(IsShowInFolderVisible)); } } }

        public int TaskProgress
        {
            get => _taskProgress;
            // Keeps the "N%" text in step with the numeric progress.
            set { if (SetProperty(ref _taskProgress, value)) { OnPropertyChanged(nameof(TaskProgressText)); } }
        }

        /// <summary>
        /// For example, a progress of 45 gives "45%".
        /// </summary>
        public string TaskProgressText => TaskProgress + "%";
        
        /// <summary>
        /// The parent builds this text, for example "3 of 10" from the progress counters.
        /// </summary>
        public string ProgressNumberOf { get => _progressNumberOf; set => SetProperty(ref _progressNumberOf, value); }

        public List<LogEntry> LogEntries
        {
            get => _logEntries;
            set
            {
                // Raised even when the list is unchanged, so IsLogAvailable is refreshed on every
                // assignment.
                SetProperty(ref _logEntries, value);
                OnPropertyChanged(nameof(IsLogAvailable));
            }
        }

        public bool RepeatTask { get => _repeatTask; set => SetProperty(ref _repeatTask, value); }

        /// <summary>
        /// False while the list is empty, which is the case until a finish event supplies logs.
        /// </summary>
        public bool IsLogAvailable => LogEntries.Count > 0;

        /// <summary>
        /// Preparing and backup toasts set this to true, and a start event sets it from its sending
        /// flag; it decides between the show-in-folder and retry buttons.
        /// </summary>
        public bool IsSend { get; set; }

        /// <summary>
        /// Only for receiving tasks: shown during progress, or after finishing when at least one
        /// file logged NoError or Warning.
        /// </summary>
        public bool IsShowInFolderVisible
        {
            get
            {
                if (string.IsNullOrEmpty(CurFilePath))
                {
                    return false;
                }

                if (Content is ProgressPage && !IsSend)
                {
                    return true;
                }

                if (IsFinished && !IsSend)
                {
                    // For example, a finished receive whose logs hold only Error entries keeps the
                    // button hidden.
                    return LogEntries.Any((le) => { return le.Type == LogEntry.ErrorType.NoError || le.Type == LogEntry.ErrorType.Warning; });
                }

                return false;
            }
        }

        /// <summary>
        /// Retry is offered only for sending tasks on the finish page that are marked repeatable.
        /// </summary>
        public bool IsRetryVisible => (Content is FinishPage && IsSend && _repeatTask);

        public bool IsLogsOpened
        {
            get => _isLogsOpened;
            set
            {
                // Returning on an equal value means PropertyChanged fires only on a real change.
                if (Equals(_isLogsOpened, value))
                {
                    return;
                }

                _isLogsOpened = value;
                OnPropertyChanged(nameof(IsLogsOpened));
            }
        }

        public bool IsFinished { get => _isFinished; set => SetProperty(ref _isFinished, value); }

        #endregion

        #region public proedures

        /// <summary>
        /// Message starts as a localized string and Header copies it; the parent replaces both on
        /// start and finish. The creation time is recorded here.
        /// </summary>
        public TaskVM(ContainerWindowBaseVM parent, string devId, int taskId, string devName) : base(parent, devId, devName)
        {
            TaskId = taskId;
            Message = DTLocalization.GetString(6238);
            Header = Message;
            TaskCreationTime = DateTime.Now.ToString();
        }

        #endregion

        #region public class

        /// <summary>
        /// One log row per file in the finish log, with an icon and a severity order.
        /// </summary>
        public class LogEntry : IComparable
        {
            /// <summary>
            /// CompareTo and the parent compare these by their underlying values, so NoError &lt;
            /// Warning &lt; Error, and reordering the members changes the sorting.
            /// </summary>
            public enum ErrorType
            {
                NoError,
                Warning,
                Error
            }

            public LogEntry(string path, string err, ErrorType type)
            {
                Path = path;
                ErrorText = err;
                Type = type;
            }

            public string Path { get; set; }
            public string ErrorText { get; set; }
            public ErrorType Type { get; set; }

            /// <summary>
            /// Looked up from the application resources on each read; if the resource is missing or
            /// is not an ImageSource, the result is null.
            /// </summary>
            public ImageSource Icon
            {
                get
                {
                    if (Type == ErrorType.NoError)
                        return Application.Current.TryFindResource("NetDeviceLogOk") as ImageSource;

                    if (Type == ErrorType.Warning)
                        return Application.Current.TryFindResource("NetDeviceLogWarning") as ImageSource;

                    // Error, and any value other than the two above, gets the failed icon.
                    return Application.Current.TryFindResource("NetDeviceLogFailed") as ImageSource;
                }
            }

            /// <summary>
            /// Orders by severity descending: Error sorts before Warning before NoError. Throws if
            /// obj is not a LogEntry.
            /// </summary>
            public int CompareTo(object obj)
            {
                var newData = obj as LogEntry;

                // For example, this entry is a Warning and obj is an Error: Error is greater, so
                // the method returns 1 and this entry sorts after the other.
                if (newData.Type > Type)
                    return 1;

                if (Type > newData.Type)
                    return -1;

                return 0;
            }
        }
        #endregion

        #region commads

        private RelayCommand _showInFolderByPath;

        /// <summary>
        /// Each command is created on its first read and then cached in its field.
        /// </summary>
        public ICommand ShowInFolderByPathCommand => _showInFolderByPath ?? (_showInFolderByPath = new RelayCommand(ShowInFolderByPath));


        private RelayCommand _showLog;

        public ICommand ShowLogCommand => _showLog ?? (_showLog = new RelayCommand(ShowLog));


        private RelayCommand _retryTask;

        public ICommand RetryTaskCommand => _retryTask ?? (_retryTask = new RelayCommand(RetryTask));


        private RelayCommand _cancelTask;

        public ICommand CancelTaskCommand => _cancelTask ?? (_cancelTask = new RelayCommand(CancelTask));


        #endregion

        #region commands methods

        private void ShowInFolderByPath()
        {
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                Parent.ToastActionHandler.ShowInFolderByPath(CurFilePath);
            }, true);
        }

        private void ShowLog()
        {
            // The parent replaces Content with a LogPage on the UI thread.
            Parent.ShowLog(this);
        }

        private void RetryTask()
        {
            // Only asks the handler to resend; the toast stays as it is.
            Parent.ToastActionHandler.ResendTask(TaskId);
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Notifies the handler before removing the toast; the removal itself is queued to the UI
        /// dispatcher.
        /// </summary>
        protected virtual void CancelTask()
        {
            TTaskIdent id;
            id.bsDevId = DeviceId;
            id.taskId = TaskId;
            Parent.ToastActionHandler.CancelTask(id);
            // The handler is told before the toast is removed from the list.
            Parent.RemoveTask(TaskId);
        }

        /// <summary>
        /// Closing an active task hides it without stopping it, and the silence mark keeps later
        /// start events from reopening it; closing a repeatable finished task cancels the pending
        /// resend.
        /// </summary>
        protected override void CloseTask()
        {
            if (Content is PreparingPage || Content is ProgressPage)
            {
                // Only the presence of the key matters to lookups; the value is the task id
                // itself.
                Parent.SilentTasks.AddOrUpdate(TaskId, TaskId, (s, s1) => TaskId);
            }
            else if (Content is FinishPage && _repeatTask)
            {
                Parent.ToastActionHandler.CancelResend(TaskId);
            }

            // The toast is removed for every page, including a finish page that is not repeatable.
            Parent.RemoveTask(TaskId);
        }
        #endregion
    }
}
