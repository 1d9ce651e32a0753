/*
 * Declares the factory for the app's asynchronous actions: each method returns an
 * AsyncActionCreator over AppState, which receives a dispatcher and a state getter only when run
 * through the store's Dispatch extension.
 */
using LanteLorLibrary.Utilities.Services;
using Redux;
using System;
using LanteLorLibrary.Command;
using LanteLorLibrary.Communication;

namespace LanteLor.State
{
    public interface IActionCreator
    {
        /// <summary>
        /// Every parameter is optional, defaulting to false or null.
        /// </summary>
        AsyncActionCreator<AppState> PerformHealthCheck(bool checkForOsUpdates = false, CommunicationScheme communicationScheme = null, string httpOrigin = null, string browserFilename = null, string desktopSessionKey = null);
        AsyncActionCreator<AppState> ReportHealthData(HealthReportCommand healthReportCommand, IRpcClientService rpcClientService, ISerializeService serializeService);
        AsyncActionCreator<AppState> CloseApp(string callingProcessFileName, int closeAppRetryInterval);
        AsyncActionCreator<AppState> NotifyUpdate();
        /// <summary>
        /// Like ReportHealthData, receives the RPC and serialization services as arguments rather
        /// than holding them.
        /// </summary>
        AsyncActionCreator<AppState> Register(IRpcClientService rpcClientService, ISerializeService serializeService, string akey, string ukey, string compkey, bool isComputerPublicKeyMissing, string txid, Uri url, string browserLabel, string browserVersion, string browserProcessName);
        AsyncActionCreator<AppState> AsyncAction(IAction action);
    }
}
