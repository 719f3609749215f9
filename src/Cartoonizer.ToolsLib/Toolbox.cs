using System.Windows;
using System.Windows.Controls;

namespace Cartoonizer.ToolsLib.Desginer
{
    /// <summary>
    /// A group of tool buttons, laid out in rows that wrap at the toolbox's width.
    /// </summary>
    public class Toolbox : ItemsControl
    {
        public Toolbox()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        }
    }
}
