/*
 * Declares an interface for remediation steps that carry a settable position index.
 */
namespace LanteLor.Models
{
    public interface IRemediationStep
    {
        int Index { get; set; }
    }
}
