/*
 * Tracks how many instances of one sound are playing and which volume each one uses. Each volume
 * in the constructor list becomes a slot. Add takes the lowest-indexed free slot, gives it the
 * clip length as remaining time and publishes its volume as CurrentVolume. Update, called each
 * frame, subtracts Time.deltaTime from every busy slot and returns expired ones to the free list.
 * SoundManager compares PlayingCount against MaxNum and checks IsPlayedCurrentFrame before
 * allowing another play.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace Priratix
{
    /// <summary>
    /// 音量情報
    /// </summary>
    public class VolumeInfo
    {
        // SE情報
        private class SEInfo
        {
            public int index;          // リストを一元管理するためのキー.
            public float curTime;      // 残りの再生時間
            public float volume;       // 音量の大きさ
        };

        private List<SEInfo> playingList = new List<SEInfo>();      // 再生中の音.
        /// <summary>
        /// Sorted by index, so Values[0] is always the lowest-numbered free slot.
        /// </summary>
        private SortedList<int, SEInfo> stockList
            = new SortedList<int, SEInfo>();                        // 再生していない音.
        private int maxSENum = 8;                                   // 一度に再生するSEの数.

        public VolumeInfo(List<float> volumes)
        {
            // The slot count replaces the default of 8; an empty list gives MaxNum 0, so every Add
            // finds no free slot.
            this.maxSENum = volumes.Count();
            IsPlayedCurrentFrame = false;

            // 音量情報をスタックに積む.
            for (int i = 0; i < maxSENum; ++i)
            {
                var seInfo = new SEInfo { index = i, volume = volumes[i] };
                stockList.Add(seInfo.index, seInfo);
            }
        }

        public bool IsPlayedCurrentFrame { get; private set; }

        // 音の再生情報を追加する.
        public void Add(float length)
        {
            // With no free slot, CurrentVolume becomes 0, no slot is taken and
            // IsPlayedCurrentFrame is left unchanged.
            if (0 < stockList.Count)
            {
                IsPlayedCurrentFrame = true;
                var seInfo = stockList.Values[0];
                seInfo.curTime = length;

                playingList.Add(seInfo);
                stockList.Remove(seInfo.index);

                CurrentVolume = seInfo.volume;
            }
            else
            {
                CurrentVolume = 0;
            }
        }

        // スタックを更新する.
        public void Update( )
        {
            IsPlayedCurrentFrame = false;

            List<SEInfo> updatePlayingList = new List<SEInfo>();

            foreach (var se in playingList)
            {
                // A clip of 1.2 seconds at 0.5 seconds per frame leaves 0.7, then 0.2, then -0.3,
                // so the slot is freed on the third Update.
                se.curTime -= Time.deltaTime;

                if (se.curTime > 0)
                {
                    updatePlayingList.Add(se);
                }
                else
                {
                    stockList.Add(se.index, se);
                }
            }

            playingList = updatePlayingList;

            // CurrentVolume drops to 0 once no slot is still playing.
            if (updatePlayingList.Count() == 0)
            {
                CurrentVolume = 0.0f;
            }
        }

        public int PlayingCount
        {
            get
            {
                return playingList.Count();
            }
        }

        public int StockListCount
        {
            get
            {
                return stockList.Count();
            }
        }

        public int MaxNum
        {
            get
            {
                return maxSENum;
            }
        }

        public float CurrentVolume
        {
            get;
            private set;
        }
    }
}
