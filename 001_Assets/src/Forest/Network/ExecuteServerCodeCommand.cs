/*
 * Base for every call to the server's main server-code entry. The constructor wraps a command name
 * and its parameters in a common envelope and starts execution right away, so building an instance
 * is what sends the request. When the Kii callback fires, OnExecuteFinished records the raw
 * result, parses the common response fields, lets the subclass read its own values through
 * OnFinished, and finally marks the command finished. Failures at each stage end up as a
 * NetworkResult code and message rather than a thrown exception. The session ID and sequence
 * number are static, so all commands share them.
 */
using System;
using UnityEngine;
using KiiCorp.Cloud.Storage;
using JsonOrg;
using Priratix;

namespace Forest {
    /// <summary>
    /// サーバー側のスクリプトを実行するコマンドクラスです.
    /// </summary>
    public abstract class ExecuteServerCodeCommand : NetworkCommand {

        /// <summary>
        /// サーバースクリプトのバージョンを表す整数値です.
        /// </summary>
        public const int ServerCodeVersion = 3;

        // 内部処理で使用する変数群
        private KiiServerCodeEntry entry;
        private KiiServerCodeEntryArgument args;

        /// <summary>
        /// Set in the callback whether or not the call failed, and null until then.
        /// </summary>
        private KiiServerCodeExecResult rawResult;
        private NetworkResult resultCode;
        private string resultMessage;
        /// <summary>
        /// This and the other DateTime? fields stay null until a response is parsed.
        /// </summary>
        private DateTime? timestamp;
        private float commandTime;
        private DateTime? maintenanceBegin;
        private DateTime? maintenanceEnd;
        private SerializedSaveData userData;
        private JsonObject returnValues;
        /// <summary>
        /// Set only in the finally block of the callback, so IsFinished turns true on every
        /// outcome, failure included.
        /// </summary>
        private bool finished;
        /// <summary>
        /// Static, so one session ID is shared by every command and is read when each command is
        /// built.
        /// </summary>
        private static string sessionID;

        // --------------------------------------------------
        // 各コマンドが使用してよい値
        // --------------------------------------------------

        /// <summary>
        /// コマンドのシーケンス番号.
        /// ネットワーク通信を行うコマンドを新規で作成したとき必ずインクリメントする.
        /// また, そのシーケンス番号を引数に含めること.
        /// サーバー側で整合性チェックを行う.
        /// </summary>
        private static int curCmdSeqNo = 1;
        /// <summary>
        /// 現在のコマンドシーケンス番号です.
        /// </summary>
        public static int CurrentCommandSequenceNumber {
            get { return curCmdSeqNo; }
            // The constructor only reads this value and nothing in this class changes it, so a new
            // number takes effect only for commands built after it is set.
            set { curCmdSeqNo = value; }
        }

        /// <summary>
        /// セッションID
        /// </summary>
        public static string SessionID {
            get { return sessionID; }
            set { sessionID = value; }
        }

        /// <summary>
        /// 通信のコマンドを作成し，通信を開始します．
        /// </summary>
        /// <param name="argJson">引数JSON</param>
        protected ExecuteServerCodeCommand(string functionName, JsonObject argJson) {
            // Every command goes through the single main entry, and the command name travels in
            // cmd.
            entry = Kii.ServerCodeEntry("main");
            string sid = SessionID;

            // ここから Network::Login.Request の引数仕様
            var json = new JsonObject();
            json.Put("cmd", functionName);      // 実行するサーバーコード関数
            json.Put("sv", 5);                  // ビルド番号
            // A null session ID, the starting value of the static field, is sent as an empty
            // string.
            json.Put("sid", sid ?? string.Empty);                // セッション ID
            json.Put("av", ServerCodeVersion);  // サーバースクリプトのバージョン
            // The sequence number is captured at construction, so a command built before a change
            // carries the old number.
            json.Put("seq", curCmdSeqNo);       // シーケンス番号
            json.Put("dev", GetDeviceName());   // デバイス名
            // Reads UserDataManager.Instance, so its BasicInfo must be available before any
            // command is built.
            json.Put("ev", GetEventFlags());    // イベントフラグ
            json.Put("params", argJson);        // 送信パラメータ
            args = KiiServerCodeEntryArgument.NewArgument(json);
            // Execution starts here, inside the constructor. OnExecuteFinished runs when Kii
            // reports completion, so results are meaningful only after IsFinished turns true.
            entry.Execute(args, this.OnExecuteFinished);
        }

