using System.Windows;

namespace CartoonizePainter
{
    public partial class App : Application
    {
    }
}
