/*
 * Lists the Rom locations: lower, middle, upper and cross.
 */
namespace Activity.General.Rom {
   public enum RomLocation {
      Lower, Middle, Upper, Cross
   }
}
