/*
 * Calls the service for sign-in data and logout, and turns each answer into a string for display.
 * Requests go through HttpDataTrafficManager.HttpPost, and answers are parsed with DataSerializer.
 * When parsing the expected answer type throws, the answer is tried as an Error and mapped by
 * getErrorMessageForDialog; failing that, the raw text is shown after the error resource.
 * GetDravaVelToken and GetUserKeyInfo report through an out flag whether the returned string is
 * such a message rather than data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using com.evritra.utilities;
using com.evritra.writeanywhere.dravavel.DataSerialization;
using com.evritra.utilities.Utility;
using com.evritra.utilities.Resources.Strings;

namespace com.evritra.writeanywhere.dravavel
{
    public class DravaVelWebServicesDataRetriever
    {
        // The service addresses: the appSettings keys DravaVelUserKeyInfoURI and DravaVelLogoutURI, else the service's own.
        public static string UserKeyInfoURI = ConfigurationManager.AppSettings["DravaVelUserKeyInfoURI"] ?? "https://uki.example/ukiinter/1.0/get";
        public static string LogoutURI = ConfigurationManager.AppSettings["DravaVelLogoutURI"] ?? "https://passport.example/interserver/authen/1.2/clientlogout";

        /// <summary>
        /// Expects the answer text of a ticket request and returns the Value of the ticket named
        /// lpsust, compared after ToLower, so LPSUST also matches. With several such tickets, the
        /// last one wins. If the answer parses but holds no tickets, the result is an empty string
        /// with returningError false.
        /// </summary>
        public static string GetDravaVelToken(string httpResponse, out bool returningError)
        {
            string LPSUST = "";
            returningError = false;

            TicketInfos infos;
            try
            {
                infos = DataSerializer.GetTicketInfosFromHttpResponse(httpResponse);

                if (infos != null && infos.Infos != null && infos.Infos.Count > 0)
                {
                    foreach (TicketInfo info in infos.Infos)
                    {
                        // A ticket with a null Name throws here, which sends the whole answer down
                        // the error route below.
                        if (info.Name.ToLower() == "lpsust")
                        {
                            LPSUST = info.Value;
                        }
                    }
                }

            }
            catch 
            {
                //attempt to capture as error
                try
                {
                    //try deserialization of detailed error response.
                    TicketInfoError errorInfo = DataSerializer.GetTicketInfoErrorFromHttpResponse(httpResponse);

                    // Reached when the ticket parse throws, for instance on an Error root.
                    // Example: an Error with Code USS-0101 yields the incorrect-password resource
                    // text and returningError true. An Error with a blank Code gives null here, so
                    // the result stays empty with returningError false.
                    if (errorInfo != null)
                    {
                        string errorMessage = getErrorMessageForDialog(errorInfo);
                        LPSUST += errorMessage;
                        returningError = true;
                    }
                }
                catch
                {
                    //other deserialization conditions
                    string unknownAnswerMessage = getErrorMessageFromUnknownSerialization(httpResponse);
                    // Used when the answer is neither tickets nor Error, such as an HTML page. The
                    // result is the error resource, a space and the raw text, or the empty-answer
                    // resource when the text is blank.
                    LPSUST += unknownAnswerMessage;
                    returningError = true;
                }
            }

            // After a parse failure this string is a message, not a ticket, so returningError must
            // be checked before using it as lpsust.
            return LPSUST;
        }   

        //get User info based on http token from GetToken
        public static string GetUserKeyInfo(string token, string realm, string lang, string source, string clientip, out bool returningError, out OneUser userInfo)
        {
            // Builds the greeting shown after sign-in: first and last name joined by one space,
            // then the welcome resource. Example: firstname A and lastname B give "A B" plus the
            // welcome text, while lastname B alone gets no leading space. On failure the result is
            // an error message with returningError true, and userInfo stays null if the parse
            // threw.
            string returningString = "";
            string postDataTopass = "";
            string httpResponse = "";

            userInfo = null;
            returningError = false;

            try
            {
                // The form body carries lang, source and clientip in that order, joined by &, with
                // keys from MemberInfoGetting.GetMemberName.
                postDataTopass += MemberInfoGetting.GetMemberName(() => lang) + "=" + lang;
                postDataTopass += "&" + MemberInfoGetting.GetMemberName(() => source) + "=" + source;
                postDataTopass += "&" + MemberInfoGetting.GetMemberName(() => clientip) + "=" + clientip;

                // token and realm travel in the query string instead. With token t1 and realm r1,
                // the request goes to UserKeyInfoURI followed by ?lpsust=t1&realm=r1; HttpPost
                // logs only the part before the ?.
                string uri = string.Format(@"{2}?lpsust={0}&realm={1}", token, realm, UserKeyInfoURI);
                httpResponse = HttpDataTrafficManager.HttpPost(uri, postDataTopass);
                // An Error answer has the root Error rather than userkeyinfo, so this parse throws
                // and the catch maps its Code. A null or empty answer from HttpPost also throws
                // here and ends as the empty-answer message.
                userInfo = DataSerializer.GetOneUserFromHttpResponse(httpResponse);

                if (userInfo != null)
                {
                    // Stores the ticket that was sent on the returned user.
                    userInfo.token = token;

                    if (!string.IsNullOrEmpty(userInfo.firstname))
                    {
                        returningString += userInfo.firstname;
                    }

                    if (!string.IsNullOrEmpty(userInfo.lastname))
                    {
                        if (!string.IsNullOrWhiteSpace(returningString))
                        {
                            returningString += " ";
                        }
                        returningString += userInfo.lastname;
                    }
                }

                // The welcome text is appended even when both names are blank.
                returningString += Resource.WelcomeToDravaVelLoginHello;

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("GetUserKeyInfo 1st Catch: ", ex);
                try
                {
                    //try deserialization of detailed error response.
                    TicketInfoError errorInfo = DataSerializer.GetTicketInfoErrorFromHttpResponse(httpResponse);

                    // An Error with a Code maps to a message. An Error with a blank Code leaves
                    // the result empty with returningError false.
                    if (errorInfo != null)
                    {
                        string errorMessage = getErrorMessageForDialog(errorInfo);
                        returningString += errorMessage;
                        returningError = true;
                    }                    
                }
                catch (Exception exx)
                {
                    DesktopLogger.WriteLine("GetUserKeyInfo 3rd Catch: ", exx);
                    //other deserialization conditions
                    string unknownAnswerMessage = getErrorMessageFromUnknownSerialization(httpResponse);
                    // Any text that is not Error XML, or no text at all, lands here, so
                    // returningError is true on this path.
                    returningString += unknownAnswerMessage;
                    returningError = true;
                }

            }
            return returningString;
        }


        /// <summary>
        /// Sends the logout only when all five arguments are non-blank; otherwise it returns an
        /// empty string and makes no request. The result is the unparsed text from HttpPost: a
        /// body, an error-status body, the status name, an empty string or null.
        /// </summary>
        public static string LogoutDravaVel(string lpsust, string source, string lang, string clientip, string realm)
        {
            string result = "";

            string httpResponse = "";
            string serviceURI = LogoutURI;
            string postDataTopass = "";

            if (!(string.IsNullOrWhiteSpace(lpsust) || string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(lang) || string.IsNullOrWhiteSpace(clientip) || string.IsNullOrWhiteSpace(realm)))
            {
                postDataTopass += MemberInfoGetting.GetMemberName(() => lpsust) + "=" + lpsust;
                postDataTopass += "&" + MemberInfoGetting.GetMemberName(() => source) + "=" + source;
                postDataTopass += "&" + MemberInfoGetting.GetMemberName(() => lang) + "=" + lang;
                postDataTopass += "&" + MemberInfoGetting.GetMemberName(() => clientip) + "=" + clientip;
                postDataTopass += "&" + MemberInfoGetting.GetMemberName(() => realm) + "=" + realm;

                try
                {
                    // HttpPost handles its own exceptions and returns an error-status body as
                    // text, so an Error answer from the service arrives here as the result.
                    httpResponse = HttpDataTrafficManager.HttpPost(serviceURI, postDataTopass);
                    result = httpResponse;
                    //if not, return the error as catched from the try/catch method beow
                }
                catch
                {
                    try
                    {
                        //try deserialization of detailed error response.
                        TicketInfoError errorInfo = DataSerializer.GetTicketInfoErrorFromHttpResponse(httpResponse);

                        // The message replaces a blank result and is appended to any other, the
                        // same way as in the raw-text branch below.
                        if (errorInfo != null)
                        {
                            string errorMessage = getErrorMessageForDialog(errorInfo);
                            if (string.IsNullOrWhiteSpace(result))
                            {
                                result = errorMessage;
                            }
                            else
                            {
                                result += errorMessage;
                            }
                        }
                    }
                    catch
                    {
                        //other deserialization conditions
                        string unknownAnswerMessage = getErrorMessageFromUnknownSerialization(httpResponse);
                        if(string.IsNullOrWhiteSpace(result))
                        {
                            result = unknownAnswerMessage;
                        }
                        else
                        {
                            result += unknownAnswerMessage;
                        }
                    }
                }
            }

            return result;
        }
        

        #region Error methods
        /// <summary>
        /// Wraps text that matched no known answer for display: Resource.Error, a space, then the
        /// text. Example: "oops" gives the error label followed by " oops", while null or
        /// whitespace puts the empty-answer resource in place of the text.
        /// </summary>
        public static string getErrorMessageFromUnknownSerialization(string result)
        {
            if (string.IsNullOrWhiteSpace(result))
            {
                result = Resource.HTTPResponseWasNullOrEmpty;
            }
            string errorMessage = Resource.Error + " " + result;
            return errorMessage;
        }

        /// <summary>
        /// Maps Code to a localized message by exact, case-sensitive match; any unlisted or blank
        /// Code falls to default. Example: USS-9999 gives the unknown-error resource, a space, the
        /// error-code label, a space and USS-9999. error must not be null, because Code is read
        /// directly.
        /// </summary>
        public static string getErrorMessageForDialog(TicketInfoError error)
        {
            string errorMessage = Resource.Error + " ";
            string code = "";
            if (!string.IsNullOrWhiteSpace(error.Code))
            {
                code = error.Code;
            }
            switch (code)
            {
                case "USS-0100":
                    errorMessage = Resource.TicketInfoErrorInvalidUsername;
                    break;
                //Wrong password of username
                case "USS-0101":
                    errorMessage = Resource.TicketInfoErrorIncorrectPassword;
                    break;
                //the name is not an migrated account or right username(have't registered)
                case "USS-0103":
                    errorMessage = Resource.TicketInfoErrorNotAccount;
                    break;
                //This account has not been activated yet. Please first check your registration email and click the confirmation link in this email to activate your account. Thank you for your attention
                case "USS-0105":
                    errorMessage = Resource.TicketInfoErrorActivation;
                    break;
                //Invalid "Accountid" or"username"
                case "USS-0107":
                    errorMessage = Resource.TicketInfoErrorInvalidAccountId;
                    break;
                //The account is disabled
                case "USS-0111":
                    errorMessage = Resource.TicketInfoErrorAccountDisabled;
                                break;
                                //The  Dravavel login ticket(TGT) error ,not please use the error TGT to login
                                case "USS-0120":
                    errorMessage = Resource.TicketInfoInvalidTGT;
                    break;
                //The interactive authentication site is invalid
                case "USS-0121":
                    errorMessage = Resource.TicketInfoErrorInvalidRealm;
                    break;
                //The certified service is disabled 
                case "USS-0123":
                    errorMessage = Resource.TicketInfoErrorServiceDisabled;
                    break;
                //1删除子账号时必须传入主账号Token
                //2由应用APPEND方式创建毛子时,常见错误为未传入或者传入错误的parentToken(主账号token)
                case "USS-0135":
                    errorMessage = Resource.TicketInfoErrorInvalidParameter;
                    break;
                //the password recovery link（Expired date or has been used） is invalid
                case "USS-0141":
                    errorMessage = Resource.TicketInfoErrorExpiredLink;
                    break;
                //This account was locked please contact service department for help.
                case "USS-0151":
                    errorMessage = Resource.TicketInfoErrorAccountLocked;
                    break;
                //token is Invalid
                case "USS-0540":
                    errorMessage = Resource.TicketInfoInvalidToken;
                    break;
                //token information not offered (mandatory is not uploaded)
                case "USS-0542":
                    errorMessage = Resource.TicketInfoTokenInformationNotOffered;
                    break;
                default:
                    string errDescription = " " + Resource.Error_code + " " + code;
                    errorMessage = Resource.TicketInfoErrorUnknownError + errDescription;
                    break;
            }
            return errorMessage;
        }
        #endregion 

        private static string GetParameters(List<string> parameterList)
        {
            string param = "";
            foreach (string parameterName in parameterList)
            {
                if (!string.IsNullOrEmpty(parameterName))
                {
                    param += MemberInfoGetting.GetMemberName(() => parameterName) + "&" + parameterName;
                }
            }
            DesktopLogger.WriteLine(" PARAMETER STRING: " + param);
            return param;
        }
    }
}
