using System.Windows.Controls;
using System.Windows.Data;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The measurement properties dialog of the environment program over 008's MisuraPropVM: colour,
    /// opacity and line weight, the colour picked as a colour name or #AARRGGBB in a CustomColorViewModel.
    /// </summary>
    public partial class MisuraPropView : OkCancelWindow
    {
        public MisuraPropView(MisuraPropVM vm)
        {
            InitializeComponent();
            DataContext = vm;
            vm.OpenCustomColor = colore =>
            {
                var custom = new CustomColorViewModel(System.Windows.Media.Color.FromArgb(colore.A, colore.R, colore.G, colore.B));
                var testo = new TextBox { MinWidth = 200, Margin = new System.Windows.Thickness(8) };
                testo.SetBinding(TextBox.TextProperty, new Binding(nameof(CustomColorViewModel.CurrentlyEditedColor)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                return new OkCancelWindow { Title = "Colour", DataContext = custom, Content = testo }.ShowDialog(this).GetValueOrDefault() ? custom : null;
            };
        }
    }
}
