using System.Linq;
using UnityEngine;

namespace Priratix
{
    /// <summary>
    /// 別のプレハブを自分の子として実体化する. 実体は <see cref="Body"/>.
    /// </summary>
    public class PrefabReference : MonoBehaviour {
        /// <summary>実体化するプレハブ.</summary>
        [SerializeField]
        private GameObject prefab;

        private GameObject body;

        /// <summary>
        /// プレハブの実体.
        /// </summary>
        public GameObject Body {
            get {
                if (body == null) {
                    body = Instantiate(prefab, transform, false);
                    body.name = prefab.name;
                }
                return body;
            }
        }

        /// <summary>
        /// 実体の特殊化コンポーネント (<see cref="PrefabSpecializationAttribute"/> の付いた型のもの) を返す.
        /// </summary>
        public Component GetSpecializationComponent() {
            return Body.GetComponents<Component>().FirstOrDefault(c => c.GetType().IsDefined(typeof(PrefabSpecializationAttribute), true));
        }

        void Awake() {
            Body.SetActive(true);
        }
    }
}
