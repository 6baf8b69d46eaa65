using UnityEngine;

namespace Priratix
{
    /// <summary>
    /// 再生中のパーティクルエフェクト. パーティクルが止まると GameObject は破棄される.
    /// </summary>
    public class Effect {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="obj">エフェクトの GameObject (null なら何も再生していない).</param>
        public Effect(GameObject obj) {
            GameObject = obj;
            ParticleSystem = obj != null ? obj.GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[0];
        }

        /// <summary>エフェクトの GameObject. 破棄されると null と等しくなる.</summary>
        public GameObject GameObject { get; private set; }

        /// <summary>エフェクトのパーティクル.</summary>
        public ParticleSystem[] ParticleSystem { get; private set; }

        /// <summary>
        /// 再生を止め, GameObject を破棄する.
        /// </summary>
        public void Stop() {
            foreach (var particle in ParticleSystem) {
                if (particle != null) {
                    particle.Stop();
                }
            }
            if (GameObject != null) {
                Object.Destroy(GameObject);
            }
        }
    }
}
