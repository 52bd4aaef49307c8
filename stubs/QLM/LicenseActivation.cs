// Stand-in for the QLM SDK's offline activation form (LicenseActivation): no key can be entered, so activation always fails.
namespace Launcher
{
    public class LicenseActivation
    {
        private readonly QLM.LicenseValidator m_validator;

        public LicenseActivation(ref QLM.LicenseValidator validator)
        {
            m_validator = validator;
        }

        public bool? ShowDialog()
        {
            return false;
        }
    }
}
