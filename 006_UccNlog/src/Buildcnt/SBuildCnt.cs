/*
 * Compile-time string constants for the assembly version and legal text, read directly by other
 * code such as the fax plug-in's startup log.
 */
namespace Buildcnt
{
   internal struct SBuildCnt
   {
      // the big one
      public const string CYTEREN_ASSEMBLYVERSION = "6.6.0.232";
      // legal info
      public const string CYTEREN_ASSEMBLY_COMPANY = "CYTEREN GmbH";
      public const string CYTEREN_ASSEMBLY_COPYRIGHT = "Copyright CYTEREN GmbH";
      public const string CYTEREN_ASSEMBLY_PRODUCT = "CYTEREN UCC Client";
      public const string CYTEREN_ASSEMBLY_TITLE = "CYTEREN UCC Client";
      // SIP dienstlich
      public const string CYTEREN_SIP_USERAGENT = "CYTEREN UCC (win) v{0}";
   }
}
