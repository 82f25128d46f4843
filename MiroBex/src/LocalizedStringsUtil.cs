/*
 * Turns server error codes into a localized header and body text, and maps a host language code
 * onto one the app's resources support. ErrorCodesToStrings picks a translator by operation code,
 * either FromPreAuth or FromResponse. Each translator then branches on the command that failed and
 * on the result code returned. Where a server-supplied custom message is non-empty, several
 * branches show it instead of the stock text. Language handling is separate:
 * LanguageCodeToSupportedLanguage normalizes Chinese variants and otherwise falls back to English
 * through IsSupportedLanguage.
 */
using MiroBex.Resx;
using Xamarin.Forms;

namespace MiroBex
{
    public class LocalizedStringsUtil
    {
        public static void ErrorCodesToStrings(ushort opCode, ushort commandCode, ushort responseCode, string aCustomResponseMsg, out string errHeader, out string errBody)
        {
            // Both outputs start empty, so an opCode other than the two handled below yields two
            // empty strings. Only opCode is examined here; commandCode and responseCode pass
            // through untouched.
            errHeader = string.Empty;
            errBody = string.Empty;

            //Depending on the operation code of the error, we'll translate the codes into a string by selecting the proper Language resource.
            switch (opCode)
            {
                case (int)Vclient.Messages.OperationCode.PRE_AUTH_ERROR:
                    FromPreAuth(commandCode, responseCode, aCustomResponseMsg, out errHeader, out errBody);
                    break;
                case (int)Vclient.Messages.OperationCode.RESPONSE_ERROR:
                    FromResponse(commandCode, responseCode, aCustomResponseMsg, out errHeader, out errBody);
                    break;
            }
        }

