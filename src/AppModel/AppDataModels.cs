/*
 * Table-mapped and serializable data shapes. AppFeesModel and AppMessageModel are stored rows
 * keyed by their id. The location and directions classes only carry values between the location
 * and directions lookups and the pages, with text fields starting empty rather than null.
 */
using SQLite;

namespace CabClients.AppModel
{
    /// <summary>
    /// FEES OF THE OFFICE: one row; the X100 fields are stored times 100.
    /// </summary>
    [Serializable]
    [Table("Fees")]
    public class AppFeesModel
    {
        /// <summary>
        /// Holds the server's id for the fee row; CheckSvrVer treats a fetched row with an id of
        /// zero or less as a failed fetch and stores nothing.
        /// </summary>
        [PrimaryKey]
        public int id { get; set; }
        /// <summary>
        /// MainPage.AskClicked copies this into each new trip as the trip's office.
        /// </summary>
        public short OfficeId { get; set; }
        public decimal FeeCompanyX100 { get; set; }
        public decimal FeeDiscountX100 { get; set; }
        public decimal FeeOthersX100 { get; set; }
        public decimal FeeBankX100 { get; set; }
        /// <summary>
        /// Version of the fee tables stored here, compared with the server's by CheckSvrVer.
        /// </summary>
        public int FeesVer { get; set; }
    }

    [Serializable]
    [Table("Messages")]
    public class AppMessageModel
    {
        [PrimaryKey]
        public long id { get; set; }
        public string Message { get; set; } = "";
    }

    [Serializable]
    public class AppLatLonAddModel
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string Address { get; set; } = "";
        public string Locality { get; set; } = "";
        public string AdminArea { get; set; } = "";
    }

    [Serializable]
    public class AppDirectionsModel
    {
        /// <summary>
        /// Origin and Destination start as empty objects, not null, so their fields can be read
        /// before any directions are filled in.
        /// </summary>
        public AppLatLonAddModel Origin { get; set; } = new AppLatLonAddModel();
        public AppLatLonAddModel Destination { get; set; } = new AppLatLonAddModel();
        public string DistanceText { get; set; } = "";
        public long DistanceValue { get; set; }
        public string DurationText { get; set; } = "";
        public long DurationValue { get; set; }
        public List<TripStopListViewItem> Steps { get; set; } = new List<TripStopListViewItem>();
    }
}
