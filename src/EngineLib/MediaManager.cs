/*
 * Interop interfaces for preparing removable drives: writing a boot record and a partition,
 * marking a partition bootable, replugging and dismounting volumes, and copying images to or from
 * a drive. The int returns and int flags stand in for status codes and booleans. Long jobs report
 * through an IProgressEvents sink, and CreateBootableFlash also through an
 * IMediaProcessLogHandler, and each takes an async flag.
 */
namespace EngineLib
{
    using System;
    using System.Runtime.InteropServices;

    public interface IMediaManager
    {
        int CreateMBR(string physicalDeviceName, int mbrType, ulong diskSize);
        int CreatePartition(string physicalDeviceName, string driveLetter, string label, int isWindows, string partitionScheme, string bootType, string fileSystem, ulong diskSize);
        int SetMarkerOfBootablePartition(string driveLetter);
        int RePlugVolume(string driveLetter);
        void DismountFS(sbyte letter);
        void CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int isUEFI, int OSIndex, IMediaProcessLogHandler pLogHandler, IProgressEvents pEvents, int async);
        void USBGrabImage(IPhysicalDevice pDevice, IProgressEvents pEvents, string fileName, int nMode, int async);
        void USBWriteImage(IPhysicalDevice pDevice, IProgressEvents pEvents, string fileName, string password, int async);
    }

    /// <summary>
    /// Receives log lines of a job, each tagged with one of the three TMediaProcessLogMessageType
    /// severities.
    /// </summary>
    public interface IMediaProcessLogHandler
    {
        void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType);
    }

    /// <summary>
    /// Callbacks the engine makes during a job. The out-parameter members are how it asks the
    /// client for cancel state, stage counts and typed-in text.
    /// </summary>
    public interface IProgressEvents
    {
        void OnSetProgress(double nPercent);
        void GetIsCanceled(out int pbIsCanceled);
        void OnFinish(int hrResult);
        void SetMaxStages(int nMaxStages);
        void SetCurrentStage(int nStage);
        void GetMaxStages(out int pnMaxStages);
        void GetCurrentStage(out int pnStage);
        void OnProgress(long nCurrentSector, long nTotalPos);
        void OnCheckCancel(out int pvbIsCancel);
        void OnSetLogEvent(string bsLogEvent);
        void OnSetBuferStatus(int nPercent);
        void OnMessageBox(string Message, int MessageType);
        void OnMessageEdit(string Caption, string Label, out string Text, int TextSize, string ImageFile, int IsPassword, out int bRet);
    }

    [TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.TMediaProcessLogMessageType")]
    public enum TMediaProcessLogMessageType
    {
        mplmtInformation,
        mplmtWarning,
        mplmtError
    }
}
