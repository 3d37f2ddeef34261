/*
 * Holds one leaderboard row's UI references and player identifiers as plain fields, without
 * behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsEntry : MonoBehaviour
{

	public Image trendImage;
	public Image backgroundImage;
	public Text positionText;
	public Text rpText;
	public Text xpText;
	public Text nameText;
	public string playerID;
	public string countryID;
	public bool isPlayer;
}
