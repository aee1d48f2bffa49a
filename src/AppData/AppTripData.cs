/*
 * Stores trips in the local Trips table and sends trip requests to the server. Read and Save find
 * a trip by its id or by idInDriver, and Save writes the database's autoid back into the model it
 * is given. The four Http methods post the current token, plus trip data where needed, and return
 * the raw reply text unparsed, or "" if an exception was thrown, so checking success is left to
 * the caller.
 */
#nullable disable warnings

using Newtonsoft.Json;
using CabClients.AppModel;
using CabClients.AppServices;

namespace CabClients.AppData;
public class AppTripData
{
    private SQLiteHelper sqlite = new SQLiteHelper();

    public async Task<AppTripModel> Read(string id)
    {
        AppTripModel trip = new AppTripModel();
        try
        {
            // The same string is bound to both placeholders, so it matches either a server id or a
            // driver-side id; the first match wins, and no match returns an empty model.
            string SQL = "SELECT * FROM Trips WHERE id=? OR idInDriver=?";
            List<AppTripModel> result = await sqlite.db.QueryAsync<AppTripModel>(SQL, id, id);
            if (result.Count > 0)
                trip = result[0];
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppTripData.Read:" + ex.Message);
        }
        return trip;
    }

    public async Task<string> Save(AppTripModel obj)
    {
        string result;
        try
        {
            string sql = "";
            object[] args = Array.Empty<object>();
            // A positive id is the lookup key; otherwise the trip is looked up by idInDriver,
            // passed as a bound parameter.
            if (obj.id > 0)
                sql = $"SELECT * FROM Trips WHERE id='{obj.id}'";
            else
            {
                sql = "SELECT * FROM Trips WHERE idInDriver=?";
                args = new object[] { obj.idInDriver };
            }
            int iret = 0;
            var dataQry = new List<AppTripModel>();
            dataQry = await sqlite.db.QueryAsync<AppTripModel>(sql, args);
            if (dataQry.Count <= 0)
            {
                // After inserting, the same query runs again to read back the autoid the database
                // gave the row; if it finds nothing, dataQry[0] throws and the exception message
                // is returned even though the insert happened.
                iret = await sqlite.db.InsertAsync(obj);
                dataQry = await sqlite.db.QueryAsync<AppTripModel>(sql, args);
                obj.autoid = dataQry[0].autoid;
            }
            else
            {
                // On update, obj takes the stored row's autoid before it is written, replacing
                // whatever autoid the caller set.
                obj.autoid = dataQry[0].autoid;
                iret = await sqlite.db.UpdateAsync(obj);
            }
            result = iret.ToString();
        }
        catch (Exception ex)
        {
            result = ex.Message;
            Gbl.FileLogError("AppTripData.Save:" + ex.Message);
        }
        return result;
    }

    public async Task<string> HttpAskTrip()
    {
        string resp = "";
        try
        {
            // Sends the trip held in Gbl.Trip.Model rather than a parameter.
            string JsonTrip = JsonConvert.SerializeObject(Gbl.Trip.Model);
            string Token = await Gbl.GetCurToken();
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token),
                new KeyValuePair<string, string>("Trip", JsonTrip)
            });

            resp = await HttpHelper.HttpPostRequest("Trip/AskTrip", formContent);
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppTripData.HttpAskTrip:" + ex.Message);
        }
        return resp;
    }

    public async Task<string> HttpCancelTrip(long pTripId)
    {
        string resp = "";
        try
        {
            string Token = await Gbl.GetCurToken();
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token),
                new KeyValuePair<string, string>("TripId", pTripId.ToString())
            });
            resp = await HttpHelper.HttpPostRequest("Trip/CancelTrip", formContent);
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppTripData.HttpCancelTrip:" + ex.Message);
        }
        return resp;
    }

    public async Task<string> HttpGetTrip(string TripId)
    {
        string resp = "";
        try
        {
            // A null TripId throws here, and the method returns "".
            TripId = TripId.Trim();
            string Token = await Gbl.GetCurToken();
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token),
                new KeyValuePair<string, string>("TripId", TripId)
            });
            resp = await HttpHelper.HttpPostRequest("Trip/GetTrip", formContent);
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppTripData.HttpGetTrip:" + ex.Message);
        }
        return resp;
    }

    public async Task<string> HttpGetTripsList()
    {
        string resp = "";
        try
        {
            string Token = await Gbl.GetCurToken();
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token)
            });
            resp = await HttpHelper.HttpPostRequest("Trip/GetTripsList", formContent);
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppTripData.HttpGetTripsList:" + ex.Message);
        }
        return resp;
    }
}
