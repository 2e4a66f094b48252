namespace MiriLia.NsUtility;

/// <summary>The legal limit of a time band for a territorial class.</summary>
public class LimiteDiLegge : LimitForClass
{
}
