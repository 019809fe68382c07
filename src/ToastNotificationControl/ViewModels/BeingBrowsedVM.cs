using System.Windows.Input;
using JalraLia.NET.Common.Utils.Clases;

// ReSharper disable once CheckNamespace
namespace ToastNotificationControl.ViewModels
{
    /// <summary>
    /// Toast telling that a device browses this one; at most one per device id.
    /// </summary>
    public class BeingBrowsedVM : ToastVM
    {
        #region commads

        private RelayCommand _stopBrowsingCommand;

        public ICommand StopBrowsingCommand => _stopBrowsingCommand ?? (_stopBrowsingCommand = new RelayCommand(OnStopBrowsing));

        private RelayCommand _blockDeviceCommand;

        public ICommand BlockDeviceCommand => _blockDeviceCommand ?? (_blockDeviceCommand = new RelayCommand(OnBlockDevice));

        #endregion

        #region private methods

        private void OnStopBrowsing()
        {
            Parent.ToastActionHandler.StopBrowsingMe(DeviceId);
            Parent.RemoveBeingBrowsedToast(DeviceId);
        }

        private void OnBlockDevice()
        {
            Parent.ToastActionHandler.BlockDevice(DeviceId);
            Parent.RemoveBeingBrowsedToast(DeviceId);
        }

        #endregion

        #region protected

        /// <summary>
        /// Closing silences the device, so later browsing by it shows no toast.
        /// </summary>
        protected override void CloseTask()
        {
            Parent.SilentBrowsing.TryAdd(DeviceId, DeviceId);
            Parent.RemoveBeingBrowsedToast(DeviceId);
        }

        #endregion

        #region public methods

        public BeingBrowsedVM(ContainerWindowBaseVM parent, string devId, string devName) : base(parent, devId, devName)
        {
        }

        #endregion
    }
}
