namespace MiriLia.NsModules.View
{
    /// <summary>The time band dialog over FasciaOrariaVM.</summary>
    public partial class FasciaOrariaView : ResourceDictionaries.View.OkCancelWindow
    {
        public FasciaOrariaView()
        {
            InitializeComponent();
        }
    }
}
