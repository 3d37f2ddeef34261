/*
 * Connects the game to GameSparks: it logs in with the device identifier, can link a Facebook
 * account, runs matchmaking and friend challenges, and relays a two-player race over a realtime
 * session. Awake keeps one persistent instance and subscribes to server messages, and the static
 * methods reach that instance for coroutines and realtime callbacks. FindMatch stores the caller's
 * callbacks. When a match is found, it builds the realtime component whose OnRTPacket dispatches
 * opcode-tagged packets: opponent data exchange, clock sync that sets StartTime, input relay,
 * finish times and heartbeat ticks. Update reads the shared static state to drop a silent race
 * after two seconds and to push a cloud save every 60 seconds for Facebook users, in the format
 * LoadCloudSave reads back.
 */
using UnityEngine;
using UnityEngine.UI;
using Google2u;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using GameSparks.RT;
using Facebook.Unity;

/// <summary>
/// Static methods that start coroutines or realtime callbacks dereference instance, so one of these
/// components must have run Awake before they are called.
/// </summary>
public class GameSparksManager : MonoBehaviour {
    /// <summary>
    /// The realtime session component for the current match, added to the instance's GameObject.
    /// Every Send method dereferences it, so they can only run after a match has been found.
    /// </summary>
    static GameSparksRTUnity realtimeMatch;
    public static bool IsAuthenticated;
    /// <summary>
    /// Amount by which the server clock leads the local clock, derived from the latest OP_CLOCKSYNC
    /// reply; OP_RECEIVESTARTTIME subtracts it to get a local StartTime.
    /// </summary>
    static System.TimeSpan serverTimeOffset;
    /// <summary>
    /// Round trip of the last clock sync in milliseconds, measured as local now minus the timestamp
    /// this client sent.
    /// </summary>
    static double roundTripTime;
    /// <summary>
    /// UTC race start. A found match resets it to the Unix epoch until the start-time packet
    /// arrives; an AI race sets it to ten seconds ahead.
    /// </summary>
    public static System.DateTime StartTime;

    // Opcodes for raceinfo packets
    const int OP_PLAYERINFORMATION = 1;
    /// <summary>
    /// OnRTPacket branches on these values and the Send methods tag packets with them, so both
    /// peers must use the same numbers.
    /// </summary>
    const int OP_ALLPLAYERSCONNECTED = 100;
    const int OP_CLOCKSYNC = 101;
    const int OP_LOADINGFINISHED = 200;
    const int OP_RECEIVESTARTTIME = 201;
    const int OP_ACCELERATION = 300;
    const int OP_SHIFT = 301;
    const int OP_ACCELERATIONSELF = 302;
    const int OP_SHIFTSELF = 303;
    const int OP_CARDUSE = 304;
    const int OP_FINISHTIME = 400;
    const int OP_POSITIONUPDATE = 500;
    const int OP_SERVERTICK = 600;
    const int OP_OPPONENTTICK = 601;

    /// <summary>
    /// Maps realtime peer IDs to display names. It is rebuilt from the participants on every found
    /// match, and OnRTPacket looks up the packet sender in it to name the opponent.
    /// </summary>
    static Dictionary<int, string> playerIDToName;

    static GameSparksManager instance = null;
    public static bool GameActive = false;
    public static bool SocialUser = false;
    /// <summary>
    /// Challenge instance this client issued. ChallengeDeclined only reacts to a decline of this
    /// ID, and WithdrawChallenge uses it and then clears it.
    /// </summary>
    static string activeChallengeID = null;
    // The league and group of the last search, which a cancel must name.
    static string matchShortCode = "1V1_LEAGUE";
    /// <summary>
    /// Null for an open search, this player's GSID when issuing a challenge, or the ID passed in
    /// when joining one.
    /// </summary>
    static string matchGroup = null;
    static ChallengeDeclinedCallback challengeDeclinedCallback;
    /// <summary>
    /// Time, on the realtimeSinceStartup clock, when Update next uploads a cloud save. MaxValue
    /// disables uploads, and 0 forces one on the next frame.
    /// </summary>
    static double cloudSyncNextUpdateTime;
    /// <summary>
    /// Heartbeat times on the realtimeSinceStartup clock. Values of zero or below mean no tick has
    /// been seen, and Update skips the timeout check until one arrives.
    /// </summary>
    static double lastServerTick = 0;
    static double lastOpponentTick = 0;

    /// <summary>
    /// Stored by FindMatch and invoked once the opponent's information packet has been handled.
    /// </summary>
    static MatchInformationReceived receivedCallback;
    static MatchFoundCallback debugCallback;
    static FacebookLoginDelegate facebookLoginCallback;

    public delegate void AuthCallback(bool success, string error);
    public delegate void MatchFoundCallback(bool success, string error);
    public delegate void MatchInformationReceived();
    /// <summary>
    /// The new-ID flag is set when the GSID after the Facebook connect differs from the one saved
    /// just before it.
    /// </summary>
    public delegate void FacebookLoginDelegate(bool success, bool hasPreviousCloudSave, long lastSaveTicks, bool newUserID); // new user ID means a new GSID was provided at login for social auth
    public delegate void ChallengeDeclinedCallback(bool wrongTier, int theirTier, string theirImageID);
    public delegate void FriendsCallback(Friend[] friends);

    public class Friend {
        public string name;
        public string id;
        public bool online;
    }

    /// <summary>
    /// Halves the millisecond round trip for one-way latency, then converts it to seconds: a 120 ms
    /// round trip gives 0.06.
    /// </summary>
    public static double PingInSeconds {
        get {
            return roundTripTime / 2000;
        }
    }

