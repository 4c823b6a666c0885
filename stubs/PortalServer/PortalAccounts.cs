// Stand-in for the game's portal server: the accounts it keeps and its answer to each operation the game's commands
// call (see StandInPortal.cs). Everything is held in memory; users come from the game's own sign-up call or from the
// data file read at start (users.json). Sign-in checks the name and password and hands out a token that every later
// call must carry. A purchase or subscription is never taken as paid: every account is unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using static OBTENEX.Portal.Contract.WCFModels.WCFResponse.ErrorCodes;

namespace PortalServer
{
    public sealed class PortalAccounts
    {
        public sealed class Account
        {
            public WCFUser User;
            public string Password;
            public int OwnerId;
            public bool Deactivated;
            public bool Deleted;
            public string UserData;
            public readonly List<WCFHomeResult> PlayData = new List<WCFHomeResult>();
            public readonly List<WCFTimeSession> TimeSessions = new List<WCFTimeSession>();
            public readonly List<WCFPainData> PainLogs = new List<WCFPainData>();
            public readonly Dictionary<int, WCFSetAIMemoryRequest> AIMemories = new Dictionary<int, WCFSetAIMemoryRequest>();
            public readonly List<WCFLogConversationMessageRequest> Conversation = new List<WCFLogConversationMessageRequest>();
            public readonly List<WCFRequest> Reports = new List<WCFRequest>();
            public bool IsClinician => User.Type == "Clinician";
        }

        /// <summary>One play-data answer holds at most this many sessions; HasMoreData asks for the rest.</summary>
        private const int PlayDataPageSize = 50;

        private readonly List<Account> _accounts = new List<Account>();
        private readonly Dictionary<string, (int userId, DateTime expiryUtc)> _tokens = new Dictionary<string, (int, DateTime)>();

        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromDays(1);

        /// <summary>The agent's master prompt, given at start (--master-prompt); without one the portal holds none.</summary>
        public string MasterPrompt { get; set; }

        /// <summary>Reads users from a JSON list of {Email, Password, FirstName, LastName, Type, AIFeaturesEnabled}.</summary>
        public static PortalAccounts FromFile(string path)
        {
            var accounts = new PortalAccounts();
            foreach (var u in JsonSerializer.Deserialize<List<UserEntry>>(File.ReadAllText(path)) ?? new List<UserEntry>())
                accounts.Add(u.Email, u.Password, u.Type ?? "Patient", u.FirstName, u.LastName, u.AIFeaturesEnabled);
            return accounts;
        }

        private sealed class UserEntry
        {
            public string Email { get; set; }
            public string Password { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Type { get; set; }
            public bool AIFeaturesEnabled { get; set; }
        }

        public Account Add(string email, string password, string type = "Patient", string firstName = null, string lastName = null, bool aiFeaturesEnabled = false)
        {
            lock (this)
            {
                var account = new Account
                {
                    Password = password,
                    User = new WCFUser
                    {
                        Id = _accounts.Count + 1, Email = email, Type = type, FirstName = firstName, LastName = lastName,
                        Language = "EN", LoginMode = LoginMode.EmailUsernamePassword, HasCredentials = true,
                        IsRegistrationComplete = firstName != null, StartDate = DateTime.UtcNow,
                        AssessmentFrequency = AssessmentFrequency.None, AIFeaturesEnabled = aiFeaturesEnabled,
                        // The game's own default for a user's agent (User's), which the user can turn off.
                        AIFeaturePreference = AIFeaturePreference.TextAndVoice,
                    },
                };
                _accounts.Add(account);
                return account;
            }
        }

