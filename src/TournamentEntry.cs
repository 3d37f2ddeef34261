/*
 * Holds the avatar, name, flare and loser-mark references for one tournament entry and has no
 * logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TournamentEntry : MonoBehaviour
{
	public Image avatar;
	public Image innerAvatar;
	public GameObject loserMark;
	public Text nameText;
	public Image flareImage;
}
