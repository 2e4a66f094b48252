using MiriLia.NsModules.NsIsolation;

namespace MiriLia.NsModules.Interfaces
{
    /// <summary>What holds insulation indexes: a partition (all its positions together) or a source position.</summary>
    public interface IIndexesContainer
    {
        /// <summary>The indexes in the bands they were measured in.</summary>
        IndexesValues Indexes { get; }
        /// <summary>The same indexes in octave bands.</summary>
        IndexesValues IndexesOct { get; }
    }
}
