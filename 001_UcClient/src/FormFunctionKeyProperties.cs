using System.Collections.Generic;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using IO.Swagger.Model;

using NLog;



namespace UcClient
{
   public partial class FormFunctionKeyProperties : XtraForm
   {
      /// <summary>
      /// One logger shared by all instances of the form.
      /// </summary>
      private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
   }

   /// <summary>
   /// Dummy class that acts as a surrogate for the Account class.
   /// Certain properties of <see cref="FunctionKeyName"/> and <see cref="CallNumber"/>
   /// get overwritten with their common values across the multiselect.
   /// </summary>
   internal class BlfMultiselectionDetails
   {
      internal BlfMultiselectionDetails(string name, Account assignedAccount)
      {
         AssignedAccount = assignedAccount;
         // AssignedAccount is read here, so a null account with an empty or null name throws; a
         // non-empty name never touches the account.
         m_functionKeyName = string.IsNullOrEmpty(name) ? AssignedAccount.DisplayInformation : name;
      }

      internal Account AssignedAccount;
      internal string m_functionKeyName;

      public string FunctionKeyName
      {
         get { return m_functionKeyName; }
         set { m_functionKeyName = value; }
      }

      public string CallNumber
      {
         // Not stored: read from the account on every access, so it follows changes to the
         // account.
         get { return AssignedAccount.PrimaryInternalPhoneNumber; }
      }
   }

   internal class PoMultiselectionDetails
   {
      internal PoMultiselectionDetails(string name, 
                                 string assignedPoNumber)
      {
         PoNumber = assignedPoNumber;
         // Unlike the other details classes, an empty name is kept as is, with no fallback.
         FunctionKeyName = name;
      }

      public string PoNumber { get; set; }
      public string FunctionKeyName { get; set; }
   }

   /// <summary>
   /// Dummy class that acts as a surrogate for the PhoneNumber class.
   /// Certain properties of <see cref="FunctionKeyName"/> and <see cref="FormattedNumber"/>
   /// get overwritten with their common values across the multiselect.
   /// </summary>
   public class SignalNumberMultiselectionDetails
   {
      private PhoneNumber m_assignedPhoneNumber;
      internal string m_functionKeyName;
      private string m_formattedNumber;

      public SignalNumberMultiselectionDetails(string name,
                                 PhoneNumber assignedPhoneNumber)
      {
         // The setter also fills m_formattedNumber, so this assignment must stay before the name
         // fallback below; reversed, an empty name would fall back to null.
         AssignedPhoneNumber    = assignedPhoneNumber;
         m_functionKeyName      = string.IsNullOrEmpty(name) ? m_formattedNumber : name;
      }

      internal PhoneNumber AssignedPhoneNumber
      {
         set
         {
            m_assignedPhoneNumber   = value;
            // The display form is computed once per assignment; later changes inside the same
            // PhoneNumber object are not reflected.
            m_formattedNumber       = FormFunctionKeySelectSignalNumber.GetDisplayPhoneNumber(m_assignedPhoneNumber);
         }
         get { return m_assignedPhoneNumber; }
      }

      public string FunctionKeyName
      {
         get { return m_functionKeyName; }
         set { m_functionKeyName = value; }
      }

      public string FormattedNumber
      {
         get { return m_formattedNumber; }
      }

      public int NumberId
      {
         // A phone number without an Id reports 0 rather than failing.
         get { return m_assignedPhoneNumber.Id.GetValueOrDefault(0); }
      }
   }
}
