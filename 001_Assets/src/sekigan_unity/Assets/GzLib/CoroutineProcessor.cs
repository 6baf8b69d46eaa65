/*
 * Drives an iterator of IAction values frame by frame: each yielded action is awaited until it
 * reports IsFinished, then the iterator advances. Every Update pushes the processor onto a static
 * call stack, updates its own task manager first, then advances the iterator, and pops in finally.
 * Tasks created while it runs find it through Current and register with its task manager, so
 * nested waits are updated before the coroutine checks them. When the iterator ends or throws, pc
 * is disposed and set to null, which is what IsFinished reports.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Priratix
{
    /// <summary>
    /// コルーチンを実行するプロセッサ.
    /// </summary>
	public class CoroutineProcessor : IAction, ICancelableAction, ITask, IResidentialTask {
        /// <summary>プロセッサの名前</summary>
        private string name;

        /// <summary>現在実行中のコルーチン.</summary>
        private IEnumerable<IAction> coroutine;

        /// <summary>実行位置.</summary>
        private IEnumerator<IAction> pc;

        /// <summary>実行位置を指しているコルーチン.</summary>
        private IAction currentAction;

        /// <summary>内部タスクマネージャ.</summary>
        private TaskManager taskManager;

        /// <summary>キャンセルされたかどうかのフラグ.</summary>
        private bool isCanceled;

        /// <summary>開始されたかどうかのフラグ.</summary>
        private bool isStarted;

        /// <summary>
        /// コンストラク .
        /// </summary>
        /// <param name="coroutine">コルーチン.</param>
        /// <param name="name">プロセッサの名前.</param>
        /// <param name="appendTask">コールスタック先頭のコルーチンに影響するなら真.</param>
        public CoroutineProcessor(IEnumerable<IAction> coroutine, string name = null, bool appendTask = true) {
            if (coroutine == null) {
                throw new ArgumentNullException("coroutine");
            }
            // Without an explicit name the iterator's ToString is used, and that name also labels
            // the inner task manager.
            this.name = string.IsNullOrEmpty(name) ? coroutine.ToString() : name;
            this.coroutine = coroutine;
            this.pc = coroutine.GetEnumerator();
            this.taskManager = new TaskManager(this.name);
            // Passing false leaves the processor unregistered, so its owner must call Update
            // itself, as Scene does for its main coroutine.
            if (appendTask) {
                AppendTaskToCurrent(this);
            }
        }

        /// <summary>
        /// 関数呼び出し列挙から初期化する .
        /// </summary>
        /// <param name="sequence">関数呼び出し列挙.</param>
        /// <param name="name">名前.</param>
        /// <param name="appendTask">コールスタック先頭のコルーチンに影響するなら真.</param>
        public CoroutineProcessor(IEnumerable<Func<IAction>> sequence, string name = null, bool appendTask = true)
            : this(ExecuteActionSequence(sequence), name, appendTask) {
        }

        /// <summary>コールスタック.</summary>
		private static Stack<CoroutineProcessor> stack = new Stack<CoroutineProcessor>();

        /// <summary>
        /// 削除可能かどうかを返す.
        /// </summary>
        bool IResidentialTask.IsRemovable { get { return IsFinished && taskManager.IsFinished; } }

        /// <summary>
        /// コールスタックを返す.
        /// </summary>
		public static IEnumerable<CoroutineProcessor> CallStack { get { return stack; } }

        /// <summary>
        /// 現在のコルーチンプロセッサを返す.
        /// </summary>
        public static CoroutineProcessor Current { get { return stack.Count > 0 ? stack.Peek() : null; } }

        /// <summary>
		/// タスクを現在実行中のコルーチンに追加する .
		/// </summary>
        public static bool AppendTaskToCurrent(ITask task) {
			// Outside any processor the task goes to the default manager if one exists. False is
			// returned whether or not a default manager took it, so callers can tell the task was
			// not attached to a coroutine.
			if (CoroutineProcessor.Current == null) {
                if (TaskManager.Default != null) {
                    TaskManager.Default.AppendTask(task);
                }
                return false;
			}
			CoroutineProcessor.Current.AppendTask(task);
            return true;
		}

        /// <summary>
        /// プロセッサの名前を取得設定する .
        /// </summary>
        [DebugEntity(Caption = "名前", Order = 100)]
        public string Name {
            get { return name; }
            set { name = value ?? string.Empty; }
        }

        /// <summary>
        /// 現在実行中のコルーチンを取得する .
        /// </summary>
        [DebugEntity(Caption = "実行中のコルーチン", Order = 110, ReadOnly = true)]
        public IEnumerable<IAction> Coroutine { get { return coroutine; } }

        /// <summary>
        /// 開始されたかどうかを取得する .
        /// </summary>
        public bool IsStarted { get { return isStarted; } }
        
        /// <summary>
        /// 完了したかどうかを取得する.
        /// </summary>
        [DebugEntity(Caption = "終了したかどうか", Order = 120)]
		public virtual bool IsFinished { 
            get {
                // Reading IsFinished before the first Update runs one Update, so a coroutine that
                // completes without a pending action reports finished on its first query.
                if (!isStarted) {
                    Update(); // 実行されていなかったらやらす
                }
                return pc == null;
            }
        }

        /// <summary>
        /// 実行位置を指しているコルーチンを取得する .
        /// </summary>
        [DebugEntity(Caption = "カレントアクション", Order = 130)]
        public IAction CurrentAction { get { return pc != null ? pc.Current : null; } }

        /// <summary>
        /// 毎フレーム呼ばれる.
        /// </summary>
        public virtual void Update() {
            isStarted = true; // Update の初回を呼んだらフラグを立てる
            stack.Push(this);
            try {
                taskManager.Update();
                if (!IsFinished) {
                    // Skips past every already finished action in the same frame: yields of Nop,
                    // Nop, then a 2 second Timer advance pc three times in one Update and stop on
                    // the Timer.
                    while (currentAction == null || currentAction.IsFinished == true) {
                        if (!MoveNext()) {
                            break;
                        }
                        // A yielded null ends the loop for this frame, so yield return null acts
                        // as a one-frame wait; the next Update sees currentAction null and
                        // advances again.
                        if (currentAction == null) {
                            break;
                        }
                    }
                }
            } catch (Exception e) {
                // An exception from a task or the iterator ends the coroutine: pc is disposed and
                // nulled so IsFinished becomes true, and the exception goes on to the caller.
                if (pc != null) {
                    pc.Dispose();
                    pc = null;
                }
                throw e;
            } finally {
                // Popped in finally so the static stack stays balanced even when an exception
                // escapes.
                stack.Pop();
            }
        }

        /// <summary>
        /// キャンセルする.
        /// </summary>
        [DebugEntity(Caption = "キャンセル要求を発行", Order = 200, Separate = true)]
        public virtual void Cancel() {
            // Only sets a flag; nothing here stops the iterator, which must check IsCanceled
            // itself.
            isCanceled = true;
        }

        /// <summary>
        /// キャンセルされたかどうかを取得する .
        /// </summary>
        [DebugEntity(Caption = "キャンセル要求があるかどうか", Order = 210)]
        public bool IsCanceled { get { return isCanceled; } }

        /// <summary>
        /// 内部タスクマネージャを取得する.
        /// </summary>
        [DebugEntity(Caption = "内部タスクマネージャ", Order = 140)]
        public TaskManager TaskManager { get { return taskManager; } }

        /// <summary>
        /// タスクを追加する .
        /// </summary>
        /// <param name="task">タスク.</param>
        /// <param name="priority">高いほど優先度が高い.</param>
        public virtual void AppendTask(ITask task, int priority = 0) {
            TaskManager.AppendTask(task, priority);
        }

        /// <summary>
        /// デバッグ用の文字列化 .
        /// </summary>
        public override string ToString() {
            return GetType() + ": " + Name;
        }

        /// <summary>
        /// 実行位置を次に送る .
        /// </summary>
        private bool MoveNext() {
            // At the end of the iterator, the enumerator is disposed and both pc and currentAction
            // are cleared, which marks the processor finished.
            if (pc.MoveNext() == false) {
                pc.Dispose();
                currentAction = null;
                pc = null;
                return false;
            }
            currentAction = pc.Current;
            return true;
        }

        /// <summary>
        /// 関数呼び出し列挙から列挙を返す.
        /// </summary>
        /// <param name="sequence">列挙.</param>
        private static IEnumerable<IAction> ExecuteActionSequence(IEnumerable<Func<IAction>> sequence) {
            // A null sequence yields nothing, giving a processor that finishes on its first
            // Update.
            if (sequence == null) {
                yield break;
            }
            foreach (var actionGetter in sequence) {
                if (actionGetter == null) {
                    yield return null;
                    continue;
                }
                // Each getter runs only when the processor advances to it, so an action is created
                // after the previous one finished; a null getter yields null, a one-frame wait.
                yield return actionGetter();
            }
        }
    }
}
