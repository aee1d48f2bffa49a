/*
 * Opens the app's SQLite file in the app data directory and creates, rebuilds or clears its
 * tables. The constructor leaves an open connection in db for the data classes. The three
 * maintenance methods each open a fresh connection, run their steps and, on success, set db to
 * null. They are async void, so a caller cannot await them: control returns at the first await,
 * and the tables may not be ready yet. Their errors are caught, and only CleanDBData logs them.
 */
#nullable disable warnings

using System;
using System.IO;
using SQLite;
using Microsoft.Maui.Storage;
using CabClients.AppModel;

namespace CabClients.AppData;
public class SQLiteHelper
{
    public SQLiteAsyncConnection db;
    const string DatabaseFilename = "ralneto.db3";
    const SQLiteOpenFlags Flags =
        SQLiteOpenFlags.ReadWrite |
        SQLiteOpenFlags.Create |
        SQLiteOpenFlags.SharedCache;

    string DatabasePath =>
        Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);

    public SQLiteHelper()
    {
        try
        {
            // The third argument stores DateTime values as ticks; any failure is swallowed and
            // leaves db null.
            db = new SQLiteAsyncConnection(DatabasePath, Flags, true);
        }
        catch (Exception) { }
    }

    public async void CreateTables()
    {
        try
        {
            db = new SQLiteAsyncConnection(DatabasePath, Flags, true);
            await db.CreateTableAsync<AppUserModel>();
            await db.CreateTableAsync<AppFeesModel>();
            await db.CreateTableAsync<AppFeesHolydayModel>();
            await db.CreateTableAsync<FeesByCarModel>();
            await db.CreateTableAsync<AppMessageModel>();
            await db.CreateTableAsync<AppTripModel>();
            db = null;
        }
        catch (TypeInitializationException) { } 
        catch (Exception) { }
    }

    /// <summary>
    /// Drops and recreates every table except Users, so the stored user survives while fees,
    /// holidays, messages and trips are emptied.
    /// </summary>
    public async void RecreateDBData()
    {
        try
        {
            db = new SQLiteAsyncConnection(DatabasePath, Flags, true);
            await db.DropTableAsync<AppFeesModel>();
            await db.DropTableAsync<AppFeesHolydayModel>();
            await db.DropTableAsync<FeesByCarModel>();
            await db.DropTableAsync<AppMessageModel>();
            await db.DropTableAsync<AppTripModel>();
            await db.CreateTableAsync<AppFeesModel>();
            await db.CreateTableAsync<AppFeesHolydayModel>();
            await db.CreateTableAsync<FeesByCarModel>();
            await db.CreateTableAsync<AppMessageModel>();
            await db.CreateTableAsync<AppTripModel>();
            db = null;
        }
        catch (TypeInitializationException) { } 
        catch (Exception) { }
    }

    public async void CleanDBData()
    {
        try
        {
            db = new SQLiteAsyncConnection(DatabasePath, Flags, true);

            // Only the count is used: messages and trips are wiped only when no trip has Sync
            // false, so unsynced trips are kept.
            string SQL = "SELECT autoid FROM Trips WHERE Sync=false;";
            int iret = (await db.QueryAsync<AppTripModel>(SQL)).Count;
            if (iret <= 0)
            {
                await db.DropTableAsync<AppMessageModel>();
                await db.DropTableAsync<AppTripModel>();
                await db.CreateTableAsync<AppMessageModel>();
                await db.CreateTableAsync<AppTripModel>();
            }
            db = null;
        }
        catch (TypeInitializationException ex) { Gbl.FileLogError("SQLiteHelper.CleanDBData:" + ex.Message); }
        catch (Exception ex) { Gbl.FileLogError("SQLiteHelper.CleanDBData:" + ex.Message); }
    }
}
