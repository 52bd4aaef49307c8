/*
 * Stands in for the cloud service with canned answers and no network. A login is accepted only for
 * one fixed user name and password, and the resulting logged-in flag gates the upload and cancel
 * calls. A media upload starts a background thread that reports progress through the given
 * callback ten times, one second apart. Many other members return fixed values that report failure
 * or nothing, and the setters ignore their input. Shared state is the login flag, the last upload
 * thread and the static callback slot that thread reads.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RalbeRex
{
    /// <summary>
    /// ThreadProc takes no arguments, so it reads the callback from the static field foo, which
    /// each UploadMedia call overwrites for any loop still running.
    /// </summary>
    public class UploadThreadExample
    {
        // Timed upload progress mock example.
        public static UploadCallbackType foo = null;
        /// <summary>
        /// Sleeps one second per step and calls the callback with success true and progress 10, 20
        /// and so on up to 100; only the tenth call, at 100, carries a non-null message.
        /// </summary>
        public static void ThreadProc()
        {
            for (int i = 1; i <= 10; i++)
            {
                // Make it look intelligible.
                Thread.Sleep(1000);
                // Debug console.
                Console.Write("CloudMock: Upload progress " + (i * 10) + "/100\n");
                if (i == 10)
                {
                    // Send looong message as part of progress message, to verify that the UI callback proxy doesn't break.
                    string bugString = new String((@"http://www.asdf.com/").ToCharArray());
                    foo(true, i * 10, bugString);
                }
                else
                {
                    // Upload happiness.
                    foo(true, i * 10, null);
                }

            }
        }
    }

    /// <summary>
    /// Implements IRalbeRex without a server; each instance keeps its own login flag and its own
    /// last upload thread.
    /// </summary>
    public class CloudMock : IRalbeRex
    {
        /// <summary>
        /// Set only by a matching fixed-credential login and cleared by Logout; UploadMetadata,
        /// UploadMedia and CancelUpload return false while it is false.
        /// </summary>
        private bool m_loggedIn;
        /// <summary>
        /// Null until the first UploadMedia call; nothing sets it back to null, so it keeps the
        /// latest started thread even after that thread ends.
        /// </summary>
        private Thread m_uploadThread;

        // Constructor
        public CloudMock()
        {
            m_loggedIn = false;
            m_uploadThread = null;
        }

        public void SetProductName(string product) { } // Don't care, mock.
        public void SetLanguageName(string language) { } // Don't care, mock.
        public void SetApiPrefix(string prefix) { } // Don't care, mock.
		
		public void SetLoginApiVersion(LoginApiVersion version) {} // Don't care, mock.
        public void FeedbackRequest(FeedbackStruct feedback) { } // Don't care, mock.

        public string IsUpgradeAvailable() { return "Upgrade available <a href=\"http://streamco.example/\">here</a>"; }

        public bool PostEvent(string eventName, string uuid) { return true; }

        public void PostEvent(string EventName, Dictionary<string, string> EventProperties = null) {}

        /// <summary>
        /// The subscription, token and cookie checks never succeed here and leave their ref
        /// arguments untouched.
        /// </summary>
        public bool CheckSubscription(ref CheckSubscriptionResult result) { return false; }

        public bool TokenLogin(string uuid, string token, ref LoginResult result, ref string chatServer, ref string chatToken) { return false; }
        public bool CookieLogin(string uuid, string cookie, ref LoginResult result, ref string chatServer, ref string chatToken) { return false; }

        /// <summary>
        /// Returns true whether or not the credentials match, so callers must read
        /// result.loginStatus for the outcome. Only user name test with password password sets the
        /// logged-in flag and a PRODUCER_PAID subscription; both branches set the same chat server,
        /// and chatToken is never written.
        /// </summary>
        public bool Login(string uuid, string username, string password, ref LoginResult result, ref string chatServer, ref string chatToken, string steamUserID, string steamAppID)
        {
            if (username.Equals("test") && password.Equals("password"))
            {
                m_loggedIn = true;
                result.loginStatus = LoginStatus.LOGIN_SUCCESS;
                result.subscriptionStatus = SubscriptionStatus.PRODUCER_PAID;
                chatServer = "chat-test.streamco.example";
            }
            else
            {
                result.loginStatus = LoginStatus.LOGIN_FAILURE;
                chatServer = "chat-test.streamco.example";
            }
            return true;
        }

        /// <summary>
        /// Same fixed-credential check and outputs as Login; AzureLogin below matches too and
        /// ignores its authToken.
        /// </summary>
        public bool TwitchLogin(string uuid, string username, string password, ref LoginResult result, ref string chatServer, ref string chatToken, string steamUserID, string steamAppID)
        {
            if (username.Equals("test") && password.Equals("password"))
            {
                m_loggedIn = true;
                result.loginStatus = LoginStatus.LOGIN_SUCCESS;
                result.subscriptionStatus = SubscriptionStatus.PRODUCER_PAID;
                chatServer = "chat-test.streamco.example";
            }
            else
            {
                result.loginStatus = LoginStatus.LOGIN_FAILURE;
                chatServer = "chat-test.streamco.example";
            }
            return true;
        }

        public bool AzureLogin(string uuid, string username, string password, string authToken, ref LoginResult result, ref string chatServer, ref string chatToken, string steamUserID, string steamAppID)
        {
            if (username.Equals("test") && password.Equals("password"))
            {
                m_loggedIn = true;
                result.loginStatus = LoginStatus.LOGIN_SUCCESS;
                result.subscriptionStatus = SubscriptionStatus.PRODUCER_PAID;
                chatServer = "chat-test.streamco.example";
            }
            else
            {
                result.loginStatus = LoginStatus.LOGIN_FAILURE;
                chatServer = "chat-test.streamco.example";
            }
            return true;
        }

        public void SetUser(string user) { }

        public bool Register(string uuid, string firstName, string lastName, string username, string password, string passwordRepeat, AccountType accountType, ref RegisterResult result, ref string error)
        {
            return true;
        }

        /// <summary>
        /// Clears the login flag and returns true even when no one was logged in; a running mock
        /// upload thread is left alone.
        /// </summary>
        public bool Logout()
        {
            if (m_loggedIn)
            {
                m_loggedIn = false;
            }
            return true;
        }

        /// <summary>
        /// Leaves every ref argument as the caller passed it, so force_logout and message keep
        /// their incoming values.
        /// </summary>
        public void Heartbeat(string uuid, string username, string lang, ref bool force_logout, ref string message, ref SubscriptionStatus subscription, ref DateTime? subscriptionExpiration, string steamUserID, string steamAppID)
        {
            return;
        }

        /// <summary>
        /// Passes a null expiration and empty extra identifiers to the fuller overload, which does
        /// nothing, so the local expiration is discarded.
        /// </summary>
        public void Heartbeat(string uuid, string username, string lang, ref bool force_logout, ref string message, ref SubscriptionStatus subscription)
        {
            DateTime? tempSubscriptionExpiration;
            tempSubscriptionExpiration = null;
            this.Heartbeat(uuid, username, lang, ref force_logout, ref message, ref subscription, ref tempSubscriptionExpiration, string.Empty, string.Empty);
        }

        public string GetFriendlyUsername()
        {
            if(m_loggedIn)
                return "Test User";
            return null;
        }

        /// <summary>
        /// True once any upload has started, and it stays true after the thread finishes or is
        /// cancelled, because the thread field is not cleared.
        /// </summary>
        public bool IsUploadingData()
        {
            return (m_uploadThread != null);
        }

        public bool RegisterLogger( LogMethodType logger )
        {
            return false;
        }

        /// <summary>
        /// Only checks the login flag; the callback is not called and no thread starts.
        /// </summary>
        public bool UploadMetadata(string metadataFilename, UploadCallbackType cb, UploadPerm perm )
        {
            if ( !m_loggedIn )
                return false;
            return true;
        }

        /// <summary>
        /// The callback is stored before the thread starts because ThreadProc reads the static slot
        /// on its first step, one second later.
        /// </summary>
        public bool UploadMedia(string metadataFilename, UploadCallbackType cb, UploadPerm perm )
        {
            if ( !m_loggedIn )
                return false;

            UploadThreadExample.foo = cb;
            m_uploadThread = new Thread(UploadThreadExample.ThreadProc);
            m_uploadThread.Start();

            return true;
        }

        /// <summary>
        /// Returns false when logged out and true when no upload was ever started; otherwise it
        /// aborts the latest thread, and Join returns only once that thread has stopped.
        /// </summary>
        public bool CancelUpload()
        {
            if ( !m_loggedIn )
                return false;

            if( m_uploadThread == null )
                return true;

            m_uploadThread.Abort();
            m_uploadThread.Join();

            return true;
        }

        /// <summary>
        /// Always succeeds with the same two events, one pending and one in progress.
        /// </summary>
        public bool EnumerateEvents( ref string message, out EventStruct[] events )
        {
            message = "Mock return true";
            events = new EventStruct[2];
            events[0] = new EventStruct{id = "EventId1", name = "Event Name 1", state = "pending"};
            events[1] = new EventStruct{id = "EventId2", name = "Event Name 2", state = "in_progress"};
            return true;
        }

        /// <summary>
        /// Echoes the requested id back as the returned event id and fills the stream outputs with
        /// fixed addresses.
        /// </summary>
        public bool StartEvent(string reqEventId, ref string message, ref string url, ref string retEventId, ref string chat, ref string streamServer, ref string streamApp )
        {
            message = "Mock return true";
            url = "rtmp://192.168.50.134/mock_url";
            retEventId = reqEventId;
            chat = "chat.streamco.example";
            streamServer = "live.streamco.example";
            streamApp = "partyline";
            return true;
        }

        public bool StopEvent(string id, string perfMetadata, ref string message)
        {
            message = "Mock return true";
            return true;

        }

        public string GetVivuCookie()
        {
            return null;
        }

        /// <summary>
        /// Reports success without writing user, password or result, so callers see the values they
        /// passed in.
        /// </summary>
        public bool GetVivuCredentials(ref string user, ref string password, ref LiveResult result)
        {
            return true;
        }

        public string CreateLiveVivuEvent(string name, string description)
        {
            return null;
        }

        public string SharedVideoURL
        {
            get { return string.Empty; }
        }

        public string Url
        {
            get { return string.Empty; }
        }

        public bool InviteUser(string email, string streamId)
        {
            return false;
        }

        public ApiResult IsAccountActivated()
        {
            return ApiResult.RESULT_FAILURE;
        }

        public bool CheckIfEmailAddressExists(string email, CallerAuthentication auth, ref EmailExistsResult result)
        {
            return false;
        }

        public string GetAutoLoginToken()
        {
            return string.Empty;
        }

        public string GetMyVideosUrlWithAutoLogin()
        {
            return string.Empty;
        }

        public bool SendEmail(ref SendEmailResult result, string recipients, string emailTitle, string emailContent, Dictionary<string, string> attachments)
        {
            return false;
        }

        public bool SendReport(ref SendEmailResult result, string topic, string product, string platform, string recipients, string emailTitle, string emailContent, Dictionary<string, string> attachments)
        {
            return false;
        }
		
		public bool SendReport(ref SendEmailResult result, string topic, string product, string platform, string recipients, string emailTitle, string emailContent, Dictionary<string, string> attachments, string case_support)
		{
            return false;
        }

        /// <summary>
        /// Writes false into value before returning false, so callers get a defined value even on
        /// failure.
        /// </summary>
        public bool GetUserSetting(string property, ref bool value)
        {
            value = false;
            return false;
        }

        public bool SetUserSetting(string property, bool newValue) 
        { 
            return false; 
        }

        public bool QueryUnsplashImages(string query, int page, int per_page, ref Object items) 
        {
            return false; 
        }

        public bool NotifyUnsplashImageUsed(string photo_id) 
        {
            return false; 
        }

        public bool GetListCaseSupport(string email, ref Object items)
        {
            return false;
        }

        public string GetLastVersionYoutubedl(string LastVersionLink)
        {
            return string.Empty;
        }

        /// <summary>
        /// C# requires every out parameter to be assigned, so these stubs set null and return false
        /// to mark that no data came back.
        /// </summary>
        public bool ExecuteRequest(string methodName, string apiName, Dictionary<string, object> requestData, out Dictionary<string, object> responseData)
        {
            responseData = null;
            return false;      
        }

        public bool ListAvatar(out Avatars avatars)
        {
            avatars = null;
            return false;      
        }

        public bool DeleteAvatar(string id, out AvatarDeleteResponse response)
        {
            response = null;
            return false;      
        }
    }
}
