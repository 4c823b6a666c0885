/*
 * Decides, once after a finished round, whether to show a promotional-offer popup or an app store
 * review request, and handles the review popup's buttons. Start runs CheckPopups, which consumes
 * the static RoundFinishedFlag and requires a finished activity today. The promo period then takes
 * priority over the review path. The review path combines hard gates (Apple platform, no likely
 * prior review, install age, request spacing, yearly cap, three distinct play days) with a point
 * score built from today's RPE, total activity time, today's finished count and a near-perfect
 * score. Play history, app settings and user save data are read fresh on every check.
 */
using System;
using System.Linq;
using Activity.Configs;
using General;
using General.Debugging;
using Jaltador.Serializable;
using UnityEngine;
using Globals = General.Globals;

namespace UI.ActivitySelection
{
    public class PostActivityPopupController : MonoBehaviour
    {
        [SerializeField] private AppStoreReviewPopUp _appStoreReviewPopup;
        [SerializeField] private PromoPeriodPopup _promoPeriodPopup;

        /// <summary>
        /// Static, so it outlives any single instance and can be set from outside; CheckPopups
        /// clears it, so popups are considered at most once each time it is set to true.
        /// </summary>
        public static bool RoundFinishedFlag;
     
        /// <summary>
        /// Wrapper over the PlayHistoryManager singleton's results; every history-based criterion
        /// below reads from it.
        /// </summary>
        private global::General.PlayHistory.PlayHistoryData _history;
        private UserAppStateSaveData _userAppStateSaveData;

        private void Awake()
        {
            // Built in Awake so that Start's CheckPopups can already use it.
            _history = new global::General.PlayHistory.PlayHistoryData(Globals.Singleton<global::General.PlayHistory.PlayHistoryManager>.Instance);
            _userAppStateSaveData = new UserAppStateSaveData();
        }

        private void OnEnable()
        {
            // Added on enable and removed on disable, so each handler is attached once while
            // active; Later only hides the popup, while Review goes through ShowApplePrompt.
            _appStoreReviewPopup.LaterButton.OnClick += ClosePopUp;
            _appStoreReviewPopup.ReviewButton.OnClick += ShowApplePrompt;
        }
        
        private void OnDisable()
        {
            _appStoreReviewPopup.LaterButton.OnClick -= ClosePopUp;
            _appStoreReviewPopup.ReviewButton.OnClick -= ShowApplePrompt;
        }

        
        private void Start()
        {
            CheckPopups();
        }

        private void CheckPopups()
        {
            // if activity did not start after exiting the app, don't check for popups bc we are in the middle of our session
            if (!RoundFinishedFlag)
            {
                return;
            }
            
            // Cleared before any early return below, so a round with no finished activity today
            // still uses up the flag.
            RoundFinishedFlag = false;
            
            // First finished result from today's session; null means no finished activity today,
            // and then no popup of either kind is shown.
            var activityCompletedToday = CompletedActivityToday();
            
            if (activityCompletedToday is null) return;

            // The promo check runs before the review path and wins: when it asks for a popup, no
            // review request is made this time.
            var promoPeriodOutput = InAppPurchase.PromoPeriodController.CheckPromoPeriod();
            
            // The diagnostic dump runs only in the debug helper's info mode; it recomputes every
            // criterion and has no effect on the decision.
            if (Globals.Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.DebugHelper.EnableInfoMode)
            {
                LogDebugInfo(activityCompletedToday, promoPeriodOutput);
            }

            if (promoPeriodOutput.ShouldShowPopup)
            {
                ShowPromoPeriodPopup(promoPeriodOutput);
            }
            else if (ShouldRequestReview())
            {
                RequestReview();
            }
        }

        private void LogDebugInfo(HomeResult activityCompletedToday, InAppPurchase.PromoPeriod.Output promoPeriodOutput)
        {
            string[] message = new[]
            {
                "Post Activity Popup status",
                $"Today Activity RPE: {activityCompletedToday?.RPE}",
                $"ShouldRequestReview: {ShouldRequestReview()}",
                $"DaysSinceInstall: {DaysSinceInstall()}",
                $"DaysSinceLastRequest: {DaysSinceLastReviewRequest()}",
                $"CompletedSeparateSessions: {CompletedSeparateSessions()}",
                $"IsOnFreeOrExpiredTrial: {IsOnFreeOrExpiredTrial()}",
                $"IsPastNextSpecialOfferPopupDate: {IsPastNextSpecialOfferPopupDate()}",
                $"CalculatePoints: {CalculatePoints()}",
                $"RpePoints: {RpePoints()}",
                $"TotalActivityTimePoints: {TotalActivityTimePoints()}",
                $"CurrentSessionPoints: {CurrentSessionPoints()}",
                $"BeatHighScorePoints: {BeatHighScorePoints()}",
                $"PromoPeriod: {promoPeriodOutput.Period}",
                $"PromoPeriod.TimeLeft: {promoPeriodOutput.TimeLeft}",
                $"PromoPeriod.ShouldShowPopup: {promoPeriodOutput.ShouldShowPopup}",
            };
            Debug.Log(string.Join("\n", message));
        }
        
