using System.Windows;

namespace CWSTransApp
{
    public partial class App : Application
    {
    }
}
