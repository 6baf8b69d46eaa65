using System.Collections.Generic;
using System.Linq;
using Forest.Conditions;
using Priratix;
using UnityEngine;
using Xunit;

namespace Forest.Tests
{
    /// <summary>The battle model's rules: party, board, ranges, targets, damage, conditions, score, the wave's end.</summary>
    public class BattleTests
    {
        /// <summary>What a unit's view is told, on a slide piece as the battle view puts it.</summary>
        class RecordingView : IUnitView
        {
            readonly GameObject unit;

            public RecordingView(Unit target)
            {
                var piece = new GameObject("SlidePiece");
                unit = new GameObject("unit");
                unit.transform.SetParent(piece.transform, false);
                piece.AddComponent<SlidePiece>();
                target.SetView(this);
            }

            public readonly List<int> Damages = new List<int>();
            public readonly List<int> Heals = new List<int>();
            public int Attacks;

            public Transform Transform { get { return unit.transform; } }
            public bool IsAttacking { get { return false; } }
            public ConditionKind? CurrentCondition { get { return null; } }
            public void Attack(AttackProperty attackProp) { ++Attacks; }
            public void BuildTrap() { }
            public void ExtraAttack(AttackProperty attackProp) { }
            public void Damage(Unit attacker, AttackProperty attackProp, int damage, int prevHp) { Damages.Add(damage); }
            public void Heal(Unit healer, AttackProperty attackProp, int point, int prevHp) { Heals.Add(point); }
            public void OnAddCondition(ConditionKind kind) { }
            public void OnRemoveCondition(ConditionMask mask) { }
            public void StopConditionEffects() { }
            public void PlayVictoryAnim() { }
            public void OnExtraAttackFinished() { }
            public void Cleanup() { }
            public Vector3 GetFootPosition() { return Vector3.zero; }
            public Vector3 GetHeadPosition() { return Vector3.zero; }
            public Vector3 GetCenterPosition() { return Vector3.zero; }
            public Vector3 GetFrontPosition(float distance = 12.8f) { return Vector3.zero; }
        }

        static Party party;

        /// <summary>A new user's saved party made and the battle initialised on the level.</summary>
        static IEnumerable<IAction> Battle(Scene scene, string level)
        {
            foreach (var step in TestHost.SignIn(scene)) { yield return step; }
            party = PartyGenerator.CreateCurrentParty();
            GameManager.Instance.Initialize(Difficulty.Normal, PropertyManager.Instance.QuestPropertySheet.Records[level], party, 1);
        }

        static Enemy NewEnemy(int index, string symbol, Location location, Direction direction, float wait = 0f)
        {
            var enemy = new Enemy(index) { Property = PropertyManager.Instance.UnitPropertySheet.Records[symbol], Location = location, Direction = direction };
            enemy.Level = 1;
            enemy.Hp = enemy.Status.MaxHp;
            enemy.WaitTimer = wait;
            new RecordingView(enemy);
            return enemy;
        }

        static Unit Member(string classSymbol) { return party.Members.First(m => m.Property.Class.symbol == classSymbol); }

        [Fact]
        public void TheSavedPartySurroundsTheEmptyCentreAndSlidesIntoIt()
        {
            TestHost.Run(Board);
        }

        IEnumerable<IAction> Board(Scene scene)
        {
            foreach (var step in Battle(scene, "level_1_1")) { yield return step; }
            Assert.IsType<Princess>(party.Members[0]);
            Assert.All(party.Members.Skip(1), m => Assert.IsType<PlayerCharacter>(m));
            var cells = party.Members.Select(m => m.Location).ToList();
            Assert.Equal(8, cells.Distinct().Count());
            Assert.All(cells, c => Assert.True(c != new Location(0, 0) && System.Math.Abs(c.X) <= 1 && System.Math.Abs(c.Y) <= 1));

            var board = GameManager.Instance.GameBoard;
            Assert.Same(party.Members[0], board.GetPlayerCharacter(new Location(-1, -1)));
            Assert.Equal(-1, board.SlidePlayerCharacter(Direction.Left));
            GameManager.Instance.InputEnable = true;
            Assert.Equal(4, board.SlidePlayerCharacter(Direction.Left));
            Assert.Equal(new Location(0, 0), party.Members[4].Location);
            Assert.Equal(Direction.Left, party.Members[4].Direction);
            Assert.Equal(5, board.EmptySlotIndex);

            party.Members[2].Conditions.Add(new Stone(party.Members[2], 1, 3f));
            Assert.Equal(-1, board.SlidePlayerCharacter(Direction.Down));
            Assert.Equal(new Location(1, -1), party.Members[2].Location);
        }

