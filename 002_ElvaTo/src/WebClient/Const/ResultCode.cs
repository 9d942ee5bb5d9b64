/*
 * Lists result codes numbered from 0 in order: E_Fail is 0, S_Ok is 1 and E_LicenseError is 16.
 * Because E_Fail is 0, an unassigned ResultCode defaults to a failure code.
 */
using System.Net;

namespace ElvaTo.WebClient.Const
{
    public enum ResultCode
    {
        E_Fail,
        S_Ok,
        E_UnknownUser,
        E_TooManyUsers,
        E_AccessDenied,
        E_InsufficientRights,
        E_InvalidSessionId,
        E_InvalidId,
        E_UnknownVariable,
        E_WrongParameter,
        E_IncompleteOperation,
        E_MaxExceeded,
        E_SvNotAccessible,
        E_MobilityServerNotAccessible,
        E_PasswordExpired,
        E_VirtualDirectoryNotConfigured,
        E_LicenseError
	}
}
