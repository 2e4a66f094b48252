using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>A source position as the measurement windows show it: its partition and name.</summary>
public class SourcePositionView : ViewModelBase
{
    public SourcePositionView(SourcePosition position)
    {
        Position = position;
    }

    public SourcePosition Position { get; }

    public string Display => $"{Position.Partition?.Display} => {Position.Name}";
}
