/*
 * Drives the admin client list, the modals of a client's menu and the loading curtain by building
 * their components from code and clicking their buttons. Each test starts from a reset engine with
 * the portal's queues held. OpenClientList answers the first client-list request with one client,
 * id 42, and Screen builds a modal that shares the scene's controller, list, menu and error panel.
 * Commands a screen queues are taken with TakeQueued and completed by hand with a status and a
 * reply, and EngineLoop.RunFrames lets coroutines settle before the asserts. The curtain tests
 * count LoadingScreenController.Finished through a handler that Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using General.Configuration;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using TMPro;
using UI.Admin;
using UI.Agenda.Loading;
using UI.Form;
using UI.General;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WCF;
using WCF.Commands;
using Xunit;
using static Activity.Tests.UIScreensTests;

namespace Activity.Tests
{
    /// <summary>
    /// The loading curtain between screens, and the client list's menu: deleting a client, its invitation, its access
    /// and its details. Portal replies are handed to the command the screen queued, as the queue does when the call
    /// returns; the queue's threads are never started, so nothing leaves the machine.
    /// </summary>
    [Collection("Engine")]
    public class UIAgendaAdminTests : IDisposable
    {
        public UIAgendaAdminTests()
        {
            // Reset comes first so that singletons left by an earlier test are gone;
            // HoldPortalQueues then switches off the new portal service, so commands stay queued
            // for TakeQueued instead of being sent.
            UIRig.Reset();
            UIRig.HoldPortalQueues();
        }

        public void Dispose()
        {
            // Unhooked before the reset. Removing a handler that was never added, as in every test
            // that does not call GoHome, leaves the event unchanged.
            LoadingScreenController.Finished -= OnFinished;
            UIRig.Reset();
        }

        // ---- admin: the client list and the modals of a client's menu ----

        private sealed class ClientList
        {
            public AdminController Controller;
            public AdminPatientList List;
            public UserMenu Menu;
            public AdminErrorPanel Errors;
            public TextMeshProUGUI SuccessText;
            /// <summary>
            /// Counts raisings of the controller's OnShowSuccessPanel event, which OpenClientList
            /// hooks.
            /// </summary>
            public int SuccessShown;

            /// <summary>
            /// Reads the list's private row dictionary. Single throws unless there is exactly one
            /// row, which holds because every reload here passes at most the one client.
            /// </summary>
            public AdminPatientButton Row => UIRig.Get<Dictionary<User, AdminPatientButton>>(List, "_patientButtons").Values.Single();
            /// <summary>
            /// Open means the error panel's modal object is active, not the panel itself;
            /// OpenClientList switches that object off at the start.
            /// </summary>
            public bool ErrorOpen => UIRig.Get<UI.General.Modal.Modal>(Errors, "_modal").gameObject.activeSelf;
            /// <summary>
            /// Title and message are joined with ": ", which is the form of every expected error
            /// string here, e.g. "Error: An unexpected error occurred".
            /// </summary>
            public string Error => UIRig.Get<TMP_Text>(Errors, "_title").text + ": " + UIRig.Get<TMP_Text>(Errors, "_message").text;
            /// <summary>
            /// In the failure tests this yes button is the retry: pressing it queues the failed
            /// command again.
            /// </summary>
            public void PressErrorButton() => UIRig.Get<TelmeViaButton>(UIRig.Get<DialogBox>(Errors, "_dialogBox"), "_yesButton").onClick.Invoke();

            /// <summary>A screen of the admin scene, its references to the list, the menu and the error panel those of the scene.</summary>
            public T Screen<T>(Action<GameObject> before = null) where T : Component => Built<T>(before, Controller, List, Menu, Errors);

            /// <summary>The list as the portal returns it after a reload, rows built once the list has settled.</summary>
            public void Reload(params WCFUser[] clients)
            {
                // TakeQueued returns null when nothing is queued, so calling Reload with no
                // pending list request ends in a NullReferenceException on the next line.
                var get = TakeQueued<GetUserListCommand>();
                get.OnComplete(Status.Success, new WCFUserListResponse { UserList = clients });
                // A hundred frames give the list time to settle and build its rows from the reply.
                EngineLoop.RunFrames(100);
            }
        }

        /// <summary>A screen with every reference set, as its prefab holds them; references of the given types are the scene's own.</summary>
        private static T Built<T>(Action<GameObject> before, params object[] shared) where T : Component
        {
            // Works like UIRig.Build but first hands the scene's shared objects to the screen's
            // matching fields, so a modal reports to the same list, menu and error panel.
            var go = new GameObject(typeof(T).Name);
            // Built switched off, so the component's Awake and OnEnable wait until every reference
            // is set and the object is switched on at the end.
            go.SetActive(false);
            // The hook runs before the component is added, e.g. to give the object a Button the
            // screen is then clicked through.
            before?.Invoke(go);
            var screen = go.AddComponent<T>();
            foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                // Matching is by exact runtime type against fields declared on T only: a field
                // typed as a base class or interface, or inherited from a base class, gets nothing
                // here. Null entries are skipped, and the first match wins.
                var same = shared.FirstOrDefault(o => o != null && o.GetType() == field.FieldType);
                if (same != null) field.SetValue(screen, same);
            }

            Placeholder.Fill(screen);
            go.SetActive(true);
            return screen;
        }

        /// <summary>
        /// Id 42 is what every request's ForUserId is checked against. The invited flag sets the
        /// two permissions opposite ways, which the row shows as Invited when true and as
        /// LoginActive when false.
        /// </summary>
        private static WCFUser Client(bool invited = false, string first = "Ann") =>
            new WCFUser { Id = 42, FirstName = first, LastName = "Lee", Email = "ann@example.com", TimeZone = "Europe/Paris", PlayingSide = SimpleSide.Right, CanResendInvite = invited, CanEditCredentials = !invited };

        /// <summary>The admin opens the client list, with one client in it, and the menu of that client's row.</summary>
        private static ClientList OpenClientList(bool invited = false)
        {
            // The signed-in admin is account 7, a different account from the listed client.
            global::GlobalBehaviours.Global.UserSettings.SetLoggedInAndPlayingUser(new User(new WCFUser { Id = 7 }));
            // Built with nothing shared; the controller's list, error panel and success panel come
            // from the placeholder fill and are read back by field name.
            var scene = new ClientList { Controller = Built<AdminController>(null) };
            scene.List = UIRig.Get<AdminPatientList>(scene.Controller, "_patientList");
            // The row prefab is filled as well, so rows made from it have their references.
            Placeholder.Fill(UIRig.Get<AdminPatientButton>(scene.List, "_patientButtonPrefab"));
            scene.Errors = UIRig.Get<AdminErrorPanel>(scene.Controller, "_errorPanel");
            // Starts closed, so ErrorOpen stays false until a failure opens the modal.
            UIRig.Get<UI.General.Modal.Modal>(scene.Errors, "_modal").gameObject.SetActive(false);
            // The success panel's fade group and message text, as in the scene.
            var success = UIRig.Get<SuccessPanel>(scene.Controller, "_successPanel");
            success.gameObject.AddComponent<CanvasGroup>();
            // SuccessText is where the tests read a portal message after the success panel shows.
            scene.SuccessText = new GameObject("Message").AddComponent<TextMeshProUGUI>();
            scene.SuccessText.transform.SetParent(success.transform);
            scene.Controller.OnShowSuccessPanel += () => scene.SuccessShown++;
            // The no-clients message's link is a button in the scene.
            var noClients = UIRig.Get<ClientListErrorMessage>(scene.Controller, "_clientListErrorMessage");
            // The link's button is put on the link text's own object; the retry test clicks it.
            UIRig.Set(noClients, "_linkButton", UIRig.Get<TextMeshProUGUI>(noClients, "_link").gameObject.AddComponent<UI.General.Buttons.EnlargeOnHoverButton>());
            // Two frames let the components run their start code before the first list reply
            // arrives.
            EngineLoop.RunFrames(2);
            // Answers the controller's opening list request with one client, invited or not.
            scene.Reload(Client(invited));

            // The menu gets a RectTransform before its component is added; pointing it at the
            // single row makes every menu action act on client 42.
            scene.Menu = UIRig.Build<UserMenu>(go => go.AddComponent<RectTransform>());
            scene.Menu.SetUserForMenu(scene.Row);
            return scene;
        }

        /// <summary>
        /// Switches a modal off and hands it back, so a test can later assert that a click opened
        /// it.
        /// </summary>
        private static T Closed<T>(T modal) where T : Component
        {
            modal.gameObject.SetActive(false);
            return modal;
        }

        [Fact]
        public void Deleting_a_client_from_the_menu_sends_its_id_and_the_reloaded_list_shows_the_message_once()
        {
            var scene = OpenClientList();
            var delete = scene.Screen<DeleteUser>();
            var modal = Closed(UIRig.Get<UI.General.Modal.Modal>(delete, "_modal"));
            // The Button is added before the option component, and the test clicks the option
            // through that same Button.
            var option = scene.Screen<DeleteUserMenuOption>(go => go.AddComponent<Button>());
            option.transform.SetParent(scene.Menu.transform);
            UIRig.Get<Component>(option, "_highlightImage").gameObject.AddComponent<Canvas>();
            // Points the option at the DeleteUser screen built just above.
            UIRig.Set(option, "deleteUserPanel", delete);
            EngineLoop.RunFrames(2);

            // Clicking the option opens the delete modal; saving then queues DeleteAccountCommand
            // for the menu's client.
            option.GetComponent<Button>().onClick.Invoke();
            Assert.True(modal.gameObject.activeSelf);
            UIRig.Get<Button>(delete, "_saveButton").onClick.Invoke();
            var sent = TakeQueued<DeleteAccountCommand>();
            Assert.Equal(42, UIRig.Get<WCFRequest>(sent, "Request").ForUserId);
            // The blocker stays up while the command waits for its reply.
            var blocker = UIRig.Get<LoadingBlocker>(delete, "_loadingBlocker");
            Assert.True(blocker.gameObject.activeSelf);

            // A success hides the blocker, but the success panel waits for the list to be
            // reloaded.
            sent.OnComplete(Status.Success, new WCFPingResponse { Message = "Client deleted" });
            Assert.False(blocker.gameObject.activeSelf);
            Assert.Equal(0, scene.SuccessShown);
            // The reload returns an empty list, since the client is gone; it is this reload that
            // shows the portal's message, exactly once.
            scene.Reload();
            Assert.Equal((1, "Client deleted"), (scene.SuccessShown, scene.SuccessText.text));
            Assert.False(scene.ErrorOpen);

            // A later reload of the list shows no message again.
            scene.Controller.FilterPatientList("Loading");
            scene.Reload();
            // The count stays at 1, so the message belongs only to the first reload after the
            // delete.
            Assert.Equal(1, scene.SuccessShown);
        }

        [Theory]
        [InlineData(Status.TransientFailure, "Connection error: The server could not be reached. Check your connection and try again.")]
        [InlineData(Status.Failure, "Error: An unexpected error occurred")]
        public void A_failed_delete_shows_its_error_and_the_panel_button_sends_it_again(Status status, string shown)
        {
            var scene = OpenClientList();
            var delete = scene.Screen<DeleteUser>();
            EngineLoop.RunFrames(2);
            // The modal is not opened through the menu here; saving still sends the delete for the
            // menu's client.
            UIRig.Get<Button>(delete, "_saveButton").onClick.Invoke();

            // The error text depends on the status alone: a transient failure gives the connection
            // message, a plain failure the generic one.
            TakeQueued<DeleteAccountCommand>().OnComplete(status, null);
            Assert.Equal((true, shown), (scene.ErrorOpen, scene.Error));
            // A failed delete leaves the list as it was: no reload is asked for.
            Assert.Null(TakeQueued<GetUserListCommand>());

            scene.PressErrorButton();
            Assert.NotNull(TakeQueued<DeleteAccountCommand>());
        }

        [Theory]
        [InlineData(Status.TransientFailure, "Connection error: The server could not be reached. Check your connection and try again.")]
        [InlineData(Status.Failure, "Error: An unexpected error occurred")]
        public void A_failed_deactivation_takes_the_blocker_away_from_its_error_and_the_panel_button_sends_it_again(Status status, string shown)
        {
            var scene = OpenClientList();
            var option = scene.Screen<DeactivateUserAccountMenuOption>(go => go.AddComponent<Button>());
            option.transform.SetParent(scene.Menu.transform);
            UIRig.Get<Component>(option, "_highlightImage").gameObject.AddComponent<Canvas>();
            // The option gets the scene's error panel, so ErrorOpen and Error read what the option
            // shows.
            UIRig.Set(option, "_errorPanel", scene.Errors);
            EngineLoop.RunFrames(2);

            option.GetComponent<Button>().onClick.Invoke();
            // The blocker field is named in lower case on this class.
            var blocker = UIRig.Get<LoadingBlocker>(option, "loadingBlocker");
            Assert.True(blocker.gameObject.activeSelf);
            TakeQueued<DeactivateAccountCommand>().OnComplete(status, null);
            // When the error opens, the blocker is already gone.
            Assert.Equal((true, shown, false), (scene.ErrorOpen, scene.Error, blocker.gameObject.activeSelf));

            scene.PressErrorButton();
            Assert.NotNull(TakeQueued<DeactivateAccountCommand>());
        }

        [Fact]
        public void A_client_list_that_fails_twice_is_asked_for_once_per_click_of_its_retry_link()
        {
            var scene = OpenClientList();
            var message = UIRig.Get<ClientListErrorMessage>(scene.Controller, "_clientListErrorMessage");
            var link = UIRig.Get<UI.General.Buttons.EnlargeOnHoverButton>(message, "_linkButton");

            // Starts a list load. The first request and the one sent by the link both fail
            // transiently, and the error message stays visible.
            scene.Controller.FilterPatientList("Loading");
            TakeQueued<GetUserListCommand>().OnComplete(Status.TransientFailure, null);
            link.onClick.Invoke();
            TakeQueued<GetUserListCommand>().OnComplete(Status.TransientFailure, null);
            Assert.True(message.gameObject.activeSelf);

            // One more click queues exactly one request; the second TakeQueued finding nothing
            // proves no extra request went out.
            link.onClick.Invoke();
            Assert.NotNull(TakeQueued<GetUserListCommand>());
            Assert.Null(TakeQueued<GetUserListCommand>());
        }

        [Fact]
        public void Resending_an_invitation_from_the_list_sends_the_clients_id_and_the_row_takes_the_new_status()
        {
            var scene = OpenClientList(invited: true);
            // The row shows Invited because the client was built with invited set.
            Assert.Equal(AdminPatientButtonTag.TagState.Invited, scene.Row.UserStatus);
            var resend = scene.Screen<ResendInvitation>(go => go.AddComponent<Button>());
            // With this flag set, the resend acts on the menu's client, as the request's id 42
            // below shows.
            UIRig.Set(resend, "_useClientListUser", true);
            resend.transform.SetParent(scene.Menu.transform);
            var popUp = UIRig.Get<InviteClientSuccessPopUp>(resend, "_successPopUp");
            // The pop-up gets its Modal component and starts closed, so the assertion below shows
            // the reply opening it.
            popUp.gameObject.AddComponent<UI.General.Modal.Modal>();
            Closed(popUp);
            EngineLoop.RunFrames(2);

            resend.GetComponent<Button>().onClick.Invoke();
            var sent = TakeQueued<ResendInvitationCommand>();
            Assert.Equal(42, UIRig.Get<WCFResendInvitationRequest>(sent, "Request").ForUserId);
            var blocker = UIRig.Get<LoadingBlocker>(resend, "_loadingBlocker");
            Assert.True(blocker.gameObject.activeSelf);

            // The modified user in the reply is not invited, so the row moves from Invited to
            // LoginActive; the pop-up header reports the resend.
            sent.OnComplete(Status.Success, new WCFPingResponse { ModifiedUser = Client() });
            Assert.False(blocker.gameObject.activeSelf);
            Assert.Equal((true, "The invitation was sent again"), (popUp.gameObject.activeSelf, UIRig.Get<TextMeshProUGUI>(popUp, "_headerText").text));
            Assert.Equal(AdminPatientButtonTag.TagState.LoginActive, scene.Row.UserStatus);
        }

        [Theory]
        [InlineData(Status.Failure, true, false)]
        [InlineData(Status.Failure, false, true)]
        [InlineData(Status.TransientFailure, true, true)]
        public void A_refused_resend_is_only_logged_while_a_lost_one_offers_a_retry(Status status, bool withReply, bool retry)
        {
            // Three cases: a plain failure with a reply opens no error panel; a plain failure
            // without a reply, or a transient failure, opens the panel, and its button sends the
            // resend again. The row stays Invited in every case.
            var scene = OpenClientList(invited: true);
            var resend = scene.Screen<ResendInvitation>(go => go.AddComponent<Button>());
            UIRig.Set(resend, "_useClientListUser", true);
            // The error pop-up is the scene's panel, so ErrorOpen reflects it.
            UIRig.Set(resend, "_errorPopUp", scene.Errors);
            resend.transform.SetParent(scene.Menu.transform);
            EngineLoop.RunFrames(2);
            resend.GetComponent<Button>().onClick.Invoke();

            TakeQueued<ResendInvitationCommand>().OnComplete(status, withReply ? new WCFPingResponse { Message = "Refused" } : null);
            Assert.Equal(retry, scene.ErrorOpen);
            Assert.Equal(AdminPatientButtonTag.TagState.Invited, scene.Row.UserStatus);
            // When no retry is offered, there is no panel button to press.
            if (!retry) return;
            scene.PressErrorButton();
            Assert.NotNull(TakeQueued<ResendInvitationCommand>());
        }

        [Fact]
        public void Cancelling_an_invitation_shows_the_portals_message_and_updates_the_row()
        {
            var scene = OpenClientList(invited: true);
            var cancel = scene.Screen<CancelInvitation>(go => go.AddComponent<Button>());
            UIRig.Set(cancel, "_useClientListUser", true);
            // The cancel shares the controller's success panel, so the portal's message lands in
            // SuccessText.
            UIRig.Set(cancel, "_successPanel", UIRig.Get<SuccessPanel>(scene.Controller, "_successPanel"));
            cancel.transform.SetParent(scene.Menu.transform);
            var cancelled = 0;
            cancel.OnCancelInvitation += () => cancelled++;
            EngineLoop.RunFrames(2);

            cancel.GetComponent<Button>().onClick.Invoke();
            var sent = TakeQueued<CancelInvitationCommand>();
            Assert.Equal(42, UIRig.Get<WCFRequest>(sent, "Request").ForUserId);
            // The modified user carries neither permission, so both flags are false and the row's
            // status becomes None.
            sent.OnComplete(Status.Success, new WCFPingResponse { Message = "Invitation cancelled", ModifiedUser = new WCFUser { Id = 42, FirstName = "Ann", LastName = "Lee" } });

            Assert.Equal((1, "Invitation cancelled", AdminPatientButtonTag.TagState.None), (cancelled, scene.SuccessText.text, scene.Row.UserStatus));
        }

        [Fact]
        public void A_tag_first_shown_by_its_state_writes_the_states_term_to_its_texts_localizer()
        {
            var go = new GameObject("Tag");
            // The tag starts switched off; SetTagState is expected to switch it on.
            go.SetActive(false);
            var tag = go.AddComponent<AdminPatientButtonTag>();
            // _textLocalizer is left out of the fill, so the only Localize the assertion reads is
            // the one added to the text's object.
            Placeholder.Fill(tag, "_textLocalizer");
            var localize = UIRig.Get<TextMeshProUGUI>(tag, "_text").gameObject.AddComponent<I2.Loc.Localize>();

            tag.SetTagState(AdminPatientButtonTag.TagState.Invited);
            Assert.Equal((true, "Admin/UserList/StatusInvited"), (go.activeSelf, localize.Term));
        }

        // ---- admin: access ----

        private static (EditUserAccessSettings access, TextFormField password, TextFormField confirm) OpenPasswordChange(ClientList scene)
        {
            // Returns the access screen and its two password fields once two frames have let it
            // start.
            var access = scene.Screen<EditUserAccessSettings>();
            UIRig.Set(access, "_adminController", scene.Controller);
            EngineLoop.RunFrames(2);
            return (access, UIRig.Get<TextFormField>(access, "_password"), UIRig.Get<TextFormField>(access, "_confirmPassword"));
        }

        [Fact]
        public void Changing_a_clients_password_sends_both_fields_and_a_good_reply_closes_and_updates_the_row()
        {
            // An invited client, so the row starts as Invited and the reply's LoginActive user
            // shows as a change.
            var scene = OpenClientList(invited: true);
            var (access, password, confirm) = OpenPasswordChange(scene);
            password.Value = "Secret1";
            confirm.Value = "Secret1";

            UIRig.Get<Button>(access, "_saveButton").onClick.Invoke();
            var sent = TakeQueued<EditLoginInfoCommand>();
            var request = UIRig.Get<WCFEditLoginInfoRequest>(sent, "Request");
            // Both fields are sent exactly as typed, for client 42.
            Assert.Equal((42, "Secret1", "Secret1"), (request.ForUserId, request.NewPassword, request.NewPasswordConfirm));

            sent.OnComplete(Status.Success, new WCFEditLoginInfoResponse { Message = "Saved", ModifiedUser = Client() });
            // A good reply closes the access screen and shows the portal's message once on the
            // success panel.
            Assert.Equal((false, 1, "Saved"), (access.gameObject.activeSelf, scene.SuccessShown, scene.SuccessText.text));
            Assert.Equal(AdminPatientButtonTag.TagState.LoginActive, scene.Row.UserStatus);
        }

        [Fact]
        public void A_refused_password_shows_the_first_message_by_each_field_and_a_lost_reply_offers_a_retry()
        {
            var scene = OpenClientList();
            var (access, password, confirm) = OpenPasswordChange(scene);
            var save = UIRig.Get<Button>(access, "_saveButton");
            save.onClick.Invoke();
            // Only the first message of each list is shown, under its own field; a refusal with
            // field errors opens no error panel.
            TakeQueued<EditLoginInfoCommand>().OnComplete(Status.Failure, new WCFEditLoginInfoResponse
            {
                PasswordErrorMessages = new[] { "Too short", "Weak" }, ConfirmPasswordErrorMessages = new[] { "Differs" }
            });
            Assert.Equal(("Too short", "Differs"), (UIRig.Get<TMP_Text>(password, "Validator").text, UIRig.Get<TMP_Text>(confirm, "Validator").text));
            Assert.False(scene.ErrorOpen);

            save.onClick.Invoke();
            // A transient failure opens the error panel. Its button resends the change, and the
            // access screen stays open meanwhile.
            TakeQueued<EditLoginInfoCommand>().OnComplete(Status.TransientFailure, null);
            scene.PressErrorButton();
            Assert.NotNull(TakeQueued<EditLoginInfoCommand>());
            Assert.True(access.gameObject.activeSelf);
        }

        private static EnableIndependentAccess OpenInvite(ClientList scene)
        {
            var invite = scene.Screen<EnableIndependentAccess>();
            UIRig.Set(invite, "_useClientListUser", true);
            // The toggle groups, the success pop-up and the modal are set up before the two frames
            // run; Open is called last, after which the email field already holds the client's
            // address.
            GiveToggles(UIRig.Get<Component>(invite, "_stanceToggle"), 2);
            GiveToggles(UIRig.Get<Component>(invite, "_armToggleGroup"), 3);
            GiveToggles(UIRig.Get<Component>(invite, "_initialAssessmentRequired"), 2);
            var popUp = UIRig.Get<InviteClientSuccessPopUp>(invite, "_successPopUp");
            popUp.gameObject.AddComponent<UI.General.Modal.Modal>();
            Closed(popUp);
            Closed(UIRig.Get<UI.General.Modal.Modal>(invite, "_modal"));
            EngineLoop.RunFrames(2);
            invite.Open();
            return invite;
        }

        [Fact]
        public void Inviting_a_client_home_sends_the_email_and_choices_shown_and_a_good_reply_shows_the_invite()
        {
            var scene = OpenClientList();
            var user = scene.Menu.User;
            // The stance is set on the menu's user before the screen opens, and the request
            // carries it as Sitting.
            user.SavedStance = global::General.Globals.SimpleStance.Sitting;
            var invite = OpenInvite(scene);
            var email = UIRig.Get<TextFormField>(invite, "_emailField");
            Assert.Equal("ann@example.com", email.Value);
            var invited = 0;
            invite.OnSuccessfulInvitation += () => invited++;

            // The edited email is sent, not the one the screen filled in.
            email.Value = "ann@home.example";
            UIRig.Get<Button>(invite, "_saveButton").onClick.Invoke();
            var sent = TakeQueued<EnableIndependentAccessCommand>();
            var request = UIRig.Get<WCFEnableIndependentAccessRequestV3>(sent, "Request");
            Assert.Equal(("ann@home.example", 42, SimpleStance.Sitting), (request.Email, request.ForUserId, request.Stance));

            // The reply's user is invited, so the row becomes Invited; the pop-up opens with its
            // header and the event fires once.
            sent.OnComplete(Status.Success, new WCFEnableIndependentAccessResponse { ModifiedUser = Client(invited: true) });
            var popUp = UIRig.Get<InviteClientSuccessPopUp>(invite, "_successPopUp");
            Assert.Equal((1, true, "The client was invited"), (invited, popUp.gameObject.activeSelf, UIRig.Get<TextMeshProUGUI>(popUp, "_headerText").text));
            Assert.Equal(AdminPatientButtonTag.TagState.Invited, scene.Row.UserStatus);
        }

        [Fact]
        public void An_invite_needs_an_email_and_the_portals_email_error_is_shown_by_the_field()
        {
            var scene = OpenClientList();
            var invite = OpenInvite(scene);
            var email = UIRig.Get<TextFormField>(invite, "_emailField");
            var save = UIRig.Get<Button>(invite, "_saveButton");
            email.Value = "";
            // An empty email is stopped before anything is queued.
            save.onClick.Invoke();
            Assert.Null(TakeQueued<EnableIndependentAccessCommand>());

            email.Value = "taken@example.com";
            save.onClick.Invoke();
            // The portal's email message is shown under the field with an "Error: " prefix, and
            // the success pop-up stays closed.
            TakeQueued<EnableIndependentAccessCommand>().OnComplete(Status.Failure, new WCFEnableIndependentAccessResponse
            {
                EmailErrors = new[] { FormValidationErrorCodes.EmailInUse }, EmailErrorMessages = new[] { "Email in use" }
            });
            Assert.Equal("Error: Email in use", UIRig.Get<TMP_Text>(email, "Validator").text);
            Assert.False(UIRig.Get<InviteClientSuccessPopUp>(invite, "_successPopUp").gameObject.activeSelf);
        }

        [Theory]
        [InlineData(WCFResponse.ErrorCodes.PAID_USER_NOT_PERMITTED, "This client has an active subscription: Has a subscription", false)]
        [InlineData(WCFResponse.ErrorCodes.VAILDATION_ERROR, "Error: An unexpected error occurred", true)]
        public void Home_access_of_a_paying_client_is_not_taken_away_and_other_refusals_offer_a_retry(WCFResponse.ErrorCodes code, string shown, bool retry)
        {
            // Both cases fail with the same reply message. The paid-user code gets its own title
            // and a panel button that sends nothing; the other code shows the generic error, and
            // the button resends.
            var scene = OpenClientList();
            var deactivate = scene.Screen<DeactivateIndependentAccess>();
            EngineLoop.RunFrames(2);
            UIRig.Get<Button>(deactivate, "_saveButton").onClick.Invoke();
            var sent = TakeQueued<DeactivateIndependentAccessCommand>();
            Assert.Equal(42, UIRig.Get<WCFRequest>(sent, "Request").ForUserId);

            sent.OnComplete(Status.Failure, new WCFPingResponse { ErrorCode = code, Message = "Has a subscription" });
            Assert.Equal(shown, scene.Error);
            scene.PressErrorButton();
            Assert.Equal(retry, TakeQueued<DeactivateIndependentAccessCommand>() != null);
        }

        // ---- admin: editing a client ----

        [Fact]
        public void Editing_a_client_opens_with_its_details_sends_the_changes_and_renames_the_row_and_the_portal_refuses_an_email_in_use()
        {
            var scene = OpenClientList();
            // Built switches the screen on. It is switched off again here so the five toggle
            // groups get their toggles, and switching it back on makes the fields show the
            // client's first name and id.
            var edit = scene.Screen<EditUserPanel>(go => go.SetActive(false));
            edit.gameObject.SetActive(false);
            GiveToggles(UIRig.Get<Component>(edit, "_stanceToggle"), 2);
            GiveToggles(UIRig.Get<Component>(edit, "_armToggleGroup"), 3);
            GiveToggles(UIRig.Get<Component>(edit, "_initialAssessmentRequired"), 2);
            GiveToggles(UIRig.Get<Component>(edit, "_romToggleLeft"), 2);
            GiveToggles(UIRig.Get<Component>(edit, "_romToggleRight"), 2);
            edit.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            var first = UIRig.Get<TextFormField>(edit, "_firstNameField");
            Assert.Equal(("Ann", "42"), (first.Value, UIRig.Get<TextFormField>(edit, "_clientIdField").Value));

            // The changed first name is sent with the unchanged last name for client 42.
            first.Value = "Anna";
            UIRig.Get<Button>(edit, "_saveButton").onClick.Invoke();
            var sent = TakeQueued<GetEditUserCommand>();
            var request = UIRig.Get<WCFCreateEditUserRequestV3>(sent, "Request");
            Assert.Equal((42, "Anna", "Lee"), (request.ForUserId, request.FirstName, request.LastName));

            sent.OnComplete(Status.Success, new WCFCreateEditUserResponse { Message = "Saved", ModifiedUser = Client(first: "Anna") });
            // After a good reply, the row takes the new name, the message shows, and the
            // first-name field is emptied.
            Assert.Equal(("Saved", "Anna", ""), (scene.SuccessText.text, scene.Row.User.FirstName, first.Value));

            // A clinician of the portal stand-in gives its client an email that another account holds. Portal calls wait
            // on the main thread's queue, so they are made from another thread, as the portal's queue makes them.
            T OffMainThread<T>(Func<T> call)
            {
                // The call runs on a pool thread while RunUntil keeps the main thread going; the
                // assert's message names the case where no answer came.
                var task = System.Threading.Tasks.Task.Run(call);
                Assert.True(PortalStandInForTests.RunUntil(() => task.IsCompleted), "no answer from the portal");
                return task.Result;
            }
            var accounts = PortalStandInForTests.Portal.Accounts;
            // A fresh clinician with a unique email, from a new Guid, so repeated runs don't
            // collide, and a client with no email that the clinician owns.
            var clinician = accounts.Add($"clinic-{Guid.NewGuid():N}@example.test", "pass", "Clinician");
            var client = accounts.Add(null, null);
            client.OwnerId = clinician.User.Id;
            // Signs in as the clinician and stores the token, so the edit request goes out under
            // that account.
            global::General.Globals.Singleton<global::General.AppSettings>.Instance.ApiToken =
                OffMainThread(() => new WCFLoginRequest { UsernameOrEmail = clinician.User.Email, Password = "pass" }.Login()).Token;
            var email = UIRig.Get<TextFormField>(edit, "_emailField");
            (UIRig.Get<TextFormField>(edit, "_clientIdField").Value, first.Value, email.Value) = (client.User.Id.ToString(), "Anna", clinician.User.Email);
            UIRig.Get<Button>(edit, "_saveButton").onClick.Invoke();
            sent = TakeQueued<GetEditUserCommand>();
            // Execute runs off the main thread; HandleComplete then gets its result on the main
            // thread.
            sent.HandleComplete(OffMainThread(sent.Execute));
            // Waits for the validator to show the portal's refusal. On timeout, the assert message
            // is the validator's actual text.
            Assert.True(PortalStandInForTests.RunUntil(() => UIRig.Get<TMP_Text>(email, "Validator").text == "Error: An account with this email already exists."),
                UIRig.Get<TMP_Text>(email, "Validator").text);
            // The refused change left the client's email unset.
            Assert.Null(client.User.Email);
        }

        // ---- agenda: the loading curtain between screens ----

        private int _finished;
        /// <summary>
        /// Counts LoadingScreenController.Finished raisings; _finished starts at zero for each test
        /// instance.
        /// </summary>
        private void OnFinished() => _finished++;

        /// <summary>
        /// The given scenes, and the game sent home; loads that finish are counted.
        /// </summary>
        private void GoHome(params string[] scenes)
        {
            // Each scene is registered with an empty body, so loading it only switches the active
            // scene.
            foreach (var scene in scenes)
            {
                EngineLoop.RegisterScene(scene, () => { });
            }

            // Subscribed before the scene change, so no finish can be missed.
            LoadingScreenController.Finished += OnFinished;
            global::General.Globals.Singleton<SceneControllers.SceneFlowManager>.Instance.GoToActivitySelectScreen();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Going_home_closes_the_curtain_loads_the_screen_and_opens_once_it_is_ready_or_after_eight_seconds(bool ready)
        {
            GoHome("ActivitySelect");
            var loader = LoadingScreenController.Instance;
            // The load starts at once when going home.
            Assert.True(loader.IsLoading);
            // A second request while loading is ignored.
            loader.LoadSceneSimple("Elsewhere");

            // Sixty frames: the target scene is active and the curtain fully closed, but the load
            // has not finished and the loader still exists.
            EngineLoop.RunFrames(60);
            Assert.Equal("ActivitySelect", SceneManager.GetActiveScene().name);
            Assert.True(UIRig.Get<LoadingBackgroundTransition>(loader, "_backgroundTransition").IsFullyClosed);
            // Casting a Unity object to bool gives false once it is destroyed, so true here means
            // the loader still lives.
            Assert.Equal((0, true), (_finished, (bool)LoadingScreenController.Instance));
            if (ready)
            {
                // Reporting full progress with ready set lets the curtain open without waiting for
                // the timeout.
                LoadingScreenController.Instance.SetAdditionalLoadStatus(1f, true);
            }
            else
            {
                // Without the ready signal, 400 more frames still leave the load unfinished.
                EngineLoop.RunFrames(400);
                Assert.Equal((0, true), (_finished, (bool)LoadingScreenController.Instance));
            }

            // Another 60 frames when ready, or 200 when not (660 frames after going home), end the
            // load once and destroy the loader.
            EngineLoop.RunFrames(ready ? 60 : 200);
            Assert.Equal((1, false), (_finished, (bool)LoadingScreenController.Instance));
        }

        [Fact]
        public void Another_scene_taking_over_ends_the_load_without_opening()
        {
            GoHome("ActivitySelect", "AdminScene");
            // Five frames into the load, the admin screen is asked for.
            EngineLoop.RunFrames(5);
            global::General.Globals.Singleton<SceneControllers.SceneFlowManager>.Instance.GoToAdminScreen(saveData: false);
            EngineLoop.RunFrames(120);
            // The admin scene ends up active, Finished is never raised, and the loader is gone.
            Assert.Equal(("AdminScene", 0, false), (SceneManager.GetActiveScene().name, _finished, (bool)LoadingScreenController.Instance));
        }
    }
}
