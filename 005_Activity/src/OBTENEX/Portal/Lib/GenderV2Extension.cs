/*
 * Maps a GenderV2 to Gender by matching member names.
 */
namespace OBTENEX.Portal.Lib
{
   public static class GenderV2Extension
   {
      public static Gender Normalize(this GenderV2 gender)
      {
         switch (gender)
         {
            case GenderV2.Male:
               return Gender.Male;
            case GenderV2.Female:
               return Gender.Female;
            case GenderV2.Other:
               return Gender.Other;
            // None and any out-of-range value fall to Other, since Gender has no None member.
            default:
               return Gender.Other;
         }
      }
   }
}
