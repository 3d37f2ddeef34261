/*
 * Holds the three text fields that ChatHandler fills for each received message.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessageObject : MonoBehaviour {

    public Text time;
    public Text username;
    public Text content;

}
