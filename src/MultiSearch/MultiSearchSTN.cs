using System.Windows;
using System.Windows.Controls;

namespace SupervisorDashboards.MultiSearch
{
    /// <summary>
    /// A search box whose found items are shown through three format strings.
    /// </summary>
    public class MultiSearchSTN : Control
    {
        public string FormatStringItem1 { get; set; }
        public string FormatStringItem2 { get; set; }
        public string FormatStringItem3 { get; set; }
        public Visibility PopupMessageVisibility { get; set; }
    }
}
