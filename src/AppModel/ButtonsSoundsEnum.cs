/*
 * Gives each sound cue the bare name of a .wav file, with no directory part, as a compile-time
 * string constant.
 */
using static System.Net.Mime.MediaTypeNames;

namespace CabClients.AppModel
{
    public static class ButtonsSoundsEnum
    {
        public const string Click = "click_double.wav";
        public const string NotiService = "dingdong_airplane.wav";
        public const string OnFront = "horn_double.wav";
        public const string AcceptService = "click_accept.wav";
        public const string CancelService = "slotmachine_alert.wav";
    }
}
