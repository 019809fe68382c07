using System.Windows.Input;
using ElriNex;
using JalraLia.NET.Common.Utils.Clases;

// ReSharper disable once CheckNamespace
namespace ToastNotificationControl.ViewModels
{
    /// <summary>
    /// Toast asking whether a device may connect; at most one per device id and auth type.
    /// </summary>
    public class AuthVM : ToastVM
    {
        #region private members

        private bool _isSaveState;

        #endregion

        #region public propertyes

        public FileTransfer.eAuthType AuthType { get; }

        public string Ip { get; }

        /// <summary>
        /// Asks the host to remember the answer for this device.
        /// </summary>
        public bool IsSaveState { get => _isSaveState; set => SetProperty(ref _isSaveState, value); }

        #endregion

        #region commads

        private RelayCommand _authorizeCommand;

        public ICommand AuthorizeCommand => _authorizeCommand ?? (_authorizeCommand = new RelayCommand(() => Answer(true)));

        private RelayCommand _declineCommand;

        public ICommand DeclineCommand => _declineCommand ?? (_declineCommand = new RelayCommand(() => Answer(false)));

        #endregion

        #region private methods

        private void Answer(bool isAuthorize)
        {
            Parent.ToastActionHandler.AuthDevice(DeviceId, (int)AuthType, isAuthorize, IsSaveState);
            Parent.RemoveAuthToast(DeviceId, AuthType);
        }

        #endregion

        #region public methods

        public AuthVM(ContainerWindowBaseVM parent, string devId, string devName, string ip, FileTransfer.eAuthType authType) : base(parent, devId, devName)
        {
            Ip = ip;
            AuthType = authType;
        }

        #endregion
    }
}
