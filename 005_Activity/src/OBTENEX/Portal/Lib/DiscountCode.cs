using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// Explicit numbers are part of the contract and should stay fixed.
    /// </summary>
    [DataContract]
    public enum DiscountCode
    {
       /// <summary>
       /// No discount code
       /// </summary>
       [EnumMember] 
       None = 0,
       
       /// <summary>
       /// Discount per order
       /// </summary>
       [EnumMember] 
       PromoPeriod10 = 1,
       
       /// <summary>
       /// Discount code
       /// </summary>
       [EnumMember] 
       PromoCode10 = 2,
       
       /// <summary>
       /// Discount per e-mail
       /// </summary>
       [EnumMember] 
       PromoPeriodEmail10,
       
       /// <summary>
       /// Discount per order with duration of 12 months minimum length. 
       /// 
       /// NOTE: this should replace the "PromoPeriod10" usage later. Created for a B2B client.
       /// </summary>
       [EnumMember] 
       PromoPeriod12 = 4,
       
       /// <summary>
       /// Discount code with duration of 12 months minimum length.
       /// 
       /// NOTE: this should replace the "PromoCode10" usage later. Created for a B2B client.
       /// </summary>
       [EnumMember] 
       PromoCode12 = 5,
       
       /// <summary>
       /// Discount per e-mail with duration of 12 months minimum length.
       /// 
       /// NOTE: this should replace the "PromoPeriodEmail10" usage later. Created for a B2B client.
       /// </summary>
       [EnumMember] 
       PromoPeriodEmail12 = 6
    }
}
