using System.Windows;

namespace SupervisorDashboards.Pikeri
{
    /// <summary>
    /// Interaction logic for test.xaml
    /// </summary>
    public partial class test : Window
    {
        /// <summary>
        /// This window has only its XAML layout, and nothing here fills its labels.
        /// </summary>
        public test()
        {
            InitializeComponent();
        }
    }
}
