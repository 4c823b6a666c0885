/*
 * Extensions on form validation codes: ToBool reports whether a code is an error, and
 * FriendlyHttpDescription gives text for two codes only.
 */
namespace OBTENEX.Portal.Lib
{
   public static class FormValidationErrorCodesExtensions
   {
      /// <summary>
      /// Returns false only for None, so true means any validation error; for example, TooShort
      /// gives true.
      /// </summary>
      public static bool ToBool(this FormValidationErrorCodes status)
      {
         switch (status)
         {
            case FormValidationErrorCodes.None:
               return false;
            default:
               return true;
         }
      }
      public static string FriendlyHttpDescription(this FormValidationErrorCodes status)
      {
         switch (status)
         {
            case FormValidationErrorCodes.None: 
               return "Form is valid";
            case FormValidationErrorCodes.FieldRequired:
               return "Field is required";
            // Every other code, such as TooLong or EmailInUse, gets an empty string, so an empty
            // result means no generic text exists.
            default:
               // Additional errors are special cases and not set generally throughout
               // the portal pages
               return "";
         }
      }
   }
}