        [Fact]
        public void RangesListTheirCellsOnceAndThePrioritizerPicksByItsMethod()
        {
            TestHost.Run(Ranges);
        }

        IEnumerable<IAction> Ranges(Scene scene)
        {
            foreach (var step in Battle(scene, "level_1_1")) { yield return step; }
            var centre = new Location(0, 0);
            Assert.Equal(new[] { new Location(-1, 0) }, RangeFilter.GetTargetLocations(centre, Direction.Left, u => true, CellRange.Front));
            var frontAndSides = RangeFilter.GetTargetLocations(centre, Direction.Up, u => true, CellRange.X3_FnS).ToList();
            Assert.Equal(9, frontAndSides.Distinct().Count());
            var around = RangeFilter.GetTargetLocations(centre, Direction.Up, u => true, CellRange.X3_Around).ToList();
            Assert.Equal(12, around.Distinct().Count());
            Assert.All(frontAndSides.Concat(around), c => Assert.Equal(2, System.Math.Max(System.Math.Abs(c.X), System.Math.Abs(c.Y))));

            var weak = NewEnemy(0, "slime", new Location(-2, 0), Direction.Right);
            var strong = NewEnemy(1, "orc", new Location(0, -2), Direction.Down);
            var twin = NewEnemy(2, "slime", new Location(0, -2), Direction.Down);
            GameManager.Instance.SetupWave(new[] { weak, strong, twin });
            foreach (var enemy in new[] { weak, strong, twin }) { enemy.Update(); }
            var all = RangeFilter.Filter(party.Members[0], Direction.Up, CellRange.All).ToList();
            Assert.Equal(new[] { new Location(-2, 0), new Location(0, -2) }, all.OrderBy(l => l.X));

            var lanes = new IEnumerable<Location>[] { new[] { weak.Location }, new[] { strong.Location }, new Location[0], new Location[0] };
            Assert.Equal(Direction.Up, AttackPrioritizer.Select(Direction.Up, AttackPrioritizeMethod.Front, lanes));
            Assert.Equal(Direction.Left, AttackPrioritizer.Select(Direction.Up, AttackPrioritizeMethod.MinHp, lanes));
            Assert.Equal(Direction.Up, AttackPrioritizer.Select(Direction.Left, AttackPrioritizeMethod.MaxHp, lanes));
            Assert.Null(AttackPrioritizer.Select(Direction.Up, AttackPrioritizeMethod.Front, new Location[0], new Location[0], new Location[0], new Location[0]));
        }

        [Fact]
        public void DamageTakesTheElementTheTerrainAndTheBuffs()
        {
            TestHost.Run(Damage);
        }

