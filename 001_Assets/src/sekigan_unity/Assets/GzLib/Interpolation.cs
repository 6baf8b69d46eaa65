using UnityEngine;
using System;

namespace Priratix
{
    /// <summary>
	/// 値を時間で補間するタスク.
	/// </summary>
	public class Interpolation<T> : IAction, ICancelableAction, ITask where T : struct {

		/// <summary>
		/// The current value is recomputed and pushed to the listener on every change of begin,
		/// end, time or duration. The task finishes once the timer reaches the duration.
		/// </summary>
		private T m_begin = default(T);
		private T m_end	= default(T);

		/// <summary>	
		/// タイマー.
		/// </summary>
		private float m_timer;
		
		/// <summary>	
		/// 持続時間.
		/// </summary>
		private float m_duration;

		/// <summary>
		/// 現在の値.
		/// </summary>
		private T m_current = default(T);
		
		/// <summary>
		/// 計算アルゴリズム.
		/// </summary>
		private Func<T, T, float, T> m_algorithm;

		/// <summary>
		/// リスナ.
		/// </summary>
		private Action<T> m_listener;

        /// <summary>
        /// 更新がタイムスケールに影響されないかどうかを設定する.
        /// </summary>
        private bool unscaleMode;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
		public Interpolation(T from, T to, float duration, Func<T, T, float, T> interpolater, Action<T> callback = null) {
			// Start already runs Step, so the listener receives the starting value before the task
			// is registered.
			Start(from, to, duration, interpolater, callback);
            CoroutineProcessor.AppendTaskToCurrent(this);
		}

        void ITask.Update() {
            // Advances by scaled or unscaled frame time. The CurrentTime setter clamps the timer
            // and notifies through Step.
            CurrentTime += !unscaleMode ? Time.deltaTime : Time.unscaledDeltaTime;
        }
        
        /// <summary>
        /// 始点を設定する.
        /// </summary>
        public T Begin {
            get { return m_begin; }
            set {
                // Each setter recomputes and notifies at once, so changing Begin or End mid-run
                // jumps the value at the current progress.
                m_begin = value;
                Step();
            }
        }
        
        /// <summary>
        /// 終点を設定する.
        /// </summary>
        public T End {
            get { return m_end; }
            set {
                m_end = value;
                Step();
            }
        }

        /// <summary>
        /// 現在の値を取得する.
        /// </summary>
        public T CurrentValue { get { return m_current; } }

        /// <summary>
        /// タイマーを取得する.
        /// </summary>
        public float CurrentTime {
            get { return m_timer; }
            set {
                m_timer = value;
                Step();
            }
        }

        /// <summary>
        /// 持続時間を設定する .
        /// </summary>
        public float Duration {
            get { return m_duration; }
            set { 
                m_duration = value;
                Step();
            }
        }

        public void SetAlgorithm(Func<T, T, float, T> algorithm) {
            m_algorithm = algorithm;
        }

        public void SetListener(Action<T> listener) {
            m_listener = listener;
        }

        /// <summary>
        /// 更新がタイムスケールに影響されないかどうかを設定する.
        /// </summary>
        public bool UpdateIsUnscaled { get { return unscaleMode; } set { unscaleMode = value; } }

        /// <summary>
        /// 完了したかどうかを取得する.
        /// </summary>
        public bool IsFinished {
            // This is also true at once for a zero or negative duration, because Step has set both
            // the timer and the duration to 0.
            get { return m_timer >= m_duration; }
        }

        /// <summary>
        /// キャンセルする.
        /// </summary>
        public void Cancel() {
            // Cancel jumps to the end value and notifies the listener with it, rather than
            // stopping at the current value.
            m_timer = m_duration;
            Step();
        }

		/// <summary>
		/// 開始する.
		/// </summary>
        public IAction Start(T begin, T end, float duration, Func<T, T, float, T> algorithm, Action<T> listener = null) {
			m_begin = begin;
			m_end = end;
			m_duration = duration;
			m_algorithm = algorithm;
			m_current = m_begin;
			m_timer = 0;
			m_listener = listener;
			Step();
            return this;
		}

        /// <summary>
        /// 現在の値を計算し、リスナに通知する.
        /// </summary>
        private void Step() {
            // A non-positive duration snaps to the end immediately and avoids dividing by zero.
            // The stored duration becomes 0.
            if (m_duration <= 0.0f) {
                m_duration = 0;
                m_timer = 0;
                m_current = m_end;
            } else if (m_timer >= m_duration) {
                // The timer is clamped, so CurrentTime never exceeds Duration and the final value
                // is exactly End rather than an algorithm result.
                m_timer = m_duration;
                m_current = m_end;
            } else {
                // With timer 0.5 and duration 2, t is 0.25. The algorithm is never called with t =
                // 1, because the end value is assigned directly.
                var t = m_timer / m_duration;
                m_current = m_algorithm(m_begin, m_end, t);
            }
            // The listener is notified on every Step, even when the value has not changed.
            if (m_listener != null) {
                m_listener(m_current);
            }            
        }
	}

