/*
 * Event argument types that carry a status text or a message string, each empty by default.
 */
using System;

namespace CabClients.AppServices
{
    public class StatusOnChangeEventArgs : EventArgs
    {
        public string Status { get; set; } = "";
    }
    public class StatusChangedEventArgs : EventArgs
    {
        public string Status { get; set; } = "";
    }
    public class NotLoggedEventArgs : EventArgs
    {
        public string Msg { get; set; } = "";
    }
}
