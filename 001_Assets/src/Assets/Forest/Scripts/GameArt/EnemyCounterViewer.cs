/*
 * Shows how many enemies are still alive as three rows of icons. The boss row has one icon per
 * boss, and non-boss enemies are split into single icons plus icons that each stand for ten. Setup
 * sizes the rows from the current enemies and subscribes to their Damaged events. A death only
 * sets a request flag; Update turns each flag into a coroutine pass that removes one icon. A pass
 * leaves its flag set while the icon total still differs from the live count, so Update starts
 * more passes after the current one ends. Once GameManager stops running, a pass fades every
 * remaining icon instead.
 */
namespace Forest {
		using Priratix;
		using System.Linq;
		using System;
		using System.Collections.Generic;
		using UnityEngine;
		using System.Collections;

		public partial class EnemyCounterViewer : MonoBehaviour {
				private List<BossCounterIcon> bossIcons;
				private List<EnemiesCounterIcon> enemiesIcons;
				private List<EnemyCounterIcon> enemyIcons;
				private IAction bossIconAnimation;
				private IAction mobIconAnimation;
				private bool bossUpdateRequest;
				private bool mobUpdateRequest;

				[SerializeField]
				private GameObject bossIconsRoot;
				[SerializeField]
				private GameObject EnemyIconsRoot;
				[SerializeField]
				private GameObject enemiesIconsRoot;

				public void Setup() {
						// The icon lists are gathered from the hierarchy only once, and later
						// Setup calls reuse them.
						if (bossIcons == null) {
								bossIcons = new List<BossCounterIcon>(bossIconsRoot.GetComponentsInChildren<BossCounterIcon>());
						}
						if (enemiesIcons == null) {
								enemiesIcons = new List<EnemiesCounterIcon>(enemiesIconsRoot.GetComponentsInChildren<EnemiesCounterIcon>());
						}
						if (enemyIcons == null) {
								enemyIcons = new List<EnemyCounterIcon>(EnemyIconsRoot.GetComponentsInChildren<EnemyCounterIcon>());
						}

						// アイコンの使用数の計算
						var aliveEnemies = GameManager.Instance.Enemies.Where(e => !e.IsDead);
						var aliveEnemiesNum = aliveEnemies.Count();
						var aliveBossNum = aliveEnemies.Count(e => e.Property.boss);
						var movsNum = aliveEnemiesNum - aliveBossNum;

						// At Setup the single row holds 1 to 10 icons whenever any non-boss enemy
						// is alive. For example, 23 gives two ten icons and three singles, while
						// 20 gives one ten icon and ten singles rather than two and zero.
						var actives = movsNum / 10;
						if (movsNum % 10 == 0 && 0 < actives) {
								actives--;
						}

						var emActiveNum = actives;
						var emReservedNum = actives;

						var eActives = movsNum - emActiveNum * 10;
						// All ten single slots stay reserved even when fewer of them are active.
						var eReservedNum = 10;

						SetupIcons(enemiesIcons, emActiveNum, emReservedNum);
						SetupIcons(enemyIcons, eActives, eReservedNum);
						SetupIcons(bossIcons, aliveBossNum, aliveBossNum);

						foreach (var enemy in aliveEnemies) {
								enemy.Damaged += OnDamaged;
						}

						bossIconAnimation = null;
						mobIconAnimation = null;

						bossUpdateRequest = false;
						mobUpdateRequest = false;

						UpdateIconsPosition();
				}

				private void OnDamaged(Unit unit, Unit attacker, AttackProperty attackProp, int damage, int prevHp, bool isCounter) {
						// The flags only accumulate here, and the animation passes clear them, so
						// several deaths between frames are worked off by successive passes.
						if (!unit.IsDead) { return; }
						bossUpdateRequest = bossUpdateRequest || unit.Property.boss;
						mobUpdateRequest = mobUpdateRequest || !unit.Property.boss;
				}

				private void Update() {
						if (!mobUpdateRequest && !bossUpdateRequest) {
								return;
						}
						// アニメーション開始
						if (mobUpdateRequest && !IsPlayingMobAnimation) {
								mobIconAnimation = new CoroutineProcessor(MobIconUpdate());
						}

						if (bossUpdateRequest && !IsPlayingBossAnimation) {
								bossIconAnimation = new CoroutineProcessor(BossIconUpdate());
						}

				}

