/*
 * Maps a URI plus the HTTP server's extra parameters to one ICommand, or to null. ParseUriString
 * takes the command name from the host of a launch URI or from the trimmed path of an HTTP(S)
 * request. It splits the query into a case-insensitive dictionary and hands it to a branch for
 * that command. GetValue and GetUri turn blank or non-absolute values into null, so each branch
 * only has to check for null. The close and notify_update commands need the Origin parameter to
 * equal the updater's origin; the other commands do not check it.
 */
using LanteLorLibrary.Communication;
using LanteLorLibrary.Configuration;
using System;
using System.Collections.Generic;

namespace LanteLorLibrary.Command
{
    /// <summary>
    /// Turns a launch URI (scheme://command?...) or a request to the app's local server
    /// (http(s)://127.0.0.1:port/command?...) into its command. Missing or malformed parameters give no command.
    /// </summary>
    public static class CommandParser
    {
        /// <summary>Key in the additional parameters: the Origin header of the HTTP request.</summary>
        public const string OriginParameter = "Origin";

        /// <summary>Key in the additional parameters: the executable of the process that sent the HTTP request.</summary>
        public const string CallingProcessFileNameParameter = "CallingProcessFileName";

        /// <summary>
        /// Parses the command named by the URI's host (launch URI) or first path segment (HTTP request).
        /// The additional parameters come from the HTTP server, never from the URI.
        /// </summary>
        /// <returns>the command, or null if the URI names no known command or lacks what it needs</returns>
        public static ICommand ParseUriString(Uri uri, Dictionary<string, string> additionalParams)
        {
            // Https and Http map to their own schemes; every other scheme, including the app's
            // launch scheme, counts as a launch URI.
            var scheme = CommunicationScheme.FromUri(uri);
            var name = scheme == CommunicationScheme.LaunchUri ? uri.Host : uri.AbsolutePath.Trim('/');
            // Uri.Query keeps its leading "?", which ParseQuery strips; an empty query gives an
            // empty dictionary.
            var query = ParseQuery(uri.Query);
            string origin = null;
            string callingProcessFileName = null;
            // With null additional parameters, as for a launch URI, both values stay null;
            // TryGetValue also leaves null when a key is absent.
            additionalParams?.TryGetValue(OriginParameter, out origin);
            additionalParams?.TryGetValue(CallingProcessFileNameParameter, out callingProcessFileName);
            // The comparison is an exact ordinal match, so a null origin never counts as the
            // updater.
            var fromUpdater = origin == Constants.AutoUpdater.AppUpdaterOrigin;

            // Names match in any letter case, so "HealthReport" and "healthreport" both select the
            // health report branch.
            switch (name.ToLowerInvariant())
            {
                case "healthreport":
                    return ParseHealthReport(query, scheme, origin, callingProcessFileName);
                case "status":
                    var statusUri = GetUri(query, "status_uri");
                    // The status command needs an absolute status_uri; a relative or blank one
                    // gives no command.
                    return statusUri == null ? null : new StatusCommand { StatusUri = statusUri };
                case "register":
                    return ParseRegister(query);
                case "valnovanconnect":
                    var route = GetValue(query, "route");
                    var message = GetValue(query, "message");
                    // The route and the message are both required and must be non-blank.
                    return route == null || message == null ? null
                        : new ValnovanConnectAlertCommand { ValnovanConnectRoute = route, ValnovanConnectMessage = message };
                case "close":
                    // CloseCommandInterval keeps its default of 5000 ms; only the caller's
                    // executable name is carried over.
                    return fromUpdater ? new CloseAppCommand { CallingProcessFileName = callingProcessFileName } : null;
                case "notify_update":
                    return fromUpdater ? new NotifyUpdateCommand() : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only txid and an absolute service_uri are required; every other field may stay null. The
        /// transport details come from the server rather than the query.
        /// </summary>
        private static ICommand ParseHealthReport(Dictionary<string, string> query, CommunicationScheme scheme, string origin, string callingProcessFileName)
        {
            var transactionId = GetValue(query, "txid");
            var serviceUri = GetUri(query, "service_uri");
            if (transactionId == null || serviceUri == null)
            {
                return null;
            }

            return new HealthReportCommand
            {
                TransactionID = transactionId,
                ServiceUri = serviceUri,
                AKey = GetValue(query, "akey"),
                UKey = GetValue(query, "ukey"),
                BrowserLabel = GetValue(query, "browser_label"),
                BrowserVersion = GetValue(query, "browser_version"),
                BrowserProcessName = GetValue(query, "browser_process"),
                DesktopSessionKey = GetValue(query, "desktop_session_key"),
                CommunicationScheme = scheme,
                HttpOrigin = origin,
                BrowserFilename = callingProcessFileName
            };
        }

        /// <summary>
        /// A register command needs akey, ukey, txid and an absolute url; compkey and the browser
        /// fields are optional.
        /// </summary>
        private static ICommand ParseRegister(Dictionary<string, string> query)
        {
            var accountKey = GetValue(query, "akey");
            var userKey = GetValue(query, "ukey");
            var transactionId = GetValue(query, "txid");
            var url = GetUri(query, "url");
            // A missing flag reads as "False". bool.TryParse accepts "true" or "false" in any
            // case, but a value such as "1" fails and drops the whole command.
            var computerKeyMissing = GetValue(query, "computer_key_missing") ?? bool.FalseString;
            if (accountKey == null || userKey == null || transactionId == null || url == null
                || !bool.TryParse(computerKeyMissing, out var isComputerPublicKeyMissing))
            {
                return null;
            }

            return new RegisterCommand
            {
                AccountKey = accountKey,
                UserKey = userKey,
                ComputerKey = GetValue(query, "compkey"),
                IsComputerPublicKeyMissing = isComputerPublicKeyMissing,
                TransactionId = transactionId,
                Url = url,
                BrowserLabel = GetValue(query, "browser_label"),
                BrowserVersion = GetValue(query, "browser_version"),
                BrowserProcessName = GetValue(query, "browser_process")
            };
        }

        /// <summary>
        /// Turns "?a=1&amp;b=x%20y" into {a:"1", b:"x y"}.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // a launch URI handed over by the shell ends in "/", which would stick to the last value
            foreach (var pair in query.TrimStart('?').TrimEnd('/').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                // Splitting at the first '=' only keeps later ones in the value ("k=a=b" gives k →
                // "a=b"). A key without '=' maps to "". A repeated key keeps its last value.
                parameters[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : "";
            }
            return parameters;
        }

        /// <summary>
        /// '+' becomes a space before unescaping, so an encoded "%2B" still ends as a literal plus:
        /// "a+b%2B" gives "a b+".
        /// </summary>
        private static string Unescape(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));

        private static string GetValue(Dictionary<string, string> query, string key)
        {
            // An empty or whitespace value counts as missing, so a key given without a value is
            // treated as absent.
            return query.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value) ? value : null;
        }

        private static Uri GetUri(Dictionary<string, string> query, string key)
        {
            var value = GetValue(query, key);
            // Only absolute URIs pass; a relative value such as "/path" yields null.
            return value != null && Uri.TryCreate(value, UriKind.Absolute, out var uri) ? uri : null;
        }
    }
}
