/*
 * Stores and fetches fee settings: one general fee row, per-vehicle-type fee rows and holiday
 * rows, kept in the local Fees, FeesByCar and FeesHolydays tables. It also fetches the same three
 * kinds of data, plus a version number, from the server. Every method catches its own exceptions,
 * logs them through Gbl.FileLogError and returns a fallback: an empty model or list, or 0. The
 * save and delete methods instead return the exception message where a row count would be. Server
 * calls post a form holding the token from Gbl.GetCurToken, and only a JSON reply whose success
 * flag is true yields data.
 */
#nullable disable warnings

using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using SQLite;
using Newtonsoft.Json;
using CabClients.AppModel;
using CabClients.AppServices;

namespace CabClients.AppData;
public class AppFeesData
{
    /// <summary>
    /// Each instance opens its own connection through the SQLiteHelper constructor; if that fails,
    /// db stays null and every query below throws into the method's catch.
    /// </summary>
    private SQLiteHelper sqlite = new SQLiteHelper();

    /// <summary>
    /// Returns the first Fees row with its X100 fields scaled down, or a new empty model when the
    /// table is empty or the query fails.
    /// </summary>
    public async Task<AppFeesModel> Read()
    {
        AppFeesModel model = new AppFeesModel();
        try
        {
            string SQL = "SELECT * FROM Fees Limit 1;";
            List<AppFeesModel> result = new List<AppFeesModel>();
            result = await sqlite.db.QueryAsync<AppFeesModel>(SQL);
            // On an empty table result[0] throws ArgumentOutOfRangeException, which the catch
            // logs, so the fresh model created above is returned.
            model = result[0];
            if (model == null)
                model = new AppFeesModel();
            else
            {
                // Stored values are kept multiplied by 100 and divided back here, so a stored 1500
                // is returned as 15; Save writes these fields exactly as given, without
                // multiplying.
                model.FeeCompanyX100 /= 100;
                model.FeeDiscountX100 /= 100;
                model.FeeOthersX100 /= 100;
                model.FeeBankX100 /= 100;
            }
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.Read:" + ex.Message);
        }
        return model;
    }

    /// <summary>
    /// Returns "" for an id of 0 or less, the affected-row count as text after a write, or the
    /// exception message on failure.
    /// </summary>
    public async Task<string> Save(AppFeesModel obj)
    {
        string result;
        try
        {
            if (obj.id <= 0)
                return "";
            string SQL = $"SELECT * FROM Fees WHERE id='{obj.id}'";
            int iret = 0;
            var dataQry = new List<AppFeesModel>();
            dataQry = await sqlite.db.QueryAsync<AppFeesModel>(SQL);
            // With no row for this id the table is cleared before the insert, so afterwards Fees
            // holds just the new row and the count returned is the insert's; otherwise the
            // existing row goes through UpdateAsync.
            if (dataQry.Count <= 0)
            { iret = await sqlite.db.ExecuteAsync("DELETE FROM Fees;"); iret = await sqlite.db.InsertAsync(obj); }
            else
                iret = await sqlite.db.UpdateAsync(obj);
            result = iret.ToString();
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.Save:" + ex.Message);
            result = ex.Message;
        }
        return result;
    }

    public async Task<List<FeesByCarModel>> ReadByCar()
    {
        List<FeesByCarModel> model = new List<FeesByCarModel>();
        try
        {
            string SQL = "SELECT * FROM FeesByCar;";
            model = await sqlite.db.QueryAsync<FeesByCarModel>(SQL);
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.ReadByCar:" + ex.Message);
        }
        return model;
    }

    public async Task<string> SaveByCar(FeesByCarModel obj)
    {
        string result;
        try
        {
            // A vehicle type of 0 or below is skipped and "" returned.
            if (obj.VehicleType <= 0)
                return "";
            string SQL = $"SELECT * FROM FeesByCar WHERE VehicleType='{obj.VehicleType}'";
            int iret = 0;
            var dataQry = new List<AppFeesModel>();
            // Only the number of matches is used, so mapping FeesByCar rows onto AppFeesModel does
            // not change the insert-or-update choice; rows of other vehicle types are left
            // untouched.
            dataQry = await sqlite.db.QueryAsync<AppFeesModel>(SQL);
            if (dataQry.Count <= 0)
                iret = await sqlite.db.InsertAsync(obj);
            else
                iret = await sqlite.db.UpdateAsync(obj);
            result = iret.ToString();
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.SaveByCar:" + ex.Message);
            result = ex.Message;
        }
        return result;
    }

    /// <summary>
    /// pIn is pasted into the SQL as a comma-separated list of kept types. Every row whose type is
    /// not listed is deleted; an empty pIn removes nothing (SQLite would read NOT IN () as all).
    /// </summary>
    public async Task<string> DeleteByCar(string pIn)
    {
        string result = "";
        try
        {
            if (string.IsNullOrEmpty(pIn))
                return "0";
            string SQL = "DELETE FROM FeesByCar WHERE VehicleType NOT IN (" + pIn + ")";
            // Returns the deleted-row count as text: with pIn "1,3" and stored types 1 to 4, types
            // 2 and 4 go and "2" comes back; a malformed list returns the exception message.
            result = (await sqlite.db.ExecuteAsync(SQL)).ToString();
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.DeleteByCar:" + ex.Message);
            result = ex.Message;
        }
        return result;
    }

