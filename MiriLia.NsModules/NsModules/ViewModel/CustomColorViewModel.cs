/*
 * Holds the starting color and the color being edited for a color-editing view. Both start as the
 * color passed in. Each setter raises a change notification only when the value actually changes,
 * and CanAccept is always true.
 */
using System.Windows.Media;

namespace MiriLia.NsModules.ViewModel
{
    public class CustomColorViewModel : MiriLia.NsUtility.ViewModelBase
    {
        public CustomColorViewModel(Color color)
        {
            CurrentColor = color;
            CurrentlyEditedColor = color;
        }
        public bool CanAccept => true;

        private Color currentColor;
        public Color CurrentColor
        {
            get => currentColor;
            set
            {
                // Color is a struct compared by value, so setting the same color again raises no
                // notification.
                if (currentColor != value)
                {
                    currentColor = value;
                    OnPropertyChanged(nameof(CurrentColor));
                }
            }
        }

        private Color currentlyEditedColor;

        public Color CurrentlyEditedColor
        {
            get => currentlyEditedColor;
            set
            {
                if (currentlyEditedColor != value)
                {
                    currentlyEditedColor = value;
                    OnPropertyChanged(nameof(CurrentlyEditedColor));
                }
            }
        }
    }
}
