/*
 * Saves and reads rows of the local Messages table through a per-instance SQLiteHelper connection.
 * Save inserts when no row has the model's id and updates otherwise, returning the affected-row
 * count as text; the reads return an empty model or list on failure.
 */
#nullable disable warnings

using SQLite;
using CabClients.AppModel;

namespace CabClients.AppData;
internal class AppMessageData
{
    private SQLiteHelper sqlite = new SQLiteHelper();
    public async Task<string> Save(AppMessageModel obj)
    {
        string result;
        try
        {
            string SQL = $"SELECT * FROM Messages WHERE id='{obj.id}';";
            int iret = 0;
            var dataQry = new List<AppMessageModel>();
            dataQry = await sqlite.db.QueryAsync<AppMessageModel>(SQL);
            if (dataQry.Count <= 0)
                iret = await sqlite.db.InsertAsync(obj);
            else
                iret = await sqlite.db.UpdateAsync(obj);
            result = iret.ToString();
        }
        catch (Exception ex)
        {
            // Unlike the reads, a failed Save is not logged; only the exception message is
            // returned.
            result = ex.Message;
        }
        return result;
    }

    public async Task<AppMessageModel> Read(long id)
    {
        AppMessageModel obj = new AppMessageModel();
        try
        {
            string SQL = $"SELECT * FROM Messages WHERE id='{id}';";
            var dataQry = new List<AppMessageModel>();
            dataQry = await sqlite.db.QueryAsync<AppMessageModel>(SQL);
            // No match makes the index throw; the catch logs it and the new empty model is
            // returned.
            obj = dataQry[0];
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppMessageData.Read:" + ex.Message);
        }
        return obj;
    }

    public async Task<List<AppMessageModel>> Read()
    {
        List<AppMessageModel> tbl = new List<AppMessageModel>();
        try
        {
            string SQL = "SELECT * FROM Messages Order By id;";
            tbl = await sqlite.db.QueryAsync<AppMessageModel>(SQL);
        }
        catch (Exception ex)
        {
            Gbl.FileLogError("AppMessageData.Read1:" + ex.Message);
        }
        return tbl;
    }
}
