/*
 * Error categories for failures in OCR, PDF handling, licensing, file IO, printing, conversion,
 * invoices, encryption and signing, plus user cancellation. Numbering starts at 20000, so no value
 * overlaps the 0 to 5 range of ErrorCode.
 */
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Timers;

namespace Alvavex.Wrappers
{
    public enum ErrorType { 
        /// <summary>
        /// Only Unknown has an explicit value; each later member takes the next integer, so
        /// HOCRReading is 20001 and TextFormats 20002. Inserting or reordering a member shifts the
        /// value of every member after it.
        /// </summary>
        Unknown = 20000,
        HOCRReading,
        TextFormats,
        HOCRWriting,
        IPLGenericError,
        Runtime,
        PDFCOS,
        PDFParserGeneric,
        License,
        PDFValidationGeneric,
        IOWrite,
        PasswordNotAccepted,
        Unsupported,
        PdFunction,
        IORead,
        JOB,
        LibraryLoad,
        BrewerSettingsReader,
        BrewerConversionErrorGeneric,
        BrewerPropertyError,
        PropertyValueParseError,
        ZUGFeRDXMLGenericError,
        Updator2GenericError,
        AIGenericError,
        IO,
        Printer,
        TextOverlay,
        BrewerApiJobError,
        UserCancel,
        BrewerUILoadError,
        LibJpegError,
        Encryption,
        ImageToolboxComponentLimitReached,
        PdfSemanticError,
        PdfAttachment,
        ImageToolboxSegmentOnlyBackground,
        InvoiceTooboxErrorGeneric,
        InvoiceTooboxErrorValidation,
        InvoiceTooboxErrorSEPA,
        JsonParse,
        SSL,
        Signing,
        CertifictePasswordNotAccepted
    };
}
