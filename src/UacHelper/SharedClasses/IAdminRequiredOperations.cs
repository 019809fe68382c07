/*
 * Defines the WCF contract a client calls for disk, partition, formatting, image-writing,
 * mount-point and driver operations, plus the result codes for formatting. SessionMode.Required
 * makes each client proxy hold a session, so that session's IWriteUsbProgressCallback can be
 * called back for progress, cancellation and confirmation.
 */
using DiscSoft.NET.Common.DSEnums;
using DiscSoft.NET.Common.Interfaces;
using EngineLib;
using System.Collections.Generic;
using System.ServiceModel;

namespace UacHelper.SharedClasses
{
    /// <summary>
    /// Returned by FormatDrive and also sent to the client as the argument of AskUserConfirmation,
    /// so both sides must share the same members.
    /// </summary>
    public enum WriteFlashResult
    {
        Succes,
        Failed,
        Failed_VOLUME_IN_USE,
        Failed_ACCESS_DENIED,
        Failed_UAC_REQUEST_DENIED
    }

    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IWriteUsbProgressCallback))]
    public interface IAdminRequiredOperations: IInterProcessCommunicationServiceWCF
    {

        [OperationContract]
        void SendShutdownCommand();

        [OperationContract]
        bool RegisterShellExtensions(bool bRegister);

        [OperationContract]
        bool SetFileAssociations(List<ImageExtensionBase> listImageExtensions);

        [OperationContract]
        bool Initialization(System.IntPtr WndHandle, out int adminRequired, out int rebootRequired);

        [OperationContract]
        int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, ulong diskSize);

        [OperationContract]
        int CreatePartition(string physicalDeviceName, string driveLetter, string label, bool isWindows, string partitionScheme, string bootType, string fileSystem, ulong diskSize);

        [OperationContract]
        int SetMarkerOfBootablePartition(string driveLetter);

        [OperationContract]
        WriteFlashResult FormatDrive(string driveLetter, string fsType, string label, int quickFormat, int clusterSize);

        [OperationContract]
        bool CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int isUEFI, int OSIndex, int async);

        /// <summary>
        /// Both image operations return void, so the client learns any outcome only through the
        /// callback channel.
        /// </summary>
        [OperationContract]
        void USBGrabImage(string discLetter, string fileName, bool async);

        [OperationContract]
        void USBWriteImage(string discLetter, string fileName, string password, bool async);

        [OperationContract]
        GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint);

        [OperationContract]
        GenericUacOperationResult DeleteMountPoint(string mountPoint);

        [OperationContract]
        void InstallBusService();

        /// <summary>
        /// Each out flag travels back to the client in the reply message, so the call blocks until
        /// the service has finished and set it.
        /// </summary>
        [OperationContract]
        void CleanAll(out bool reboot);

        [OperationContract]
        void CleanBUSDrivers(out bool reboot);
    }
}
