/*
 * Signs the player in to Kii without the server-code envelope. If no access token is saved in
 * PlayerPrefs, it registers a pseudo user and saves its token; otherwise it logs in with the saved
 * token. Each path is an iterator of IAction driven by a CoroutineProcessor, with the Kii
 * callbacks wrapped in small sub-commands that flag completion. A failure is kept in Exception,
 * and ResultCode is derived from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KiiCorp.Cloud.Storage;
using Priratix;
using JsonOrg;

namespace Forest {
    public class LoginCommand : NetworkCommand {
        private class RegisterSubCommand : IAction {
            private bool finished;
            private KiiUser user;
            private Exception ex;

            public RegisterSubCommand(UserFields userFields) {
                // The Kii request starts in the constructor, and the callback stores the user and
                // the error before setting finished.
                KiiUser.RegisterAsPseudoUser(userFields, this.OnFinishedOfUserRegistration);
            }

            public bool IsFinished { get { return this.finished; } }
            public KiiUser UserData { get { return this.user; } }
            public Exception Exception { get { return this.ex; } }

            private void OnFinishedOfUserRegistration(KiiUser user, Exception ex) {
                this.user = user;
                this.ex = ex;
                this.finished = true;
            }
        }

        private class LoginSubCommand : IAction {
            private bool finished;
            private KiiUser user;
            private Exception ex;

            public LoginSubCommand(string token) {
                KiiUser.LoginWithToken(token, this.OnFinishedOfLogin);
            }

            public bool IsFinished { get { return this.finished; } }
            public KiiUser UserData { get { return this.user; } }
            public Exception Exception { get { return this.ex; } }

            private void OnFinishedOfLogin(KiiUser user, Exception ex) {
                this.user = user;
                this.ex = ex;
                this.finished = true;
            }
        }

        private CoroutineProcessor coroutine;
        private bool createNew;
        private KiiUser user;

        public LoginCommand() {
            // The path is chosen once at construction, so a token saved later only affects the
            // next LoginCommand.
            if(!PlayerPrefs.HasKey("accessToken")) {
                this.createNew = true;
                this.coroutine = new CoroutineProcessor(this.CreateUserData());
            } else {
                this.createNew = false;
                this.coroutine = new CoroutineProcessor(this.Login());
            }
        }

        public override bool IsFinished { get { return this.coroutine == null || this.coroutine.IsFinished; } }
        /// <summary>
        /// Derived from Exception alone: null maps to Success, so the code reads as Success until a
        /// sub-command fails.
        /// </summary>
        public override NetworkResult ResultCode { get { return NetworkUtility.KiiExceptionToNetworkResult(this.Exception); } }
        public KiiUser KiiUser { get { return this.user; } }
        public bool CreatesNewUser { get { return this.createNew; } }

        // ログイン
        private IEnumerable<IAction> Login() {
            var token = PlayerPrefs.GetString("accessToken", string.Empty);
            var login = new LoginSubCommand(token);
            // The sub-command is handed to the coroutine processor, and the code below reads its
            // result.
            yield return login;
            if(login.Exception != null) {
                Exception = login.Exception;
                // On failure the user stays null and push registration is skipped.
                yield break;
            }
            this.user = login.UserData;
            PushManager.instance.RegisterPush();
        }

        // ユーザー登録
        private IEnumerable<IAction> CreateUserData() {
            var userFields = new UserFields();
            userFields.Displayname = NetworkUtility.GetUserDisplayName();

            var registration = new RegisterSubCommand(userFields);
            yield return registration;
            // A failed registration stores nothing in PlayerPrefs, so the next LoginCommand tries
            // to register again.
            if(registration.Exception != null) {
                Exception = registration.Exception;
                yield break;
            }

            // アクセストークンを保存
            PlayerPrefs.SetString("accessToken", KiiUser.AccessToken);
            SaveDataManager.Instance.Initialize();
            this.user = registration.UserData;
            PushManager.instance.RegisterPush();
        }
    }
}
