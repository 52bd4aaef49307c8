// Stand-in for QLM's LicenseValidator (Quick License Manager SDK): no licence can be had, so it always refuses.
namespace QLM
{
    public class LicenseValidator
    {
        private readonly string m_settingsFile;

        public LicenseValidator(string settingsFile)
        {
            m_settingsFile = settingsFile;
        }

        public string CustomData1 { get; set; }
        public string CustomData2 { get; set; }
        public string CustomData3 { get; set; }

        public bool IsEvaluation { get { return false; } }
        public int EvaluationRemainingDays { get { return 0; } }

        public bool ValidateLicenseAtStartup(QlmLicenseLib.ELicenseBinding licenseBinding, ref bool isTrialHasExpired, ref string errorMsg)
        {
            isTrialHasExpired = false;
            errorMsg = "No licence key is activated on this computer (licence settings: " + m_settingsFile + ").";
            return false;
        }
    }
}
