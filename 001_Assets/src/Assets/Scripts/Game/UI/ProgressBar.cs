using System;

using UnityEngine;

using Priratix;

namespace Forest
{
	/// <summary>
	/// プログレスバーを表示します.
	/// </summary>
	public class ProgressBar : MonoBehaviour
	{
		/// <summary>
		/// 値のゲッター.
		/// </summary>
		public Func<float> Getter { get; set; }
		
		/// <summary>
		/// 値.
		/// </summary>
		public float Value
		{
			get
			{
				// A Getter, when set, overrides the serialized value entirely.
				if(Getter == null)
				{
					return value;
				}
				else
				{
					return Getter();
				}
			}
			set
			{
				this.value = value;
			}
		}
		
		/// <summary>
		/// Unity の <c>Update</c> メソッドです.
		/// </summary>
		void Update()
		{
			if(target == null)
			{
				return;
			}
			
			var localScale = target.localScale;
			// Only the x scale follows the value, limited to 0..1; 1.3 draws full and -0.2 draws
			// empty.
			localScale.x = Utility.Clamp(Value, 0f, 1f);
			target.localScale = localScale;
		}
		
		/// <summary>
		/// Unity の <c>OnValidate</c> メソッドです.
		/// </summary>
		void OnValidate()
		{
			// Keeps the bar in step with inspector edits in the editor.
			Update();
		}
		
		/// <summary>
		/// 値.
		/// </summary>
		[Range(0f, 1f)]
		[SerializeField]
		private float value;
		
		/// <summary>
		/// プログレスバーの中身.
		/// </summary>
		[SerializeField]
		private Transform target;
	}
}