    /// <summary>
    /// The first instance survives scene loads and later copies destroy themselves, so listeners
    /// are subscribed only once. Each time GameSparks reports it is available, a device login is
    /// attempted; Authenticate returns at once if the player is already logged in.
    /// </summary>
    void Awake() {
        if (instance == null){
            instance = this;
            DontDestroyOnLoad(gameObject);
            playerIDToName = new Dictionary<int, string>();
            GameSparks.Core.GS.GameSparksAvailable += (bool available) => {
                if (available) {
                    Authenticate((bool success, string error) =>
	                {
						Debug.Log("Auto Device Login");
	                });
                }
            };

            ScriptMessage.Listener += GetMessages;
            ChallengeIssuedMessage.Listener += ChallengeIssued;
            ChallengeWithdrawnMessage.Listener += ChallengeWithdrawn;
            ChallengeDeclinedMessage.Listener += ChallengeDeclined;
            UploadCompleteMessage.Listener += SetProfilePictureID;

            // Cloud uploads stay off until a successful Facebook connect schedules them.
            cloudSyncNextUpdateTime = System.Double.MaxValue;
        } else {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Reports the finished upload's ID to the server under SAVE_IMAGE and keeps it locally. That
    /// ID later travels to opponents in the player information packet and in challenge and decline
    /// messages.
    /// </summary>
    public void SetProfilePictureID(UploadCompleteMessage message) {
        new LogEventRequest().SetEventKey("SAVE_IMAGE").SetEventAttribute("URL", message.BaseData.GetString("uploadId")).Send((LogEventResponse response) => {
        });

        FTUEHandler.Save("FBAvatarUploadID", message.BaseData.GetString("uploadId"));
    }

    /// <summary>
    /// The challenge message has the form "challengerGSID,tier,country,avatarUploadID", as built in
    /// FindMatch. A challenge is declined if a challenge popup is already open, or if the message
    /// is missing or has fewer than four parts or a non-numeric tier. When there is no challenge
    /// popup reference at all, nothing is shown and nothing is declined.
    /// </summary>
    public void ChallengeIssued(ChallengeIssuedMessage message) {
        if (PopupHandler.singleton.challengePopup != null) {
            if (PopupHandler.singleton.challengePopup.gameObject.activeSelf) {
                // don't accept challenge
                DeclineChallenge(message.Challenge.ChallengeId, false);
                return;
            }
			if (message.Message == null) {
				DeclineChallenge(message.Challenge.ChallengeId, false);
				return;
			}
			string[] splitMessage = message.Message.Split(',');
			int theirTier;
			if (splitMessage.Length < 4 || !int.TryParse(splitMessage[1], out theirTier)) {
				DeclineChallenge(message.Challenge.ChallengeId, false);
				return;
			}
			// Uses the tier of the currently selected car from the Vehicles data on the "Data"
			// object, which must exist in the scene.
			int myTier = GameObject.Find("Data").GetComponent<Vehicles>().GetRow(FTUEHandler.Load("playerSelectedCarName", string.Empty))._Tier;
			// do tier compare check
			if (theirTier != myTier) {
				PopupHandler.singleton.tierMismatchPopup.Display(myTier, theirTier, splitMessage[3]);
				DeclineChallenge(message.Challenge.ChallengeId, true, myTier);
				return;
			}
			// Passes the challenger name, country, tier, the challenger's GSID, the challenge ID
			// and the avatar ID to the popup.
			PopupHandler.singleton.challengePopup.Display(message.Challenge.Challenger.Name, splitMessage[2], theirTier, splitMessage[0], message.Challenge.ChallengeId, splitMessage[3]);
        }
    }

    /// <summary>
    /// Closes the incoming challenge popup if it is showing; otherwise the withdrawal needs no
    /// action.
    /// </summary>
    public void ChallengeWithdrawn(ChallengeWithdrawnMessage message) {
        if (PopupHandler.singleton.challengePopup != null) {
            if (PopupHandler.singleton.challengePopup.gameObject.activeSelf) {
                // dismiss popup
                PopupHandler.singleton.challengePopup.Cancel();
            }
        }
    }

    /// <summary>
    /// Parses the decline text written by DeclineChallenge. For example, "wrongTier,3,abc" gives
    /// (true, 3, "abc"), while "user" gives (false, 0, null). Declines of other challenges, or when
    /// no callback is set, are ignored.
    /// </summary>
    public void ChallengeDeclined(ChallengeDeclinedMessage message) {
        if (message.Challenge.ChallengeId == activeChallengeID && challengeDeclinedCallback != null) {
            bool wrongTier = message.Message != null && message.Message.Contains("wrongTier");
            int theirTier = 0;
            string theirImageID = null;
            if (wrongTier) {
                string[] parts = message.Message.Split(',');
                if (parts.Length > 1) int.TryParse(parts[1], out theirTier);
                if (parts.Length > 2) theirImageID = parts[2];
            }
            challengeDeclinedCallback((wrongTier), theirTier, theirImageID);
        }
    }

    /// <summary>
    /// Only logs CHALLENGE_MSG script messages; other codes are dropped.
    /// </summary>
    public void GetMessages(ScriptMessage message) {
        if (message.ExtCode == "CHALLENGE_MSG") {
            Debug.Log(message.Data.ToString());
        }
    }

    /// <summary>
    /// Uses the GSID saved just before the last Facebook connect, so it targets the device account
    /// that was left behind.
    /// </summary>
    public static void HideOldPlayer() {
        new LogEventRequest().SetEventKey("HIDE_PLAYER").SetEventAttribute("PLAYERID", FTUEHandler.Load("playerOldGSID", string.Empty)).Send((LogEventResponse response) => {
            // nothing
        });
    }
    public static void ShowPlayer() {
        new LogEventRequest().SetEventKey("SHOW_PLAYER").Send((LogEventResponse response) => {
            // nothing
        });
    }

    /// <summary>
    /// Registers with the device ID as both user name and password. If registration fails for a
    /// device that is not new, it logs in with the same credentials instead. Both success paths
    /// save the GSID, fetch the country and reconnect Facebook if this player was a social user.
    /// result(true) fires without waiting for the Facebook connect, which finishes later.
    /// </summary>
    public static void Authenticate(AuthCallback result) {
        if (IsAuthenticated) {
            Debug.Log("GameSparks already authenticated.");
            result(true, null);
            return;
        } else {
			Debug.Log("GameSparks Authenticating device");
		    string deviceId = SystemInfo.deviceUniqueIdentifier;
		    new GameSparks.Api.Requests.RegistrationRequest()
		    .SetDisplayName(FTUEHandler.Load("playerName", "PLAYER"))
		    .SetUserName(deviceId)
		    .SetPassword(deviceId)
		    .Send((regResp) => {
		        if (!regResp.HasErrors) {
		            IsAuthenticated = true;
                    Debug.Log("GameSparks auth success");
                    FTUEHandler.Save("playerGSID", regResp.UserId);
                    new AccountDetailsRequest().Send((resp) => {
                        FTUEHandler.Save("playerCountry", resp.Location.Country);
                    });
                    // On reconnect, a new GSID means the account switched, so the old device
                    // player is hidden. The cloud save is pulled only when the server copy's ticks
                    // are newer than the last local save or load timestamp.
                    if (FTUEHandler.Load("playerIsSocialUser", false)) {
                        FacebookConnect((bool success, bool hasCloudSave, long lastSaveTicks, bool newUserID) => {
                            Debug.Log("Facebook connect: " + success);
                            if (success) {
                                if (newUserID) HideOldPlayer();
                                else ShowPlayer();
                                // check for new cloud save
                                if (hasCloudSave && FTUEHandler.Load("cloudSaveLastTimestamp", 0L) < lastSaveTicks) {
                                    LoadCloudSave((bool loadedCC) => {

                                    });
                                }
                            } else {
                                // A failed reconnect falls back to the device account and clears
                                // the social flag, avatar ID and cached profile picture so the top
                                // bar shows the default.
                                ShowPlayer();
                                FTUEHandler.Save("playerIsSocialUser", false);
                                FTUEHandler.Save("FBAvatarUploadID", string.Empty);
                                if (ES2.Exists("FBProfilePic.png")) {
                                    ES2.Delete("FBProfilePic.png");
                                }
                                TopBarImageHandler.Reload();
                            }
                        });
                    } else {
                        ShowPlayer();
                    }
		            result(true, null);
		        } else if (!regResp.NewPlayer.Value) {
					new GameSparks.Api.Requests.AuthenticationRequest()
					.SetUserName(deviceId)
					.SetPassword(deviceId)
					.Send((authResp) => {
						if (!authResp.HasErrors) {
							IsAuthenticated = true;
							Debug.Log("GameSparks auth success");
							FTUEHandler.Save("playerGSID", authResp.UserId);
							new AccountDetailsRequest().Send((resp) => {
								FTUEHandler.Save("playerCountry", resp.Location.Country);
							});
							if (FTUEHandler.Load("playerIsSocialUser", false)) {
								FacebookConnect((bool success, bool hasCloudSave, long lastSaveTicks, bool newUserID) => {
									Debug.Log("Facebook connect: " + success);
									if (success) {
										if (newUserID) HideOldPlayer();
										else ShowPlayer();
                                        // check for new cloud save
                                        if (hasCloudSave && FTUEHandler.Load("cloudSaveLastTimestamp", 0L) < lastSaveTicks) {
                                            LoadCloudSave((bool loadedCC) => {

                                            });
                                        }
									} else {
										ShowPlayer();
										FTUEHandler.Save("playerIsSocialUser", false);
										FTUEHandler.Save("FBAvatarUploadID", string.Empty);
										if (ES2.Exists("FBProfilePic.png")) {
											ES2.Delete("FBProfilePic.png");
										}
										TopBarImageHandler.Reload();
									}
								});
							} else {
								ShowPlayer();
							}
							result(true, null);
						} else {
							Debug.LogWarning("GSM| Error Authenticating User \n" + authResp.Errors.JSON);
							result(false, authResp.Errors.JSON);
						}
						});
		        } else {
					Debug.LogWarning("GSM| Error Authenticating User \n" + regResp.Errors.JSON);
					result(false, regResp.Errors.JSON);
            }
            
		    });
        }
    }

    /// <summary>
    /// With challengeType true, this player challenges challengeID and waits in a match group named
    /// by its own GSID. With a challengeID and challengeType false, the player joins the group
    /// named by challengeID, so an accepter must pass the challenger's GSID for both to meet. Skill
    /// is tier × 1000, so tier 3 searches at 3000.
    /// </summary>
    public static void FindMatch(int tier, MatchFoundCallback result, MatchInformationReceived callback, bool challengeType, string challengeID = null, ChallengeDeclinedCallback challengeCallback = null) {
        // start looking for match
        challengeDeclinedCallback = challengeCallback;
        receivedCallback = callback;
        debugCallback = result;
        // Saved in static fields so CancelMatchSearch can name the same league and group.
        matchShortCode = (challengeType || challengeID != null) ? "CHALLENGE_LEAGUE":"1V1_LEAGUE";
        matchGroup = challengeType ? FTUEHandler.Load("playerGSID", "0") : challengeID;
        var match = new MatchmakingRequest()
            .SetMatchShortCode(matchShortCode)
            .SetSkill((tier) * 1000);

        if (challengeType) {
            string currentID = FTUEHandler.Load("playerGSID", "0");
            match.SetMatchGroup(currentID);
            new CreateChallengeRequest()
                .SetAccessType("PRIVATE")
                .SetChallengeShortCode("FRIEND_CHALLENGE")
                .SetChallengeMessage(currentID + "," + tier + "," + FTUEHandler.Load("playerCountry", "US") + "," + FTUEHandler.Load("FBAvatarUploadID", string.Empty))
                .SetUsersToChallenge(new List<string>() { challengeID })
                .SetEndTime(System.DateTime.UtcNow.Add(new System.TimeSpan(0, 10, 0))).Send((response) => {
                    string challengeInstanceID = response.ChallengeInstanceId;
                    GSData scriptData = response.ScriptData;
                    activeChallengeID = challengeInstanceID;
                    // A failed challenge send is reported as a plain decline (not a tier mismatch)
                    // so the waiting UI can close.
                    if (response.HasErrors) {
                        // send something about not found result - opponent not available or some sort of error in the challenge send
                        if (challengeDeclinedCallback != null) {
                            challengeDeclinedCallback(false, 0, null);
                        }
                    }
                });
        } else {
            if (challengeID != null) match.SetMatchGroup(challengeID);
        }
        // Only errors are reported here. Success or failure of the search arrives later through
        // the match messages below.
        match.Send((response) => {
            if (response.HasErrors) {
                result(false, response.Errors.JSON);
            }
        });

        // Listeners are assigned, not added, so only the callbacks from the latest FindMatch call
        // fire.
        MatchNotFoundMessage.Listener = (message) => {
            result(false, "No Match Found");
        };

        // Rebuilds the peer name map, replaces any previous realtime component with a fresh one
        // wired to this instance's handlers, and connects. Ticks are reset to -1 so the timeout
        // check waits for the first heartbeat.
        MatchFoundMessage.Listener = (message) => {
            result(true, null);
            playerIDToName.Clear();

            foreach (MatchFoundMessage._Participant p in message.Participants) {
                playerIDToName.Add((int)p.PeerId, p.DisplayName);
                Debug.Log("Connected Player: " + p.PeerId + " / " + p.DisplayName);
            }
            if (realtimeMatch != null) {
                Destroy(realtimeMatch);
            }
            realtimeMatch = instance.gameObject.AddComponent<GameSparksRTUnity>();
			realtimeMatch.Configure(message,
				new System.Action<int>(instance.OnRTPlayerConnected),
				new System.Action<int>(instance.OnRTPlayerDisconnected),
				new System.Action<bool>(instance.OnRTReady),
				new System.Action<RTPacket>(instance.OnRTPacket)
			);

			realtimeMatch.Connect();

            lastServerTick = -1;
            lastOpponentTick = -1;
            StartTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            GameActive = true;
        };
    }

    /// <summary>
    /// Ends a running realtime session first, then cancels the server search for the league and
    /// group stored by the last FindMatch.
    /// </summary>
    public static void CancelMatchSearch() {
        if (GameActive && realtimeMatch != null) {
            instance.CancelRealtimeMatch();
        }

        new MatchmakingRequest().SetAction("cancel").SetMatchShortCode(matchShortCode).SetMatchGroup(matchGroup)
        .Send((response) => {
            if (response.HasErrors) {
                Debug.LogError(response.Errors.JSON);
            }
        });
    }

    void OnRTPlayerConnected(int peerID)  {
        Debug.Log("Player " + peerID + " Connected");
    }

    /// <summary>
    /// Compares the lost peer with this client's own peer ID, saved in OnRTReady. Losing itself
    /// means this client's connection failed and the no-internet path runs; any other peer ends the
    /// match quietly.
    /// </summary>
    void OnRTPlayerDisconnected(int peerID)  {
        Debug.Log("Player " + peerID + " Disconnected");
        GameActive = false;
        if (realtimeMatch != null) {
            realtimeMatch.Disconnect();
        }
        if (peerID == FTUEHandler.Load("multiplayerLatestPeerID", -1)) {
            LostConnection();
        } else {
            CancelRealtimeMatch();
        }
    }

    /// <summary>
    /// Saves this client's peer ID so a later disconnect can tell self from opponent. A ready value
    /// of false is handled as a lost connection.
    /// </summary>
    void OnRTReady(bool ready)  {
		Debug.Log( "RT Ready " + ready );

		if (ready)
		{
            FTUEHandler.Save("multiplayerLatestPeerID", realtimeMatch.PeerId.Value);
		}

        if (!ready) {
            LostConnection();
        }
    }

    /// <summary>
    /// Every five seconds, sends the local time in Unix milliseconds to peer 0 unreliably. The
    /// OP_CLOCKSYNC handler expects the reply to carry that value back in key 1 and the server time
    /// in key 2.
    /// </summary>
    IEnumerator SendTimeStamp() {
        using (RTData data = RTData.Get()) {
            data.SetLong(1, (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds);
            realtimeMatch.SendData(OP_CLOCKSYNC, GameSparksRT.DeliveryIntent.UNRELIABLE, data, new int[] { 0 });
        }
        yield return new WaitForSeconds(5.0f);
        // The clock sync ends with the match.
        if (GameActive) {
            StartCoroutine(SendTimeStamp());
        }
    }

    /// <summary>
    /// Dispatches incoming packets by opcode. Key numbers within each packet must match those used
    /// by the sending side in this class.
    /// </summary>
    void OnRTPacket(RTPacket packet) {
        // Key layout: 1–5 are car, caliper color, color, plate and rims; 6 is the height modifier;
        // 7–11 are gearbox, engine, tires, turbo and exhaust upgrades; 12–17 are card name and
        // level pairs; 18 is the avatar upload ID.
        if (packet.OpCode == OP_PLAYERINFORMATION) {
            // save off opponent data
            PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCar").Value = packet.Data.GetString(1);
            PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCaliperColor").Value = packet.Data.GetString(2);
            PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentColor").Value = packet.Data.GetString(3);
            PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentPlate").Value = packet.Data.GetString(4);
            PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentRims").Value = packet.Data.GetString(5);
            PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentHeight").Value = packet.Data.GetInt(6).Value;
            
            // save off upgrades
            PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeGearbox").Value = packet.Data.GetInt(7).Value;
            PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeEngine").Value = packet.Data.GetInt(8).Value;
            PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTires").Value = packet.Data.GetInt(9).Value;
            PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTurbo").Value = packet.Data.GetInt(10).Value;
            PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeExhaust").Value = packet.Data.GetInt(11).Value;
            
            // Slot i reads its name from key 12 + 2i and its level from key 13 + 2i, so slots 0, 1
            // and 2 use 12/13, 14/15 and 16/17.
            for (uint i = 0; i < 3; i++) {
                PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCard" + i).Value = packet.Data.GetString(12 + (i * 2));
                PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentCard" + i + "Level").Value = packet.Data.GetInt(13 + (i * 2)).Value;
            }

            PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentDisplayName").Value = playerIDToName[(int)packet.Sender];
            // The ready callbacks fire only after the avatar has been downloaded and saved, or
            // after any stale opponent picture has been deleted. If reading or using key 18
            // throws, they still fire so the match flow continues.
            try {
                string rivalAvatarID = packet.Data.GetString(18);
                if (rivalAvatarID.Length > 0) {
                    GetImageFromID(packet.Data.GetString(18), (tex) => {
                        ES2.SaveImage(tex, "OpponentProfilePic.png");
                        debugCallback(true, packet.ToString());
                        receivedCallback();
                    });
                } else {
                    if (ES2.Exists("OpponentProfilePic.png")) {
                        ES2.Delete("OpponentProfilePic.png");
                    }

                    debugCallback(true, packet.ToString());
                    receivedCallback();
                }
            } catch(System.Exception) {
                debugCallback(true, packet.ToString());
                receivedCallback();
            }
        } else if (packet.OpCode == OP_ALLPLAYERSCONNECTED) {
            // each player sends out their data
            using (RTData data = RTData.Get()) {
                data.SetString(1, PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleName").Value);
			    data.SetString(2, PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleCaliperColor").Value);
			    data.SetString(3, PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleColor").Value);
			    data.SetString(4, PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehiclePlate").Value);
			    data.SetString(5, PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleWheelName").Value);
                data.SetInt(6, FTUEHandler.Load(PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleName") + "HeightModifier", 1));
			    // Upgrade levels are read from the encrypted local save for the currently selected
			    // vehicle.
			    CarInformation carInfo = new CarInformation("defaultFile.txt", "SAVE_ENCRYPTION_PASSWORD", 
                GameObject.Find("Data"),
                PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleName").Value, string.Empty);

			    // set upgrades
                data.SetInt(7, carInfo.GearboxUpgrade);
                data.SetInt(8, carInfo.EngineUpgrade);
                data.SetInt(9, carInfo.TireUpgrade);
			    data.SetInt(10, carInfo.TurboUpgrade);
                data.SetInt(11, carInfo.ExhaustUpgrade);
			    

			    for (uint i = 0; i < 3; i++) {
                    // An empty slot is sent as the text "null". Its level lookup uses the key
                    // "cardLevel", because a null name concatenates as empty.
                    string cardName = FTUEHandler.Load<string>("playerCardSlot" + i, null);
				    data.SetString(12 + (i * 2), cardName == null ? "null" : cardName);
				    data.SetInt(13 + (i * 2), FTUEHandler.Load("card" + cardName + "Level", 0));
			    }

                data.SetString(18, FTUEHandler.Load("FBAvatarUploadID", string.Empty));

                realtimeMatch.SendData(OP_PLAYERINFORMATION, GameSparksRT.DeliveryIntent.RELIABLE, data);
            }

            // Clock sync starts once both players are connected and repeats until GameActive turns
            // false.
            instance.StartCoroutine(instance.SendTimeStamp());
        } else if (packet.OpCode == OP_CLOCKSYNC) {
            // With 1000 sent and local now at 1100, the round trip is 100 ms. With the server's
            // value at 1080, the delta is 80, and the offset is 80 − 50 = 30 ms of server lead.
            roundTripTime = (int)((long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds - packet.Data.GetLong(1).Value);
            int serverDeltaHalved = (int)(packet.Data.GetLong(2).Value - packet.Data.GetLong(1).Value);
            serverTimeOffset = System.TimeSpan.FromMilliseconds((serverDeltaHalved) - (roundTripTime / 2));
            Debug.Log("Server Delta " + serverTimeOffset.TotalMilliseconds);
        } else if (packet.OpCode == OP_RECEIVESTARTTIME) {
            System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            // Converts the server's start time in epoch milliseconds to local UTC by removing the
            // lead. A server start of 5000 ms with a 30 ms lead gives 4970 ms after the epoch.
            StartTime = epoch.Add(System.TimeSpan.FromMilliseconds(packet.Data.GetLong(1).Value)).Subtract(serverTimeOffset);

			Debug.Log(StartTime.ToString());
        } else if (packet.OpCode == OP_ACCELERATION) {
            // Opponent inputs drive the AI car that represents them; key 1 carries 1 for true.
            AIHandler.Instance.Accelerate(packet.Data.GetInt(1).Value == 1);
        } else if (packet.OpCode == OP_SHIFT) {
            AIHandler.Instance.Shift(packet.Data.GetInt(1).Value == 1, packet.Data.GetInt(2).Value);
        } else if (packet.OpCode == OP_ACCELERATIONSELF) {
            // The SELF opcodes feed this client's own input handler instead of the opponent car.
            InGameInput.Instance.HandleAccel(packet.Data.GetInt(1).Value == 1);
        } else if (packet.OpCode == OP_SHIFTSELF) {
            if (packet.Data.GetInt(1).Value == 1) {
                InGameInput.Instance.HandleUpshift();
            } else {
                InGameInput.Instance.HandleDownshift();
            }
        } else if (packet.OpCode == OP_CARDUSE) {
            AIHandler.Instance.HandleCard(packet.Data.GetInt(1).Value);
        } else if (packet.OpCode == OP_FINISHTIME) {
            // read bc this is how we determine win/lose
            if (packet.Data.GetInt(1).Value == realtimeMatch.PeerId) {
                InGameInput.Instance.SetOpponentFinishTime(packet.Data.GetFloat(4).Value, true);
            } else {
			    InGameInput.Instance.SetOpponentFinishTime(packet.Data.GetFloat(2).Value, true);
            }
            CancelRealtimeMatch();
        } else if (packet.OpCode == OP_POSITIONUPDATE) {
            // Applies the opponent's race time, velocity and track position to the AI car.
            AIHandler.Instance.UpdateSync(packet.Data.GetFloat(1).Value, (Vector3)packet.Data.GetVector3(2), packet.Data.GetFloat(3).Value );
        } else if (packet.OpCode == OP_SERVERTICK) {
            lastServerTick = Time.realtimeSinceStartup;
            using (RTData data = RTData.Get()) {
                data.SetLong(1, 1);
                realtimeMatch.SendData(OP_OPPONENTTICK, GameSparksRT.DeliveryIntent.RELIABLE, data);
            }
        } else if (packet.OpCode == OP_OPPONENTTICK) {
            lastOpponentTick = Time.realtimeSinceStartup;
        }
    }
    
    /// <summary>
    /// An AI race needs no server and simply starts ten seconds from now. Otherwise this sends the
    /// local epoch time to peer 0, and the start time arrives later as OP_RECEIVESTARTTIME.
    /// </summary>
    public static void SendFinishedLoadingPacket(bool AIRace) {
        if (AIRace) {
            StartTime = System.DateTime.UtcNow.Add(System.TimeSpan.FromSeconds(10));
        } else {
            using (RTData data = RTData.Get()) {
                data.SetLong(1, (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds);
                realtimeMatch.SendData(OP_LOADINGFINISHED, GameSparksRT.DeliveryIntent.RELIABLE, data, new int[] { 0 });
            }
        }
    }
    // section for sending data
    public static void SendAcceleration(bool active) {
        // When the saved race setting flag is true, no packet is sent. The same guard appears in
        // every Send method below.
        if (FTUEHandler.Load("activeMultiplayerRaceSettingsAIType", false)) return;
        using (RTData data = RTData.Get()) {
            data.SetInt(1, active ? 1 : 0);
            realtimeMatch.SendData(OP_ACCELERATION, GameSparksRT.DeliveryIntent.RELIABLE, data);
        }
    }

    public static void SendShift(bool upShift, int shiftType = 0) {
        if (FTUEHandler.Load("activeMultiplayerRaceSettingsAIType", false)) return;
        using (RTData data = RTData.Get()) {
            data.SetInt(1, upShift ? 1 : 0);
            data.SetInt(2, shiftType);
            realtimeMatch.SendData(OP_SHIFT, GameSparksRT.DeliveryIntent.RELIABLE, data);
        }
    }

    public static void SendCardUse(int cardNum) {
        if (FTUEHandler.Load("activeMultiplayerRaceSettingsAIType", false)) return;
        using (RTData data = RTData.Get()) {
            data.SetInt(1, cardNum);
            realtimeMatch.SendData(OP_CARDUSE, GameSparksRT.DeliveryIntent.RELIABLE, data);
        }
    }

    /// <summary>
    /// The finish time goes to peer 0. If GameActive is already false, the opponent time is set to
    /// 99.999 with false so the result screen can close.
    /// </summary>
    public static void SendFinishTime(float time) {
        if (FTUEHandler.Load("activeMultiplayerRaceSettingsAIType", false)) return;
        using (RTData data = RTData.Get()) {
            data.SetFloat(1, time);
            realtimeMatch.SendData(OP_FINISHTIME, GameSparksRT.DeliveryIntent.RELIABLE, data, new int[] { 0 });
        }
        if (!GameActive) {
            // if the other player hasn't reported a finish time yet close this down
            InGameInput.Instance.SetOpponentFinishTime(99.999f, false);
        }
    }

    /// <summary>
    /// Position updates use sequenced unreliable delivery, so a late packet older than one already
    /// received is dropped.
    /// </summary>
    public static void SendSyncUpdate(float raceTime, Vector3 velocity, float position) {
        if (FTUEHandler.Load("activeMultiplayerRaceSettingsAIType", false)) return;
        using (RTData data = RTData.Get()) {
            data.SetFloat(1, raceTime);
            data.SetVector3(2, velocity);
            data.SetFloat(3, position);
            realtimeMatch.SendData(OP_POSITIONUPDATE, GameSparksRT.DeliveryIntent.UNRELIABLE_SEQUENCED, data);
        }
    }

    /// <summary>
    /// Stores the callback in a static field that GSConnectSend and FBLogin read later. If the SDK
    /// is not ready, ConnectFacebookToGameSparks runs as its init callback; otherwise it runs
    /// directly.
    /// </summary>
    public static void FacebookConnect(FacebookLoginDelegate facebookLoginCallback) {
        GameSparksManager.facebookLoginCallback = facebookLoginCallback;
        if (!FB.IsInitialized) {
            Debug.Log("Initializing Facebook...");
            FB.Init(ConnectFacebookToGameSparks);
        } else {
            FB.ActivateApp();
            ConnectFacebookToGameSparks();
        }
    }

    /// <summary>
    /// Local social state is cleared before the server unlink. If the unlink fails, the user name
    /// and password are reset to the device ID and the whole disconnect repeats on success. On
    /// success, the GSID is refreshed because the account returns to the device player.
    /// </summary>
    public static void FacebookDisconnect() {
        SocialUser = false;
        FTUEHandler.Save("playerIsSocialUser", false);
        if (ES2.Exists("FBProfilePic.png")) {
            ES2.Delete("FBProfilePic.png");
        }
        FTUEHandler.Save("fbAccessTokenExpiration", 0L);
        FTUEHandler.Save("FBAvatarUploadID", string.Empty);
        TopBarImageHandler.Reload();
        new SocialDisconnectRequest().SetSystemId("FB").Send((response) => {
            if (response.HasErrors) {
                new ChangeUserDetailsRequest().SetUserName(SystemInfo.deviceUniqueIdentifier).SetNewPassword(SystemInfo.deviceUniqueIdentifier).Send((GameSparks.Api.Responses.ChangeUserDetailsResponse resp) => {
                    if(!resp.HasErrors)
						FacebookDisconnect();
                });
            } else {
                ShowPlayer();
                new AccountDetailsRequest().Send((accdetails) => {
                    if (!accdetails.HasErrors) {
                        FTUEHandler.Save("playerGSID", accdetails.UserId);
                    }
                });
            }
        });
    }

    /// <summary>
    /// Adds 20 gold to the save before animating, so the reward is kept even if the top bar is
    /// missing. The counter then interpolates over 0.5 seconds, so at t = 0.25 it shows start + 10.
    /// </summary>
    static IEnumerator AnimateCash() {
        float t = 0.0f;
        int startValue = FTUEHandler.Load("playerGoldMoney", 0);
        int endValue = startValue + 20;
        FTUEHandler.Save("playerGoldMoney", endValue);
        FTUEHandler.Save("playerGoldEarned", FTUEHandler.Load("playerGoldEarned", 0) + 20);
        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source,
        "Gold",
        20,
        "Reward",
        "FacebookLogin");
        AudioSystem.Play("moneyGain");
        PlayMakerFSM.BroadcastEvent("SHOWGOLDFLARE");

        // get cashText text
        Transform topBar = PopupHandler.singleton.transform.parent.Find("TopBar");
        if (topBar == null) yield break;
        Text cashText = topBar.Find("Money/CashText").GetComponent<Text>();

        while (t < 0.5f) {
            cashText.text = string.Format("{0}", Mathf.RoundToInt(startValue + (endValue - startValue) * (t / 0.5f)));
            t += Time.deltaTime;
            yield return null;
        }
        cashText.text = string.Format("{0}", endValue);
    }

    /// <summary>
    /// Saves the current GSID as the old one before the connect, because SwitchIfPossible may log
    /// into a different existing account. The callback detects that by comparing the new UserId to
    /// the saved one.
    /// </summary>
    static void GSConnectSend(bool retry, string token) {
        // start connect send
        FTUEHandler.Save("playerOldGSID", FTUEHandler.Load("playerGSID", string.Empty));
        new GameSparks.Api.Requests.FacebookConnectRequest()
        .SetAccessToken(token)
        .SetDoNotLinkToCurrentPlayer(false)
        .SetSwitchIfPossible(true)
        .SetSyncDisplayName(false)
        .Send((fbauth_response) => {
            if (!fbauth_response.HasErrors) {
                SocialUser = true;
                FTUEHandler.Save("playerIsSocialUser", true);
                FTUEHandler.Save("playerGSID", fbauth_response.UserId);
                // Reports whether the server holds an earlier cloud save, its ticks, and whether
                // the GSID changed.
                if (facebookLoginCallback != null) facebookLoginCallback(true, fbauth_response.ScriptData.GetBoolean("hasPreviousCloud").Value, fbauth_response.ScriptData.GetLong("cloudSaveTicks").Value, fbauth_response.UserId != FTUEHandler.Load("playerOldGSID", string.Empty));
                FB.Mobile.RefreshCurrentAccessToken();

                // check for profile picture
                if (FTUEHandler.Load("fbUserID", string.Empty).Length > 1) {
                    instance.StartCoroutine(FBLoadPicture(FTUEHandler.Load("fbUserID", string.Empty), (tex) => {
                        // save picture & update top bar
                        if (!SocialUser) return;
                        ES2.SaveImage(tex, "FBProfilePic.png");
                        TopBarImageHandler.Reload();

                        // let us upload the picture now
                        new GetUploadUrlRequest().Send((response) => {
                            instance.StartCoroutine(UploadImage(response.Url, tex));
                        });
                    }));
                }

                ShowPlayer();
                // The login gold reward is granted once, guarded by a saved flag.
                if (!FTUEHandler.Load("receivedInitialFBLoginGold", false)) {
                    FTUEHandler.Save("receivedInitialFBLoginGold", true);
                    instance.StartCoroutine(AnimateCash());
                }
                // An existing cloud save blocks uploads so the server copy is not overwritten;
                // without one, the next Update uploads right away.
                if (fbauth_response.ScriptData.GetBoolean("hasPreviousCloud").Value) {
                    cloudSyncNextUpdateTime = System.Double.MaxValue; // don't upload right away because this player already had a cloud save
                } else {
                    cloudSyncNextUpdateTime = 0; // do immediate save because there is no cloud info
                }
            } else {
                // A failed cached token (retry true) falls back to a fresh Facebook login. A fresh
                // login's token (retry false) reports failure instead of looping.
                if (retry) {
                    FBLogin();
                } else {
                    Debug.LogWarning(fbauth_response.Errors.JSON);
                    if (facebookLoginCallback != null) facebookLoginCallback(false, false, 0, false);
                    FTUEHandler.Save("playerIsSocialUser", false);
                }
            }
        });
    }

    /// <summary>
    /// Requests a 100×100 profile picture from the Facebook Graph API for the given user and hands
    /// the texture to the callback.
    /// </summary>
    static IEnumerator FBLoadPicture(string id, System.Action<Texture2D> callback) {
        WWW www = new WWW("http://graph.facebook.com/" + id + "/picture?width=100&height=100");
        yield return www;
        callback(www.texture);
    }

    /// <summary>
    /// Waits for the end of frame before encoding to PNG, then posts the bytes as the multipart
    /// "file" field to the upload URL from GetUploadUrlRequest. The server's UploadCompleteMessage
    /// then reaches SetProfilePictureID.
    /// </summary>
    static IEnumerator UploadImage(string url, Texture2D tex) {
        yield return new WaitForEndOfFrame();
        byte[] bytes = tex.EncodeToPNG();
        WWWForm form = new WWWForm();
        form.AddField("somefield", "somedata");
        form.AddBinaryData("file", bytes, "screenshot.png", "image/png");
        WWW w = new WWW(url, form);
        yield return w;
    }

    /// <summary>
    /// Any download error yields Unity's white texture. The 100×100 size is only a starting size,
    /// since LoadImageIntoTexture replaces it with the image's own.
    /// </summary>
    static IEnumerator DownloadImage(string url, System.Action<Texture2D> callback) {
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null && www.error.Length > 0) {
            callback(Texture2D.whiteTexture);
            yield break;
        }
        Texture2D downloadedImage = new Texture2D(100, 100);
        www.LoadImageIntoTexture(downloadedImage);
        callback(downloadedImage);
    }

    /// <summary>
    /// Resolves an upload ID to a download URL and then downloads it. A lookup error also yields
    /// the white texture, so the callback always runs.
    /// </summary>
    public static void GetImageFromID(string id, System.Action<Texture2D> callback) {
        new GetUploadedRequest().SetUploadId(id).Send((response) => {
            if (!response.HasErrors) {
                instance.StartCoroutine(DownloadImage(response.Url, callback));
            } else {
                callback(Texture2D.whiteTexture);
            }
        });
    }

    /// <summary>
    /// On success, caches the access token, its expiry in ticks and the Facebook user ID, then
    /// connects GameSparks without retry. On failure, clears the social state and reports false.
    /// </summary>
    static void FBLogin() {
        var perms = new List<string>() { "public_profile", "email", "user_friends" };
        FB.LogInWithReadPermissions(perms, (ILoginResult result) => {
            if (FB.IsLoggedIn) {
                Debug.Log("Logged In, Connecting GS via FB..");
                // save fb user ID for post
                FTUEHandler.Save("fbAccessToken", AccessToken.CurrentAccessToken.TokenString);
                FTUEHandler.Save("fbAccessTokenExpiration", AccessToken.CurrentAccessToken.ExpirationTime.Ticks);
                FTUEHandler.Save("fbUserID", AccessToken.CurrentAccessToken.UserId);
                GSConnectSend(false, AccessToken.CurrentAccessToken.TokenString);
            } else {
                facebookLoginCallback(false, false, 0, false);
                FTUEHandler.Save("playerIsSocialUser", false);
                FTUEHandler.Save("FBAvatarUploadID", string.Empty);
                if (ES2.Exists("FBProfilePic.png")) {
                    ES2.Delete("FBProfilePic.png");
                }
                Debug.LogWarning("Facebook Login Failed:" + result.Error);
            }
        });
    }

    /// <summary>
    /// A cached token is reused while its saved expiry ticks lie after the current UTC ticks;
    /// otherwise a new login is started. If the SDK is still not initialized, FacebookConnect is
    /// called again.
    /// </summary>
    static void ConnectFacebookToGameSparks() {
        if (FB.IsInitialized) {
            FB.ActivateApp();
            Debug.Log("Logging Into Facebook...");
            // check if fb token is valid
            if (FTUEHandler.Load("fbAccessTokenExpiration", 0L) > System.DateTime.UtcNow.Ticks) {
                GSConnectSend(true, FTUEHandler.Load<string>("fbAccessToken", null));
            } else {
                FBLogin();
            }
        } else {
            GameSparksManager.FacebookConnect(facebookLoginCallback);
        }
    }

    /// <summary>
    /// Marks season and country leaderboard submission flags locally before the request, then sends
    /// season RP, player level as XP, country, the win as 1 or 0, and total RP.
    /// </summary>
    public static void SendRPUpdate(bool won) {
		FTUEHandler.Save("submittedToSEASON_LEADERBOARD.SEASON." + FirebaseHandler.ThisSeasonInfo.seasonNumber, true);
		FTUEHandler.Save("submittedToSEASON_LEADERBOARD_BC.COUNTRY." + FTUEHandler.Load("playerCountry", "US") + ".SEASON." + FirebaseHandler.ThisSeasonInfo.seasonNumber, true);
        new LogEventRequest().SetEventKey("RP_SET").SetEventAttribute("SEASON", FirebaseHandler.ThisSeasonInfo.seasonNumber)
        .SetEventAttribute("RP", FTUEHandler.Load("playerSeason" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "RP", 0))
        .SetEventAttribute("XP", FTUEHandler.Load("playerLevel", 0))
        .SetEventAttribute("COUNTRY", FTUEHandler.Load("playerCountry", "US"))
        .SetEventAttribute("WON", won ? 1 : 0)
        .SetEventAttribute("TOTALRP", FTUEHandler.Load("playerTotalRP", 0))
        .Send((response) => {
            if (!response.HasErrors) {
                Debug.Log("Updated player RP");
            } else {
                // whatever, this will save to leaderboards on the next check in
            }
        });
    }

    /// <summary>
    /// The league name is "season_tier", so season 7 and tier 2 give "7_2".
    /// </summary>
    public static void AddPlayerToLeague(int tier) {
        new LogEventRequest().SetEventKey("LEAGUE_ADD").SetEventAttribute("NAME", FirebaseHandler.ThisSeasonInfo.seasonNumber + "_" + tier)
        .Send((response) => {
            if (!response.HasErrors) {
                Debug.Log("Added player to league " + FirebaseHandler.ThisSeasonInfo.seasonNumber + "_" + tier);
            } else {
                // whatever, this will save to leaderboards on the next check in
            }
        });
    }

    /// <summary>
    /// Sorts offline friends before online ones, because false compares lower than true, and then
    /// by display name ascending, before copying them into Friend objects.
    /// </summary>
    public static void GetFriends(FriendsCallback callback) {
        new ListGameFriendsRequest().Send((response) => {
            List<ListGameFriendsResponse._Player> friends = response.Friends.ToDynList();
            friends.Sort((ListGameFriendsResponse._Player x, ListGameFriendsResponse._Player y) => {
                if (x.Online.GetValueOrDefault(false) != y.Online.GetValueOrDefault(false)) {
                    return (x.Online.GetValueOrDefault(false)).CompareTo(y.Online.GetValueOrDefault(false));
                } else {
                    return x.DisplayName.CompareTo(y.DisplayName);
                }
            });
            Friend[] convertedFriends = new Friend[friends.Count];
            for (int i = 0; i < friends.Count; i++) {
                ListGameFriendsResponse._Player f = friends[i];
                convertedFriends[i] = new Friend();
                convertedFriends[i].name = f.DisplayName;
                convertedFriends[i].id = f.Id;
                convertedFriends[i].online = f.Online.GetValueOrDefault(false);
            }

            callback(convertedFriends);
        });
    }

    /// <summary>
    /// Writes "wrongTier,myTier,avatarID" for a tier mismatch or "user" otherwise;
    /// ChallengeDeclined on the challenger parses this format.
    /// </summary>
    public static void DeclineChallenge(string challengeID, bool wrongTier, int myTier = 0) {
        new DeclineChallengeRequest()
            .SetMessage(wrongTier ? "wrongTier," + myTier + "," + FTUEHandler.Load("FBAvatarUploadID", string.Empty) : "user")
            .SetChallengeInstanceId( challengeID )
            .Send((response) => {
            });
    }

    /// <summary>
    /// Does nothing when no challenge is active. The ID is cleared only when the server responds.
    /// </summary>
    public static void WithdrawChallenge() {
        if (activeChallengeID == null) return;
        new WithdrawChallengeRequest()
            .SetChallengeInstanceId(activeChallengeID)
            .Send((response) => {
                activeChallengeID = null;
            });
    }

    /// <summary>
    /// Schedules the next upload first, then reads every tag from the encrypted local save. Each
    /// entry is written as "tag;type;value" and entries are joined with commas, for example
    /// "playerLevel;int;12". short is stored as int, double as float, and any other type as string.
    /// </summary>
    static void WriteCloudSave() {
        cloudSyncNextUpdateTime = Time.realtimeSinceStartup + 60.0f; // move up another 60 seconds
        ES2Settings settings = new ES2Settings();
        settings.encrypt = true;
        settings.encryptionPassword = "SAVE_ENCRYPTION_PASSWORD";
        ES2Data data = ES2.LoadAll("defaultFile.txt", settings);
        long saveTime = System.DateTime.UtcNow.Ticks;

        // save cloud save timer here
        FTUEHandler.Save("cloudSaveLastTimestamp", saveTime);

        string[] tagsToSave = data.GetTags();
        string dataString = string.Empty;
        List<string> tagsToSaveList = new List<string>(tagsToSave);
		// This tag is never uploaded, so a cloud load keeps the local value.
		tagsToSaveList.Remove("mulitplayerCurrentSeason");
        for (int i = 0; i < tagsToSaveList.Count; i++) {
            string tagKey = tagsToSaveList[i];
            string type = "string";
            if (data.loadedData[tagKey] is int || data.loadedData[tagKey] is short) {
                type = "int";
            } else if (data.loadedData[tagKey] is long) {
                type = "long";
            } else if (data.loadedData[tagKey] is double || data.loadedData[tagKey] is float) {
                type = "float";
            } else if (data.loadedData[tagKey] is bool) {
                type = "bool";
            }
            // playerCondition is always uploaded as 100. Invariant culture keeps decimal points as
            // '.', so numbers never introduce extra separators.
            string value = tagKey == "playerCondition" ? "100" : System.Convert.ToString(data.loadedData[tagKey], System.Globalization.CultureInfo.InvariantCulture);
            if (type == "string") {
                // Commas part entries and semicolons part fields, so a text carries them (and %) escaped.
                value = value.Replace("%", "%25").Replace(",", "%2C").Replace(";", "%3B");
            }
            dataString += (tagKey + ";" + type + ";" + value + (i < tagsToSaveList.Count - 1 ? "," : string.Empty));
        }

        new LogEventRequest().SetEventKey("SAVE_CLOUD").SetEventAttribute("DATA", dataString).SetEventAttribute("TICKS", saveTime).Send((response) => {
        });
    }

    /// <summary>
    /// Resets the heartbeat times and GameActive so Update stops checking timeouts, and
    /// disconnects. The component itself stays until the next found match replaces it.
    /// </summary>
    void CancelRealtimeMatch() {
        lastOpponentTick = -1;
        lastServerTick = -1;
        GameActive = false;
        if (realtimeMatch != null) {
            realtimeMatch.Disconnect();
        }
    }

    /// <summary>
    /// Pauses the game and mutes audio behind the no-internet popup. Without a popup reference, the
    /// entry fee is refunded and the Garage scene is loaded.
    /// </summary>
    void LostConnection() {
        if (PopupHandler.singleton.noInternetPopup != null) {
            // open no internet popup
            Time.timeScale = 0;
            AudioSystem.AdjustTrackVolume(0.0f);
            StartCoroutine(InGameInput.Instance.FadeCarVolume(0.0f));
            PopupHandler.singleton.noInternetPopup.Display();
        } else {
            // if no internet popup reference, return money and quit
            FTUEHandler.Save("playerCashMoney", FTUEHandler.Load("playerCashMoney", 0) + FTUEHandler.Load("activeMultiplayerRaceSettingsEntryFee", 0));
            UnityEngine.SceneManagement.SceneManager.LoadScene("Garage");
        }

        CancelRealtimeMatch();
    }

    /// <summary>
    /// Same handling as LostConnection, but shows the opponent-disconnected popup.
    /// </summary>
    void OpponentDisconnected() {
        if (PopupHandler.singleton.opponentDisconnectPopup != null) {
            // open opponent disconnected popup
            Time.timeScale = 0;
            AudioSystem.AdjustTrackVolume(0.0f);
            StartCoroutine(InGameInput.Instance.FadeCarVolume(0.0f));
            PopupHandler.singleton.opponentDisconnectPopup.Display();
        } else {
            // if no popup reference, return money and quit
            FTUEHandler.Save("playerCashMoney", FTUEHandler.Load("playerCashMoney", 0) + FTUEHandler.Load("activeMultiplayerRaceSettingsEntryFee", 0));
            UnityEngine.SceneManagement.SceneManager.LoadScene("Garage");
        }

        CancelRealtimeMatch();
    }

    /// <summary>
    /// Cloud saves run only for social users outside level scenes and the loading screen, once the
    /// scheduled time has passed. A heartbeat older than two seconds drops the race: a tick at 10.0
    /// with the clock at 12.1 triggers it.
    /// </summary>
    protected void Update() {
        if (Time.realtimeSinceStartup > cloudSyncNextUpdateTime && SocialUser && !Utility.IsLevelScene()) {
            // don't save if in a race
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "LoadingScreen") {
                WriteCloudSave();
            }
        }

        if (GameActive && lastServerTick > 0 && lastServerTick + 2.0f < Time.realtimeSinceStartup) {
            // drop player
            LostConnection();
        }

        if (GameActive && lastOpponentTick > 0 && lastOpponentTick + 2.0f < Time.realtimeSinceStartup) {
            // drop player
            OpponentDisconnected();
        }
    }

    /// <summary>
    /// Uploads immediately and restarts the 60-second schedule.
    /// </summary>
    public static void OverwriteCloudSave() {
        WriteCloudSave();
    }

    /// <summary>
    /// Deletes the local save file, then writes each "tag;type;value" entry back through
    /// FTUEHandler, skipping entries without exactly three fields. The server ticks become the
    /// local timestamp, so Authenticate will not load the same save again.
    /// </summary>
    public static void LoadCloudSave(System.Action<bool> callback) {
        new LogEventRequest().SetEventKey("LOAD_CLOUD").Send((response) => {

            if (!response.HasErrors) {
                // delete current save file since we're doing a load
                ES2.Delete("defaultFile.txt");

                FTUEHandler.Save("cloudSaveLastTimestamp", response.ScriptData.GetGSData("cloudData").GetLong("ticks").Value);

                string[] data = response.ScriptData.GetGSData("cloudData").GetString("save").Split(',');
                foreach (string v in data) {
                    string[] splitData = v.Split(';');

                    if (v.Length > 1 && splitData.Length == 3) {
                        if (splitData[1] == "string") {
                            // Unescapes in the reverse order of WriteCloudSave, with %25 last, so
                            // "%252C" becomes the text "%2C" and not a comma.
                            FTUEHandler.Save(splitData[0], splitData[2].Replace("%3B", ";").Replace("%2C", ",").Replace("%25", "%"));
                        } else if (splitData[1] == "int") {
                            FTUEHandler.Save(splitData[0], int.Parse(splitData[2]));
                        } else if (splitData[1] == "long") {
                            FTUEHandler.Save(splitData[0], long.Parse(splitData[2]));
                        } else if (splitData[1] == "float") {
                            FTUEHandler.Save(splitData[0], float.Parse(splitData[2], System.Globalization.CultureInfo.InvariantCulture));
                        } else if (splitData[1] == "bool") {
                            FTUEHandler.Save(splitData[0], bool.Parse(splitData[2]));
                        }
                    }
                }
                // move down the next 60 seconds
                cloudSyncNextUpdateTime = Time.realtimeSinceStartup + 60.0f;
                callback(true);
            } else {
                callback(false);
            }
        });
    }

    /// <summary>
    /// Sends the locally saved player name as the GameSparks display name.
    /// </summary>
    public static void UpdateName() {
        new ChangeUserDetailsRequest().SetDisplayName(FTUEHandler.Load("playerName", "PLAYER")).Send((response) => {

        });
    }
    
    /// <summary>
    /// Ends the realtime race from outside this class through the same reset that a finish or
    /// disconnect uses.
    /// </summary>
    public static void DisconnectFromRace() {
        instance.CancelRealtimeMatch();
    }
}