        private Account ByEmail(string email) =>
            _accounts.FirstOrDefault(a => string.Equals(a.User.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        private Account ById(int id) => _accounts.FirstOrDefault(a => a.User.Id == id && !a.Deleted);

        /// <summary>A clinician acts for the patients it owns; anyone else only for themself.</summary>
        private Account ActingFor(Account caller, int userId) =>
            caller.IsClinician && ById(userId) is { } patient && patient.OwnerId == caller.User.Id ? patient : caller;

        internal Dictionary<string, (Type responseType, Func<WCFRequest, WCFResponse> handle)> Operations()
        {
            var ops = new Dictionary<string, (Type, Func<WCFRequest, WCFResponse>)>();

            // Calls made before sign-in.
            void Open<TReq, TResp>(string name, Func<TReq, TResp> handle) where TReq : WCFRequest where TResp : WCFResponse, new() =>
                ops[name] = (typeof(TResp), request => request is TReq r ? handle(r) : Fail<TResp>(INVALID_REQUEST, "Unexpected request."));

            // Calls that carry the token: the caller is the token's account, the target the user the call is for.
            void On<TReq, TResp>(string name, Action<TReq, TResp, Account, Account> handle) where TReq : WCFRequest where TResp : WCFResponse, new() =>
                Open<TReq, TResp>(name, request => Authorised(request, handle));

            // Calls that change the user they are for: a good answer holds that user as it now stands, and says what was done.
            void Change<TReq, TResp>(string name, string done, Action<TReq, TResp, Account, Account> handle) where TReq : WCFRequest where TResp : WCFPingResponse, new() =>
                On<TReq, TResp>(name, (r, a, c, t) =>
                {
                    handle(r, a, c, t);
                    if (a.Success) (a.ModifiedUser, a.Message) = (t.User, done);
                });

            Open<WCFLoginRequest, WCFLoginResponse>("JSONLogin", Login);
            Open<WCFFullSignUpRequest, WCFFullSignUpResponse>("JSONFullSignUp", SignUp);
            Open<WCFCheckEmailRequest, WCFCheckEmailResponse>("JSONCheckEmail", CheckEmail);
            // No identity provider can be reached from here: a sign-in through one never succeeds.
            Open<WCFSSOLoginRequest, WCFLoginResponse>("JSONSSOLogin", r => FailLogin(LoginResponseCodes.Error, AUTHENTICATION, "Single sign-on is not available."));
            Open<WCFSSOLoginRequest, WCFLoginResponse>("JSONGetAsyncSSOLogin", r => FailLogin(LoginResponseCodes.AsyncTokenNotFound, AUTHENTICATION, "No browser sign-in has finished."));
            Open<WCFSSOLoginRequest, WCFLoginResponse>("JSONGetSSOLoginByNonce", r => FailLogin(LoginResponseCodes.AsyncTokenNotFound, AUTHENTICATION, "No browser sign-in has finished."));
            Open<WCFRequest, WCFTelmeViaMasterPromptResponse>("JSONGetTelmeViaMasterPrompt", r => MasterPrompt == null
                ? Fail<WCFTelmeViaMasterPromptResponse>(NOT_FOUND, "No master prompt is held.")
                : new WCFTelmeViaMasterPromptResponse { Success = true, Id = 1, Prompt = MasterPrompt });

            On<WCFRequest, WCFPingResponse>("JSONValidateToken", (r, a, c, t) => { });
            On<WCFRequest, WCFPingResponse>("JSONRCTHeartbeat", (r, a, c, t) => { });
            On<WCFRequest, WCFPingResponse>("JSONAcceptTermsOfUse", (r, a, c, t) => t.User.AgreedToTermsOfService = true);
            On<WCFSetGettingStartedShownRequest, WCFPingResponse>("JSONSetGettingStartedShownRequest", (r, a, c, t) => t.User.GettingStartedShown = r.GettingStartedShown);
            On<WCFSetLastReviewRequest, WCFPingResponse>("JSONSetLastAppleReviewRequest", (r, a, c, t) => t.User.LastAppleReviewRequest = r.Date);
            On<WCFSetAIFeaturePreferenceRequest, WCFPingResponse>("JSONSetAIFeaturePreference", (r, a, c, t) => t.User.AIFeaturePreference = r.AIFeaturePreference);
            On<WCFSetPlayingSideAndStanceRequest, WCFPingResponse>("JSONSetPlayingSideAndStance", (r, a, c, t) => (t.User.PlayingSide, t.User.Stance) = (r.PlayingSide, r.Stance));
            On<WCFSetExerciseOptionsRequest, WCFPingResponse>("JSONSetExerciseOptions", (r, a, c, t) =>
                (t.User.PlayingSide, t.User.Stance, t.User.RangeOfMotionLeft, t.User.RangeOfMotionRight) = (r.PlayingSide, r.Stance, r.RangeOfMotionLeft, r.RangeOfMotionRight));
            On<WCFSetNameRequest, WCFSetNameResponse>("JSONSetName", (r, a, c, t) =>
            {
                (t.User.FirstName, t.User.LastName, t.User.TimeZone) = (r.FirstName, r.LastName, r.TimeZone);
                t.User.IsRegistrationComplete = true;
                t.Reports.Add(r);
            });

            // What the game posts is kept as sent, per user.
            On<WCFUserDataRequest, WCFPingResponse>("JSONSaveUserDataV2", (r, a, c, t) =>
            {
                t.UserData = r.Data;
                // The game sends the save's last-modified time as LocalTime and reads it back as the sync time.
                (t.User.LastUserDataSync, t.User.LastUserDataSyncSaveId) = (r.LocalTime, r.SaveId);
            });
            On<WCFRequest, WCFUserDataResponse>("JSONGetUserData", (r, a, c, t) => a.UserData = t.UserData == null ? null : new WCFUserData { Data = t.UserData });
            On<WCFHomeResult, WCFPingResponse>("JSONPostHomeResults", (r, a, c, t) =>
            {
                t.PlayData.RemoveAll(p => p.PlaySessionId == r.PlaySessionId);
                t.PlayData.Add(r);
            });
            On<WCFPlayDataRequest, WCFPlayDataResponse>("JSONGetPlayData", (r, a, c, t) =>
            {
                var unknown = t.PlayData.Where(p => !(r.KnownPlaySessionIds ?? new string[0]).Contains(p.PlaySessionId)).ToList();
                a.Data = unknown.Take(PlayDataPageSize).ToArray();
                a.HasMoreData = unknown.Count > PlayDataPageSize;
            });
            On<WCFTimeSession, WCFPingResponse>("JSONPostTimeSession", (r, a, c, t) => t.TimeSessions.Add(r));
            On<WCFLogPainDataRequest, WCFPingResponse>("JSONLogPainData", (r, a, c, t) => t.PainLogs.Add(r.PainData));
            On<WCFRequest, WCFPainDataResponse>("JSONGetPainData", (r, a, c, t) => a.Data = t.PainLogs.ToArray());
            On<WCFSetAIMemoryRequest, WCFAIMemoryResponse>("JSONSetAIMemory", (r, a, c, t) => t.AIMemories[r.SlotId] = r);
            On<WCFRequest, WCFAIMemoryListResponse>("JSONGetAIMemories", (r, a, c, t) => a.Memories = t.AIMemories.Values
                .Select(m => new WCFAIMemory { SlotId = m.SlotId, MemoryId = m.MemoryId, Data = m.Data }).ToList());
            On<WCFLogConversationMessageRequest, WCFPingResponse>("JSONLogTelmeViaConversationMessage", (r, a, c, t) => t.Conversation.Add(r));
            On<WCFSystemSpecs, WCFPingResponse>("JSONSaveSystemSpecs", (r, a, c, t) => t.Reports.Add(r));
            On<WCFSetPromoCodeRequest, WCFPingResponse>("JSONSetPromoCode", (r, a, c, t) => t.Reports.Add(r));
            // A store purchase is only reported here, never checked with the store: the account stays unpaid.
            On<WCFAppleSubscriptionRequest, WCFPingResponse>("JSONSetupAppleSubscription", (r, a, c, t) => t.Reports.Add(r));
            On<WCFRequest, WCFBrowserExchangeResponse>("JSONIssueBrowserExchange", (r, a, c, t) =>
                (a.ExchangeToken, a.ExchangeTokenExpiry) = (NewToken(), DateTime.UtcNow.AddMinutes(5)));
            On<WCFSSOUserVerifyRequest, WCFSSOUserVerifyResponse>("JSONSSOUserVerify", (r, a, c, t) => a.MatchesUser = false);
            On<WCFRequest, WCFCompetitionSnapshotResponse>("JSONGetCompetitionSnapshot", (r, a, c, t) => Refuse(a, NOT_FOUND, "No competition is running."));
            On<WCFCompetitionPlayRequest, WCFCompetitionPlayResponse>("JSONPostCompetitionPlay", (r, a, c, t) =>
                (a.Outcome, a.RefusalReason) = (WCFCompetitionPlayOutcome.Refused, WCFCompetitionPlayRefusal.UnknownCompetition));

            // A clinician's patients.
            On<WCFUserListRequest, WCFUserListResponse>("JSONGetUserList", (r, a, c, t) => a.UserList = _accounts
                .Where(p => p.OwnerId == c.User.Id && !p.Deleted)
                .Where(p => r.FilterBy == WCFUserListRequest.UserListFilterBy.All || p.Deactivated == (r.FilterBy == WCFUserListRequest.UserListFilterBy.Deactivated))
                .Select(p => p.User).ToArray());
            On<WCFCreateEditUserRequestV3, WCFCreateEditUserResponse>("JSONCreateUserAdvancedV3", (r, a, c, t) =>
            {
                if (!c.IsClinician) { Refuse(a, FORBIDDEN, "Only a clinician adds patients."); return; }
                if (RefuseTakenEmail(a, r.Email, null)) return;
                var patient = Add(r.Email, null, "Patient", r.FirstName, r.LastName);
                patient.OwnerId = c.User.Id;
                patient.User.HasCredentials = false;
                Edit(patient, r);
                a.CreatedUser = patient.User;
            });
            Change<WCFCreateEditUserRequestV3, WCFCreateEditUserResponse>("JSONEditUserV3", "The details were saved.", (r, a, c, t) =>
            {
                if (RefuseTakenEmail(a, r.Email, t)) return;
                Edit(t, r);
                (t.User.FirstName, t.User.LastName, t.User.Email) = (r.FirstName, r.LastName, r.Email);
                a.EditedUser = t.User;
            });
            Change<WCFEnableIndependentAccessRequestV3, WCFEnableIndependentAccessResponse>("JSONEnableIndependentAccessV3", "Home access is on.", (r, a, c, t) =>
            {
                if (!r.UseCurrentLoginSettings) t.User.Email = r.Email;
                (t.User.InitialAssessmentRequired, t.User.AssessmentFrequency) = (r.InitialAssessmentRequired, (AssessmentFrequency)r.AssessmentFrequency);
                (t.User.PlayingSide, t.User.Stance) = (r.PlayingSide, r.Stance);
                t.User.HasCredentials = true;
                a.EditedUser = t.User;
            });
            Change<WCFRequest, WCFPingResponse>("JSONDeactivateIndependentAccess", "Home access is off.", (r, a, c, t) => t.User.HasCredentials = false);
            Change<WCFResendInvitationRequest, WCFPingResponse>("JSONResendInvitation", "The invitation was sent again.", (r, a, c, t) => t.Reports.Add(r));
            Change<WCFRequest, WCFPingResponse>("JSONCancelInvitation", "The invitation was cancelled.", (r, a, c, t) => t.Reports.Add(r));
            On<WCFRequest, WCFPingResponse>("JSONDeactivateAccount", (r, a, c, t) => t.Deactivated = true);
            On<WCFRequest, WCFPingResponse>("JSONReactivateAccount", (r, a, c, t) => t.Deactivated = false);
            On<WCFRequest, WCFPingResponse>("JSONDeleteAccount", (r, a, c, t) => t.Deleted = true);
            Change<WCFEditLoginInfoRequest, WCFEditLoginInfoResponse>("JSONEditLoginInfo", "The password was changed.", (r, a, c, t) =>
            {
                if (string.IsNullOrEmpty(r.NewPassword))
                    (a.PasswordErrors, a.Success, a.ErrorCode) = (new[] { FormValidationErrorCodes.FieldRequired }, false, VAILDATION_ERROR);
                else if (r.NewPassword != r.NewPasswordConfirm)
                    (a.ConfirmPasswordErrors, a.Success, a.ErrorCode) = (new[] { FormValidationErrorCodes.ConfirmationDoesntMatch }, false, VAILDATION_ERROR);
                else
                    t.Password = r.NewPassword;
                (a.PasswordErrorMessages, a.ConfirmPasswordErrorMessages) = (Messages(a.PasswordErrors), Messages(a.ConfirmPasswordErrors));
            });
            On<WCFRequest, WCFTimeZoneResponse>("JSONGetTimeZoneList", (r, a, c, t) => a.TimeZones = TimeZoneInfo.GetSystemTimeZones()
                .ToDictionary(z => z.Id, z => Tuple.Create(z.DisplayName, z.BaseUtcOffset)));

            return ops;
        }

        private TResp Authorised<TReq, TResp>(TReq request, Action<TReq, TResp, Account, Account> handle)
            where TReq : WCFRequest where TResp : WCFResponse, new()
        {
            if (string.IsNullOrEmpty(request.ApiToken) || !_tokens.TryGetValue(request.ApiToken, out var token))
                return Fail<TResp>(AUTHENTICATION, "Not signed in.");
            if (token.expiryUtc <= DateTime.UtcNow)
                return Fail<TResp>(TOKEN_EXPIRED, "The token has expired.");
            var caller = ById(token.userId);
            if (caller == null)
                return Fail<TResp>(AUTHENTICATION, "The account is gone.");

            var response = new TResp { Success = true };
            handle(request, response, caller, ActingFor(caller, request.ForUserId));
            if (response is WCFPingResponse validated)
                Stamp(validated, caller, ActingFor(caller, request.PlayingUserId), request.ApiToken);
            return response;
        }

        /// <summary>Every answer to a signed-in call validates its token: the account, the token's expiry and an
        /// unpaid subscription.</summary>
        private void Stamp(WCFPingResponse response, Account caller, Account playing, string token)
        {
            response.Token = token;
            response.TokenExpiry = _tokens[token].expiryUtc;
            response.User = caller.User;
            response.PlayingUser = playing.User;
            response.UserDisabled = caller.Deactivated;
            response.ProductVersionStatus = ProductVersionStatus.Valid;
            response.ActiveSubscriptionType = ActiveSubscriptionType.Default;
            response.PaidSubscriptionStatus = PaidSubscriptionStatus.None;
            response.PaidSubscriptionPlan = PaidSubscriptionPlan.None;
        }

        private WCFLoginResponse Login(WCFLoginRequest request)
        {
            var account = ByEmail(request.UsernameOrEmail);
            if (account != null && account.Deleted)
                return FailLogin(LoginResponseCodes.UserDeleted, AUTHENTICATION, "The account was deleted.");
            // An unknown name and a wrong password get the same answer.
            if (account == null || account.Password == null || account.Password != request.Password)
                return FailLogin(LoginResponseCodes.InvalidUsernamePassword, AUTHENTICATION, "The email or password is incorrect.");

            var token = NewToken();
            _tokens[token] = (account.User.Id, DateTime.UtcNow + TokenLifetime);
            var response = new WCFLoginResponse { Success = true, ResponseCode = LoginResponseCodes.Success };
            Stamp(response, account, account, token);
            response.UserData = account.UserData == null ? null : new WCFUserData { Data = account.UserData };
            return response;
        }

        private WCFFullSignUpResponse SignUp(WCFFullSignUpRequest request)
        {
            var response = new WCFFullSignUpResponse
            {
                EmailErrors = string.IsNullOrWhiteSpace(request.Email) ? new[] { FormValidationErrorCodes.FieldRequired }
                    : !request.Email.Contains('@') ? new[] { FormValidationErrorCodes.WrongEmailFormat }
                    : EmailInUse(request.Email, null),
                PasswordErrors = string.IsNullOrEmpty(request.Password) ? new[] { FormValidationErrorCodes.FieldRequired } : new FormValidationErrorCodes[0],
                ConfirmationPasswordErrors = request.Password != request.ConfirmationPassword
                    ? new[] { FormValidationErrorCodes.ConfirmationDoesntMatch } : new FormValidationErrorCodes[0],
            };
            (response.EmailErrorMessages, response.PasswordErrorMessages, response.ConfirmationPasswordErrorMessages) =
                (Messages(response.EmailErrors), Messages(response.PasswordErrors), Messages(response.ConfirmationPasswordErrors));
            if (response.EmailErrors.Any() || response.PasswordErrors.Any() || response.ConfirmationPasswordErrors.Any())
            {
                (response.Success, response.ErrorCode) = (false, VAILDATION_ERROR);
                return response;
            }

            var account = Add(request.Email.Trim(), request.Password);
            account.User.Language = request.Language.ToString().ToUpperInvariant();
            response.Success = true;
            response.LoginResponse = Login(new WCFLoginRequest { UsernameOrEmail = request.Email, Password = request.Password });
            return response;
        }

        private WCFCheckEmailResponse CheckEmail(WCFCheckEmailRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.Email) || !request.Email.Contains('@'))
                return new WCFCheckEmailResponse
                {
                    ErrorCode = VAILDATION_ERROR, ValidationErrors = new[] { FormValidationErrorCodes.WrongEmailFormat },
                    ValidationErrorMessages = new[] { "The email is not valid." },
                };
            var account = ByEmail(request.Email);
            return new WCFCheckEmailResponse
            {
                Success = true,
                LoginModes = account == null || account.Deleted ? new LoginMode[0] : new[] { account.User.LoginMode },
            };
        }

