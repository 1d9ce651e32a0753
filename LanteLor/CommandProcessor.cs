/*
 * Turns incoming commands into async action creators for the Redux-style store, choosing by the
 * command's type. Most cases cast the command to its concrete class and hand its fields to the
 * action creator, together with the RPC and serializer services injected at construction. The
 * status case does its own work: it fetches a health status response over HTTP, maps failure
 * strings to remediation entities, and wraps the result in an ActionRequiredAction. A null return
 * means there is nothing to dispatch, either for an unhandled command type or for a status fetch
 * that produced no failure list.
 */
using Common.Logging;
using LanteLor.State;
using LanteLor.State.Actions;
using LanteLorLibrary.Command;
using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Web;
using Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanteLorLibrary;
using RegisterCommand = LanteLorLibrary.Command.RegisterCommand;

namespace LanteLor
{
    public class CommandProcessor
    {
        private static ILog logger = LogManager.GetLogger<App>();
        private readonly IEncryptionStateService encryptionStateService;
        private readonly IRpcClientService rpcClientService;
        private readonly ISerializeService serializeService;

        public IBaseHTTPClient ValnovanHTTPClient { get; private set; }
        public IActionCreator ActionCreator { get; private set; }
        public IStore<AppState> Store { get; private set; }

        public CommandProcessor(IBaseHTTPClient client, IActionCreator actionCreator, IStore<AppState> store,
                                IEncryptionStateService encryptionStateService, IRpcClientService rpcClientService, ISerializeService serializeService)
        {
            ValnovanHTTPClient = client;
            ActionCreator = actionCreator;
            Store = store;
            this.encryptionStateService = encryptionStateService;
            this.rpcClientService = rpcClientService;
            this.serializeService = serializeService;
        }

        /// <summary>
        /// Each case casts the command to the class that matches its Type value, so a command whose
        /// Type disagrees with its class throws InvalidCastException here.
        /// </summary>
        public async Task<AsyncActionCreator<AppState>> ProcessCommand(ICommand command)
        {
            switch (command.Type)
            {
                case CommandType.HealthReport:
                    logger.Debug("Executing health check report command");
                    var healthReportCommand = (HealthReportCommand)command;
                    // Health reports need the RPC client and serializer, so both are passed on
                    // along with the command.
                    var actionCreator = ActionCreator.ReportHealthData(healthReportCommand, rpcClientService, serializeService);
                    return actionCreator;
                case CommandType.Status:
                    // Check valnovan endpoint for help desk message and failure list.
                    logger.Debug("Executing status command");

                    // These stay null unless a non-null response arrives. A null failures list
                    // later decides that no action is produced.
                    IList<RemediationEntity> failures = null;
                    string helpDeskText = null;
                    string requiredVersion = null;
                    Dictionary<RemediationEntity, string> remediationMessages = null;

                    var statusCommand = (StatusCommand)command;

                    // An exception from the request or from reading the response is caught and
                    // logged. If it occurs before the failures list is created, the command yields
                    // null.
                    try
                    {
                        var response = await ValnovanHTTPClient.GetJson<EndpointHealthStatusResponse>(statusCommand.StatusUri);
                        if (response != null)
                        {
                            failures = new List<RemediationEntity>();
                            foreach (var remediationString in response.Status.Failures)
                            {
                                // Strings that map to Unknown are skipped. An Encryption failure
                                // becomes EncryptionUnsupported on a device that can't encrypt,
                                // and other entities pass through unchanged. For example,
                                // Encryption plus an unrecognised string on such a device gives
                                // [EncryptionUnsupported].
                                var remediationEntity = RemediationEntities.EntityFromString(remediationString);
                                if (remediationEntity == RemediationEntity.Unknown)
                                {
                                    continue;
                                }
                                else if (remediationEntity == RemediationEntity.Encryption)
                                {
                                    if (encryptionStateService.IsEncryptionSupported())
                                    {
                                        failures.Add(RemediationEntity.Encryption);
                                    }
                                    else
                                    {
                                        logger.Debug("Bitlocker is not supported by this device");
                                        failures.Add(RemediationEntity.EncryptionUnsupported);
                                    }
                                }
                                else
                                {
                                    failures.Add(remediationEntity);
                                }
                            }
                            helpDeskText = response.Status.HelpdeskMessage;
                            requiredVersion = response.Status.RequiredVersion;
                            // Each message value is converted with ToString, and pairs whose key
                            // maps to Unknown are removed before the dictionary is built, so the
                            // map never has an Unknown key.
                            remediationMessages = response.Status.RemediationMessages
                                .Select(pair => new KeyValuePair<RemediationEntity, string>(RemediationEntities.EntityFromString(pair.Key), pair.Value.ToString()))
                                .Where(pair => pair.Key != RemediationEntity.Unknown).ToDictionary(pair => pair.Key, pair => pair.Value);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error("Could not retrieve Action Required response from server", e);
                    }

                    // Only a missing or failed response leaves this null. A response with no
                    // failures still produces an action with an empty list.
                    if (null == failures)
                    {
                        return null;
                    }
                    // The plain action is wrapped so that every case returns the same async
                    // action-creator type.
                    return ActionCreator.AsyncAction(new ActionRequiredAction(failures, helpDeskText, requiredVersion, remediationMessages));
                case CommandType.CloseApp:
                    var closeAppCommand = (LanteLorLibrary.Command.CloseAppCommand)command;
                    // The calling process name and close interval are passed through unchanged.
                    return ActionCreator.CloseApp(closeAppCommand.CallingProcessFileName, closeAppCommand.CloseCommandInterval);
                case CommandType.NotifyUpdate:
                    return ActionCreator.NotifyUpdate();
                case CommandType.Register:
                    logger.Debug("Executing register command");
                    var registerCommand = (LanteLorLibrary.Command.RegisterCommand)command;
                    // TransactionId is passed in its string form. The other registration fields
                    // are forwarded as they are.
                    return ActionCreator.Register(rpcClientService, serializeService, registerCommand.AccountKey,
                                                  registerCommand.UserKey,
                                                  registerCommand.ComputerKey,
                                                  registerCommand.IsComputerPublicKeyMissing,
                                                  registerCommand.TransactionId.ToString(),
                                                  registerCommand.Url,
                                                  registerCommand.BrowserLabel,
                                                  registerCommand.BrowserVersion,
                                                  registerCommand.BrowserProcessName);
                // Command types without a case produce no action.
                default:
                    return null;
            }
        }
    }
}
