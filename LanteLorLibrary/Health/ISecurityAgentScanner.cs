using System.Collections.Generic;

namespace LanteLorLibrary.Health
{
    /// <summary>
    /// Finds the security agents on the device.
    /// </summary>
    public interface ISecurityAgentScanner
    {
        /// <summary>The antivirus products Security Center knows that security.agents.json maps.</summary>
        List<SecurityAgent> GetSecurityAgents();
    }
}
