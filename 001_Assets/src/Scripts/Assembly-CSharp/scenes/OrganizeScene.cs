/*
 * Runs the party-organize screen that comes before a quest: it loads the UI, lets the player
 * rearrange or swap party members and switch between saved parties, then asks the server to begin
 * the quest. Main drives the whole screen as one coroutine. It stages light, camera and UI, loops
 * on the organize menu until a quest begins, the player backs out or a restart is needed, then
 * saves and puts the scene back. Event handlers from the organizer, menu, class filter and unit
 * list start smaller coroutines. These share the fields target, next, selectedClass, party and
 * characterChange, and the handlers check target and characterChange to avoid overlapping work.
 * After Main ends, Party holds the party that began the quest, or null when no quest was started.
 */
namespace Forest
{
    using Priratix;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public class OrganizeScene : SceneBase
    {
        private const string enterSE = "enter";
        private const string cancelSE = "back";
        private const string openSE = "open";
        private const string closeSE = "close";

        private QuestProperty levelInfo;
        private Difficulty difficulty;
        private Party party;
        private bool expBoost;
        private int chapter;
        private IAction characterChange;
        private PartyOrganizer partyOrganizer;
        private PartyOrganizeMenu partyOrganizeMenu;
        private CharacterSelect characterSelect;
        private string selectedClass;
        private GameObject levelViewRoot;
        private ClassFilter classFilter;
        private UnitListViewer unitListViewer;
        private UnitParameterViewer parameterViewer;
        private Vector3 prevCameraPos;
        private float prevCameraSize;
        /// <summary>
        /// Stays -1 unless the BeginQuestCommand succeeds, which sets it from the server result.
        /// </summary>
        private int captureIndex = -1;

        /// <summary>
        /// The chapter is taken from the chapter record whose level list contains this level's
        /// symbol; SingleOrDefault at both levels means the symbol is expected in at most one
        /// record and at most once within it.
        /// </summary>
        public OrganizeScene(QuestProperty levelInfo, Difficulty difficulty)
        {
            this.levelInfo = levelInfo;
            this.difficulty = difficulty;

            var chapters = PropertyManager.Instance.ChapterPropertySheet.Records;
            var chapterInfo
                = chapters.SingleOrDefault((q) => q.levels.SingleOrDefault((lv) => lv == levelInfo.symbol) != null);
            chapter = chapterInfo.chapter; 
        }

        public override string Name
        {
            get
            {
                return "Organize";
            }
        }

        public QuestProperty CurrentLevel
        {
            get
            {
                return levelInfo;
            }
        }

        public Party Party
        {
            get
            {
                return party;
            }
        }

        public bool ExpBoostIsEnabled
        {
            get
            {
                return expBoost;
            }
        }

        public int CaptureIndex
        {
            get
            {
                return captureIndex;
            }
        }

        public bool AppRestartRequestFlag
        {
            get
            {
                return appRestartReq;
            }
        }

        /// <summary>
        /// One viewer per party slot, found by the child names panel_0, panel_1 and so on under the
        /// organizer; UpdateLevelView reads the slot models from these.
        /// </summary>
        private List<UnitModelViewer> modelViewers;
        /// <summary>
        /// Level HUDs, one per slot, kept index-aligned with modelViewers.
        /// </summary>
        private List<NumericView> huds;
        /// <summary>
        /// Non-null while a character swap is in progress: target is the symbol of the slot being
        /// replaced, and OnCharacterSelect ignores taps until DeactivateCharacterSelect clears it.
        /// </summary>
        private UnitModelViewer targetViewer;
        private string target;
        /// <summary>
        /// Candidate replacement symbol chosen in the unit list; it is null when the focused unit
        /// is not owned and empty once a swap finishes or is cancelled.
        /// </summary>
        private string next;
        /// <summary>
        /// Set when party data changed, and forced true on exit when a party was kept, so Main
        /// saves before leaving.
        /// </summary>
        private bool dirty;
        private bool appRestartReq;
        /// <summary>
        /// The light and camera settings captured at the start are put back after the final
        /// fade-out, so scenes that come afterwards see their own setup again.
        /// </summary>
        protected override IEnumerable<IAction> Main()
        {
            var bgmSymbol = "stageSelect";
            var bgmProperty = PropertyManager.Instance.BGMPropertySheet.Records[bgmSymbol];
            var bundleList = new List<string>() { "ui/party_organize" };
            yield return LoadAssetBundlesWithInfiniteRetry(bundleList);
            IAction<GameObject> uiOnLive = LoadAsset<GameObject>("ui/veldanix", "nico_onlive");
            yield return uiOnLive;

            GameObject OnLiveUI = InstantiateGameObject(uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive");
            // The live UI starts hidden and is handed to VeldaNixManager; near the end of Main
            // that reference is set back to null.
            OnLiveUI.SetActive(false);
            VeldaNixManager.instance.NicoOnLive = OnLiveUI;
            dirty = false;

            yield return Throbber.Instance.Open();

            // 現在のlight状態を記録し、カメラ撮影向けの設定にしておく
            Light light = GlobalView.Instance.MainLight;
            Quaternion prevLightRot = light.transform.localRotation;
            Color prevLightColor = light.color;
            float prevLightIntensity = light.intensity;
            float prevShadowStrength = light.shadowStrength;
            Color prevAmbientColor = RenderSettings.ambientLight;

            light.transform.localRotation = Quaternion.Euler(45, 30, 0);
            light.color = new Color(1.0f, 0.95f, 0.85f);
            light.intensity = 1.1f;
            light.shadowStrength = 0.75f;
            RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.55f);

            Camera camera = GlobalView.Instance.MainCamera;
            Quaternion prevCameraRot = camera.transform.localRotation;
            prevCameraPos = camera.transform.localPosition;
            prevCameraSize = camera.orthographicSize;
            camera.orthographicSize = 75;

            var canvas = GlobalView.Instance.UIRoot;

            party = PartyGenerator.CreateCurrentParty();

            // パーティ編成に使うアセットをロードし、必要に応じてインスタンスを作る
            var prefabLoading = LoadAllAssets<GameObject>("ui/party_organize");
            yield return prefabLoading;

            // Prefabs are looked up by name, so names in the bundle must be unique; ToDictionary
            // throws on a duplicate key.
            var prefabs = prefabLoading.Result.ToDictionary(o => o.name);

            var partyOrganizerObj = InstantiateGameObject(prefabs["PartyOrganizer"], null, "PartyOrganizer");
            partyOrganizer = partyOrganizerObj.GetComponent<PartyOrganizer>();
            // Taps on a party model go to OnCharacterSelect, but input stays off until the menu
            // loop turns it on.
            partyOrganizer.OnSelectCharacter += OnCharacterSelect;
            partyOrganizer.InputEnabled = false;

            var partyOrganizeMenuObj = InstantiateGameObject(prefabs["PartyOrganizeMenu"], canvas, "PartyOrganizeMenu");
            partyOrganizeMenu = partyOrganizeMenuObj.GetComponent<PartyOrganizeMenu>();
            partyOrganizeMenuObj.transform.SetAsFirstSibling();

            var gameStartConfirm = InstantiateGameObject(prefabs["unit_information_check1"], canvas, "gameStartConfirm")
                .GetComponent<GameStartConfirm>();

            var boostStartConfirm = InstantiateGameObject(prefabs["unit_information_check2"], canvas, "boostStartConfirm")
                .GetComponent<BoostStartConfirm>();

            yield return partyOrganizer.Setup(party, party.Members.Select((item) => item.Property.symbol));
            yield return new CoroutineProcessor(SetupLevelView());

            BackButton.Instance.gameObject.SetActive(true);

            // Called here only for its side effect of swapping princess members for Princess
            // instances; its pass or fail result is checked again when the player presses OK.
            VerifyParty();

            var records = PropertyManager.Instance.SEPropertySheet.Records;
            yield return records[enterSE].LoadAssetWithAppend(this);
            yield return records[cancelSE].LoadAssetWithAppend(this);
            yield return records[openSE].LoadAssetWithAppend(this);
            yield return records[closeSE].LoadAssetWithAppend(this);
            yield return records["unit_focus1"].LoadAssetWithAppend(this);
            yield return records["unit_focus2"].LoadAssetWithAppend(this);

            var menuLoad = LoadAsset<GameObject>("ui/party_organize", "menu_team_edit");

            var filterLoad = LoadAsset<GameObject>("ui/menu", "classFilter");

            var listLoad = LoadAsset<GameObject>("ui/menu", "UnitList");

            var unitViewerLoad = LoadAsset<GameObject>("ui/menu", "unit_information");

            // The four UI assets load in parallel, and And waits until all of them have finished.
            yield return new And(unitViewerLoad, listLoad, filterLoad, menuLoad);

            var class_filter = InstantiateGameObject(filterLoad.Result, GlobalView.Instance.UIRoot, "filter");
            classFilter = class_filter.GetComponent<ClassFilter>();
            classFilter.interactable = false;

            var characterSelectObject = InstantiateGameObject(menuLoad.Result, GlobalView.Instance.UIRoot, "characterSelect");
            characterSelect = characterSelectObject.GetComponent<CharacterSelect>();

            var unitList = InstantiateGameObject(listLoad.Result, GlobalView.Instance.UIRoot, "unitList");
            unitListViewer = unitList.gameObject.GetComponentInChildren<UnitListViewer>();

            var parameter_view = InstantiateGameObject(unitViewerLoad.Result, GlobalView.Instance.UIRoot, "infrmation");
            parameterViewer = parameter_view.GetComponent<UnitParameterViewer>();

            // Fixed sibling indices layer the character-select panel, parameter view, unit list
            // and class filter in that order, so later ones draw on top.
            characterSelect.transform.SetSiblingIndex(3);
            parameterViewer.transform.SetSiblingIndex(4);
            unitListViewer.transform.parent.SetSiblingIndex(5);
            class_filter.transform.SetSiblingIndex(6);

            // These panels stay hidden until ActivateCharacterSelect shows them for a swap.
            characterSelect.gameObject.SetActive(false);
            parameterViewer.gameObject.SetActive(false);
            unitListViewer.transform.parent.gameObject.SetActive(false);
            class_filter.gameObject.SetActive(false);

            classFilter.OnChanged += this.OnChangeFilter;

            unitListViewer.OnChanged += this.OnChangedCharacter;

            yield return unitListViewer.Setup(this, selectedClass, null, true, 44);

            yield return bgmProperty.LoadWithAppend(this);
            SoundManager.Instance.PlayBGM(bgmSymbol);
            yield return Throbber.Instance.Close();
            yield return Fade.In();

            // チュートリアルイベント

            yield return new CoroutineProcessor(ScenarioEvent.Tutorial_TeamEdit());

            // back is set from the back button and never reset, so after one click the next Back
            // result ends the loop instead of returning to the menu.
            var back = false;
            Action backAction = () => back = true;
            BackButton.Instance.OnClicked += backAction;
            partyOrganizeMenu.OnNextParty += this.SetNextParty;
            partyOrganizeMenu.OnPrevParty += this.SetPrevParty;

            PartyOrganizeMenu.MenuResult result;
            while (true)
            {
                partyOrganizeMenu.Reset();
                partyOrganizer.InputEnabled = true;
                partyOrganizeMenu.interactable = true;
                // Waits for either a menu choice or the back flag; Or completes on whichever
                // finishes first.
                yield return new Or(partyOrganizeMenu, new Until(() => back));
                result = partyOrganizeMenu.Result;
                partyOrganizer.InputEnabled = false;
                partyOrganizeMenu.interactable = false;

                if (result == PartyOrganizeMenu.MenuResult.OK)
                {
                    // Starting requires a princess in the party; without one a notice is shown and
                    // the menu opens again.
                    if (!VerifyParty())
                    {
                        var notice = MessageDialog.Open("princess_empty_notice");
                        yield return notice;
                        continue;
                    }
                }
                else  // result == PartyOrganizeMenu.MenuResult.Back
                {
                    // Any non-OK result clears party, so if the loop then exits, Party reports
                    // that no quest was started.
                    party = null;
                    if (back)
                    {
                        break;
                    }
                    continue;
                }

                gameStartConfirm.Open(chapter, levelInfo.symbol, difficulty);
                yield return gameStartConfirm;

                if (gameStartConfirm.Result == GameStartConfirm.MenuResult.Cancel)
                {
                    continue;
                }

                // Boost needs the jem cost from the boost record; when the player has at least
                // that many magic jems a second confirm is shown, and otherwise a shop prompt
                // appears instead.
                if (gameStartConfirm.Result == GameStartConfirm.MenuResult.Boost)
                {
                    var property = PropertyManager.Instance.JemCostPropertySheet.Records["boost"];
                    if (property.jemCost <= UserDataManager.Instance.BasicInfo.NumberOfMagicJems)
                    {
                        boostStartConfirm.Open(chapter, levelInfo.symbol, difficulty);
                        yield return boostStartConfirm;

                        if (boostStartConfirm.Result == BoostStartConfirm.MenuResult.Cancel)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // ジェムが足りない時
                        var guidePopup = MessageDialog.Open("shop_jump");
                        yield return guidePopup;
                        // Result 0 is the shop choice in the prompt; any other answer just returns
                        // to the menu.
                        if (guidePopup.Result == 0)
                        {
                            // ショップに遷移する
                            BackButton.Instance.OnClicked -= backAction;
                            partyOrganizer.InputEnabled = false;
                            yield return Fade.Out(Color.black);
                            this.levelViewRoot.SetActive(false);
                            partyOrganizer.gameObject.SetActive(false);
                            partyOrganizeMenu.gameObject.SetActive(false);
                            BackButton.Instance.gameObject.SetActive(false);

                            var shop = new ShopScene(ShopScene.Mode.Default);
                            yield return shop;
                            if (shop.Result == ShopScene.MenuResult.AppExit)
                            {
                                // An app-exit result from the shop ends organizing with no party
                                // and raises the restart flag for the caller.
                                appRestartReq = true;
                                party = null;
                                break;
                            }
                            levelViewRoot.SetActive(true);
                            partyOrganizer.gameObject.SetActive(true);
                            partyOrganizeMenu.gameObject.SetActive(true);
                            BackButton.Instance.gameObject.SetActive(true);
                            yield return Fade.In();
                            BackButton.Instance.OnClicked += backAction;
                        }
                        // Even after a successful shop visit the player returns to the menu and
                        // must confirm the start again.
                        continue;
                    }
                    // Boost is enabled only when the player has enough jems and the boost confirm
                    // was not cancelled; a normal start clears it.
                    expBoost = true;
                }
                else
                {
                    expBoost = false;
                }

                // The server receives members by shortName together with level, difficulty and the
                // boost flag.
                var beginQuest = NetworkCommandHelper.ExecuteCommand(
                    () => new BeginQuestCommand(
                        party.Members.Select((m) => m.Property.shortName),
                        this.levelInfo,
                        this.difficulty,
                        this.expBoost,
                        false,
                        false
                        ));

                yield return beginQuest;

                // Success records the capture index and leaves the loop; a result that means a
                // restart leaves with party null, and any other failure goes around the loop
                // again.
                if (beginQuest.Result.ResultCode == NetworkResult.Success)
                {
                    this.captureIndex = beginQuest.Result.CaptureIndex;
                    break;
                }
                if (beginQuest.Result.ResultCode.MeansThatAppShouldRestart())
                {
                    appRestartReq = true;
                    party = null;
                    break;
                }
            }

            BackButton.Instance.OnClicked -= backAction;

            var bgm = SoundManager.Instance.CurrentBGM;
            if (bgm != null)
            {
                bgm.Stop();
            }

            // A party that began a quest always triggers a save, even if nothing was edited.
            if (party != null)
            {
                dirty = true;
            }

            if (dirty)
            {
                yield return SaveDataManager.Instance.Save();
            }
            yield return Fade.Out(Color.black);

            /* 使った物を確実に開放して戻る */
            VeldaNixManager.instance.NicoOnLive = null;

            light.transform.localRotation = prevLightRot;
            light.color = prevLightColor;
            light.intensity = prevLightIntensity;
            light.shadowStrength = prevShadowStrength;
            RenderSettings.ambientLight = prevAmbientColor;
            camera.transform.localPosition = prevCameraPos;
            camera.transform.localRotation = prevCameraRot;
            camera.orthographicSize = prevCameraSize;

            // Waits for any swap or party-change coroutine still running, so it does not act on
            // objects after the scene is left.
            if (characterChange != null)
            {
                yield return new Until(() => characterChange.IsFinished);
            }

            // Waits for the stopped BGM to really finish playing before Main returns.
            if (bgm != null)
            {
                yield return new Until(() => !bgm.IsPlaying());
            }
        }

        /// <summary>
        /// Returns false as soon as no member has the class symbol princess. Otherwise each
        /// princess slot is replaced by a new Princess that copies Property and Level and sets Hp
        /// to its own max HP, and the method returns true. The loop reads Party.NumberOfMembers
        /// slots, so Members must have at least that many entries.
        /// </summary>
        private bool VerifyParty()
        {
            var ok = party.Members.Any((member) => member.Property.Class.symbol == "princess");
            if (!ok)
            {
                return false;
            }
            for (int i = 0; i < Party.NumberOfMembers; ++i)
            {
                var member = party.Members[i];
                if (member.Property.Class.symbol != "princess")
                {
                    continue;
                }
                var princess = new Princess();
                princess.Property = member.Property;
                princess.Level = member.Level;
                princess.Hp = princess.Status.MaxHp;
                party.Members[i] = princess;
            }
            return true;
        }

        /// <summary>
        /// Only starts a swap when none is in progress: target is null, the select panel is
        /// inactive, and any earlier characterChange has finished. The tapped model supplies target
        /// and its class, which becomes the filter's starting class, and next starts as target
        /// itself.
        /// </summary>
        private void OnCharacterSelect(GameObject gameObject)
        {
            if (target != null)
            {
                return;
            }
            if (!characterSelect || !characterSelect.gameObject.activeSelf)
            {
                if (characterChange == null || characterChange.IsFinished)
                {
                    targetViewer = gameObject.GetComponent<UnitModelViewer>();
                    target = targetViewer.TargetUnit.Property.symbol;
                    selectedClass = PropertyManager.Instance.UnitPropertySheet.Records[this.target].Class.symbol;
                    next = this.target;
                    characterChange = new CoroutineProcessor(ChangeCharacterProcess());
                }
            }
        }

        /// <summary>
        /// Opens the selection UI and waits for OK or Cancel, then writes the choice into the
        /// current party's stored symbol array. If next is already in the party the two slots trade
        /// places, for example [A,B,C] with target A and next C gives [C,B,A]. If next is not in
        /// the party it takes target's slot, for example next D gives [D,B,C]. After a change the
        /// party is rebuilt from stored data and the models are refreshed.
        /// </summary>
        private IEnumerable<IAction> ChangeCharacterProcess()
        {
            yield return new CoroutineProcessor(ActivateCharacterSelect());

            classFilter.interactable = true;

            characterSelect.Setup();

            yield return new Until(() => characterSelect.IsFinished);

            if (characterSelect.Result == CharacterSelect.State.Cancel)
            {
                next = string.Empty;
            }
            // OK with an empty or null next changes nothing and plays no sound.
            if (characterSelect.Result == CharacterSelect.State.Ok && !string.IsNullOrEmpty(next))
            {
                var currentParty = UserDataManager.Instance.Parties[UserDataManager.Instance.BasicInfo.CurrentPartyID];
                if (this.IsPartyMember(next))
                {
                    var index = Array.IndexOf(currentParty.Members, this.target);
                    var index2 = Array.IndexOf(currentParty.Members, this.next);
                    // Picking the same unit gives equal indices, so no swap is made and dirty
                    // stays unchanged.
                    if (index != index2)
                    {
                        var t = currentParty.Members[index];
                        var t2 = currentParty.Members[index2];
                        currentParty.Members[index] = t2;
                        currentParty.Members[index2] = t;
                        dirty = true;
                    }
                }
                else
                {
                    var index = Array.IndexOf(currentParty.Members, this.target);
                    currentParty.Members[index] = this.next;
                    dirty = true;
                }
                this.party = PartyGenerator.CreateCurrentParty();
                yield return partyOrganizer.UpdateModels(party, party.Members.Select((item) => item.Property.symbol));
                SoundManager.Instance.PlaySE(enterSE);
            }
            else if (characterSelect.Result == CharacterSelect.State.Cancel)
            {
                SoundManager.Instance.PlaySE(cancelSE);
            }
            // next is cleared in every outcome, so the following swap starts from a clean value.
            next = string.Empty;

            yield return new CoroutineProcessor(DeactivateCharacterSelect());
        }

        private bool IsPartyMember(string targetSymbol)
        {
            return this.party.Members.FirstOrDefault(item => item.Property.symbol == targetSymbol) != null;
        }

        private void IncrementStageTryCount(string levelName, Difficulty difficulty)
        {
            Dictionary<string, StageClearInfo> stageClearInfos = UserDataManager.Instance.StageClearInfos;
            stageClearInfos.IncrementStageTryCount(levelName, difficulty);
        }

        /// <summary>
        /// Ignores a filter being turned off and a reselection of the current class. Otherwise it
        /// locks the filter and back button, shows the throbber, and rebuilds the list in a
        /// coroutine that is not waited on; ChangeFilterProcess unlocks them when done.
        /// </summary>
        private void OnChangeFilter(string classSymbol, bool statement)
        {
            if (statement == false || classSymbol == selectedClass)
            {
                return;
            }
            this.selectedClass = classSymbol;
            classFilter.interactable = false;
            BackButton.Instance.Button.interactable = false;
            Throbber.Instance.Open();
            new CoroutineProcessor(ChangeFilterProcess(classSymbol));
        }

        private IEnumerable<IAction> ChangeFilterProcess(string classSymbol)
        {
            // Focuses the first unit of the new class's sorted list, so next and the parameter
            // view match the new list right away.
            var target = UnitListViewer.GetSortedUnitList(classSymbol).First();
            OnChangedCharacter(target.symbol);
            yield return unitListViewer.Setup(this, classSymbol, null, true, 32);
            Throbber.Instance.Close();
            BackButton.Instance.Button.interactable = true;
            classFilter.interactable = true;

            SoundManager.Instance.PlaySE(enterSE);
        }

        /// <summary>
        /// Owned units become the candidate and enable OK. Units the player does not own show only
        /// their class information, set next to null and disable OK, so they can never be swapped
        /// in.
        /// </summary>
        private void OnChangedCharacter(string unitSymbol)
        {
            if (UserDataManager.Instance.Units.ContainsKey(unitSymbol))
            {
                SoundManager.Instance.PlaySE("unit_focus2");
                this.next = unitSymbol;
                parameterViewer.SetUnit(UserDataManager.Instance.Units[unitSymbol], UnitParameterViewer.TextMode.None);
                characterSelect.OkButton.interactable = true;
            }
            else
            {
                SoundManager.Instance.PlaySE("unit_focus1");
                this.next = null;
                parameterViewer.SetUnit(PropertyManager.Instance.UnitPropertySheet.Records[unitSymbol].Class.symbol);
                characterSelect.OkButton.interactable = false;
            }
        }

        /// <summary>
        /// Hides the menu, back button and level HUDs, builds the filter and unit list around the
        /// current class and target, and shows the select panels. It then plays the In animation
        /// while the camera glides and zooms toward the tapped model.
        /// </summary>
        private IEnumerable<IAction> ActivateCharacterSelect()
        {
            partyOrganizeMenu.gameObject.SetActive(false);
            BackButton.Instance.Button.gameObject.SetActive(false);
            this.levelViewRoot.SetActive(false);
            classFilter.interactable = false;
            classFilter.Setup(selectedClass);

            yield return unitListViewer.Setup(this, selectedClass, this.target, true, 32);
            characterSelect.gameObject.SetActive(true);
            parameterViewer.gameObject.SetActive(true);
            unitListViewer.transform.parent.gameObject.SetActive(true);
            classFilter.gameObject.SetActive(true);

            var animator = characterSelect.gameObject.GetComponent<Animator>();
            animator.Play("In");
            // Finishes once the animator's base layer reaches the InWait state that follows In.
            var animation = new Until(() => animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.InWait"));

            var camera = GlobalView.Instance.MainCamera;
            var begin = camera.transform.position;
            // The camera's end point is its current world position plus the tapped model's world
            // position plus a (32,0,-32) offset, reached in 0.8 seconds with deceleration.
            var end = camera.transform.position + targetViewer.gameObject.transform.position + new Vector3(32, 0, -32);
            var move = new Interpolation<Vector3>(begin, end, 0.8f, InterpolationAlgorithms.Vector3Decel,
                (t) => camera.transform.position = t);

            var beginSize = camera.orthographicSize;
            var endSize = 58;
            var zoomIn = new Interpolation<float>(beginSize, endSize, 0.8f, InterpolationAlgorithms.FloatDecel,
                (t) => camera.orthographicSize = t);

            SoundManager.Instance.PlaySE(enterSE);
            // The animation, the zoom to size 58 and the move all run together, and this waits for
            // all three.
            yield return new And(animation, zoomIn, move);
        }

        /// <summary>
        /// Reverses ActivateCharacterSelect: it plays Out and brings the camera's local position
        /// back to the value saved in Main, and the orthographic size back to 75, the
        /// organize-screen value set in Main.
        /// </summary>
        private IEnumerable<IAction> DeactivateCharacterSelect()
        {
            parameterViewer.gameObject.SetActive(false);
            unitListViewer.transform.parent.gameObject.SetActive(false);
            classFilter.gameObject.SetActive(false);

            var animator = characterSelect.gameObject.GetComponent<Animator>();
            animator.Play("Out");
            var animation = new Until(() => animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.OutWait"));

            var camera = GlobalView.Instance.MainCamera;
            var begin = camera.transform.localPosition;
            var end = prevCameraPos;
            var move = new Interpolation<Vector3>(begin, end, 0.8f, InterpolationAlgorithms.Vector3Decel,
                (t) => camera.transform.localPosition = t);

            var beginSize = camera.orthographicSize;
            var endSize = 75;
            var zoomOut = new Interpolation<float>(beginSize, endSize, 0.8f, InterpolationAlgorithms.FloatDecel,
                (t) => camera.orthographicSize = t);

            // The level view is rebuilt before the camera moves back, so that HUD values reflect
            // any swapped member.
            yield return new CoroutineProcessor(SetupLevelView());
            yield return new And(animation, zoomOut, move);

            // HUD positions are projected through the camera, so they are computed again once the
            // camera has returned, and only then shown.
            this.levelViewRoot.SetActive(true);
            UpdateLevelView();
            // Clearing target allows OnCharacterSelect to start a new swap.
            target = null;
            BackButton.Instance.Button.gameObject.SetActive(true);
            characterSelect.gameObject.SetActive(false);
            partyOrganizeMenu.gameObject.SetActive(true);
        }

        private void SetNextParty()
        {
            // Party switching is blocked while a swap or an earlier party change is still running.
            if (characterChange == null || characterChange.IsFinished)
            {
                var nextPartyID = UserDataManager.Instance.BasicInfo.CurrentPartyID + 1;
                // Wraps past the last party back to the first; if NumberOfParties were 5, ID 4
                // goes to 0.
                ChangeParty(nextPartyID % Forest.Party.NumberOfParties);
            }
        }

        private void SetPrevParty()
        {
            if (characterChange == null || characterChange.IsFinished)
            {
                // NumberOfParties is added before the modulo because C# % keeps a negative sign;
                // with 5 parties, ID 0 goes to (0 - 1 + 5) % 5 = 4.
                var nextPartyID = UserDataManager.Instance.BasicInfo.CurrentPartyID - 1 + Forest.Party.NumberOfParties;
                ChangeParty(nextPartyID % Forest.Party.NumberOfParties);
            }
        }

        /// <summary>
        /// Selecting the already current party does nothing. Otherwise it rebuilds the party from
        /// the new ID and keeps the model refresh in characterChange, so other switches and swaps
        /// wait for it.
        /// </summary>
        private void ChangeParty(int index)
        {
            if (UserDataManager.Instance.BasicInfo.CurrentPartyID == index)
            {
                return;
            }

            UserDataManager.Instance.BasicInfo.CurrentPartyID = index;
            this.party = PartyGenerator.CreateCurrentParty();
            characterChange = new CoroutineProcessor(ModelUpdate());
            partyOrganizeMenu.UpdateTeamNumber();
            dirty = true;
        }

        private IEnumerable<IAction> ModelUpdate()
        {
            yield return partyOrganizer.UpdateModels(party, party.Members.Select((item) => item.Property.symbol));
            yield return new CoroutineProcessor(SetupLevelView());
        }

        /// <summary>
        /// Builds the slot viewer list and HUDs only on the first call, loading the UnitLevel
        /// prefab at that point, and then refreshes the HUDs on every call. The HUD root is made
        /// first sibling so it draws beneath the other UI.
        /// </summary>
        private IEnumerable<IAction> SetupLevelView()
        {
            if (modelViewers == null)
            {
                modelViewers = new List<UnitModelViewer>(Party.NumberOfMembers);
                for (var i = 0; i < Party.NumberOfMembers; ++i)
                {
                    var child = partyOrganizer.transform.FindChild("panel_" + i);
                    modelViewers.Add(child.GetComponent<UnitModelViewer>());
                }
            }

            if (levelViewRoot == null)
            {
                var viewLoad = LoadAsset<GameObject>("ui/party_organize", "UnitLevel");
                yield return viewLoad;
                huds = new List<NumericView>(Party.NumberOfMembers);
                levelViewRoot = CreateGameObject(GlobalView.Instance.UIRoot, "levelView");
                levelViewRoot.transform.SetAsFirstSibling();
                for (var i = 0; i < Party.NumberOfMembers; ++i)
                {
                    var unitLevelView = InstantiateGameObject(viewLoad.Result, levelViewRoot, "LevelView");
                    huds.Add(unitLevelView.GetComponent<NumericView>());
                }
            }
            UpdateLevelView();
        }

        /// <summary>
        /// Places each slot's HUD at the screen projection of its model, with z raised by 10, and
        /// shows the unit's level. The level is copied into a local so the callback returns the
        /// value read at this update. Color comes from the player's own unit record, so every slot
        /// unit must exist in UserDataManager.Units.
        /// </summary>
        private void UpdateLevelView()
        {
            for (var i = 0; i < Party.NumberOfMembers; ++i)
            {
                var clientPoint = modelViewers[i].transform.position;
                var screenPoint = GlobalView.WorldToScreenPoint(clientPoint);
                huds[i].transform.position = new Vector3(screenPoint.x, screenPoint.y, screenPoint.z + 10);
                var unit = modelViewers[i].TargetUnit;
                var unitLevel = unit.Level;
                huds[i].SetValue(() => unitLevel);
                var coloring = huds[i].GetComponent<UnitLevelColor>();
                coloring.UpdateColor(UserDataManager.Instance.Units[unit.Property.symbol]);
            }
        }
    }
}
