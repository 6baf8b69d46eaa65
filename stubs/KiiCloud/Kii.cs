// Stand-in for the Kii Cloud SDK (KiiCorp.Cloud.Storage, KiiCorp.Cloud.Unity): the calls the game makes.
// Users, tokens and the server code "main" are answered in-process by the stand-in of the game's server
// (ServerCode.cs). As in the SDK, callbacks arrive on the main thread: KiiInitializeBehaviour.Update
// delivers them, one frame or more after the call.
using System;
using System.Collections.Generic;
using JsonOrg;
using UnityEngine;

namespace KiiCorp.Cloud.Storage
{
    public class CloudException : Exception
    {
        public CloudException(string message) : base(message) { }
    }

    public class NetworkException : CloudException { public NetworkException(string message) : base(message) { } }
    public class BadRequestException : CloudException { public BadRequestException(string message) : base(message) { } }
    public class IllegalKiiBaseObjectFormatException : CloudException { public IllegalKiiBaseObjectFormatException(string message) : base(message) { } }
    public class UnauthorizedException : CloudException { public UnauthorizedException(string message) : base(message) { } }
    public class ForbiddenException : CloudException { public ForbiddenException(string message) : base(message) { } }
    public class NotFoundException : CloudException { public NotFoundException(string message) : base(message) { } }
    public class ConflictException : CloudException { public ConflictException(string message) : base(message) { } }

    public static class Kii
    {
        static readonly Queue<Action> s_callbacks = new Queue<Action>();

        public static KiiServerCodeEntry ServerCodeEntry(string entryName) { return new KiiServerCodeEntry(entryName); }

        /// <summary>Queues a callback for the main thread.</summary>
        internal static void Post(Action callback) { lock (s_callbacks) { s_callbacks.Enqueue(callback); } }

        /// <summary>Delivers the queued callbacks (KiiInitializeBehaviour.Update).</summary>
        internal static void Dispatch()
        {
            while (true)
            {
                Action callback;
                lock (s_callbacks)
                {
                    if (s_callbacks.Count == 0) { return; }
                    callback = s_callbacks.Dequeue();
                }
                callback();
            }
        }
    }

    public delegate void KiiServerCodeEntryCallback(KiiServerCodeEntry entry, KiiServerCodeEntryArgument args, KiiServerCodeExecResult result, Exception e);

    public class KiiServerCodeEntry
    {
        readonly string m_name;

        internal KiiServerCodeEntry(string name) { m_name = name; }

        /// <summary>Runs the server code as the logged-in user.</summary>
        public void Execute(KiiServerCodeEntryArgument args, KiiServerCodeEntryCallback callback)
        {
            KiiServerCodeExecResult result = null;
            Exception error = null;
            try
            {
                if (KiiUser.CurrentUser == null) { throw new UnauthorizedException("no user is logged in"); }
                var returned = ServerCode.Execute(m_name, KiiUser.CurrentUser.ID, args.Json);
                result = new KiiServerCodeExecResult(new JsonObject().Put("returnedValue", returned));
            }
            catch (CloudException ex)
            {
                error = ex;
            }
            Kii.Post(() => callback(this, args, result, error));
        }
    }

    public class KiiServerCodeEntryArgument
    {
        KiiServerCodeEntryArgument(JsonObject json) { Json = json; }

        internal JsonObject Json { get; private set; }

        public static KiiServerCodeEntryArgument NewArgument(JsonObject args) { return new KiiServerCodeEntryArgument(args); }
    }

    public class KiiServerCodeExecResult
    {
        internal KiiServerCodeExecResult(JsonObject value) { ReturnedValue = value; }

        public JsonObject ReturnedValue { get; private set; }
    }

    public class UserFields
    {
        public string Displayname { get; set; }
    }

    public delegate void KiiUserCallback(KiiUser user, Exception e);

    public class KiiUser
    {
        KiiUser(string id, string token, string displayName)
        {
            ID = id;
            Token = token;
            Displayname = displayName;
        }

        public string ID { get; private set; }
        public string Displayname { get; private set; }
        internal string Token { get; private set; }

        public static KiiUser CurrentUser { get; private set; }

