// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Web.UI.WebControls, DNN's controls over the Telerik ones.
using Telerik.Web.UI;

namespace DotNetNuke.Web.UI.WebControls
{
    /// <summary>
    /// Declares DNN control types as bare subclasses of the Telerik controls, adding no members
    /// beyond two DnnMenuItem constructors.
    /// </summary>
    public class DnnAjaxLoadingPanel : RadAjaxLoadingPanel { }

    public class DnnComboBox : RadComboBox { }

    public class DnnContextMenu : RadContextMenu { }

    public class DnnDatePicker : RadDatePicker { }

    public class DnnDateTimePicker : RadDateTimePicker { }

    public class DnnGrid : RadGrid { }

    public class DnnMenu : RadMenu { }

    public class DnnMenuItem : RadMenuItem
    {
        public DnnMenuItem()
        {
        }

        public DnnMenuItem(string text) : base(text)
        {
        }
    }

    public class DnnMultiPage : RadMultiPage { }

    public class DnnNumericTextBox : RadNumericTextBox { }

    public class DnnPageView : RadPageView { }

    public class DnnPanelBar : RadPanelBar { }

    public class DnnRadButton : RadButton { }

    public class DnnRating : RadRating { }

    public class DnnRotator : RadRotator { }

    public class DnnSlider : RadSlider { }

    public class DnnTabStrip : RadTabStrip { }

    public class DnnTreeView : RadTreeView { }

    public class DnnWindow : RadWindow { }
}
