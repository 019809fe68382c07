/*
 * Toast view model that shows a localized message about one device. Its OK command closes the
 * toast by asking the parent container to remove that device's auth-warning toast.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;

// ReSharper disable once CheckNamespace
namespace ToastNotificationControl.ViewModels
{
    class MessageVM : ToastVM
    {
        #region commads

        private RelayCommand _okCommand;

        /// <summary>
        /// The command is created on first access and cached in the field.
        /// </summary>
        public ICommand OKCommand => _okCommand ?? (_okCommand = new RelayCommand(OnOKCommand));

        #endregion

        #region private methods

        private void OnOKCommand()
        {
            CloseTask();
        }

        #endregion

        #region protected 

        protected override void CloseTask()
        {
            Parent.RemoveAuthWarningToast(DeviceId);
        }

        #endregion

        #region public methods

        public MessageVM(ContainerWindowBaseVM parent, string devId, string devName) : base(parent, devId, devName)
        {
            // The device name is substituted by a plain text replace of "{0}" rather than
            // string.Format.
            Message = DTLocalization.GetString(6634).Replace("{0}", devName);
        }

        #endregion
    }
}
