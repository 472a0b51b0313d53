namespace HomeCareLibrary.Core
{
    // An app user with the sponsor data the app shows, as sp_App_Reopen returns them.
    public class User
    {
        /// <summary>
        /// Each value is stored as given, null included. The setters are private, so a User never
        /// changes after construction.
        /// </summary>
        public User(int userId, string userName, string password, string promoCode, string welcomeImage, string welcomeImageChangeTime,
                    string iNameLine, string iCompanyName, string iEmailAddress, string iPhoneNumber, string iTagLine, string iLogoPic,
                    string iWebSite, string sponChangeTime, string appLogin, string dbStatus, string status)
        {
            UserId = userId;
            UserName = userName;
            Password = password;
            PromoCode = promoCode;
            WelcomeImage = welcomeImage;
            WelcomeImageChangeTime = welcomeImageChangeTime;
            INameLine = iNameLine;
            ICompanyName = iCompanyName;
            IEmailAddress = iEmailAddress;
            IPhoneNumber = iPhoneNumber;
            ITagLine = iTagLine;
            ILogoPic = iLogoPic;
            IWebSite = iWebSite;
            SponChangeTime = sponChangeTime;
            // The reopen tests read "success" or "fail" here, and "current" in DbStatus.
            AppLogin = appLogin;
            DbStatus = dbStatus;
            Status = status;
        }

        /// <summary>
        /// These property names are the JSON keys of the slash-form getApp_Reopen answer (UserId,
        /// AppLogin, DbStatus, ICompanyName). Renaming one changes what clients and tests read.
        /// </summary>
        public int UserId { get; private set; }
        public string UserName { get; private set; }
        /// <summary>
        /// The reopen tests expect this to come back null, so no password reaches the client.
        /// </summary>
        public string Password { get; private set; }
        public string PromoCode { get; private set; }
        public string WelcomeImage { get; private set; }
        public string WelcomeImageChangeTime { get; private set; }
        public string INameLine { get; private set; }
        public string ICompanyName { get; private set; }
        public string IEmailAddress { get; private set; }
        public string IPhoneNumber { get; private set; }
        public string ITagLine { get; private set; }
        public string ILogoPic { get; private set; }
        public string IWebSite { get; private set; }
        public string SponChangeTime { get; private set; }
        public string AppLogin { get; private set; }
        public string DbStatus { get; private set; }
        public string Status { get; private set; }
    }
}
