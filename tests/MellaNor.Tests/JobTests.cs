using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Mail;
using System.ServiceModel;
using Xunit;
using static MellaNor.Tests.ServiceFixture;

namespace MellaNor.Tests
{
    /// <summary>One test a job, through the running service; both forms where a job has two.</summary>
    [Collection("service")]
    public class JobTests
    {
        /// <summary>
        /// Shared slash body of the ideas, tips and routine-task jobs. Featurestring holds the
        /// home's codes AC and POOL for the exclusion rules. The service log writes
        /// TurnOffsString=(null) as "no".
        /// </summary>
        public const string Advice = "DwellingInfo=1/Featurestring='AC','POOL'/GoalString=g/TurnOffsString=(null)/StartMonth=1/StartYear=2026/RequestedMonth=2/RequestedYear=2026";
        private const string HomeRequest = "{\"UserId\":7,\"HomeNumber\":2}";
        private readonly ServiceFixture service;

        public JobTests(ServiceFixture service)
        {
            this.service = service;
            // xUnit builds a new instance for each test, so every test starts from empty tables.
            Db.Clear();
        }

        [Fact]
        public void Start_ServesAtTheBaseAddressOfItsAppConfig()
        {
            Assert.Equal(ConfigurationManager.AppSettings["baseAddress"], service.BaseAddress);
        }

        [Fact]
        public void FeaturesOfAHome()
        {
            Db.AddHome(7, 2);
            var data = Data(service.Post("getApp_PES_GetFeaturesByUserIdHomeNumber", HomeRequest, JsonType));
            // Keys carry a row number. For these per-home answers the first row's keys end in 2,
            // e.g. featurestring2 and dwelling_type2.
            Assert.Equal("AC,POOL", data["featurestring2"]);
            Assert.Equal("Flat", data["dwelling_type2"]);
        }

        [Fact]
        public void Feedback()
        {
            // Feedback answers {"Result":"success"} and stores the raw body text as sent.
            Assert.Equal("success", Json(service.Post("getFeedBack", "Great tips"))["Result"]);
            Assert.Equal("Great tips", Db.Run("SELECT feedback_text FROM feedback"));
        }

        [Fact]
        public void Ideas()
        {
            Db.AddIdea("I1", "");
            Db.AddIdea("I2", "");
            var answer = Json(service.Post("getIdeas", Advice));
            // "yes" with two matching ideas. RuleTests shows "no" when eight rows are present.
            Assert.Equal("yes", answer["EndOfResults"]);
            Assert.Equal(new[] { "Idea I1", "Idea I2" }, Codes(answer, "idea_title"));
        }

        [Fact]
        public void Tips()
        {
            Db.AddTip("T1", "");
            Db.AddTip("T2", "");
            var answer = Json(service.Post("getTips", Advice));
            Assert.Equal("yes", answer["EndOfResults"]);
            Assert.Equal(new[] { "Tip T1", "Tip T2" }, Codes(answer, "tip_title"));
        }

        [Fact]
        public void RoutineTasks()
        {
            Db.AddRoutineTask("R1", "");
            Db.AddRoutineTask("R2", "");
            // Routine tasks also need user_id and home_number appended to the advice body.
            var answer = Json(service.Post("getRoutineTask", Advice + "/user_id=7/home_number=2"));
            Assert.Equal(new[] { "Task R1", "Task R2" }, Codes(answer, "rc_task_title"));
        }

