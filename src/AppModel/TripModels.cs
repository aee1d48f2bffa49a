/*
 * Defines trip source and trip status codes as string constants whose values spell their own
 * names, so they can be stored or compared as text.
 */
using static System.Net.Mime.MediaTypeNames;

namespace CabClients.AppModel
{
    public static class TripSourceEnum
    {
        public const string APP = "APP";// 手機App叫車來源
        public const string WEB = "WEB";//網站叫車來源
        public const string WS = "WS";
        public const string CC = "CC";
        public const string OUT = "OUT";
    }

    /// <summary>
    /// Shared names hold the same strings as AppStatusEnum, while EDITING, BOOKED and AUTOREJECTED
    /// appear only here.
    /// </summary>
    public static class TripStatusEnum
    {
        public const string EDITING = "EDITING";

        public const string BOOKED = "BOOKED";//預約單
        public const string PENDING = "PENDING";

        public const string ONACCEPT = "ONACCEPT";
        public const string DISPATCHED = "DISPATCHED";
        public const string REJECTED = "REJECTED";
        /// <summary>
        /// A separate value from REJECTED, so a check for REJECTED alone does not match it.
        /// </summary>
        public const string AUTOREJECTED = "AUTOREJECTED";
        
        public const string ONFRONT = "ONFRONT";
        public const string ONPICKUP = "ONPICKUP";
        public const string ONROUTE = "ONROUTE";
        public const string ONROAD = "ONROAD";
        public const string ONSTOP = "ONSTOP";
        public const string ONDONE = "ONDONE";
        public const string FINISH = "FINISH";
        public const string CANCEL = "CANCEL";
        public const string CANCELED = "CANCELED";
    }
}
