/*
 * Records whether a character selection was confirmed or cancelled so a caller can poll it as an
 * action: IsFinished turns true once OnSelected or OnCanceled sets a state, and Setup must be
 * called to reset it to None before reuse.
 */
namespace Forest
{
	using UnityEngine;
	using UnityEngine.UI;
	using Priratix;

	public class
	CharacterSelect : MonoBehaviour, IAction, IAction<CharacterSelect.State>
	{
		public System.Action OnOK;
		public System.Action OnCancel;

		public State
		Result {
			get {
				return curretnState;
			}
		}

		public bool
		IsFinished {
			get {
				return curretnState != State.None;
			}
		}

		public Button
		OkButton {
			get {
				return okButton;
			}
		}

		public void
		Setup()
		{
			curretnState = State.None;
		}

		public void
		OnSelected()
		{
			curretnState = State.Ok;
			if( OnOK != null ){
				OnOK();
			}
		}

		public void
		OnCanceled()
		{
			curretnState = State.Cancel;
			if( OnCancel != null ){
				OnCancel();
			}
		}

		public enum
		State
		{
			None,
			Ok,
			Cancel,
		};

		#pragma warning disable 0649
		[SerializeField] private Button okButton;
		#pragma warning restore 0649
		private State curretnState;
	}
}