        [Fact]
        public void InitialLogin_BothForms()
        {
            Db.AddSponsor("ACME");
            Db.AddUser("ann", "pw", "ACME");
            // The empty PromoCode is left blank on purpose. Login then takes the sponsor from the
            // stored user, and Hour=9 must land in app_mo_alert_hour.
            var stream = Data(service.Post("getApp_Initial_Login", "UserName=ann/Password=pw/PromoCode=/Week=2/Day=3/Hour=9/Badge=1/Popup=0/KLName=x"));
            Assert.Equal("success", stream["initiallogin"]);
            Assert.Equal("ACME Inc", stream["icompany_name"]);
            Assert.Equal(9, Convert.ToInt32(Db.Run("SELECT app_mo_alert_hour FROM users WHERE user_name = @p0", "ann")));

            // Only three keys are sent. The answer still carries promoCode "ACME" from the user's
            // record, and the stored hour changes from 9 to 20.
            var json = Json(service.Post("getApp_Initial_Login/json", "{\"userName\":\"ann\",\"password\":\"pw\",\"appMoAlertHour\":20}", JsonType));
            Assert.Equal("success", json["initialLogin"]);
            Assert.Equal("ACME", json["promoCode"]);
            Assert.Null(json["password"]);
            Assert.Equal("active", json["sponsorStatus"]);
            Assert.Equal(20, Convert.ToInt32(Db.Run("SELECT app_mo_alert_hour FROM users WHERE user_name = @p0", "ann")));
        }

        [Fact]
        public void ForgotPassword_BothForms()
        {
            Db.AddUser("ann", "pw", null);
            // The PromoCode value matters: RuleTests shows that another value answers only "No
            // Information".
            var stream = Data(service.Post("getApp_Forgot_Password", "UserName=ann/Mode=email/PromoCode=iPhoneApp"));
            Assert.Equal("ann", stream["user_name"]);
            Assert.Equal("success", stream["forgotPassword"]);
            Assert.Equal("success", Json(service.Post("getApp_Forgot_Password/json", "{\"UserName\":\"ann\",\"Mode\":\"email\"}", JsonType))["forgotPassword"]);
        }

        [Fact]
        public void InitialSetup_BothForms()
        {
            Db.AddSponsor("ACME");
            var stream = Data(service.Post("getApp_Initial_Setup", "UserName=bob/Password=pw/PromoCode=ACME/Week=2/Day=3/Hour=9/Badge=1/Popup=0/KLName=x"));
            Assert.Equal("success", stream["initialsetup"]);
            Assert.Equal("ACME.png", stream["welcome_image"]);
            // user_id comes back as text, so the database value is cast to CHAR before comparing.
            Assert.Equal(stream["user_id"], Db.Run("SELECT CAST(user_id AS CHAR) FROM users WHERE user_name = @p0 AND sponsor = @p1", "bob", "ACME"));

            var json = Json(service.Post("getApp_Initial_Setup/json", "{\"userName\":\"cat\",\"password\":\"pw\",\"promoCode\":\"ACME\",\"appMoAlertWeek\":1}", JsonType));
            Assert.Equal("success", json["initialSetup"]);
            Assert.Equal("cat", json["userName"]);
            Assert.Equal("ACME Inc", json["iCompanyName"]);
            Assert.Null(json["password"]);
        }

        [Fact]
        public void Reopen_BothForms()
        {
            Db.AddSponsor("ACME");
            int id = Db.AddUser("ann", "pw", "ACME");
            // Welcome=w1 and Sponsor=s1 are the change times the app last saw.
            var user = Json(service.Post("getApp_Reopen", "UserId=" + id + "/UserName=ann/Password=pw/PromoCode=ACME/Welcome=w1/Sponsor=s1/Logo=l1"));
            Assert.Equal(id, user["UserId"]);
            Assert.Equal("success", user["AppLogin"]);
            Assert.Equal("current", user["DbStatus"]);
            Assert.Equal("ACME Inc", user["ICompanyName"]);
            Assert.Null(user["Password"]);

            // The welcome time w1 matches, giving welcomeImage "none". The sponsor time s0 differs
            // from s1, giving sponsorDataAction "update".
            var json = Json(service.Post("getApp_Reopen/json", "{\"UserId\":" + id + ",\"UserName\":\"ann\",\"Password\":\"pw\",\"promoCode\":\"ACME\",\"WelcomeImageChangeTime\":\"w1\",\"SponChangeTime\":\"s0\",\"ILogoPicChangeTime\":\"l1\"}", JsonType));
            Assert.Equal("success", json["appLogin"]);
            Assert.Equal("update", json["sponsorDataAction"]);
            Assert.Equal("none", json["welcomeImage"]);
            Assert.Equal("ACME.png", json["welcomeImageUrl"]);
            Assert.Null(json["password"]);
        }

