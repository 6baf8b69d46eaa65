/*
 * Two counter icons with the same kill behaviour. Each records whether it still stands for a live
 * enemy. On a kill, a coroutine fades the image's alpha from 1 to 0 over 0.3 on a decelerating
 * curve and then clears IsActive. EnemyCounterIcon also starts a particle burst and waits until
 * the listed particle systems stop. IsActive changes only at the end of the animation, so a caller
 * that waits on the returned action and then counts active icons sees the updated total.
 */
namespace Forest {
		using Priratix;
		using UnityEngine;
		using System.Collections.Generic;
		using Object = UnityEngine.Object;
		using System;
		using System.Collections;
		using UnityEngine.UI;

		public class EnemiesCounterIcon : MonoBehaviour, IAction, EnemyCounterIconInterface {
				private IAction animationProcess;

				[SerializeField]
				private Image icon;

				/// <summary>
				/// Active icons start fully opaque and inactive ones fully transparent, while
				/// reserved decides whether the image renders at all.
				/// </summary>
				public void Setup(bool active, bool reserved) {
						IsActive = active;
						animationProcess = null;
						SetAlpha(active ? 1f : 0f);
						image.enabled = reserved;
				}

				public Image image {
						get { return icon; }
				}

				public bool IsFinished {
						get {
								// Reports true before any kill animation has started, because a
								// null process counts as finished.
								return animationProcess == null || animationProcess.IsFinished;
						}
				}

				public bool IsActive { get; private set; }

				public IAction PlayKillAnimation() {
						animationProcess = new CoroutineProcessor(animat());
						return animationProcess;
				}

				private IEnumerable<IAction> animat() {
						yield return new Interpolation<float>(1f, 0f, 0.3f, InterpolationAlgorithms.FloatDecel, (t) => {
										SetAlpha(t);
								});
						IsActive = false;
				}

				private void SetAlpha(float alpha) {
						var color = icon.color;
						color.a = alpha;
						icon.color = color;
				}
		}

		public class EnemyCounterIcon : MonoBehaviour, IAction, EnemyCounterIconInterface {
				private IAction animationProcess;
				[SerializeField]
				private Image icon;
				[SerializeField]
				private ParticleSystem particleRoot;
				[SerializeField]
				private List<ParticleSystem> particles;

				public void Setup(bool active, bool reserved) {
						IsActive = active;
						animationProcess = null;
						SetAlpha(active ? 1f : 0f);
						image.enabled = reserved;
				}

				public Image image {
						get { return icon; }
				}

				public bool IsFinished {
						get {
								// Unlike EnemiesCounterIcon, this reports false until a kill
								// animation has been started and has run to completion.
								return animationProcess != null && animationProcess.IsFinished;
						}
				}

				public bool IsActive { get; private set; }

				public IAction PlayKillAnimation() {
						animationProcess = new CoroutineProcessor(animat());
						return animationProcess;
				}

				private IEnumerable<IAction> animat() {
						particleRoot.Play();

						yield return new Interpolation<float>(1f, 0f, 0.3f, InterpolationAlgorithms.FloatDecel, (t) => {
										SetAlpha(t);
								});

						// The animation ends only when the particles started above have stopped,
						// not when the fade alone is done.
						yield return new Until(() => !IsParticlePlaying);
						IsActive = false;
				}

				private void SetAlpha(float alpha) {
						var color = icon.color;
						color.a = alpha;
						icon.color = color;
				}

				private bool IsParticlePlaying {
						get {
								// A missing or empty list counts as not playing, so the wait ends
								// at once; null entries are skipped.
								if (particles == null || particles.IsEmpty()) { return false; }
								foreach (var particle in particles) {
										if (particle != null && particle.isPlaying) { return true; }
								}
								return false;
						}
				}
		}
}