        /// <summary>
        /// Parses argJson as JSON text and then follows the same path as the JsonObject overload.
        /// </summary>
        protected ExecuteServerCodeCommand(string functionName, string argJson)
            : this(functionName, new JsonObject(argJson)) {
        }

        /// <summary>
        /// サーバーの処理が完了したかどうかの判定です.
        /// </summary>
        public override bool IsFinished {
            get { return this.finished; }
        }

        /// <summary>
        /// クラウドから受け取った生の応答です.
        /// </summary>
        public KiiServerCodeExecResult RawResult {
            get { return this.rawResult; }
        }

        /// <summary>
        /// 処理結果を表す値です.
        /// </summary>
        public override NetworkResult ResultCode {
            get { return this.resultCode; }
        }

        /// <summary>
        /// サーバデータベースから送られてきたユーザーデータです.
        /// </summary>
        public SerializedSaveData UserData {
            get { return this.userData; }
        }

        /// <summary>
        /// サーバー側で設定されたメッセージ文字列です.
        /// </summary>
        public string Message {
            get { return this.resultMessage; }
        }

        /// <summary>
        /// サーバーから送られてきたデータが記録されていた時刻です.
        /// </summary>
        public DateTime? TimeStamp {
            get { return this.timestamp; }
        }

        /// <summary>
        /// サーバー側の処理にかかった時間(秒).
        /// </summary>
        public float CommandTime {
            get { return this.commandTime; }
        }

        public DateTime? MaintenanceBeginTime { get { return this.maintenanceBegin; } }
        public DateTime? MaintenanceEndTime { get { return this.maintenanceEnd; } }

        public JsonObject ReturnValues {
            get { return this.returnValues; }
        }

        /// <summary>
        /// Hook for subclasses, called after the common fields on every outcome, failure included,
        /// so overrides check ResultCode first. Anything they throw becomes ParseError.
        /// </summary>
        protected virtual void OnFinished() {
        }

        /// <summary>
        /// Returns the device model cut to its first 48 characters, so a 60-character name is sent
        /// as its first 48. A null model is sent as (unknown).
        /// </summary>
        private string GetDeviceName() {
            var name = SystemInfo.deviceModel;
            if(name == null) {
                return "(unknown)";
            }
            if(name.Length < 48) {
                return name;
            }
            return name.Substring(0, 48);
        }

        /// <summary>
        /// Sends each event flag from the player's basic info as an integer, in the order
        /// AllEventFlags yields them.
        /// </summary>
        private JsonArray GetEventFlags() {
            // イベントフラグの一覧を送る
            var jarEvFlags = new JsonArray();
            var basicInfo = UserDataManager.Instance.BasicInfo;

            foreach( int ev in basicInfo.AllEventFlags) {
                jarEvFlags.Put(ev);
            }
            return jarEvFlags;
        }

