using System.Windows;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The About screen over AboutVM: versions, what the licence holds, updates and report templates.
    /// </summary>
    public partial class AboutView : Window
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