        static void FromPreAuth(ushort commandCode, ushort responseCode, string aCustomResponseMsg, out string errHeader, out string errBody)
        {
            // Assigned up front because the clientGetParameters and clientSessionInit branches
            // break without setting anything when the result code is not the one they handle. In
            // that case both strings come back empty.
            errHeader = string.Empty;
            errBody = string.Empty;

            switch (commandCode)
            {
                case (ushort)Vclient.Messages.C2S.Command.clientGetParameters:
                    if (responseCode == (ushort)Vclient.Messages.ResultCode.REGISTRATION_TOKEN_NOT_FOUND)
                    {
                        errHeader = AppResources.Title_RegistrationTokenNotFound;
                        errBody = AppResources.Label_RoomTokenLostReAdd;
                        return;
                    }
                    break;
                case (ushort)Vclient.Messages.C2S.Command.clientSessionInit:
                    if (responseCode == (ushort)Vclient.Messages.ResultCode.REGISTRATION_FAILED)
                    {
                        errHeader = AppResources.Title_RegistrationFailed;
                        errBody = AppResources.Label_RegistrationFailedRetry;
                        return;
                    }
                    break;
                // These four commands share one ordered chain of result-code checks. Each match
                // returns immediately, so the first hit wins, and an unmatched code falls through
                // to the generic sign-in failure at the end.
                case (ushort)Vclient.Messages.C2S.Command.initSessionInvite:
                case (ushort)Vclient.Messages.C2S.Command.joinRoom:
                case (ushort)Vclient.Messages.C2S.Command.enterRoom:
                case (ushort)Vclient.Messages.C2S.Command.clientESign:
                    if (responseCode == (ushort)Vclient.Messages.ResultCode.ESIGN_REJECT)
                    {
                        errHeader = AppResources.Title_LoginFailed;
                        errBody = AppResources.Label_DeviceIsDisabled;
                        return;
                    }

                    if (responseCode == (ushort)Vclient.Messages.ResultCode.USER_ACCOUNT_EXPIRED)
                    {
                        errHeader = AppResources.Title_SignInFailed;
                        errBody = AppResources.Label_SubscriptionExpired;
                        return;
                    }

                    if (responseCode == (ushort)Vclient.Messages.ResultCode.USER_CHANGE_PASSWORD)
                    {
                        errHeader = AppResources.Title_SignInFailed;
                        // aCustomResponseMsg.Length is read here, so the custom message must be
                        // non-null whenever this branch is taken. An empty string selects the
                        // stock text instead.
                        if (aCustomResponseMsg.Length > 0)
                        {
                            errBody = aCustomResponseMsg;
                        }
                        else
                        {
                            errBody = AppResources.Label_NeedChangePassword;
                        }
                        return;
                    }

                    if (responseCode == (ushort)Vclient.Messages.ResultCode.ESIGN_EULA)
                    {
                        errHeader = AppResources.Title_SignInFailed;
                        if (aCustomResponseMsg.Length > 0)
                        {
                            errBody = aCustomResponseMsg;
                        }
                        else
                        {
                            errBody = AppResources.Label_NeedEulaAcknowledge;
                        }
                        return;
                    }

                    if (responseCode == (ushort)Vclient.Messages.ResultCode.ESIGN_WORKFLOW)
                    {
                        errHeader = AppResources.Title_SignInFailed;
                        if (aCustomResponseMsg.Length > 0)
                        {
                            errBody = aCustomResponseMsg;
                        }
                        else
                        {
                            errBody = AppResources.Label_NeedCustomWorkflowStep;
                        }
                        return;
                    }

                    if (responseCode == (ushort)Vclient.Messages.ResultCode.INVITE_INVALID)
                    {
                        errHeader = AppResources.Title_UnableToEnterRoom;
                        errBody = AppResources.Label_RoomKeyInvalid;
                        return;
                    }

                    if (responseCode == (ushort)Vclient.Messages.ResultCode.INVITE_EXPIRED)
                    {
                        errHeader = AppResources.Title_UnableToEnterRoom;
                        errBody = AppResources.Label_RoomKeyExpired;
                        return;
                    }

                    if (responseCode == (ushort)Vclient.Messages.ResultCode.INVITE_NOT_YET_VALID)
                    {
                        errHeader = AppResources.Title_UnableToEnterRoom;
                        errBody = AppResources.Label_RoomKeyNotYetValid;
                        return;
                    }

                    if (responseCode == (ushort)Vclient.Messages.ResultCode.USER_CREDENTIALS_INVALID)
                    {
                        errHeader = AppResources.Title_LoginFailed;
                        // Same preference in expression form. For example, with aCustomResponseMsg
                        // empty the body becomes Label_IncorrectCredentialsRetry.
                        errBody = (aCustomResponseMsg.Length > 0) ? aCustomResponseMsg : AppResources.Label_IncorrectCredentialsRetry;
                        return;
                    }

                    if (responseCode == (ushort)Vclient.Messages.ResultCode.USER_DISABLED)
                    {
                        errHeader = AppResources.Title_LoginFailed;
                        errBody = (aCustomResponseMsg.Length > 0) ? aCustomResponseMsg : AppResources.Label_UserLockedOut;
                        return;
                    }

                    // Reached by any other result code for these four commands. Unlike the default
                    // branch below, this path ignores the custom message.
                    errHeader = AppResources.Title_SignInFailed;
                    errBody = AppResources.Label_SiginInFailedRetry;
                    return;
                // Any command not listed above gets the sign-in failure header. The custom message
                // is preferred for the body whenever it is non-empty.
                default:
                    errHeader = AppResources.Title_SignInFailed;
                    errBody = (aCustomResponseMsg.Length > 0) ? aCustomResponseMsg : AppResources.Label_SiginInFailedRetry;
                    break;
            }
        }

