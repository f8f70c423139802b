using System.Windows;

namespace SylaTra
{
    public partial class App : Application
    {
    }
}
