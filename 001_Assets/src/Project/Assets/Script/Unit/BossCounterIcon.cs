using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Priratix;
using UnityEngine.UI;

namespace Forest
{
	/// <summary>
	/// ボスのカウンター。実際に倒してもらわないと回避できない、とアイコンで伝えるためのもの。
	/// 
	/// </summary>
	public class BossCounterIcon : MonoBehaviour, IAction, EnemyCounterIconInterface
	{
		/// <summary>
		/// 殺されたエフェクトを終わるためのプロセス
		/// </summary>
		private IAction animationProcess = null;

		[SerializeField]
		private Image icon = null;

		/// <summary>
		/// パーティクルのルート(rootがゲームオブジェクトでない場合もあるし)
		/// </summary>
		[SerializeField]
		private ParticleSystem particleRoot;
		/// <summary>
		/// 殺されたときのパーティクルリスト
		/// </summary>
		[SerializeField]
		private List<ParticleSystem> particles;

		/// <summary>
		/// ボスの状態セットアップ
		/// </summary>
		/// <param name="active">Boss was Active.</param>
		public void Setup (bool active, bool reserved)
		{
			// Clearing the process makes IsFinished false until PlayKillAnimation is called again.
			animationProcess = null;
			IsActive = active;
			// An inactive icon starts fully transparent, so it does not show before any kill
			// animation.
			SetAlpha (active ? 1f : 0f);
			// Visibility follows reserved, separately from active; an active but unreserved icon
			// stays hidden.
			this.image.enabled = reserved;
		}

		/// <summary>
		/// UIのImageへの参照でいいのか？
		/// </summary>
		/// <value>The image.</value>
		public Image image { get { return icon; } }

		/// <summary>
		/// このアクションは終了したか？
		/// </summary>
		/// <value><c>true</c> if this instance is finished; otherwise, <c>false</c>.</value>
		public bool IsFinished { get { return animationProcess != null && animationProcess.IsFinished; } }

		/// <summary>
		/// アイコンが生きているか
		/// </summary>
		/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
		public bool IsActive { get; private set; }

		/// <summary>
		/// 殺されときのアニメーション
		/// </summary>
		public IAction PlayKillAnimation ()
		{
			// Each call replaces the previous process, and IsFinished reports only the latest one.
			animationProcess = new CoroutineProcessor (animat(), null, true);
			return animationProcess;
		}

		/// <summary>
		/// アニメーションコルーチン
		/// </summary>
		IEnumerable<IAction> animat()
		{
			// The particles start before the fade, so they play while the alpha falls from 1 to 0
			// over 0.3 seconds.
			particleRoot.Play ();

			yield return new Interpolation<float> (
				from: 1f,
				to:0f,
				duration:0.3f,
				interpolater: InterpolationAlgorithms.FloatDecel,
				callback:t => this.SetAlpha (t)
			);

			// IsActive stays true until every listed particle system has stopped.
			yield return new Until (()=> !IsParticlePlaying);

			IsActive = false;
		}

		/// <summary>
		/// Alphaをセット
		/// </summary>
		/// <param name="alpha">Alpha.</param>
		void SetAlpha(float alpha){
			var c = icon.color;
			c.a = alpha;
			icon.color = c;
		}

		/// <summary>
		/// パーティクルがあればプレイ中
		/// </summary>
		/// <value><c>true</c> if this instance is particle playing; otherwise, <c>false</c>.</value>
		bool IsParticlePlaying {
			get{
				// A null or empty list counts as stopped, so the wait ends at once.
				if (particles == null || particles.IsEmpty ()) {
					return false;
				}

				foreach (var particle in particles) {
					// Null entries are skipped rather than counted as playing.
					if (particle != null && particle.isPlaying) {
						return true;
					}
				}
				return false;
			}
		}
	}
}
