using System;
using System.Collections.Generic;
using System.Management;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Authenticators;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.Script.Serialization;
using Amazon.Runtime;
using System.Net;

namespace RalbeRex
{
    #region Structures

    /// <summary>
    /// Result of an api call
    /// </summary>
    public enum ApiResult
	{
		/// <summary>Api is successful.</summary>
		RESULT_SUCCESS,
		/// <summary>Api failed.</summary>
		RESULT_FAILURE,
        /// <summary>Api failed due to network issues.</summary>
        RESULT_FAILURE_DUE_TO_NETWORK_ISSUES,
        /// <summary>Api failed due to server unavaialble issue.</summary>
        RESULT_FAILURE_OTHER

    };

    /// <summary>
    /// Login status indicating success/failure of the login attempt
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>Login successful.</summary>
        LOGIN_SUCCESS,
        /// <summary>Login failed.</summary>
        LOGIN_FAILURE,
        /// <summary>Login failed due to network issues.</summary>
        LOGIN_OFFLINE,
        /// <summary>Login failed due to server unavaialble issue.</summary>
        LOGIN_FAILURE_OTHER,
        /// <summary>Names the app uses for the same results.</summary>
        SUCCESS = LOGIN_SUCCESS,
        OK = LOGIN_SUCCESS,
        INVALID = LOGIN_FAILURE,
        LS_ERROR = LOGIN_FAILURE_OTHER,
        GeneralError = LOGIN_FAILURE_OTHER
    };

	/// <summary>
	/// Register status indicating success/failure of the register attempt
	/// </summary>
	public enum RegisterStatus
    {
        /// <summary>Register successful.</summary>
        REGISTER_SUCCESS,
        /// <summary>Register failed.</summary>
        REGISTER_FAILURE
    };

	/// <summary>
	/// Subscription status for given user
	/// </summary>
	public enum SubscriptionStatus
    {
        /// <summary>subscription status unknown</summary>
        UNKNOWN,
        /// <summary>no subscription values</summary>
        NONE,
        /// <summary>paid user subscription (climb on!)</summary>
        PRODUCER_ENTERPRISE,
        /// <summary>paid user subscription</summary>
        PRODUCER_PAID,
        /// <summary>free user subscription</summary>
        PRODUCER_FREE,
        /// <summary>inactive user</summary>
        PRODUCER_INACTIVE,
        /// <summary>paid user subscription</summary>
        PRODUCER_CHROMACAM,
        /// <summary>paid user with lifetime subscription</summary>
        PRODUCER_CHROMACAM_LIFETIME,
        /// <summary>PRODUCER PRESENTER ULTIMATE</summary>
        PRODUCER_PRESENTER_ULTIMATE,
        /// <summary>no subscription answer (yet)</summary>
        SS_EXPIRED,
        /// <summary>paid subscription that has ended</summary>
        PaidExpired,
        /// <summary>not set by the cloud service</summary>
        External,
        /// <summary>licence (QLM) states</summary>
        QLMLICENSE_IS_EXPIRED,
        PAID_LICENSE_IS_EXPIRED,
        TRIAL_LICENSE_IS_EXPIRED,
        /// <summary>Names the app uses for the subscriptions above.</summary>
        Free = PRODUCER_FREE,
        Trial = PRODUCER_FREE,
        Subscribed = PRODUCER_PAID,
        SS_BASIC = PRODUCER_PAID,
        Premiere = PRODUCER_PRESENTER_ULTIMATE,
        SS_ULTIMATE = PRODUCER_PRESENTER_ULTIMATE,
        Unlimited = PRODUCER_PRESENTER_ULTIMATE,
        EnterpriseSubscription = PRODUCER_ENTERPRISE,
        PERPETUAL = PRODUCER_CHROMACAM_LIFETIME
    };

	/// <summary>
	/// The Account type indicating the account linked with a given Email
	/// </summary>
	public enum AccountType
    {
        /// <summary>account type for google.</summary>
        ACCOUNT_GOOGLE,
        /// <summary>account type for personfiy.</summary>
        ACCOUNT_MILEREL,
        /// <summary>account is linked with microsoft.</summary>     
        ACCOUNT_AZURE,
    };

    /// <summary>
    /// Status returned by live API
    /// </summary>
    public enum LiveStatus
    {
        /// <summary>Customer can create unlimited Vivu events</summary>
        CREATE_UNLIMITED,
        /// <summary>Customer can create up to quantity of Vivu events defined in eventsLeft</summary>
        CREATE_LIMITED,
        /// <summary>Customer can NOT create Vivu events</summary>
        CREATE_DENY,
    };

    /// <summary>
    /// Upload Permission Mode
    /// </summary>
    public enum UploadPerm
    {
        /// <summary>Allow any person having the url to watch</summary>
        UPLOAD_PUBLIC,
        /// <summary>Allow users registered with a specified domain</summary>
        UPLOAD_DOMAIN,
        /// <summary>Only allow users in your organization to watch the video</summary>
        UPLOAD_PRIVATE,
    };


    /// <summary>
    /// Enumerates the available login api versions
    /// </summary>
    public enum LoginApiVersion
    {
        /// <summary>
        /// Use old auto login procuedure
        /// </summary>
        LOGIN_API_V1,
        /// <summary>
        /// Use backend page for authentication
        /// </summary>
        LOGIN_API_V2
    }

    /// <summary>
    /// Stores data for anonymous login
    /// </summary>
    public struct CallerAuthentication
    {
        /// <summary>
        /// Google token. Must be set to null unless the caller is authenticated by google.
        /// </summary>
        public string googleToken;
    };

    /// <summary>
    /// difines the login capabilities of a given user
    /// </summary>
    public struct LoginUserCapabilities
    {
        /// <summary>
        /// user is allowed to record in webrtc
        /// </summary>
        public bool recordEnabled;
        /// <summary>
        /// user is able to save the recorded video
        /// </summary>
        public bool recordSaveEnabled;
        /// <summary>
        /// User is able to stream to the slide server
        /// </summary>
        public bool streamingEnabled;
        /// <summary>
        /// user is able to access the remote script functions
        /// </summary>
        public bool remoteEnabled;
        /// <summary>
        /// user is able to update to newer version
        /// </summary>
        public bool updateEnabled;
        /// <summary>
        /// user is able to use compose tool
        /// </summary>
        public bool ueGlassEnabled;
    };

    /// <summary>
    /// Result of login operation
    /// </summary>
    public struct LoginResult
    {
        /// <summary>
        /// subscription expiration has value
        /// </summary>
        public bool HasSubscriptionExpiration;
        /// <summary>
        /// subscription expiration value
        /// </summary>
        public DateTime subscriptionExpiration;
        /// <summary>
        /// Login status
        /// </summary>
        public LoginStatus loginStatus;
        /// <summary>
        /// Status of subscription
        /// </summary>
        public SubscriptionStatus subscriptionStatus;
        /// <summary>
        /// Customers can try all features before made a subscription, this value will indicate how many days left to end this trial.
        /// </summary>
        public int trialDaysLeft;
        /// <summary>
        /// username in english to use on Vivu Live events
        /// </summary>
        public string username;
        /// <summary>
        /// Name in native language for webrtc cams
        /// </summary>
        public string name;
        /// <summary>
        /// email used by the user
        /// </summary>
        public string email;
        /// <summary>
        /// AccessToken used to call REST methods
        /// </summary>
        public string accessToken;
        /// <summary>
        /// RefreshToken to be used by client application to refresh the access token, if refresh token expires the application
        /// will ask user for the password.
        /// </summary>
        public string refreshToken;
        /// <summary>
        /// recording capabilities flags. The client should on respect a permission with a positive value
        /// </summary>
        public LoginUserCapabilities userCapabilities;
        /// <summary>
        /// HTTP status code
        /// </summary>
        public System.Net.HttpStatusCode httpStatusCode;
        /// <summary>
        /// orgSetting for requirePostEventFormComplete
        /// </summary>
        public OrgSetting orgSetting;
    };

    /// <summary>
    /// Result of register operation
    /// </summary>
    public struct RegisterResult
    {
        /// <summary>
        /// Register status
        /// </summary>
        public RegisterStatus registerStatus;
    };

    /// <summary>
    /// Result of check subscription operation
    /// </summary>
    public struct CheckSubscriptionResult
    {
        /// <summary>
        /// Login status
        /// </summary>
        public LoginStatus loginStatus;
        /// <summary>
        /// Status of subscription
        /// </summary>
        public SubscriptionStatus subscriptionStatus;
        /// <summary>
        /// Returned accesstoken if login is successfull
        /// </summary>
        public string accessToken;
        /// <summary>
        /// HTTP status code
        /// </summary>
        public System.Net.HttpStatusCode httpStatusCode;
    };

    /// <summary>
    /// EmailExistsResult indicates whether an email address is
    /// linked to a given account.
    /// </summary>
    public struct EmailExistsResult
    {
        /// <summary>
        /// indicates whether an account with the provided email address exists or not.
        /// </summary>
        public bool exists;
        /// <summary>
        /// account type is set if 'exists is true and the account exists.
        /// </summary>
        public AccountType accountType;
    };

    /// <summary>
    /// Results of Live events query request
    /// </summary>
    public struct LiveResult
    {
        /// <summary>
        /// Status of the request
        /// </summary>
        public LiveStatus liveStatus;
        /// <summary>
        /// Quantity of Vivu events allowed to be created by the user (only when liveStatus CREATE_LIMITED is returned)
        /// </summary>
        public int eventsLeft;
    };

    public struct EventStruct
    {
        public string  id;
        public string name;
        public string state;
    };

    /// <summary>
    /// Result of send email operation
    /// </summary>
    public struct SendEmailResult
    {
        public System.Net.HttpStatusCode httpStatusCode;
        public String resp;
    };

    /// <summary>
    /// Feedback sent by the user
    /// </summary>
    public struct FeedbackStruct
    {
        /// <summary>
        /// user experience
        /// </summary>
        public string Experience;
        /// <summary>
        /// products the feedback refers to
        /// </summary>
        public string[] Products;
    };

    #endregion

    #region Functions signatures

    /// <summary>
    /// Function prototype used to return logging info to caller
    /// </summary>
    /// <param name="severity">Severity for message</param>
    /// <param name="msg">Message</param>
    public delegate void LogMethodType(string severity, string msg);

    /// <summary>
    /// Function prototype used to return upload progress and status to caller
    /// </summary>
    /// <param name="success">true indicates upload is success, false means failed.
    ///         In case of failure check errorText parameter to get more info.</param>
    /// <param name="progress">Upload progress, values between 0 and 100</param>
    /// <param name="errorText">In case of 'success' is false this parameter indicates
    ///         the error.</param>
    public delegate void UploadCallbackType(bool success, int progress, string errorText);
    #endregion
	
	public interface IRalbeRex
    {
        /// <summary>
        /// called to set the current product name, format example:RalbeRexSDK 2.0 Build May 15 2017 Release | DirectShow_AVStreamManager:1.3.0.5 RalbeRexSDK Version:2.4.5.1
        /// </summary>
        /// <param name="product">string where you create the format for product information</param>
        void SetProductName(string product);
        /// <summary>
        /// called to set the curent language:en or es
        /// </summary>
        /// <param name="language">en or es</param>
        void SetLanguageName(string language);
        /// <summary>
        /// called to set the individual account prefix
        /// </summary>
        /// <param name="prefix">account prefix</param>
        void SetApiPrefix(string prefix);
        /// <summary>
        /// called to set the login api version. Backend uses V1 for old authentications. When backed developers utilizes steam they will assume the responsability
        /// to manage the user credentials. To cover this scenario we created the v2
        /// </summary>
        /// <param name="version">Login version to be used</param>
        void SetLoginApiVersion(LoginApiVersion version);
        /// <summary>
        /// Called ton interface with backend api to receive the need to do force an update or notifiy an update change or isGood state
        /// the strings are read from an ini file on the server and handled by the streaming client in c++
        /// </summary>
        string IsUpgradeAvailable();
        /// <summary>
        /// Post event notification.  Called upon application start.
        /// </summary>
        /// <param name="eventName">This param could be loaded_interface or loaded_main</param>
        /// <returns>true if everything went well, false otherwise.</returns>
        bool PostEvent(string eventName, string uuid);
        /// <summary>
        /// Post event notification.  This can be used by analytics where passing a dictionary
        /// </summary>
        /// <param name="EventName">name of event</param>
        /// <param name="EventProperties">Tuplets of properties in key value format, example {"Saves", "screenshots"}, {"Extra", "size"}</param>
        void PostEvent(string EventName, Dictionary<string, string> EventProperties = null);
        /// <summary>
        /// Returns whether temporary session accesstoken is valid.
        /// </summary>
        /// <param name="result">Valid/Invalid accesstoken</param>
        /// <returns>true for valid, false for invalid.</returns>
        bool CheckSubscription(ref CheckSubscriptionResult result);
        /// <summary>
        /// Attempts to log in into Producer cloud. If login successful but user does not have producer
        /// subscription an error is reported along with the username, password and accessToken to be
        /// used via TokenLogin call.
        /// </summary>
        /// <param name="uuid">UUID of the computer running the app</param>
        /// <param name="username">User login</param>
        /// <param name="password">User password</param>
        /// <param name="result">Contains result and all corresponding info of the login attempt</param>
        /// <param name="chatServer">Chat server</param>
        /// <param name="chatToken">User token to be used with chat</param>
        /// <param name="steamUserID">Caller provided Steam user ID</param>
        /// <param name="steamAppID">Caller provided Steam application ID</param>
        /// <returns>true for success, false for failed.</returns>
        bool Login(string uuid, string username, string password, ref LoginResult result, ref string chatServer, ref string chatToken, string steamUserID = "", string steamAppID = "");
        /// <summary>
        /// Attempts to log in into Producer cloud using twitch
        /// subscription an error is reported along with the username, password and accessToken to be
        /// used via TokenLogin call.
        /// </summary>
        /// <param name="uuid">UUID of the computer running the app</param>
        /// <param name="username">User login</param>
        /// <param name="password">User password</param>
        /// <param name="result">Contains result and all corresponding info of the login attempt</param>
        /// <param name="chatServer">Chat server</param>
        /// <param name="chatToken">User token to be used with chat</param>
        /// <param name="steamUserID">Caller provided Steam user ID</param>
        /// <param name="steamAppID">Caller provided Steam app ID</param>
        /// <returns>true for success, false for failed.</returns>
        bool TwitchLogin(string uuid, string username, string password, ref LoginResult result, ref string chatServer, ref string chatToken, string steamUserID = "", string steamAppID = "");
        /// <summary>
        /// Attempts to log in into Producer cloud using azure
        /// subscription an error is reported along with the username, password and accessToken to be
        /// used via TokenLogin call.
        /// </summary>
        /// <param name="uuid">UUID of the computer running the app</param>
        /// <param name="username">User login</param>
        /// <param name="password">User password</param>
        /// <param name="result">Contains result and all corresponding info of the login attempt</param>
        /// <param name="chatServer">Chat server</param>
        /// <param name="chatToken">User token to be used with chat</param>
        /// <param name="steamUserID">Caller provided Steam user ID</param>
        /// <param name="steamAppID">Caller provided Steam app ID</param>
        /// <returns>true for success, false for failed.</returns>
        bool AzureLogin(string uuid, string username, string password, string authToken, ref LoginResult result, ref string chatServer, ref string chatToken, string steamUserID = "", string steamAppID = "");
        /// <summary>
        /// Set user currently logged in. Normaly users are set by the login interface Login method.  
        /// This method is only needed when a logon has been pused forward using another method, like
        /// TokenLogin.
        /// </summary>
        /// <param name="user">user name</param>
        void SetUser(string user);
        /// <summary>
        /// Attempts to login using token obtained in earlier Login call. Called when user credentials were
        /// authenticated but need to subscribe for a Producer license.
        /// </summary>
        /// <param name="uuid">UUID of the computer running the app</param>
        /// <param name="token">Token obtained during earlier Login call</param>
        /// <param name="result">Contains result and all corresponding info of the login attempt</param>
        /// <returns>true for success, false for failed.</returns>
        bool TokenLogin(string uuid, string token, ref LoginResult result, ref string chatServer, ref string chatToken);
        /// <summary>
        /// Attempts to login using cookie previously provided as part of Login Result
        /// </summary>
        /// <param name="uuid">UUID of the computer running the app</param>
        /// <param name="cookie">cookie obtained when user logged in</param>
        /// <param name="result">Contains result and all corresponding info of the login attempt</param>
        /// <returns>true for success, false for failed.</returns>
        bool CookieLogin(string uuid, string cookie, ref LoginResult result, ref string chatServer, ref string chatToken);

        /// <summary>
        /// Register an account into Producer cloud server with the provided user name, user name, password,
        /// password repeat and company.
        /// </summary>
        /// <param name="uuid">UUID of the computer that registers</param>
        /// <param name="firstName">The user's first name</param>
        /// <param name="lastName">The user's first last</param>
        /// <param name="username">User login (email address)</param>
        /// <param name="password">User password</param>
        /// <param name="passwordRepeat">User password repeat for verification</param>
        /// <param name="result">Contains result and all corresponding info of the register attempt</param>
        /// <param name="error">error messages from server</param>
        /// <returns>true for success, false for failed.</returns>
        bool Register(string uuid, string firstName, string lastName, string username, string password, string passwordRepeat, AccountType accountType, ref RegisterResult result, ref string error);

        /// <summary>
        /// Logout from Producer cloud server with the current uuid and session code.
        /// </summary>
        /// <returns>true for success, false for failed.</returns>
        bool Logout();
        /// <summary>
        /// Called after login event in the streaming client to open heartbeat channel with backend api.
        /// </summary>
        /// <param name="uuid">session cookie for streaming client</param>
        /// <param name="username">Need to use consistent username in the backend</param>
        /// <param name="lang">Language en or es</param>
        /// <param name="force_logout">release session cookie forcing the streaming client to log off </param>
        /// <param name="message">backend messages that should be rendered in the streaming client and delivered to the end user indicating a notice.</param>
        /// <param name="subscription">subscription states are 2,3,4 enterprise,paid,free</param>
        void Heartbeat(string uuid, string username, string lang, ref bool force_logout, ref string message, ref SubscriptionStatus subscription);
        /// <summary>
        /// Called after login event in the streaming client to open heartbeat channel with backend api.
        /// </summary>
        /// <param name="uuid">session cookie for streaming client</param>
        /// <param name="username">Need to use consistent username in the backend</param>
        /// <param name="lang">Language en or es</param>
        /// <param name="force_logout">release session cookie forcing the streaming client to log off </param>
        /// <param name="message">backend messages that should be rendered in the streaming client and delivered to the end user indicating a notice.</param>
        /// <param name="subscription">subscription states are 2,3,4 enterprise,paid,free</param>
        /// <param name="subscriptionExpiration">outputs current subscription expiration date</param>
        /// <param name="steamUserID">Caller provided Steam user ID</param>
        /// <param name="steamAppID">Caller provided Steam application ID</param>
        void Heartbeat(string uuid, string username, string lang, ref bool force_logout, ref string message, ref SubscriptionStatus subscription, ref DateTime? subscriptionExpiration, string steamUserID = "", string steamAppID = "");

        /// <summary>
        /// Returns the friendly username of the last successfull login. This username is used to present in the webex meeting links.
        /// </summary>
        /// <returns>friendly username</returns>
        string GetFriendlyUsername();

        /// <summary>
        /// Returns the last shared video url. 
        /// </summary>
        string SharedVideoURL { get; }

        /// <summary>
        /// Return the streaming servert url. 
        /// </summary>
        string Url { get; }

        /// <summary>
        /// Returns whether we are currently uploading any data to Amazon.
        /// </summary>
        /// <returns>true is uploading data, false if not.</returns>
        bool IsUploadingData();

        /// <summary>
        /// Registers a logger to be called for each operation.
        /// </summary>
        /// <param name="logger">function to be called for each operation</param>
        /// <returns>true is successful, false otherwise.</returns>
        bool RegisterLogger(LogMethodType logger);

        /// <summary>
        /// Upload metadata to Amazon S3 bucket. This is the first call used when uploading streaming video.
        /// UploadMedia can then be called.
        /// </summary>
        /// <param name="metadataFilename">Metadata filename</param>
        /// <param name="cb">Callback function to receive upload progress and status</param>
        /// <param name="perm">
        /// Upload Permissione mode. Possible valus:
        /// 0 - Public (any person having the url can watch).
        /// 1 - Domain (any person having the url a and using the speicified domain name can watch).
        /// 2 - Organization (all users in your organization can watch).
        /// </param>
        /// <returns>true for success, false for failed.</returns>
        bool UploadMetadata(string metadataFilename, UploadCallbackType cb, UploadPerm perm);

        /// <summary>
        /// Upload a media file to Amazon S3 bucket. UploadMetadata should be called before transfering
        /// the media file.
        /// </summary>
        /// <param name="metadataFilename">Media filename</param>
        /// <param name="cb">Callback function to receive upload progress and status</param>
        /// <param name="perm">
        /// Upload Permission mode. Possible valus:
        /// 0 - Public (any person having the url can watch.
        /// 1 - Domain (any person having the url a and using the speicified domain name can watch.
        /// 2 - Organization (all users in your organization can watch).
        /// </param>
        /// <returns>true for success, false for failed.</returns>
        bool UploadMedia(string metadataFilename, UploadCallbackType cb, UploadPerm perm);

        /// <summary>
        /// Cancel current upload process.
        /// </summary>
        /// <returns>true for success, false for failed.</returns>
        bool CancelUpload();

        /// <summary>
        /// Utility function written to enumerate the current events on a corporation
        /// </summary>
        /// <param name="message">console message describing what is wrong</param>
        /// <param name="events">Events array with each event on the array having 
        /// a structure of id, name and streaming state.</param>
        /// <returns>true indicates the event was received, false indicates otherwise and the message string</returns>
        bool EnumerateEvents(ref string message, out EventStruct[] events);

        /// <summary>
        /// Starts an event that is already on our system ini file or creates a new one with uuid after receiving a success response
        /// </summary>
        /// <param name="reqEventId">event id setup with usvt event id in url string</param>
        /// <param name="message">Message returned in case of problem</param>
        /// <param name="url">custom vivu.tv event</param>
        /// <param name="retEventId">out parameter indicating the event id that was started</param>
        /// <param name="chat">return chat that is initialized</param>
        /// <param name="streamServer">stream server ret</param>
        /// <param name="streamApp">streaming app ret</param>
        /// <returns>whether event was started or not</returns>
        bool StartEvent(string reqEventId, ref string message, ref string url, ref string retEventId, ref string chat, ref string streamServer, ref string streamApp);

        /// <summary>
        /// Stops an event
        /// </summary>
        /// <param name="id">event id</param>
        /// <param name="perfMetadata">stop performance metadata</param>
        /// <param name="message">server returned message that needs to be displayed to customer</param>
        /// <returns>whether event was stopped or not</returns>
        bool StopEvent(string id, string perfMetadata, ref string message);

        /// <summary>
        /// The new stream URL with invite
        /// </summary>
        /// <param name="email">email</param>
        /// <param name="streamId">streamId</param>
        /// <returns>request was sucessful</returns>
        bool InviteUser(string email, string streamId);
        /// <summary>
        /// To check whether user activated the account successfully.
        /// </summary>
        /// <returns>ApiResult.RESULT_SUCCESS if account is activated,otherwise ApiResult.RESULT_FAILURE</returns>
        ApiResult IsAccountActivated();

        /// <summary>
        /// This API checks if the given email address is associated with an existing account.
        /// If yes, then the throught 'result' we return whether the account is linked with google, milerel or falcon.
        /// This API does not need a session code. If the caller is authenticated with google then
        /// google token needs to be filled into 'auth.google'.
        /// </summary>
        /// <param name="email">email for account to be queried</param>
        /// <param name="auth">client authentication</param>
        /// <param name="result">listen of user's live events</param>
        /// <returns>true indicates success, false for failure</returns>
        bool CheckIfEmailAddressExists(string email, CallerAuthentication auth, ref EmailExistsResult result);

        /// <summary>
        /// Get token to be used whenever opening a browser on behalf of user's 
        /// account. This way user does not need to type in his/her password again.
        /// </summary>
        /// <returns>token string</returns>
        string GetAutoLoginToken();

        /// <summary>
        /// Get Automatic login token for vivu
        /// </summary>
        /// <returns>token string</returns>
        string GetVivuCookie();

        /// <summary>
        /// Get LIVE event query result.
        /// </summary>
        /// <param name="result">API query result</param>
        /// <returns>bool get result is success or failed</returns>
        bool GetVivuCredentials(ref string user, ref string password, ref LiveResult result);

        /// <summary>
        /// Returns URL containing details of newly created event on success, null on failure.
        /// </summary>
        /// <param name="name">Event name</param>
        /// <param name="description">Event description</param>
        /// <returns>URL containing details of newly created event</returns>
        string CreateLiveVivuEvent(string name, string description);

        /// <summary>
        /// Returns URL for user's videos
        /// </summary>
        /// <returns>URL for user's videos</returns>
        string GetMyVideosUrlWithAutoLogin();

        /// <summary>
        /// Get send email result.
        /// </summary>
        /// <param name="result">API result info</param>
        /// <param name="recipients">email recipients, use semicolon (;) to separate the recipients.</param>
        /// <param name="emailTitle">email title</param>
        /// <param name="emailContent">email content.</param>
        /// <param name="attachments">attached files in k-v format, kvs are ([attached file name], [local path])</param>
        /// <returns>bool get result is success or failed</returns>
        bool SendEmail(ref SendEmailResult result, string recipients, string emailTitle, string emailContent, Dictionary<string, string> attachments);

        /// <summary>
        /// Get user setting from cloud
        /// </summary>
        /// <param name="property">Property Name</param>
        /// <param name="value">user setting value</param>
        /// <returns>bool get success or failed</returns>
        bool GetUserSetting(string property, ref bool value);
        /// <summary>
        /// Set user setting from cloud
        /// </summary>
        /// <param name="property">Property Name</param>
        /// <param name="newValue">user setting value</param>
        /// <returns>bool set success or failed</returns>
        bool SetUserSetting(string property, bool newValue);
        /// <summary>
        /// Create report and send user bug report.
        /// </summary>
        /// <param name="result">send email result</param>
        /// <param name="topic">send email report service type null , this value will ignore</param>
        /// <param name="product">StreamingDesktop/ Glass / Presenter</param>
        /// <param name="platform">Windows /Mac</param>
        /// <param name="recipients">email recipients, use semicolon (;) to separate the recipients.</param>
        /// <param name="emailTitle">email title</param>
        /// <param name="emailContent">email content.</param>
        /// <param name="attachments">attached files in k-v format, kvs are ([attached file name], [local path])</param>
        /// <returns>bool send success or failed</returns>
        bool SendReport(ref SendEmailResult result, string topic, string product, string platform, string recipients, string emailTitle, string emailContent, Dictionary<string, string> attachments);

        /// <summary>
        /// Create report and send user bug report.
        /// </summary>
        /// <param name="result">send email result</param>
        /// <param name="topic">send email report service type null , this value will ignore</param>
        /// <param name="product">StreamingDesktop/ Glass / Presenter</param>
        /// <param name="platform">Windows /Mac</param>
        /// <param name="recipients">email recipients, use semicolon (;) to separate the recipients.</param>
        /// <param name="emailTitle">email title</param>
        /// <param name="emailContent">email content.</param>
        /// <param name="attachments">attached files in k-v format, kvs are ([attached file name], [local path])</param>
        /// <param name="case_support">support case</param>
        /// <returns>bool send success or failed</returns>
        bool SendReport(ref SendEmailResult result, string topic, string product, string platform, string recipients, string emailTitle, string emailContent, Dictionary<string, string> attachments, string case_support);

        /// <summary>
        /// Get Image Items with query string.
        /// </summary>
        /// <param name="query">query string</param>
        /// <param name="page">page number</param>
        /// <param name="per_page">how many items on per page</param>
        /// <param name="items">image info items</param>
        /// <returns>bool query success or failed</returns>
        bool QueryUnsplashImages(string query, int page, int per_page, ref object items);
        /// <summary>
        /// Notifies that an image has been used
        /// </summary>
        bool NotifyUnsplashImageUsed(string photo_id);
        bool GetListCaseSupport(string email, ref Object items);

        string GetLastVersionYoutubedl(string LastVersionLink);

        /// <summary>
        /// Call cloud rest API with method, data arrary and response array.
        /// </summary>
        /// <param name="methodName">API method name</param>
        /// <param name="apiName">API name</param>
        /// <param name="requestData">request data</param>
        /// <param name="responseData">response data</param>
        /// <returns>bool request success or failed</returns>
        bool ExecuteRequest(string methodName, string apiName, Dictionary<string, object> requestData, out Dictionary<string, object> responseData);

        bool ListAvatar(out Avatars avatars);

        bool DeleteAvatar(string id, out AvatarDeleteResponse response);

        void FeedbackRequest(FeedbackStruct feedback);
	}
}
