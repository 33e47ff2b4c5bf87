using System.Windows;

namespace GarvoLin
{
    public partial class App : Application
    {
    }
}
