/*
 * Runs the chat panel. While the saved ftue_state is below 10 (a missing value reads as 999), it
 * pins the panel at its collapsed offsets and removes itself. Otherwise it registers with
 * FirebaseHandler, clones the message template for each received message and sends typed lines.
 * BackgroundClick toggles between the collapsed and expanded offsets. Each frame, LateUpdate lifts
 * the parent above the on-screen keyboard, turns the arrow to match the panel height and collapses
 * the panel on a tap above it.
 */
using UnityEngine;
using UnityEngine.UI;
using ES2Types;

public class ChatHandler : MonoBehaviour {

    public GameObject chatMessage;
    public InputField inputField;
    public CanvasGroup scrollRectCG;

    public RectTransform arrowTransform;

    /// <summary>
    /// expanded is the target state that BackgroundClick toggles. isRotated records which way the
    /// arrow last turned, so a rotation starts only when the state changes.
    /// </summary>
    bool expanded = false;
    bool wasExpanded = false;
    bool isRotated = false;

    // Use this for initialization
    void Start () {
		if (FTUEHandler.Load<int>("ftue_state", 999) < 10)
        {
            // This local shadows the component's transform property; base.transform reaches the
            // real one.
            RectTransform transform = (RectTransform)base.transform;
            transform.offsetMin = new Vector2(0, -100);
            transform.offsetMax = new Vector2(0, 230);

            transform = (RectTransform)base.transform.parent;
            transform.anchoredPosition = new Vector2(0, -128);

            // Only this component is destroyed, so the panel stays visible with no message
            // callback and no LateUpdate.
            Destroy(this);
        }
        else
        {
            FirebaseHandler.SetCallback(_MessageReceiver);
        }
	}

    private void OnDestroy()
    {
        // Clears the callback so messages are not delivered to a destroyed panel; a hidden panel
        // keeps receiving them.
        FirebaseHandler.SetCallback(null);
    }

    private void LateUpdate()
    {
        RectTransform transform = (RectTransform)base.transform.parent;
        // This is the scale of the 2048x1536 reference layout, taken on the tighter axis. On a
        // 1024x768 screen the ratio is 0.5, so a 300-pixel keyboard lifts the parent 600 canvas
        // units.
        float ratio = Mathf.Min(Screen.width / 2048f, Screen.height / 1536f);
        transform.anchoredPosition = new Vector2(0, TouchScreenKeyboard.area.height / ratio);

        // 231 is just above the collapsed top offset of 230, so the arrow turns to 180° as the
        // panel expands and back as it collapses. Existing arrow animations are removed first so
        // two rotations don't run at once.
        if (((RectTransform)base.transform).offsetMax.y > 231 && !isRotated)
        {
            foreach (UIAnimation anims in arrowTransform.GetComponents<UIAnimation>())
            {
                Destroy(anims);
            }
            UIAnimation.AddRotation(arrowTransform, 0.3f, new Vector3(0, 0, 180), EaseType.AppleEasing);
            isRotated = true;
        }
        else if (((RectTransform)base.transform).offsetMax.y <= 231 && isRotated)
        {
            foreach (UIAnimation anims in arrowTransform.GetComponents<UIAnimation>())
            {
                Destroy(anims);
            }
            UIAnimation.AddRotation(arrowTransform, 0.3f, new Vector3(0, 0, 0), EaseType.AppleEasing);
            isRotated = false;
        }

        if (expanded && Input.GetMouseButtonUp(0))
        {
            // A release above the panel's top edge, raised with its parent over the keyboard, in
            // screen pixels, collapses it.
            if (Input.mousePosition.y > (transform.anchoredPosition.y + ((RectTransform)base.transform).offsetMax.y) * ratio)
            {
                BackgroundClick();
            }
        }
    }

    void _MessageReceiver(FirebaseHandler.ChatMessage msg)
    {
        // Each message is a copy of the template, placed under the template's parent. The copy is
        // switched on at the end because it starts with the template's active state.
        GameObject msgObj = Instantiate(chatMessage);
        msgObj.transform.SetParent(chatMessage.transform.parent, false);

        ChatMessageObject cmo = msgObj.GetComponent<ChatMessageObject>();
        cmo.content.text = msg.content;
        cmo.username.text = msg.senderName + ":";
        // HH:mm gives 24-hour time, so 2:05 pm shows as "[14:05]".
        cmo.time.text = "[" + string.Format("{0:HH:mm}", msg.timeStamp) + "]";

        msgObj.gameObject.SetActive(true);

        UIAnimation.AddPosition((RectTransform)chatMessage.transform.parent, 0.3f, Vector2.zero, EaseType.AppleEasing);
    }
    
    public void BackgroundClick()
    {
        expanded = !expanded;

        RectTransform transform = (RectTransform)base.transform;

        if (expanded)
        {
            // The expanded top offset is 70 plus half the screen height in canvas units; a
            // 1536-pixel-tall screen at ratio 1 gives 70 + 768 = 838.
            UIAnimation.AddOffset(transform, 0.5f, new Vector2(0, 0), new Vector2(0, 70 + Screen.height / 2f / Mathf.Min(Screen.width / 2048f, Screen.height / 1536f)), EaseType.AppleEasing);
            scrollRectCG.blocksRaycasts = true;
        }
        else
        {
            // Collapsing drops focus from the input and stops the scroll area taking raycasts.
            UIAnimation.AddOffset(transform, 0.5f, new Vector2(0, -100), new Vector2(0, 230), EaseType.AppleEasing);
            inputField.DeactivateInputField();
            scrollRectCG.blocksRaycasts = false;
        }
    }

    public void SendMessage()
    {
        string message = inputField.text;
        inputField.text = string.Empty;

        // A message made only of spaces is dropped; the field is cleared either way. The sender
        // name defaults to "PLAYER".
        if (message.Replace(" ", string.Empty).Length > 0)
        {
            FirebaseHandler.AddPublicMessage(message, 0, FTUEHandler.Load<string>("playerName", "PLAYER"));
        }
    }

    public void InputFieldEdit()
    {
        // A newline in the field acts as send: it is stripped and the remaining text is sent.
        if (inputField.text.Contains("\n"))
        {
            inputField.text = inputField.text.Replace("\n", string.Empty);
            SendMessage();
        }
    }
}
