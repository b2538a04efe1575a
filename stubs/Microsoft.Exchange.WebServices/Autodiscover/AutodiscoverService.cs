// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): autodiscover, answered from the mailboxes the store holds.
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public enum UserSettingName
    {
        UserDisplayName, UserDN, UserDeploymentId, InternalMailboxServer, InternalRpcClientServer, InternalMailboxServerDN,
        InternalWebClientUrls, InternalEwsUrl, InternalEmwsUrl, ExternalMailboxServer, ExternalMailboxServerRequiresSSL,
        ExternalMailboxServerAuthenticationMethods, ExternalWebClientUrls, ExternalEwsUrl, ExternalEmwsUrl, CasVersion,
        EwsSupportedSchemas, MailboxDN, ActiveDirectoryServer, AutoDiscoverSMTPAddress
    }

    public enum AutodiscoverErrorCode
    {
        NoError, RedirectAddress, RedirectUrl, InvalidUser, InvalidRequest, InvalidSetting, SettingIsNotAvailable,
        ServerBusy, InvalidDomain, NotFederated, InternalServerError
    }

    public class AutodiscoverLocalException : ServiceLocalException
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }

    public sealed class GetUserSettingsResponse
    {
        internal GetUserSettingsResponse()
        {
            Settings = new Dictionary<UserSettingName, object>();
        }

        public AutodiscoverErrorCode ErrorCode { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public string SmtpAddress { get; internal set; }
        public string RedirectTarget { get; internal set; }
        public IDictionary<UserSettingName, object> Settings { get; private set; }

        public bool TryGetSettingValue<T>(UserSettingName setting, out T value)
        {
            object v;
            bool found = Settings.TryGetValue(setting, out v) && v is T;
            value = found ? (T)v : default(T);
            return found;
        }
    }

    /// <summary>Answers for the mailboxes of the store named by Url, or else by the EWS_STORE setting (see Store.OpenDefault).</summary>
    public sealed class AutodiscoverService
    {
        public AutodiscoverService() { }
        /// <summary>
        /// The requested version is ignored here, unlike the EWS Managed API, which sends it with
        /// its requests.
        /// </summary>
        public AutodiscoverService(ExchangeVersion requestedServerVersion) { }
        public AutodiscoverService(string domain) { Domain = domain; }
        public AutodiscoverService(Uri url) { Url = url; }

        public string Domain { get; set; }
        public Uri Url { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback { get; set; }
        public bool TraceEnabled { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public ITraceListener TraceListener { get; set; }

        public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
        {
            if (TraceEnabled && TraceListener != null) TraceListener.Trace("AutodiscoverRequest", "GetUserSettings " + userSmtpAddress);
            // Settings come from a local store rather than an autodiscover endpoint over HTTP, so
            // the redirection callback is never called.
            var store = Url != null ? Data.Store.Open(Url) : Data.Store.OpenDefault();
            var response = new GetUserSettingsResponse { SmtpAddress = userSmtpAddress };
            var user = store.FindUser(userSmtpAddress);
            if (user == null)
            {
                response.ErrorCode = AutodiscoverErrorCode.InvalidUser;
                response.ErrorMessage = "The email address can't be found.";
                return response;
            }
            var web = Credentials as WebCredentials;
            if (web != null && web.Network != null)
                store.Authenticate(web.Network.UserName, web.Network.Password, web.Network.Domain);
            foreach (var name in userSettingNames)
            {
                object value = Value(name, store, user);
                if (value != null) response.Settings[name] = value;
            }
            return response;
        }

        static object Value(UserSettingName name, Data.Store store, Data.StoreUser user)
        {
            switch (name)
            {
                case UserSettingName.UserDisplayName: return user.DisplayName;
                case UserSettingName.AutoDiscoverSMTPAddress: return user.Smtp;
                case UserSettingName.InternalEwsUrl:
                case UserSettingName.ExternalEwsUrl: return store.Url;
                case UserSettingName.CasVersion: return Data.Store.ServerVersion;
                case UserSettingName.EwsSupportedSchemas: return "Exchange2007, Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1";
                // This value is fixed here, whereas real autodiscover reports the server's
                // setting.
                case UserSettingName.ExternalMailboxServerRequiresSSL: return false;
                case UserSettingName.InternalMailboxServer:
                case UserSettingName.ExternalMailboxServer: return "localhost";
                default: return null;
            }
        }
    }
}
