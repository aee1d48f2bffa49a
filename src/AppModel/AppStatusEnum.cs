/*
 * Keeps status codes as string constants rather than a C# enum, so a status is stored and compared
 * as plain text; every name it shares with TripStatusEnum carries the same string.
 */
using static System.Net.Mime.MediaTypeNames;

namespace CabClients.AppModel
{
    public static class AppStatusEnum
    {
        public const string NONE = "NONE";
        public const string PENDING = "PENDING";
        public const string WAITING = "WAITING";

        public const string ONACCEPT = "ONACCEPT";
        public const string DISPATCHED = "DISPATCHED";
        public const string REJECTED = "REJECTED";

        public const string ONPICKUP = "ONPICKUP";
        public const string ONFRONT = "ONFRONT";
        public const string ONSTOP = "ONSTOP";
        public const string ONROUTE = "ONROUTE";
        public const string ONDONE = "ONDONE";
        public const string FINISH = "FINISH";
        public const string BUSY = "BUSY";
        public const string ONROAD = "ONROAD";
        
        /// <summary>
        /// CANCEL and CANCELED are distinct values, so matching one misses the other.
        /// </summary>
        public const string CANCEL = "CANCEL";
        public const string CANCELED = "CANCELED";
    }
}