        static void FromResponse(ushort commandCode, ushort responseCode, string aCustomResponseMsg, out string errHeader, out string errBody)
        {
            // Pre-set because the first command group leaves both strings empty for result codes
            // other than the three it checks. The default branch below also sets only errBody, so
            // the header stays empty there.
            errHeader = string.Empty;
            errBody = string.Empty;

            switch (commandCode)
            {
                case (ushort)Vclient.Messages.C2S.Command.clientESign:
                case (ushort)Vclient.Messages.C2S.Command.initSessionInvite:
                case (ushort)Vclient.Messages.C2S.Command.enterRoom:
                    // Unlike the pre-auth chain, the password and EULA branches do not return.
                    // Execution continues to the ESIGN_WORKFLOW test and then leaves through the
                    // break, keeping the strings those branches set.
                    if (responseCode == (ushort)Vclient.Messages.ResultCode.USER_CHANGE_PASSWORD)
                    {
                        errHeader = AppResources.Title_SignInFailed;
                        if (aCustomResponseMsg.Length > 0)
                        {
                            errBody = aCustomResponseMsg;
                        }
                        else
                        {
                            errBody = AppResources.Label_NeedChangePassword;
                        }
                    }
                    else if (responseCode == (ushort)Vclient.Messages.ResultCode.ESIGN_EULA)
                    {
                        errHeader = AppResources.Title_SignInFailed;
                        if (aCustomResponseMsg.Length > 0)
                        {
                            errBody = aCustomResponseMsg;
                        }
                        else
                        {
                            errBody = AppResources.Label_NeedEulaAcknowledge;
                        }
                    }
                    if (responseCode == (ushort)Vclient.Messages.ResultCode.ESIGN_WORKFLOW)
                    {
                        errHeader = AppResources.Title_SignInFailed;
                        if (aCustomResponseMsg.Length > 0)
                        {
                            errBody = aCustomResponseMsg;
                        }
                        else
                        {
                            errBody = AppResources.Label_NeedCustomWorkflowStep;
                        }
                        return;
                    }
                    break;
                // For these two commands the header is always the room-entry failure. The result
                // code is read as Base.ResponseCode rather than as the Vclient result codes used
                // elsewhere, and unrecognized values get the generic restart text.
                case (ushort)Vclient.Messages.C2S.Command.setSessionParameters:
                case (ushort)Vclient.Messages.C2S.Command.setParameter:
                    errHeader = AppResources.Title_UnableToEnterRoom;
                    switch ((Base.ResponseCode)responseCode)
                    {
                        case Base.ResponseCode.INVITE_NOT_YET_VALID:
                            errBody = AppResources.Label_RoomKeyNotYetValid;
                            break;
                        case Base.ResponseCode.INVITE_EXPIRED:
                            errBody = AppResources.Label_RoomKeyExpired;
                            break;
                        case Base.ResponseCode.INVITE_INVALID:
                            errBody = AppResources.Label_RoomKeyInvalid;
                            break;
                        case Base.ResponseCode.USER_HAS_NO_ROOM_ACCESS:
                            errBody = AppResources.Label_UserHasNoRoomAccess;
                            break;
                        case Base.ResponseCode.SESSION_FAILURE:
                            errBody = AppResources.Label_SessionLostRestart;
                            break;
                        default:
                            errBody = AppResources.Label_ErrorOccurredRestart;
                            break;
                    }
                    return;
                default:
                    // This branch sets only the body, so its header stays empty.
                    // FEATURE_NOT_AVAILABLE gets the operation-unavailable text, and every other
                    // code gets the generic restart text.
                    if (responseCode == (ushort)Vclient.Messages.ResultCode.FEATURE_NOT_AVAILABLE)
                    {
                        errBody = AppResources.Label_UnableToPerformOperation;
                        return;
                    }

                    errBody = AppResources.Label_ErrorOccurredRestart;
                    break;
            }
        }

        public static string LanguageCodeToSupportedLanguage(string languageCode)
        {
            // The input is returned unchanged, in its original casing, unless one of the rules
            // below replaces it. languageCode must be non-null because ToLower is called on it.
            string finalLanguageCode = languageCode;
            string languageCodeInLowerCase = languageCode.ToLower();
            // Mainland Chinese maps to simplified script, and Taiwan or Hong Kong map to
            // traditional. Both replacements are written in lowercase and are returned without
            // passing through IsSupportedLanguage.
            if (languageCodeInLowerCase == "zh-cn")
            {
                finalLanguageCode = "zh-hans";
            }
            else if (languageCodeInLowerCase == "zh-tw" || languageCodeInLowerCase == "zh-hk")
            {
                finalLanguageCode = "zh-hant";
            }
            else if (!IsSupportedLanguage(languageCodeInLowerCase) && !IsSupportedLanguage(languageCode))
            {
                // fallback language code in case the host system description does not match our supported language list
                finalLanguageCode = "en";
            }

            return finalLanguageCode;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive. The Chinese entries are written as "zh-Hans"
        /// and "zh-Hant", so a lowercased code can never match them.
        /// </summary>
        public static bool IsSupportedLanguage(string languageCode)
        {
            // Starts false and flips only on an exact match against 19 codes: 17 bare two-letter
            // codes plus the two Chinese script codes. A region form such as "pt-BR" therefore
            // returns false.
            bool supported = false;
            if (languageCode == "cs" || languageCode == "de" || languageCode =="el" || languageCode == "en" || languageCode == "es" || languageCode == "fr" || languageCode == "hu" ||
                languageCode == "id" || languageCode == "it" || languageCode == "ja" || languageCode == "ko" || languageCode == "nl" || languageCode == "pl" || languageCode == "pt" ||
                languageCode == "ru" || languageCode == "th" || languageCode == "vi" || languageCode == "zh-Hans" || languageCode == "zh-Hant")
            {
                supported = true;
            }
            return supported;
        }
    }
}
