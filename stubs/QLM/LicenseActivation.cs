// Stand-in for the QLM SDK's offline activation form (LicenseActivation): no key can be entered, so activation always fails.
namespace Launcher
{
    public class LicenseActivation
    {
        public LicenseActivation(ref QLM.LicenseValidator validator)
        {
        }

        public bool? ShowDialog()
        {
            return false;
        }
    }
}