				private IEnumerable<IAction> MobIconUpdate() {
						// At the end of the battle, every remaining single and ten icon fades in
						// parallel, and the flag is cleared once all of them have finished.
						if (!GameManager.Instance.IsRunning) {
								// 戦闘終了時に余っていたら消す
								List<IAction> actions = new List<IAction>();
								foreach (var icon in enemyIcons) {
										if (icon.IsActive) { actions.Add(icon.PlayKillAnimation()); }
								}
								foreach (var icon in enemiesIcons) {
										if (icon.IsActive) { actions.Add(icon.PlayKillAnimation()); }
								}

								yield return new Until(() => actions.Count(a => !a.IsFinished) == 0);

								mobUpdateRequest = false;
						}
						else {

								// Needs at least one active single icon, because Enumerable.Last
								// throws when none matches.
								var icon = enemyIcons.Last(e => e.IsActive);
								yield return icon.PlayKillAnimation();
								var iconCount = enemyIcons.Count(e => e.IsActive);
								// Each active ten icon adds ten, so the total reflects what the
								// rows represent after this kill.
								iconCount += enemiesIcons.Count(e => e.IsActive) * 10;

								// 切り替え処理
								if (iconCount % 10 == 0) {
										if (0 < enemiesIcons.Count(e => e.IsActive)) {
												var esIcon = enemiesIcons.Last(e => e.IsActive);
												yield return esIcon.PlayKillAnimation();
										}

										// When the count reaches zero nothing is refilled, so both
										// mob rows end empty.
										if (0 < iconCount) {
												enemyIcons.ForEach(e => e.Setup(true, true));
										}
								}

								var aliveEnemies = GameManager.Instance.Enemies.Where(e => !e.IsDead);
								var newMovCount = aliveEnemies.Count(e => !e.Property.boss);
								// A mismatch with the live count, such as another death during
								// this animation, keeps the flag set so that Update runs another
								// pass.
								mobUpdateRequest = (iconCount != newMovCount);

								UpdateIconsPosition();
						}
				}

				private IEnumerable<IAction> BossIconUpdate() {
						if (!GameManager.Instance.IsRunning) {
								// 戦闘終了時に余っていたら消す
								List<IAction> actions = new List<IAction>();
								foreach (var icon in bossIcons) {
										if (icon.IsActive) { actions.Add(icon.PlayKillAnimation()); }
								}

								yield return new Until(() => actions.Count(a => !a.IsFinished) == 0);

								bossUpdateRequest = false;
						}
						else {
								// The boss row follows the same rule as the mob row and loses one
								// icon per pass.
								var icon = bossIcons.Last(e => e.IsActive);
								yield return icon.PlayKillAnimation();
								var iconCount = bossIcons.Count(e => e.IsActive);

								var aliveEnemies = GameManager.Instance.Enemies.Where(e => !e.IsDead);
								var newBossCount = aliveEnemies.Count(e => e.Property.boss);
								bossUpdateRequest = (iconCount != newBossCount);

								UpdateIconsPosition();
						}
				}

				private void UpdateIconsPosition() {
						const float Margin = 5f;

						// 配置情報0:雑魚,
						var rootTransform = (RectTransform)EnemyIconsRoot.transform;
						var enNum = GameManager.Instance.Enemies.Count(e => !e.IsDead && !e.Property.boss);
						// If any non-boss enemy is alive, the next row's anchor is the single
						// row's x minus its width and a 5-unit margin. Otherwise the anchor falls
						// back to the single row's own x.
						float x0 = enNum > 0 ? rootTransform.anchoredPosition.x - Margin - rootTransform.sizeDelta.x : rootTransform.anchoredPosition.x;
						
						// 1:中ボス,
						var x1_w = rootTransform.sizeDelta.x;

						// 中ボス
						var esRootTransform = (RectTransform)enemiesIconsRoot.transform;
						var esPos = esRootTransform.anchoredPosition;
						var esNum = enemiesIcons.Count(e => e.IsActive);
						x1_w = IconsSize(esNum);
						// The ten row is offset by its full width minus the width of its active
						// icons. With one active icon, it sits at x0 plus its width minus 60.
						esPos.x = x0 + esRootTransform.sizeDelta.x - x1_w;
						esRootTransform.anchoredPosition = esPos;

						// 2:ボス
						// 0 と同じ
						float x2 = enNum > 0 ? esRootTransform.anchoredPosition.x - Margin - esRootTransform.sizeDelta.x : rootTransform.anchoredPosition.x;
						var bRootTransform = (RectTransform)bossIconsRoot.transform;
						var bPos = bRootTransform.anchoredPosition;
						var bNum = bossIcons.Count(e => e.IsActive);
						x1_w = IconsSize(bNum);
						bPos.x = x2 + bRootTransform.sizeDelta.x - x1_w;
						bRootTransform.anchoredPosition = bPos;
				}

				/// <summary>
				/// Returns 60 for one icon, 112 for two and 0 for any other count, so rows with
				/// zero or three or more icons are offset by their full width.
				/// </summary>
				private float IconsSize(int count) {
						var w = 0f;
						if (count == 1)
						{
								w = 60f;
						}
						if(count == 2)
						{
								w = 112f;
						}
						return w;
				}

				private bool IsPlayingMobAnimation {
						get {
								return mobIconAnimation != null && !mobIconAnimation.IsFinished;
						}
				}

				private bool IsPlayingBossAnimation {
						get {
								return bossIconAnimation != null && !bossIconAnimation.IsFinished;
						}
				}
		}
}