        [Fact]
        public void CheckPromocode_BothForms()
        {
            Db.AddSponsor("ACME");
            // The body is the code alone, and the answer echoes it under "promocode".
            var stream = Data(service.Post("getApp_Check_Promocode", "ACME"));
            Assert.Equal("ACME", stream["promocode"]);
            Assert.Equal("valid", stream["PromocodeCheck"]);
            Assert.Equal("invalid", Data(service.Post("getApp_Check_Promocode/json", "{\"PromoCode\":\"NOPE\"}", JsonType))["PromocodeCheck"]);
        }

        [Fact]
        public void CountriesAndStates()
        {
            // Two rows with empty state fields check that blank values do not overwrite each
            // other.
            Db.Run("INSERT INTO countries_states VALUES (@p0, 'US', 'United States', 'CA', 'California'), (@p1, 'US', 'United States', 'OR', 'Oregon')," +
                   "('ZZ-1', 'ZZ', 'Elsewhere', '', ''), ('ZZ-2', 'ZZ', 'Elsewhere', '', '')", "US-CA", "US-OR");
            var data = Data(service.Get("getApp_PES_GetCountryStates"));
            Assert.Equal("California", data["stateOrProvinceName1"]);
            Assert.Equal("US-OR", data["countryStateCode2"]);
            Assert.Equal("United States", data["countryName2"]);
            // Empty fields keep their row's number, so two rows of them do not clash.
            Assert.Null(data["stateOrProvinceName3"]);
            Assert.Null(data["stateOrProvinceName4"]);
        }

        [Fact]
        public void DwellingTypes()
        {
            Db.Run("INSERT INTO dwelling_types VALUES (@p0, 'House'), (@p1, 'Flat')", 1, 2);
            var data = Data(service.Get("getApp_PES_GetDwellingTypes"));
            Assert.Equal("House", data["dwelling_type1"]);
            // Codes come back as strings, e.g. "2", not numbers.
            Assert.Equal("2", data["dwelling_code2"]);
        }

        [Fact]
        public void FeaturesOfADwellingType_BothForms()
        {
            Db.Run("INSERT INTO dwelling_types VALUES (2, 'Flat'), (3, 'House');" +
                   "INSERT INTO features VALUES (2, @p0, 5, 'Cooling', 'Air conditioning', 'ac.html', 'Cools'), (3, @p1, 6, 'Outdoor', 'Garden', 'g.html', 'Grows')", "AC", "GARDEN");
            foreach (var data in new[] { Data(service.Post("getApp_PES_GetFeaturesByDwellingCode", "DwellingCode=2")),
                                         Data(service.Post("getApp_PES_GetFeaturesByDwellingCode/json", "{\"DwellingCode\":2}", JsonType)) })
            {
                Assert.Equal("Air conditioning", data["feature_name2"]);
                Assert.Equal("Cooling", data["HomeCareLibrary_Category2"]);
                // Eight keys for the one matching feature: the GARDEN row of dwelling 3 must add
                // none.
                Assert.Equal(8, data.Count);
            }
        }

        [Fact]
        public void KnowledgeLevel_BothForms()
        {
            Db.AddHome(7, 2);
            // Both forms answer the same key and value.
            Assert.Equal("expert", Data(service.Post("getApp_PES_GetKnowledgeLevelByUserIdHomeNumber", "UserId=7/HomeNumber=2"))["ps_knowledge_level2"]);
            Assert.Equal("expert", Data(service.Post("getApp_PES_GetKnowledgeLevelByUserIdHomeNumber/json", HomeRequest, JsonType))["ps_knowledge_level2"]);
        }

        [Fact]
        public void Location()
        {
            Db.AddHome(7, 2);
            Db.Run("INSERT INTO countries_states VALUES (@p0, 'US', 'United States', 'CA', 'California')", "US-CA");
            var data = Data(service.Post("getApp_PES_GetLocationByUserIdHomeNumber", HomeRequest, JsonType));
            Assert.Equal("California", data["state_or_province_name2"]);
            Assert.Equal("US-CA", data["country_state_code2"]);
        }

