namespace MiriLia.NsUtility;

/// <summary>
/// Save state of a project, document or element. The callers spell the same state in several
/// ways; each spelling is an alias of one value.
/// </summary>
public enum ModifyStatus
{
    None,
    Unmodified = None,
    UNCHANGED = None,
    Modified,
    MODIFIED = Modified,
    Modificato = Modified,
    Changed = Modified,
    changed = Modified,
    Unsaved = Modified,
    ModifiedCached,
    NewAdded,
    added = NewAdded,
    deleted,
    Canceled,
    Local,
}
