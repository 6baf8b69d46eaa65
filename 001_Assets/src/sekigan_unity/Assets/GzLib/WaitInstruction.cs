/*
 * Basic building blocks for coroutine waits. And and Or combine actions by polling each one's
 * IsFinished, and Until and While evaluate a condition on every poll, so none of these register
 * anywhere. RepeatTask, SimpleTask, Timer and UnscaledTimer register themselves with the innermost
 * running coroutine processor on construction. Timer and UnscaledTimer advance in Update. Nop is
 * always finished and replaces null or empty inputs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Priratix
{
    /// <summary>
    /// 同時に待つ.
    /// </summary>
	public class And : IAction {
        private IEnumerable<IAction> actions;
        public And(IEnumerable<IAction> actions) {
            // A null or empty list becomes a single Nop, so And over nothing finishes immediately;
            // otherwise the sequence is kept as given and enumerated afresh on every poll.
            if (actions == null || actions.IsEmpty()) {
                actions = new[] {Nop.Instance};
            }
            this.actions = actions;
        }
        public And(params IAction[] actions) : this((IEnumerable<IAction>)actions) {}
        public bool IsFinished {
            get {
                // Stops at the first unfinished action, so later ones are not polled that time,
                // which matters for conditions with side effects.
                foreach (var action in actions) {
                    if (action.IsFinished == false) {
                        return false;
                    }
                }
                return true;
            }
        }
    }

    /// <summary>
    /// 常に完了する.
    /// </summary>
	public class Nop : IAction {
        private static Nop instance;
        private Nop() {
            // The first Nop constructed becomes the shared instance.
            if (instance == null) {
                instance = this;
            }
        }
		public static Nop Instance {
			get {
				// The constructor stores itself in instance, so this branch allocates only until
				// the first Nop exists.
				if (instance == null) {
					return new Nop();
				}
				return instance;
			}
		}
        /// <summary>
        /// 型引数が指定された結果を返す Nop を返す.
        /// </summary>
        /// <returns>既定値を結果とする Nop を返す.</returns>
        public static IAction<T> GetInstanceAs<T>() {
            // Each call allocates a new ResultAction whose result is default(T), for example 0 for
            // int or null for a reference type.
            return new ResultAction<T>(Instance, () => default(T));
        }
        /// <summary>
        /// 完了したかどうかを返す.
        /// </summary>
        public bool IsFinished { get { return true; } }
	}

    /// <summary>
    /// いずれかを待つ.
    /// </summary>
    public class Or : IAction {
        private IEnumerable<IAction> actions;
        public Or(IEnumerable<IAction> actions) {
            // With a null or empty list, Or also finishes immediately, since the single Nop is
            // already finished.
            if (actions == null || actions.IsEmpty()) {
                actions = new[] {Nop.Instance};
            }
            this.actions = actions;
        }
        public Or(params IAction[] actions) : this((IEnumerable<IAction>)actions) {}
        public bool IsFinished {
            get {
                foreach (var action in actions) {
                    if (action.IsFinished) {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// 毎フレーム評価を行い、ループを抜けるときに実行した関数を復帰する.
    /// </summary>
    public class RepeatTask : IAction, ICancelableAction, ITask {

        /// <summary>条件式.</summary>
        private Func<bool> function;

        /// <summary>待機が完了したかどうか.</summary>
        private bool isFinished;

        /// <summary>キャンセルされたかどうか.</summary>
        private bool isCanceled;

        /// <summary>
        /// 繰り返しタスクを生成する .
        /// </summary>
        /// <param name="function">繰り返す対象のタスク.</param>
        public RepeatTask(Func<bool> function) {
            if (function == null) {
                throw new ArgumentNullException("function");
            }
            this.function = function;
            CoroutineProcessor.AppendTaskToCurrent(this);
        }

        /// <summary>
        /// 完了したかどうかを取得する.
        /// </summary>
        public bool IsFinished { get { return isFinished; } }

        /// <summary>
        /// キャンセルされたかどうかを取得する .
        /// </summary>
        public bool IsCanceled { get { return isCanceled; } }

        /// <summary>
        /// 毎フレーム
        /// </summary>
        public void Update() {
            if (IsFinished) {
                return;
            }
            // The function runs once per Update until it returns true, and that true ends the
            // task; IsFinished itself never calls it.
            isFinished = function();
        }

        /// <summary>
        /// キャンセルさせる.
        /// </summary>
        public void Cancel() {
            // Finishes the task without another call to the function.
            isCanceled = true;
            isFinished = true;
        }
    }

    /// <summary>
    /// コールスタックに積むタスク.
    /// </summary>
    public class SimpleTask : IAction, ICancelableAction, ITask {
        private IAction action;
        /// <summary>
        /// 行動をラップするタスクを生成する.
        /// </summary>
        public SimpleTask(IAction action) {
            // A null action becomes Nop, making the task finished at once.
            if (action == null) {
                action = Nop.Instance;
            }
            this.action = action;
            CoroutineProcessor.AppendTaskToCurrent(this);
        }
        /// <summary>
        /// 行動が完了したら真.
        /// </summary>
        public bool IsFinished { get { return action.IsFinished; } }
        /// <summary>
        /// Nothing to advance; completion comes entirely from the wrapped action.
        /// </summary>
        public void Update() {}
        public void Cancel() {
            if (action is ICancelableAction) {
                ((ICancelableAction)action).Cancel();
            }
        }
    }

    /// <summary>
    /// 時間により完了する.
    /// </summary>
    public class Timer : IAction, ICancelableAction, ITask {
		/// <summary>
		/// A time of 0 or less is finished at once.
		/// </summary>
		public Timer(float time) {
			this.time = time;
            CoroutineProcessor.AppendTaskToCurrent(this);
		}
        /// <summary>
        /// 終了したらtrue.
        /// </summary>
		public bool IsFinished { get { return time <= 0; } }
        /// <summary>
        /// 残り時間を返す.
        /// </summary>
        public float RestTime { get { return time; } }
		public void Update() {
			// Time.deltaTime is scaled by Time.timeScale, so a time scale of 0 pauses the timer;
			// 1.0 seconds at a deltaTime of 0.016 reaches 0 after 63 updates.
			time -= Time.deltaTime;
			// Clamped so RestTime never goes below 0.
			if(time < 0) time = 0;
		}
        public void Cancel() { time = 0; }
		private float time;
	}

    /// <summary>
    /// 時間により完了する(タイムスケールに影響を受けない).
    /// </summary>
	public class UnscaledTimer : IAction, ICancelableAction, ITask {
		public UnscaledTimer(float time) {
			this.time = time;
            CoroutineProcessor.AppendTaskToCurrent(this);
		}
        /// <summary>
        /// 終了したらtrue.
        /// </summary>
		public bool IsFinished { get { return time <= 0; } }
        /// <summary>
        /// 残り時間を返す.
        /// </summary>
        public float RestTime { get { return time; } }
		public void Update() {
			// Uses unscaled time, so the timer keeps running when Time.timeScale is 0.
			time -= Time.unscaledDeltaTime;
			if(time < 0) time = 0;
		}
        public void Cancel() { time = 0; }
		private float time;
	}

    /// <summary>
    /// 関数が真を返したら完了.
    /// </summary>
    public class Until : IAction, ICancelableAction {
        public Until(Func<bool> condition) {
            if (condition == null) {
                throw new ArgumentNullException("condition");
            }
            this.condition = condition;
        }
        /// <summary>
        /// The condition runs on every poll; after Cancel clears it, IsFinished is true without
        /// calling it.
        /// </summary>
        public bool IsFinished { get { return condition == null || condition(); } }
        public void Cancel() { condition = null; }
        private Func<bool> condition;
    }

    /// <summary>
    /// 関数が偽を返したら完了.
    /// </summary>
    public class While : IAction, ICancelableAction {
        public While(Func<bool> condition) {
            if (condition == null) {
                throw new ArgumentNullException("condition");
            }
            this.condition = condition;
        }
        /// <summary>
        /// Finishes once the condition returns false, the inverse of Until; Cancel likewise
        /// finishes it by clearing the condition.
        /// </summary>
        public bool IsFinished { get { return condition == null || condition() == false; } }
        public void Cancel() { condition = null; }
        private Func<bool> condition;
    }
}
