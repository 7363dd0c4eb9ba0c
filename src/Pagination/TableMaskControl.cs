/*
 * Adds two untyped dependency properties, VisibleFlag and VisibleFlagBinding, to a DataGrid, with
 * no default, callback or coercion. WPF bindings set them through SetValue directly, so logic
 * placed in the CLR wrappers would not run for bound values. TableMaskColumn adds nothing to
 * DataGridTextColumn.
 */
using System.Windows;
using System.Windows.Controls;

namespace SupervisorDashboards.Pagination
{
    /// <summary>
    /// A grid whose rows can be masked by a flag.
    /// </summary>
    public class TableMaskControl : DataGrid
    {
        public static readonly DependencyProperty VisibleFlagProperty =
            DependencyProperty.Register(nameof(VisibleFlag), typeof(object), typeof(TableMaskControl));

        public static readonly DependencyProperty VisibleFlagBindingProperty =
            DependencyProperty.Register(nameof(VisibleFlagBinding), typeof(object), typeof(TableMaskControl));

        public object VisibleFlag
        {
            get { return GetValue(VisibleFlagProperty); }
            set { SetValue(VisibleFlagProperty, value); }
        }

        public object VisibleFlagBinding
        {
            get { return GetValue(VisibleFlagBindingProperty); }
            set { SetValue(VisibleFlagBindingProperty, value); }
        }
    }

    public class TableMaskColumn : DataGridTextColumn
    {
    }
}
