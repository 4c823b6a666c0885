using System;

namespace OBTENEX.Portal.Lib
{
   /// <summary>
   /// This is a temporary class to avoid some errors with the ValvotixApplication
   /// that was created to use a binary system of applications
   /// </summary>
   public static class ValvotixApplications
   {
      /// <summary>
      /// Returns the enum member name, so renaming a member changes the id string.
      /// </summary>
      public static String GetAppIdName(this ValvotixApplication jApp)
      {
         return jApp.ToString();
      }

      /// <summary>
      /// The two Jaltador apps and JinHome are "pc"; every other application is "web".
      /// </summary>
      public static string GetClientType(this ValvotixApplication jApp)
      {
         switch (jApp)
         {
            case ValvotixApplication.JaltadorForWindows:
            case ValvotixApplication.JaltadorInRoom:
            case ValvotixApplication.JinHome:
               return "pc";
            default:
               return "web";
         }
      }

      /// <summary>
      /// Portal, PortalTelmeVia and TelmeVia give "clinician"; all others, including
      /// TelmeVia_SYRIVIO, give "patient".
      /// </summary>
      public static string ToRoleStringLower(this ValvotixApplication jApp)
      {
         switch (jApp)
         {
            case ValvotixApplication.Portal:
            case ValvotixApplication.PortalTelmeVia:
            case ValvotixApplication.TelmeVia:
               return "clinician";
            
            default:
               return "patient";
         }
      }
   }
}
