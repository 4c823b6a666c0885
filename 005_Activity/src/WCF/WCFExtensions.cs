/*
 * Checks whether a portal response signals maintenance, and each overload returns false for null.
 * The login overload also accepts a Maintenance login response code. The sign-up overload checks
 * its nested LoginResponse, where a null LoginResponse makes that comparison false.
 */
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

namespace WCF
{
    public static class WCFExtensions
    {
        public static bool IsMaintenance(this WCFResponse response)
        {
            return response != null &&
                   response.ErrorCode == WCFResponse.ErrorCodes.MAINTENANCE;
        }
        public static bool IsMaintenance(this WCFLoginResponse response)
        {
            return response != null && 
                   (response.ErrorCode == WCFResponse.ErrorCodes.MAINTENANCE || 
                    response.ResponseCode == LoginResponseCodes.Maintenance);
        }
        public static bool IsMaintenance(this WCFFullSignUpResponse response)
        {
            return response != null &&
                   (response.ErrorCode == WCFResponse.ErrorCodes.MAINTENANCE ||
                    response.LoginResponse?.ResponseCode == LoginResponseCodes.Maintenance);
        }
    }
}
