/*
 * Draws a non-negative integer as a row of digit images. Each GameObject in m_view holds one
 * Image, and view i shows the i-th digit counting from the ones place. Each frame the value is
 * pulled through the Func set by SetValue, clamped to what the digit count can hold, split into
 * numTable by GetDigits, and written out by UpdateView. The Image list is cached lazily in
 * m_spriteTable and dropped whenever the views may have changed, so it is rebuilt from m_view on
 * next use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priratix;
using UnityEngine.UI;

namespace Forest
{
	/// <summary>
	/// 数値表示オブジェクト
	/// </summary>
	public class NumericView : MonoBehaviour
	{
		List<Image> m_spriteTable;

		/// <summary>
		/// ゼロ埋めするかどうか.
		/// </summary>
		[SerializeField]
		bool m_zeroPadding = false;

		[SerializeField]
		List<GameObject> m_view = new List<GameObject>();

		/// <summary>
		/// Indexed by digit value, so entries 0 to 9 must be the sprites for those digits.
		/// </summary>
		[SerializeField]
		Sprite[] m_sprites = new Sprite[10];

		Func<int> currentValue;

		/// <summary>
		/// Digits of the current value, ones place first; GetDigits fills it and UpdateView reads
		/// it.
		/// </summary>
		int[] numTable = new int[16];

		public void Update()
		{
			UpdateView();
		}

		/// <summary>
		/// 桁毎のビュー.
		/// </summary>
		public IEnumerable<GameObject> DigitView { get { return m_view; } }

		/// <summary>
		/// 桁数.
		/// </summary>
		public int NumberOfDigits { get { return m_view.Count; } }

		/// <summary>
		/// 最大値.
		/// </summary>
		public int MaxValue {
			// Ten to the power of the digit count, minus one; for 3 views this is 999.
			get {
				int result = 1;
				for (int i = 0; i < NumberOfDigits; i++) {
					result *= 10;
				}
				return result - 1;
			}
		}

		/// <summary>
		/// 桁毎のビューを設定する.
		/// </summary>
		public void SetDigitView(IEnumerable<GameObject> objects)
		{
			m_view = new List<GameObject>(objects);
			m_spriteTable = null;
			UpdateView();
		}

		/// <summary>
		/// スプライト.
		/// </summary>
		public IEnumerable<Sprite> Sprites { get { return m_sprites; } }

		/// <summary>
		/// ゼロ埋めするかどうか.
		/// </summary>
		public bool IsZeroPadding {
			get {
				return m_zeroPadding;
			}
			set {
				m_zeroPadding = value;
				UpdateView();
			}
		}

		/// <summary>
		/// 現在値.
		/// </summary>
		public int CurrentValue { get { return currentValue == null ? 0 : currentValue(); } }

		/// <summary>
		/// 値取得処理を設定する.
		/// </summary>
		public void SetValue(Func<int> getCurrent)
		{
			this.currentValue = getCurrent;
		}

		/// <summary>
		/// スプライト単位で色を変更する.
		/// </summary>
		/// <param name="color"></param>
		public void SetColor(Color color)
		{
			/// 各桁スプライトのキャッシュデータを作成する.
			if (m_spriteTable == null) {
				m_spriteTable = new List<Image>(GetSprites());
			}

			foreach (var sprite in m_spriteTable)
			{
				sprite.color = color;
			}
		}

		/// <summary>
		/// Drops the Image cache so the next SetColor or UpdateView reads it again from m_view.
		/// </summary>
		public void Refresh()
		{
			m_spriteTable = null;
		}

		public void UpdateView()
		{
			// With no value source every digit is hidden, so the view stays empty until SetValue
			// is called and the next Update runs.
			if (currentValue == null) {
				m_view.ForEach(obj => obj.SetActive(false));
				return;
			}

			/// 各桁スプライトのキャッシュデータを作成する.
			if (m_spriteTable == null) {
				m_spriteTable = new List<Image>(GetSprites());
			}

			int bitWidth = NumberOfDigits;
			// Passed through Utility.Clamp with bounds 0 and MaxValue so every digit fits the
			// views; for example, 1234 on 3 views is bounded to 999.
			int num = Utility.Clamp(CurrentValue, 0, MaxValue);
			int digit = GetDigits(num);

			float xPos = 0.0f;
			// Digits beyond the value's length are hidden. For 42 on 4 views without zero padding,
			// views 0 and 1 show 2 and 4 and views 2 and 3 are hidden; with zero padding all four
			// show, as 2, 4, 0, 0.
			for (int i = 0; i < bitWidth; ++i)
			{
				if (i < 0 || i >= digit) {
					m_view[i].SetActive(false);	
					continue;
				}

				m_view[i].SetActive(true);
				m_spriteTable[i].sprite = m_sprites[numTable[i]];
				xPos += m_spriteTable[i].rectTransform.rect.width;
			}
		}

		public float width {
			get {
				UpdateView();
				// The cache stays null when UpdateView returned early for lack of a value source,
				// which gives a width of 0.
				if (m_spriteTable == null) {
					return 0.0f;
				}

				float result = 0.0f;
				foreach (var sprite in m_spriteTable)
				{
					if (sprite.gameObject.activeSelf) {
						result += sprite.rectTransform.rect.width;
					}
				}
				return result;
			}
		}

		IEnumerable<Image> GetSprites()
		{
			foreach (var obj in m_view) 
			{
				yield return obj.GetComponent<Image>();
			}
		}
		
		int GetDigits(int value)
		{
			int count = 0;

			if (value < 0) {
				value = -value;
			}

			// ゼロ埋めの場合
			if (m_zeroPadding)
			{
				int digit = NumberOfDigits;
				for (int i = 0; i < digit; i++) {
					numTable[count++] = value % 10;
					value /= 10;
				}
			}
			else
			{
				// Without padding, zero still shows as one digit.
				if (value == 0) {
					numTable[count++] = 0;
					return count;
				}

				int digit = 0;
				while (value > 0) {
					numTable[count++] = value % 10;
					value /= 10;
					digit++;
				}
			}

			return count;
		}

		void Awake()
		{
			m_spriteTable = null;
		}

		void OnValidate()
		{
			m_spriteTable = null;
		}
	}
}
