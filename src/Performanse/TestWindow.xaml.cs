/*
 * Window that exposes a bindable list of user controls, CtlList, for its XAML. The list is created
 * before InitializeComponent so bindings attach to an existing instance. Because it is a plain
 * List, adding to it later raises no change notifications to bound views.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;

namespace SupervisorDashboards.Performanse
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        #region Dependency Properties
        public static readonly DependencyProperty CtlListProperty =
            DependencyProperty.Register("CtlList", typeof(List<UserControl>), typeof(TestWindow));

        public List<UserControl> CtlList
        {
            get { return (List<UserControl>)GetValue(CtlListProperty); }
            set { SetValue(CtlListProperty, value); }
        }
        #endregion
        public TestWindow()
        {
            CtlList = new List<UserControl>();
            InitializeComponent();
        }
    }
}
