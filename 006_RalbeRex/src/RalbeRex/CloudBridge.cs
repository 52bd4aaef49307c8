/*
 * Wraps a remote REST service behind one shared RestClient, covering sign-in variants,
 * subscription and heartbeat checks, registration, metadata upload plus a background media upload,
 * live event start and stop, user settings and a generic JSON request helper. The constructor sets
 * the base URL, proxy, cookie container and a process-wide certificate callback. Most methods then
 * build a request whose resource is the resources prefix plus an endpoint path, run it
 * synchronously on that client, and hand the response to a parser or handler that fills ref or out
 * results. Session state lives in the instance: cookies in the client's container, the loggedIn
 * flag set by the login handler, the stored User and Pass, the login endpoint picked by
 * SetLoginApiVersion, and the product and language names sent with most requests. UploadMetadata,
 * UploadMedia and the event and vivu methods refuse to run until a login response has set
 * loggedIn, and Logout clears cookies and credentials.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using RestSharp;
using RestSharp.Authenticators;

using System.Web.Script.Serialization;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Globalization;

namespace RalbeRex
{
    public class CloudBridge : IRalbeRex
    {
        /// <summary>
        /// Upload target details filled from a SUCCESS response in UploadMetadata. Each OK-status
        /// parse there first resets them to empty strings, so after a failed upload they hold empty
        /// values rather than the previous upload's values. m_date stays empty unless the response
        /// carries a "date" key. m_Url is only read by the Url property.
        /// </summary>
        public string m_key = String.Empty;
        public string m_confirmId = String.Empty;
        public string m_bucket = String.Empty;
        public string m_accessKeyID = String.Empty;
        public string m_secretAccessKey = String.Empty;
        public string m_date = String.Empty;
        public string m_Url = String.Empty;
        /// <summary>
        /// Embed URL from the last successful metadata upload, or empty when the response had no
        /// "embedUrl" key; exposed read-only through SharedVideoURL.
        /// </summary>
        private string m_embedUrl = String.Empty;

        /// <summary>
        /// Static, so one lock is shared by every CloudBridge instance. It is handed to each
        /// UploadThread and taken by CancelUpload around the abort, so the abort is serialized with
        /// any work done under the same lock.
        /// </summary>
        private static readonly Object m_lock = new Object();

        /// <summary>
        /// Sent as the "product" form field by most requests; stays empty until SetProductName is
        /// called, so it must be set before logging in for the server to receive a product.
        /// </summary>
        private string m_product = String.Empty;
        /// <summary>
        /// Endpoint paths relative to the resources prefix; each request builds its resource as
        /// prefix + path.
        /// </summary>
        private static string mApiCheckSubs = "api/getTokenAndSub";
        private static string mApiSendEmail = "api/sendMail";
        private static string mApiSendReport = "api/sendReport";
        private static string mApiGetAvts = "api/listAvatarCreator";
        private static string mApiDelAvt = "api/deleteAvatarCreator";

        /// <summary>
        /// Sent as the "language" field. This is separate from the "lang" field, which SendEmail
        /// and SendReport take from the current culture and Heartbeat takes from its caller.
        /// </summary>
        private string mLanguage = "en-US";

        /// <summary>
        /// Shared by nearly every call. Its cookie container carries the session between requests,
        /// and login methods set its Authenticator for one request and then clear it, so whatever
        /// is left on it applies to all later calls.
        /// </summary>
        public RestClient m_client;

        /// <summary>
        /// Becomes true inside the OK branch of LoginResponseHandler and false in Logout; the
        /// upload, event and vivu methods check it before sending anything.
        /// </summary>
        private Boolean loggedIn = false;
        /// <summary>
        /// Caches a successful AuthCheck so IsAccountActivated asks the server only until the first
        /// success; Logout resets it.
        /// </summary>
        private Boolean mActivated = false;
        /// <summary>
        /// Credentials saved by the password-based logins after their request completes, whatever
        /// the outcome. User is also updated from the server's username, used as the "id" in the
        /// JSON PostEvent, and together with Pass feeds IsAccountActivated's basic auth and each
        /// UploadThread.
        /// </summary>
        private string User;
        private string Pass;

        /// <summary>
        /// Display name taken from the login response's "name" key; GetFriendlyUsername returns it
        /// only while loggedIn is true.
        /// </summary>
        private string prettyName;
        /// <summary>
        /// Set true just before the upload thread starts and set false only by CancelUpload;
        /// IsUploadingData looks at the thread's liveness instead of this flag.
        /// </summary>
        public Boolean uploading = false;

        /// <summary>
        /// Holds the first &lt;id&gt; element text from the last successful CreateLiveVivuEvent
        /// response.
        /// </summary>
        private string flow_id = null;

        /// <summary>
        /// Thread and worker object for the current media upload; each UploadMedia call overwrites
        /// both, so CancelUpload and IsUploadingData only see the newest thread.
        /// </summary>
        private Thread m_uploadThread;
        private UploadThread m_uploadObj;

        /// <summary>
        /// Optional (level, message) callback; every logging site tests it for null first, and
        /// AddLog wraps the same test.
        /// </summary>
        public LogMethodType logger = null;

        /// <summary>
        /// Reads a &lt;resp&gt; document with status, message and an events list. Status and
        /// message are read eagerly in the constructor, so a missing node fails there through a
        /// null SelectSingleNode result, before the caller can inspect anything.
        /// </summary>
        private class EnumEventResponseParser
        {
            public EnumEventResponseParser(string text)
            {
                m_doc = new XmlDocument();
                // A null resolver stops the document from fetching external DTDs or entities while
                // parsing server text.
                m_doc.XmlResolver = null;
                m_doc.LoadXml(text);
                m_status = m_doc.DocumentElement.SelectSingleNode("/resp/status").InnerText;
                m_message = m_doc.DocumentElement.SelectSingleNode("/resp/message").InnerText;
            }

            /// <summary>
            /// Builds one EventStruct per child element of /resp/events, reading event_id, name and
            /// state from each child. For example, two child elements give an array of length 2,
            /// and an empty events list gives an empty array rather than null.
            /// </summary>
            public EventStruct[] GetEvents()
            {
                XmlNodeList xmlEvents = m_doc.DocumentElement.SelectNodes("/resp/events/*");
                EventStruct[] eventList = new EventStruct[xmlEvents.Count];
                for (int i = 0; i < xmlEvents.Count; i++)
                {
                    eventList[i].id = xmlEvents.Item(i).SelectSingleNode("event_id").InnerText;
                    eventList[i].name = xmlEvents.Item(i).SelectSingleNode("name").InnerText;
                    eventList[i].state = xmlEvents.Item(i).SelectSingleNode("state").InnerText;
                }

                return eventList;
            }

            private XmlDocument m_doc;
            public string m_status;
            public string m_message;
        };

        /// <summary>
        /// Sets up the shared client once; the base URL comes from the embedded server resource and
        /// can later be replaced by SetApiPrefix.
        /// </summary>
        public CloudBridge()
        {
            m_client = new RestClient();
            m_client.BaseUrl = new Uri(RalbeRex.Properties.Resources.server);
            // Uses the system proxy and passes the current Windows user's default credentials to
            // it, so requests work behind authenticating proxies.
            m_client.Proxy = WebRequest.DefaultWebProxy;
            m_client.Proxy.Credentials = CredentialCache.DefaultCredentials;
            // A fresh container is what lets session cookies set by the server, and the PHPSESSID
            // cookie added in CookieLogin, ride along on later calls; Logout replaces it to end
            // the session.
            m_client.CookieContainer = new CookieContainer();

            // ServicePointManager is static, so this callback governs every HTTPS connection in
            // the AppDomain, including other clients, and each new CloudBridge replaces the
            // callback set by the previous one.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(
                delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    if (sslPolicyErrors == SslPolicyErrors.None)
                        return true;

                    // When the chain reports any policy error, the connection is accepted only if
                    // the certificate's hash string (uppercase hex of its SHA-1 hash) equals this
                    // fixed value; every other failing certificate is rejected.
                    if (certificate.GetCertHashString() == "DF16B3D387B78DA368064AAA6A4C440CDFD9431C")
                    {
                        return true;
                    }

                    return false;
                }
            );
        }

        /// <summary>
        /// Sends a multipart POST whose attachments map a display file name (key) to a local path
        /// (value). The result always comes from SendEmailResponseHandler, so false means a
        /// transport error, not a rejected mail.
        /// </summary>
        public bool SendEmail(ref SendEmailResult result, string recipients, string emailTitle, string emailContent, Dictionary<string, string> attachments)
        {
            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + mApiSendEmail;
            request.AddParameter("email", recipients);
            request.AddParameter("subject", emailTitle);
            request.AddParameter("message", emailContent);
            // "lang" is the current culture name, for example "en-US", independent of mLanguage.
            request.AddParameter("lang", CultureInfo.CurrentCulture.ToString());

            // Entries with a blank name or path are skipped silently. Each file is read wholly
            // into memory, so a missing or locked file throws before the request is sent.
            foreach (var iter in attachments)
            {
                if (!string.IsNullOrWhiteSpace(iter.Key) && !string.IsNullOrWhiteSpace(iter.Value))
                {
                    // Repeating the same "attach_files[]" field name makes the server receive the
                    // files as one array.
                    request.AddFile("attach_files[]", System.IO.File.ReadAllBytes(iter.Value), iter.Key);
                }
            }
            request.AddHeader("Content-Type", "multipart/form-data");

            IRestResponse response = m_client.Execute(request);

            return this.SendEmailResponseHandler(response, ref result);
        }

        /// <summary>
        /// Convenience overload that forwards an empty case number.
        /// </summary>
        public bool SendReport(ref SendEmailResult result, string topic, string product, string platform, string recipients, string emailTitle, string emailContent, Dictionary<string, string> attachments)
        {
            return SendReport(ref result, topic, product, platform, recipients, emailTitle, emailContent, attachments, String.Empty);
        }

        /// <summary>
        /// Same flow as SendEmail with extra topic, platform and case_number fields. Here "product"
        /// comes from the caller rather than m_product.
        /// </summary>
        public bool SendReport(ref SendEmailResult result, string topic, string product, string platform, string recipients, string emailTitle, string emailContent, Dictionary<string, string> attachments, string case_support)
        {
            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + mApiSendReport;
            request.AddParameter("topic", topic);
            request.AddParameter("product", product);
            request.AddParameter("platform", platform);
            request.AddParameter("email", recipients);
            request.AddParameter("subject", emailTitle);
            request.AddParameter("message", emailContent);
            request.AddParameter("case_number", case_support);
            request.AddParameter("lang", CultureInfo.CurrentCulture.ToString());

            foreach (var iter in attachments)
            {
                if (!string.IsNullOrWhiteSpace(iter.Key) && !string.IsNullOrWhiteSpace(iter.Value))
                {
                    request.AddFile("attach_files[]", System.IO.File.ReadAllBytes(iter.Value), iter.Key);
                }
            }
            request.AddHeader("Content-Type", "multipart/form-data");

            IRestResponse response = m_client.Execute(request);

            return this.SendEmailResponseHandler(response, ref result);
        }

        /// <summary>
        /// Returns false only when RestSharp reports a transport error. Any HTTP answer, including
        /// 4xx and 5xx, yields true with the status code and body copied, so callers must check
        /// httpStatusCode themselves.
        /// </summary>
        private bool SendEmailResponseHandler(IRestResponse response, ref SendEmailResult result)
        {
            if (response.ResponseStatus == ResponseStatus.Error)
            {
                return false;
            }

            result.httpStatusCode = response.StatusCode;
            result.resp = response.Content.ToString();

            return true;
        }

        /// <summary>
        /// Posts version, OS string, product and language with no credentials of its own, so the
        /// server sees only whatever cookies or authenticator the shared client already holds.
        /// </summary>
        public bool CheckSubscription(ref CheckSubscriptionResult result)
        {
            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + mApiCheckSubs;
            request.AddParameter("version", RalbeRex.Properties.Resources.version);
            request.AddParameter("platform", Environment.OSVersion.VersionString);
            request.AddParameter("product", this.m_product);
            request.AddParameter("language", this.mLanguage);

            IRestResponse response = m_client.Execute(request);

            return this.CheckSubscriptionResponseHandler(response, ref result);
        }
        /// <summary>
        /// Updates only the stored user name; Pass keeps its previous value.
        /// </summary>
        public void SetUser(string user)
        {
            this.User = user;
        }
        /// <summary>
        /// Always returns true; the outcome is in result.loginStatus. A transport error gives
        /// LOGIN_OFFLINE, 200 parses subscription and token, 403 classifies why access was refused,
        /// 401 gives LOGIN_FAILURE, and any other code gives LOGIN_FAILURE_OTHER.
        /// </summary>
        private bool CheckSubscriptionResponseHandler(IRestResponse response, ref CheckSubscriptionResult result)
        {
            if (response.ResponseStatus == ResponseStatus.Error)
            {
                if (logger != null)
                {
                    logger("error", "CheckSubscription() error");
                }
                result.loginStatus = LoginStatus.LOGIN_OFFLINE;
            }
            else
            {
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        {
                            if (logger != null)
                            {
                                logger("debug", "CheckSubscription() status OK, parsing response");
                            }
                            ResponseParser parser = new ResponseParser();
                            Dictionary<string, string> login_return_values = parser.ProcessXML(response.Content.ToString());
                            Dictionary<string, bool> login_capabilities = parser.ProcessCapabilitiesXML(response.Content.ToString());

                            // With no "subscription" key the status defaults to PRODUCER_PAID.
                            // Known values are mapped, PRODUCER_PRESENTER also becomes
                            // PRODUCER_PAID, and any other value becomes UNKNOWN. For example,
                            // "PRODUCER_FREE" gives PRODUCER_FREE.
                            result.subscriptionStatus = SubscriptionStatus.PRODUCER_PAID;
                            if (login_return_values.ContainsKey("subscription"))
                            {
                                switch (login_return_values["subscription"])
                                {
                                    case "PRODUCER_CHROMACAM_LIFETIME":
                                        result.subscriptionStatus = SubscriptionStatus.PRODUCER_CHROMACAM_LIFETIME;
                                        break;
                                    case "PRODUCER_CHROMACAM":
                                        result.subscriptionStatus = SubscriptionStatus.PRODUCER_CHROMACAM;
                                        break;
                                    case "PRODUCER_PRESENTER":
                                        result.subscriptionStatus = SubscriptionStatus.PRODUCER_PAID;
                                        break;
                                    case "PRODUCER_FREE":
                                        result.subscriptionStatus = SubscriptionStatus.PRODUCER_FREE;
                                        break;
                                    default:
                                        result.subscriptionStatus = SubscriptionStatus.UNKNOWN;
                                        break;
                                }
                            }

                            // Only overwrites accessToken when a token is returned; otherwise the
                            // caller's incoming value survives.
                            if (login_return_values.ContainsKey("token"))
                            {
                                result.accessToken = login_return_values["token"];
                            }

                            result.loginStatus = LoginStatus.LOGIN_SUCCESS;
                            break;
                        }
                    case HttpStatusCode.Forbidden:
                        {
                            if (logger != null)
                            {
                                logger("error", "CheckSubscription() response status forbidden!");
                            }
                            ResponseParser parser = new ResponseParser();
                            string str = response.Content.ToString();
                            Dictionary<string, string> login_return_values = parser.ProcessXML(str);

                            // An explicit activated="0" wins first. Otherwise the raw body text is
                            // searched: "Expired" combined with "Domain" gives ENTERPRISE, then
                            // "Monthly"/"Annual" gives PAID, then "Coupon"/"Trial" gives FREE.
                            // Because the checks run in this order, a body containing both
                            // "Domain" and "Trial" is classed ENTERPRISE.
                            if ((login_return_values.ContainsKey("activated")) && login_return_values["activated"] == "0")
                            {
                                result.subscriptionStatus = SubscriptionStatus.PRODUCER_INACTIVE;
                            }
                            else if (str.Contains("Expired"))
                            {
                                if (str.Contains("Domain"))
                                {
                                    result.subscriptionStatus = SubscriptionStatus.PRODUCER_ENTERPRISE;
                                }
                                else if (str.Contains("Monthly") || str.Contains("Annual"))
                                {
                                    result.subscriptionStatus = SubscriptionStatus.PRODUCER_PAID;
                                }
                                else if (str.Contains("Coupon") || str.Contains("Trial"))
                                {
                                    result.subscriptionStatus = SubscriptionStatus.PRODUCER_FREE;
                                }
                                else
                                {
                                    result.subscriptionStatus = SubscriptionStatus.UNKNOWN;
                                }
                            }
                            else
                            {
                                result.subscriptionStatus = SubscriptionStatus.UNKNOWN;
                            }
                            // TryGetValue writes null to the out field when the key is missing,
                            // replacing the empty string. When the token is absent or empty,
                            // remote_auth is tried next; for example, no token and remote_auth
                            // "abc" give accessToken "abc".
                            result.accessToken = "";
                            login_return_values.TryGetValue("token", out result.accessToken);
                            if (String.IsNullOrEmpty(result.accessToken))
                            {
                                login_return_values.TryGetValue("remote_auth", out result.accessToken);
                            }
                            result.loginStatus = LoginStatus.LOGIN_FAILURE;
                            break;
                        }
                    case HttpStatusCode.Unauthorized:
                        result.loginStatus = LoginStatus.LOGIN_FAILURE;
                        break;
                    default:
                        if (logger != null)
                        {
                            logger("error", String.Format("CheckSubscription() failed with HttpStatusCode {0}", result.httpStatusCode));
                        }
                        // The HTTP status code is recorded in the result only in this branch.
                        result.loginStatus = LoginStatus.LOGIN_FAILURE_OTHER;
                        result.httpStatusCode = response.StatusCode;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Posts the token as a form field to the login endpoint chosen by SetLoginApiVersion; no
        /// authenticator is set, and User and Pass are left untouched.
        /// </summary>
        public bool TokenLogin(string uuid, string token, ref LoginResult result, ref string chatServer, ref string chatToken)
        {
            if (logger != null)
            {
                logger("debug", "TokenLogin()");
            }
            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + mApiLogin;
            request.AddParameter("token", token);
            request.AddParameter("version", RalbeRex.Properties.Resources.version);
            request.AddParameter("uuid", uuid);
            request.AddParameter("platform", Environment.OSVersion.VersionString);
            request.AddParameter("product", this.m_product);
            request.AddParameter("language", this.mLanguage);
            if (logger != null)
            {
                logger("debug", "TokenLogin() executing request");
            }

            IRestResponse response = m_client.Execute(request);

            return this.LoginResponseHandler(response, ref result, ref chatServer, ref chatToken);
        }

        /// <summary>
        /// The cookie is added to the shared container for the base URL before posting, so it also
        /// accompanies every later request until Logout replaces the container.
        /// </summary>
        public bool CookieLogin(string uuid, string cookie, ref LoginResult result, ref string chatServer, ref string chatToken)
        {
            if (logger != null)
            {
                logger("debug", "CookieLogin()");
            }

            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + mApiLogin;

            m_client.CookieContainer.Add(m_client.BaseUrl, new Cookie("PHPSESSID", cookie, "/"));

            request.AddParameter("version", RalbeRex.Properties.Resources.version);
            request.AddParameter("uuid", uuid);
            request.AddParameter("platform", Environment.OSVersion.VersionString);
            request.AddParameter("product", this.m_product);
            request.AddParameter("language", this.mLanguage);
            if (logger != null)
            {
                logger("debug", "CookieLogin() executing request");
            }

            IRestResponse response = m_client.Execute(request);

            return this.LoginResponseHandler(response, ref result, ref chatServer, ref chatToken);
        }

        /// <summary>
        /// Basic-auth credentials are attached to the shared client for this request only. Steam id
        /// and app id are sent only when both differ from String.Empty.
        /// </summary>
        public bool Login(string uuid, string username, string password, ref LoginResult result, ref string chatServer, ref string chatToken, string steamUserID, string steamAppID)
        {
            if (logger != null)
            {
                logger("debug", "Login()");
            }

            m_client.Authenticator = new HttpBasicAuthenticator(username, password);

            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + mApiLogin;
            request.AddParameter("version", RalbeRex.Properties.Resources.version);
            request.AddParameter("uuid", uuid);
            request.AddParameter("platform", Environment.OSVersion.VersionString);
            request.AddParameter("product", this.m_product);
            request.AddParameter("language", this.mLanguage);

            if ((steamAppID != String.Empty) && (steamUserID != String.Empty))
            {
                request.AddParameter("steamid", steamUserID);
                request.AddParameter("appid", steamAppID);
            }

            if (logger != null)
            {
                logger("debug", "Login() executing request");
            }

            IRestResponse response = m_client.Execute(request);

            // Cleared right after the call so later requests on the shared client do not keep
            // sending the basic-auth header.
            m_client.Authenticator = null;

            // Stored regardless of the login outcome; IsAccountActivated and UploadMedia reuse
            // them later.
            this.User = username;
            this.Pass = password;

            return this.LoginResponseHandler(response, ref result, ref chatServer, ref chatToken);
        }
        /// <summary>
        /// Same flow as Login with an extra oauth_type of "twitch"; its log lines reuse the
        /// "Login()" name.
        /// </summary>
        public bool TwitchLogin(string uuid, string username, string password, ref LoginResult result, ref string chatServer, ref string chatToken, string steamUserID, string steamAppID)
        {
            if (logger != null)
            {
                logger("debug", "Login()");
            }

            m_client.Authenticator = new HttpBasicAuthenticator(username, password);

            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + mApiLogin;
            request.AddParameter("version", RalbeRex.Properties.Resources.version);
            request.AddParameter("uuid", uuid);
            request.AddParameter("platform", Environment.OSVersion.VersionString);
            request.AddParameter("product", this.m_product);
            request.AddParameter("language", this.mLanguage);
            request.AddParameter("oauth_type", "twitch");

            if ((steamAppID != String.Empty) && (steamUserID != String.Empty))
            {
                request.AddParameter("steamid", steamUserID);
                request.AddParameter("appid", steamAppID);
            }

            if (logger != null)
            {
                logger("debug", "Login() executing request");
            }

            IRestResponse response = m_client.Execute(request);

            m_client.Authenticator = null;

            this.User = username;
            this.Pass = password;

            return this.LoginResponseHandler(response, ref result, ref chatServer, ref chatToken);
        }

        /// <summary>
        /// Uses basic auth only when no authToken is given; otherwise the token is sent as a form
        /// field. Either way the request is tagged with oauth_type "azure".
        /// </summary>
        public bool AzureLogin(string uuid, string username, string password, string authToken, ref LoginResult result, ref string chatServer, ref string chatToken, string steamUserID, string steamAppID)
        {
            if (logger != null)
            {
                logger("debug", "AzureLogin()");
            }

            if (String.IsNullOrEmpty(authToken)) m_client.Authenticator = new HttpBasicAuthenticator(username, password);

            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + mApiLogin;
            request.AddParameter("version", RalbeRex.Properties.Resources.version);
            request.AddParameter("uuid", uuid);
            request.AddParameter("platform", Environment.OSVersion.VersionString);
            request.AddParameter("product", this.m_product);
            request.AddParameter("language", this.mLanguage);
            request.AddParameter("oauth_type", "azure");

            if (!String.IsNullOrEmpty(authToken)) request.AddParameter("token", authToken);

            if ((steamAppID != String.Empty) && (steamUserID != String.Empty))
            {
                request.AddParameter("steamid", steamUserID);
                request.AddParameter("appid", steamAppID);
            }

            if (logger != null)
            {
                logger("debug", "Login() executing request");
            }

            IRestResponse response = m_client.Execute(request);

            // Cleared unconditionally, which is harmless when the token path set no authenticator.
            m_client.Authenticator = null;

            this.User = username;
            this.Pass = password;

            return this.LoginResponseHandler(response, ref result, ref chatServer, ref chatToken);
        }

        /// <summary>
        /// Shared by all four login methods and always returns true. The chat server and chat token
        /// come back through ref parameters, and the rest of the outcome goes into result.
        /// </summary>
        private bool LoginResponseHandler(IRestResponse response, ref LoginResult result, ref string chatServer, ref string chatToken)
        {
            if (response.ResponseStatus == ResponseStatus.Error)
            {
                if (logger != null)
                {
                    logger("error", "Login() error");
                }
                result.loginStatus = LoginStatus.LOGIN_OFFLINE;
            }
            else
            {
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        {
                            if (logger != null)
                            {
                                logger("debug", "Login() status OK, parsing response");
                            }
                            ResponseParser parser = new ResponseParser();
                            Dictionary<string, string> login_return_values = parser.ProcessXML(response.Content.ToString());
                            Dictionary<string, bool> login_capabilities = parser.ProcessCapabilitiesXML(response.Content.ToString());

                            // Org settings are parsed from the same body only when the key exists
                            // and is non-null; otherwise result.orgSetting keeps its incoming
                            // value.
                            if (login_return_values.ContainsKey("org_setting") && login_return_values["org_setting"] != null)
                            {
                                OrgSetting orgsetting = new OrgSetting();
                                orgsetting  = parser.ProcessOrgSettingXML(response.Content.ToString());
                                result.orgSetting = orgsetting;
                            }
                           

                            // Set before the name check, so a response that lacks "name" still
                            // leaves the session marked logged in even though loginStatus becomes
                            // LOGIN_OFFLINE.
                            loggedIn = true;
                            try
                            {
                                // "name" is the one required key. When it is missing, the handler
                                // returns early with LOGIN_OFFLINE, and the subscription, tokens
                                // and capabilities in result are not filled.
                                prettyName = login_return_values["name"];
                            }
                            catch (KeyNotFoundException ex)
                            {
                                if (logger != null)
                                {
                                    logger("error", "Login() response parsing exception: " + ex.Message);
                                }
                                result.loginStatus = LoginStatus.LOGIN_OFFLINE;
                                return true;
                            }
                            try
                            {
                                // Same mapping as CheckSubscriptionResponseHandler, plus
                                // PRODUCER_PRESENTER_ULTIMATE. A missing key keeps the
                                // PRODUCER_PAID default.
                                result.subscriptionStatus = SubscriptionStatus.PRODUCER_PAID;
                                if (login_return_values.ContainsKey("subscription"))
                                {
                                    switch (login_return_values["subscription"])
                                    {
                                        case "PRODUCER_CHROMACAM_LIFETIME":
                                            result.subscriptionStatus = SubscriptionStatus.PRODUCER_CHROMACAM_LIFETIME;
                                            break;
                                        case "PRODUCER_CHROMACAM":
                                            result.subscriptionStatus = SubscriptionStatus.PRODUCER_CHROMACAM;
                                            break;
                                        case "PRODUCER_PRESENTER":
                                            result.subscriptionStatus = SubscriptionStatus.PRODUCER_PAID;
                                            break;
                                        case "PRODUCER_FREE":
                                            result.subscriptionStatus = SubscriptionStatus.PRODUCER_FREE;
                                            break;
                                        case "PRODUCER_PRESENTER_ULTIMATE":
                                            result.subscriptionStatus = SubscriptionStatus.PRODUCER_PRESENTER_ULTIMATE;
                                            break;
                                        default:
                                            result.subscriptionStatus = SubscriptionStatus.UNKNOWN;
                                            break;
                                    }
                                }
                            }
                            catch (KeyNotFoundException ex)
                            {
                                if (logger != null)
                                {
                                    logger("error", "Login() response parsing exception: " + ex.Message);
                                }
                            }

                            // The flag follows only the key's presence. If the text fails
                            // DateTime.TryParse under the current culture,
                            // HasSubscriptionExpiration is still true while subscriptionExpiration
                            // keeps its previous value.
                            if (login_return_values.ContainsKey("subscription_expiration"))
                            {
                                result.HasSubscriptionExpiration = true;
                                DateTime expiration;
                                if (DateTime.TryParse(login_return_values["subscription_expiration"], out expiration))
                                {
                                    result.subscriptionExpiration = expiration;
                                }                                
                            }
                            else
                            {
                                result.HasSubscriptionExpiration = false;
                            }

                            // The default chat host is used when the response has no xmpp-server
                            // key, and a warning is logged.
                            String chat = "chat.streamhub.example";
                            try
                            {
                                chat = login_return_values["xmpp-server"];
                            }
                            catch (KeyNotFoundException) {
                                if (logger != null)
                                {
                                    logger("warning", "xmpp-server return parameter not present, using default of " + chat);
                                }
                            }
                            chatServer = chat;
                            // chatToken is null when remote_auth is absent; the same value later
                            // backs an empty accessToken.
                            String remote_auth = null;
                            try {
                                remote_auth = login_return_values["remote_auth"];
                            }
                            catch (KeyNotFoundException) {
                                if (logger != null)
                                {
                                    logger("warning", "remote_auth return parameter not present.");
                                }
                            }
                            chatToken = remote_auth;

                            // -1 marks "no trial". A "days-remaining" key overrides the
                            // subscription status set above with PRODUCER_FREE; for example,
                            // "PRODUCER_PAID" with days-remaining "5" ends as trialDaysLeft 5 and
                            // PRODUCER_FREE. Only KeyNotFoundException is caught, so a non-numeric
                            // value lets Convert.ToInt32's FormatException leave the handler.
                            result.trialDaysLeft = -1;
                            String days = "0";
                            try
                            {
                                days = login_return_values["days-remaining"];
                                result.trialDaysLeft = Convert.ToInt32(days);
                                result.subscriptionStatus = SubscriptionStatus.PRODUCER_FREE;
                            }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("debug", "No trial days found, paid user.");
                                }
                            }
                            String email = null;
                            try
                            {
                                email = login_return_values["email"];
                            }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("warning", "email return parameter not present.");
                                }
                            }
                            result.email = email;
                            try { result.accessToken = login_return_values["access_token"]; }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("warning", "access_token return parameter not present.");
                                }
                            }
                            try
                            {
                                result.refreshToken = login_return_values["refresh_token"];
                            }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("warning", "refresh_token return parameter not present.");
                                }
                            }
                            // Falls back to the entered user name. A server-supplied name has each
                            // "\40" sequence turned into "&#64;", so "a\40b" becomes "a&#64;b",
                            // and the result replaces the stored User.
                            String username = this.User;
                            try
                            {
                                username = login_return_values["username"];
                                username = username.Replace("\\40", "&#64;");
                            }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("debug", "No username returned from login, proceeding with entered username.");
                                }
                            }
                            this.User = username;
                            result.username = username;

                            try
                            {
                                // TryGetValue does not throw for a missing key; the key was
                                // already required above, so result.name receives the same text as
                                // prettyName.
                                login_return_values.TryGetValue("name", out result.name);
                            }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("debug", "No name returned from login.");
                                }
                            }

                            // Each capability starts from a default (record, streaming, remote and
                            // update true; ueGlass false) and is replaced only when the
                            // capabilities dictionary has the key. recordSaveEnabled is always
                            // true.
                            result.userCapabilities.recordEnabled = true;
                            try
                            {
                                result.userCapabilities.recordEnabled = login_capabilities["recordEnabled"];
                            }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("debug", "No recordEnabled capability in login response, using defaults.");
                                }
                            }

                            result.userCapabilities.recordSaveEnabled = true;

                            result.userCapabilities.streamingEnabled = true;
                            try
                            {
                                result.userCapabilities.streamingEnabled = login_capabilities["streamingEnabled"];
                            }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("debug", "No streamingEnabled capability in login response, using defaults.");
                                }
                            }

                            result.userCapabilities.remoteEnabled = true;
                            try
                            {
                                result.userCapabilities.remoteEnabled = login_capabilities["remoteEnabled"];
                            }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("debug", "No remoteEnabled capability in login response, using defaults.");
                                }
                            }

                            result.userCapabilities.updateEnabled = true;
                            try
                            {
                                result.userCapabilities.updateEnabled = login_capabilities["updateEnabled"];
                            }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("debug", "No updateEnabled capability in login response, using defaults.");
                                }
                            }

                            result.userCapabilities.ueGlassEnabled = false;
                            try
                            {
                                result.userCapabilities.ueGlassEnabled = login_capabilities["ueGlassEnabled"];
                            }
                            catch (KeyNotFoundException)
                            {
                                if (logger != null)
                                {
                                    logger("debug", "No ueGlassEnabled capability in login response, using defaults.");
                                }
                            }

                            // Success is set only after every field has been filled, so an
                            // exception above leaves loginStatus at its incoming value.
                            result.loginStatus = LoginStatus.LOGIN_SUCCESS;

                            // access_token takes precedence over remote_auth. If access_token is
                            // missing, accessToken keeps whatever the caller passed in, and
                            // remote_auth is used only when that value is null or empty.
                            if (String.IsNullOrEmpty(result.accessToken))
                            {
                                result.accessToken = remote_auth;
                            }

                            if (logger != null)
                            {
                                logger("debug", "Login() loginStatus: " + result.loginStatus + " subStatus: " + result.subscriptionStatus + " xmppServer: " + chat);
                            }
                            break;
                        }
                    // Uses the same 403 classification as CheckSubscriptionResponseHandler, but
                    // here accessToken comes only from remote_auth and is null when that key is
                    // absent.
                    case HttpStatusCode.Forbidden:
                        {
                            if (logger != null)
                            {
                                logger("error", "Login() response status forbidden!");
                            }
                            ResponseParser parser = new ResponseParser();
                            string str = response.Content.ToString();
                            Dictionary<string, string> login_return_values = parser.ProcessXML(str);

                            if ((login_return_values.ContainsKey("activated")) && login_return_values["activated"] == "0")
                            {
                                result.subscriptionStatus = SubscriptionStatus.PRODUCER_INACTIVE;
                            }
                            else if (str.Contains("Expired"))
                            {
                                if (str.Contains("Domain"))
                                {
                                    result.subscriptionStatus = SubscriptionStatus.PRODUCER_ENTERPRISE;
                                }
                                else if (str.Contains("Monthly") || str.Contains("Annual"))
                                {
                                    result.subscriptionStatus = SubscriptionStatus.PRODUCER_PAID;
                                }
                                else if (str.Contains("Coupon") || str.Contains("Trial"))
                                {
                                    result.subscriptionStatus = SubscriptionStatus.PRODUCER_FREE;
                                }
                                else
                                {
                                    result.subscriptionStatus = SubscriptionStatus.UNKNOWN;
                                }
                            }
                            else
                            {
                                result.subscriptionStatus = SubscriptionStatus.UNKNOWN;
                            }

                            login_return_values.TryGetValue("remote_auth", out result.accessToken);
                            result.loginStatus = LoginStatus.LOGIN_FAILURE;
                            break;
                        }
                    case HttpStatusCode.Unauthorized:
                        // Echoes the stored user name so the caller can show which account was
                        // rejected.
                        result.username = this.User;
                        result.loginStatus = LoginStatus.LOGIN_FAILURE;
                        break;
                    default:
                        if (logger != null)
                        {
                            logger("error", String.Format("Login failed with HttpStatusCode {0}", result.httpStatusCode));
                        }
                        // The HTTP status code is stored only for codes not handled above.
                        result.loginStatus = LoginStatus.LOGIN_FAILURE_OTHER;
                        result.httpStatusCode = response.StatusCode;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Posts account fields in User[...] form and sends the username as the email field.
        /// auth_type is added only for the three listed account types, so any other type is
        /// registered without one.
        /// </summary>
        public bool Register(string uuid, string firstName, string lastName, string username, string password, string passwordRepeat, AccountType accountType, ref RegisterResult result, ref string error)
        {
            if (logger != null)
            {
                logger("debug", "Register()");
            }

            RestRequest request = new RestRequest(Method.POST);

            request.Resource = RalbeRex.Properties.Resources.prefix + "api/register";
            request.AddParameter("uuid", uuid);
            request.AddParameter("User[first_name]", firstName);
            request.AddParameter("User[last_name]", lastName);
            request.AddParameter("User[email]", username);
            request.AddParameter("User[password]", password);
            request.AddParameter("User[password_repeat]", password);
            request.AddParameter("platform", Environment.OSVersion.VersionString);
            request.AddParameter("version", RalbeRex.Properties.Resources.version);

            if (AccountType.ACCOUNT_MILEREL == accountType)
            {
                request.AddParameter("User[auth_type]", "milerel");
            }
            else if (accountType == AccountType.ACCOUNT_GOOGLE)
            {
                request.AddParameter("User[auth_type]", "google");
            }
            else if (accountType == AccountType.ACCOUNT_AZURE)
            {
                request.AddParameter("User[auth_type]", "azure");
            }

            request.AddParameter("psy-client", "true");
            request.AddParameter("product", this.m_product);
            request.AddParameter("language", this.mLanguage);

            if (logger != null)
            {
                logger("debug", "Register() executing request");
            }
            IRestResponse response = m_client.Execute(request);

            // Drops any authenticator left on the shared client by earlier calls.
            m_client.Authenticator = null;

            return this.RegisterResponseHandler(response, ref result, ref error);
        }

        /// <summary>
        /// Always returns true; registerStatus carries the outcome. A transport error gives
        /// FAILURE. Otherwise the error text starts as a generic message and is cleared only by an
        /// XML status of SUCCESS; any other status, or null content, ends as FAILURE.
        /// </summary>
        private bool RegisterResponseHandler(IRestResponse response, ref RegisterResult result, ref string error)
        {
            if (response.ResponseStatus == ResponseStatus.Error)
            {
                if (logger != null)
                {
                    logger("error", "Register() error");
                }
                result.registerStatus = RegisterStatus.REGISTER_FAILURE;
                return true;
            }

            if (logger != null)
            {
                logger("debug", "Register() status OK, parsing response");
            }

            error = "Unexpected error !";
            string xml = response.Content;

            if (xml != null)
            {
                // Cuts the body at the start of an appended log block so the remaining text can
                // load as a single XML document.
                if (xml.Contains("<!-- start log messages"))
                {
                    int pos = xml.IndexOf("<!-- start log messages");
                    xml = xml.Substring(0, pos);
                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                try
                {
                    doc.LoadXml(xml);
                    XmlNodeList statusList = doc.GetElementsByTagName("status");
                    if (statusList.Count != 0)
                    {
                        string status = statusList.Item(0).InnerText;
                        if (status == "SUCCESS")
                        {
                            error = "";
                            result.registerStatus = RegisterStatus.REGISTER_SUCCESS;
                            return true;
                        }
                    }
                }
                catch (XmlException)
                {
                    // A plain-text reply of the form "label: detail" yields the detail as the
                    // error. For example, "Error: taken" splits into two parts and gives "taken";
                    // text with more than one colon keeps the generic message.
                    string[] parts = xml.Split(':');

                    if (parts.Length == 2)
                    {
                        error = parts[1].Trim();
                    }
                }
            }

            // The final status depends only on whether error text remains at this point.
            if (String.IsNullOrEmpty(error))
            {
                result.registerStatus = RegisterStatus.REGISTER_SUCCESS;
            }
            else
            {
                result.registerStatus = RegisterStatus.REGISTER_FAILURE;
            }

            if (logger != null)
            {
                logger("debug", "Register() registerStatus: " + result.registerStatus);
            }
            return true;
        }

        /// <summary>
        /// A null callback is rejected, keeping the previous logger and returning false. Otherwise
        /// the callback is stored and sent one "normal" message to confirm it works.
        /// </summary>
        public bool RegisterLogger(LogMethodType logger)
        {
            if (logger != null)
            {
                this.logger = logger;
                logger("normal", "Registered logger.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires a prior login. Loads the metadata file, stamps the client version onto its
        /// root, posts it as an XML body and records the upload target from the reply. Returns true
        /// only for a SUCCESS reply carrying every required key. Failures are reported through cb
        /// with code 51 for file or content problems and 99 for connection or HTTP failures.
        /// </summary>
        public bool UploadMetadata(string metadataFilename, UploadCallbackType cb, UploadPerm perm)
        {
            bool success = false;
            if (!loggedIn)
            {
                if (logger != null)
                {
                    logger("error", "UploadMetadata() called, but not logged in.");
                }
                return success;
            }
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            try
            {
                if (logger != null)
                {
                    logger("debug", "UploadMetadata() loading metadata " + metadataFilename);
                }
                xml.Load(metadataFilename);
                XmlAttribute attr = xml.CreateAttribute("version");
                attr.Value = RalbeRex.Properties.Resources.version;
                // Prepend makes version the first attribute of the root element that is sent.
                xml.DocumentElement.Attributes.Prepend(attr);

            }
            catch (FileNotFoundException)
            {
                if (logger != null)
                {
                    logger("error", "UploadMetadata() Could not find metadata " + metadataFilename + "!");
                }
                cb(false, 51, "Unable to locate vix metadata file!");
                return success;
            }
            catch (XmlException e)
            {
                if (logger != null)
                {
                    logger("error", "UploadMetadata() Could not parse metadata " + metadataFilename + " error: " + e.Message);
                }
                cb(false, 51, "Error parsing vix metadata file!");
                return success;
            }

            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/upload";
            request.RequestFormat = DataFormat.Xml;
            request.AddParameter("text/xml", xml.OuterXml, ParameterType.RequestBody);
            if (logger != null)
            {
                logger("debug", "UploadMetadata() uploading metadata");
            }

            IRestResponse response = m_client.Execute(request);
            // A status of 0 means no HTTP response arrived at all, which is reported as a
            // connection failure with code 99.
            if (response.StatusCode == (HttpStatusCode)0)
            {
                cb(false, 99, "Can't connect to Cloudvane. Check your network settings and try again.");
            }
            else if (response.StatusCode == HttpStatusCode.OK)
            {
                if (logger != null)
                {
                    logger("debug", "UploadMetadata() upload response: OK");
                }
                string status = "";
                string message = "";
                // Clearing first means stale values from an earlier upload cannot survive a reply
                // that turns out to be invalid.
                m_confirmId = "";
                m_key = "";
                m_bucket = "";
                m_accessKeyID = "";
                m_secretAccessKey = "";
                m_date = "";
                m_embedUrl = string.Empty;
                ResponseParser parser = new ResponseParser();
                Dictionary<string, string> upload_return_values = parser.ProcessXML(response.Content.ToString());
                try
                {
                    // Status and message are both required. On SUCCESS, key, confirm, bucket,
                    // accessID and secret are required too, while embedUrl and date are optional.
                    // If a required key is missing partway through, the fields read so far stay
                    // set, success stays false and cb receives code 51.
                    status = upload_return_values["status"];
                    message = upload_return_values["message"];
                    if (status == "SUCCESS")
                    {
                        m_key = upload_return_values["key"];
                        m_confirmId = upload_return_values["confirm"];
                        m_bucket = upload_return_values["bucket"];
                        m_accessKeyID = upload_return_values["accessID"];
                        m_secretAccessKey = upload_return_values["secret"];
                        m_embedUrl = upload_return_values.ContainsKey("embedUrl") ? upload_return_values["embedUrl"] : String.Empty;
                        if (logger != null)
                        {
                            logger("debug", "UploadMetadata() metadata upload response key: " + m_key);
                            logger("debug", "UploadMetadata() metadata upload response confirm: " + m_confirmId);
                            logger("debug", "UploadMetadata() metadata upload response bucket: " + m_bucket);
                            logger("debug", "UploadMetadata() metadata upload response accessKeyID: " + m_accessKeyID);
                            // The secret is the one upload value not written to the log.
                            logger("debug", "UploadMetadata() metadata upload response embedUrl: " + m_embedUrl);
                        }
                        if (upload_return_values.ContainsKey("date")) m_date = upload_return_values["date"];
                        success = true;
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger("error", "UploadMetadata() metadata upload response status = " + status + " (!= SUCCESS)");
                        }
                        // A server message is passed through when present; otherwise a generic
                        // text is used.
                        if (message != "")
                        {
                            cb(false, 51, message);
                        }
                        else
                        {
                            cb(false, 51, "Invalid upload response.");
                        }
                    }

                }
                catch (KeyNotFoundException ex)
                {
                    if (logger != null)
                    {
                        logger("error", "UploadMetadata() metadata upload response missing some keys " + ex.Message);
                    }
                    cb(false, 51, "Invalid upload response.");
                }
            }
            else
            {
                if (logger != null)
                {
                    logger("error", "UploadMetadata() metadata upload request not OK, status: " + response.StatusCode);
                }
                // For other HTTP codes the body is still parsed for a message; without one, the
                // callback receives the raw body after a fixed prefix, with code 99.
                ResponseParser parser = new ResponseParser();
                Dictionary<string, string> login_return_values = parser.ProcessXML(response.Content.ToString());
                string status = "";
                string message = "";
                try
                {
                    status = login_return_values["status"];
                    message = login_return_values["message"];
                }
                catch (KeyNotFoundException ex)
                {
                    if (logger != null)
                    {
                        logger("error", "UploadMetadata() metadata upload response missing some keys " + ex.Message);
                    }
                }
                if (message != "")
                {
                    cb(false, 99, message);
                }
                else
                {
                    cb(false, 99, "Failure message: " + response.Content);
                }
            }

            return success;
        }

        /// <summary>
        /// Requires a prior login. Starts a new thread running UploadThread.DoUpload with this
        /// instance, the stored credentials, the callback, the permissions and the shared lock, and
        /// returns true as soon as the thread starts, without waiting for the upload.
        /// </summary>
        public bool UploadMedia(string metadataFilename, UploadCallbackType cb, UploadPerm perm)
        {
            if (!loggedIn)
            {
                if (logger != null)
                {
                    logger("error", "UploadMedia() called, but not logged in.");
                }
                return false;
            }

            if (logger != null)
            {
                logger("debug", "UploadMedia() kicking off UploadThread");
            }
            m_uploadObj = new UploadThread(metadataFilename, this, User, Pass, cb, perm, m_lock);
            m_uploadThread = new Thread(new ThreadStart(m_uploadObj.DoUpload));
            // The flag is raised before Start so a CancelUpload issued right after this call sees
            // an active upload.
            uploading = true;
            m_uploadThread.Start();
            return true;
        }

        /// <summary>
        /// Only stores the name; requests built after this call send it as "product".
        /// </summary>
        public void SetProductName(string product)
        {
            if (logger != null)
            {
                logger("debug", "SetProductName() setting product name to " + product);
            }
            m_product = product;
        }

        /// <summary>
        /// Only stores the name; requests built after this call send it as "language".
        /// </summary>
        public void SetLanguageName(string language)
        {
            if (logger != null)
            {
                logger("debug", "SetLanguageName() setting language name to " + language);
            }
            mLanguage = language;
        }

        /// <summary>
        /// Replaces the client's base URL. The resource prefix from resources is still prepended to
        /// every endpoint path.
        /// </summary>
        public void SetApiPrefix(string prefix)
        {
            if (logger != null)
            {
                logger("debug", "SetApiPrefix() setting API prefix to " + prefix);
            }
            m_client.BaseUrl = new Uri(prefix);
        }

        /// <summary>
        /// Login endpoint used by all four login methods; its default matches LOGIN_API_V1.
        /// </summary>
        private string mApiLogin = "api/login";

        /// <summary>
        /// LOGIN_API_V1 keeps "api/login", and any other value selects "api/login2". Must be called
        /// before logging in to take effect.
        /// </summary>
        public void SetLoginApiVersion(LoginApiVersion version)
        {
            if (version == LoginApiVersion.LOGIN_API_V1)
            {
                mApiLogin = "api/login";
            }
            else
            {
                mApiLogin = "api/login2";
            }
        }

        /// <summary>
        /// Posts the experience and one indexed field per product; for example, products {"a","b"}
        /// become FeedbackForm[products][0]=a and [1]=b. The outcome is only logged, never
        /// returned.
        /// </summary>
        public void FeedbackRequest(FeedbackStruct feedback)
        {
            if (logger != null)
            {
                logger("debug", "FeedbackRequest()");
            }
            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/feedback";
            request.AddParameter("version", RalbeRex.Properties.Resources.version);
            request.AddParameter("FeedbackForm[experience]", feedback.Experience);
            for (int i = 0; i < feedback.Products.Length; ++i)
            {
                request.AddParameter("FeedbackForm[products][" + i + "]", feedback.Products[i]);
            }
            IRestResponse response = m_client.Execute(request);
            if (logger != null)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    logger("debug", "Feedback received successfully");
                }
                else
                {
                    logger("error", "Feedback send unsuccessful: " + response.StatusCode);
                }
            }
        }

        /// <summary>
        /// Returns null when the body is exactly "Up-to-date" or when the status is not 200. Any
        /// other 200 body is returned raw as the upgrade information.
        /// </summary>
        public string IsUpgradeAvailable()
        {
            if (logger != null)
            {
                logger("debug", "IsUpgradeAvailable()");
            }

            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/upgradecheck";
            request.AddParameter("version", RalbeRex.Properties.Resources.version);

            IRestResponse response = m_client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                if (response.Content.ToString() == "Up-to-date")
                {
                    if (logger != null)
                    {
                        logger("debug", "IsUpgradeAvailable() up-to-date");
                    }
                    return null;
                }
                else
                {
                    if (logger != null)
                    {
                        logger("debug", "IsUpgradeAvailable() upgrade available: " + response.Content);
                    }
                    return response.Content;
                }
            }
            else
            {
                if (logger != null)
                {
                    logger("error", "IsUpgradeAvailable() non OK response, status: " + response.StatusCode);
                }
            }
            return null;
        }

        /// <summary>
        /// Form-encoded event log; returns true only for HTTP 200.
        /// </summary>
        public Boolean PostEvent(String eventName, String uuid)
        {
            if (logger != null)
            {
                logger("debug", "PostEvent() name: " + eventName);
            }
            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/log";
            request.AddParameter("version", RalbeRex.Properties.Resources.version);
            request.AddParameter("event", eventName);
            request.AddParameter("uuid", uuid);
            request.AddParameter("product", this.m_product);
            request.AddParameter("language", this.mLanguage);

            IRestResponse response = m_client.Execute(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                if (logger != null)
                {
                    logger("error", "PostEvent() error: " + response.StatusCode + ", " + response.ErrorMessage);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// JSON variant that writes "id", "event" and "agent" into the caller's dictionary. The
        /// dictionary is changed in place, and Add throws ArgumentException if it already has any
        /// of those keys. The response is ignored.
        /// </summary>
        public void PostEvent(string EventName, Dictionary<string, string> EventProperties = null)
        {
            if (EventProperties == null)
            {
                EventProperties = new Dictionary<string, string>();
            }

            EventProperties.Add("id", User);
            EventProperties.Add("event", EventName);

            Assembly a = Assembly.GetCallingAssembly();
            EventProperties.Add("agent", a.GetName().Name + " " + a.GetName().Version.ToString());

            // Unlike the other endpoints, this resource is resolved against the base URL without
            // the resources prefix.
            RestRequest request = new RestRequest("api/log2", Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddBody(EventProperties);

            m_client.Execute(request);
        }

        /// <summary>
        /// Returns true when an upload was flagged as running and is stopped; otherwise it logs and
        /// returns false. The abort happens under the shared lock, while Join waits outside it so
        /// the lock is not held for the whole shutdown.
        /// </summary>
        public Boolean CancelUpload()
        {
            if (logger != null)
            {
                logger("debug", "CancelUpload()");
            }
            if (uploading)
            {
                lock (m_lock)
                {
                    // Returns true without clearing uploading when no thread was ever stored.
                    if (m_uploadThread == null) return true;
                    m_uploadThread.Abort();
                }
                m_uploadThread.Join();
                uploading = false;
                return true;
            }
            else
            {
                if (logger != null)
                {
                    logger("error", "CancelUpload() called, but not uploading");
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null while logged out, so callers must handle null.
        /// </summary>
        public String GetFriendlyUsername()
        {
            if (logger != null)
            {
                logger("debug", "GetFriendlyUsername()");
            }
            if (loggedIn)
            {
                return prettyName;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reports the thread's actual liveness, so a thread that ended on its own reads false even
        /// though uploading may still be true.
        /// </summary>
        public Boolean IsUploadingData()
        {
            return (m_uploadThread != null && m_uploadThread.IsAlive);
        }

        /// <summary>
        /// A new cookie container drops the server session. The authenticator, prettyName and any
        /// running upload are left as they are. Always returns true.
        /// </summary>
        public Boolean Logout()
        {
            if (logger != null)
            {
                logger("debug", "Logout()");
            }
            m_client.CookieContainer = new CookieContainer();
            loggedIn = false;
            User = null;
            Pass = null;

            mActivated = false;

            return true;
        }

        /// <summary>
        /// Convenience overload that discards the expiration and sends no Steam fields.
        /// </summary>
        public void Heartbeat(string uuid, string username, string lang, ref bool force_logout, ref string message, ref SubscriptionStatus subscription)
        {
            Nullable<DateTime> subscriptionExpiration = new Nullable<DateTime>();
            Heartbeat(uuid, username, lang, ref force_logout, ref message, ref subscription, ref subscriptionExpiration, String.Empty, String.Empty);
        }

        /// <summary>
        /// Target shape for the heartbeat JSON; JavaScriptSerializer fills the fields whose names
        /// match the body's keys.
        /// </summary>
        public struct HeartbeatResult
        {
            public string status;
            public string message;
            public int force_logout;
            public string subscription;
            public DateTime subscription_expiration;
        }
        
        /// <summary>
        /// Resets force_logout and message, then posts the heartbeat. A transport error, or any
        /// exception such as a body that is not valid JSON, only gets logged and leaves those reset
        /// values. The HTTP status is not checked, so any completed response body is deserialized.
        /// </summary>
        public void Heartbeat(string uuid, string username, string lang, ref bool force_logout, ref string message, ref SubscriptionStatus subscription, ref Nullable<DateTime> subscriptionExpiration, string steamUserID, string steamAppID)
        {
            force_logout = false;
            message = "";

            if (logger != null)
            {
                logger("debug", "Heartbeat()");
            }
            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/heartbeat";
            request.AddParameter("username", username);
            request.AddParameter("version", RalbeRex.Properties.Resources.version);
            request.AddParameter("uuid", uuid);
            request.AddParameter("platform", Environment.OSVersion.VersionString);
            request.AddParameter("product", this.m_product);
            request.AddParameter("language", this.mLanguage);
            request.AddParameter("lang", lang);

            if ((steamUserID != String.Empty) && (steamAppID != String.Empty))
            {
                request.AddParameter("steamid", steamUserID);
                request.AddParameter("appid", steamAppID);
            }

            if (logger != null)
            {
                logger("debug", "Heartbeat() executing request");
            }

            try
            {
                IRestResponse response = m_client.Execute(request);
                if (response.ResponseStatus == ResponseStatus.Error)
                {
                    if (logger != null)
                    {
                        logger("error", "Heartbeat() error");
                    }
                }
                else
                {
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    HeartbeatResult deserializeResult = js.Deserialize<HeartbeatResult>(response.Content);
                    // Any non-zero force_logout, for example 1, asks the caller to log out.
                    force_logout = deserializeResult.force_logout != 0;
                    message = deserializeResult.message;
                    // The expiration is assigned only when the raw body text mentions the key;
                    // otherwise the caller's value is left untouched.
                    if (response.Content.Contains("subscription_expiration"))
                    {
                        subscriptionExpiration = deserializeResult.subscription_expiration;
                    }
                    // Subscription is updated only for a non-empty value, using the same mapping
                    // as LoginResponseHandler, including PRODUCER_PRESENTER_ULTIMATE.
                    if (!String.IsNullOrEmpty(deserializeResult.subscription))
                    {
                        subscription = SubscriptionStatus.PRODUCER_PAID;
                        switch (deserializeResult.subscription)
                        {
                            case "PRODUCER_CHROMACAM_LIFETIME":
                                subscription = SubscriptionStatus.PRODUCER_CHROMACAM_LIFETIME;
                                break;
                            case "PRODUCER_CHROMACAM":
                                subscription = SubscriptionStatus.PRODUCER_CHROMACAM;
                                break;
                            case "PRODUCER_PRESENTER":
                                subscription = SubscriptionStatus.PRODUCER_PAID;
                                break;
                            case "PRODUCER_FREE":
                                subscription = SubscriptionStatus.PRODUCER_FREE;
                                break;
                            case "PRODUCER_PRESENTER_ULTIMATE":
                                subscription = SubscriptionStatus.PRODUCER_PRESENTER_ULTIMATE;
                                break;
                            default:
                                subscription = SubscriptionStatus.UNKNOWN;
                                break;
                        }
                    }
                    if (logger != null)
                    {
                        logger("debug", "Heartbeat() status OK");
                    }
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger("error", ex.Message);
                }
            }
        }

        /// <summary>
        /// Requires a prior login and sends its parameters in a GET. events stays null unless the
        /// status is SUCCESS. Errors from parsing the XML body are not caught here and leave the
        /// method.
        /// </summary>
        public Boolean EnumerateEvents(ref String message, out EventStruct[] events)
        {
            events = null;
            if (logger != null)
            {
                logger("debug", "EnumerateEvents()");
            }
            if (!loggedIn)
            {
                if (logger != null)
                {
                    logger("error", "EnumerateEvents() not logged in!");
                }
                message = "Not logged in!";
                return false;
            }
            else
            {
                RestRequest request = new RestRequest(Method.GET);
                request.Resource = RalbeRex.Properties.Resources.prefix + "api/enumerateevents";
                request.AddParameter("version", RalbeRex.Properties.Resources.version);
                request.AddParameter("product", this.m_product);
                request.AddParameter("language", this.mLanguage);

                IRestResponse response = m_client.Execute(request);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    message = "Unable to call EnumerateEvents, Status " + response.StatusCode;
                    return false;
                }

                EnumEventResponseParser parser = new EnumEventResponseParser(response.Content.ToString());
                message = parser.m_message;

                if (parser.m_status != "SUCCESS")
                {
                    return false;
                }

                events = parser.GetEvents();
                return true;
            }
        }

        /// <summary>
        /// Works in two stages. It first asks the main server to start the event, then queries the
        /// returned streaming server's load balancer for the actual stream host. The ref outputs
        /// other than message are assigned only at the end, so on any failure they keep their
        /// incoming values. A missing key in the first reply throws KeyNotFoundException out of the
        /// method.
        /// </summary>
        public Boolean StartEvent(string reqEventId, ref String message, ref String url, ref String retEventId, ref String chat, ref String streamServer, ref String streamApp)
        {
            if (logger != null)
            {
                logger("debug", "StartEvent() reqEventId: " + reqEventId);
            }

            if (!loggedIn)
            {
                if (logger != null)
                {
                    logger("error", "StartEvent() not logged in!");
                }
                message = "Not logged in!";
                return false;
            }
            else
            {
                RestRequest request = new RestRequest(Method.POST);
                request.Resource = RalbeRex.Properties.Resources.prefix + "api/StartEvent";
                request.AddParameter("version", RalbeRex.Properties.Resources.version);
                request.AddParameter("product", this.m_product);
                request.AddParameter("language", this.mLanguage);
                request.AddParameter("id", reqEventId);

                IRestResponse response = m_client.Execute(request);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    message = "Unable to call StartEvent, Status " + response.StatusCode;
                    return false;
                }
                ResponseParser parser = new ResponseParser();
                Dictionary<string, string> start_event_return_values = parser.ProcessXML(response.Content.ToString());

                message = start_event_return_values["message"];

                if (start_event_return_values["status"] != "SUCCESS")
                {
                    return false;
                }

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    message = "Unable to call StartEvent, Status " + response.StatusCode;
                    return false;
                }
                // A separate client is used for the load-balancer query, over plain http, without
                // the shared cookies, and with a 3000 ms timeout.
                RestClient queryClient = new RestClient();
                queryClient.Timeout = 3000;
                queryClient.BaseUrl = new Uri("http://" + start_event_return_values["streaming_server"]);
                queryClient.Proxy = WebRequest.DefaultWebProxy;
                queryClient.Proxy.Credentials = CredentialCache.DefaultCredentials;

                // execute the query request
                RestRequest queryRequest = new RestRequest(Method.GET);
                queryRequest.Resource = "loadbalancer";
                IRestResponse queryResponse = queryClient.Execute(queryRequest);

                // parse the loadbalancing response
                String query_response = null;
                // The body must contain "redirect=". Every occurrence of that text is removed, so
                // "redirect=edge1" yields the stream host "edge1".
                if (queryResponse.Content.Contains("redirect="))
                {
                    query_response = queryResponse.Content.Replace("redirect=", "");
                }
                else
                {
                    message = "Unable to call query LoadBalancer, Status " + queryResponse.StatusCode;
                    return false;
                }

                url = start_event_return_values["url"];
                retEventId = start_event_return_values["id"];
                chat = start_event_return_values["chat"];
                streamServer = query_response;
                streamApp = start_event_return_values["streaming_app"];

                return true;
            }
        }

        /// <summary>
        /// Requires a prior login and sends the performance metadata as a form field. Returns true
        /// only when the reply's status is SUCCESS; missing status or message keys throw.
        /// </summary>
        public Boolean StopEvent(string id, string perfMetadata, ref string message)
        {
            if (logger != null)
            {
                logger("debug", "StopEvent() id: " + id);
            }
            if (!loggedIn)
            {
                if (logger != null)
                {
                    logger("error", "StopEvent() not logged in!");
                }
                message = "Not logged in!";
                return false;
            }
            else
            {
                RestRequest request = new RestRequest(Method.POST);
                request.Resource = RalbeRex.Properties.Resources.prefix + "api/StopEvent";
                request.AddParameter("version", RalbeRex.Properties.Resources.version);
                request.AddParameter("id", id);
                request.AddParameter("metadata", perfMetadata);
                request.AddParameter("product", this.m_product);
                request.AddParameter("language", this.mLanguage);
                IRestResponse response = m_client.Execute(request);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    message = "Unable to call StopEvent, Status " + response.StatusCode;
                    return false;
                }
                ResponseParser parser = new ResponseParser();
                Dictionary<string, string> stop_event_return_values = parser.ProcessXML(response.Content.ToString());

                message = stop_event_return_values["message"];

                if (stop_event_return_values["status"] != "SUCCESS")
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Requires a prior login. The body is parsed before the status is checked, and the
        /// "cookie" value is returned only for HTTP 200; any other outcome gives null.
        /// </summary>
        public string GetVivuCookie()
        {
            if (logger != null)
            {
                logger("debug", "GetVivuCookie()");
            }
            if (!loggedIn)
            {
                if (logger != null)
                {
                    logger("error", "GetVivuCookie() not logged in!");
                }
                return null;
            }
            else
            {
                RestRequest request = new RestRequest(Method.POST);
                request.Resource = RalbeRex.Properties.Resources.prefix + "api/vivulogin";
                request.AddParameter("version", RalbeRex.Properties.Resources.version);

                IRestResponse response = m_client.Execute(request);
                ResponseParser parser = new ResponseParser();
                Dictionary<string, string> login_return_values = parser.ProcessXML(response.Content.ToString());

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string cookie = login_return_values["cookie"];
                    return cookie;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Calls the same endpoint as GetVivuCookie but returns the "user" and "pass" values
        /// through the ref parameters; the log line prints the incoming userVivu.
        /// </summary>
        public bool GetVivuCredentials(ref string userVivu, ref string passwordVivu, ref LiveResult result)
        {
            if (logger != null)
            {
                logger("debug", "GetVivuCredentials() user: " + userVivu);
            }
            if (!loggedIn)
            {
                if (logger != null)
                {
                    logger("error", "GetVivuCredentials() not logged in!");
                }
                return false;
            }
            else
            {
                RestRequest request = new RestRequest(Method.POST);
                request.Resource = RalbeRex.Properties.Resources.prefix + "api/vivulogin";
                request.AddParameter("version", RalbeRex.Properties.Resources.version);

                IRestResponse response = m_client.Execute(request);
                ResponseParser parser = new ResponseParser();
                Dictionary<string, string> login_return_values = parser.ProcessXML(response.Content.ToString());

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    userVivu = login_return_values["user"];
                    passwordVivu = login_return_values["pass"];
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Requires a prior login. On HTTP 200, stores the first &lt;id&gt; element in flow_id and
        /// returns the raw XML body; any other status returns null.
        /// </summary>
        public string CreateLiveVivuEvent(string name, string description)
        {
            if (logger != null)
            {
                logger("debug", "CreateLiveVivuEvent() name: " + name + " desc: " + description);
            }
            if (!loggedIn)
            {
                if (logger != null)
                {
                    logger("error", "CreateLiveVivuEvent() not logged in");
                }
                return null;
            }
            else
            {
                RestRequest request = new RestRequest(Method.POST);
                request.Resource = RalbeRex.Properties.Resources.prefix + "api/createliveevent";
                request.AddParameter("version", RalbeRex.Properties.Resources.version);
                request.AddParameter("content_name", name);
                request.AddParameter("content_desc", description);

                IRestResponse response = m_client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    try
                    {
                        xmlDoc.LoadXml(response.Content);
                    }
                    catch (FileNotFoundException)
                    {
                        System.Console.WriteLine("Error loading live event response XML");
                    }
                    XmlNodeList idList = xmlDoc.GetElementsByTagName("id");
                    this.flow_id = idList.Item(0).InnerText;

                    return response.Content;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Empty until an upload reply supplies an embed URL, and reset to empty at the start of
        /// each OK-status metadata upload.
        /// </summary>
        public string SharedVideoURL
        {
            get { return m_embedUrl; }
        }

        /// <summary>
        /// Returns m_Url as it currently stands.
        /// </summary>
        public string Url
        {
            get
            {
                return m_Url;
            }
        }

        /// <summary>
        /// Posts the invite and returns false for a non-200 status, a status other than SUCCESS, or
        /// any exception. A reply without a status key counts as success.
        /// </summary>
        public bool InviteUser(string email, string streamId)
        {
            if (m_client == null)
            {
                this.AddLog("debug", "RestClient cannot null.");
                return false;
            }

            this.AddLog("debug", string.Format("InviteUser() called with email:{0}, streamId:{1}", email, streamId));
            try
            {
                RestRequest request = new RestRequest(Method.POST);
                request.Resource = RalbeRex.Properties.Resources.prefix + "api/InviteUser";
                request.AddParameter("email", email);
                request.AddParameter("streamId", streamId);
                request.AddParameter("product", this.m_product);
                request.AddParameter("language", this.mLanguage);

                IRestResponse response = m_client.Execute(request);
                if (response == null)
                {
                    return false;
                }

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    this.AddLog("debug", string.Format("Unable to call InviteUser, Status {0}", response.StatusCode));
                    return false;
                }

                ResponseParser parser = new ResponseParser();
                Dictionary<string, string> xmlDic = parser.ProcessXML(response.Content);

                if (xmlDic.ContainsKey("message"))
                {
                    this.AddLog("debug", string.Format("InviteUser's message: {0}", xmlDic["message"]));
                }

                if (xmlDic.ContainsKey("status"))
                {
                    string status = xmlDic["status"];
                    this.AddLog("debug", string.Format("InviteUser's status: {0}", status));
                    if (status != "SUCCESS")
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddLog("debug", "InviteUser's exception:" + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the cached success when present. Otherwise it runs AuthCheck with basic auth
        /// built from the stored User and Pass. The authenticator is not cleared afterwards, so
        /// later requests on the shared client carry it until a method that clears it runs.
        /// Network-level failure, non-200 and exceptions map to distinct ApiResult values.
        /// </summary>
        public ApiResult IsAccountActivated()
        {
            if (mActivated)
            {
                return ApiResult.RESULT_SUCCESS;
            }
            if (m_client == null)
            {
                this.AddLog("debug", "RestClient cannot null.");
                return ApiResult.RESULT_FAILURE_OTHER;
            }

            this.AddLog("debug", string.Format("IsAccountActivated() called"));
            try
            {
                RestRequest request = new RestRequest(Method.POST);
                m_client.Authenticator = new HttpBasicAuthenticator(User, Pass);
                request.Resource = RalbeRex.Properties.Resources.prefix + "api/AuthCheck";
                request.AddParameter("product", this.m_product);
                request.AddParameter("language", this.mLanguage);

                IRestResponse response = m_client.Execute(request);
                if (response == null)
                {
                    return ApiResult.RESULT_FAILURE_OTHER;
                }
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    return ApiResult.RESULT_FAILURE_DUE_TO_NETWORK_ISSUES;
                }
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return ApiResult.RESULT_FAILURE;
                }
            }
            catch (Exception ex)
            {
                this.AddLog("debug", "IsAccountActivated's exception:" + ex.Message);
                return ApiResult.RESULT_FAILURE_OTHER;
            }

            mActivated = true;

            return ApiResult.RESULT_SUCCESS;
        }

        /// <summary>
        /// Returns false for a transport error or a body that is not XML. Otherwise result.exists
        /// starts false and becomes true only for status SUCCESS with account/exists "YES". The
        /// account type string is then mapped, and an unknown type leaves result.accountType
        /// unchanged.
        /// </summary>
        public bool CheckIfEmailAddressExists(string email, CallerAuthentication callerAuth, ref EmailExistsResult result)
        {
            if (logger != null)
            {
                logger("debug", "CheckIfEmailAddressExists()");
            }
            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/checkEmailExisted";
            request.AddParameter("version", RalbeRex.Properties.Resources.version);
            request.AddParameter("platform", Environment.OSVersion.VersionString);
            request.AddParameter("product", this.m_product);
            request.AddParameter("language", this.mLanguage);
            request.AddParameter("email", email);

            if (logger != null)
            {
                logger("debug", "CheckIfEmailAddressExists() executing request");
            }

            IRestResponse response = m_client.Execute(request);

            // Drops any authenticator left on the shared client, for example by
            // IsAccountActivated.
            m_client.Authenticator = null;

            if (response.ResponseStatus == ResponseStatus.Error)
            {
                if (logger != null)
                {
                    logger("error", "CheckIfEmailAddressExists() error");
                }
                return false;
            }

            if (logger != null)
            {
                logger("debug", "CheckIfEmailAddressExists() status OK, parsing response");
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(response.Content.ToString());
            }
            catch (XmlException)
            {
                return false;
            }

            result.exists = false;
            bool success = true;

            XmlNode respNode = xmlDoc.SelectSingleNode("/resp");
            if (respNode != null)
            {
                String status = null;
                try
                {
                    status = respNode.SelectSingleNode("status").InnerText;
                    if (status == "SUCCESS")
                    {
                        XmlNode accountNode = xmlDoc.SelectSingleNode("/resp/account");
                        if (accountNode != null)
                        {
                            String exists = accountNode.SelectSingleNode("exists").InnerText;
                            if (exists == "YES")
                            {
                                result.exists = true;
                                String accountType = accountNode.SelectSingleNode("type").InnerText;
                                if (accountType == "MILEREL")
                                {
                                    result.accountType = AccountType.ACCOUNT_MILEREL;
                                }
                                else if (accountType == "GOOGLE")
                                {
                                    result.accountType = AccountType.ACCOUNT_GOOGLE;
                                }
                                else if (accountType == "AZURE")
                                {
                                    result.accountType = AccountType.ACCOUNT_AZURE;
                                }
                                else
                                {
                                    success = true;
                                }
                            }
                        }
                    }
                }
                catch (KeyNotFoundException)
                {
                    success = false;
                }
            }
            if (logger != null)
            {
                logger("debug", "CheckIfEmailAddressExists() - status: " + success.ToString() + ", exists: " + result.exists.ToString());
            }
            return success;
        }

        /// <summary>
        /// Central null-checked logging used by the later methods.
        /// </summary>
        private void AddLog(String type, String message) {
            if (logger == null) {
                return;
            }
            logger(type, message);
        }
        
        /// <summary>
        /// GETs the token endpoint with the session held by the shared client and returns the XML
        /// "token" value. Every failure path, including a non-200 status, returns String.Empty
        /// rather than null.
        /// </summary>
        public string GetAutoLoginToken() {
            if (m_client == null) {
                return String.Empty;
            }

            this.AddLog("debug", "GetAutoLoginToken() executing request");
            
            try
            {
                RestRequest request = new RestRequest(Method.GET);
                request.Resource = String.Format("{0}{1}", RalbeRex.Properties.Resources.prefix, "api/getToken");

                IRestResponse response = m_client.Execute(request);
                if (response.ResponseStatus == ResponseStatus.Error) {
                    this.AddLog("error", "GetAutoLoginToken() execution was error");
                    return String.Empty;
                }
                if (response.StatusCode == HttpStatusCode.OK) {
                    this.AddLog("debug", "GetAutoLoginToken() status OK, parsing response");
                    try {
                        ResponseParser parser = new ResponseParser();
                        Dictionary<string, string> dic = parser.ProcessXML(response.Content);
                        return dic["token"];
                    }
                    catch (KeyNotFoundException) {
                        this.AddLog("error", String.Format("GetAutoLoginToken() not found the key: {0}", "token"));
                    }
                    catch (Exception ex) {
                        this.AddLog("error", String.Format("GetAutoLoginToken() response parsing exception: {0}", ex.Message));
                    }
                }
            }
            catch (Exception ex) {
                this.AddLog("error", String.Format("GetAutoLoginToken() execution failed exception: {0}", ex.Message));
            }

            return String.Empty;
        }

        /// <summary>
        /// Same request as GetAutoLoginToken but returns the "token_url" value from the reply, or
        /// String.Empty on any failure.
        /// </summary>
        public string GetMyVideosUrlWithAutoLogin() {
            if (m_client == null) {
                return String.Empty;
            }

            this.AddLog("debug", "GetMyVideosUrlWithAutoLogin() executing request");

            try
            {
                RestRequest request = new RestRequest(Method.GET);
                request.Resource = String.Format("{0}{1}", RalbeRex.Properties.Resources.prefix, "api/getToken");

                IRestResponse response = m_client.Execute(request);
                if (response.ResponseStatus == ResponseStatus.Error) {
                    this.AddLog("error", "GetMyVideosUrlWithAutoLogin() execution was error");
                    return String.Empty;
                }
                if (response.StatusCode == HttpStatusCode.OK) {
                    this.AddLog("debug", "GetMyVideosUrlWithAutoLogin() status OK, parsing response");
                    try {
                        ResponseParser parser = new ResponseParser();
                        Dictionary<string, string> dic = parser.ProcessXML(response.Content);
                        return dic["token_url"];
                    }
                    catch (KeyNotFoundException) {
                        this.AddLog("error", String.Format("GetMyVideosUrlWithAutoLogin() not found the key: {0}", "token_url"));
                    }
                    catch (Exception ex) {
                        this.AddLog("error", String.Format("GetMyVideosUrlWithAutoLogin() response parsing exception: {0}", ex.Message));
                    }
                }
            }
            catch (Exception ex) {
                this.AddLog("error", String.Format("GetMyVideosUrlWithAutoLogin() execution failed exception: {0}", ex.Message));
            }

            return String.Empty;
        }

        /// <summary>
        /// GETs one setting and reads it from a JSON object keyed by the property name; any
        /// non-zero number is true. For example, {"mute":"1"} gives Convert.ToInt32("1") = 1, so
        /// value becomes true. A missing key or a body that is not an object is caught, returns
        /// false and leaves value unchanged.
        /// </summary>
        public bool GetUserSetting(string property, ref bool value) {
            this.AddLog("debug", String.Format("GetUserSetting() for property: {0}", property));
            RestRequest request = new RestRequest(Method.GET);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/getUserSetting";
            request.AddParameter("key", property);

            this.AddLog("debug", "GetUserSetting() executing request");

            try
            {
                IRestResponse response = m_client.Execute(request);
                
                // Any completed exchange is parsed whatever the HTTP status code.
                if (response.ResponseStatus == ResponseStatus.Completed) {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    Object result = serializer.DeserializeObject(response.Content);
                    
                    Dictionary<string, Object> dic = new Dictionary<string, Object>();
                    dic = (Dictionary<string, Object>)result;

                    value = Convert.ToInt32(dic[property]) == 0 ? false : true;

                    this.AddLog("debug", "GetUserSetting() status OK");

                    return true;
                }

                this.AddLog("debug", "GetUserSetting() error");
            } catch (Exception ex) {
                this.AddLog("error", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Sends the flag as 0 or 1 under "User[property]". Returns true whenever the exchange
        /// completes, even for a non-200 HTTP status.
        /// </summary>
        public bool SetUserSetting(string property, bool newValue) {
            this.AddLog("debug", String.Format("SetUserSetting() for property: {0}", property));
            RestRequest request = new RestRequest(Method.POST);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/setUserSetting";            
            string tmp = String.Format("User[{0}]", property);
            request.AddParameter(tmp, Convert.ToInt32(newValue));

            this.AddLog("debug", "SetUserSetting() executing request");

            try
            {
                IRestResponse response = m_client.Execute(request);

                if (response.ResponseStatus == ResponseStatus.Completed) {
                    this.AddLog("debug", "SetUserSetting() status OK");
                    return true;
                }

                this.AddLog("debug", "SetUserSetting() error");
            } catch (Exception ex) {
                this.AddLog("error", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns the raw JSON body through items without parsing it; page and per_page are passed
        /// straight through as query parameters.
        /// </summary>
        public bool QueryUnsplashImages(string query, int page, int per_page, ref Object items) {
            this.AddLog("debug", String.Format("GetUnsplashImage() for query string: {0}", query));
            RestRequest request = new RestRequest(Method.GET);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/unsplash";
            request.AddParameter("query", query);
            request.AddParameter("page", page);
            request.AddParameter("per_page", per_page);

            this.AddLog("debug", "GetUnsplashImage() executing request");

            try {
                IRestResponse response = m_client.Execute(request);

                if (response.ResponseStatus == ResponseStatus.Completed) {
                    items = response.Content;
                    this.AddLog("debug", "GetUnsplashImage() status OK");
                    return true;
                }

                this.AddLog("debug", "GetUnsplashImage() error");
            } catch (Exception ex) {
                this.AddLog("error", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// The photo id is appended directly to the resource path; a completed exchange returns
        /// true whatever its HTTP status.
        /// </summary>
        public bool NotifyUnsplashImageUsed(string photo_id) {
            this.AddLog("debug", String.Format("NotifyUnsplashImageUsed() for photo id: {0}", photo_id));
            RestRequest request = new RestRequest(Method.GET);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/unsplash/" + photo_id;

            this.AddLog("debug", "NotifyUnsplashImageUsed() executing request");

            try {
                IRestResponse response = m_client.Execute(request);

                if (response.ResponseStatus == ResponseStatus.Completed) {
                    this.AddLog("debug", "NotifyUnsplashImageUsed() status OK");
                    return true;
                }

                this.AddLog("debug", "NotifyUnsplashImageUsed() error");
            }
            catch (Exception ex) {
                this.AddLog("error", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns the raw body through items for any completed exchange, without checking the HTTP
        /// status.
        /// </summary>
        public bool GetListCaseSupport(string email, ref Object items) {
            this.AddLog("debug", String.Format("GetListCaseSupport() for email: {0}", email));
            RestRequest request = new RestRequest(Method.GET);
            request.Resource = RalbeRex.Properties.Resources.prefix + "api/listCaseSupport";
            request.AddParameter("email", email);

            this.AddLog("debug", "GetListCaseSupport() executing request");

            try {
                IRestResponse response = m_client.Execute(request);

                if (response.ResponseStatus == ResponseStatus.Completed) {
                    items = response.Content;
                    this.AddLog("debug", "GetListCaseSupport() status OK");
                    return true;
                }

                this.AddLog("debug", "GetListCaseSupport() error");
            }
            catch (Exception ex) {
                this.AddLog("error", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Uses a separate RestClient with no base URL, proxy or cookies, so the request does not
        /// share m_client's session. Returns the body text, or String.Empty on failure.
        /// </summary>
        public string GetLastVersionYoutubedl(string LastVersionLink)
        {
            RestClient client = new RestClient();
            RestRequest request = new RestRequest(Method.GET);
            request.Resource = LastVersionLink;

            this.AddLog("debug", "GetLastVersionYoutubedl() executing request");

            try
            {
                IRestResponse response = client.Execute(request);

                if (response.ResponseStatus == ResponseStatus.Completed)
                {
                    this.AddLog("debug", "GetListCaseSupport() status OK");
                    return response.Content;
                }

                this.AddLog("debug", "GetListCaseSupport() error");
            }
            catch (Exception ex)
            {
                this.AddLog("error", ex.Message);
            }

            return String.Empty;
        }
        /// <summary>
        /// Generic JSON call. The method name is parsed case-insensitively, so "post" gives
        /// Method.POST, and an unknown name returns false with the parse error as the message.
        /// Returns true only for a completed exchange with HTTP 200; the server's message is copied
        /// into responseData whatever the status.
        /// </summary>
        public bool ExecuteRequest(string methodName, string apiName, Dictionary<string, object> requestData, out Dictionary<string, object> responseData)
        {
            string keyMessage = "message";
            string keyData = "data";

            responseData = new Dictionary<string, object>();

            RestSharp.Method method;
            try
            {
                method = (RestSharp.Method)Enum.Parse(typeof(RestSharp.Method), methodName, true);
            }
            catch(Exception ex)
            {
                responseData.Add(keyMessage, ex.Message);
                return false;
            }

            RestRequest request = new RestRequest(method);
            request.Resource = $"{RalbeRex.Properties.Resources.prefix}{"api/"}{apiName}";
            this.AddLog("debug", $"{apiName} executing request");
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

            if (requestData != null)
            {
                foreach (var iter in requestData)
                {
                    // A value that is a Type is not sent. It marks the same key in the reply's
                    // data to be deserialized into that type.
                    if (!(requestData[iter.Key] is Type))
                    {
                         // Each value is JSON-serialized before being sent, so 5 goes out as 5 but
                         // the string abc goes out with its quotes, as "abc".
                         string value = jsSerializer.Serialize(iter.Value);
                        request.AddParameter(iter.Key, value);
                    }
                }
            }

            try
            {
                IRestResponse response = m_client.Execute(request);

                if (response.ResponseStatus == ResponseStatus.Completed)
                {
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    try
                    {
                         // The reply must be a JSON object; anything else is rethrown with the
                         // body as its message, which the outer catch then records.
                         dic = (Dictionary<string, object>)(jsSerializer.DeserializeObject(response.Content));
                    }
                    catch
                    {
                        throw new Exception(response.Content);
                    }

                    if (dic.ContainsKey(keyMessage))
                    {
                        responseData.Add(keyMessage, dic[keyMessage]);
                    }

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        if (dic.ContainsKey(keyData))
                        {
                            // Data entries are copied only on 200. For a key declared by a Type in
                            // requestData, the value's ToString text is deserialized into that
                            // type, so the server must send that value as a JSON string.
                            Dictionary<string, object> responseDatas = (Dictionary<string, object>)dic[keyData];
                            foreach (var iter in responseDatas)
                            {
                                object keyValue = iter.Value;
                                if ((requestData != null) && requestData.ContainsKey(iter.Key) && (requestData[iter.Key] is Type))
                                {
                                    keyValue = jsSerializer.Deserialize(iter.Value.ToString(), (requestData[iter.Key] as Type));
                                }
                                responseData.Add(iter.Key, keyValue);
                            }
                        }
                        
                        this.AddLog("debug", $"{apiName} status OK");

                        return true;
                    }
                    this.AddLog("debug", $"{apiName} error");
                }
                else
                {
                    this.AddLog("debug", $"{apiName} error");
                    responseData.Add(keyMessage, response.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                if (!responseData.ContainsKey(keyMessage))
                {
                    responseData.Add(keyMessage, ex.Message);
                }
                else
                {
                    // When the server already supplied a message, the exception text is appended
                    // after "; ".
                    responseData[keyMessage] += "; " + ex.Message;
                }
                this.AddLog("error", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// GETs the avatar list for the fixed product name and turns the XML reply into Avatars
        /// with the generic parser; avatars stays null on any failure.
        /// </summary>
        public bool ListAvatar(out Avatars avatars)
        {
            avatars =  null;
            if (m_client == null)
            {
                return false;
            }

            this.AddLog("debug", "ListAvatarCreator() executing request");

            try
            {
                RestRequest request = new RestRequest(Method.GET);
                request.Resource = String.Format("{0}{1}", RalbeRex.Properties.Resources.prefix, mApiGetAvts);
                request.AddParameter("product", "AvatarCreator");

                IRestResponse response = m_client.Execute(request);
                if (response.ResponseStatus == ResponseStatus.Error)
                {
                    this.AddLog("error", "ListAvatarCreator() execution was error");
                    return false;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    this.AddLog("debug", "ListAvatarCreator() status OK, parsing response");
                    try
                    {
                        ResponseXmlParser<Avatars>parser = new ResponseXmlParser<Avatars>();
                        avatars = parser.Process(response.Content);
                        return true;
                    }
                    catch (KeyNotFoundException e)
                    {
                        this.AddLog("error", String.Format("ListAvatarCreator() not found the key: {0}", e.Message));
                    }
                    catch (Exception ex)
                    {
                        this.AddLog("error", String.Format("ListAvatarCreator() response parsing exception: {0}", ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddLog("error", String.Format("ListAvatarCreator() execution failed exception: {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Posts the id as the first element of an Avatar[id] array and parses the XML reply into
        /// AvatarDeleteResponse. It writes the body and whether Status is null to the console, and
        /// returns true once parsing succeeds.
        /// </summary>
        public bool DeleteAvatar(string id, out AvatarDeleteResponse deleteResponse)
        {
            deleteResponse = null;
            if (m_client == null)
            {
                return false;
            }

            this.AddLog("debug", "DeleteAvatarCreator() executing request");

            try
            {
                RestRequest request = new RestRequest(Method.POST);
                request.Resource = String.Format("{0}{1}", RalbeRex.Properties.Resources.prefix, mApiDelAvt);
                request.AddParameter("product", "AvatarCreator");
                request.AddParameter("Avatar[id][0]", id);

                IRestResponse response = m_client.Execute(request);
                if (response.ResponseStatus == ResponseStatus.Error)
                {
                    this.AddLog("error", "DeleteAvatarCreator() execution was error");
                    return false;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    this.AddLog("debug", "DeleteAvatarCreator() status OK, parsing response");
                    try
                    {
                        ResponseXmlParser<AvatarDeleteResponse> parser = new ResponseXmlParser<AvatarDeleteResponse>();
                        deleteResponse = parser.Process(response.Content);
                        System.Console.WriteLine(response.Content);
                        System.Console.WriteLine(deleteResponse.Status == null);
                        return true;
                    }
                    catch (KeyNotFoundException e)
                    {
                        this.AddLog("error", String.Format("DeleteAvatarCreator() not found the key: {0}", e.Message));
                    }
                    catch (Exception ex)
                    {
                        this.AddLog("error", String.Format("DeleteAvatarCreator() response parsing exception: {0}", ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddLog("error", String.Format("DeleteAvatarCreator() execution failed exception: {0}", ex.Message));
            }

            return false;
        }
    }
}
