using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;

namespace Forest
{
    /// <summary>
    /// 戦闘画面の見た目. 盤面 (スライドパネル), 敵と罠のモデル, 攻撃エフェクト, カメラ, HUD, 出現予告を受け持つ.
    /// 盤面の座標はセル単位で, ワールド座標では x = X × <see cref="CellSize"/>, z = −Y × <see cref="CellSize"/>.
    /// </summary>
    [RequireComponent(typeof(GameObjectCache))]
    public class GameView : MonoBehaviour
    {
        /// <summary>
        /// 1 セルの大きさ.
        /// </summary>
        public const float CellSize = 12.8f;

        /// <summary>
        /// 罠の種類ごとに同時に置けるモデルの数 (罠を持つメンバー 1 人あたり).
        /// </summary>
        private const int TrapModelsPerOwner = 2;

        private static GameView s_instance;

        private GameObject board;
        private WarningController warnings;
        private Dictionary<string, List<UnitModel>> trapModels = new Dictionary<string, List<UnitModel>>();
        private int extraAttackCount;
        private Interpolation<float> spotlight;
        private float lightIntensity;

        public static GameView Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new GameObject("GameView", typeof(GameView)).GetComponent<GameView>();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// 盤面の位置をワールド座標にする.
        /// </summary>
        /// <param name="location">盤面の位置.</param>
        /// <param name="y">高さ.</param>
        public static Vector3 LocationToWorldPosition(Location location, float y = 0f)
        {
            return new Vector3(location.X * CellSize, y, -location.Y * CellSize);
        }

        /// <summary>
        /// ワールド座標に一番近い盤面の位置を返す.
        /// </summary>
        public static Location WorldPositionToLocation(Vector3 position)
        {
            return new Location(Mathf.RoundToInt(position.x / CellSize), Mathf.RoundToInt(-position.z / CellSize));
        }

        public GameScene OwnerScene { get; private set; }

        public AttackEffectManager AttackEffectManager { get; private set; }

        public GameObjectCache GameObjectCache
        {
            get { return GetComponent<GameObjectCache>(); }
        }

        public GameCameraController CameraController { get; private set; }

        public SlidePanel SlidePanel { get; private set; }

        public GameHUD GameHUD { get; private set; }

        /// <summary>
        /// ユニットのアニメーションを受け持つノード (Animator と UnitAnimation) のプレハブ.
        /// </summary>
        public GameObject AnimObjPrefab { get; private set; }

        public GameObject TrapBuildGaugePrefab { get; private set; }

        /// <summary>
        /// 姫の奥義の演出中かどうか.
        /// </summary>
        public bool ExtraAttackIsRunning
        {
            get { return this.extraAttackCount > 0; }
        }

        /// <summary>
        /// クエストの開始時に画面を準備する (アセットバンドル gameview, ui/game, effects/* はロード済みのこと).
        /// </summary>
        public IAction Initialize(GameScene ownerScene)
        {
            this.OwnerScene = ownerScene;
            this.extraAttackCount = 0;
            this.trapModels.Clear();
            return new CoroutineProcessor(InitializeProcess(ownerScene));
        }

