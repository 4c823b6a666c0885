/*
 * Sends a single promo code to the portal through SetPromoCode. The constructor wraps the code in
 * a request and fills in the common request items.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to check a promo code is valid.
    /// </summary>
    public class PromoCodeCommand : WebCommand<WCFSetPromoCodeRequest, WCFPingResponse>
    {
        public PromoCodeCommand(string promoCode)
        {
            Request = new WCFSetPromoCodeRequest
            {
                PromoCode = promoCode
            };
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.SetPromoCode();
            return new Result(Response);
        }

        public override string ToString()
        {
            // Only the class name is logged, so the promo code itself never appears in the log
            // output.
            return GetType().Name;
        }
    }
}
