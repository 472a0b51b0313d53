using System.IO;
using HomeCareLibrary.Core.DataContracts;

namespace MellaNor
{
    /// <summary>
    /// Hands each operation to its DataAccess method and answers that method's JSON stream.
    /// </summary>
    public class MellaNorService : IMellaNorService
    {
        /// <summary>
        /// JSON-only route: no slash-body overload exists for this job.
        /// </summary>
        public Stream getApp_PES_GetFeaturesByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request) { return DataAccess.getApp_PES_GetFeaturesByUserIdHomeNumber(request); }
        /// <summary>
        /// Feedback and promo-code bodies are read to a string here. The other slash jobs pass the
        /// stream on for DataAccess to parse.
        /// </summary>
        public Stream getFeedBack(Stream feedback) { return DataAccess.getFeedBack(new StreamReader(feedback).ReadToEnd()); }
        public Stream getIdeas(Stream stream) { return DataAccess.getIdeas(stream); }
        public Stream getTips(Stream stream) { return DataAccess.getTips(stream); }
        public Stream getRoutineTask(Stream stream) { return DataAccess.getRoutineTask(stream); }
        public Stream getApp_Initial_Login(Stream stream) { return DataAccess.getApp_Initial_Login(stream); }
        /// <summary>
        /// Both login forms reach the same-named DataAccess overload and both store the alert
        /// settings. Their answers differ: the slash form answers "initiallogin", this one
        /// "initialLogin" plus promoCode and sponsorStatus.
        /// </summary>
        public Stream getApp_Initial_LoginJson(SponsorData sponsorData) { return DataAccess.getApp_Initial_Login(sponsorData); }
        public Stream getApp_Forgot_Password(Stream stream) { return DataAccess.getApp_Forgot_Password(stream); }
        public Stream getApp_Forgot_PasswordJson(ForgotPasswordRequest forgotPasswordRequest) { return DataAccess.getApp_Forgot_Password(forgotPasswordRequest); }
        public Stream getApp_Initial_Setup(Stream stream) { return DataAccess.getApp_Initial_Setup(stream); }
        public Stream getApp_Initial_SetupJson(SponsorData sponsorData) { return DataAccess.getApp_Initial_Setup(sponsorData); }
        public Stream getApp_Reopen(Stream stream) { return DataAccess.getApp_Reopen(stream); }
        /// <summary>
        /// The slash form answers the User object's keys (UserId, AppLogin). This form answers
        /// camel-case keys such as appLogin, sponsorDataAction and welcomeImageUrl.
        /// </summary>
        public Stream getApp_ReopenJson(AppReopenRequest request) { return DataAccess.getApp_Reopen(request); }
        /// <summary>
        /// The whole body is the promo code, so "ACME" is read as-is with no name=value split.
        /// </summary>
        public Stream getApp_Check_Promocode(Stream postdata) { return DataAccess.getApp_Check_Promocode(new StreamReader(postdata).ReadToEnd()); }
        public Stream getApp_Check_PromocodeJson(CheckPromocodeRequest request) { return DataAccess.getApp_Check_Promocode(request); }
        /// <summary>
        /// No request body: the country/state and dwelling-type lists are the same for every
        /// caller.
        /// </summary>
        public Stream getApp_PES_GetCountryStates() { return DataAccess.getApp_PES_GetCountryStates(); }
        public Stream getApp_PES_GetDwellingTypes() { return DataAccess.getApp_PES_GetDwellingTypes(); }
        public Stream getApp_PES_GetFeaturesByDwellingCode(Stream stream) { return DataAccess.getApp_PES_GetFeaturesByDwellingCode(stream); }
        public Stream getApp_PES_GetFeaturesByDwellingCodeJson(GetFeaturesByDwellingTypeRequest request) { return DataAccess.getApp_PES_GetFeaturesByDwellingCode(request); }
        public Stream getApp_PES_GetKnowledgeLevelByUserIdHomeNumber(Stream stream) { return DataAccess.getApp_PES_GetKnowledgeLevelByUserIdHomeNumber(stream); }
        public Stream getApp_PES_GetKnowledgeLevelByUserIdHomeNumberJson(GetKLByUserIdHomeNumberRequest request) { return DataAccess.getApp_PES_GetKnowledgeLevelByUserIdHomeNumber(request); }
        public Stream getApp_PES_GetLocationByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request) { return DataAccess.getApp_PES_GetLocationByUserIdHomeNumber(request); }
        public Stream getApp_PES_GetPriorityLevelByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request) { return DataAccess.getApp_PES_GetPriorityLevelByUserIdHomeNumber(request); }
        public Stream getApp_PES_GetMonthlyAlertSettingsByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request) { return DataAccess.getApp_PES_GetMonthlyAlertSettingsByUserIdHomeNumber(request); }
        public Stream getApp_PES_GetGoalsByUserIdHomeNumber(GetKLByUserIdHomeNumberRequest request) { return DataAccess.getApp_PES_GetGoalsByUserIdHomeNumber(request); }
        public Stream getApp_PES_GetUserHomes(GetUserHomeRequest request) { return DataAccess.getApp_PES_GetUserHomes(request); }
    }
}
