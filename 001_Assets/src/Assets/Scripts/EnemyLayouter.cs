/*
 * Builds the enemies of the current wave from the level records. Each gets a running index unique
 * across the level, a spawn cell from its direction and line, and level, HP, wait timer and scale
 * from its record and the game difficulty.
 */
namespace Forest
{
    using System.Collections.Generic;
    using Priratix;

    public static class EnemyLayouter
    {
        public static IEnumerable<Enemy> Layout(WaveScene waveScene)
        {
            LinkedList<Enemy> result = new LinkedList<Enemy>();

            PropertySheet<string, UnitProperty> propSheet = PropertyManager.Instance.UnitPropertySheet;

            int waveNo = waveScene.GameScene.CurrentWaveNumber;
            // Indices continue from earlier waves: if waves 1 and 2 hold 5 and 4 enemies, wave 3
            // starts at 9.
            int currentEnemyIndex = CalcFirstEnemyIndex(waveScene.GameScene.CurrentLevel.Records, waveNo);
            var recList = waveScene.GameScene.CurrentLevel.Records[waveNo].enemies;
            foreach (var layout in recList)
            {
                Enemy enemy = new Enemy(currentEnemyIndex++);
                enemy.Direction = layout.direction;
                switch (enemy.Direction)
                {
                    case Direction.Left:
                        // Enemies spawn eight cells out on the side opposite their direction, so
                        // Left places one at x = 8 on its line.
                        enemy.Location = new Location(8, layout.line);
                        break;

                    case Direction.Up:
                        enemy.Location = new Location(layout.line, 8);
                        break;

                    case Direction.Right:
                        enemy.Location = new Location(-8, layout.line);
                        break;

                    case Direction.Down:
                        enemy.Location = new Location(layout.line, -8);
                        break;

                    // Any other direction leaves Location unset.
                    default:
                        break;
                }

                UnitProperty property = propSheet.Records[layout.enemyType];
                enemy.Property = property;
                enemy.Level = layout.level[(int)waveScene.GameScene.Difficulty];
                enemy.Hp = enemy.Status.MaxHp;
                enemy.WaitTimer = layout.timing;
                enemy.Scale = layout.scale * Unit.BaseScale;
                result.AddLast(enemy);
            }

            return result;
        }

        private static int CalcFirstEnemyIndex(PropertySheetRecordList<int, LevelData> records, int waveNo)
        {
            int noMaximum = records.Count;
            // Wave numbers are 1-based and clamped to the record count, so wave 1 always starts at
            // index 0.
            waveNo = Utility.Clamp(waveNo, 1, noMaximum);

            int result = 0;
            for (int no = 1; no < waveNo; no++)
            {
                result += records[no].enemies.Count;
            }

            return result;
        }
    }
}