        /// <summary>The logged-in user's access token.</summary>
        public static string AccessToken { get { return CurrentUser == null ? null : CurrentUser.Token; } }

        public static void RegisterAsPseudoUser(UserFields fields, KiiUserCallback callback)
        {
            var account = ServerCode.Accounts.Register(fields == null ? null : fields.Displayname);
            CurrentUser = new KiiUser(account.Key, account.Value, fields == null ? null : fields.Displayname);
            var user = CurrentUser;
            Kii.Post(() => callback(user, null));
        }

        public static void LoginWithToken(string token, KiiUserCallback callback)
        {
            var id = ServerCode.Accounts.FindByToken(token);
            if (id == null)
            {
                CurrentUser = null;
                Kii.Post(() => callback(null, new UnauthorizedException("invalid access token")));
                return;
            }
            CurrentUser = new KiiUser(id, token, null);
            var user = CurrentUser;
            Kii.Post(() => callback(user, null));
        }

        public static KiiPushInstallation PushInstallation(bool development) { return new KiiPushInstallation(CurrentUser, development); }
    }

    public delegate void KiiPushInstallationCallback(Exception e);

    public class KiiPushInstallation
    {
        public enum DeviceType { ANDROID, IOS }

        readonly KiiUser m_user;

        internal KiiPushInstallation(KiiUser user, bool development) { m_user = user; }

        /// <summary>Registers the device token for the user's push messages.</summary>
        public void Install(string deviceToken, DeviceType deviceType, KiiPushInstallationCallback callback)
        {
            Exception error = null;
            if (m_user == null) { error = new UnauthorizedException("no user is logged in"); }
            else { ServerCode.Accounts.InstallPush(m_user.ID, deviceToken, deviceType.ToString()); }
            Kii.Post(() => callback(error));
        }
    }

    public delegate void KiiObjectCallback(KiiObject obj, Exception e);

    public class KiiObject
    {
        readonly JsonObject m_json = new JsonObject();

        public string GetString(string key) { return m_json.GetString(key); }

        public void Refresh(KiiObjectCallback callback) { var self = this; Kii.Post(() => callback(self, null)); }
    }

    public class ReceivedMessage
    {
        public enum MessageType { PUSH_TO_APP, PUSH_TO_USER, DIRECT_PUSH }

        readonly JsonObject m_json;

        internal ReceivedMessage(MessageType type, JsonObject json)
        {
            PushMessageType = type;
            m_json = json;
        }

        public MessageType PushMessageType { get; private set; }
        public string Sender { get { return m_json.IsNull("sender") ? null : m_json.GetString("sender"); } }
        public string ObjectScope { get { return m_json.IsNull("objectScope") ? null : m_json.GetString("objectScope"); } }

        public string GetString(string key) { return m_json.IsNull(key) ? null : m_json.GetString(key); }
    }

    public class PushToAppMessage : ReceivedMessage
    {
        internal PushToAppMessage(JsonObject json) : base(MessageType.PUSH_TO_APP, json) { KiiObject = new KiiObject(); }

        public KiiObject KiiObject { get; private set; }
    }
}

namespace KiiCorp.Cloud.Unity
{
    using KiiCorp.Cloud.Storage;

    /// <summary>The SDK's scene object: holds the app's keys and delivers the SDK's callbacks on the main thread.</summary>
    public class KiiInitializeBehaviour : MonoBehaviour
    {
        public string AppID;
        public string AppKey;

        void Update() { Kii.Dispatch(); }
    }

    /// <summary>Push on the device: the stand-in has no push service; the device token is fixed per data folder.</summary>
    public class KiiPushPlugin : MonoBehaviour
    {
        public delegate void KiiPushMessageReceivedCallback(ReceivedMessage message);
        public delegate void KiiRegisterPushCallback(string pushToken, Exception e);

        public event KiiPushMessageReceivedCallback OnPushMessageReceived;

        public void RegisterPush(KiiRegisterPushCallback callback)
        {
            var token = "device-" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(EngineHost.DataPath)), 0, 4).ToLowerInvariant();
            Kii.Post(() => callback(token, null));
        }
    }
}
