// Stand-in for HandyControl: the slider with a value preview, here a plain Slider.
using System.Windows.Controls;

namespace HandyControl.Controls
{
    public class PreviewSlider : Slider
    {
    }
}
