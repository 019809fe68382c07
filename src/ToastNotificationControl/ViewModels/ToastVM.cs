/*
 * Holds the state that every toast shares: the parent container, the page shown in Content, and
 * device, task, status and message text, each setting raising change notification through
 * SetProperty. CloseTaskCommand is created on first use and calls the virtual CloseTask, which
 * subclasses override to give closing its meaning.
 */
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.ViewModel.BindableBase;

// ReSharper disable once CheckNamespace
namespace ToastNotificationControl.ViewModels
{
    /// <summary>
    /// Common state for every popup: device, task id, shown page and message.
    /// </summary>
    public class ToastVM : ZBindableBase
    {
        #region private members

        private System.Windows.Controls.UserControl _content;
        private string _deviceId;
        private string _deviceName;
        private int _taskId;
        private string _statusText;
        private string _message;
        /// <summary>
        /// Starts at 1 because an auth toast is created for its first request.
        /// </summary>
        private int _authRequests = 1;

        #endregion

        #region public propertyes

        /// <summary>
        /// Subclasses reach the container's action handler, silence sets and removal methods
        /// through this.
        /// </summary>
        public ContainerWindowBaseVM Parent { get; set; }

        /// <summary>
        /// The container replaces this page as the toast changes state, and TaskVM reads its type
        /// to decide which buttons to show.
        /// </summary>
        public System.Windows.Controls.UserControl Content { get => _content; set => SetProperty(ref _content, value); }

        public string DeviceId { get => _deviceId; set => SetProperty(ref _deviceId, value); }

        public string DeviceName { get => _deviceName; set => SetProperty(ref _deviceName, value); }

        /// <summary>
        /// Stays 0 unless a subclass sets it, as TaskVM does in its constructor.
        /// </summary>
        public int TaskId { get => _taskId; set => SetProperty(ref _taskId, value); }

        public string StatusText { get => _statusText; set => SetProperty(ref _statusText, value); }

        public string Message { get => _message; set => SetProperty(ref _message, value); }

        /// <summary>
        /// The container raises this on a repeated auth request and lowers it on a cancel, removing
        /// the toast when it reaches zero.
        /// </summary>
        public int AuthRequests { get => _authRequests; set => SetProperty(ref _authRequests, value); }

        #endregion


        #region public procedures

        public ToastVM(ContainerWindowBaseVM parent, string devID, string devName)
        {
            DeviceName = devName;
            Parent = parent;
            DeviceId = devID;
        }

        #endregion

        #region commads

        private RelayCommand _closeTask;

        public ICommand CloseTaskCommand => _closeTask ?? (_closeTask = new RelayCommand(CloseTask));
        #endregion

        /// <summary>
        /// No-op by default; subclasses decide what closing means.
        /// </summary>
        protected virtual void CloseTask() {}
    }
}
