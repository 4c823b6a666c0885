/*
 * Serialized AI feature preference; Off is 0, then text only, then text and voice.
 */
using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
   [DataContract]
   public enum AIFeaturePreference
   {
      [EnumMember]
      Off = 0,
      [EnumMember]
      TextOnly = 1,
      [EnumMember]
      TextAndVoice = 2
   }
}
