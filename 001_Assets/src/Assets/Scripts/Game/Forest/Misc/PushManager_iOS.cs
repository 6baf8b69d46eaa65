/*
 * Receives push notifications on iOS and registers the device for them, keeping a text log of
 * status and errors. Awake publishes the component as the static instance. Start finds the push
 * plugin, subscribes one callback for the three handled message types and, when a user is signed
 * in, schedules RegisterPush. RegisterPush gets a device token and installs it for the current
 * user. Each received message is summarized into the log, and app-scoped pushes also get their
 * attached object refreshed and its payload appended.
 */
using UnityEngine;
using KiiCorp.Cloud.Unity;
using KiiCorp.Cloud.Storage;

/**
 * Push Manager を収めたコンポーネント. シーンオブジェクトに随伴させて使用する.
 */
public class PushManager : MonoBehaviour
{
    /// <summary>
    /// Looked up on the same GameObject in Start, so the plugin component must sit beside this one;
    /// RegisterPush returns early while it is null.
    /// </summary>
    private KiiPushPlugin kiiPushPlugin;
    /// <summary>
    /// Incremented once for each received push of any of the three handled types.
    /// </summary>
    private int m_Cnt;
    private KiiPushPlugin.KiiPushMessageReceivedCallback receivedCallback;
    /// <summary>
    /// Status log; the token step, ShowException and OnPushNotificationsReceived replace its text,
    /// and only the payload step appends to it.
    /// </summary>
    private string message = "--- Logs will show here ---";  
    public static PushManager instance
    {
        get
        {
            return m_instance;
        }
    }
    static PushManager m_instance;

    void Awake()
    {
        // The last PushManager to wake becomes the shared instance and replaces any earlier one.
        m_instance = this;
    }
    // Use this for initialization
    void Start()
    {
        kiiPushPlugin = this.gameObject.GetComponent<KiiPushPlugin>();

        // The parameter shadows the log field, so nothing is logged here; message types outside
        // the three cases are ignored.
        this.receivedCallback = delegate (ReceivedMessage message)
        {
            switch (message.PushMessageType)
            {
                case ReceivedMessage.MessageType.PUSH_TO_APP:
                    m_Cnt++;
                    this.OnPushNotificationsReceived(message);
                    break;
                case ReceivedMessage.MessageType.PUSH_TO_USER:
                    m_Cnt++;
                    this.OnPushNotificationsReceived(message);
                    break;
                case ReceivedMessage.MessageType.DIRECT_PUSH:
                    m_Cnt++;
                    this.OnPushNotificationsReceived(message);
                    break;
            }
        };
        kiiPushPlugin.OnPushMessageReceived += receivedCallback;

        if (KiiUser.CurrentUser != null)
        {
            // Called by name through Invoke, so renaming RegisterPush breaks this without a
            // compile error; with no signed-in user, no registration starts here.
            Invoke("RegisterPush", 0f);
        }
    }

    public void OnApplicationPause(bool pauseStatus)
    {
    }

    public void RegisterPush()
    {
        KiiPushInstallation.DeviceType device_type = KiiPushInstallation.DeviceType.IOS;
        if (kiiPushPlugin == null) { return; }

        kiiPushPlugin.RegisterPush(delegate (string pushToken, System.Exception e0)
        {
            if (e0 != null)
            {
                this.ShowException("failed to RegisterPush : " + pushToken, e0);
                return;
            }
            else
            {
                this.message = "Token : " + pushToken + "\n";
                //ここからPushInstallation処理

                KiiPushInstallation push_installation = KiiUser.PushInstallation(true);

                push_installation.Install(pushToken, device_type, delegate (System.Exception e3)
                {
                    if (e3 != null)
                    {
                        this.ShowException("Failed to install PushNotification -- pushToken=" + pushToken, e3);
                    }
                    return;
                }
                );
            }

            return;
        }
        );
    }

    void Update()
    {

    }

    private void ShowException(string msg, System.Exception e)
    {
        // Assigns rather than appends, so only the latest error survives in the log.
        message = "#####ERROR: " + msg + "   type=" + e.GetType() + "\n";
        if (e.InnerException != null)
        {
            message += "#####InnerExcepton=" + e.InnerException.GetType() + "\n";
            message += "#####InnerExcepton.Message=" + e.InnerException.Message + "\n";
            message += "#####InnerExcepton.Stacktrace=" + e.InnerException.StackTrace + "\n";
        }
        message += "#####" + e.Message + "\n#####" + e.StackTrace;
    }

    public void OnPushNotificationsReceived(ReceivedMessage message)
    {
        this.message = "#####PushNotification Received\n";
        this.message += "#####Type=" + message.PushMessageType + "\n";
        this.message += "#####Sender=" + message.Sender + "\n";
        this.message += "#####Scope=" + message.ObjectScope + "\n";
        this.message += "#####msg=" + message.GetString("msg") + "\n";
        // UserValue
        if (message.PushMessageType != ReceivedMessage.MessageType.PUSH_TO_APP) { return; }
        // Only app-scoped pushes get past the check above, which keeps this cast valid.
        PushToAppMessage appMessage = (PushToAppMessage)message;
        KiiObject obj = appMessage.KiiObject;
        // Refresh completes asynchronously; the payload line is appended after the header lines
        // written above.
        obj.Refresh(delegate (KiiObject newObj, System.Exception e)
        {
            if (e != null) { this.ShowException("Failed to refresh the pushed object", e); return; }
            this.message += "#####payload=" + newObj.GetString("payload");
        }
        );
    }
}
