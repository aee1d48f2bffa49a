/*
 * Calls SQLiteHelper.CreateTables before setting the AppShell main page, so tables are created
 * first; if either step throws, the exception is swallowed and MainPage stays unset.
 */
using CabClients.AppData;

namespace CabClients
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            try
            {

                var sqliteHelper = new SQLiteHelper();
                sqliteHelper.CreateTables();

                MainPage = new AppShell();
            }
            catch (Exception) { }
        }
    }
}