        private IEnumerable<IAction> InitializeProcess(GameScene ownerScene)
        {
            var loading = ownerScene.LoadAssets<GameObject>("gameview", new[] { "AnimObj", "TrapBuildGauge", "SlidePanel", "Warning", "BossWarning" });
            yield return loading;
            this.AnimObjPrefab = loading.Result[0];
            this.TrapBuildGaugePrefab = loading.Result[1];

            this.board = ownerScene.CreateGameObject(null, "board");
            this.SlidePanel = ownerScene.InstantiateGameObject(loading.Result[2], this.board, "SlidePanel").GetComponent<SlidePanel>();

            this.warnings = ownerScene.CreateGameObject(this.board, "warnings", typeof(WarningController)).GetComponent<WarningController>();
            this.warnings.Initialize(ownerScene, loading.Result[3], loading.Result[4]);

            this.AttackEffectManager = ownerScene.CreateGameObject(null, "AttackEffectManager", typeof(AttackEffectManager)).GetComponent<AttackEffectManager>();

            var hudLoading = ownerScene.LoadAsset<GameObject>("ui/game", "GameHUD");
            yield return hudLoading;
            this.GameHUD = ownerScene.InstantiateGameObject(hudLoading.Result, GlobalView.Instance.UIRoot, "GameHUD").GetComponent<GameHUD>();

            yield return new And(
                this.AttackEffectManager.Initialize(ownerScene),
                EffectManager.Instance.Initialize(ownerScene),
                DamageEffectManager.Instance.SetUp(ownerScene),
                this.GameHUD.Setup(ownerScene)
                );

            // 戦闘とその結果で鳴らす効果音 (SE シートの全て)
            foreach (var se in PropertyManager.Instance.SEPropertySheet.Records)
            {
                yield return se.LoadAssetWithAppend(ownerScene);
            }

            var party = GameManager.Instance.Party;
            yield return this.SlidePanel.Setup(party);

            // 罠のモデルを用意しておく
            var setups = new List<IAction>();
            foreach (var owners in party.Members.Where(m => m.Generation.Trap != null).GroupBy(m => m.Generation.Trap))
            {
                var models = new List<UnitModel>();
                for (int i = 0; i < owners.Count() * TrapModelsPerOwner; ++i)
                {
                    var model = ownerScene.CreateGameObject(this.board, "trap", typeof(UnitModel)).GetComponent<UnitModel>();
                    setups.Add(model.Setup(ownerScene, owners.Key.Unit));
                    models.Add(model);
                }
                this.trapModels[owners.Key.symbol] = models;
            }
            yield return new And(setups);
            foreach (var model in this.trapModels.Values.SelectMany(models => models))
            {
                model.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// ウェーブの画面を準備する: 敵のモデル, 駒, カメラ, HUD, 出現予告.
        /// </summary>
        public IAction SetupWave(WaveScene waveScene)
        {
            return new CoroutineProcessor(SetupWaveProcess(waveScene));
        }

        private IEnumerable<IAction> SetupWaveProcess(WaveScene waveScene)
        {
            var setups = new List<IAction> { this.SlidePanel.Setup(GameManager.Instance.Party) };
            foreach (var enemy in GameManager.Instance.Enemies)
            {
                var model = waveScene.CreateGameObject(this.board, "enemy", typeof(UnitModel)).GetComponent<UnitModel>();
                setups.Add(model.Setup(waveScene, enemy));
            }
            yield return new And(setups);
            this.CameraController = new GameCameraController();
            this.warnings.SetupWave();
            yield return this.GameHUD.WaveSetup(waveScene.GameScene.CurrentChapter, waveScene.GameScene.CurrentWaveNumber);
        }

        /// <summary>
        /// 罠のモデルの空きがないかどうか.
        /// </summary>
        public bool TrapCacheIsEmpty(string trapSymbol)
        {
            List<UnitModel> models;
            return !this.trapModels.TryGetValue(trapSymbol, out models) || !models.Any(IsFreeTrapModel);
        }

        /// <summary>
        /// 建造を始めた罠にモデルを割り当てる.
        /// </summary>
        public void BuildTrap(Trap trap)
        {
            var model = this.trapModels[trap.TrapProperty.symbol].First(IsFreeTrapModel);
            model.gameObject.SetActive(true);
            model.Setup(this.OwnerScene, trap);
        }

        private static bool IsFreeTrapModel(UnitModel model)
        {
            return model.TargetUnit == null || !model.TargetUnit.IsActive;
        }

        public void BeginExtraAttack()
        {
            ++this.extraAttackCount;
        }

        public void EndExtraAttack()
        {
            this.extraAttackCount = System.Math.Max(0, this.extraAttackCount - 1);
        }

        /// <summary>
        /// 指定位置にスポットを当てる (周りのライトを落とす).
        /// </summary>
        public void SpotIn(Vector3 position, float time)
        {
            var light = GlobalView.Instance.MainLight;
            if (this.spotlight == null || this.spotlight.IsFinished)
            {
                this.lightIntensity = light.intensity;
            }
            Spot(light, this.lightIntensity * 0.3f, time);
        }

        /// <summary>
        /// スポットをやめる (ライトを戻す).
        /// </summary>
        public void SpotOut(float time)
        {
            if (this.spotlight != null)
            {
                Spot(GlobalView.Instance.MainLight, this.lightIntensity, time);
            }
        }

        private void Spot(Light light, float intensity, float time)
        {
            if (this.spotlight != null)
            {
                this.spotlight.Cancel();
            }
            this.spotlight = new Interpolation<float>(light.intensity, intensity, time, InterpolationAlgorithms.FloatLerp, v => light.intensity = v);
        }
    }
}