        // this method will be updated as we refine the criteria, so the popup is not repetitive or annoying to the user
        private bool ShouldRequestReview()
        {
            // Every gate must pass, and && short-circuits, so the later history scans run only
            // when the earlier gates pass. The last test means a score of at least 2: a JustRight
            // RPE (2) alone qualifies, while VeryEasy or VeryHard (-100) blocks it whatever the
            // other points are (at most 1+2+1).
            var result = ApplicationValvotix.IsApple
                         && NoReviewMadeYet()
                         && DaysSinceInstall() >= 7
                         && DaysSinceLastReviewRequest() >= 7
                         && IsBelowMaxRequestsPerYear()
                         && CompletedSeparateSessions() >= 3
                         && !(CalculatePoints() < 2);
            return result;
        }

        /// <summary>
        /// Records the request twice (portal command and local ReviewRequests list) before showing
        /// anything, so the spacing and yearly-cap checks see it next time. The custom popup
        /// appears on macOS or when the playing user's LastAppleReviewRequest is still its default
        /// value; otherwise ShowApplePrompt is called directly.
        /// </summary>
        private void RequestReview()
        {
            // indicating that the player has already requested a review manually by clicking the "Review" button
            bool haveRequestedReviewPreviously = GlobalBehaviours.Global.UserSettings.PlayingUser.LastAppleReviewRequest != default;
            
            // submitting request of AppleReview via Portal
            Globals.Singleton<WCF.PortalService>.Instance.SetLastReviewCommand();

            // ReviewRequests is replaced by a new list with DateTime.Now appended;
            // IsBelowMaxRequestsPerYear counts these timestamps.
            var appSettings = Globals.Singleton<AppSettings>.Instance;
            
            // add the new review request to the saved list
            appSettings.ReviewRequests = Globals.Singleton<AppSettings>.Instance.ReviewRequests.Concat(new[] { DateTime.Now }).ToList();

            // for Apple Mac we'll show the Customized PopUp with more info
            if (ApplicationValvotix.IsMacOS || !haveRequestedReviewPreviously)
            {
                _appStoreReviewPopup.gameObject.SetActive(true);
            }

            else
            {
                ShowApplePrompt();
            }
        }

