using System.Windows;

namespace DraveRia
{
    public partial class App : Application
    {
    }
}
