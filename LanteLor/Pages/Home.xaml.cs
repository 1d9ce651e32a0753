using System.Windows;
using System.Windows.Controls;


namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for Home.xaml
    /// </summary>
    public partial class Home : Page
    {
        public Home()
        {
            // Builds the controls declared in Home.xaml; the page stays empty without it.
            InitializeComponent();
        }
    }
}
