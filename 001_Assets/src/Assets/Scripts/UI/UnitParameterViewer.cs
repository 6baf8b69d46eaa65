/*
 * Fills a unit detail panel from a UnitInfo: class and element icons, race list, name with its
 * colors, skill text, numeric stats and an optional flavor message. The stat NumericViews receive
 * lambdas over the info rather than numbers, so they redraw from the info each frame. The string
 * overload shows the same panel for an unknown unit, keeping only the class icon and clearing
 * everything else. The two overloads switch enableItems and disableItems in opposite directions.
 */
using Priratix;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Text = UnityEngine.UI.Text;

namespace Forest
{
	public class UnitParameterViewer : MonoBehaviour
	{
		/// <summary>
		/// Text mode.
		/// </summary>
		public enum TextMode
		{
			/// <summary>
			/// None hides the flavor box; the other modes choose which text fills it.
			/// </summary>
			None,
			Flavor,
			Powerup,
			GetUnit,
		}

		/// <summary>
		/// The status.
		/// </summary>
		[SerializeField]
		NumericView hp;
		[SerializeField]

		NumericView magic;
		[SerializeField]

		NumericView attack;
		[SerializeField]

		NumericView defence;
		[SerializeField]

		NumericView agility;
		[SerializeField]

		NumericView level;
		[SerializeField]

		NumericView maxLevel;

		/// <summary>
		/// The level color.
		/// </summary>
		[SerializeField]
		UnitLevelColor levelColor;

		/// <summary>
		/// The skill.
		/// </summary>
		[SerializeField]
		Text skill;

		/// <summary>
		/// The name of the unit.
		/// </summary>
		[SerializeField]
		Text unitName;

		/// <summary>
		/// The race.
		/// </summary>
		[SerializeField]
		Text race;

		/// <summary>
		/// The flavor text.
		/// </summary>
		[SerializeField]
		Text flavor;

		/// <summary>
		/// The class icons.
		/// </summary>
		[SerializeField]
		List<GameObject> classIcons;

		/// <summary>
		/// The type icons.
		/// </summary>
		[SerializeField]
		List<Image> elementIcons;

		/// <summary>
		/// The type icon sprites.
		/// </summary>
		[SerializeField]
		List<Sprite> elementIconSprites;

		/// <summary>
		/// The enable items.
		/// </summary>
		[SerializeField]
		List<GameObject> enableItems;

		/// <summary>
		/// The disable items.
		/// </summary>
		[SerializeField]
		List<GameObject> disableItems;

		/// <summary>
		/// Sets the unit.
		/// </summary>
		public void SetUnit(UnitInfo info, TextMode mode = TextMode.None)
		{
			// A null info leaves the panel exactly as it was.
			if (info == null) 
			{
				return;
			}

			// クラスアイコン.
			SetClassIcon(info.Property.Class.symbol);

			// 属性アイコン.
			SetElementIcon(info.Generation.AttackType);

			// 再生成元種族情報.
			SetGroup(info.Generation);

			// 名前.
			unitName.text = info.Property.name;

			// スキル.
			skill.text = info.Property.specialInfo(info.Level);

			// 以下パラメータ
			level.SetValue(() => info.Level);

			maxLevel.SetValue(() => info.MaxLevel);
			
			hp.SetValue(() => info.MaxHP);
			
			attack.SetValue(() => info.Atk);
			
			defence.SetValue(() => info.Def);
			
			magic.SetValue(() => info.MDef);
			
			// 要する行動時間.
			string atkSpanResult = info.Generation.atkSpan.ToString();
			// The attack span is shown as a whole number of hundredths: 1.5 formats to "1.50",
			// loses its dot and parses to 150. Invariant culture keeps the separator a dot
			// whatever the device locale.
			atkSpanResult = String.Format(CultureInfo.InvariantCulture, "{0:f2}", info.Generation.atkSpan);
			int atkSpanInt = int.Parse(atkSpanResult.Replace(".", String.Empty), CultureInfo.InvariantCulture);
			// Unlike the other stats, this number is computed once here, so later changes to
			// atkSpan show only after SetUnit is called again.
			agility.SetValue(() => atkSpanInt);

			// レベルの色.
			levelColor.UpdateColor(info);

			// 名前の色を変える.
			unitName.color = info.NameColor();

			// 名前の色に合わせる.
			Color outline = info.NameOutlineColor();
			// Every Outline on the name gets the same color, so stacked outlines stay consistent.
			foreach (Outline outlineComponent in unitName.GetComponents<Outline>())
			{
				outlineComponent.effectColor = outline;
			}

			// テキストのモード.
			flavor.transform.parent.gameObject.SetActive(mode != TextMode.None);
			switch (mode) {
			// 各種フレーバーテキスト.
			case TextMode.Powerup:
				{
					// The first text of the message keyed info_awakening is filled with the unit
					// name and its power-up text for the current level.
					Priratix.Text text = MessageManager.Instance.Messages["info_awakening"].Texts[0];
					flavor.text = text.Tokens.ToRichText(info.Property.name, info.Property.PowerupText(info.Level));
				}
				break;
			case TextMode.Flavor:
				flavor.text = info.Property.introduction;
				break;
			case TextMode.GetUnit:
				// Units with any awakening get the level cap message filled with their MaxLevel;
				// others fall back to the introduction.
				if (0 < info.Awakeness)
				{
					Priratix.Text text = MessageManager.Instance.Messages["info_levelcap_open"].Texts[0];
					flavor.text = text.Tokens.ToRichText(info.Property.name, info.MaxLevel.ToString());
				}
				else
				{
					flavor.text = info.Property.introduction;
				}
				break;
			}

			// 各アイテムの表示/非表示.
			enableItems.ForEach(obj => obj.SetActive(true));
			disableItems.ForEach(obj => obj.SetActive(false));
		}

