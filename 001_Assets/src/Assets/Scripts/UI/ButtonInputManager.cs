/*
 * Small holders that store one or two parameters next to an event and raise the event with them
 * when Callback is called. A handler with no arguments, or with only the toggle's bool, can still
 * deliver a fixed value this way. Callback does nothing when no handler is subscribed.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Priratix;

namespace Forest
{
	/// <summary>
	/// ボタン入力のコールバック.
	/// </summary>
	public class ButtonCallback<T>
	{
		public event Action<T> OnClicked;

		public void Callback()
		{
			if (OnClicked != null) 
			{
				OnClicked (Parameter);
			}
		}

		/// <summary>
		/// コールバックの時に渡すパラメータ.
		/// </summary>
		public T Parameter { get; set; }
	}

	/// <summary>
	/// ボタン入力のコールバック.
	/// </summary>
	public class ButtonCallback<T1, T2>
	{
		public event Action<T1, T2> OnClicked;

		public void Callback()
		{
			if (OnClicked != null) 
			{
				OnClicked (Parameter1, Parameter2);
			}
		}

		/// <summary>
		/// コールバックの時に渡すパラメータ.
		/// </summary>
		public T1 Parameter1 { get; set; }
		public T2 Parameter2 { get; set; }
	}

	/// <summary>
	/// Toggle入力のコールバック.
	/// </summary>
	public class ToggleCallback<T1>
	{
		public event Action<bool, T1> OnClicked;

		public void Callback(bool value)
		{
			if (OnClicked != null) 
			{
				OnClicked (value, Parameter);
			}
		}

		/// <summary>
		/// コールバックの時に渡すパラメータ.
		/// </summary>
		public T1 Parameter { get; set; }
	}
}
