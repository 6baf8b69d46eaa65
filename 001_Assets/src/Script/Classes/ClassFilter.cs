/*
 * Keeps six class toggles keyed by class symbol and reports each toggle change through OnChanged
 * as the symbol and its new on/off state. Awake builds the symbol-to-toggle map and attaches a
 * callback carrying each symbol, and Setup then makes the toggle for one symbol the only one
 * switched on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Priratix;

namespace Forest
{
	public class
	ClassFilter : MonoBehaviour
	{
		public System.Action<string, bool> OnChanged;

		public void
		Setup( string classSymbol )
		{
			string[] symbols = new string[]{ "princess", "sword", "armor", "archer", "mage", "engineer" };
			foreach( string symbol in symbols ){
				bool state = symbol == classSymbol;
				// The symbol list matches the keys added in Awake, so each lookup succeeds once
				// Awake has run; a classSymbol not in the list leaves every toggle off.
				var button = buttonDictionary[symbol];
				// Assigning only on a difference avoids firing onValueChanged, and so OnChanged,
				// for toggles already in the wanted state.
				if( button.isOn != state ){
					button.isOn = state;
				}
			}
		}

		public bool
		interactable{
			set{
				CanvasGroup group = this.gameObject.GetComponent<CanvasGroup>();
				group.interactable = value;
			}
		}

		void
		Awake()
		{
			buttonDictionary = new Dictionary<string, Toggle>();
			buttonDictionary.Add( "princess", princessButton );
			buttonDictionary.Add( "sword", swordButton );
			buttonDictionary.Add( "armor", armorButton );
			buttonDictionary.Add( "archer", archerButton );
			buttonDictionary.Add( "mage", mageButton );
			buttonDictionary.Add( "engineer", engineerButton );

			foreach( var item in buttonDictionary ){
				SetCallback( item.Key, item.Value );
			}
		}

		void
		SetCallback( string parameter, Toggle toggle )
		{
			var callback = new ToggleCallback<string>();
			callback.Parameter = parameter;
			callback.OnClicked += Notify;
			UnityEngine.Events.UnityAction<bool> action = new UnityEngine.Events.UnityAction<bool>( callback.Callback );
			toggle.onValueChanged.AddListener( action );
		}

		void
		Notify( bool state, string symbol )
		{
			// The callback hands over the state first; this reorders it to symbol, state for
			// listeners.
			if( this.OnChanged != null ){
				this.OnChanged( symbol, state );
			}
		}

		#pragma warning disable 0649
		[SerializeField] Toggle princessButton;
		[SerializeField] Toggle swordButton;
		[SerializeField] Toggle armorButton;
		[SerializeField] Toggle archerButton;
		[SerializeField] Toggle mageButton;
		[SerializeField] Toggle engineerButton;
		#pragma warning restore 0649
		Dictionary<string, Toggle> buttonDictionary = null;
	}
}
