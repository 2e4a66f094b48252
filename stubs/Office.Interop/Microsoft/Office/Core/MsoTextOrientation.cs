// Stand-in for Office's Microsoft.Office.Core.MsoTextOrientation (text direction of a new text box).
namespace Microsoft.Office.Core;

public enum MsoTextOrientation
{
    msoTextOrientationHorizontal
}
