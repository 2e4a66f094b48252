/*
 * Identifies two X and two Y cursors by the indices zero to three.
 */
namespace MiriLia.NsModules.ViewModel
{
    public enum CursorLevel
    {
        X1 = 0,
        X2 = 1,
        Y1 = 2,
        Y2 = 3,
    }
}
