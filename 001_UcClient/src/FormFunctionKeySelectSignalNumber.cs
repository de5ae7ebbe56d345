using DevExpress.XtraEditors;

using IO.Swagger.Model;

namespace UcClient
{
   /// <summary>
   /// The choice of a signal number for a function key; it shows numbers as the switch dials them.
   /// </summary>
   public class FormFunctionKeySelectSignalNumber : XtraForm
   {
      /// <summary>
      /// An outside number as "+national local number", an extension as it is; empty without a number.
      /// </summary>
      public static string GetDisplayPhoneNumber(PhoneNumber phoneNumber)
      {
         if (phoneNumber == null)
         {
            return string.Empty;
         }
         if (phoneNumber.Type == PhoneNumber.TypeEnum.EXTERNAL)
         {
            return $"+{phoneNumber.NationalPrefix} {phoneNumber.LocalPrefix} {phoneNumber.Number}";
         }
         return phoneNumber.Number ?? string.Empty;
      }
   }
}