    public async Task<List<AppFeesHolydayModel>> ReadHolydays()
    {
        List<AppFeesHolydayModel> model = new List<AppFeesHolydayModel>();
        try
        {
            string SQL = "SELECT * FROM FeesHolydays;";
            model = await sqlite.db.QueryAsync<AppFeesHolydayModel>(SQL);
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.ReadHolydays:" + ex.Message);
        }
        return model;
    }

    public async Task<string> SaveHolyday(AppFeesHolydayModel obj)
    {
        string result;
        try
        {
            // Holiday is a bound parameter here; a stored match leads to UpdateAsync, otherwise
            // the row is inserted.
            string SQL = "SELECT * FROM FeesHolydays WHERE Holiday=?";
            int iret = 0;
            var dataQry = new List<AppFeesHolydayModel>();
            dataQry = await sqlite.db.QueryAsync<AppFeesHolydayModel>(SQL, obj.Holiday);
            if (dataQry.Count <= 0)
                iret = await sqlite.db.InsertAsync(obj);
            else
                iret = await sqlite.db.UpdateAsync(obj);
            result = iret.ToString();
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.SaveHolyday:" + ex.Message);
            result = ex.Message;
        }
        return result;
    }

    public async Task<string> DeleteHolyday(string pIn)
    {
        string result = "";
        try
        {
            if (string.IsNullOrEmpty(pIn))
                return "0";
            // pIn is pasted as-is, so each item must already be a literal SQLite accepts for
            // Holiday; listed holidays are kept, all others deleted, and an empty pIn deletes
            // nothing.
            string SQL = "DELETE FROM FeesHolydays WHERE Holiday NOT IN (" + pIn + ")";
            result = (await sqlite.db.ExecuteAsync(SQL)).ToString();
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.DeleteHolyday:" + ex.Message);
            result = ex.Message;
        }
        return result;
    }

    public async Task<int> GetSvrVer()
    {
        int version = 0;
        try
        {
            string Token = await Gbl.GetCurToken();
            // OfficeId is read from Gbl.FeeParams.Model; if that is null, the
            // NullReferenceException is caught and 0 returned.
            var formContent =  new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token),
                new KeyValuePair<string, string>("pOfficeId", Gbl.FeeParams.Model.OfficeId.ToString())
            });

            string response = await HttpHelper.HttpPostRequest("Fees/GetFeesVer", formContent);
            if (JsonHelper.IsJsonResponse(response))
            {
                if (JsonHelper.IsSuccessTrue(response))
                {
                    string data = await JsonHelper.GetKeyValue(response, "data");
                    // A null data string converts to 0; text that is not an integer throws
                    // FormatException, which is logged below, so 0 means either no version or a
                    // failed call.
                    version = Convert.ToInt32(data);
                }
            }
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.GetSvrVer:" + ex.Message);
        }
        return version;
    }

    public async Task<AppFeesModel> GetSvrFeesGrl()
    {
        AppFeesModel model = new AppFeesModel();
        try
        {
            string Token = await Gbl.GetCurToken();
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token),
                new KeyValuePair<string, string>("pOfficeId", Gbl.FeeParams.Model.OfficeId.ToString())
            });

            string response = await HttpHelper.HttpPostRequest("Fees/GetFeesGrl", formContent);
            if (JsonHelper.IsJsonResponse(response))
            {
                if (JsonHelper.IsSuccessTrue(response))
                {
                    // Values arrive exactly as the server sends them; unlike Read, no division by
                    // 100 is applied here.
                    model = (AppFeesModel)JsonHelper.GetObjectByPath(model, response, "data");
                }
            }
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.GetSvrFeesGrl:" + ex.Message);
        }
        return model;
    }

    public async Task<List<FeesByCarModel>> GetSvrFeesByCar()
    {
        List<FeesByCarModel> model = new List<FeesByCarModel>();
        try
        {
            string Token = await Gbl.GetCurToken();
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token)
            });

            string response = await HttpHelper.HttpPostRequest("Fees/GetFeesByCarType", formContent);
            // A reply failing either check leaves the empty list, so an empty result does not tell
            // no rows apart from a failed call.
            if (JsonHelper.IsJsonResponse(response))
            {
                if (JsonHelper.IsSuccessTrue(response))
                {
                    model = (List<FeesByCarModel>)JsonHelper.GetObjectByPath(model, response, "data");
                }
            }
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.GetSvrFeesByCar:" + ex.Message);
        }
        return model;
    }

    /// <summary>
    /// Same flow as GetSvrFeesByCar: only the token is sent, and anything short of a successful
    /// JSON reply yields an empty list.
    /// </summary>
    public async Task<List<AppFeesHolydayModel>> GetSvrFeesHolydays()
    {
        List<AppFeesHolydayModel> model = new List<AppFeesHolydayModel>();
        try
        {
            string Token = await Gbl.GetCurToken();
            var formContent = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("Token", Token)
            });

            string response = await HttpHelper.HttpPostRequest("Fees/GetFeesHolydays", formContent);
            if (JsonHelper.IsJsonResponse(response))
            {
                if (JsonHelper.IsSuccessTrue(response))
                {
                    model = (List<AppFeesHolydayModel>)JsonHelper.GetObjectByPath(model, response, "data");
                }
            }
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppFeesData.GetFeesHolydays:" + ex.Message);
        }
        return model;
    }
}
