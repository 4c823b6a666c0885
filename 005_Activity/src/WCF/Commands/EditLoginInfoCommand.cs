/*
 * Changes a user's password by sending the new password and its confirmation together in one
 * request for that user id. ToString lists password and confirmation validation errors separately
 * under their own labels.
 */
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

namespace WCF.Commands
{
    public class EditLoginInfoCommand : WebCommand<WCFEditLoginInfoRequest, WCFEditLoginInfoResponse>
    {
        public EditLoginInfoCommand(int userId, string newPassword, string newPasswordConfirm)
        {
            Request = new WCFEditLoginInfoRequest()
            {
                ForUserId = userId,
                NewPassword = newPassword,
                NewPasswordConfirm = newPasswordConfirm,
            };
            
            SetUpRequestCommonItems(Request, userId);
        }

        protected override Result ProcessItem()
        {
            Response = Request.EditLoginInfo();
            return new Result(Response);
        }

        public override string ToString()
        {
            var responseError = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            // Each tuple pairs a label with one error collection from the response. Both
            // collections are read null-conditionally, so ToString still works before a response
            // exists.
            var result = ValidationErrorLogFormatter.Format(
                                                        ("Password", Response?.PasswordErrors),
                                                        ("ConfirmPassword", Response?.ConfirmPasswordErrors));

            return $"{GetType().Name} | {Request.ForUserId} | {responseError}{result}";
        }
    }
}
