/*
 * Interop declarations of the engine's main interface: activation check, initialization that
 * reports whether admin rights or a reboot are needed, driver cleanup that reports a reboot, and
 * access to the media and file-association managers. TypeIdentifier marks these as embedded
 * interop types matched to the engine library's types by scope and name.
 */
namespace EngineLib
{
    using System;
    using System.Runtime.InteropServices;

    public interface IDaemonProEngine
    {
        void CheckActivation(TCheckType checkType, out TCheckingResultInfo pCheckingResultInfo);
        void Initialization(IntPtr WndHandle, out int pAdminRequired, out int pRebootRequired);
        void CleanBUSDrivers(out int pReboot);
        void CleanALL(out int pReboot);
        IMediaManager GetMediaManager();
        IFileAssociationManager GetFileAssociationManager();
    }

    [TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.TCheckType")]
    public enum TCheckType
    {
        Offline
    }

    [TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.TCheckingResultInfo")]
    public struct TCheckingResultInfo
    {
    }
}
