/*
 * Runs the option screen: it loads the option UI, then loops waiting for either the back button or
 * a save or restore operation started from OptionMenu events. Volume changes toggle mute and fade
 * the current BGM with a VolumeUpdater, while account save and restore run as network commands
 * through a single process slot. A successful restore or a restart-class network result sets
 * Result to AppExit, which MainScene answers with Cancel(). On leaving it waits for any fade,
 * reapplies the master volume, and saves only if a setting changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;
using UnityEngine.UI;

namespace Forest
{
    /// <summary>
    /// オプションのシーンです。
    /// </summary>
    public class OptionScene : SceneBase
    {
        public enum State
        {
            None,
            AppExit,    // アプリの終了
        }

        public State Result { get; private set; }

        /// <summary>
        /// Fades the current BGM volume from begin to end as t grows by each frame's delta time; it
        /// is finished once t reaches 1, e.g. about 60 updates at 60 fps.
        /// </summary>
        private class VolumeUpdater : IAction, ICancelableAction, ITask
        {
            private const float time = 1;
            float begin, end;
            float t;

            public VolumeUpdater(float begin, float end)
            {
                t = 0;
                this.begin = begin;
                this.end = end;

                // Registers itself with AppendTaskToCurrent at construction, so no separate start
                // call is made by callers.
                CoroutineProcessor.AppendTaskToCurrent(this);
            }

            void ITask.Update()
            {
                if (IsFinished)
                {
                    return;
                }

                t += Time.deltaTime;

                var volume = InterpolationAlgorithms.FloatLerp(begin, end, t);
                var bgm = SoundManager.Instance.CurrentBGM;
                if (bgm != null)
                {
                    bgm.volume = volume;
                }
            }

            public bool IsFinished { get { return 1 <= t; } }

            /// <summary>
            /// Jumping t to 1 makes IsFinished true so later updates return early; the volume stays
            /// where the last update left it.
            /// </summary>
            public void Cancel()
            {
                t = 1;
            }
        }

        public OptionScene(string bgmSymbol)
        {
            // symbol names the BGM record used when unmuting.
            symbol = bgmSymbol;
        }

        public override string Name { get { return "Option"; } }

        protected override IEnumerable<IAction> Main()
        {
            var records = PropertyManager.Instance.SEPropertySheet.Records;
            // The "enter" SE record is loaded near the end of setup so PlaySE can use it in the
            // handlers.
            var enterProperty = records[enterSE];

            var bundleList = new List<string>
            {
                "ui/option"
            };
            yield return LoadAssetBundlesWithInfiniteRetry(bundleList);

            // Reset on each run so an earlier AppExit does not carry over.
            Result = State.None;

            bool back = false;
            // The back button only raises a flag that the main loop checks; the same delegate
            // instance is removed again when the screen closes.
            Action backAction = () => { back = true; };
            BackButton.Instance.OnClicked += backAction;
            BackButton.Instance.gameObject.SetActive(true);

            var load = LoadAssets<GameObject>("ui/option", new[] { "menu_option", "movingIDDialog", "numericInputWindow" });
            yield return load;
            // Keyed by asset name, so the three requested names must be distinct.
            var assets = load.Result.ToDictionary(asset => asset.name);

            // VeldaNixOnLiveUI
            {
                var uiOnLive = LoadAsset<GameObject>("ui/veldanix", "nico_onlive");
                yield return uiOnLive;
                var OnLiveUI = InstantiateGameObject(uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive");
                // Created hidden and handed to VeldaNixManager; that reference is cleared again
                // when the screen closes.
                OnLiveUI.SetActive(false);
                VeldaNixManager.instance.NicoOnLive = OnLiveUI;
            }

            var obj = InstantiateGameObject(assets["menu_option"], GlobalView.Instance.UIRoot);
            optionMenu = obj.GetComponent<OptionMenu>();

            obj = InstantiateGameObject(assets["movingIDDialog"], GlobalView.Instance.UIRoot);
            movingIDDialog = obj.GetComponent<MovingIDDialog>();

            obj = InstantiateGameObject(assets["numericInputWindow"], GlobalView.Instance.UIRoot);
            numericInput = obj.GetComponent<NumericInputWindow>();
            yield return numericInput.Setup();

            yield return optionMenu.Setup();
            yield return enterProperty.LoadAssetWithAppend(this);

            // Handlers are attached only after every window has been set up.
            optionMenu.OnChangeVolume += OnChangeVolume;
            optionMenu.OnSave += Save;
            optionMenu.OnLoad += Load;

            yield return Fade.In();

            // メインループ
            while (!IsCanceled)
            {
                // Wakes when a handler has filled the process slot or back was pressed; a process
                // runs to completion and the slot is cleared so Save or Load can start another.
                yield return new Until(() => process != null || back);

                if (process != null)
                {
                    yield return process;
                    process = null;
                }

                // AppExit from a save or restore ends the screen just like back.
                if (back || Result == State.AppExit)
                {
                    break;
                }
            }

            yield return Fade.Out(Color.black);

            //　ニコニコチャンネルOnLive中のUIを非表示
            VeldaNixManager.instance.NicoOnLive = null;

            BackButton.Instance.gameObject.SetActive(false);
            BackButton.Instance.OnClicked -= backAction;

            // Waits for any running volume fade before the master volume is reapplied from the
            // mute flag; when muted the BGM is also stopped at once.
            yield return bgmFade;
            SoundManager.Instance.MasterVolume = UserDataManager.Instance.BasicInfo.Mute ? 0 : 1;

            if (UserDataManager.Instance.BasicInfo.Mute)
            {
                SoundManager.Instance.StopBGM(0f);
            }

            // 設定に変更があった場合だけ保存
            if (dirty)
            {
                yield return SaveDataManager.Instance.Save();
            }

            yield return null;
        }

        private void OnChangeVolume(OptionMenu.SoundVolume setting)
        {
            // Only Off counts as mute; nothing happens unless the mute state actually changes, so
            // dirty stays false for repeated presses.
            var mute = setting == OptionMenu.SoundVolume.Off;

            var diff = mute != UserDataManager.Instance.BasicInfo.Mute;

            if (diff)
            {
                SoundManager.Instance.Mute = mute;
                UserDataManager.Instance.BasicInfo.Mute = mute;
                SoundManager.Instance.MasterVolume = UserDataManager.Instance.BasicInfo.Mute ? 0 : 1;

                AudioController.Instance.Volume = 1f;

                // A fade still running is cancelled before a new one is created, so this class
                // never leaves two updaters writing the volume.
                if (bgmFade != null && bgmFade.IsFinished == false)
                {
                    bgmFade.Cancel();
                }

                // ミュートオフしたとき
                if (UserDataManager.Instance.BasicInfo.Mute == false)
                {
                    var bgmProperty = PropertyManager.Instance.BGMPropertySheet.Records[symbol];
                    AudioObject bgm = SoundManager.Instance.CurrentBGM;
                    // With no track playing the BGM is started fresh; otherwise the current track
                    // fades from its present volume to the record's volume.
                    if (bgm == null)
                    {
                        SoundManager.Instance.PlayBGM(symbol);
                    }
                    else
                    {
                        bgmFade = new VolumeUpdater(bgm.volume, bgmProperty.volume);
                    }
                }
                // ミュートオンしたとき
                else
                {
                    var bgm = SoundManager.Instance.CurrentBGM;
                    if (bgm)
                    {
                        // Muting fades the current track down to 0.
                        bgmFade = new VolumeUpdater(bgm.volume, 0);
                    }
                }
                // Marks settings as changed so Main saves them on exit.
                dirty = true;
                SoundManager.Instance.PlaySE(enterSE);
            }
        }

        private void Save()
        {
            // The slot holds one operation at a time; a press while one is pending is ignored, the
            // same rule Load follows.
            if (process == null)
            {
                SoundManager.Instance.PlaySE(enterSE);
                process = new CoroutineProcessor(SaveProcess());
            }
        }

        private void Load()
        {
            if (process == null)
            {
                SoundManager.Instance.PlaySE(enterSE);
                process = new CoroutineProcessor(LoadProcess());
            }
        }

        private IEnumerable<IAction> SaveProcess()
        {
            // Back button and menu are disabled for the network call and re-enabled after every
            // outcome.
            BackButton.Instance.Button.interactable = false;
            optionMenu.interactable = false;

            var command = NetworkCommandHelper.ExecuteCommand(() => new MoveCommand());

            yield return command;

            // On success the server's moving ID is shown; a restart-class result cancels and sets
            // AppExit, and any other failure just re-enables the UI.
            if (command.Result.ResultCode == NetworkResult.Success)
            {
                yield return movingIDDialog.Open(command.Result.MovingID);
            }
            else if (command.Result.ResultCode.MeansThatAppShouldRestart())
            {
                Cancel();
                Result = State.AppExit;
            }

            BackButton.Instance.Button.interactable = true;
            optionMenu.interactable = true;
        }

        private IEnumerable<IAction> LoadProcess()
        {
            numericInput.Open("acount_move_id_input");
            BackButton.Instance.Button.interactable = false;
            optionMenu.interactable = false;

            yield return numericInput;

            // A null result means the input window closed without an ID, so the UI is re-enabled
            // and nothing is sent.
            if (numericInput.Result == null)
            {
                BackButton.Instance.Button.interactable = true;
                optionMenu.interactable = true;
                yield break;
            }

            // InvalidMovingID is passed to ExecuteCommand here, and the branch below answers that
            // code with its own dialog showing the entered ID.
            var command = NetworkCommandHelper.ExecuteCommand(
                () => new RestoreCommand(numericInput.Result),
                true, NetworkResult.InvalidMovingID);

            yield return command;

            if (command.Result.ResultCode == NetworkResult.Success)
            {
                // The restored access token is stored in PlayerPrefs and Result becomes AppExit,
                // so MainScene cancels once this screen closes.
                PlayerPrefs.SetString("accessToken", command.Result.AccessToken);
                yield return MessageDialog.Open( "complete_acount_move" );
                Result = State.AppExit;
            }
            else if (command.Result.ResultCode == NetworkResult.InvalidMovingID)
            {
                yield return MessageDialog.Open("invalid_acount_move_id", numericInput.Result);
            }
            else if (command.Result.ResultCode.MeansThatAppShouldRestart())
            {
                Cancel();
                Result = State.AppExit;
            }

            BackButton.Instance.Button.interactable = true;
            optionMenu.interactable = true;
        }

        #region 定数

        const string enterSE = "enter";
        const string cancelSE = "back";
        const string openSE = "open";
        const string closeSE = "close";
        #endregion

        #region メンバ変数

        /// <summary>
        /// Set only when the mute state changes; decides whether Main saves on exit.
        /// </summary>
        bool dirty = false;
        /// <summary>
        /// Single slot for the running save or restore; non-null blocks new ones until the main
        /// loop clears it.
        /// </summary>
        IAction process;

        OptionMenu optionMenu;
        MovingIDDialog movingIDDialog;
        NumericInputWindow numericInput;
        string symbol;
        VolumeUpdater bgmFade;

        #endregion
    }
}
