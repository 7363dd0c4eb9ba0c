/*
 * User control whose code-behind only runs the generated InitializeComponent, which leaves all of
 * its content to its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;

using MSWData.DataFactories;
using MSWData;
using ms = SupervisorDashboards.MultiSearch;
using System.Runtime.Remoting.Messaging;
using System.Runtime.CompilerServices;
using SupervisorDashboards.Pagination;

namespace SupervisorDashboards.Performanse
{
    /// <summary>
    /// Interaction logic for test.xaml
    /// </summary>
    public partial class test : UserControl
    {
        public test()
        {
            InitializeComponent();
        }
    }
}
