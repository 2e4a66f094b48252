using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>A cloud session before its download, and the span of it to download (the whole session at first).</summary>
    public class PreviewMisuraVM : ViewModelBase
    {
        public PreviewMisuraVM(NoiseStudioVM noiseStudio, NsSoundSession session)
        {
            NoiseStudio = noiseStudio;
            Session = session;
            Filter = new DownloadFilter(session);
        }

        public NoiseStudioVM NoiseStudio { get; }

        public NsSoundSession Session { get; }

        public DownloadFilter Filter { get; }
    }
}
