using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Google2u;

public class PopupExperienceLevel : Popup
{
	public Text rewardValueText;
	public Text experienceValueText;
	public RectTransform progressBarTransform;
	public CanvasGroup particleCanvasGroup;
	public Text topBarGoldText;
	
	private int goldReward;
	
	public void Display(int rewardValue, int experienceValue, int level, ExperienceSettingsRow expRow, GameObject eventFSMObject)
	{
		topBarGoldText=PopupHandler.singleton.transform.parent.Find("TopBar").Find("Money/GoldText").GetComponent<Text>();
		Display(null, null,  null, "popupExperienceUpHeader", "popupExperienceUpContent", "popupExperienceUpButton", eventFSMObject);
		rewardValueText.text = rewardValue.ToString();
		
		var scaleMax = new Vector2((float) experienceValue/(float)expRow._RaceWins, 1.0f);
		progressBarTransform.anchorMax = scaleMax;
		UIAnimation.AddAnchor(progressBarTransform, Time.time+0.75f, 0.25f, Vector2.zero, Vector2.one, EaseType.QuadInOutEasing);
		particleCanvasGroup.alpha = 0f;
		UIAnimation.AddAlphaAnimation(particleCanvasGroup, Time.time+0.7f, 0.05f, 1.0f, EaseType.LinearEasing);
		UIAnimation.AddAlphaAnimation(particleCanvasGroup, Time.time+1f, 0.05f, 0.0f, EaseType.LinearEasing);
		StartCoroutine(LevelPopupAnimation(level-1, level));

		#if !UNITY_EDITOR
		Analytics.CustomEvent("LevelUp", new Dictionary<string, object>{{"level", level}});
		#endif

		goldReward=rewardValue;
	}
	
	IEnumerator LevelPopupAnimation(int cLvl, int nLvl)
	{
		experienceValueText.text = cLvl.ToString();
		yield return new WaitForSeconds(.85f);
		AudioSystem.Play("levelup");
		UIAnimation.AddScale(experienceValueText.rectTransform, 0.1f, Vector2.one*1.25f, EaseType.LinearEasing);
		yield return new WaitForSeconds(0.1f);
		experienceValueText.text = nLvl.ToString();
		experienceValueText.rectTransform.localScale = Vector3.one;
	}
	
	IEnumerator DelayedMoneyGet(int startvalue, int change)
	{
        PlayMakerFSM.BroadcastEvent("SHOWGOLDFLARE");
        var t = 0f;
		AudioSystem.Play("moneyGain");
		while(t < 1){
			topBarGoldText.text = string.Format("{0:n0}", Mathf.Floor(startvalue + change*t));
			t+=(Time.deltaTime*4);
			yield return null;
		}
		PlayMakerFSM.BroadcastEvent("RELOADTOPUI");
	}
	
	
	public new void Button1Press(){
		
		#region Save money
		ES2Settings s = new ES2Settings();
		s.encrypt = true;
		s.encryptionPassword = "ENCRYPTION_PASSWORD";
		var goldMoney = ES2.Load<int>("defaultFile.txt?tag=playerGoldMoney",s);
		ES2.Save(goldMoney+goldReward, "defaultFile.txt?tag=playerGoldMoney",s);
		var goldLifeTime = ES2.Exists("defaultFile.txt?tag=playerGoldEarned") ? ES2.Load<int>("defaultFile.txt?tag=playerGoldEarned",s) : 0;
		ES2.Save(goldLifeTime+goldReward, "defaultFile.txt?tag=playerGoldEarned",s);
		
		if(goldLifeTime+goldReward >= 40) 
			SocialHandler.UnlockAchievement("IGotGoldI");
		if(goldLifeTime+goldReward >= 80)
			SocialHandler.UnlockAchievement("IGotGoldII");
		if(goldLifeTime+goldReward >= 120)
			SocialHandler.UnlockAchievement("IGotGoldIII");

		#if !UNITY_EDITOR
		GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gold", goldReward, "Reward", "LevelUp");
		#endif
		StartCoroutine(DelayedMoneyGet(goldMoney, goldReward));
		#endregion
		base.Button1Press();
	}
}
