using System.Windows;
using MiriLia.NsEnvironment.ViewModel;
using MiriLia.NsModules.ResourceDictionaries.View;

namespace MiriLia.NsEnvironment.View
{
    /// <summary>
    /// Sign-in at the licence server: OK signs in with the password typed.
    /// </summary>
    public partial class LicenseManagerView : OkCancelWindow
    {
        public LicenseManagerView()
        {
            InitializeComponent();
        }

        protected override void okButton_Click(object sender, RoutedEventArgs e)
        {
            ((LicenseManagerVM)DataContext).SignIn(Password.Password);
            base.okButton_Click(sender, e);
        }
    }
}
