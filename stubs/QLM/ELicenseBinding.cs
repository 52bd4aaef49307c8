// Stand-in for QlmLicenseLib.ELicenseBinding (Quick License Manager SDK): the binding kind passed to validation.
namespace QlmLicenseLib
{
    public enum ELicenseBinding
    {
    }
}
