using CabClients.AppData;
using CabClients.AppModel;

namespace CabClients.AppLogic
{
    /// <summary>
    /// The office's fees (Gbl.FeeParams): Model over the local fee tables and the server's Fees calls.
    /// </summary>
    public class AppFeesLogic
    {
        private AppFeesData data = new AppFeesData();
        public AppFeesModel Model { get; set; } = new AppFeesModel();

        public async Task Read()
        {
            Model = await data.Read();
        }

        public Task<string> Save() => data.Save(Model);

        public Task<List<FeesByCarModel>> ReadByCar() => data.ReadByCar();

        /// <summary>
        /// When the server's fee version is newer than the stored one, fetches and stores the general
        /// fees, the fees by car type and the holidays; returns the text shown to the rider.
        /// </summary>
        public async Task<string> CheckSvrVer()
        {
            int svrVer = await data.GetSvrVer();
            AppFeesModel local = await data.Read();
            if (svrVer <= local.FeesVer)
                return $"Tarifas al día, versión {local.FeesVer}.";

            AppFeesModel grl = await data.GetSvrFeesGrl();
            if (grl == null || grl.id <= 0)
                return "Intente de nuevo o llame al callcenter.";

            List<FeesByCarModel> cars = await data.GetSvrFeesByCar() ?? new List<FeesByCarModel>();
            foreach (FeesByCarModel car in cars)
                await data.SaveByCar(car);
            await data.DeleteByCar(string.Join(",", cars.Select(c => c.VehicleType)));

            List<AppFeesHolydayModel> days = await data.GetSvrFeesHolydays() ?? new List<AppFeesHolydayModel>();
            foreach (AppFeesHolydayModel day in days)
                await data.SaveHolyday(day);
            await data.DeleteHolyday(string.Join(",", days.Select(d => "'" + d.Holiday.Replace("'", "''") + "'")));

            // The version is stored last, so a sync cut short is tried again next time.
            grl.FeesVer = svrVer;
            await data.Save(grl);
            Model = await data.Read();
            return $"Tarifas actualizadas, versión {svrVer}.";
        }
    }
}
