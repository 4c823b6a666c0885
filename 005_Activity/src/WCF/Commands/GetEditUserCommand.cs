/*
 * Edits an existing patient. EditUserParams is either filled from a General.Configuration.User or
 * set by hand, and the command turns it into a V3 create/edit request for that user id.
 * ProcessItem sends the request and logs the outcome. ToString dumps the request, including gender
 * and birthdate, together with any validation errors, and the error log line embeds that full
 * dump.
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
    /// <summary>
    /// Command which sends a request to edit a patient, does not process response
    /// </summary>
    public class GetEditUserCommand : WebCommand<WCFCreateEditUserRequestV3, WCFCreateEditUserResponse>
    {
        public GetEditUserCommand(int userId, EditUserParams userParams)
        {
            // A null DateOfBirth falls back to DateTime.MinValue converted to UTC, and a null
            // Gender becomes the default GenderV2 value through GetValueOrDefault. RoM must be
            // non-null because its Left and Right are read here. AIFeaturePreference is copied as
            // is.
            Request = new WCFCreateEditUserRequestV3
            {
                AssessmentFrequency = userParams.AssessmentFrequency,
                Birthdate = userParams.DateOfBirth ?? DateTime.MinValue.ToUniversalTime(),
                Email = userParams.Email,
                FirstName = userParams.FirstName,
                ForUserId = userId,
                Gender = userParams.Gender.GetValueOrDefault(),
                InitialAssessmentRequired = userParams.InitialAssessmentRequired,
                InternalId = userParams.InternalId,
                Language = userParams.Language,
                LastName = userParams.LastName,
                Stance = userParams.Stance.ToWcf(),
                PlayingSide = userParams.PlayingSide.ToWcf(),
                RangeOfMotionLeft = userParams.RoM.Left.ToWcf(),
                RangeOfMotionRight = userParams.RoM.Right.ToWcf(),
                TimeZone = userParams.TimeZone,
                AIFeaturePreference = userParams.AIFeaturePreference,
            };
            
            // The user id is passed to SetUpRequestCommonItems as well as set on ForUserId, as in
            // the other per-user commands.
            SetUpRequestCommonItems(Request, userId);
        }

        protected override Result ProcessItem()
        {
            Response = Request.EditUser();

            // Uses the same three-way logging as creation, but the error branch appends this
            // command's ToString on a new line, so the log shows every field that was sent.
            if (Response is { Success: true })
            {
                Debug.Log($"Edited Patient: {Response.ModifiedUser.Id}");
            }
            else if (Response?.ErrorCode == WCFResponse.ErrorCodes.VAILDATION_ERROR)
            {
                Debug.LogWarning($"Edit user failed due to validation errors");
            }
            else
            {
                Debug.LogError($"Edit User Failed: {Response.Message}{Environment.NewLine}{this}");
            }

            return new Result(Response);
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            
            sb.AppendLine("EditUser:");
            sb.AppendLine($"ForUserID: {Request.ForUserId}");
            sb.AppendLine($"AssessFreq: {Request.AssessmentFrequency}");
            sb.AppendLine($"Email: {Request.Email}");
            sb.AppendLine($"AssessReq: {Request.InitialAssessmentRequired}");
            sb.AppendLine($"Language: {Request.Language}");
            sb.AppendLine($"Stance: {Request.Stance}");
            sb.AppendLine($"Playing Side: {Request.PlayingSide}");
            sb.AppendLine($"RoM Left: {Request.RangeOfMotionLeft}");
            sb.AppendLine($"RoM Right: {Request.RangeOfMotionRight}");
            sb.AppendLine($"Gender: {Request.Gender}");
            sb.AppendLine($"DoB: {Request.Birthdate}");
            sb.AppendLine($"TimeZone: {Request.TimeZone}");
            
            // An Errors line is added only when the formatter returns a non-empty string for the
            // response.
            var errors = ValidationErrorLogFormatter.Format(Response);
            if (errors.Length > 0)
            {
                sb.AppendLine($"Errors{errors}");
            }

            return sb.ToString();
        }
    }
    
    /// <summary>
    /// Params(subset of user info) to create an edit user request
    /// </summary>
    public class EditUserParams
    {
        public int AssessmentFrequency { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public bool InitialAssessmentRequired { get; set; }
        public string InternalId { get; set; }
        public Culture Language { get; set; }
        public string LastName { get; set; }
        public string TimeZone { get; set; }
        public SimpleStance Stance { get; set; }
        public Side PlayingSide { get; set; }
        /// <summary>
        /// Holds the Left and Right range-of-motion values that the command converts with ToWcf.
        /// </summary>
        public RangeOfMotionContainer RoM { get; set; }
        public GenderV2? Gender { get; set; }
        public DateTime? DateOfBirth { get; set; }
        /// <summary>
        /// Sent unchanged as the request's AIFeaturePreference; the create params have no such
        /// field.
        /// </summary>
        public AIFeaturePreference AIFeaturePreference { get; set; }

        /// <summary>
        /// Constructs parameters to send from an existing user
        /// </summary>
        /// <param name="user"></param>
        public EditUserParams(General.Configuration.User user)
        {
            // AssessmentFrequency is cast to int and Language to Culture. Stance, PlayingSide and
            // RoM come from the user's SavedStance, SavedPlayingSide and SavedRoM properties.
            AssessmentFrequency = (int)user.AssessmentFrequency;
            Email = user.Email;
            FirstName = user.FirstName;
            InitialAssessmentRequired = user.InitialAssessmentRequired;
            InternalId = user.InternalID;
            Language = (Culture)user.Language;
            LastName = user.LastName;
            TimeZone = user.TimeZone;
            Stance = user.SavedStance;
            Gender = user.Gender;
            DateOfBirth = user.Birthdate;
            PlayingSide = user.SavedPlayingSide;
            RoM = user.SavedRoM;
            AIFeaturePreference = user.AIFeaturePreference;
        }

        /// <summary>
        /// Leaves every property at its default, so RoM is null until set, and GetEditUserCommand
        /// needs it set. Gender and DateOfBirth may stay null, and the command maps them to
        /// defaults.
        /// </summary>
        public EditUserParams()
        {
            
        }
    }
}
