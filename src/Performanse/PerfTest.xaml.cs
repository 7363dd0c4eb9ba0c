/*
 * Window whose code-behind only runs the generated InitializeComponent, so its content and
 * behavior are defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using MSWData.DataFactories;
using MSWData;
using ms = SupervisorDashboards.MultiSearch;
using System.Runtime.Remoting.Messaging;

namespace SupervisorDashboards.Performanse
{
    /// <summary>
    /// Interaction logic for PerfTest.xaml
    /// </summary>
    public partial class PerfTest : Window
    {
        public PerfTest()
        {
            InitializeComponent();
        }
    }
}