    /// <summary>
    /// 補間アルゴリズムの集合.
    /// </summary>
    public static class InterpolationAlgorithms {

        /// <summary>
        /// float の線形補間.
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static float FloatLerp(float begin, float end, float t) {
            // t = 0 gives begin and t = 1 gives end. For example, begin 2, end 6 and t 0.25 give
            // 3.
            return (end - begin) * t + begin;
        }

        /// <summary>
        /// float の線形補間(加速).
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static float FloatAccel(float begin, float end, float t) {
            // Quadratic ease-in: begin 0, end 4 and t 0.5 give 1.
            return (end - begin) * (t * t) + begin;
        }

        /// <summary>
        /// float の線形補間(減速).
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static float FloatDecel(float begin, float end, float t) {
            // Quadratic ease-out, the mirror of Accel: begin 0, end 4 and t 0.5 give 3.
            t = 1.0f - t;
            return (begin - end) * t * t + end;
        }

        /// <summary>
        /// float の Hermite 曲線補間.
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static float FloatSpline(float begin, float end, float t) {
            // Centering t on 0.5 gives a cubic that returns begin at t 0, the midpoint at t 0.5
            // and end at t 1, with zero slope at both ends. For example, begin 0, end 4 and t 0.25
            // give 0.625.
            t -= 0.5f;
 
            var a = end - begin;
            return -2.0f * a * (t * t * t) + 1.5f * a * t + (begin + end) * 0.5f;
        }

        /// <summary>
        /// Vector2 の線形補間.
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static Vector2 Vector2Lerp(Vector2 begin, Vector2 end, float t) {
            // The Vector2, Vector3 and Color variants apply the same formulas to each component.
            return (end - begin) * t + begin;
        }

        /// <summary>
        /// Vector2 の線形補間(加速).
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static Vector2 Vector2Accel(Vector2 begin, Vector2 end, float t) {
            return (end - begin) * (t * t) + begin;
        }

        /// <summary>
        /// Vector2 の線形補間(減速).
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static Vector2 Vector2Decel(Vector2 begin, Vector2 end, float t) {
            t = 1.0f - t;
            return (begin - end) * t * t + end;
        }

        /// <summary>
        /// Vector2 の Hermite 曲線補間.
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static Vector2 Vector2Spline(Vector2 begin, Vector2 end, float t) {
            t -= 0.5f;
 
            var a = end - begin;
            return -2.0f * a * (t * t * t) + 1.5f * a * t + (begin + end) * 0.5f;
        }
        
        /// <summary>
        /// Vector3 の線形補間.
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static Vector3 Vector3Lerp(Vector3 begin, Vector3 end, float t) {
            return (end - begin) * t + begin;
        }

        /// <summary>
        /// Vector3 の線形補間(加速).
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static Vector3 Vector3Accel(Vector3 begin, Vector3 end, float t) {
            return (end - begin) * (t * t) + begin;
        }

        /// <summary>
        /// Vector3 の線形補間(減速).
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static Vector3 Vector3Decel(Vector3 begin, Vector3 end, float t) {
            t = 1.0f - t;
            return (begin - end) * t * t + end;
        }

        /// <summary>
        /// Vector3 の Hermite 曲線補間.
        /// </summary>
        /// <returns>計算結果.</returns>
        /// <param name="begin">始点.</param>
        /// <param name="end">終点.</param>
        /// <param name="t">進行度.</param>
        public static Vector3 Vector3Spline(Vector3 begin, Vector3 end, float t) {
            t -= 0.5f;
 
            var a = end - begin;
            return -2.0f * a * (t * t * t) + 1.5f * a * t + (begin + end) * 0.5f;
        }

        /// <summary>
        /// All four channels are interpolated, alpha included, and the results are not clamped.
        /// </summary>
        public static Color ColorLerp(Color begin, Color end, float t) {
            return (end - begin) * t + begin;
        }
        public static Color ColorAccel(Color begin, Color end, float t) {
            return (end - begin) * (t * t) + begin;
        }
        public static Color ColorDecel(Color begin, Color end, float t) {
            t = 1.0f - t;
            return (begin - end) * t * t + end;
        }
        public static Color ColorSpline(Color begin, Color end, float t) {
            t -= 0.5f;

            var a = end - begin;
            return -2.0f * a * (t * t * t) + 1.5f * a * t + (begin + end) * 0.5f;
        }

        public static Quaternion QuaternionSlerp(Quaternion begin, Quaternion end, float t) {
            // Unlike the other algorithms, Unity's Slerp clamps t to the range 0 to 1.
            return Quaternion.Slerp(begin, end, t);
        }
    }
}