		public void SetUnit(string classSymbol)
		{
			// クラスアイコン.
			SetClassIcon(classSymbol);

			// 属性アイコン.
			SetElementIcon(null);

			// 再生成元種族情報.
			SetGroup(null);

			// 名前.
			unitName.text = "？？？";

			// スキル.
			skill.text = string.Empty;
			
			// 各種ステータス.
			hp.SetValue(null);
			// Passing null makes each NumericView hide all its digits on its next update.
			attack.SetValue(null);
			defence.SetValue(null);
			magic.SetValue(null);
			agility.SetValue(null);
			level.SetValue(null);
			maxLevel.SetValue(null);

			// フレーバー.
			flavor.transform.parent.gameObject.SetActive(false);

			// 名前の色を変える.
			unitName.color = Color.white;
			foreach (Outline outlineComponent in unitName.GetComponents<Outline>())
			{
				// A fixed dark grey outline for the unknown unit, in place of the unit's own
				// outline color.
				outlineComponent.effectColor = new Color(0.18f, 0.18f, 0.18f);
			}

			enableItems.ForEach(obj => obj.SetActive(false));
			disableItems.ForEach(obj => obj.SetActive(true));
		}

		/// <summary>
		/// クラスアイコンの表示を設定する
		/// </summary>
		/// <param name="classSymbol"></param>
		void SetClassIcon(string classSymbol)
		{
			// All icons are hidden first, so at most one stays visible and a null or empty symbol
			// leaves none.
			classIcons.ForEach (item => item.gameObject.SetActive (false));

			if (string.IsNullOrEmpty(classSymbol)) 
			{
				return;
			}

			// A symbol that matches no case keeps index 0, the same icon as princess. classIcons
			// needs at least six entries for engineer to work.
			int classIndex = 0;
			switch (classSymbol) 
			{
			case "princess":
				classIndex = 0;
				break;
			case "sword":
				classIndex = 1;
				break;
			case "armor":
				classIndex = 2;
				break;
			case "archer":
				classIndex = 3;
				break;
			case "mage":
				classIndex = 4;
				break;
			case "engineer":
				classIndex = 5;
				break;
			}
			classIcons [classIndex].SetActive (true);
		}

