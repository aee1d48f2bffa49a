/*
 * Keeps the signed-in user as the single row of the local Users table and exchanges user data with
 * the server. IsLogged reads that row and loads it into Gbl.User. Every server call posts the
 * current token. ReadFromServer parses the reply and keeps any unsuccessful raw reply in
 * LastJsonResp, while the other server calls hand back the raw reply or an exception message.
 */
#nullable disable warnings

using SQLite;
using Newtonsoft.Json;
using Microsoft.Maui.Storage;
using CabClients.AppModel;
using CabClients.AppServices;

namespace CabClients.AppData;
public class AppUserData
{
    /// <summary>
    /// Reset to "" at the start of each ReadFromServer call and set to the raw reply when it is not
    /// JSON or its success flag is not true; it stays "" on success or when an exception is thrown.
    /// </summary>
    public string LastJsonResp { get; set; } = "";
    private SQLiteHelper sqlite = new SQLiteHelper();

    /// <summary>
    /// True only when the first Users row has an Id above 0, and that row then becomes
    /// Gbl.User.Model. A row with Id 0 or below replaces Gbl.User with a new AppUserLogic. No row,
    /// or any exception, gives false without logging.
    /// </summary>
    public async Task<bool> IsLogged()
    {
        try
        {
            string SQL = "SELECT * FROM Users Limit 1;";
            List<AppUserModel> Users = new List<AppUserModel>();
            Users = await sqlite.db.QueryAsync<AppUserModel>(SQL);
            if (Users.Count <= 0)
                return false;
            if (Users[0].Id <= 0)
            {
                Gbl.User = new AppLogic.AppUserLogic();
                return false;
            }
            else
            {
                Gbl.User.Model = Users[0];
                return true;                
            }
        }
        catch (Exception)
        {
            return false;
        }
    }
    public async Task<string> SaveToServer(AppUserModel model)
    {
        string response = "";
        try
        {
            string Token = await Gbl.GetCurToken();
            string JsonUser = JsonConvert.SerializeObject(model);
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token),
                new KeyValuePair<string, string>("User", JsonUser)
            });

            response = await HttpHelper.HttpPostRequest("User/SaveUser", formContent);
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppUserData.ReadFromServer:" + ex.Message);
            response = ex.Message;
        }
        return response;
    }
    public async Task<string> SaveFCMToken()
    {
        string response = "";
        try
        {
            // Skipped when the local user has no Id above 0, which returns ""; a missing
            // DeviceToken preference is sent as an empty string under the key FMCToken.
            if (Gbl.User.Model.Id > 0)
            {
                string Token = await Gbl.GetCurToken();
                string FCMToken = "";
                if (Preferences.ContainsKey("DeviceToken"))
                    FCMToken = Preferences.Get("DeviceToken", "");
                var formContent = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("Token", Token),
                    new KeyValuePair<string, string>("FMCToken", FCMToken)
                });

                response = await HttpHelper.HttpPostRequest("User/SaveFMCToken", formContent);
            }
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppUserData.ReadFromServer:" + ex.Message);
            response = ex.Message;
        }
        return response;
    }

    public async Task<AppUserModel> ReadFromServer()
    {
        AppUserModel model = new AppUserModel();
        try
        {
            LastJsonResp = "";
            string Token = await Gbl.GetCurToken();
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token)
            });

            string response = await HttpHelper.HttpPostRequest("User/GetUser", formContent);
            if (JsonHelper.IsJsonResponse(response))
            {
                if (JsonHelper.IsSuccessTrue(response))
                {
                    // An unsuccessful reply still returns the new empty model, so LastJsonResp is
                    // what shows the failure.
                    model = (AppUserModel)JsonHelper.GetObjectByPath(model, response, "data");
                }
                else
                    LastJsonResp = response;
            }
            else
                LastJsonResp = response;

        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppUserData.ReadFromServer:" + ex.Message);
        }
        return model;
    }

    public async Task<string> ResetPwFromServer()
    {
        string resp = "";
        try
        {
            string Token = await Gbl.GetCurToken();
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token)
            });
            // Posts only the token; the reply text is returned unparsed, or "" if an exception is
            // thrown.
            resp = await HttpHelper.HttpPostRequest("User/GetPwByEmail", formContent);
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppUserData.ResetPwFromServer:" + ex.Message);
        }
        return resp;
    }

    public async Task<AppUserModel> Read()
    {
        AppUserModel User = new AppUserModel();
        try
        {
            string SQL = "SELECT * FROM Users Limit 1;";
            List<AppUserModel> result = new List<AppUserModel>();
            result = await sqlite.db.QueryAsync<AppUserModel>(SQL);
            // An empty table makes the index throw; the catch logs it and the empty model is
            // returned.
            User = result[0];
            if (User == null)
                User = new AppUserModel();
        } catch (Exception ex)
        {
            Gbl.FileLogError("AppUserData.Read:" + ex.Message);
        }
        return User;
    }
    public async Task<string> Save(AppUserModel obj)
    {
        string result;
        try
        {
            // An Id of 0 or below is skipped with "". A new Id clears Users before the insert, so
            // the table keeps only this user, while an Id already stored is updated in place. The
            // result is the last call's row count as text, or the exception message.
            if (obj.Id <= 0)
                return "";
            string SQL = $"SELECT * FROM Users WHERE Id='{obj.Id}'";
            int iret = 0;
            var dataUsers = new List<AppUserModel>();
            dataUsers = await sqlite.db.QueryAsync<AppUserModel>(SQL);
            if (dataUsers.Count <= 0)
            { iret = await sqlite.db.ExecuteAsync("DELETE FROM Users;"); iret = await sqlite.db.InsertAsync(obj); }
            else
                iret = await sqlite.db.UpdateAsync(obj);
            result = iret.ToString();
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppUserData.Save:" + ex.Message);
            result = ex.Message;
        }
        return result;
    }
}
