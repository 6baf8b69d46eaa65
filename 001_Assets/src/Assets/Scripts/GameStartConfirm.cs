/*
 * Shows the confirmation window before an adventure starts. Open fills in the cost text, the quest
 * name, the plate for the chosen difficulty and the three clear stars, then plays the "In"
 * animation. A button click stores the result, disables all buttons and plays "Out". IsFinished
 * needs both a stored result and the animator reaching the OutWait state, so callers wait for the
 * close animation, after which Update hides the object. Awake wires the buttons with labels from
 * message pages, maps plates to difficulties in order, and starts the window hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using Priratix;

namespace Forest
{
    /// <summary>
    /// 冒険開始前の確認
    /// </summary>
    public class GameStartConfirm : MonoBehaviour, IAction, IAction<GameStartConfirm.MenuResult>
    {
        /// <summary>
        /// ブースト状態まで含める
        /// </summary>
        public enum MenuResult
        {
            None,
            Ok,
            Cancel,
            Boost,
        }

        /// <summary>
        /// OKボタン
        /// </summary>
        [SerializeField]
        Button okButton;

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        [SerializeField]
        Button cancelButton;

        /// <summary>
        /// 魔石を使用して冒険を強化するボタン
        /// </summary>
        [SerializeField]
        Button superButton;

        /// <summary>
        /// 表示、非表示アニメーター
        /// </summary>
        [SerializeField]
        Animator windowAnimator;

        [SerializeField]
        List<SpriteSwitcher> starSprites;

        [SerializeField]
        List<GameObject> difficultyPlates;

        [SerializeField]
        Text introduction;

        //☆★それぞれの難易度ごとのオブジェクトのTuple
        Dictionary<Difficulty, Tuple<GameObject, Text>> difficultyObjects;


        /// <summary>
        /// 結果を取得する
        /// </summary>
        public MenuResult Result { get; private set; }

        /// <summary>
        /// 終了しているかどうか
        /// </summary>
        public bool IsFinished
        {
            get
            {
                // Only the base layer state is checked; "Base Layer.OutWait" is the state the
                // window must reach after "Out" for the menu to count as done.
                var info = windowAnimator.GetCurrentAnimatorStateInfo(0);
                return Result != MenuResult.None
                    && info.fullPathHash == Animator.StringToHash("Base Layer.OutWait");
            }
        }

        /// <summary>
        /// 冒険開始前の確認を開く
        /// </summary>
        /// <param name="chapter">章</param>
        /// <param name="level">レベル</param>
        /// <param name="difficulty">難易度</param>
        public void Open(int chapter, string level, Difficulty difficulty)
        {
            // 状態をリセットする
            Result = MenuResult.None;

            // ボタンの状態をセットする
            SetButtonState(true);

            // テキストを変更する
            var quest = PropertyManager.Instance.QuestPropertySheet.Records[level];
            var message = MessageManager.Instance.Messages["game_start_confirm"];

            // The first text of the message gets the quest's cost for the chosen difficulty
            // inserted as its token value.
            introduction.text = message.Texts[0].Tokens.ToRichText(quest.Cost(difficulty).ToString());

            // オブジェクトをアクティブにして明るさを変更する
            difficultyObjects[difficulty].Item2.text = quest.name;
            // Only the plate for the chosen difficulty stays active; the quest name was written
            // into that plate's label just before.
            foreach (var pair in difficultyObjects)
            {
                pair.Value.Item1.SetActive(pair.Key == difficulty);
            }

            // A quest with no clear record shows all three stars off.
            int starMask = 0;
            if(UserDataManager.Instance.StageClearInfos.ContainsKey(quest.symbol))
            {
                var clearInfo = UserDataManager.Instance.StageClearInfos[quest.symbol];
                starMask = clearInfo.GetLevelClearInfo(difficulty).StarMask;
            }
            // Each star reads one bit of the mask: a mask of 5 (binary 101) lights the first and
            // third stars and leaves the second off.
            starSprites[0].Set(( 0 < ( starMask & 1 ) ) ? 1 : 0);
            starSprites[1].Set(( 0 < ( starMask & 2 ) ) ? 1 : 0);
            starSprites[2].Set(( 0 < ( starMask & 4 ) ) ? 1 : 0);

            // Sortingの都合
            gameObject.transform.SetAsLastSibling();
            // Made active before playing "In", because Awake and Update leave the window inactive
            // while it is closed.
            gameObject.SetActive(true);
            windowAnimator.Play("In");

            // 開けるSE
            SoundManager.Instance.PlaySE("open");
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        public void Close()
        {
            // 閉じる
            windowAnimator.Play("Out");

            // 閉じるSE
            SoundManager.Instance.PlaySE("close");
        }

        void Update()
        {
            if (IsFinished)
            {
                // Hides the window once the close animation reaches OutWait, which keeps
                // IsFinished readable until then.
                gameObject.SetActive(false);
            }
        }

        void Awake()
        {
            
            // The second text of the same message holds the button labels, selected by page index
            // below.
            Message message = MessageManager.Instance.Messages["game_start_confirm"];
            LinkedList<Token> shopTexts = message.Texts[1].Tokens; // 1: 店舗名

            // ボタン
            var okCallback = new ButtonCallback<MenuResult>{ Parameter = MenuResult.Ok };
            okCallback.OnClicked += OnClicked;
            okButton.onClick.AddListener(okCallback.Callback);
            // Page 2 labels OK, page 1 labels Cancel and page 0 labels the boost button.
            SetButtonText(okButton.transform, shopTexts.GetPage(2).ToPlainText()); // 2：はい
            var cancelCallback = new ButtonCallback<MenuResult>{ Parameter = MenuResult.Cancel };
            cancelCallback.OnClicked += OnClicked;
            cancelButton.onClick.AddListener(cancelCallback.Callback);
            SetButtonText(cancelButton.transform, shopTexts.GetPage(1).ToPlainText()); // 1: いいえ
            var boostCallback = new ButtonCallback<MenuResult>{ Parameter = MenuResult.Boost };
            boostCallback.OnClicked += OnClicked;
            superButton.onClick.AddListener(boostCallback.Callback);
            SetButtonText(superButton.transform, shopTexts.GetPage(0).ToPlainText()); // 0: 魔法石を使用する

            //☆そのみると難易度とObjectの対応の登録
            var difficulty = new[]{ Difficulty.Normal, Difficulty.Hard, Difficulty.Hell };
            // Plates are assigned in list order to Normal, Hard and Hell, so difficultyPlates must
            // be in that order and hold no more than three entries.
            var num = 0; // 三回ぶん回しましょう
            difficultyObjects = new Dictionary<Difficulty, Tuple<GameObject, Text>>( 3 );
            foreach(var plate in difficultyPlates )
            {
                var levelName = plate.transform.FindChild("txt_stagename").GetComponent<Text>();
                var levelInfo = new Tuple<GameObject, Text>( plate, levelName );

                difficultyObjects.Add(difficulty[num], levelInfo);
                num++;
            }

            // アニメーター
            windowAnimator = transform.FindChild("window").GetComponent<Animator>();

            // 完了していない状態にしておく
            Result = MenuResult.None;
            // Buttons stay disabled until Open enables them. The animator field was also just
            // replaced with the one on the "window" child.
            SetButtonState(false);

            // Starts hidden until Open activates it.
            gameObject.SetActive(false);
        }

        void SetButtonText(Transform transform, string text)
        {
            // A button without a "text" child keeps its existing label.
            var obj = transform.FindChild("text");
            if (obj != null)
            {
                var self = obj.gameObject;
                var str = self.GetComponent<Text>();
                str.text = text;
            }
        }
            

        void OnClicked(MenuResult result)
        {
            // Buttons are disabled straight away, so a second click cannot overwrite the result
            // during the close animation.
            Result = result;
            SetButtonState(false);

            switch(result)
            {
            case MenuResult.Ok:
                SoundManager.Instance.PlaySE("enter");
                break;
            case MenuResult.Boost:
                SoundManager.Instance.PlaySE("enter");
                break;
            case MenuResult.Cancel:
                SoundManager.Instance.PlaySE("back");
                break;
            }

            Close();
        }

        void SetButtonState( bool state )
        {
            // Switches the Button components off, which stops them reacting to clicks, rather than
            // changing their interactable look.
            okButton.enabled = state;
            cancelButton.enabled = state;
            superButton.enabled = state;
        }

    }
}
