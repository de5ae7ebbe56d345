/*
 * Holds compile-time string constants for assembly metadata and a SIP user-agent template whose
 * {0} placeholder takes a version string.
 */
namespace Buildcnt
{
	internal struct SBuildCnt
	{
		public const string CYTEREN_ASSEMBLYVERSION = "6.6.0.232";
		public const string CYTEREN_ASSEMBLY_COMPANY = "CYTEREN GmbH";
		public const string CYTEREN_ASSEMBLY_COPYRIGHT = "Copyright CYTEREN GmbH";
		public const string CYTEREN_ASSEMBLY_PRODUCT = "CYTEREN UCC Client";
		public const string CYTEREN_ASSEMBLY_TITLE = "CYTEREN UCC Client";
		public const string CYTEREN_SIP_USERAGENT = "CYTEREN UCC (win) v{0}";
	}
}
