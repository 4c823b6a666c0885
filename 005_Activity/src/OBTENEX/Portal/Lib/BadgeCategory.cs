/*
 * Serialized badge category; only None is numbered, so the rest follow as 1 to 4.
 */
using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
   [DataContract]
   public enum BadgeCategory
   {
      [EnumMember]
      None = 0,
      [EnumMember]
      Legs,
      [EnumMember]
      Arms,
      [EnumMember]
      Core,
      [EnumMember]
      Cognitive
   }
}
