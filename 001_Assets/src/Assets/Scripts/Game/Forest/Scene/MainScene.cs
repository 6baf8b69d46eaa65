/*
 * Drives the whole app session as one coroutine scene: it loads shaders, message and property
 * bundles, save data, background, font, audio and dialogs while a progress bar climbs toward 1,
 * then shows the title and loops over the home menu, dispatching each choice to a sub-scene.
 * GameMainProcess runs the quest cycle of chapter event, level select, party choice, battle and
 * post-battle dialogs, and GachaOrShopPorcess repeats a gacha or shop screen. Sub-flows end the
 * session by calling Cancel(), which the home loop checks before each turn. The static difficulty
 * and the hud field are shared between flows, and hud must be built by LoadCommonHUD before
 * GameMainProcess toggles it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using Priratix;

namespace Forest
{
    /// <summary>
    /// Top-level scene whose Main owns the whole load sequence and the home menu loop.
    /// </summary>
    public class MainScene : SceneBase
    {
        #region 定数

        /// <summary>
        /// BGM record key used at startup, after each quest or cancelled organization, and passed
        /// to OptionScene so it can restart the same track after unmuting.
        /// </summary>
        const string HomeBgmSymbol = "home";

        #endregion

        #region 静的メンバ

        /// <summary>
        /// Static, so the last difficulty chosen in LevelSelectScene outlives this scene instance
        /// and is passed back to LevelSelectScene the next time the quest flow opens; it starts at
        /// the enum default.
        /// </summary>
        static Difficulty difficulty;

        #endregion

        #region メンバ変数

        /// <summary>
        /// Set once by LoadCommonHUD; GameMainProcess hides it during a battle and shows it again
        /// afterwards.
        /// </summary>
        CommonHUD hud;

        #endregion

        #region プロパティ

        /// <summary>
        /// シーンの名前を取得する
        /// </summary>
        public override string Name { get { return "MAIN"; } }

        #endregion

        #region 実装

        /// <summary>
        /// メインの処理を実行する
        /// </summary>
        /// <returns>処理の列挙子</returns>
        protected override IEnumerable<IAction> Main()
        {
            // スローダー開始
            Throbber.Instance.Open();

            // 全シェーダーのコンパイル／ロードを行う
            yield return LoadAssetBundlesWithInfiniteRetry(0, "gz/shaders");
            // Runs only after the shader bundle has finished loading, so the warm-up covers the
            // shaders it brought in.
            Shader.WarmupAllShaders();

            // ローディングプログレスバーを作る
            // SEのロードがこれより後なのでここで作る
            var progressBarPrefab = Resources.Load<GameObject>("Progress Bar");
            // Parented beside the throbber and moved to the last sibling so it draws above the
            // other children of that parent.
            var progressBarObj = InstantiateGameObject(progressBarPrefab, Throbber.Instance.gameObject.transform.parent.gameObject);
            progressBarObj.transform.SetAsLastSibling();
            var progressBar = progressBarObj.GetComponent<ProgressBar>();

            // MessageManager、PropertyManager、UserDataManagerを初期化する
            // 降ってくるプロパティデータのAssetBundleを使うためここで処理
            yield return MessageManager.Instance.Initialize(this);
            // PropertyManager must be ready here because the SE records read next supply five of
            // the bundle names in the list below.
            yield return PropertyManager.Instance.Initialize(this);
            
            var records = PropertyManager.Instance.SEPropertySheet.Records;
            var enterProperty = records["enter"];
            var cancelProperty = records["back"];
            var openProperty = records["open"];
            var closeProperty = records["close"];
            var opentutorialProperty = records["open_tutorial"];
            // Fixed bundles plus the bundle named by each of the five SE records, so those sound
            // effects load in the same batch as the menus.
            var bundleList = new List<string>
            {
                "units",
                "message/units",
                "message/levels",
                "message/dialog",
                "message/scenario",
                "message/regulations",
                "message/tweet",
                "bgm",
                "se",
                "ui/menu",
                "ui/veldanix",
                enterProperty.assetBundle,
                cancelProperty.assetBundle,
                openProperty.assetBundle,
                closeProperty.assetBundle,
                opentutorialProperty.assetBundle,
            };

            var loadManyAssetBundles = LoadAssetBundlesWithInfiniteRetry(0, bundleList);
            // While the batch loads, the bar shows 90% of its progress, e.g. 0.5 loaded shows
            // 0.45; afterwards the getter is cleared and the remaining 10% is stepped by hand
            // through the later stages up to 1.
            progressBar.Getter = () => loadManyAssetBundles.Progress * 0.9f;
            yield return loadManyAssetBundles;
            progressBar.Getter = null;
            progressBar.Value = 0.9f;

            // Each call reads one text set from a bundle loaded above; "message/dialog" supplies
            // two sets, and the scenario set uses its own attribute type.
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/units", "units_message");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/levels", "levels_message");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/dialog", "dialogs");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/dialog", "tutorials_message");
            yield return MessageManager.Instance.AddMessages<ScenarioMessageAttributeSet>("message/scenario", "scenario");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/regulations", "regulations");
            yield return MessageManager.Instance.AddMessages<MessageAttributeSet>("message/tweet", "tweet");
            progressBar.Value = 0.91f;

            // User data is set up here so the banner flag below and the mute and BGM settings read
            // later come from it.
            UserDataManager.Instance.Initialize();

            // ロード時はバナー広告は表示しない
            UserDataManager.Instance.BasicInfo.BannerView = false;

            // セーブデータの読み込み
            yield return SaveDataManager.Instance.Load();
            progressBar.Value = 0.92f;

            // 背景のロード
            yield return new CoroutineProcessor(LoadBG());
            progressBar.Value = 0.93f;

            // フォントのロード
            yield return new CoroutineProcessor(LoadFont());
            progressBar.Value = 0.95f;

            // AudioControllerをロードしてインスタンス化する
            // SEのロードでSoundManagerは作成されている
            var bgmControllerLoad = LoadAsset<GameObject>("bgm", "AudioController");
            yield return bgmControllerLoad;
            InstantiateGameObject(bgmControllerLoad.Result);

            // サウンドマネージャーのミュートを行う
            SoundManager.Instance.Mute = UserDataManager.Instance.BasicInfo.Mute;

            // メッセージダイアログ設定
            yield return MessageDialog.Instance.Setup();
            progressBar.Value = 0.96f;

            // ログインボーナスのダイアログプレハブをロードしておく
            yield return LoadAssetBundlesWithInfiniteRetry("ui/title");
            var load = LoadAsset<GameObject>("ui/title", "login_message");
            yield return load;
            // Built once at startup under the UI root, placed last among its siblings and left
            // inactive so it stays hidden until something enables it.
            var bonusDialogObj = InstantiateGameObject(load.Result, GlobalView.Instance.UIRoot, "LoginBonus");
            bonusDialogObj.transform.SetAsLastSibling();
            bonusDialogObj.SetActive(false);
            progressBar.Value = 0.97f;

            // ロード画面しか出さないので音を一時的に戻す
            SoundManager.Instance.MasterVolume = UserDataManager.Instance.BasicInfo.Mute ? 0 : 1;

            // BGM再生
            // HL1のクリアデータ読み込みが入っていたのでここで持ってくる
            var bgmProperty = PropertyManager.Instance.BGMPropertySheet.Records[HomeBgmSymbol];
            // The home BGM record loads its asset before PlayBGM is asked to play that symbol.
            yield return bgmProperty.LoadWithAppend(this);
            progressBar.Value = 0.99f;

            SoundManager.Instance.PlayBGM(HomeBgmSymbol);
            progressBar.Value = 1f;

            yield return null;
            DestroyGameObject(progressBarObj);

            // トップのタイトル
            yield return new TitleScene();

            // ロード終了時にバナー広告の表示を戻す
            UserDataManager.Instance.BasicInfo.BannerView = UserDataManager.Instance.BasicInfo.BannerView;

            // 共通ヘッダー
            yield return new CoroutineProcessor(LoadCommonHUD());

            // Loops until something calls Cancel(): OptionScene returning AppExit, a restart
            // result in the quest flow, or an exit or restart result from gacha or shop; the check
            // happens before each home turn.
            while (!CoroutineProcessor.Current.IsCanceled)
            {
                // 1つ目のシーンが始まった時点で全てのアセットバンドルは破棄できる
                yield return UnloadUnusedAssets();

                var home = new HomeScene();
                yield return home;

                // 途中でセーブデータの復旧処理が入っていたらアプリを一度抜ける
                if (home.AppRestartRequestFlag)
                {
                    // Leaves the loop without Cancel(), falling through to the BGM stop below.
                    break;
                }

                // Results not listed here, such as None, fall through and the loop simply shows
                // the home scene again.
                switch (home.Result)
                {
                    case HomeScene.MenuResult.Quest:       // クエスト
                    {
                        yield return new CoroutineProcessor(GameMainProcess(), "GameMainProcess");
                        break;
                    }

                    case HomeScene.MenuResult.Gacha:
                    case HomeScene.MenuResult.Shop:
                    {
                        // The home result decides which of the two screens GachaOrShopPorcess
                        // keeps showing.
                        yield return new CoroutineProcessor(GachaOrShopPorcess(home.Result), "GachaWithShopProcess");
                        break;
                    }

                    case HomeScene.MenuResult.UnitInformation:   // 図鑑
                    {
                        yield return new UnitInformationScene();
                        break;
                    }

                    case HomeScene.MenuResult.Option:   // オプション
                    {
                        var scene = new OptionScene(HomeBgmSymbol);
                        yield return scene;

                        if (scene.Result == OptionScene.State.AppExit)
                        {
                            // Cancelling here ends the home loop at its next check.
                            Cancel();
                        }
                        break;
                    }

                    case HomeScene.MenuResult.Credit:      // クレジット
                    {
                        yield return new CreditScene();
                        break;
                    }
                }
            }

            // 終了時は音を消す
            var bgm = SoundManager.Instance.CurrentBGM;
            // Stops the current track and waits until it reports it is no longer playing, so sound
            // has ended when Main returns.
            if (bgm != null)
            {
                bgm.Stop();
                yield return new Until(() => !bgm.IsPlaying());
            }
        }

        /// <summary>
        /// Runs quests until the player backs out of level select or the scene is cancelled;
        /// chapterNum carries the chapter across iterations and starts at 0.
        /// </summary>
        IEnumerable<IAction> GameMainProcess()
        {
            int chapterNum = 0;

            while(!IsCanceled)
            {
                // 1つ目のシーンが始まった時点で全てのアセットバンドルは破棄できる
                yield return UnloadUnusedAssets();

                // レベル一覧
                GlobalView.Instance.BGCanvas.gameObject.SetActive(true);

                // チャプター進行が新レベルをアンロードするのでここで処理
                if (chapterNum == 0)
                {
                    // Reached only while chapterNum is 0, which holds on the first pass, when
                    // level select returns chapter 0, or after a chapter's final level resets it;
                    // the event gets the current chapter's flag and message label.
                    int chapter = ScenarioEventScene.GetCurrentChapter();
                    var flag = ScenarioEventScene.GetChapterEventFlag(chapter);
                    var label = PropertyManager.Instance.ChapterPropertySheet.Records[chapter].messageLabel;
                    yield return new ScenarioEventScene(flag, label);
                }

                var levelSelectScene = new LevelSelectScene(chapterNum, difficulty);
                yield return levelSelectScene;

                var selectedLevelName = levelSelectScene.SelectedLevel;

                // 途中でセーブデータの復旧処理が入っていたらアプリを一度抜ける
                if (levelSelectScene.AppRestartRequestFlag)
                {
                    // A restart request cancels the whole scene, not just this loop, so the home
                    // loop stops as well.
                    Cancel();
                    break;
                }
                // Stored before the null check so the static difficulty remembers the last
                // selection even when no level was picked.
                difficulty = levelSelectScene.SelectedDifficulty;

                // No selected level means the player left level select; the loop ends and control
                // returns to the home loop.
                if (selectedLevelName == null)
                {
                    break;
                }
                else
                {
                    chapterNum = levelSelectScene.SelectedChapter;

                    // The home BGM is stopped before the level's bundle and background load.
                    yield return SoundManager.Instance.StopBGM(1f);
                    GlobalView.Instance.BGCanvas.gameObject.SetActive(false);

                    // The level record names both the bundle and the background prefab; that
                    // bundle is unloaded again on both ways out of this iteration, a cancelled
                    // organization or a finished battle.
                    var level = PropertyManager.Instance.QuestPropertySheet.Records[selectedLevelName];

                    yield return LoadAssetBundlesWithInfiniteRetry(level.assetBundle);

                    var bgLoad = LoadAsset<GameObject>(level.assetBundle, level.assetName);
                    yield return bgLoad;
                    var bg = InstantiateGameObject(bgLoad.Result, null, "Bg");

                    bool isFirstStageCleared = false;
                    if(UserDataManager.Instance.StageClearInfos.ContainsKey("level_1_1"))
                    {
                        var info = UserDataManager.Instance.StageClearInfos["level_1_1"].GetLevelClearInfo(Difficulty.Normal);
                        // Organization is offered only once level_1_1 has been cleared at least
                        // once on Normal; before that, as on the very first quest, PartyGenerator
                        // supplies the party with captureIndex -1 and no exp boost.
                        isFirstStageCleared = 0 < info.ClearCount;
                    }
                    bool expBoost = false;
                    Party party = null;
                    int captureIndex = -1;

                    if (isFirstStageCleared)
                    {
                        // クエスト挑戦者選択
                        var organizeScene = new OrganizeScene(level, difficulty);
                        yield return organizeScene;
                        party = organizeScene.Party;

                        // A null party means organizing was abandoned: background and bundle are
                        // released, home BGM resumes and the loop returns to level select, unless
                        // a restart request cancels the scene and the loop condition then ends it.
                        if (party == null)
                        {
                            DestroyGameObject(bg);
                            bg = null;

                            UnloadAssetBundle(level.assetBundle);

                            SoundManager.Instance.PlayBGM(MainScene.HomeBgmSymbol);

                            // 途中でセーブデータの復旧処理が入っていたらアプリを一度抜ける
                            if (organizeScene.AppRestartRequestFlag)
                            {
                                Cancel();
                            }

                            continue;
                        }
                        expBoost = organizeScene.ExpBoostIsEnabled;
                        captureIndex = organizeScene.CaptureIndex;
                    }
                    else
                    {
                        party = PartyGenerator.CreateCurrentParty();
                    }

                    // ゲームのメイン処理を開始
                    hud.gameObject.SetActive(false);
                    var gameScene = new GameScene(party, chapterNum, selectedLevelName, difficulty, captureIndex, expBoost);
                    yield return gameScene;

                    DestroyGameObject(bg);
                    bg = null;

                    UnloadAssetBundle(level.assetBundle);

                    // Reset after every battle whatever value the time scale holds, together with
                    // re-showing the background canvas for the menus.
                    Time.timeScale = 1f;
                    GlobalView.Instance.BGCanvas.gameObject.SetActive(true);

                    // After a win the screens run in a fixed order: result, one awakening per unit
                    // whose generation level changed, treasure unit, treasure exchanged notice,
                    // joined unit, ending event, then unlock dialogs.
                    if (gameScene.ScoreSheet.Result == GameResult.Win)
                    {
                        yield return new ResultScene(null, gameScene.ScoreSheet);

                        // 進化シーンのチェック
                        foreach(var unitInfo in gameScene.ScoreSheet.Units)
                        {
                            // 不整合バグが発生していた為、代表符が変わっていないかを重合しているリストの
                            // 値から直接取得するように修正
                            if(unitInfo.PreviousUnit.Generation.level != unitInfo.CurrentUnit.Generation.level)
                            {
                                // The awakening scene is given the unit held in UserDataManager
                                // under that symbol, not the score sheet's CurrentUnit object.
                                var unit = UserDataManager.Instance.Units[unitInfo.CurrentUnit.Symbol];
                                yield return new UnitAwakeScene(unit);
                            }
                        }

                        if(gameScene.ScoreSheet.TreasureUnit != null)
                        {
                            yield return new UnitGainScene(gameScene.ScoreSheet.TreasureUnit);
                        }
                        if(gameScene.ScoreSheet.TreasureIsExchanged)
                        {
                            var dialog = MessageDialog.Open("dialogue_charaget_over");
                            yield return dialog;
                        }
                        if(gameScene.ScoreSheet.JoinedUnit != null)
                        {
                            yield return new UnitGainScene(gameScene.ScoreSheet.JoinedUnit);
                        }

                        // The ending event plays only on Normal, only for level_10_5, and only
                        // while its event flag is still unset.
                        if(difficulty == Difficulty.Normal &&
                            level.symbol == "level_10_5" &&
                            !UserDataManager.Instance.BasicInfo.GetEventFlag(EventFlags.MainScenarioEnding))
                        {
                            yield return new ScenarioEventScene(EventFlags.MainScenarioEnding, "chapter10_ending");
                        }


                        var info = UserDataManager.Instance.StageClearInfos[level.symbol];
                        // Read after the win, so a ClearCount of exactly 1 means this was the
                        // first clear at this difficulty; later clears show no unlock dialogs.
                        if (info.GetLevelClearInfo(difficulty).ClearCount == 1)
                        {
                            // The next-level notice is limited to Normal and to chapters below 10.
                            if (difficulty == Difficulty.Normal && chapterNum < 10)
                            {
                                // 新マスの開放メッセージ 
                                var chapterRecords = PropertyManager.Instance.ChapterPropertySheet.Records;
                                var chapterProperty = chapterRecords[chapterNum];
                                int releasedChapterNum = chapterNum;
                                // Example: clearing the third level, index 2, releases index 3 in
                                // the same chapter; clearing levels[4] counts as the chapter's
                                // final level and releases index 0 of chapter chapterNum + 1.
                                int releasedLevelIndex = chapterProperty.levels.IndexOf(level.symbol) + 1;

                                // 現在のチャプターの最終レベルかチェック
                                var is_final = chapterProperty.levels[4] == level.symbol;
                                if(is_final)
                                {
                                    // 最大APが増えたことをダイアログで知らせる
                                    var dialog = MessageDialog.Open("info_maxAP_gain", UserDataManager.Instance.BasicInfo.MaxAP.ToString());
                                    yield return dialog;
                                    
                                    releasedChapterNum += 1;
                                    releasedLevelIndex = 0;
                                    
                                    // 次チャプターに移行する
                                    chapterNum = 0;
                                    // Setting chapterNum and the scroll position to 0 sends the
                                    // next level select back to its start, and chapterNum 0 also
                                    // triggers the chapter event check at the top of the loop.
                                    UserDataManager.Instance.BasicInfo.ChapterScrollPos = 0;
                                }
                                var releasedChapter = chapterRecords[releasedChapterNum];

                                var releasedLevel = PropertyManager.Instance.QuestPropertySheet.Records[releasedChapter.levels[releasedLevelIndex]];

                                var message = MessageManager.Instance.Messages[releasedChapter.messageLabel];

                                // The dialog is filled with the released chapter's first text as
                                // plain text and the released level's name.
                                var dialog2 = MessageDialog.Open("release_next_level", message.Texts[0].Tokens.ToPlainText(), releasedLevel.name);
                                yield return dialog2;
                            }

                            if (difficulty != Difficulty.Hell)
                            {
                                // 上位難易度に挑戦可能になりましたメッセージ
                                Difficulty dispDiff = (difficulty == Difficulty.Normal) ? Difficulty.Monster : Difficulty.Hell;
                                string release_diff = TweetButton.GetDifficultyText(dispDiff, isRichText: true);
                                var dialog = MessageDialog.Open("release_high_level", level.name, release_diff);
                                yield return dialog;
                            }
                        }

                        // リザルト画面でBGMが流れていたら止める
                        yield return SoundManager.Instance.StopBGM(1f);
                    }
                    // アプリを抜ける
                    else if(gameScene.ScoreSheet.Result == GameResult.AppRestart)
                    {
                        // AppRestart cancels the scene; the rest of this iteration still runs and
                        // the while condition then ends the loop.
                        this.Cancel();
                    }

                    // Win and loss paths both end here: home BGM restarts and the HUD hidden for
                    // the battle is shown again.
                    SoundManager.Instance.PlayBGM(MainScene.HomeBgmSymbol);

                    hud.gameObject.SetActive(true);
                }
            }

            // Runs whichever way the loop ended, freeing assets and leaving the background canvas
            // on for the home scene.
            yield return UnloadUnusedAssets();

            GlobalView.Instance.BGCanvas.gameObject.SetActive(true);
        }

        /// <summary>
        /// None and Quest return at once; otherwise the chosen screen repeats until it returns Back
        /// or an exit or restart result.
        /// </summary>
        IEnumerable<IAction> GachaOrShopPorcess(HomeScene.MenuResult targetScene)
        {
            if (targetScene == HomeScene.MenuResult.None || targetScene == HomeScene.MenuResult.Quest)
            {
                yield break;
            }

            var NextScene = targetScene;

            // Neither branch changes NextScene, so any other result from the screen reopens that
            // same screen.
            while (true)
            {
                // ガチャ
                if (NextScene == HomeScene.MenuResult.Gacha)
                {
                    var gachaScene = new GachaScene();
                    yield return gachaScene;

                    // 途中でセーブデータの復旧処理が入っていたらアプリを一度抜ける
                    if (gachaScene.Result == GachaScene.MenuResult.AppRestart)
                    {
                        // Restart also cancels MainScene, so the home loop stops after this flow
                        // returns.
                        Cancel();
                        break;
                    }
                    else if (gachaScene.Result == GachaScene.MenuResult.Back)
                    {
                        break;
                    }
                }


                // ショップ
                if (NextScene == HomeScene.MenuResult.Shop)
                {
                    var shopScene = new ShopScene(ShopScene.Mode.Default);
                    yield return shopScene;

                    if (shopScene.Result == ShopScene.MenuResult.Back)
                    {
                        break;
                    }
                    else if (shopScene.Result == ShopScene.MenuResult.AppExit)
                    {
                        Cancel();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts Resources.UnloadUnusedAssets and returns an action that completes once the
        /// AsyncOperation reports isDone, so callers that yield it wait for the unload.
        /// </summary>
        IAction UnloadUnusedAssets()
        {
            AsyncOperation unloading = Resources.UnloadUnusedAssets();
            return new Until(() => unloading.isDone);
        }

        IEnumerable<IAction> LoadBG()
        {
            yield return LoadAssetBundlesWithInfiniteRetry("ui/menu");
            var bgLoad = LoadAsset<GameObject>("ui/menu", "background");
            yield return bgLoad;
            // Parented under the background canvas that GameMainProcess later switches on and off.
            InstantiateGameObject(bgLoad.Result, GlobalView.Instance.BGCanvas.gameObject, "background");
        }

        IEnumerable<IAction> LoadFont()
        {
            yield return LoadAssetBundlesWithInfiniteRetry("ui/font");
            // Loads every font in the bundle; the result is not kept here, only the load is
            // awaited.
            var fontLoad = LoadAllAssets<Font>("ui/font");
            yield return fontLoad;
        }

        IEnumerable<IAction> LoadCommonHUD()
        {
            // Guard keeps the HUD to a single instance even if this method is yielded again.
            if(hud != null)
            {
                yield break;
            }

            var cancelProperty = PropertyManager.Instance.SEPropertySheet.Records["back"];
            var bundleList = new List<string>
            {
                "ui/menu",
                cancelProperty.assetBundle,
            };
            // Needs the menu bundle for the prefabs and the "back" SE bundle for the back sound.
            yield return LoadAssetBundlesWithInfiniteRetry(bundleList);

            var load = LoadAsset<GameObject>("ui/menu", "menu_base");
            yield return load;
            var obj = InstantiateGameObject(load.Result, GlobalView.Instance.UIRoot, "common_hud");
            hud = obj.GetComponent<CommonHUD>();

            load = LoadAsset<GameObject>("ui/menu", "menu_back");
            yield return load;
            InstantiateGameObject(load.Result, GlobalView.Instance.UIRoot, "backButton");
            // BackButton.Instance is set up only after its prefab has been instantiated;
            // OptionScene later subscribes to its OnClicked.
            yield return BackButton.Instance.SetUp();
        }

        #endregion
    }
}
