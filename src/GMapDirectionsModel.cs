/*
 * Plain serializable classes with lowercase and snake_case property names that hold leg, step,
 * location and distance or duration data in JSON form. A GMapLeg holds start and end addresses,
 * locations and a list of GMapLegStep, and each leg or step carries GMapTextValue pairs of display
 * text and numeric value. Every nested object, list and string starts non-null, so a field missing
 * from the source data still reads as an empty value. GMapLoc can hand its coordinates to
 * AppLibs.AppMod.JsonFromClass as a GPSLatLonModel.
 */
using Newtonsoft.Json;

namespace CabClients
{
    [Serializable]
    public class GMapKmTime
    {
        public GMapTextValue distance { get; set; } = new GMapTextValue();
        public GMapTextValue duration { get; set; } = new GMapTextValue();
    }

    [Serializable]
    public class GMapLeg
    {
        public GMapTextValue distance { get; set; } = new GMapTextValue();
        public GMapTextValue duration { get; set; } = new GMapTextValue();
        public string end_address { get; set; } = "";
        public GMapLoc end_location { get; set; } = new GMapLoc();
        public string start_address { get; set; } = "";
        public GMapLoc start_location { get; set; } = new GMapLoc();
        public List<GMapLegStep> steps { get; set; } = new List<GMapLegStep>();
    }

    [Serializable]
    public class GMapLegStep
    {
        public GMapTextValue distance { get; set; } = new GMapTextValue();
        public GMapTextValue duration { get; set; } = new GMapTextValue();
        public GMapLoc start_location { get; set; } = new GMapLoc();
        public GMapLoc end_location { get; set; } = new GMapLoc();
        public string html_instructions { get; set; } = "";
        public string travel_mode { get; set; } = "";
    }

    [Serializable]
    public class GMapLoc
    {
        public double lat { get; set; }
        public double lng { get; set; }

        public string ToLatLonString()
        {
            // Copies lat and lng into the capitalised Lat and Lng of a new GPSLatLonModel and
            // returns whatever string JsonFromClass produces for it.
            return AppLibs.AppMod.JsonFromClass( new GPSLatLonModel() { Lat= lat, Lng= lng });
        }
    }

    [Serializable]
    public class GMapTextValue
    {
        public string text { get; set; } = "";
        /// <summary>
        /// Numeric counterpart of text, kept as a long.
        /// </summary>
        public long value { get; set; }
    }

    [Serializable]
    public class GPSLatLonModel
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
