// Stand-in for CommunityToolkit.Maui (popups), which no registry here serves.
// A popup is shown over a page by ShowPopup/ShowPopupAsync and stays in Popup.Open until
// Close(result) ends it; ShowPopupAsync completes with that result.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        /// <summary>Popups open now, the newest last (the device and tests read it).</summary>
        public static List<Popup> Open { get; } = new List<Popup>();

        readonly TaskCompletionSource<object> closed = new TaskCompletionSource<object>();

        public Color Color { get; set; }
        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

        internal Task<object> Result => closed.Task;

        public void Close(object result = null)
        {
            lock (Open) Open.Remove(this);
            closed.TrySetResult(result);
        }
    }

    public static class PopupExtensions
    {
        public static void ShowPopup<T>(this Page page, T popup) where T : Popup
        {
            popup.Parent = page;
            lock (Popup.Open) Popup.Open.Add(popup);
        }

        public static Task<object> ShowPopupAsync<T>(this Page page, T popup) where T : Popup
        {
            ShowPopup(page, popup);
            return popup.Result;
        }
    }
}
