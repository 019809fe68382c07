/*
 * Declares two interop enums marked with TypeIdentifier for type equivalence: the target operating
 * systems for a bootable image, and feature license states numbered 1 to 3.
 */
namespace EngineLib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.BootableImageOS")]
    public enum BootableImageOS
    {
        osWIN,
        osWINTOGO,
        osUbuntu
    }

    [TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.FeatureLicenseStatus")]
    public enum FeatureLicenseStatus
    {
        flsNotActivated = 1,
        flsTrail = 2,
        flsPaid = 3
    }
}