        /// <summary>
        /// Kiiコールバック
        /// </summary>
        /// <param name="argEntry"></param>
        /// <param name="args"></param>
        /// <param name="result"></param>
        /// <param name="ex"></param>
        private void OnExecuteFinished(KiiServerCodeEntry argEntry, KiiServerCodeEntryArgument args,
            KiiServerCodeExecResult result, Exception ex)
        {
            // The outer try turns any unexpected failure into Unknown, while the finally block
            // marks the command finished whatever happened.
            try {
                this.rawResult = result;
                this.Exception = ex;
                if(ex == null) {
                    // 正常終了
                    try {
                        // Parse failures are caught here so that OnFinished still runs and the
                        // code becomes ParseError. An exception thrown while reading an absent
                        // field also lands here.
                        this.ParseResult(result);
                    }
                    catch(Exception pex) {
                        this.resultCode = NetworkResult.ParseError;
                        this.resultMessage = "返却データのパースに失敗しました.\n --> " + pex.Message;
                    }
                }
                else {
                    // 通信失敗
                    this.resultCode = NetworkUtility.KiiExceptionToNetworkResult(ex);
                    // The message keeps the exception's type name in front of its text, for
                    // example NetworkException: followed by the message.
                    this.resultMessage = ex.GetType().Name + ": " + ex.Message;
                }

                try {
                    // This runs on failure too, so subclasses return early unless ResultCode is
                    // Success. An exception here overrides whatever code parsing set.
                    this.OnFinished();
                }
                catch(Exception pex) {
                    this.resultCode = NetworkResult.ParseError;
                    this.resultMessage = "コマンド固有の返却データのパース中に問題が発生しました.\n --> " + pex.Message;
                }
            }
            catch(Exception lex) {
                this.resultCode = NetworkResult.Unknown;
                this.resultMessage = lex.GetType().Name + ": " + lex.Message;
            }
            finally {
                this.finished = true;
            }
        }

        private void ParseResult(KiiServerCodeExecResult result) {
            // A null result, or a response without returnedValue, is reported as InternalError
            // with the raw response text as the message.
            if(result == null || !result.ReturnedValue.Has("returnedValue")) {
                // 一致しない戻り値
                this.resultCode = NetworkResult.InternalError;
                this.resultMessage = (result == null) ?
                    "(KiiServerCodeExecResult is null)" :
                    result.ReturnedValue.ToString();
                return;
            }

            var retVal = result.ReturnedValue.GetJsonObject_Nullable("returnedValue");

            // ここから Network::Login.Response の返却仕様
            this.resultCode = (NetworkResult)retVal.GetInt("result");                   // ネットワーク処理の結果コード
            // The server's result code was cast straight to NetworkResult above, and the version
            // check below may still overwrite it.
            this.resultMessage = retVal.GetString_Nullable("message");                  // メッセージ
            // The timestamp and both maintenance times arrive as millisecond Unix timestamps and
            // are converted to DateTime?.
            this.timestamp = Priratix.DateTimeUtility.CreateFromNullableMillisecondUnixTimestamp(
                retVal.GetLong("timestamp"));                                           // データ生成日時
            // commandTime arrives in milliseconds, and dividing by 1000.0 gives seconds, so 1250
            // becomes 1.25.
            this.commandTime = (float)(retVal.GetLong("commandTime") / 1000.0);         // 処理時間
            this.maintenanceBegin = Priratix.DateTimeUtility.CreateFromNullableMillisecondUnixTimestamp(
                retVal.GetLong("maintenanceBegin"));                                    // メンテナンス開始日時
            this.maintenanceEnd = Priratix.DateTimeUtility.CreateFromNullableMillisecondUnixTimestamp(
                retVal.GetLong("maintenanceEnd"));                                      // メンテナンス終了日時

            var userdata = retVal.GetJsonObject_Nullable("userData");                   // ユーザーデータ

            // ユーザーデータを展開
            if(userdata != null) {
                int nSaveFormat = userdata.GetInt("version");
                // Only save format 5 is accepted. Any other version overrides the result with
                // OldVersion and leaves UserData null, though returnValues are still read below.
                if(nSaveFormat != 5) {
                    this.resultCode = NetworkResult.OldVersion;
                    this.resultMessage = "ユーザーデータのバージョンが想定と異なります.";
                } else {
                    // The user data is turned back into text and mapped onto SerializedSaveData
                    // with LitJson.
                    this.userData = LitJson.JsonMapper.ToObject<SerializedSaveData>(userdata.ToString());
                }
            }

            // 戻り値を展開
            this.returnValues = retVal.GetJsonObject_Nullable("returnValues");
        }
    }
}
