using System.Windows;
using System.Windows.Controls;

namespace Silverwiz.Expander
{
    /// <summary>
    /// Holds its toolboxes one below the other and scrolls them vertically when they don't fit.
    /// </summary>
    public class ExplorerBar : ItemsControl
    {
        public ExplorerBar()
        {
            var scroller = new FrameworkElementFactory(typeof(ScrollViewer));
            scroller.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scroller.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            Template = new ControlTemplate(typeof(ExplorerBar)) { VisualTree = scroller };
        }
    }
}
