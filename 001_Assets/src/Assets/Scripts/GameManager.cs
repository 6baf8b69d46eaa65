namespace Forest
{
    using System.Collections.Generic;
    using System.Linq;
    using Priratix;

    /// <summary>
    /// 戦闘の進行を管理する.
    /// ウェーブ中は毎フレーム全ユニットを更新し, 敵の全滅で勝利, 姫の死亡で敗北, リタイアでギブアップとなる.
    /// </summary>
    public class GameManager
    {
        /// <summary>
        /// 戦闘中の <see cref="Result"/> の値 (<see cref="EndKind.None"/>) の別名.
        /// </summary>
        public static class GameResult
        {
            public const EndKind Playing = EndKind.None;
        }

        public const int MaxBombCount = 3;

        private static GameManager s_instance;

        private List<Enemy> enemies = new List<Enemy>();
        private List<Trap> traps = new List<Trap>();
        private int captureIndex = -1;
        private int situationTiming;
        private bool giveUp;

        public static GameManager Instance
        {
            get { return s_instance ?? (s_instance = new GameManager()); }
        }

        [DebugEntity(Caption = "パーティ", Order = 100)]
        public Party Party { get; private set; }

        [DebugEntity(Caption = "難易度", Order = 110)]
        public Difficulty Difficulty { get; private set; }

        [DebugEntity(Caption = "クエスト", Order = 120)]
        public QuestProperty LevelInfo { get; private set; }

        [DebugEntity(Caption = "自陣", Order = 130)]
        public GameBoard GameBoard { get; private set; }

        /// <summary>
        /// 今のウェーブの敵 (出現前のものも含む).
        /// </summary>
        public IEnumerable<Enemy> Enemies
        {
            get { return this.enemies; }
        }

        public IEnumerable<Enemy> ActiveEnemies
        {
            get { return this.enemies.Where(enemy => enemy.IsActive); }
        }

        public IEnumerable<Trap> Traps
        {
            get { return this.traps; }
        }

        /// <summary>
        /// 盤上で動いているユニット (パーティメンバー, 罠, 出現した敵).
        /// </summary>
        public IEnumerable<Unit> ActiveUnits
        {
            get
            {
                return this.Party.ActiveMembers.Cast<Unit>()
                    .Concat(this.traps.Where(trap => trap.IsActive).Cast<Unit>())
                    .Concat(this.ActiveEnemies.Cast<Unit>());
            }
        }

        [DebugEntity(Caption = "ボム", Order = 200, Separate = true)]
        public int BombCount { get; set; }

        [DebugEntity(Caption = "入力可能", Order = 210)]
        public bool InputEnable { get; set; }

        [DebugEntity(Caption = "進行中", Order = 220)]
        public bool IsRunning { get; private set; }

        public bool IsPaused { get; set; }

        /// <summary>
        /// ウェーブが決着したかどうか.
        /// </summary>
        public bool IsFinished
        {
            get { return this.Result != EndKind.None; }
        }

        /// <summary>
        /// 操作が反転する (混乱攻撃) クエストかどうか.
        /// </summary>
        public bool IsConfusion
        {
            get { return this.LevelInfo != null && this.LevelInfo.confusion; }
        }

        [DebugEntity(Caption = "決着", Order = 230)]
        public EndKind Result { get; private set; }

        /// <summary>
        /// 仲間になる敵 (レベルの capture 番目の敵) を倒したとき, 仲間になるユニットのシンボル.
        /// </summary>
        public string CapturedEnemySymbol { get; private set; }

        /// <summary>
        /// 最後に倒した敵.
        /// </summary>
        public Enemy LastEnemy { get; private set; }

        public int SituationLastUpdatedTiming
        {
            get { return this.situationTiming; }
        }

        /// <summary>
        /// 戦況が変わったことを知らせ, 待機中のユニットに攻撃対象を探し直させる.
        /// </summary>
        public void ResetSituation()
        {
            ++this.situationTiming;
        }

        /// <summary>
        /// クエストの開始時に呼ぶ.
        /// </summary>
        /// <param name="capture">仲間になる敵の, レベル全体での出現順 (-1 ならなし).</param>
        public void Initialize(Difficulty difficulty, QuestProperty levelInfo, Party party, int capture)
        {
            this.Difficulty = difficulty;
            this.LevelInfo = levelInfo;
            this.Party = party;
            this.captureIndex = capture;
            this.GameBoard = new GameBoard();
            this.GameBoard.Refresh();
            this.BombCount = MaxBombCount;
            this.enemies.Clear();
            this.traps.Clear();
            this.CapturedEnemySymbol = null;
            this.LastEnemy = null;
            this.Result = EndKind.None;
            this.IsRunning = false;
            this.IsPaused = false;
            this.InputEnable = false;
            foreach (var member in party.Members)
            {
                Watch(member);
            }
        }

        /// <summary>
        /// ウェーブの敵を配置する.
        /// </summary>
        public void SetupWave(IEnumerable<Enemy> enemies)
        {
            this.enemies = enemies.ToList();
            this.Result = EndKind.None;
            this.LastEnemy = null;
            foreach (var enemy in this.enemies)
            {
                Watch(enemy);
            }
        }

        /// <summary>
        /// ウェーブを開始する. 決着するまで毎フレーム全ユニットを更新する.
        /// </summary>
        /// <returns>決着すると終わり, その結果を返すアクション.</returns>
        public IAction<Forest.GameResult> Start()
        {
            this.giveUp = false;
            this.Result = EndKind.None;
            this.IsRunning = true;
            ResetSituation();
            foreach (var unit in this.Party.Members.Cast<Unit>().Concat(this.traps).Concat(this.enemies))
            {
                unit.OnBeginWave();
            }
            return new ResultAction<Forest.GameResult>(new RepeatTask(Update), () => ToGameResult(this.Result));
        }

        /// <summary>
        /// リタイアする.
        /// </summary>
        public void GiveUp()
        {
            this.giveUp = true;
        }

        /// <summary>
        /// 姫の奥義 (ボム) を使う.
        /// </summary>
        /// <returns>発動したら真.</returns>
        public bool ExtraAttack()
        {
            if (!this.IsRunning || this.BombCount <= 0)
            {
                return false;
            }
            var princess = this.Party.ActiveMembers.OfType<Princess>().FirstOrDefault();
            if (princess == null || !princess.ExtraAttack())
            {
                return false;
            }
            --this.BombCount;
            return true;
        }

        /// <summary>
        /// 建造を始めた罠を登録する.
        /// </summary>
        public void OnBuildTrap(Trap trap)
        {
            this.traps.Add(trap);
            Watch(trap);
            ResetSituation();
        }

        /// <summary>
        /// 指定した位置に居るユニット. 大きいユニットは周囲 1 セルも占める.
        /// </summary>
        public IEnumerable<Unit> GetUnitsByLocation(Location loc)
        {
            return this.ActiveUnits.Where(unit => Occupies(unit, loc));
        }

        private static bool Occupies(Unit unit, Location loc)
        {
            if (unit.Property != null && unit.Property.size != UnitSize.Small)
            {
                return System.Math.Abs(unit.Location.X - loc.X) <= 1 && System.Math.Abs(unit.Location.Y - loc.Y) <= 1;
            }
            return unit.Location == loc;
        }

        private bool Update()
        {
            if (!this.IsPaused)
            {
                var units = this.Party.ActiveMembers.Cast<Unit>()
                    .Concat(this.traps.Where(trap => trap.IsActive))
                    .Concat(this.enemies.Where(enemy => !enemy.IsDead))
                    .ToList();
                foreach (var unit in units)
                {
                    unit.Update();
                }
                this.traps.RemoveAll(trap => trap.IsDead);
            }

            this.Result = Judge();
            if (this.Result == EndKind.None)
            {
                return false;
            }

            this.IsRunning = false;
            foreach (var unit in this.Party.Members.Cast<Unit>().Concat(this.traps).Concat(this.enemies))
            {
                unit.OnEndWave();
            }
            return true;
        }

        private EndKind Judge()
        {
            if (this.giveUp)
            {
                return EndKind.GiveUp;
            }
            if (this.Party.Members.Any(member => member is Princess && member.IsDead))
            {
                return EndKind.Lose;
            }
            if (this.enemies.All(enemy => enemy.IsDead))
            {
                return EndKind.Win;
            }
            return EndKind.None;
        }

        private void Watch(Unit unit)
        {
            unit.LocationChanged += (u, prevLoc) => ResetSituation();
            unit.Damaged += OnDamaged;
        }

        private void OnDamaged(Unit unit, Unit attacker, AttackProperty attackProp, int damage, int prevHp, bool isCounter)
        {
            if (!unit.IsDead || prevHp <= 0)
            {
                return;
            }
            ResetSituation();
            var enemy = unit as Enemy;
            if (enemy == null)
            {
                return;
            }
            this.LastEnemy = enemy;
            if (enemy.Index == this.captureIndex && enemy.Property.CaptureAs != null)
            {
                this.CapturedEnemySymbol = enemy.Property.CaptureAs.symbol;
            }
        }

        private static Forest.GameResult ToGameResult(EndKind kind)
        {
            switch (kind)
            {
                case EndKind.Win:
                    return Forest.GameResult.Win;
                case EndKind.Lose:
                    return Forest.GameResult.Lose;
                default:
                    return Forest.GameResult.GiveUp;
            }
        }
    }
}
