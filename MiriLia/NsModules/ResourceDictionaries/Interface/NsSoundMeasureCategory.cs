using MiriLia.NsModules.Model.GraphQLCodeGen.Types;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ResourceDictionaries.Interface
{
    /// <summary>
    /// One measure of a cloud sound session as the download lists show it: it can be picked, and
    /// downloaded until its last slice has arrived.
    /// </summary>
    public class NsSoundMeasureCategory : ViewModelBase
    {
        private bool _downloadEnable = true;
        private bool _isSelected;

        public NsSoundMeasureCategory(SoundMeasure measure, string workspaceId)
        {
            Internal = measure;
            WorkspaceId = workspaceId;
        }

        public SoundMeasure Internal { get; }

        public string Name => Internal?.name;

        public string WorkspaceId { get; }

        public bool DownloadEnable { get => _downloadEnable; set { _downloadEnable = value; OnPropertyChanged("DownloadEnable"); } }

        public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged("IsSelected"); } }
    }
}
