/*
 * Fades a UI image's material color from a begin color to a target color, advanced as a task by
 * CoroutineProcessor rather than by Unity's own Update. Out, In and Begin reset the timer, apply
 * the starting color at once through Step(0), append this object to the current processor and
 * return itself, so a caller can wait on IsFinished. Each step caps the frame time at 1/30 s,
 * interpolates linearly, and deactivates the GameObject whenever the resulting alpha is zero. The
 * raycast filter always rejects hits, so the overlay never catches clicks. Changing any color,
 * duration or time property re-applies the color immediately.
 */
using UnityEngine;
using UnityEngine.UI;
using Priratix;

namespace Priratix
{
    /// <summary>
    /// カスタムフェード
    /// 縦横分割したフェードで外部から制御してつかう
    /// </summary>
    /// http://stackoverflow.com/questions/24455651/raycasttarget-causing-ui-image-to-become-unclickable
    [RequireComponent(typeof(RectTransform), typeof(Image))]
    public class CustomFade : MonoBehaviour, ICanvasRaycastFilter, IAction, ICancelableAction, ITask
    {
        /// <summary>
        /// Assigned in Awake; every fade call and property setter reaches it through Step, so none
        /// of them can run before Awake.
        /// </summary>
        Image m_image;
        float m_timer;
        float m_duration;
        bool m_isFinished;
        Color m_beginColor = Color.black;
        Color m_endColor = Color.black;

        /// <summary>
        /// CoroutineProcessorで更新される時
        /// </summary>
        void ITask.Update()
        {
            if (IsFinished)
            {
                return;
            }
            Step(Time.deltaTime);
        }

        /// <summary>
        /// レイキャストできるかどうかの判定(実装してないので毎回干渉しなくなる)
        /// </summary>
        bool ICanvasRaycastFilter.IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // Always false, so pointer events pass through the overlay to whatever lies behind it,
            // even while it is opaque.
            return false;
        }

        /// <summary>
        /// fade out the scene.
        /// </summary>
        /// <param name="targetColor">target color.</param>
        /// <param name="duration">The transition time.</param>
        public IAction Out(Color targetColor, float duration)
        {
            // Starts from whatever color the material currently has, so a fade out begun mid-fade
            // continues from the visible color instead of jumping.
            return Begin(CurrentColor, targetColor, duration);
        }

        /// <summary>
        /// fade in the scene.
        /// </summary>
        /// <param name="duration">The transition time.</param>
        public IAction In(float duration)
        {
            // Keeps the current RGB and only drives alpha to zero; the final Step then deactivates
            // the object because alpha reaches 0.
            var color = CurrentColor;
            color.a = 0;
            return Begin(CurrentColor, color, duration);
        }

        /// <summary>
        /// Fade the scene from 'begin' color to 'end' color.
        /// </summary>
        /// <param name="beginColor">Begin color.</param>
        /// <param name="targetColor">End.</param>
        /// <param name="duration">The transition time.</param>
        public IAction Begin(Color beginColor, Color targetColor, float duration)
        {
            m_timer = 0;
            m_duration = duration;
            m_beginColor = beginColor;
            m_endColor = targetColor;
            m_isFinished = false;

            // Applies the begin color at once; with a zero duration this call already marks the
            // fade finished and shows the target color.
            Step(0);

            CoroutineProcessor.AppendTaskToCurrent(this);

            return this;
        }

        /// <summary>
        /// オブジェクトが処理を完了したかどうかを取得する。
        /// </summary>
        public bool IsFinished
        {
            get
            {
                return m_isFinished;
            }
        }

        /// <summary>
        /// The begin color.
        /// </summary>
        public Color BeginColor
        {
            get
            {
                return m_beginColor;
            }
            set
            {
                m_beginColor = value;
                Step(0);
            }
        }

        /// <summary>
        /// The target.
        /// </summary>
        public Color TargetColor
        {
            get
            {
                return m_endColor;
            }
            set
            {
                m_endColor = value;
                Step(0);
            }
        }

        /// <summary>
        /// The current.
        /// </summary>
        public Color CurrentColor
        {
            get
            {
                // The color is kept on the Image's material, not on Image.color, and Step writes
                // it to the same place.
                return m_image.material.color;
            }
        }

        /// <summary>
        /// The duration.
        /// </summary>
        public float Duration
        {
            get
            {
                return m_duration;
            }
            set
            {
                m_duration = value;
                Step(0);
            }
        }

        /// <summary>
        /// The timer.
        /// </summary>
        public float CurrentTime
        {
            get
            {
                return m_timer;
            }
            set
            {
                m_timer = value;
                Step(0);
            }
        }

        /// <summary>
        /// フェードをキャンセルする
        /// </summary>
        public void Cancel()
        {
            // Pushes the timer to the end so this Step(0) both shows the target color and marks
            // the fade finished in the same call.
            m_timer = m_duration;
            Step(0);
        }

        void Update()
        {
        }

        /// <summary>
        /// The finished flag is tested before the timer advances, so the update that brings the
        /// timer to the duration only draws the end color and the following update sets IsFinished.
        /// After interpolating, the object is deactivated whenever the color's alpha is exactly
        /// zero.
        /// </summary>
        void Step(float time)
        {
            // 毎回時刻は1/30で呼ぶことにする。
            if (m_timer >= m_duration)
            {
                m_isFinished = true;
            }
            // Caps each advance at 1/30 s: a 0.1 s frame moves the fade only 0.033 s, so hitches
            // slow the fade down instead of skipping it.
            if (time >= (1.0f / 30.0f))
            {
                time = 1.0f / 30.0f;
            }

            m_timer += time;
            if (m_timer >= m_duration)
            {
                m_timer = m_duration;
            }

            // With a zero or negative duration there is nothing to interpolate, so the end color
            // is applied directly.
            if (m_duration > 0) // ゼロ除算回避
            {
                var alpha = m_timer / m_duration;
                // Linear
                m_image.material.color = Color.Lerp(m_beginColor, m_endColor, alpha);
            }
            else
            {
                m_image.material.color = m_endColor;
            }

            // To Avoid raycast target issue.
            // http://stackoverflow.com/questions/24455651/raycasttarget-causing-ui-image-to-become-unclickable
            gameObject.SetActive(m_image.material.color.a != 0);
        }

        /// <summary>
        /// Starts as an idle black fade with zero duration until Out, In or Begin is called.
        /// </summary>
        void Awake()
        {
            m_image = GetComponent<Image>();
            m_timer = 0;
            m_duration = 0;
            m_beginColor = Color.black;
            m_endColor = Color.black;
        }


    }
}
