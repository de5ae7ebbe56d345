namespace Buildcnt
{
   /// <summary>
   /// Assembly and solution version constants
   /// </summary>
   internal struct SBuildCnt
   {
      /// <summary>
      /// CYTEREN assembly version
      /// </summary>
      public const string CYTEREN_ASSEMBLYVERSION = "6.6.0.232";

      /// <summary>
      /// CYTEREN Assembly company
      /// </summary>
      public const string CYTEREN_ASSEMBLY_COMPANY = "CYTEREN GmbH";

      /// <summary>
      /// CYTEREN Assembly copyright
      /// </summary>
      public const string CYTEREN_ASSEMBLY_COPYRIGHT = "Copyright CYTEREN GmbH";

      /// <summary>
      /// CYTEREN Assembly product
      /// </summary>
      public const string CYTEREN_ASSEMBLY_PRODUCT = "CYTEREN UCC Client";

      /// <summary>
      /// CYTEREN Assembly title
      /// </summary>
      public const string CYTEREN_ASSEMBLY_TITLE = "CYTEREN UCC Client";

      /// <summary>
      /// sip user agent
      /// </summary>
      public const string CYTEREN_SIP_USERAGENT = "CYTEREN UCC (win) v{0}";
   };
}
