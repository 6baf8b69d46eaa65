/*
 * Keeps the player's 3x3 formation as a map from slot index to party member index, with exactly
 * one slot empty. Slots run 0 to 8 row by row and correspond to field coordinates (-1,-1) to
 * (1,1). SlidePlayerCharacter moves a neighbour into the empty slot after rule checks,
 * SwapPlayerCharacter exchanges two slot entries, and Refresh re-derives the empty slot and writes
 * each member's Location from the map, so those stay in step with memberIndices only after Refresh
 * runs.
 */
namespace Forest
{
    using System;
    using System.Linq;
    using Priratix;

    /// <summary>
    /// ゲーム場のボード情報を保持.
    /// 自陣サイズは3×3のため、配列で九つ分の情報を持つ.
    /// </summary>
    public class GameBoard
    {
        public const int BoardSize = 3;

        /// <summary>
        /// Slot index of the single empty cell; recomputed by Refresh after every effective swap.
        /// </summary>
        private int emptySlot;

        // 配列の値は、パーティ内メンバーインデックス、見つからないときは-1となる.
        // パーティ内メンバーには空きスロットインデックスにいるユニットも含む.
        private int[] memberIndices = new int[9];

        /// <summary>
        /// <see cref="GameBoard"/>クラスの新しいインスタンスを生成.
        /// </summary>
        public GameBoard()
        {
            // 空きスロットは配列中心.
            int emptySlotIndex = (BoardSize * BoardSize) / 2;
            // The centre, slot 4, starts empty and the other slots take members 0 to 7 in order,
            // so slot 5 holds member 4 and slot 8 holds member 7.
            int currentIndex = 0;
            for (int i = 0; i < 9; i++)
            {
                if (i != emptySlotIndex)
                {
                    memberIndices[i] = currentIndex++;
                }
                else
                {
                    memberIndices[i] = -1;
                }
            }

            emptySlot = emptySlotIndex;
        }

        [DebugEntity(Caption = "自陣配置情報", Order = 100)]
        public int[] MemberIndices
        {
            get
            {
                return this.memberIndices;
            }
        }

        /// <summary>
        /// フィールド座標(-1,-1)〜(1,1)をスロットインデックス(0〜8)に変換.
        /// </summary>
        /// <param name="fieldLoc">変換したいフィールド座標</param>
        /// <returns>変換結果</returns>
        public static int ConvertToSlotIndex(Location fieldLoc)
        {
            fieldLoc.X += 1;
            fieldLoc.Y += 1;
            // After shifting to 0..2, anything outside the board returns -1; (1,-1) becomes (2,0)
            // and maps to slot 2.
            if (fieldLoc.X < 0 || fieldLoc.X >= BoardSize || fieldLoc.Y < 0 || fieldLoc.Y >= BoardSize)
            {
                return -1;
            }

            return fieldLoc.Y * 3 + fieldLoc.X;
        }

        /// <summary>
        /// スロットインデックスをフィールド座標(-1,-1)〜(1,1)に変換.
        /// </summary>
        /// <param name="slotIndex">変換したいインデックス</param>
        /// <returns>変換結果</returns>
        public static Location ConvertToFieldLocation(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= BoardSize * BoardSize)
            {
                throw new ArgumentException("slotIndex");
            }

            // Inverse of ConvertToSlotIndex: slot 5 gives (1,0).
            int x = (slotIndex % 3) - 1;
            int y = (slotIndex / 3) - 1;
            return new Location(x, y);
        }

        /// <summary>
        /// スロットインデックスからプレイヤーキャラとして操作可能なPlayerCharacterクラスのインスタンスを取得.
        /// </summary>
        /// <param name="index">対象のスロットインデックス</param>
        /// <returns>操作可能なキャラ、空きスロットの場合はnullが、戻る.</returns>
        public PlayerCharacter GetPlayerCharacter(int index)
        {
            if (index < 0 || index >= 9)
            {
                throw new System.ArgumentException("index");
            }

            int memberIndex = memberIndices[index];
            if (memberIndex < 0)
            {
                return null;
            }

            // Member indices refer to positions in GameManager.Instance.Party.Members.
            return GameManager.Instance.Party.Members[memberIndex];
        }

        /// <summary>
        /// スロット座標からプレイヤーキャラとして操作可能なPlayerCharacterクラスのインスタンスを取得.
        /// </summary>
        /// <param name="x">対象のフィールド上の横座標</param>
        /// <param name="y">対象のフィールド上の縦座標</param>
        /// <returns>操作可能なキャラ、空きスロットの場合はnullが、戻る.</returns>
        public PlayerCharacter GetPlayerCharacter(int x, int y)
        {
            // Here x and y are board coordinates 0..2, not the field coordinates -1..1 used by the
            // other conversions.
            if (x < 0 || x >= BoardSize)
            {
                throw new System.ArgumentException("x");
            }

            if (y < 0 || y >= BoardSize)
            {
                throw new System.ArgumentException("y");
            }

            int index = y * BoardSize + x;
            return GetPlayerCharacter(index);
        }