		/// <summary>
		/// 属性アイコンの表示を設定する
		/// </summary>
		/// <param name="attack"></param>
		void SetElementIcon(AttackProperty attack)
		{
			// Only the first special effect counts; with none, or with no attack, all element
			// icons are hidden.
			if (attack != null && 0 < attack.special.Count())
			{
				// The tier, 1 to 3, is how many element icons are shown; effects outside these
				// cases leave it 0 and hide them all.
				int specialNum = 0;
				switch (attack.special [0]) 
				{
				case AttackSpecialEffect.Fire:
				case AttackSpecialEffect.Ice:
				case AttackSpecialEffect.Thunder:
				case AttackSpecialEffect.Saint:
					specialNum = 1;
					break;

				case AttackSpecialEffect.Fire2:
				case AttackSpecialEffect.Ice2:
				case AttackSpecialEffect.Thunder2:
				case AttackSpecialEffect.Saint2:
					specialNum = 2;
					break;

				case AttackSpecialEffect.Fire3:
				case AttackSpecialEffect.Ice3:
				case AttackSpecialEffect.Thunder3:
				case AttackSpecialEffect.Saint3:
					specialNum = 3;
					break;
				}

				// The element picks one of four sprites, shared by every visible icon; Ice2, for
				// example, shows two icons with elementIconSprites[1].
				Sprite typeSprite = null;
				switch (attack.special [0]) 
				{
				case AttackSpecialEffect.Fire:
				case AttackSpecialEffect.Fire2:
				case AttackSpecialEffect.Fire3:
					typeSprite = elementIconSprites [0];
					break;

				case AttackSpecialEffect.Ice:
				case AttackSpecialEffect.Ice2:
				case AttackSpecialEffect.Ice3:
					typeSprite = elementIconSprites [1];
					break;

				case AttackSpecialEffect.Thunder:
				case AttackSpecialEffect.Thunder2:
				case AttackSpecialEffect.Thunder3:
					typeSprite = elementIconSprites [2];
					break;
					
				case AttackSpecialEffect.Saint:
				case AttackSpecialEffect.Saint2:
				case AttackSpecialEffect.Saint3:
					typeSprite = elementIconSprites [3];
					break;
				}

				for (int typeIndex = 0; typeIndex < elementIcons.Count(); typeIndex++) 
				{
					elementIcons [typeIndex].gameObject.SetActive (typeIndex < specialNum);
					elementIcons [typeIndex].sprite = typeSprite;
				}
			} 
			else 
			{
				elementIcons.ForEach (item => item.gameObject.SetActive (false));
			}
		}

		/// <summary>
		/// 再生成元の種族名を設定する
		/// </summary>
		/// <param name="generation"></param>
		void SetGroup(UnitGeneration generation)
		{
			// Race names are joined in the fixed order of the calls below; a group with Human and
			// Dragon set shows 人/竜.
			string result = string.Empty;
			if (generation != null) 
			{
				SetGroup (ref result, generation, UnitGroupMask.Human, "人");
				SetGroup (ref result, generation, UnitGroupMask.Beast, "獣");
				SetGroup (ref result, generation, UnitGroupMask.Fairy, "幻");
				SetGroup (ref result, generation, UnitGroupMask.Undead, "死");
				SetGroup (ref result, generation, UnitGroupMask.Giant, "巨");
				SetGroup (ref result, generation, UnitGroupMask.Fish, "魚");
				SetGroup (ref result, generation, UnitGroupMask.Insect, "虫");
				SetGroup (ref result, generation, UnitGroupMask.Plant, "樹");
				SetGroup (ref result, generation, UnitGroupMask.Dragon, "竜");
				SetGroup (ref result, generation, UnitGroupMask.Demon, "魔");
				SetGroup (ref result, generation, UnitGroupMask.Spirit, "霊");
				SetGroup (ref result, generation, UnitGroupMask.Flying, "飛");
				SetGroup (ref result, generation, UnitGroupMask.Golem, "造");
			} 
			else
			{
				// Without generation info the race shows the unknown marker.
				result = "？？？";
			}
			race.text = result;	
		}

		void SetGroup(ref string result, UnitGeneration generation, UnitGroupMask mask, string append)
		{
			// group is a bit mask; a race counts as present when its bits overlap the mask.
			if (0 < (generation.group & mask)) 
			{
				// A slash goes in front of every name except the first.
				if (!string.IsNullOrEmpty (result)) 
				{
					result += "/";
				}
				result += append;
			}
		}

		void Awake ()
		{
		}
	}
}
