/*
 * Declares integer-coded enumerations for terminal kind, result codes, field color and display
 * mode; they carry no behavior.
 */
namespace UiPath.Terminal.BlueZone
{
    public enum BZTerminalType : int
    {
        BZMainframe = 1,
        BZiSeries = 2,
        BZVT = 3
    }
    /// <summary>
    /// Numbering has gaps (3, 13 to 20, 25 to 27), so casting an integer can give a value that
    /// matches no named member.
    /// </summary>
    public enum ErrorConstants
    {
        whllErrSuccess = 0,
        whllErrNotConnected = 1,
        whllErrBadParameter = 2,
        whllErrBusy = 4,
        whllErrLocked = 5,
        whllErrTruncated = 6,
        whllErrBadPosition = 7,
        whllErrBadOperation = 8,
        whllErrSysError = 9,
        whllErrNotSupported = 10,
        whllErrUnavailable = 11,
        whllErrStopped = 12,
        whllErrOIAUpdated = 21,
        whllErrPSUpdated = 22,
        whllErrAllUpdated = 23,
        whllErrNotFound = 24,
        whllErrZeroLenField = 28        
    }
    public enum BZFieldColors
    {
        /// <summary>
        /// Being zero, None is this type's default value.
        /// </summary>
        FieldColor_None = 0,
        FieldColor_Blue = 1,
        FieldColor_Red = 2,
        FieldColor_Magenta = 3,
        FieldColor_Green = 4,
        FieldColor_Cyan = 5,
        FieldColor_Yellow = 6,
        FieldColor_White = 7
    }
    public enum BZDisplayModes
    {
        /// <summary>
        /// Starts at 2, so the default value 0 names no member.
        /// </summary>
        Standard_24x80 = 2,
        Mode_32x80 = 3,
        Mode_43x80 = 4,
        Mode_27x132 = 5
    }
}