        public PlayerCharacter GetPlayerCharacter(Location loc)
        {
            // An off-board location converts to -1, which the index overload rejects with
            // ArgumentException.
            return GetPlayerCharacter(ConvertToSlotIndex(loc));
        }

        [DebugEntity(Caption = "自陣空きSLOT", Order = 110)]
        public int EmptySlotIndex
        {
            get
            {
                return this.emptySlot;
            }
        }

        public void Update()
        {
        }

        [DebugEntity(Caption = "スライドさせる", Order = 200, Separate = true)]
        public int SlidePlayerCharacter(Direction dir)
        {
            Location emptySlotLoc = ConvertToFieldLocation(this.emptySlot);
            // Every refusal returns -1; success returns the moved member's party index.
            int movingSlot = -1;

            if (GameManager.Instance.InputEnable == false)
            {
                return -1;
            }

            // 移動してくるところにユニットが居たら、スライド不可.
            var mendFieldUnits = GameManager.Instance.GetUnitsByLocation(emptySlotLoc);
            // A unit standing on the empty slot's field cell blocks the slide.
            if (!Utility.IsEmpty(mendFieldUnits))
            {
                return -1;
            }

            const int MinInnerLimit = -1;
            const int MaxInnerLimit = 1;
            // dir is the direction the member moves, so the donor slot lies opposite: Left takes
            // the slot to the right of the empty one, and an empty slot already at x = 1 has no
            // such neighbour.
            switch (dir)
            {
                case Direction.Left:
                    if (emptySlotLoc.X >= MaxInnerLimit)
                    {
                        return -1;
                    }

                    movingSlot = this.emptySlot + 1;
                    break;

                case Direction.Up:
                    if (emptySlotLoc.Y >= MaxInnerLimit)
                    {
                        return -1;
                    }

                    movingSlot = this.emptySlot + BoardSize;
                    break;

                case Direction.Right:
                    if (emptySlotLoc.X <= MinInnerLimit)
                    {
                        return -1;
                    }

                    movingSlot = this.emptySlot - 1;
                    break;

                case Direction.Down:
                    if (emptySlotLoc.Y <= MinInnerLimit)
                    {
                        return -1;
                    }

                    movingSlot = this.emptySlot - BoardSize;
                    break;

                default:
                    break;
            }

            int indexToBeSwapped = memberIndices[movingSlot];
            if (indexToBeSwapped < 0)
            {
                return -1;
            }

            var character = GameManager.Instance.Party.Members[indexToBeSwapped];

            // スライド禁止状態なら、スライド不可.
            if (character.Conditions.Any(cond => cond.IsActive && cond.ForbidsSliding))
            {
                return -1;
            }

            // The swap runs Refresh, which moves the member's Location to the former empty slot
            // and marks its old slot empty.
            SwapPlayerCharacter(movingSlot, this.emptySlot);
            if (indexToBeSwapped >= 0)
            {
                // 向きが固定状態じゃなければ、向きを変える
                bool forbidsTurning = character.Conditions.Any(cond => cond.IsActive && cond.ForbidsTurning);
                if (!forbidsTurning)
                {
                    // A member that slides turns to face the slide direction unless an active
                    // condition forbids turning.
                    character.Direction = dir;
                }

                // Sliding restarts the moved member's attack timer.
                character.ResetAttackTimer();
            }

            return indexToBeSwapped;
        }

        [DebugEntity(Caption = "スワップする", Order = 210)]
        public void SwapPlayerCharacter(int index1, int index2)
        {
            if (index1 < 0 || index1 >= 9)
            {
                throw new System.ArgumentException("index1");
            }

            if (index2 < 0 || index2 >= 9)
            {
                throw new System.ArgumentException("index2");
            }

            // Swapping a slot with itself changes nothing, so Refresh is skipped.
            if (index1 == index2)
            {
                return;
            }

            // Both slots may be occupied; the swap only exchanges map entries.
            int tempMemberIndex = memberIndices[index1];
            memberIndices[index1] = memberIndices[index2];
            memberIndices[index2] = tempMemberIndex;

            // Refresh rewrites Locations and the empty slot and checks that exactly one slot is
            // empty.
            Refresh();
        }

        [DebugEntity(Caption = "リフレッシュ", Order = 220)]
        public void Refresh()
        {
            // -1 marks "not found yet"; the first empty slot is taken, and a second one throws
            // InvalidOperationException.
            this.emptySlot = -1;
            for (int i = 0; i < BoardSize * BoardSize; i++)
            {
                PlayerCharacter character = GetPlayerCharacter(i);

                // 空きスロットと配置されているユニットの座標を修正.
                if (character == null)
                {
                    if (this.emptySlot >= 0)
                    {
                        throw new System.InvalidOperationException("空きスロットが複数存在します.");
                    }

                    this.emptySlot = i;
                }
                else
                {
                    character.Location = ConvertToFieldLocation(i);
                }
            }

            // A board with no empty slot is also rejected.
            if (this.emptySlot < 0)
            {
                throw new System.InvalidOperationException("空きスロットが存在しません.");
            }
        }
    }
}
