// Stand-in for Stan's Assets native dialogs (AndroidRateUsPopUp, AndroidDialogResult, IOSDialogResult) and for the
// Utils.Android.UI namespace the game imports: a dialog prints itself and, on a later frame, answers with the button
// that the host setting "dialog-button" names (a button's label or yes/rate, later/remind, no/decline; fallback the
// first button).
using System;
using System.Linq;
using Utils.Android.UI;

namespace Utils.Android.UI
{
    static class StandInDialog
    {
        internal static int Show(string title, string message, params string[][] buttons)
        {
            UnityEngine.Debug.Log("[Dialog] " + title + ": " + message + " " + string.Concat(buttons.Select(b => "[" + b[0] + "]")));
            string pick = Stubs.HostSettings.Get("dialog-button", buttons[0][0]).ToLowerInvariant();
            int i = Array.FindIndex(buttons, b => b.Any(n => n.ToLowerInvariant() == pick));
            return Math.Max(0, i);
        }
    }
}

public enum IOSDialogResult { RateButtonPressed, RemindButtonPressed, DeclineButtonPressed }
public enum AndroidDialogResult { RateButtonPressed, RemindButtonPressed, DeclineButtonPressed }

public class AndroidRateUsPopUp
{
    public event Action<AndroidDialogResult> ActionComplete;

    public static AndroidRateUsPopUp Create(string title, string message, string url, string yes, string later, string no)
    {
        AndroidRateUsPopUp popup = new AndroidRateUsPopUp();
        string[][] buttons = { new[] { yes, "yes", "rate" }, new[] { later, "later", "remind" }, new[] { no, "no", "decline" } };
        AndroidDialogResult r = (AndroidDialogResult)StandInDialog.Show(title, message, buttons);
        Stubs.LaterFrames.Add(() =>
        {
            UnityEngine.Debug.Log("[Dialog] " + title + " -> " + buttons[(int)r][0] + (r == AndroidDialogResult.RateButtonPressed ? ", opening " + url : ""));
            if (popup.ActionComplete != null) popup.ActionComplete(r);
        });
        return popup;
    }
}
