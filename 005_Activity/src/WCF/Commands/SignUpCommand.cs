/*
 * Creates a new patient account from an email and two password entries, sending the saved language
 * culture with them. The response can also carry a login result for the new account. ToString
 * combines the per-field validation errors and, when that login failed, its response code.
 */
using General.Debugging;
using General.Localization;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to to a full new patient sign up. This will also log each patient in.
    /// </summary>
    public class SignUpCommand : WebCommand<WCFFullSignUpRequest, WCFFullSignUpResponse>
    {
        public SignUpCommand(string email, string password, string confirmationPassword)
        {
            // The culture is read once, at construction, so a later language change does not
            // affect a command already built.
            Culture culture = LanguageSaveData.GetCulture();
            Request = new WCFFullSignUpRequest
            {
                Email = email,
                Password = password,
                ConfirmationPassword = confirmationPassword,
                Language = culture
            };
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.FullSignUp();
            return new Result(Response);
        }

        public override string ToString()
        {
            string errorCode = Response != null ? Response.ErrorCode.ToString() : string.Empty;

            // Email, password, confirmation and general sign-up errors are formatted together. All
            // of them are null while no response has arrived.
            var responseCode = ValidationErrorLogFormatter.Format(
                ("Email", Response?.EmailErrors),
                ("Password", Response?.PasswordErrors),
                ("ConfirmationPassword", Response?.ConfirmationPasswordErrors),
                ("SignUp", Response?.SignUpErrors));

            // The AutoLogin code is appended only when a login response exists and reports Success
            // false. A missing or successful login adds nothing.
            if (Response?.LoginResponse is { Success: false })
            {
                responseCode += $" | AutoLogin:{Response.LoginResponse.ResponseCode}";
            }
            
            return $"SignUp {Request.Email} | {errorCode}{responseCode}";
        }
    }
}