        /// <summary>
        /// On iOS this only closes the popup. On a non-iOS macOS build it opens the Mac App Store
        /// write-review page and sets MaybeLeftReview, which makes NoReviewMadeYet false and so
        /// blocks every later review request.
        /// </summary>
        private void ShowApplePrompt()
        {
            var appleNativePopUpWillShow = ApplicationValvotix.IsIOS;
            if (!appleNativePopUpWillShow && ApplicationValvotix.IsMacOS)
            {
                Application.OpenURL("macappstore://itunes.apple.com/app/" + DebugUtils.AppleAppId + "?action=write-review");
                _userAppStateSaveData.SetMaybeLeftReview(true);
            }
            ClosePopUp();
        }
        private void ClosePopUp()
        { 
            _appStoreReviewPopup.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the popup, then stores its PopupIndex as MaxPopupIndexShown and saves the synced
        /// user data.
        /// </summary>
        private void ShowPromoPeriodPopup(InAppPurchase.PromoPeriod.Output promoPeriodOutput)
        {
            _promoPeriodPopup.Show(promoPeriodOutput);
            GlobalBehaviours.Global.SyncedUserSaveData.Data.PromoPeriod.MaxPopupIndexShown = promoPeriodOutput.PopupIndex;
            GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();
        }

        private bool NoReviewMadeYet() => !_userAppStateSaveData.MaybeLeftReview();

        /// <summary>
        /// Whole days, truncated: 6 days 23 hours gives 6, which still fails the &gt;= 7 gate.
        /// </summary>
        private int DaysSinceInstall() => (DateTime.Now - GlobalBehaviours.Global.UserSettings.PlayingUser.StartDate).Days;

        /// <summary>
        /// A never-set LastAppleReviewRequest is default(DateTime), which is DateTime.MinValue, so
        /// the day count is very large and passes the &gt;= 7 gate.
        /// </summary>
        private int DaysSinceLastReviewRequest() => (DateTime.Now - GlobalBehaviours.Global.UserSettings.LoggedInUser.LastAppleReviewRequest).Days;

        /// <summary>
        /// iOS skips the count. Elsewhere it counts stored ReviewRequests whose date falls within
        /// the last year: three such entries return false.
        /// </summary>
        private bool IsBelowMaxRequestsPerYear()
        {
            if (ApplicationValvotix.IsIOS) 
                return true;
            
            var annualReviewRequestsCount = Globals.Singleton<AppSettings>.Instance.ReviewRequests.Count(request => request.Date >= DateTime.Now.AddYears(-1));
            return annualReviewRequestsCount < 3; // Apple has a cap of 3 review requests per year
        }
        
        /// <summary>
        /// Read only by LogDebugInfo.
        /// </summary>
        private bool IsPastNextSpecialOfferPopupDate()
        {
            var nextPopupDate = _userAppStateSaveData.GetNextSpecialOfferPopupDate();
            return DateTime.Now >= nextPopupDate;
        }

        private HomeResult CompletedActivityToday() => _history.GetTodaySessionResults().FirstOrDefault(result => result.IsFinished);
        
        /// <summary>
        /// Counts distinct calendar days with a finished result, not the results themselves: five
        /// finished runs spread over two days give 2.
        /// </summary>
        private int CompletedSeparateSessions()
        {
            var result = _history.GetAllActivityResults()
                                 .Where(result => result.IsFinished)
                                 .Select(result => result.EndTime.Date)
                                 .ToHashSet();

            return result.Count;
        }

        /// <summary>
        /// Read only by LogDebugInfo; true only when the subscription type is FreeTrial, and false
        /// when SubscriptionDetails is null.
        /// </summary>
        private static bool IsOnFreeOrExpiredTrial() 
            => Globals.Singleton<GlobalBehaviours.GlobalBehaviour>.Instance.IAPManager.SubscriptionDetails?.Type == OBTENEX.Portal.Lib.ActiveSubscriptionType.FreeTrial;

        /// <returns>0 - Ask Later, 1 - Maybe, 2 - Do ask</returns>
        private int CalculatePoints() => RpePoints() + TotalActivityTimePoints() + CurrentSessionPoints() + BeatHighScorePoints();
            
        /// <returns>-100 - very easy, very hard, 1 - invalid RPE, easy, hard, 2 - just right</returns>
        private int RpePoints()
        {
            // No result today scores 0. An RPE value outside the listed cases throws
            // ArgumentOutOfRangeException, which propagates out through CalculatePoints.
            var latestResultToday = _history.GetLatestResultToday();
            if (latestResultToday is null)
                return 0;
                
            var result = latestResultToday.RPE switch
                         {
                             RPEValue.InvalidRPE => 1,
                             RPEValue.VeryEasy   => -100,
                             RPEValue.Easy       => 1,
                             RPEValue.JustRight  => 2,
                             RPEValue.Hard       => 1,
                             RPEValue.VeryHard   => -100,
                             0                   => 1,
                             _                   => throw new ArgumentOutOfRangeException()
                         };

            return result;
        }
            

        /// <summary>
        /// Adds each result's TimeToSuccess.Minutes over all of history, finished or not; a sum
        /// below 30 scores 0, otherwise 1.
        /// </summary>
        private int TotalActivityTimePoints()
        {  
            // if the total time of the user's activities played is less than 30 mins, the user should not be requested a review
            var userTotalActivityTime = _history
                                        .GetAllActivityResults()
                                        .Sum(result => result.TimeToSuccess.Minutes);
            
            if (userTotalActivityTime < 30)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Finished results today: three or more score 2, exactly two score 1, fewer score 0.
        /// </summary>
        private int CurrentSessionPoints()
        {
            // the user's current session refers to the activities completed today
            var num = _history.GetTodaySessionResults().Count(result => result.IsFinished);

            return num switch
            {
                >= 3 => 2,
                >= 2 => 1,
                _ => 0
            };
        }

        private int BeatHighScorePoints()
        {
            // Scores 1 only when this module has at least two finished results in all of history
            // and today's latest result has a FiveStarScore of at least 4.95. For example, two
            // finished runs with the latest at 4.96 score 1, and a single run scores 0.
            var latestResult = _history.GetLatestResultToday();
            if (latestResult is null)
                return 0;
            
            // if the user has played this mode at least 3 times, the user should not be factored into the statistics as a "new user"
            var numberOfTimesPlayed = _history.GetAllActivityResults().Count(result => result.IsFinished && result.ModuleType == latestResult.ModuleType);
            if (numberOfTimesPlayed < 2) // not including last attempt
            {
                return 0;
            }

            // an almost perfect selected activity score (score = 4.95, the maximum due to the buffer)
            if (latestResult.FiveStarScore >= 4.95f)
            {
                return 1;
            }

            return 0;
        }
    }
}
