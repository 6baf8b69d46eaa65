using Priratix;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Forest
{
#if DEBUG
    [DebugWindow(Caption = "サウンドエフェクト プロパティ", Order = 11150, Open = true, Close = true, Suspend = true, Resume = true)]
#endif
    public class SEProperty
    {
        /// <summary>
        /// 識別シンボル
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "シンボル", Order = 100),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string symbol { get; set; }

        /// <summary>
        /// アセットバンドル名
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "アセットバンドル名", Order = 110),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string assetBundle { get; set; }

        /// <summary>
        /// アセット名
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "アセット名", Order = 120),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string assetName { get; set; }

        /// <summary>
        /// 音量
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "音量", Order = 130),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Float)]
#endif
        public List<float> volume { get; set; }

        /// <summary>
        /// オーディオ ミキサ
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "オーディオ ミキサ", Order = 140),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string mixer { get; set; }

        /// <summary>
        /// ループ再生するか.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "ループ再生するか", Order = 150),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Bool)]
#endif
        public bool loop { get; set; }

        /// <summary>
        /// デバッグ用.
        /// </summary>
        public override string ToString()
        {
            return base.GetType().Name + ": " + this.symbol;
        }
    }

    /// <summary>
    /// SEProperty の Scene 拡張.
    /// </summary>
    public static class SEPropertyExtension
    {
        /// <summary>
        /// AudioClip をロードし、サウンドマネージャに登録する.
        /// </summary>
        /// <param name="self">AudioClip 情報.</param>
        /// <param name="owner">シーン.</param>
        public static IAction LoadAssetWithAppend(this SEProperty self, Scene owner)
        {
            return new CoroutineProcessor(LoadWithAppendProcess(self, owner));
        }

        /// <summary>
        /// LoadAssetWithAppend の処理本体.
        /// </summary>
        /// <param name="self">SEプロパティ.</param>
        /// <param name="owner">シーン.</param>
        private static IEnumerable<IAction> LoadWithAppendProcess(SEProperty self, Scene owner)
        {
            var load = owner.LoadAsset<AudioClip>(self.assetBundle, self.assetName);
            yield return load;
            SoundManager.Instance.AppendSEAudio(owner, self.symbol, load.Result, self.volume, self.mixer, self.loop);
        }
    }
}
