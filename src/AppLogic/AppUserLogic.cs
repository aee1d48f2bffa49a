using CabClients.AppData;
using CabClients.AppModel;
using CabClients.AppServices;

namespace CabClients.AppLogic
{
    /// <summary>
    /// The rider in use (Gbl.User): Model over the local Users table and the server's User calls.
    /// </summary>
    public class AppUserLogic
    {
        private AppUserData data = new AppUserData();
        public AppUserModel Model { get; set; } = new AppUserModel();

        public Task<bool> IsLogged() => data.IsLogged();

        /// <summary>
        /// Returns "" when the server knew the user of the token (Model becomes that user), else the
        /// text to show the rider.
        /// </summary>
        public async Task<string> ReadFromServer()
        {
            AppUserModel user = await data.ReadFromServer();
            if (user != null && user.Id > 0)
            {
                // The server does not send the password back; the one that logged in is kept.
                if (string.IsNullOrEmpty(user.Password))
                    user.Password = Model.Password;
                Model = user;
                return "";
            }
            string msg = JsonHelper.IsJsonResponse(data.LastJsonResp) ? await JsonHelper.GetKeyValue(data.LastJsonResp, "data") : data.LastJsonResp;
            if (string.IsNullOrEmpty(msg))
                return "Intente de nuevo o llame al callcenter.";
            return msg;
        }

        public async Task Read()
        {
            Model = await data.Read();
        }

        public Task<string> Save() => data.Save(Model);

        public Task<string> SaveToServer() => data.SaveToServer(Model);

        public Task<string> ResetPwFromServer() => data.ResetPwFromServer();

        /// <summary>
        /// Sends the push token that FirebaseService stored to the server, for the logged rider.
        /// </summary>
        public Task<string> SaveFCMToken() => data.SaveFCMToken();
    }
}
