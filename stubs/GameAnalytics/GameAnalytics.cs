// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): each event the game sends is printed to the console.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Source = 1, Sink = 2 }
    public enum GAProgressionStatus { Start = 1, Complete = 2, Fail = 3 }

    public static class GameAnalytics
    {
        static void Send(string kind, string text) { Debug.Log("[GameAnalytics] " + kind + " " + text); }

        /// <summary>
        /// Every resource event is printed; GameAnalytics drops resource events whose currency or
        /// item type is not set up in its settings.
        /// </summary>
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Send("resource", flowType + ":" + currency + ":" + itemType + ":" + itemId + " amount=" + amount);
        }

        public static void NewDesignEvent(string eventName) { Send("design", eventName); }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Send("progression", progressionStatus + ":" + progression01 + ":" + progression02);
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Send("business", currency + " " + amount + " " + itemType + ":" + itemId + " cart=" + cartType);
        }
    }
}
