/*
 * Wraps the scene's back button: Awake records the instance for static access and hooks the click
 * of the child "button_back", and SetUp returns an action that loads the "back" sound effect into
 * the current scene before it is played on click.
 */
namespace Forest
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Priratix;

	public class
	BackButton : MonoBehaviour
	{
		public event Action OnClicked;

		public static BackButton
		Instance {
			get {
				return s_instance;
			}
		}

		public Button
		Button {
			get {
				return button;
			}
		}

		public IAction
		SetUp()
		{
			return new CoroutineProcessor (SetupProcess());
		}

		IEnumerable<IAction>
		SetupProcess()
		{
			Scene owner = Scene.Current;
			var ses = PropertyManager.Instance.SEPropertySheet.Records;
			yield return ses [backSE].LoadAssetWithAppend (owner);
		}

		void
		Awake()
		{
			// The most recent Awake wins, so with several instances Instance points at the last
			// one created.
			s_instance = this;
			button = transform.FindChild ("button_back").GetComponent<Button> ();
			Button.onClick.AddListener (OnButtonClicked);
		}

		void
		OnButtonClicked()
		{
			if (OnClicked != null){
				OnClicked();
			}
			SoundManager.Instance.PlaySE (backSE);
		}

		#pragma warning disable 649
		Button button;
		#pragma warning restore 649
		static BackButton s_instance;
		string backSE = "back";
	}
}
