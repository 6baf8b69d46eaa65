/*
 * Builds a scrolling list of chapter buttons and raises OnSelectedListItem with the 1-based
 * chapter number of a clicked item. Setup runs a coroutine that grows the list to the number of
 * open chapters, writes each item's number, title and new marker, then measures the layout to
 * decide whether scrolling, the mask and the scrollbar are needed. Each list item owns the
 * callback at the same position in callbacks, so item order and callback order must stay aligned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using Priratix;

namespace Forest
{
	public class
		ChapterList : MonoBehaviour
	{
		public event System.Action<int> OnSelectedListItem;

		public IAction
			Setup()
		{
			return new CoroutineProcessor( SetupProcess() );
		}

		public bool
			interactable 
		{
			get
			{
				CanvasGroup group = this.GetComponent<CanvasGroup>();
				return group.interactable;
			}
			set
			{
				CanvasGroup group = this.GetComponent<CanvasGroup>();
				group.interactable = value;
			}
		}

		public static IEnumerable<Transform>
			RootHierarchy( Transform self )
		{
			// Yields the given transform first, then each parent up to the root.
			Transform current = self;
			while( current != null ){
				yield return current;
				current = current.parent;
			}
		}

		public void
			SetButtonState( bool state )
		{
			foreach( Transform t in list.transform ){
				Button b = t.GetComponent<Button>();
				b.enabled = state;
			}
		}

		public float
			GetScrollPosition() 
		{
			ScrollRect scroll = this.gameObject.GetComponent<ScrollRect>();
			return scroll.verticalNormalizedPosition;
		}

		void
			Update()
		{
		}

		IEnumerable<IAction>
			SetupProcess()
		{
			//  1章クリア数から、表示する章の数を決定する
			int openChapterCount = UserDataManager.Instance.StageClearInfos.CountClearedChapters( Difficulty.Normal );
			// One chapter beyond those cleared is opened, kept between 1 and 10: 0 cleared shows
			// 1, 3 cleared shows 4, 12 cleared shows 10.
			openChapterCount = Utility.Clamp( openChapterCount+1, 1, 10 );

			// Items are only ever added here, never removed, so the list keeps its largest size
			// across calls.
			if( list.transform.childCount < openChapterCount ){
				AddItems( openChapterCount - list.transform.childCount );
			}

			// リストに表示方法
			PropertySheetRecordList<int, ChapterProperty> chapters = PropertyManager.Instance.ChapterPropertySheet.Records;
			for( int index = 0; index < openChapterCount; index ++ ){
				// Chapters are numbered from 1, so list position 0 carries chapter 1.
				callbacks[index].@Parameter = index + 1;
			}

			// 開いている章の件数分リストを開く
			int count = 0;
			foreach( Transform t in list.transform ){
				int chapter = callbacks[count].Parameter;
				ChapterProperty chapterProperty = chapters [chapter];

				Message msg = MessageManager.Instance.Messages[chapterProperty.messageLabel];

				Text text = t.transform.Find("txt_chapter_number").GetComponent<Text>();
				text.text = msg.ScenarioNumber().Tokens.ToPlainText();

				text = t.transform.Find("txt_chapter_title").GetComponent<Text>();
				text.text = msg.ScenarioTitle().Tokens.ToPlainText();

				int clearLevels = UserDataManager.Instance.StageClearInfos.CountLevelCleared( chapter, Difficulty.Normal );
				Transform newIcon = t.transform.Find("Text_New");
				// The new marker shows while fewer than 5 Normal levels of the chapter are
				// cleared, and only after the free gacha has been done.
				newIcon.gameObject.SetActive( clearLevels < 5 && UserDataManager.Instance.BasicInfo.FreeGachaIsDone);
				++count;
			}
			// Pauses the process once between filling the items and measuring the layout.
			yield return null;

			// スクロールすべき領域があるかどうか
			float height = 0;
			// Every transform from this object up to the root is cast to RectTransform, and their
			// height deltas are summed as the visible height to compare with the content's
			// preferred height.
			foreach( Transform t in RootHierarchy( this.gameObject.transform ) ){
				RectTransform rect = (RectTransform)t;	
				height += rect.sizeDelta.y;
			}

			ScrollRect scroll = this.gameObject.GetComponent<ScrollRect>();
			VerticalLayoutGroup layout = scroll.content.GetComponent<VerticalLayoutGroup>();

			bool enabledScroll = height < layout.preferredHeight;
			scroll.verticalScrollbar.gameObject.SetActive( enabledScroll );

			Image image = this.gameObject.GetComponent<Image>();
			Mask mask = this.gameObject.GetComponent<Mask>();

			if( enabledScroll ){
				scroll.movementType = ScrollRect.MovementType.Elastic;
				// Restores the saved scroll position on both the scroll rect and its scrollbar.
				scroll.verticalNormalizedPosition = UserDataManager.Instance.BasicInfo.ChapterScrollPos;
				scroll.verticalScrollbar.value = UserDataManager.Instance.BasicInfo.ChapterScrollPos;
				image.enabled = true;
				mask.enabled = true;
			}else{
				scroll.movementType = ScrollRect.MovementType.Clamped;
				image.enabled = false;
				mask.enabled = false;
			}
		}

		void AddItems( int extendSize )
		{
			for( int i = 0; i < extendSize; ++ i ){
				var callback = new ButtonCallback<int>();
				callback.OnClicked += OnClicked;

				callbacks.Add( callback );

				var listItem = cache.Instantiate( Scene.Current, listButtonPrefab, list, true, "listButton" );
				var button = listItem.GetComponent<Button>();
				listItem.transform.SetAsLastSibling();

				button.onClick.AddListener( callback.Callback );
			}
		}

		void OnClicked( int chapter )
		{
			if( OnSelectedListItem != null ){
				OnSelectedListItem( chapter );
			}
		}

		#pragma warning disable 649
		[SerializeField] GameObject list;
		[SerializeField] GameObjectCache cache;
		[SerializeField] GameObject listButtonPrefab;
		#pragma warning restore 649

		List<ButtonCallback<int>> callbacks = new List<ButtonCallback<int>>();
	}
}
