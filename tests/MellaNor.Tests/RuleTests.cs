/*
 * Exercises the running service over HTTP against a database emptied before each test: advice
 * lists filtered by excluded features, call logging, empty promo codes, and the answers procedures
 * give when nothing matches. Each test seeds rows through Db, posts operations through the shared
 * ServiceFixture, then checks the decoded JSON or reads tables back with Db.Run. Membership of the
 * "service" collection gives all these tests one running program.
 */
using System;
using System.Collections.Generic;
using Xunit;
using static MellaNor.Tests.ServiceFixture;

namespace MellaNor.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    [Collection("service")]
    public class RuleTests
    {
        private readonly ServiceFixture service;

        public RuleTests(ServiceFixture service)
        {
            this.service = service;
            // xunit builds a new instance for every test, so clearing here makes each test start
            // from empty tables.
            Db.Clear();
        }

        [Fact]
        public void LoggedJobs_LeaveTheirCallsInTheServiceLog()
        {
            service.Post("getFeedBack", "Thanks");
            service.Post("getIdeas", JobTests.Advice);
            // getTips is logged under the name monthlytips, as the expected list below shows.
            service.Post("getTips", JobTests.Advice);
            service.Post("getRoutineTask", JobTests.Advice + "/user_id=7/home_number=2");
            // Ordering GROUP_CONCAT by call_id checks that each of the four posts was logged once,
            // in the order posted.
            Assert.Equal("getFeedBack,getIdeas,monthlytips,getRoutineTask", Db.Run("SELECT GROUP_CONCAT(webservice_name ORDER BY call_id) FROM webservice_list"));
            // The logged request is the base address, the operation and the posted slash-separated
            // body joined as one URL.
            Assert.Equal(service.BaseAddress + "getIdeas/DwellingInfo=1/Featurestring='AC','POOL'/GoalString=g/TurnOffsString=no/StartMonth=1/StartYear=2026/RequestedMonth=2/RequestedYear=2026",
                         Db.Run("SELECT data_requested FROM webservice_list WHERE webservice_name = 'getIdeas'"));
            Assert.Equal("{\"Result\":\"success\"}", Db.Run("SELECT data_received FROM webservice_list WHERE webservice_name = 'getFeedBack'"));
        }

        [Fact]
        public void Exclusion_LeavesOutWhatTheHomesFeaturesExclude()
        {
            // The space after the comma in "GARDEN, POOL" must not stop POOL from matching the
            // home's features.
            Db.AddIdea("I1", "GARDEN, POOL");
            // An empty exclusion list excludes nothing, and SPA is not among the posted features
            // AC and POOL.
            Db.AddIdea("I2", "");
            Db.AddIdea("I3", "SPA");
            Db.AddTip("T1", "POOL");
            Db.AddTip("T2", "SPA");
            Db.AddRoutineTask("R1", "GARDEN,POOL");
            Db.AddRoutineTask("R2", "SPA");
            // I1 is dropped because POOL is among the posted features.
            Assert.Equal(new[] { "I2", "I3" }, Codes(Json(service.Post("getIdeas", JobTests.Advice)), "idea_code"));
            Assert.Equal(new[] { "T2" }, Codes(Json(service.Post("getTips", JobTests.Advice)), "tip_code"));
            Assert.Equal(new[] { "R2" }, Codes(Json(service.Post("getRoutineTask", JobTests.Advice + "/user_id=7/home_number=2")), "task_code"));
            // An excluded feature at the very start of the feature string.
            string poolFirst = JobTests.Advice.Replace("'AC','POOL'", "POOL,AC");
            // Unquoted, first-placed POOL still drops I1, so matching must not depend on quotes or
            // position.
            Assert.Equal(new[] { "I2", "I3" }, Codes(Json(service.Post("getIdeas", poolFirst)), "idea_code"));
            Assert.Equal(new[] { "R2" }, Codes(Json(service.Post("getRoutineTask", poolFirst + "/user_id=7/home_number=2")), "task_code"));
        }

        [Fact]
        public void ThreeRows_EachComeOnceInOrder()
        {
            // Three unexcluded rows of each kind should come back once each, in insertion order.
            foreach (string code in new[] { "1", "2", "3" })
            {
                Db.AddIdea("I" + code, "");
                Db.AddTip("T" + code, "");
            }
            Assert.Equal(new[] { "I1", "I2", "I3" }, Codes(Json(service.Post("getIdeas", JobTests.Advice)), "idea_code"));
            Assert.Equal(new[] { "T1", "T2", "T3" }, Codes(Json(service.Post("getTips", JobTests.Advice)), "tip_code"));
        }

        [Fact]
        public void EightRows_GiveTheFirstSevenNotExcluded()
        {
            for (int i = 1; i <= 8; i++)
            {
                // Only row 2 is excluded, leaving seven rows of each kind.
                Db.AddIdea("I" + i, i == 2 ? "POOL" : "");
                Db.AddTip("T" + i, i == 2 ? "POOL" : "");
            }
            var ideas = Json(service.Post("getIdeas", JobTests.Advice));
            // Seven rows are returned here and the answer still says "no".
            Assert.Equal("no", ideas["EndOfResults"]);
            Assert.Equal(new[] { "I1", "I3", "I4", "I5", "I6", "I7", "I8" }, Codes(ideas, "idea_code"));
            Assert.Equal(new[] { "T1", "T3", "T4", "T5", "T6", "T7", "T8" }, Codes(Json(service.Post("getTips", JobTests.Advice)), "tip_code"));
        }

        [Fact]
        public void NoIdeas_AnswerTheNoInformationEntry()
        {
            // With no idea rows the list holds a single "No Information" entry and EndOfResults is
            // "yes".
            var ideas = Json(service.Post("getIdeas", JobTests.Advice));
            Assert.Equal("yes", ideas["EndOfResults"]);
            Assert.Equal(new[] { "No Information" }, Codes(ideas, "idea_title"));
        }

        [Fact]
        public void EmptyPromoCode_ReachesTheProcedureAsNull()
        {
            // Both the slash form with "PromoCode=" and the JSON form with an empty promoCode must
            // store a null sponsor.
            service.Post("getApp_Initial_Setup", "UserName=bob/Password=pw/PromoCode=/Week=2/Day=3/Hour=9/Badge=1/Popup=0/KLName=x");
            service.Post("getApp_Initial_Setup/json", "{\"userName\":\"cat\",\"password\":\"pw\",\"promoCode\":\"\"}", JsonType);
            Assert.Equal(2L, Db.Run("SELECT COUNT(*) FROM users WHERE sponsor IS NULL"));
        }

        [Fact]
        public void ForgotPassword_FromAnotherSourceAnswersNoInformation()
        {
            // Ann has no sponsor while the request names ACME, so the answer is "No Information"
            // rather than "fail".
            Db.AddUser("ann", "pw", null);
            var data = Data(service.Post("getApp_Forgot_Password", "UserName=ann/Mode=email/PromoCode=ACME"));
            Assert.Equal(new Dictionary<string, object> { { "forgotPassword", "No Information" } }, data);
        }

        [Fact]
        public void Procedures_SayWhenNothingMatches()
        {
            Db.AddSponsor("ACME");
            int id = Db.AddUser("ann", "pw", "ACME");
            // Setup answers "exists" for a known user name, whatever the password.
            Assert.Equal("exists", Data(service.Post("getApp_Initial_Setup", "UserName=ann/Password=x/PromoCode=/Week=2/Day=3/Hour=9/Badge=1/Popup=0/KLName=x"))["initialsetup"]);
            var login = Data(service.Post("getApp_Initial_Login", "UserName=ann/Password=wrong/PromoCode=/Week=2/Day=3/Hour=9/Badge=1/Popup=0/KLName=x"));
            Assert.Equal("fail", login["initiallogin"]);
            Assert.Equal("No Information", login["user_id"]);
            // The failed login must not store Hour=9; a SQL NULL comes back from ExecuteScalar as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, Db.Run("SELECT app_mo_alert_hour FROM users"));
            // getApp_Reopen puts AppLogin at the top level of its answer, not inside Data.
            Assert.Equal("fail", Json(service.Post("getApp_Reopen", "UserId=" + id + "/UserName=ann/Password=wrong/PromoCode=ACME/Welcome=w1/Sponsor=s1/Logo=l1"))["AppLogin"]);
            // An unknown user answers "fail", unlike the sponsor mismatch that answers "No
            // Information".
            Assert.Equal("fail", Json(service.Post("getApp_Forgot_Password/json", "{\"UserName\":\"bob\",\"Mode\":\"email\"}", JsonType))["forgotPassword"]);
        }
    }
}
