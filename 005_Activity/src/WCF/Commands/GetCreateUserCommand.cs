/*
 * Creates a patient on the portal from a CreateUserParams bag. The constructor copies the params
 * into a V3 create/edit request, converting stance, playing side and both range-of-motion values
 * with ToWcf. ProcessItem sends the request and logs one of three outcomes, and ToString dumps the
 * request fields plus any validation errors. CreateUserParams is a plain settable holder with no
 * defaults or checks of its own.
 */
using System;
using General.Globals;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;
using SimpleStance = General.Globals.SimpleStance;
using Side = General.Globals.Side;

namespace WCF.Commands
{
    public class GetCreateUserCommand : WebCommand<WCFCreateEditUserRequestV3, WCFCreateEditUserResponse>
    {
        public GetCreateUserCommand(int userId, CreateUserParams userParams)
        {
            // userParams and its RangeOfMotion must be non-null, since both are dereferenced here.
            // Birthdate is never taken from the params; it is always DateTime.MinValue converted
            // to UTC. SendInvitationByEmail maps to the request's SendInvitation.
            Request = new WCFCreateEditUserRequestV3
            {
                AllowClientLogin = userParams.AllowClientLogin,
                AssessmentFrequency = userParams.AssessmentFrequency,
                Birthdate = DateTime.MinValue.ToUniversalTime(),
                Email = userParams.Email,
                FirstName = userParams.FirstName,
                ForUserId = userId,
                InitialAssessmentRequired = userParams.InitialAssessmentRequired,
                InternalId = userParams.InternalId,
                Language = userParams.Language,
                LastName = userParams.LastName,
                SendInvitation = userParams.SendInvitationByEmail,
                Stance = userParams.Stance.ToWcf(),
                RangeOfMotionLeft = userParams.RangeOfMotion.Left.ToWcf(),
                RangeOfMotionRight = userParams.RangeOfMotion.Right.ToWcf(),
                TimeZone = userParams.TimeZone,
                PlayingSide = userParams.PlayingSide.ToWcf()
            };
            
            // Unlike the edit command, no user id is passed here; ForUserId is set only in the
            // initializer.
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.CreateUser();

            // Success logs the new user's id, and a VAILDATION_ERROR code logs a warning. Any
            // other outcome, including a failed response with another code, logs an error with the
            // response message.
            if (Response is { Success: true })
            {
                Debug.Log($"Created Patient: {Response.CreatedUser.Id}");
            }
            else if (Response?.ErrorCode == WCFResponse.ErrorCodes.VAILDATION_ERROR)
            {
                Debug.LogWarning($"Create user failed due to validation errors");
            }
            else
            {
                Debug.LogError($"Create user failed: {Response.Message}");
            }
            
            return new Result(Response);
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            
            sb.AppendLine("CreateUser:");
            sb.AppendLine($"ForUserID: {Request.ForUserId}");
            sb.AppendLine($"AssessFreq: {Request.AssessmentFrequency}");
            sb.AppendLine($"Email: {Request.Email}");
            sb.AppendLine($"AssessReq: {Request.InitialAssessmentRequired}");
            sb.AppendLine($"Language: {Request.Language}");
            sb.AppendLine($"Playing Side: {Request.PlayingSide}");
            sb.AppendLine($"Stance: {Request.Stance}");
            sb.AppendLine($"RoMLeft: {Request.RangeOfMotionLeft}");
            sb.AppendLine($"RoMRight: {Request.RangeOfMotionRight}");
            sb.AppendLine($"TimeZone: {Request.TimeZone}");
            
            // The whole response goes to the formatter, and an Errors line is added only when the
            // formatter returns a non-empty string.
            var errors = ValidationErrorLogFormatter.Format(Response);
            if (errors.Length > 0)
            {
                sb.AppendLine($"Errors{errors}");
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Has no gender, birthdate or AI preference. Stance and PlayingSide use the General.Globals
    /// types aliased above, and the command converts them with ToWcf.
    /// </summary>
    public class CreateUserParams
    {
        public int AssessmentFrequency { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public bool InitialAssessmentRequired { get; set; }
        public string InternalId { get; set; }
        public Culture Language { get; set; }
        public string LastName { get; set; }
        public string TimeZone { get; set; }

        public bool AllowClientLogin { get; set; }
        public bool SendInvitationByEmail { get; set; }
        public SimpleStance Stance { get; set; }
        public Side PlayingSide { get; set; }
        
        public RangeOfMotionContainer RangeOfMotion { get; set; }
    }
}