        IEnumerable<IAction> Damage(Scene scene)
        {
            foreach (var step in Battle(scene, "level_3_1")) { yield return step; }
            var attacker = NewEnemy(0, "orc", new Location(-1, 2), Direction.Up);
            var fire = PropertyManager.Instance.AttackPropertySheet.Records["fire"];
            var onPlain = NewEnemy(1, "goblin", new Location(0, 3), Direction.Up);
            var inSwamp = NewEnemy(2, "goblin", new Location(-3, 0), Direction.Right);
            var weakToFire = NewEnemy(3, "spider", new Location(0, 3), Direction.Up);
            var plain = DamageCalculator.CalcDamage(attacker, onPlain, fire, 1f);
            Assert.True(plain > 1);
            Assert.Equal(plain * 70 / 100, DamageCalculator.CalcDamage(attacker, inSwamp, fire, 1f));
            Assert.Equal(150, DamageCalculator.CalcSpecialEffectRate(fire, weakToFire));
            Assert.Equal(100, DamageCalculator.CalcSpecialEffectRate(fire, onPlain));

            attacker.Conditions.Add(new AtkBuff(attacker, 1, 1));
            Assert.Equal(plain * 150 / 100, DamageCalculator.CalcDamage(attacker, onPlain, fire, 1f));
            attacker.Conditions.Add(new AtkDebuff(attacker, 1, 1));
            Assert.False(attacker.Conditions.Contains(ConditionKind.AtkBuff));
            Assert.Equal(plain * 80 / 100, DamageCalculator.CalcDamage(attacker, onPlain, fire, 1f));
            attacker.Conditions.Clear();
            onPlain.Conditions.Add(new MDefBuff(onPlain, 1, 1));
            Assert.True(DamageCalculator.CalcDamage(attacker, onPlain, fire, 1f) < plain);
        }

        [Fact]
        public void AConditionChargesUpToTheResistanceActsAndRunsOut()
        {
            TestHost.Run(Conditions);
        }

        IEnumerable<IAction> Conditions(Scene scene)
        {
            foreach (var step in Battle(scene, "level_1_1")) { yield return step; }
            var guardian = NewEnemy(0, "orc", new Location(5, 0), Direction.Left);
            guardian.Property = PropertyManager.Instance.UnitPropertySheet.Records["guardian"];
            guardian.Conditions.Add(new Stone(guardian, 1, 1f));
            Assert.False(guardian.Conditions.Contains(ConditionKind.Stone));
            guardian.Conditions.Add(new Stone(guardian, 1, 1f));
            Assert.True(guardian.Conditions.Contains(ConditionKind.Stone));
            Assert.True(guardian.Conditions[ConditionKind.Stone].ForbidsSliding);
            for (int i = 0; i < 31; ++i) { guardian.Update(); }
            Assert.False(guardian.Conditions.Contains(ConditionKind.Stone));
            Assert.Null(guardian.Conditions[ConditionKind.Stone]);
        }

        [Fact]
        public void TheWaveIsWonWhenItsLastEnemyDiesAndLostWithThePrincessWhilePoisonBites()
        {
            TestHost.Run(Waves);
        }

        IEnumerable<IAction> Waves(Scene scene)
        {
            foreach (var step in Battle(scene, "level_1_1")) { yield return step; }
            var manager = GameManager.Instance;
            foreach (var member in party.Members) { new RecordingView(member); }
            var first = NewEnemy(0, "slime", new Location(8, 0), Direction.Left, 100f);
            var captured = NewEnemy(1, "goblin", new Location(-8, 0), Direction.Right, 100f);
            manager.SetupWave(new[] { first, captured });
            var playing = manager.Start();
            Assert.True(manager.IsRunning);

            var archer = Member("archer");
            archer.Conditions.Add(new Poison(archer, 1, 1));
            var hp = archer.Hp;
            yield return new Timer(1.05f);
            Assert.Equal(hp - 5, archer.Hp);
            var archerView = new RecordingView(archer);
            archer.Heal(null, null, 5);
            Assert.Equal(new[] { 5 }, archerView.Heals);

            var arrow = PropertyManager.Instance.AttackPropertySheet.Records["arrow"];
            first.Damage(archer, arrow, 9999);
            yield return null;
            Assert.False(playing.IsFinished);
            captured.Damage(archer, arrow, 9999);
            yield return playing;
            Assert.Equal(GameResult.Win, playing.Result);
            Assert.Equal(EndKind.Win, manager.Result);
            Assert.False(manager.IsRunning);
            Assert.Same(captured, manager.LastEnemy);
            Assert.Equal("swordman", manager.CapturedEnemySymbol);
            Assert.Equal(2, archer.DefeatCount);

            var biter = NewEnemy(2, "orc", new Location(8, 1), Direction.Left, 100f);
            manager.SetupWave(new[] { biter });
            playing = manager.Start();
            party.Members[0].Damage(biter, null, 9999);
            yield return playing;
            Assert.Equal(GameResult.Lose, playing.Result);
        }

