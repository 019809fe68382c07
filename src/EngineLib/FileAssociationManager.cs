/*
 * Engine interface that reports and toggles file associations for the listed image formats, with
 * int flags in place of booleans.
 */
namespace EngineLib
{
    using System.Runtime.InteropServices;

    public interface IFileAssociationManager
    {
        int IsFileAssociated(SupportedFileType fileType);
        int EnableFileAssociation(SupportedFileType fileType, int enable);
    }

    [TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.SupportedFileType")]
    public enum SupportedFileType
    {
        sftISO,
        sftMDS,
        sftMDX,
        sftNRG,
        sftCUE
    }
}
