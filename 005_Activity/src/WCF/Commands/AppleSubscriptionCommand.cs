/*
 * Reports an Apple in-app subscription state to the portal. The constructor packs status, plan,
 * renewal date, transaction id, initial-purchase flag and applied discount code into one request.
 * ProcessItem sends it and wraps the WCFPingResponse in a Result, and ToString logs the target
 * user and any error code.
 */
using System;
using OBTENEX.Portal.Lib;

namespace WCF.Commands
{
    using OBTENEX.Portal.Contract.WCFModels;

    public class AppleSubscriptionCommand : WebCommand<WCFAppleSubscriptionRequest, WCFPingResponse>
    {
        public AppleSubscriptionCommand(
            PaidSubscriptionStatus status,
            PaidSubscriptionPlan plan,
            DateTime renewalDate,
            string transactionId,
            bool isInitialPurchase,
            DiscountCode discountCode)
        {
            // ShouldRetry is set before the request is built and is the only retry setting this
            // command changes.
            ShouldRetry = true;
            
            Request = new WCFAppleSubscriptionRequest()
            {
                RenewalDate = renewalDate,
                PaidSubscriptionStatus = status,
                PaidSubscriptionPlan = plan,
                TransactionId = transactionId,
                IsInitialPurchase = isInitialPurchase,
                AppliedDiscountCode = discountCode
            };
            
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.AppleSubscription();
            return new Result(Response);
        }

        public override string ToString()
        {
            var responseError = Response != null ? Response.ErrorCode.ToString() : string.Empty;
            
            return $"AppleSubscription {Request.ForUserId} | {responseError}";
        }
    }
}
