using System;
using System.Collections.Generic;
using System.Linq;
using Priratix;

namespace Forest {
    public static partial class NetworkCommandHelper {

        /// <summary>
        /// キャンセルできない形でコマンドを実行します.
        /// </summary>
        public static IAction<T> ExecuteCommand<T>(Func<T> commandGenerator) where T : ExecuteServerCodeCommand {
            return ExecuteCommand(commandGenerator, false);
        }

        // コマンドを実行し, 失敗したらダイアログを出して作り直して再実行する
        private static IEnumerable<IAction> ExecuteCommandProcess<T>(Context<T> c) where T : ExecuteServerCodeCommand {
            while(true) {
                c.currentCommand = c.commandGenerator();
                yield return c.currentCommand;

                var command = c.currentCommand;
                if(command.TimeStamp.HasValue) {
                    ClientTime.SourceTime = command.TimeStamp;
                }
                if(command.UserData != null) {
                    UserDataManager.Instance.Deserialize(command.UserData);
                    if(UserDataManager.Instance.Units.Count >= PartyInfo.NumberOfMembers) {
                        ValidatePartyData();
                    }
                }

                var code = command.ResultCode;
                if(code == NetworkResult.Success) {
                    ExecuteServerCodeCommand.CurrentCommandSequenceNumber++;
                    yield break;
                }
                if(c.ignoreList.Contains(code)) {
                    yield break;
                }
                if(code == NetworkResult.Maintenance || code == NetworkResult.MaintenanceEnd) {
                    yield return MessageDialog.Open("network_maintenance",
                        FormatTime(command.MaintenanceBeginTime), FormatTime(command.MaintenanceEndTime));
                    yield break;
                }
                if(code.MeansThatAppShouldRestart()) {
                    yield return MessageDialog.Open("network_restart", ((int)code).ToString());
                    yield break;
                }
                if(c.cancelable) {
                    var dialog = MessageDialog.Open("network_retry", ((int)code).ToString());
                    yield return dialog;
                    if(dialog.Result != MessageDialog.ResultType.Yes) {
                        yield break;
                    }
                } else {
                    yield return MessageDialog.Open("network_force_retry", ((int)code).ToString());
                }
            }
        }
    }
}
