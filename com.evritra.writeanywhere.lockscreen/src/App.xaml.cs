using System.Windows;

namespace com.evritra.writeanywhere.lockscreen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
