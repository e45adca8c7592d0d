// Stand-in for FactoryControl, the maker's control library, which no registry serves: the two
// controls that the views use, as plain WPF controls.
using System.Windows.Controls;

namespace FactoryControl
{
    public class CustomButton : Button
    {
    }

    public class CustomRadioButton : RadioButton
    {
    }
}
