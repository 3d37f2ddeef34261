/*
 * Adds the Garage's chat panel and the map's leaderboard rows and details popup. The chat panel
 * hugs the bottom edge, its inactive message template is wired before the chat handler, and typing
 * calls the handler. On the map it finds the leaderboards handler that BuildGameModeSelection put
 * on the canvas. It gives that handler trend and background sprites, ten wired entries that open
 * details when clicked, and a hidden details popup that is linked to it both ways.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Issue M: the Garage's public chat panel; the map's leaderboard rows and player details popup.
public static partial class Scenes
{
    static partial void GarageOfM(Transform canvas)
    {
        // The panel is anchored along the full width of the bottom edge and runs from 100 below it
        // to 230 above it, 330 tall in all.
        RectTransform panel = Ui("ChatPanel", Ui("Chat", canvas));
        panel.anchorMin = Vector2.zero;
        panel.anchorMax = new Vector2(1, 0);
        panel.offsetMin = new Vector2(0, -100);
        panel.offsetMax = new Vector2(0, 230);
        ChatHandler chat = panel.gameObject.AddComponent<ChatHandler>();
        chat.scrollRectCG = Ui<CanvasGroup>("Messages", panel);
        chat.scrollRectCG.blocksRaycasts = false;
        ChatMessageObject line = Wire(Ui<ChatMessageObject>("ChatMessage", Ui("Content", chat.scrollRectCG.transform)));
        line.gameObject.SetActive(false);
        chat.chatMessage = line.gameObject;
        // inputField is used only after Wire(chat). Each edit calls InputFieldEdit, and the new
        // text is ignored.
        Wire(chat).inputField.onValueChanged.AddListener(s => chat.InputFieldEdit());
    }

    static partial void GameModeSelectionOfM(Transform canvas)
    {
        // Find returns null when no LeaderboardsHandler child exists, so this must run after
        // BuildGameModeSelection has made it.
        LeaderboardsHandler board = canvas.Find("LeaderboardsHandler").GetComponent<LeaderboardsHandler>();
        board.trendUp = Blank("trendUp");
        board.trendDown = Blank("trendDown");
        board.trendSame = Blank("trendSame");
        board.playerBackground = Blank("playerBackground");
        board.otherBackground = Blank("otherBackground");
        // The ten entries go under popupContainerTransform and replace the empty array set
        // earlier. Each foreach pass gives its lambda its own entry, so a click shows that entry's
        // details.
        board.entries = Enumerable.Range(1, 10).Select(i => Wire(Ui<LeaderboardsEntry>("Entry" + i, board.popupContainerTransform))).ToArray();
        foreach (LeaderboardsEntry entry in board.entries)
            entry.gameObject.AddComponent<Button>().onClick.AddListener(() => board.ShowDetails(entry));

        RectTransform root = Ui("LeaderboardsDetails", canvas);
        root.gameObject.SetActive(false);
        LeaderboardsDetailsHandler details = root.gameObject.AddComponent<LeaderboardsDetailsHandler>();
        details.mainCanvasGroup = root.gameObject.AddComponent<CanvasGroup>();
        details.leaderboardsHandler = board;
        board.detailsHandler = Wire(details);
        // Finishing an edit of the name field calls FinishInput.
        details.nameInputField.onEndEdit.AddListener(s => details.FinishInput());
    }
}
