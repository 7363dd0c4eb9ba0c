using System;

namespace SupervisorDashboards.EventHandlers
{
    /// <summary>
    /// Asks to navigate to the detail of the item with this Id.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        public int? Id { get; set; }
    }
}
