using System.Linq;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using WCF;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The portal client: how replies become command outcomes, and when a failed call is tried again.
    /// </summary>
    public class PortalTests
    {
        [Theory]
        [InlineData(true, WCFResponse.ErrorCodes.NONE, Status.Success)]
        [InlineData(false, WCFResponse.ErrorCodes.MAINTENANCE, Status.TransientFailure)]
        [InlineData(false, WCFResponse.ErrorCodes.AUTHENTICATION, Status.Failure)]
        [InlineData(false, WCFResponse.ErrorCodes.TOKEN_EXPIRED, Status.Failure)]
        [InlineData(true, WCFResponse.ErrorCodes.MAINTENANCE, Status.Success)]
        public void A_reply_becomes_a_command_status_by_success_then_error_code(bool success, WCFResponse.ErrorCodes code, Status expected)
        {
            var result = new Result(new WCFLoginResponse { Success = success, ErrorCode = code, Message = "m" });

            Assert.Equal(expected, result.Status);
            Assert.Equal(code, result.ErrorCode);
            Assert.Equal("m", result.Message);
        }

        [Fact]
        public void No_reply_is_a_plain_failure_with_the_error_code()
        {
            var result = new Result((WCFResponse)null);

            Assert.Equal(Status.Failure, result.Status);
            Assert.Equal(WCFResponse.ErrorCodes.ERROR, result.ErrorCode);
        }

        [Fact]
        public void A_login_is_in_maintenance_by_its_error_code_or_its_own_response_code()
        {
            Assert.True(new WCFLoginResponse { ResponseCode = LoginResponseCodes.Maintenance }.IsMaintenance());
            Assert.True(new WCFLoginResponse { ErrorCode = WCFResponse.ErrorCodes.MAINTENANCE }.IsMaintenance());
            Assert.False(new WCFLoginResponse { ResponseCode = LoginResponseCodes.InvalidUsernamePassword }.IsMaintenance());
            Assert.False(((WCFLoginResponse)null).IsMaintenance());

            var signUp = new WCFFullSignUpResponse { LoginResponse = new WCFLoginResponse { ResponseCode = LoginResponseCodes.Maintenance } };
            Assert.True(signUp.IsMaintenance());
            Assert.False(new WCFFullSignUpResponse().IsMaintenance());
        }

        [Fact]
        public void Retries_back_off_to_five_seconds_and_run_out_after_29()
        {
            var retries = new RetryTimeProvider();
            var waits = new System.Collections.Generic.List<float>();
            while (retries.HasRetryRemaining())
            {
                waits.Add(retries.GetRetryTime());
                retries.GoToNextRetryTime();
            }

            Assert.Equal(29, waits.Count);
            Assert.Equal(new[] { .5f, 1, 2, 3, 4, 5 }, waits.GetRange(0, 6));
            Assert.Equal(130.5f, waits.Sum());
            Assert.Equal(RetryTimeProvider.LongRetryTime, retries.GetRetryTime());
        }

        [Fact]
        public void An_unpaid_account_is_not_premium_and_a_trial_only_until_it_expires()
        {
            Assert.False(new InAppPurchase.SubscriptionDetails().IsPremium);
            Assert.False(new InAppPurchase.SubscriptionDetails { Type = ActiveSubscriptionType.Default, Status = PaidSubscriptionStatus.Active }.IsSubscribed);

            var expired = new InAppPurchase.SubscriptionDetails { Type = ActiveSubscriptionType.FreeTrial, ValidTrialExpiry = true, TrialExpiry = System.DateTime.Now.AddMinutes(-1) };
            var running = new InAppPurchase.SubscriptionDetails { Type = ActiveSubscriptionType.FreeTrial, ValidTrialExpiry = true, TrialExpiry = System.DateTime.Now.AddDays(1) };
            Assert.False(expired.IsPremium);
            Assert.True(running.IsPremium);
            Assert.False(running.IsSubscribed);

            Assert.True(new InAppPurchase.SubscriptionDetails { Type = ActiveSubscriptionType.Paid }.IsPremium);
            Assert.True(InAppPurchase.SubscriptionDetails.UnlimitedSubscription.IsSubscribed);
        }
    }
}