        [Fact]
        public void PriorityLevel()
        {
            Db.AddHome(7, 2);
            Assert.Equal("high", Data(service.Post("getApp_PES_GetPriorityLevelByUserIdHomeNumber", HomeRequest, JsonType))["ps_priority2"]);
        }

        [Fact]
        public void MonthlyAlertSettings()
        {
            int id = Db.AddUser("ann", "pw", null);
            // No WHERE clause is needed: after Db.Clear, ann is the only user.
            Db.Run("UPDATE users SET app_mo_alert_day = @p0", 4);
            Db.AddHome(id, 2);
            var data = Data(service.Post("getApp_PES_GetMonthlyAlertSettingsByUserIdHomeNumber", "{\"UserId\":" + id + ",\"HomeNumber\":2}", JsonType));
            Assert.Equal("me@home.example", data["web_mo_alert_email2"]);
            Assert.Equal("4", data["app_mo_alert_day2"]);
        }

        [Fact]
        public void Goals()
        {
            Db.AddHome(7, 2);
            Assert.Equal("save-energy", Data(service.Post("getApp_PES_GetGoalsByUserIdHomeNumber", HomeRequest, JsonType))["ps_goal_string2"]);
        }

        [Fact]
        public void UserHomes()
        {
            Db.AddHome(7, 1);
            Db.AddHome(7, 2);
            Db.AddHome(8, 1);
            var data = Data(service.Post("getApp_PES_GetUserHomes", "{\"UserId\":7}", JsonType));
            Assert.Equal("Home 1", data["home_name2"]);
            Assert.Equal("Home 2", data["home_name3"]);
            Assert.Equal("Flat", data["dwelling_type3"]);
            // Ten keys in all for user 7's two homes. The home of user 8 must not appear.
            Assert.Equal(10, data.Count);
        }
    }

    /// <summary>The public jobs that nothing in the service calls.</summary>
    public class ConnectionAndEmailTests
    {
        [Fact]
        public void GetConnection_AnswersAnOpenConnection()
        {
            // SqlClient's pool answers a failed open's fault again for a while, and hands out connections it keeps:
            // cleared before and after, the failure test's run leaves this one unaffected and the other way round.
            SqlConnection.ClearAllPools();
            string line;
            // The server runs only for this test, so the no-server test that follows sees nothing
            // listening.
            Process sqlServer = StartProgram("SqlServer.exe", out line);
            try
            {
                using (SqlConnection connection = ConnectionManager.GetConnection())
                    Assert.Equal(ConnectionState.Open, connection.State);
            }
            finally
            {
                SqlConnection.ClearAllPools();
                // WaitForExit ensures the server is gone before another test can run.
                sqlServer.Kill();
                sqlServer.WaitForExit();
            }
        }

        [Fact]
        public void GetConnection_ThrowsTheGenericFaultWhenNoServerAnswers()
        {
            // The underlying SqlException does not reach the caller, only this fixed message.
            var fault = Assert.Throws<FaultException>(() => ConnectionManager.GetConnection());
            Assert.Equal("Unable to connect to the database.", fault.Message);
        }

        [Fact]
        public void SendEmail_DeliversOneMessageToTheThreeRecipients()
        {
            // mail.mailhost.example points at this machine through /etc/hosts (.ci/run, README).
            using (TlsSmtpReceiver smtp = new TlsSmtpReceiver())
            {
                JalteNoEmail.SendEmail("Weekly report", "All homes checked.");
                smtp.WaitForQuit();
                // The SMTP login must use the password from the app config.
                Assert.Equal(ConfigurationManager.AppSettings["smtpPassword"], smtp.Password);
                Assert.Contains("Subject: Weekly report", smtp.Data);
                Assert.Contains("From: sender@mailhost.example", smtp.Data);
                // The last DATA line is the message body.
                Assert.Equal("All homes checked.", smtp.Data[smtp.Data.Count - 1]);
                Assert.Equal(new[] { "recipient1@mailhost.example", "recipient2@mailhost.example", "recipient3@mailhost.example" }, smtp.Recipients);
            }
            // With no mail host listening, the caller learns that nothing went out.
            Assert.Throws<SmtpException>(() => JalteNoEmail.SendEmail("Weekly report", "All homes checked."));
        }
    }
}
