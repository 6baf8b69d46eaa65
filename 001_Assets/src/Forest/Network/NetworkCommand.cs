/*
 * Defines what every network command exposes: a finish flag, a result code and an exception. It
 * also provides an extension that sorts result codes into those that call for an app restart.
 */
using System;
using UnityEngine;
using KiiCorp.Cloud.Storage;
using JsonOrg;
using Priratix;

namespace Forest {
    public abstract class NetworkCommand : IAction {
        private Exception ex;

        public abstract bool IsFinished {
            get;
        }
        public abstract NetworkResult ResultCode {
            get;
        }

        protected NetworkCommand() {
        }

        public Exception Exception {
            get { return this.ex; }
            // Only subclasses can set the exception, and LoginCommand derives its result code from
            // it.
            protected set { this.ex = value; }
        }
    }

    public static class NetworkResultExtension {
        public static bool MeansThatAppShouldRestart(this NetworkResult self) {
            switch(self) {
            case NetworkResult.OldVersion:
            case NetworkResult.InvalidSessionID:
            case NetworkResult.SessionTimeout:
            case NetworkResult.Authorization:  // 不正クライアント
            case NetworkResult.AccountBanned:   // 利用者無効
            case NetworkResult.Maintenance:
            case NetworkResult.MaintenanceEnd:
            case NetworkResult.UserNotFound:
                // Version, session, authorization, ban, maintenance and missing-user codes return
                // true. Every other code, Success included, returns false.
                return true;

            default:
                return false;
            }
        }
    }
}
