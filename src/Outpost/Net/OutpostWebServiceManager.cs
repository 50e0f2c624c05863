using System.Linq;
using BestHTTP;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.UI;
using Pellabex.Senso.Model.Net;
using UnityEngine;

namespace Pellabex.Outpost.Net
{
    /// <summary>
    /// The game's requests to the shared web service. A request that fails on the way (no
    /// connection, time-out, abort) offers the player to send it again; a custom error status from
    /// the config's list shows its maintenance or ban popup. Anything else reaches the caller's
    /// error callback unchanged.
    /// </summary>
    public static class OutpostWebServiceManager
    {
        /// <summary>
        /// Custom status codes the web service answers while it is under maintenance and for a
        /// banned user. Both are listed in Config.BushidoCustomErrorStatusCodes.
        /// </summary>
        public const int MaintenanceStatusCode = 503;
        public const int BanStatusCode = 403;

        /// <summary>
        /// Sends data to the route on WebServiceManager.Shared. The complete callback and extraData
        /// reach the caller as with a plain request; the error callback runs only once the player
        /// gives up retrying, or at once for errors a retry would not mend.
        /// </summary>
        public static HTTPRequest RetriableRequest(string route, WebServiceRequestData data,
            RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null,
            int priority = -1, object extraData = null)
        {
            return WebServiceManager.Shared.Request(route, data, completeCallback,
                (request, error, statusCode, message, requestExtraData) =>
                    OnRequestError(route, data, completeCallback, errorCallback, priority, request, error, statusCode, message, requestExtraData),
                priority, extraData);
        }

        /// <summary>
        /// Shows the popup of a custom error status and returns true, or returns false when the
        /// status is none of the known ones. Either popup quits the app when it is left, since no
        /// request can succeed meanwhile.
        /// </summary>
        public static bool ProcessCustomError(int statusCode, string message)
        {
            Locale titleLocale;
            Locale bodyLocale;
            switch (statusCode)
            {
                case MaintenanceStatusCode:
                    titleLocale = LocalisationManager.MaintenanceTitleLocaleId.ToLocale();
                    bodyLocale = LocalisationManager.MaintenanceBodyLocaleId.ToLocale();
                    break;
                case BanStatusCode:
                    titleLocale = LocalisationManager.BanTitleLocaleId.ToLocale();
                    bodyLocale = LocalisationManager.BanBodyLocaleId.ToLocale();
                    break;
                default:
                    return false;
            }

            Debug.LogWarning($"[OutpostWebServiceManager.ProcessCustomError] status {statusCode} {message}");

            UIManager.ShowPopup(titleLocale, bodyLocale, new[] { LocalisationManager.OptionAcceptLocaleId.ToLocale() },
                Application.Quit, optionIndex => Application.Quit());

            return true;
        }

        private static void OnRequestError(string route, WebServiceRequestData data,
            RequestCompleteCallback completeCallback, RequestErrorCallback errorCallback, int priority,
            HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            Debug.LogWarning($"[OutpostWebServiceManager.OnRequestError] {route} failed with {error} {statusCode} {message}");

            switch (error)
            {
                case RequestError.Command:
                    if (ConfigManager.Config.BushidoCustomErrorStatusCodes.Contains(statusCode) &&
                        ProcessCustomError(statusCode, message))
                    {
                        return;
                    }

                    break;

                case RequestError.Request:
                case RequestError.Aborted:
                case RequestError.ConnectionTimedOut:
                case RequestError.TimedOut:
                    // Option 1 sends the same request again; option 0 or closing gives up.
                    UIManager.ShowPopup(LocalisationManager.GeneralErrorTitleLocaleId.ToLocale(),
                        LocalisationManager.GeneralErrorBodyLocaleId.ToLocale(),
                        new[] { LocalisationManager.OptionCancelLocaleId.ToLocale(), LocalisationManager.OptionAcceptLocaleId.ToLocale() },
                        () => errorCallback?.Invoke(request, error, statusCode, message, extraData),
                        optionIndex =>
                        {
                            if (optionIndex == 1)
                            {
                                RetriableRequest(route, data, completeCallback, errorCallback, priority, extraData);
                            }
                            else
                            {
                                errorCallback?.Invoke(request, error, statusCode, message, extraData);
                            }
                        });

                    return;
            }

            errorCallback?.Invoke(request, error, statusCode, message, extraData);
        }
    }
}
