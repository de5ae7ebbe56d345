using System;

namespace UccAPI.Tests
{
   /// <summary>
   /// The soft phone licence of the given users for one test: the UC server stand-in grants it to nobody by itself, so
   /// a test that needs the soft phone grants it with its own UCI message on a connection of each user (as DeskPhone
   /// answers) and takes it back when disposed.
   /// </summary>
   public sealed class SoftPhoneLicense : IDisposable
   {
      private readonly string[] m_loginIds;

      public SoftPhoneLicense(params string[] loginIds)
      {
         m_loginIds = loginIds;
         Set(true);
      }

      public void Dispose()
      {
         Set(false);
      }

      private void Set(bool granted)
      {
         foreach (string loginId in m_loginIds)
         {
            DeskPhone.Send(loginId, $"\"op\":\"softPhoneLicense\",\"args\":[{(granted ? "true" : "false")}]");
         }
      }
   }
}
