using System.Runtime.Serialization;

namespace HomeCareLibrary.Core.DataContracts
{
    /// <summary>
    /// Request body of the per-home JSON routes. WCF reads it with DataContractJsonSerializer,
    /// which matches keys to these member names by exact case, e.g. {"UserId":7,"HomeNumber":2}.
    /// </summary>
    [DataContract]
    public class GetKLByUserIdHomeNumberRequest
    {
        [DataMember] public int UserId { get; set; }
        [DataMember] public int HomeNumber { get; set; }
    }

    [DataContract]
    public class GetUserHomeRequest
    {
        [DataMember] public int UserId { get; set; }
    }

    [DataContract]
    public class GetFeaturesByDwellingTypeRequest
    {
        [DataMember] public int DwellingCode { get; set; }
    }

    [DataContract]
    public class CheckPromocodeRequest
    {
        [DataMember] public string PromoCode { get; set; }
    }

    [DataContract]
    public class ForgotPasswordRequest
    {
        [DataMember] public string UserName { get; set; }
        [DataMember] public string Mode { get; set; }
    }

    [DataContract]
    public class AppReopenRequest
    {
        [DataMember] public int UserId { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string Password { get; set; }
        /// <summary>
        /// Lower-case member, so the JSON key must be "promoCode" while its neighbours start
        /// upper-case.
        /// </summary>
        [DataMember] public string promoCode { get; set; }
        [DataMember] public string WelcomeImageChangeTime { get; set; }
        [DataMember] public string SponChangeTime { get; set; }
        [DataMember] public string ILogoPicChangeTime { get; set; }
    }

    [DataContract]
    public class SponsorData
    {
        /// <summary>
        /// Keys are camel case ("userName", "appMoAlertHour"). A member missing from the body keeps
        /// its default: null for strings, 0 for ints.
        /// </summary>
        [DataMember] public string userName { get; set; }
        [DataMember] public string password { get; set; }
        [DataMember] public string promoCode { get; set; }
        [DataMember] public int appMoAlertWeek { get; set; }
        [DataMember] public int appMoAlertDay { get; set; }
        [DataMember] public int appMoAlertHour { get; set; }
        [DataMember] public int appMoAlertBadge { get; set; }
        [DataMember] public int appMoAlertPopup { get; set; }
    }
}
