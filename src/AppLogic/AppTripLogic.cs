using CabClients.AppData;
using CabClients.AppModel;
using CabClients.AppServices;

namespace CabClients.AppLogic
{
    /// <summary>
    /// The rider's trips (Gbl.Trip): the current trip, the server's list, and their Trip calls.
    /// </summary>
    public class AppTripLogic
    {
        private AppTripData data = new AppTripData();
        public AppTripModel Model { get; set; } = new AppTripModel();
        public List<AppTripModel> ModelList { get; set; } = new List<AppTripModel>();

        /// <summary>
        /// Fills ModelList from the reply's data; empty when the server refused or did not answer.
        /// </summary>
        public async Task HttpGetTripsList()
        {
            string resp = await data.HttpGetTripsList();
            List<AppTripModel> list = null;
            if (JsonHelper.IsJsonResponse(resp) && JsonHelper.IsSuccessTrue(resp))
                list = (List<AppTripModel>)JsonHelper.GetObjectByPath(new List<AppTripModel>(), resp, "data");
            ModelList = list ?? new List<AppTripModel>();
        }

        public Task<string> HttpCancelTrip(long pTripId) => data.HttpCancelTrip(pTripId);

        public Task<string> HttpAskTrip() => data.HttpAskTrip();

        public Task<string> HttpGetTrip(string pTripId) => data.HttpGetTrip(pTripId);

        public Task<string> Save() => data.Save(Model);

        /// <summary>
        /// The stored trip with that id (or idInDriver); an empty trip when none is stored.
        /// </summary>
        public Task<AppTripModel> Read(string pId) => data.Read(pId);
    }
}
