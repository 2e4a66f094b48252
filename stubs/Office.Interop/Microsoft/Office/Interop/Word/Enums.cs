// Stand-in for the Word interop enumerations that the callers name (members called only).
namespace Microsoft.Office.Interop.Word;

public enum WdAlertLevel
{
    wdAlertsNone
}

public enum WdBreakType
{
    wdPageBreak
}

/// <summary>Colours as 0x00BBGGRR; automatic is the document's default colour.</summary>
public enum WdColor
{
    wdColorAutomatic = -16777216,
    wdColorRed = 0x0000FF,
    wdColorGreen = 0x008000,
    wdColorWhite = 0xFFFFFF
}

public enum WdFieldType
{
    wdFieldEmpty,
    wdFieldKeyWord
}

public enum WdFindWrap
{
    wdFindStop
}

public enum WdGoToDirection
{
    wdGoToFirst
}

public enum WdGoToItem
{
    wdGoToPage,
    wdGoToLine,
    wdGoToHeading
}

public enum WdInformation
{
    wdActiveEndPageNumber,
    wdVerticalPositionRelativeToPage
}

public enum WdRelativeHorizontalPosition
{
    wdRelativeHorizontalPositionPage
}

public enum WdRelativeVerticalPosition
{
    wdRelativeVerticalPositionPage
}

public enum WdSaveFormat
{
    wdFormatXMLDocument,
    wdFormatXMLTemplate,
    wdFormatPDF
}

public enum WdUnits
{
    wdCharacter
}
