/*
 * Serialized subscription type with explicit values 0 to 3: default, free trial, paid, unlimited.
 */
using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
   [DataContract]
   public enum ActiveSubscriptionType
   {
      [EnumMember]
      Default = 0,
      
      [EnumMember]
      FreeTrial = 1,
      
      [EnumMember]
      Paid = 2,
      
      [EnumMember]
      Unlimited = 3
   }
}