        /// <summary>An e-mail that an account other than the given one holds is in use.</summary>
        private FormValidationErrorCodes[] EmailInUse(string email, Account self) =>
            !string.IsNullOrWhiteSpace(email) && ByEmail(email) is { } other && other != self
                ? new[] { FormValidationErrorCodes.EmailInUse } : new FormValidationErrorCodes[0];

        /// <summary>Adding or editing a user refuses an e-mail in use as sign-up does. The add and edit forms read
        /// the messages of every field, so each is sent.</summary>
        private bool RefuseTakenEmail(WCFCreateEditUserResponse response, string email, Account self)
        {
            response.EmailErrors = EmailInUse(email, self);
            if (response.EmailErrors.Length == 0) return false;
            response.EmailErrorMessages = Messages(response.EmailErrors);
            response.FirstNameErrorMessages = response.LastNameErrorMessages = response.InternalIdErrorMessages = new string[0];
            response.AssessmentFrequencyErrorMessages = response.TimeZoneErrorMessages = response.UserLanguageErrorMessages = new string[0];
            (response.Success, response.ErrorCode) = (false, VAILDATION_ERROR);
            return true;
        }

        private static void Edit(Account account, WCFCreateEditUserRequestV3 request)
        {
            var user = account.User;
            user.InternalId = request.InternalId;
            user.Language = request.Language.ToString().ToUpperInvariant();
            user.TimeZone = request.TimeZone;
            user.Gender = request.Gender == GenderV2.None ? null : (Gender)((int)request.Gender - 1);
            user.Birthdate = request.Birthdate;
            user.AssessmentFrequency = (AssessmentFrequency)request.AssessmentFrequency;
            user.InitialAssessmentRequired = request.InitialAssessmentRequired;
            (user.PlayingSide, user.Stance) = (request.PlayingSide, request.Stance);
            (user.RangeOfMotionLeft, user.RangeOfMotionRight) = (request.RangeOfMotionLeft, request.RangeOfMotionRight);
            user.AIFeaturePreference = request.AIFeaturePreference;
        }

        /// <summary>The message the screens show for each refused field, one for each of its codes.</summary>
        private static string[] Messages(FormValidationErrorCodes[] codes) => codes?.Select(code => code switch
        {
            FormValidationErrorCodes.FieldRequired => "This field is required.",
            FormValidationErrorCodes.EmailInUse => "An account with this email already exists.",
            FormValidationErrorCodes.WrongEmailFormat => "The email is not valid.",
            FormValidationErrorCodes.ConfirmationDoesntMatch => "The passwords do not match.",
            _ => "This value is not valid.",
        }).ToArray();

        private static WCFLoginResponse FailLogin(LoginResponseCodes code, WCFResponse.ErrorCodes error, string message) =>
            new WCFLoginResponse { Success = false, ResponseCode = code, ErrorCode = error, Message = message };

        private static TResp Fail<TResp>(WCFResponse.ErrorCodes code, string message) where TResp : WCFResponse, new() =>
            new TResp { Success = false, ErrorCode = code, Message = message };

        private static void Refuse(WCFResponse response, WCFResponse.ErrorCodes code, string message) =>
            (response.Success, response.ErrorCode, response.Message) = (false, code, message);

        private static string NewToken() => Guid.NewGuid().ToString("N");
    }
}
