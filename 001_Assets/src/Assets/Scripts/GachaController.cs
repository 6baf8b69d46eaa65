/*
 * Plays the gacha reveal animation for one unit at a time, using preview models that are loaded
 * beforehand into modelList, keyed by property symbol. LoadUnitModels wraps LoadUnitsProcess in a
 * CoroutineProcessor, which destroys earlier models and then loads and instantiates each unit's
 * preview, hidden under unitRoot on the UI layer. Setup must come after loading: it hides the
 * previous model, shows the requested one, recolors sprites, backgrounds and particles by rarity,
 * and starts the animator. Update then tracks completion, skips on a click before the end, shows
 * the guide once the "get" sound has finished, and finishes on a click after the animation; Result
 * reports whether SkipAnimation ran.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Priratix;

namespace Forest
{
    /// <summary>
    /// ガチャのアニメーションを制御する
    /// </summary>
    public class GachaController : MonoBehaviour, IAction, IAction<bool>
    {
        GameObject unitModel;
        bool isFinished;
        bool animationFinished;
        bool isAnimationSkiped;
        bool skipJingle;
        Animator animator;

        [SerializeField]
        AnimationClip animationClip;

        [SerializeField]
        GameObject unitRoot;

        [SerializeField]
        GameObject newGetUnitRoot;

        [SerializeField]
        GameObject addUnitRoot;

        [SerializeField]
        string animationName;

        [SerializeField]
        GameObject particleEffectRoot;

        [SerializeField]
        List<ParticleSystem> particleEffects;

        [SerializeField]
        GameObject soridRoot;

        [SerializeField]
        GameObject guide;

        [SerializeField]
        List<SpriteSwitcher> getSprites;

        [SerializeField]
        List<Image> codeBgObjects;

        [SerializeField]
        List<Color> soridMultiplyColors;

        [SerializeField]
        Color codeBgDefaultColor;

        [SerializeField]
        Color codeBgSilverColor;

        [SerializeField]
        Color codeBgGoldColor;

        /// <summary>
        /// Handle of the "get" sound for the current unit; Update shows the guide when it finishes,
        /// and SkipAnimation plays the sound only while this is null.
        /// </summary>
        IAudioSourceHandle handle = null;

        /// <summary>
        /// Preview instances keyed by unit property symbol, filled by LoadUnitsProcess and looked
        /// up in Setup.
        /// </summary>
        Dictionary<string, GameObject> modelList = new Dictionary<string, GameObject>();

        public bool IsFinished
        {
            get { return isFinished; }
        }

        public bool Result
        {
            get { return isAnimationSkiped; }
        }

        /// <summary>
        /// ユニットモデルを取るCoroutine
        /// </summary>
        public IAction LoadUnitModels( IEnumerable<UnitInfo> unitInfos )
        {
            return new CoroutineProcessor(LoadUnitsProcess(unitInfos));
        }

        /// <summary>
        /// Does nothing while jingles are skipped; only the handle for "get" is kept, because that
        /// is the sound that gates the guide.
        /// </summary>
        public void PlaySE ( string seSymbol )
        {
            if (skipJingle)
            {
                return;
            }
            var h = SoundManager.Instance.PlaySE(seSymbol);
            if ("get" == seSymbol)
            {
                handle = h;
            }
        }


        /// <summary>
        /// ロードされたユニットモデルを全て破棄する
        /// </summary>
        public void RemoveUnitModels()
        {
            //モデルが別データを参照している
            RemoveUnit();
            // Destroys every loaded instance, so a later Setup needs a new LoadUnitModels for its
            // unit.
            foreach (var model in modelList)
            {
                Destroy(model.Value);
            }
            modelList.Clear();
        }

        /// <summary>
        /// 開始前のセットアップ
        /// </summary>
        public void Setup(UnitInfo info, bool skip, bool jingleSkip)
        {
            // 連続した場合の重複回避
            RemoveUnit();

            gameObject.SetActive(true);
            isFinished = false;
            // Passing skip as true makes Play jump straight to the end of the animation.
            animationFinished = skip;
            animator.enabled = false;
            skipJingle = jingleSkip;

            // +のパネルを表示
            bool isNew = (info.Awakeness == 0);
            // An Awakeness of 0 shows the new-unit panel; any other value shows the added panel
            // instead.
            newGetUnitRoot.gameObject.SetActive(isNew);
            addUnitRoot.gameObject.SetActive(!isNew);

            // The dictionary indexer throws if the unit's model was not loaded by LoadUnitModels
            // first.
            unitModel = modelList[info.Property.symbol];
            unitModel.SetActive(true);

            // Rarity picks a tier used by the sprites, the background colors and the multiply
            // colors: rarity 1 or 2 gives 0, 3 or 4 gives 1, and 5 or more gives 2.
            var spriteIndex = 0;
            if (3 <= info.Property.rarity)
            {
                spriteIndex = 1;
            }
            if (5 <= info.Property.rarity)
            {
                spriteIndex = 2;
            }

            // ☆文字のスプライト変更
            getSprites.ForEach((s)=>{
                s.Set(spriteIndex);
            });

            var bgColor = codeBgDefaultColor;
            if (3 <= info.Property.rarity)
            {
                bgColor = codeBgSilverColor;
            }
            if (5 <= info.Property.rarity)
            {
                bgColor = codeBgGoldColor;
            }
            foreach (var obj in codeBgObjects)
            {
                // The background images are hidden for the lowest tier and recolored silver or
                // gold for the others.
                obj.enabled = (spriteIndex != 0);
                obj.color = bgColor;
            }

            // 背景色変更
            foreach(Transform child in soridRoot.transform)
            {
                // Every child of soridRoot needs a ColoredModel, and soridMultiplyColors needs at
                // least three entries, one per tier.
                ColoredModel coloredModel = child.GetComponent<ColoredModel>();
                coloredModel.Color = soridMultiplyColors[spriteIndex];
            }
            foreach(ParticleSystem particle in particleEffects)
            {
                particle.startColor = soridMultiplyColors[spriteIndex];
            }

            particleEffectRoot.SetActive(true);
            guide.SetActive(false);
            // Cleared so that the previous unit's finished sound does not show the guide early,
            // and so that SkipAnimation will play "get" again.
            handle = null;


            Play();
        }

        IEnumerable<IAction> LoadUnitsProcess(IEnumerable<UnitInfo> unitInfos)
        {
            // すでにあるモデルを消去する
            RemoveUnitModels();

            var owner = Scene.Current;
            foreach (var info in unitInfos)
            {
                // すでにモデルが取ってある
                if (modelList.ContainsKey(info.Symbol))
                {
                    continue;
                }

                var load = owner.LoadAsset<GameObject>("units",info.Property.previewModel);
                // Yielding the load makes the processor wait for the asset before it is
                // instantiated.
                yield return load;
                var model = owner.InstantiateGameObject(load.Result, unitRoot);
                model.SetActive(false);
                modelList.Add(info.Property.symbol, model);

                // The layer is applied to every transform in the model's hierarchy, not only the
                // root.
                var layer = LayerMask.NameToLayer("UI");
                foreach (var t in model.transform.TraverseHierarchy(true))
                {
                    // RenderQueueの関係上レイヤーを分けるため変更
                    t.gameObject.layer = layer;
                }
            }
        }

        void Play()
        {
            animator.enabled = true;
            // かなりの速度で遷移するため、終了させる
            if (animationFinished)
            {
                // With skip set, the animation is never played from the start; it jumps directly
                // to the end state.
                SkipAnimation();
            }
            else
            {
                animator.Play(animationName);
            }
        }

        void Awake()
        {
            animator = gameObject.GetComponent<Animator>();
        }

        void Update()
        {
            // Idle before Setup enables the animator and after a finishing click.
            if (isFinished || animator.enabled == false)
            {
                return;
            }

            // SEが終わってから案内を表示
            if (handle != null && handle.IsFinished && !guide.activeSelf)
            {
                guide.SetActive(true);
            }

            // アニメーション完了かつ、クリックされたら終了する
            if (animationFinished && Input.GetMouseButtonDown(0))
            {
                isFinished = true;
            }

            // Once layer 0's normalized time passes 1 the animation counts as done, whether it
            // played through or was skipped.
            var state = animator.GetCurrentAnimatorStateInfo(0);
            if (1f < state.normalizedTime)
            {
                animationFinished = true;
            }

            if (!animationFinished && Input.GetMouseButtonDown(0))
            {
                SkipAnimation();
            }
        }


        void RemoveUnit()
        {
            if (unitModel != null)
            {
                unitModel.SetActive(false);
                unitModel = null;
            }
        }

        /// <summary>
        /// アニメーションをスキップする
        /// </summary>
        public void SkipAnimation()
        {
            // Re-enables the animator because SkipAnimation is public and may be called before
            // Play.
            animator.enabled = true;
            animator.Play(animationName, 0, animationClip.length);
            particleEffectRoot.SetActive(false);
            isAnimationSkiped = true;
            // Plays "get" only if no handle exists yet; with jingles skipped no sound will end, so
            // the guide is shown at once instead.
            if (handle == null)
            {
                if (!skipJingle)
                {
                    handle = SoundManager.Instance.PlaySE("get");
                }
                else
                {
                    guide.SetActive(true);
                }
            }
        }
    }
}
