/*
 * ExecuteCommand wraps a command factory, a cancel flag and a list of result codes to ignore in a
 * context, then runs it as a coroutine behind an IAction. The file also holds a party repair step
 * and a time formatter.
 */
using System;
using UnityEngine;
using Priratix;
using JsonOrg;

namespace Forest {
    public static partial class NetworkCommandHelper {

        // 再接続
        private class Context<T>  where T : ExecuteServerCodeCommand {
            public T currentCommand = null;
            /// <summary>
            /// This is a factory rather than an instance because constructing a command sends its
            /// request, so each call starts a new request.
            /// </summary>
            public Func<T> commandGenerator;
            public bool cancelable;
            public NetworkResult[] ignoreList;

            public Context(Func<T> commandGenerator, bool cancelable, NetworkResult[] ignoreList) {
                this.commandGenerator = commandGenerator;
                this.cancelable = cancelable;
                this.ignoreList = ignoreList;
            }
        }
        static bool s_refreshReq;

        public static IAction<T> ExecuteCommand<T>(Func<T> commandGenerator, bool cancelable,
            params NetworkResult[] ignoreList) where T : ExecuteServerCodeCommand
        {
            var context = new Context<T>(commandGenerator, cancelable, ignoreList);

            var process = new CoroutineProcessor(ExecuteCommandProcess<T>(context));
            // The result is read through a lambda, so callers get whatever command is in
            // currentCommand when they ask, not the one at creation.
            return new ResultAction<T>(process, () => context.currentCommand);
        }

        private static void ValidatePartyData() {
            // パーティに欠損があるなら補正する
            var manager = UserDataManager.Instance;
            foreach(var party in manager.Parties) {
                for(int i = 0; i < PartyInfo.NumberOfMembers; ++i) {
                    // One missing unit resets the whole party, and break stops the scan since the
                    // party is already reset.
                    if(!manager.Units.ContainsKey(party.Members[i])) {
                        party.Reset();
                        break;
                    }
                }
            }
        }

        private static string FormatTime(DateTime? dateTime) {
            if(!dateTime.HasValue) {
                return "??:??";
            }

            var d = dateTime.Value;
            // Any time in a later calendar year shows as (未定), so on the last day of a year a time
            // early the next day is already shown that way.
            if(d.Year >= (ClientTime.Now.Year + 1)) {
                return "(未定)";
            }

            return dateTime.Value.ToString("HH:mm");
        }
    }
}
