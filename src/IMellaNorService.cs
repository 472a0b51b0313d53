using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using HomeCareLibrary.Core.DataContracts;

namespace MellaNor
{
    /// <summary>
    /// The back end's operations over HTTP: one for each public form of each DataAccess job.
    /// Slash bodies ("name=value/name=value") and plain text come as the raw POST body; the
    /// data-contract form of a job that also has a slash-body form is at "{name}/json".
    /// </summary>
    [ServiceContract]
    public interface IMellaNorService
    {
        /// <summary>
        /// JSON-only job: there is no slash-body form, so the data-contract form keeps the plain
        /// name without "/json". The same holds for the Location, PriorityLevel,
        /// MonthlyAlertSettings, Goals and UserHomes routes.
        /// </summary>
        [OperationContract, WebInvoke(UriTemplate = "getApp_PES_GetFeaturesByUserIdHomeNumber", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_PES_GetFeaturesByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request);

        /// <summary>
        /// A Stream parameter makes WCF hand over the raw POST body, e.g. "Great tips", with no
        /// deserialisation. WebInvoke without a Method answers POST.
        /// </summary>
        [OperationContract, WebInvoke(UriTemplate = "getFeedBack")]
        Stream getFeedBack(Stream feedback);

        [OperationContract, WebInvoke(UriTemplate = "getIdeas")]
        Stream getIdeas(Stream stream);

        [OperationContract, WebInvoke(UriTemplate = "getTips")]
        Stream getTips(Stream stream);

        [OperationContract, WebInvoke(UriTemplate = "getRoutineTask")]
        Stream getRoutineTask(Stream stream);

        [OperationContract, WebInvoke(UriTemplate = "getApp_Initial_Login")]
        Stream getApp_Initial_Login(Stream stream);

        /// <summary>
        /// The body must be sent as application/json for WCF to build SponsorData. Keys it lacks
        /// arrive as defaults, not as errors.
        /// </summary>
        [OperationContract, WebInvoke(UriTemplate = "getApp_Initial_Login/json", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_Initial_LoginJson(SponsorData sponsorData);

        /// <summary>
        /// Slash body, e.g. "UserName=ann/Mode=email/PromoCode=iPhoneApp".
        /// </summary>
        [OperationContract, WebInvoke(UriTemplate = "getApp_Forgot_Password")]
        Stream getApp_Forgot_Password(Stream stream);

        [OperationContract, WebInvoke(UriTemplate = "getApp_Forgot_Password/json", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_Forgot_PasswordJson(ForgotPasswordRequest forgotPasswordRequest);

        [OperationContract, WebInvoke(UriTemplate = "getApp_Initial_Setup")]
        Stream getApp_Initial_Setup(Stream stream);

        [OperationContract, WebInvoke(UriTemplate = "getApp_Initial_Setup/json", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_Initial_SetupJson(SponsorData sponsorData);

        /// <summary>
        /// Slash body carries the user and the three change times, e.g.
        /// "UserId=5/UserName=ann/Password=pw/PromoCode=ACME/Welcome=w1/Sponsor=s1/Logo=l1".
        /// </summary>
        [OperationContract, WebInvoke(UriTemplate = "getApp_Reopen")]
        Stream getApp_Reopen(Stream stream);

        [OperationContract, WebInvoke(UriTemplate = "getApp_Reopen/json", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_ReopenJson(AppReopenRequest request);

        /// <summary>
        /// The plain body is the promo code alone, e.g. "ACME", not a name=value pair.
        /// </summary>
        [OperationContract, WebInvoke(UriTemplate = "getApp_Check_Promocode")]
        Stream getApp_Check_Promocode(Stream postdata);

        [OperationContract, WebInvoke(UriTemplate = "getApp_Check_Promocode/json", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_Check_PromocodeJson(CheckPromocodeRequest request);

        /// <summary>
        /// WebGet binds this route to GET with no body, unlike the POST routes around it.
        /// </summary>
        [OperationContract, WebGet(UriTemplate = "getApp_PES_GetCountryStates")]
        Stream getApp_PES_GetCountryStates();

        [OperationContract, WebGet(UriTemplate = "getApp_PES_GetDwellingTypes")]
        Stream getApp_PES_GetDwellingTypes();

        /// <summary>
        /// Slash body "DwellingCode=2". The JSON form takes {"DwellingCode":2}.
        /// </summary>
        [OperationContract, WebInvoke(UriTemplate = "getApp_PES_GetFeaturesByDwellingCode")]
        Stream getApp_PES_GetFeaturesByDwellingCode(Stream stream);

        [OperationContract, WebInvoke(UriTemplate = "getApp_PES_GetFeaturesByDwellingCode/json", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_PES_GetFeaturesByDwellingCodeJson(GetFeaturesByDwellingTypeRequest request);

        /// <summary>
        /// Slash body "UserId=7/HomeNumber=2", with the same names as the JSON form.
        /// </summary>
        [OperationContract, WebInvoke(UriTemplate = "getApp_PES_GetKnowledgeLevelByUserIdHomeNumber")]
        Stream getApp_PES_GetKnowledgeLevelByUserIdHomeNumber(Stream stream);

        [OperationContract, WebInvoke(UriTemplate = "getApp_PES_GetKnowledgeLevelByUserIdHomeNumber/json", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_PES_GetKnowledgeLevelByUserIdHomeNumberJson(GetKLByUserIdHomeNumberRequest request);

        [OperationContract, WebInvoke(UriTemplate = "getApp_PES_GetLocationByUserIdHomeNumber", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_PES_GetLocationByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request);

        [OperationContract, WebInvoke(UriTemplate = "getApp_PES_GetPriorityLevelByUserIdHomeNumber", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_PES_GetPriorityLevelByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request);

        [OperationContract, WebInvoke(UriTemplate = "getApp_PES_GetMonthlyAlertSettingsByUserIdHomeNumber", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_PES_GetMonthlyAlertSettingsByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request);

        [OperationContract, WebInvoke(UriTemplate = "getApp_PES_GetGoalsByUserIdHomeNumber", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_PES_GetGoalsByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request);

        /// <summary>
        /// Takes only the user, e.g. {"UserId":7}. Every home of that user comes back.
        /// </summary>
        [OperationContract, WebInvoke(UriTemplate = "getApp_PES_GetUserHomes", RequestFormat = WebMessageFormat.Json)]
        Stream getApp_PES_GetUserHomes(GetUserHomeRequest request);
    }
}
