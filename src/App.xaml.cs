using System.Windows;

namespace VelriRel
{
    public partial class App : Application
    {
    }
}
