/*
 * Builds localized share texts and posts them with a screenshot when the button is clicked. The
 * serialized currentType chooses which text GetText returns; Pause builds a text from the current
 * level but is never posted from a click. A click hides the button, waits for the screen capture,
 * shows it again, then posts the text. The Gacha and Awake texts read the unit set through Unit,
 * so Unit must be set before those types are used.
 */
namespace Forest
{

using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using Priratix;

[Priratix.PrefabSpecialization]
public class TweetButton : MonoBehaviour
{
	enum TextType
	{
		Pause,
		Gacha,
		Awake,
		Encyclopedia
	}

	[SerializeField]
	TextType currentType = TextType.Pause;

	UnitInfo unitInfo;

	/// <summary>
	/// Maps the difficulty to a message label and returns its first text, as rich or plain text.
	/// </summary>
	public static string GetDifficultyText(Difficulty difficulty, bool isRichText=false)
	{
		string label = null;
		switch(difficulty) {
			case Difficulty.Normal:
				label = "difficulty_normal";
				break;
			case Difficulty.Hard:
				label = "difficulty_hard";
				break;
			case Difficulty.Hell:
				label = "difficulty_hell";
				break;
		}
		if(isRichText) {
			return MessageManager.Instance.Messages[label].Texts[0].Tokens.ToRichText();
		} else {
			return MessageManager.Instance.Messages[label].Texts[0].Tokens.ToPlainText();
		}
	}

	public UnitInfo Unit { set { unitInfo = value; } }

	public string GetText()
	{
		// The switch picks one text builder, which runs only after the choice is made.
		Func<string> f = null;
		switch(currentType) {
			case TextType.Pause:
				f = PauseText;
				break;
			case TextType.Awake:
				f = AwakeText;
				break;
			case TextType.Gacha:
				f = GachaText;
				break;
			case TextType.Encyclopedia:
				f = EncyclopediaText;
				break;
		}
		return f();
	}

	void Awake()
	{
		var button = gameObject.GetComponent<UnityEngine.UI.Button>();
		button.onClick.AddListener(OnTwitte);
		button.enabled = true;
	}

	void OnTwitte()
	{
		if(currentType != TextType.Pause) {
			// The processor is not kept, so nothing can cancel this tweet flow.
			new CoroutineProcessor(TweetProcess());
		}
	}

	IEnumerable<IAction> TweetProcess()
	{
		// The button is hidden during capture so it does not appear in the screenshot.
		gameObject.SetActive(false);
		TwitterManager.instance.CaptureScreenShot();
		yield return new Until(()=>TwitterManager.instance.IsFinishedCaptureScreen);
		gameObject.SetActive(true);

		TwitterManager.instance.PostWithAuthCheck(GetText());
	}

	/// <summary>
	/// Fills the label's first text with the values in order.
	/// </summary>
	string GetDisplayText(string label, params string[] values)
	{
		var message = MessageManager.Instance.Messages[label];
		return message.Texts[0].Tokens.ToPlainText(values);
	}

	string PauseText()
	{
		var texts = new List<string>();
		var titleText = PropertyManager.Instance.QuestPropertySheet.Records[GameManager.Instance.LevelInfo.symbol].name;
		var symbol = PropertyManager.Instance.ChapterPropertySheet.Records[GameManager.Instance.LevelInfo.chapter].messageLabel;
		var chapterText = MessageManager.Instance.Messages[symbol].Texts[0].Tokens.ToPlainText();

		var difficultyText = GetDifficultyText(GameManager.Instance.Difficulty, false);

		// The order fixes which value fills each slot of the pause text: chapter, quest title,
		// then difficulty.
		texts.Add(chapterText);
		texts.Add(titleText);
		texts.Add(difficultyText);

		return GetDisplayText("tweet_pause", texts.ToArray());
	}

	string GachaText()
	{
		// A unit with Awakeness of 1 or more counts as a grade-up, otherwise as a new unit.
		return unitInfo.Awakeness >= 1 ? PowerupText() : NewFaceText();
	}

	string NewFaceText()
	{
		return GetDisplayText("tweet_newget", unitInfo.Property.name);
	}

	string AwakeText()
	{
		return GetDisplayText("tweet_powerup", unitInfo.Property.name);
	}

	string PowerupText()
	{
		return GetDisplayText("tweet_gradeup", unitInfo.Property.name);
	}

	string EncyclopediaText()
	{
		// Counts only units that capture as themselves, so variants that capture as another unit
		// are not counted in the total.
		var maxUnits = PropertyManager.Instance.UnitPropertySheet.Records.Count(unit => unit == unit.CaptureAs);
		// A percentage truncated toward zero: 37 owned of 120 gives 30.83, which becomes 30.
		var currentCount = (int)(((float)UserDataManager.Instance.Units.Count()/(float)maxUnits)*100);
		return GetDisplayText("tweet_encyclopedia", currentCount.ToString());
	}
}

} // namespace Forest