        [Fact]
        public void TheScoreSheetPaysJemsForNewStarsAndTheTreasureOnANewThirdStar()
        {
            TestHost.Run(Score);
        }

        IEnumerable<IAction> Score(Scene scene)
        {
            foreach (var step in Battle(scene, "level_1_5")) { yield return step; }
            var user = UserDataManager.Instance;
            var quest = PropertyManager.Instance.QuestPropertySheet.Records["level_1_5"];
            var clears = new StageClearInfo(quest.symbol);
            user.StageClearInfos[quest.symbol] = clears;
            user.Units[quest.Treasure.symbol] = new UnitInfo(quest.Treasure.symbol);
            foreach (var awakeness in new[] { 0, UnitInfo.AwakeLimit })
            {
                user.Units[quest.Treasure.symbol].Awakeness = awakeness;
                clears.SetLevelClearInfo(Difficulty.Normal, new LevelClearInfo { TryCount = 1, ClearCount = 1, StarMask = 1 });
                var sheet = new ScoreSheet(party, 1, quest, Difficulty.Normal, -1, false, false);
                clears.GetLevelClearInfo(Difficulty.Normal).StarMask = 7;
                sheet.Result = GameResult.Lose;
                Assert.Equal(0, sheet.TreasureJems);
                sheet.Result = GameResult.Win;
                var newStars = quest.jems[1] + quest.jems[2];
                if (awakeness == 0)
                {
                    Assert.Same(user.Units[quest.Treasure.symbol], sheet.TreasureUnit);
                    Assert.Equal(newStars, sheet.TreasureJems);
                }
                else
                {
                    Assert.Null(sheet.TreasureUnit);
                    Assert.True(sheet.TreasureIsExchanged);
                    Assert.Equal(newStars + 10, sheet.TreasureJems);
                }
            }
        }
    
        [Fact]
        public void StarsCountTheWinTheLevelsConditionAndForABombFreeLevelNoBomb()
        {
            TestHost.Run(Stars);
        }

        IEnumerable<IAction> Stars(Scene scene)
        {
            foreach (var step in Battle(scene, "level_1_5")) { yield return step; }
            var manager = GameManager.Instance;
            var stars = VictoryConditionManager.Instance;
            foreach (var member in party.Members) { new RecordingView(member); }
            var orc = NewEnemy(0, "orc", new Location(8, 0), Direction.Left, 100f);
            var clears = UserDataManager.Instance.StageClearInfos["level_1_5"] = new StageClearInfo("level_1_5");
            clears.SetLevelClearInfo(Difficulty.Normal, new LevelClearInfo { TryCount = 1 });
            var game = new GameScene(party, 1, "level_1_5", Difficulty.Normal, -1, false);
            System.Func<System.Action, GameResult, int> play = (during, result) =>
            {
                manager.Initialize(Difficulty.Normal, game.CurrentQuest, party, -1);
                manager.SetupWave(new[] { orc });
                manager.Start();
                stars.OnBeginGame(game);
                stars.OnBeginWave();
                during();
                stars.OnEndWave();
                stars.OnEndGame(result);
                return stars.StarMask;
            };
            Assert.Equal(7, play(() => { }, GameResult.Win));
            Assert.Equal(3, play(() => manager.BombCount = 2, GameResult.Win));
            Assert.Equal(1, play(() => party.Members[1].Damage(orc, null, 9999), GameResult.Win));
            Assert.Equal(0, play(() => { }, GameResult.Lose));
            foreach (var member in party.Members) { member.Hp = member.Status.MaxHp; }
            yield break;
        }
    }
}
