/*
 * Binds the HUD counters shared by every scene (maximum AP, current AP, magic jems and the AP
 * recovery timer) to the user's basic info, and redraws the timer gauge each frame. Awake
 * registers the component as the static instance, finds each child view by its hierarchy path, and
 * gives every NumericView a lambda that reads the live value. Update reads the remaining time
 * through apTimerFunc, which defaults to the user's ApTimer but can be replaced through ApTimer.
 * Update calls apTimerFunc without a null check, so Awake must have run first and the setter must
 * not be given null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Priratix;

namespace Forest
{
    /// <summary>
    /// 行動力など、どのシーンでも共通のヘッドアップディスプレイ
    /// </summary>
    public class CommonHUD : MonoBehaviour
    {
        NumericView maxAPView;
        NumericView currentAPView;
        NumericView magicJemsView;
        NumericView apTimerMin;
        NumericView apTimerSec;
        /// <summary>
        /// The most recent Awake overwrites this, so with several HUDs alive Instance points at the
        /// last one created.
        /// </summary>
        static CommonHUD s_instance;
        Func<int> apTimerFunc;
        Image apTimerGauge;
        GameObject apNumber;
        GameObject apMax;


        public static CommonHUD Instance
        {
            get { return s_instance; }
        }

        public NumericView MaxAPView
        {
            get { return maxAPView; }
        }
        public NumericView CurrentAPView
        {
            get { return currentAPView; }
        }
        public NumericView MagicJemsView
        {
            get { return magicJemsView; }
        }

        public NumericView ApTimerMinView
        {
            get { return apTimerMin; }
        }

        public NumericView ApTimerSecView
        {
            get { return apTimerSec; }
        }

        /// <summary>
        /// Only changes what drives the gauge and the number/max switch in Update; the minute and
        /// second views keep the lambdas bound in Awake.
        /// </summary>
        public Func<int> ApTimer
        {
            set { apTimerFunc = value; }
        }

        void Awake()
        {
            s_instance = this;
            maxAPView = transform.FindChild("cost/ap_max").GetComponent<NumericView>();
            currentAPView = transform.FindChild("cost/ap_current").GetComponent<NumericView>();
            magicJemsView = transform.FindChild("Magic_stone/jems").GetComponent<NumericView>();
            apTimerMin = transform.FindChild("time/number/min").GetComponent<NumericView>();
            apTimerSec = transform.FindChild("time/number/sec").GetComponent<NumericView>();
            apTimerGauge = transform.FindChild("time/time_plate").GetComponent<Image>();
            apNumber = transform.FindChild("time/number").gameObject;
            apMax = transform.FindChild("time/max").gameObject;


            var userInfo = UserDataManager.Instance.BasicInfo;

            // The basic-info object is fetched once here and captured by every lambda, so the
            // views follow that object's fields but not a replacement object.
            maxAPView.SetValue( () => userInfo.MaxAP );
            currentAPView.SetValue( () => userInfo.CurrentAP );
            magicJemsView.SetValue( () => userInfo.NumberOfMagicJems );
            // The timer is in seconds, so 125 shows as 2 minutes and 5 seconds.
            apTimerMin.SetValue( () => userInfo.ApTimer / 60 );
            apTimerSec.SetValue( () => userInfo.ApTimer % 60);
            apTimerFunc = ()=> userInfo.ApTimer;
        }

        void Update()
        {
            int time = apTimerFunc();
            // AP回復タイマーの常設分
            apTimerGauge.fillAmount = (300 - time) / 300f;
            // The countdown digits show while time remains, and the "max" marker shows once the
            // timer is at zero or below; the two are never shown together.
            apNumber.SetActive(time > 0);
            apMax.SetActive(time <= 0);
        }
    }
}
