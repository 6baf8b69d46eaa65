using System.Collections.Generic;

namespace Forest
{
    /// <summary>
    /// 指定ウェーブの完全なレイアウトデータ.
    /// </summary>
    public class LevelData {
        public int wave { get; set; } // wave number
        public string bgm { get; set; } // background music id
        /// <summary>
        /// The @ prefix allows the C# keyword event to be used as a property name.
        /// </summary>
        public string @event { get; set; } // event name
        public List<EnemyLayoutData> enemies { get; set; }
    }

    /// <summary>
    /// 敵の配置情報.
    /// </summary>
    public class EnemyLayoutData {
        public int timing { get; set; } // timing of spawn
        public int   line { get; set; } // lane offset from center
        public Priratix.Direction direction { get; set; } // move direction
        public string enemyType { get; set; } // enemy type identifier
        public List<int> level { get; set; } // enemy levels
        public float scale { get; set; } // enemy scale
    }
}
