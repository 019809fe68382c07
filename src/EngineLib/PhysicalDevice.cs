/*
 * Interop view of a physical drive as the engine exposes it. It gives identity strings, SCSI
 * address parts, state, type and symbolic links, and it has eject, load and info refresh.
 * IDeviceInfo, IStringList and the two enums are declared empty, so code here uses only their
 * identity.
 */
namespace EngineLib
{
    using System;
    using System.Runtime.InteropServices;

    public interface IPhysicalDevice
    {
        /// <summary>
        /// The drive letter comes back as a signed byte, and callers such as the media manager cast
        /// it to char.
        /// </summary>
        sbyte GetLetter();
        string GetVendor();
        string GetModel();
        string GetSysName();
        IDeviceInfo GetDeviceInfo(int pSkipMediaInfo);
        string GetDeviceId();
        TypeDeviceState GetState();
        void RefreshDeviceInfo(int pForce);
        string GetId();
        string GetRevision();
        string GetVolumeName();
        int GetTargetId();
        int GetPortNumber();
        int GetPathId();
        int GetLun();
        IStringList GetSymLinks();
        string GetMediaLabel();
        TDeviceTypes GetType();
        string GetDriverName();
        int HasSCSIAddress();
        void Eject();
        void Load();
        int IsDeviceInfoUpToDate();
        void RetrieveAutorunIcon(out IntPtr phIcon);
        int IsPhysicalATAPIDevice();
    }

    public interface IDeviceInfo
    {
    }

    public interface IStringList
    {
    }

    [TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.TypeDeviceState")]
    public enum TypeDeviceState
    {
    }

    [TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.TDeviceTypes")]
    public enum TDeviceTypes
    {
    }
}
