/*
 * Defines the data shapes a cab-client app keeps and exchanges. The classes marked with sqlite-net
 * Table attributes map to local Trips, Users, FeesByCar and FeesHolydays tables. AppTripModelApi
 * extends the trip row with lists of extra fees, route steps and stops that carry a TripId. The
 * remaining classes are plain view items that hold display text for list views. The classes hold
 * data only and have no logic; Serializable and the Newtonsoft import let them be serialized.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using SQLite;

namespace CabClients.AppModel
{
    /// <summary>
    /// A single trip row in the Trips table. It keeps two parallel sets of distance, time and price
    /// fields, one set prefixed Guest and one unprefixed (FactKm, PriceKm and so on). Each set is a
    /// separate column group, and no code here keeps the two sets in step.
    /// </summary>
    [Serializable]
    [Table("Trips")]
    public class AppTripModel
    {
        /// <summary>
        /// autoid is the local row key, which SQLite assigns on insert. id is an ordinary column
        /// with no unique mapping, so several rows can hold the same id, and finding a trip by id
        /// takes a query.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public long autoid { get; set; }
        public long id { get; set; }
        public string idInDriver { get; set; } = "";

        public short OfficeId { get; set; }
        public long ClientId { get; set; }

        /// <summary>
        /// MaxLength only shapes the column type that sqlite-net declares. SQLite does not reject
        /// or truncate longer text, so these lengths are not enforced when rows are stored.
        /// </summary>
        [MaxLength(200)]        
        public string ClientName { get; set; } = "";
        
        [MaxLength(200)]
        public string ContactName { get; set; } = "";
           
        public long DriverId { get; set; }           
        
        [MaxLength(100)]
        public string DriverName { get; set; } = "";
        public double DriverDistance { get; set; }
        public string DriverLoc { get; set; } = "";
        public long VehicleId { get; set; }
        public string VehiclePlate { get; set; } = "";
        public string VehicleBrand { get; set; } = "";
        public string VehicleModel { get; set; } = "";
        public string VehicleColor { get; set; } = "";
        public int VehicleTypeId { get; set; }
        public double VehicleTypePassTon { get; set; }
        [MaxLength(25)]
        public string VehicleTypeName { get; set; } = "";
        public int ServiceTypeId { get; set; }
        [MaxLength(25)]
        public string ServiceTypeName { get; set; } = "";

        [MaxLength(10)]
        public string EditSource { get; set; } = "";
        [MaxLength(100)]        
        public string GPSBegin { get; set; } = "";
        [MaxLength(100)]        
        public string GPSEnd { get; set; } = "";
        [MaxLength(100)]        
        public string GPSAddressBegin { get; set; } = "";
        [MaxLength(100)]        
        public string GPSAddressEnd { get; set; } = "";
        [MaxLength(300)]        
        public string AddressToPickup { get; set; } = "";
        public string AddressPickAdminArea { get; set; } = "";
        public string AddressPickLocality { get; set; } = "";
        [MaxLength(300)]
        public string AddressToDropOff { get; set; } = "";
        public string AddressDropAdminArea { get; set; } = "";
        public string AddressDropLocality { get; set; } = "";

        public bool IsFreeDropoff { get; set; }
        /// <summary>
        /// These three dates default to the local time at which the object is built. A new model
        /// therefore never holds an unset date and cannot be told apart from one with a real time
        /// by these fields alone.
        /// </summary>
        public DateTime DateTimeStart { get; set; }= DateTime.Now;
        public DateTime DateTimeDone { get; set; }= DateTime.Now;
        public DateTime BookingDateTime { get; set; }= DateTime.Now;
        public bool PriceFrozen { get; set; }
        public bool MultiStop { get; set; }
        
        [MaxLength(200)]        
        public string ClientNotes { get; set; } = "";
        [MaxLength(200)]        
        public string DriverNotes { get; set; } = "";
        [MaxLength(200)]        
        public string Notes { get; set; } = "";
        public bool IsBooking { get; set; }
        
        [MaxLength(500)]        
        public string CancelType { get; set; } = "";
        [MaxLength(200)]        
        public string CancelReason { get; set; } = "";
        
        [MaxLength(10)]        
        public string Status { get; set; } = "";
        public string AppStatus { get; set; } = "";
        public string ServiceDetailsNote { get; set; } = "";
        public bool AppNotify { get; set; }
        /// <summary>
        /// Money and rate fields are decimal so that base-10 amounts such as 0.10 are stored
        /// exactly, without binary floating-point rounding.
        /// </summary>
        public decimal FeeKmPrice { get; set; }
        public decimal FeeMinPrice { get; set; }
        public decimal FeeDispatchPrice { get; set; }
        public decimal FeeTaxVehiceX100 { get; set; }
        public decimal FeeCompanyX100 { get; set; }
        public decimal FeeOthersX100 { get; set; }
        public decimal FeeDiscountX100 { get; set; }
        public decimal FeeCompanyFactor { get; set; }
        public decimal FeeBankX100 { get; set; }


        /// <summary>
        /// The Guest group mirrors the unprefixed Fact and Price fields below it, one column for
        /// each value.
        /// </summary>
        public decimal GuestKm { get; set; }
        public decimal GuestMin { get; set; }
        public decimal GuestPriceKm { get; set; }
        public decimal GuestPriceTime { get; set; }

        public decimal GuestPriceDriver { get; set; }
        public decimal GuestPriceDrivNet{ get; set; }
        public decimal GuestPriceCompany { get; set; }
        public decimal GuestPriceCompNet { get; set; }
        public decimal GuestPriceTax { get; set; }
        public decimal GuestPriceService { get; set; }
        public decimal GuestPriceBank { get; set; }
        public decimal GuestPriceClient { get; set; }
        public decimal GuestPriceClientDiscount { get; set; }
        public decimal GuestPriceClientNet { get; set; }

        public decimal FactKm { get; set; }
        public decimal FactMin { get; set; }
        public decimal PriceKm { get; set; }
        public decimal PriceTime { get; set; }

        public decimal PriceDriver { get; set; }
        public decimal PriceDrivTip { get; set; }
        public decimal PriceDrivBonus { get; set; }
        public decimal PriceDrivNet{ get; set; }
        public decimal PriceCompany { get; set; }
        public decimal PriceCompNet { get; set; }
        public decimal PriceTax { get; set; }
        public decimal PriceService { get; set; }
        public decimal PriceBank { get; set; }
        public decimal PriceSurcharge { get; set; }
        public decimal PriceInterCity { get; set; }
        public decimal PriceTolls { get; set; }
        public decimal PriceOthers { get; set; }
        public decimal PriceClient { get; set; }
        public decimal PriceClientDiscount { get; set; }
        public decimal PriceClientNet { get; set; }
        public decimal PriceTotal { get; set; }

        /// <summary>
        /// Booleans are stored by sqlite-net as integer columns holding 0 or 1.
        /// </summary>
        public bool ClientIsPartner_ { get; set; }
        public bool Sync { get; set; }
    }

    /// <summary>
    /// OBJECT THAT RETURNS ONLINE API TRIP
    /// </summary>
    /// 
    [Serializable]
    public class AppTripModelApi : AppTripModel
    {
        /// <summary>
        /// The three lists start empty, so a new instance, or a JSON payload that leaves them out,
        /// can be iterated without a null check. Each list item links back to its trip through its
        /// own TripId.
        /// </summary>
        public List<AppTripPriceOtherModel> FeeOthers_ { get; set; } = new ();
        public List<AppTripStepModel> Steps_ { get; set; } = new (); // Routes steps
        public List<AppTripStopModel> Stops_ { get; set; } = new (); // MultiStops markers
    }

    [Serializable]
    public class AppTripPriceOtherModel
    {
        /// <summary>
        /// One extra fee line belonging to a trip, matched to the trip by TripId and to a fee by
        /// FeeId.
        /// </summary>
        public int id { get; set; }
        public long TripId {  get; set; }
        public int FeeId { get; set; }
        public decimal FeePrice { get; set; }
        public bool IsInSource { get; set; } // IS INCLUDED IN POLYLINE OF DRIVER TRIP OR FROM OR TO SEARCH PLACE
        public string FeeName { get; set; } = "";
    }
    [Serializable]
    public class AppTripStepModel
    {
        /// <summary>
        /// One route segment of a trip, given by its start and end coordinates in degrees as
        /// doubles.
        /// </summary>
        public long id { get; set; }
        public long TripId { get; set; }
        public double StartLat { get; set; }
        public double StartLng { get; set; }
        public double EndLat { get; set; }
        public double EndLng { get; set; }
    }
    [Serializable]
    public class AppTripStopModel
    {
        /// <summary>
        /// One stop marker of a multi-stop trip: a coordinate plus free text for the address and
        /// details.
        /// </summary>
        public long id { get; set; }
        public long TripId { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string Address { get; set; } = "";
        public string Details { get; set; } = "";
    }

    


    /// <summary>
    /// USER APP
    /// </summary>
    /// 
    [Serializable]
    [Table("Users")]
    public class AppUserModel
    {
        /// <summary>
        /// Unlike autoid in the trip table, Id has no AutoIncrement, so the caller must set it.
        /// Inserting a second row with the same Id breaks the primary-key constraint.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        [MaxLength(100)]
        public string Name { get; set; } = "";
        [MaxLength(100)]
        public string FirstName { get; set; } = "";
        [MaxLength(100)]
        public string LastName { get; set; } = "";
        [MaxLength(100)]
        public string Email { get; set; } = "";
        /// <summary>
        /// Gbl.GetCurToken reads Email and Password from the loaded user model to build the request
        /// token.
        /// </summary>
        [MaxLength(20)]
        public string Password { get; set; } = "";
        
        [MaxLength(20)]
        public string IDType { get; set; } = "";
        [MaxLength(10)]
        public string IDNumber { get; set; } = "";
        
        [MaxLength(20)]
        public string Phone1 { get; set; } = "";
        [MaxLength(200)]
        public string Address1 { get; set; } = "";
        public DateTime Birthday { get; set; }
      
        [MaxLength(500)]
        public string Notes { get; set; } = "";

        public bool IsPartner {get; set;}
        
        [MaxLength(300)]
        public string App_FCM_Token { get; set; } = "";
    }

    /// <summary>
    /// FEES BY CAR
    /// </summary>
    /// 
    [Serializable]
    [Table("FeesByCar")]
    public class FeesByCarModel
    {
        /// <summary>
        /// The vehicle type is the key, so the table holds at most one fee row for each type.
        /// </summary>
        [PrimaryKey]
        public int VehicleType { get; set; }
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string ImageUrl { get; set; } = "";
        public decimal PriceMin { get; set; }
        public decimal PriceKm { get; set; }
        public decimal Tax { get; set; }
        public decimal PassengersTons { get; set; }
    }
    /// <summary>
    /// Display-only data for a vehicle-type list entry. It has no table mapping, so it is never
    /// stored.
    /// </summary>
    public class CarsTypesListViewItem
    {
        public int VehicleType { get; set; }
        public string IconUrl { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
    }
    /// <summary>
    /// FEES AND HOLYDAYS
    /// </summary>
    /// 
    [Serializable]
    [Table("FeesHolydays")]
    public class AppFeesHolydayModel
    {
        /// <summary>
        /// The holiday text itself is the key, so each distinct holiday string can be stored only
        /// once.
        /// </summary>
        [PrimaryKey]
        public string Holiday { get; set; } = "";
        public string Note { get; set; } = "";
    }

    /// <summary>
    /// OBJECT FOR TRIPLIST VIEW
    /// </summary>
    /// 

    public class TripListViewItem
    {
        /// <summary>
        /// Every field except Id is a string, so the view shows it without conversion. Each field
        /// keeps its literal default text until it is assigned.
        /// </summary>
        public long Id { get; set; }
        public string BookingDateTime { get; set; } = "dd-MM-yy HH:mm";
        public string AddressToPickup { get; set; } = "HOME";
        public string AddressToDropOff { get; set;} = "DESTINATION";
        public string ContactName { get; set; } = "ME";
        public string Status { get; set; } = "NONE";
        public string PriceTotal { get; set; } = "0.00";
    }

    public class TripStopListViewItem
    {
        public string IconUrl{get; set;} = "";
        /// <summary>
        /// Both locations start as new instances rather than null, so code that reads their members
        /// works before they are set.
        /// </summary>
        public AppLatLonAddModel StartLocation {get; set;} = new AppLatLonAddModel();
        public AppLatLonAddModel EndLocation {get; set;} = new AppLatLonAddModel();
        public string Details {get; set;} = "";

    }
}
