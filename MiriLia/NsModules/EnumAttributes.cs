namespace MiriLia.NsModules;

public static class EnumAttributes
{
    /// <summary>The attribute of type T on the enum member (null when it has none).</summary>
    public static T GetAttributeOfType<T>(this Enum value) where T : Attribute =>
        value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(T), false).FirstOrDefault() as T;
}
