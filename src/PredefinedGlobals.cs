/*
 * Shared constant names for display text and native artifacts, including the DLL name Cer also
 * imports.
 */
namespace com.priverix.bugtale.agent
{
    public class PredefinedGlobals
    {
        public const string COMPANY_NAME = "Nimbuscorp";
        public const string FULL_AGENT_NAME = "Error-Tracking Agent";

        public const string DN_SUP_ARTIFACT_NAME = "DNSup";
        public const string DN_AGENT_DLL_NAME = "DNAgent.dll";
    }
}
