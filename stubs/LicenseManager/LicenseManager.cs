// Stand-in for the licence service's client, which can't be had. It refuses every licence: no
// code, key, setting or date makes a feature licensed.
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace WELNEVEL.NAVIS.Commons
{
    public class LicenseInfo
    {
        public string Name { get; set; }

        public DateTime ValidTill { get; set; }
    }

    public class LicenseManagerResponse
    {
        public string Error { get; set; }
    }

    public class LicenseManager
    {
        private const string REFUSED = "The licence service is not available: the licence is refused.";

        private static readonly LicenseManager _instance = new LicenseManager();

        public static LicenseManager Instance
        {
            get { return _instance; }
        }

        public string LicenseCode { get; private set; }

        public List<LicenseInfo> Features
        {
            get { return new List<LicenseInfo>(); }
        }

        public string FingerPrintProcessorId
        {
            get { return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER"); }
        }

        public string FingerPrintMachineSid
        {
            get
            {
                SecurityIdentifier sid = WindowsIdentity.GetCurrent().User;
                return sid == null || sid.AccountDomainSid == null ? null : sid.AccountDomainSid.Value;
            }
        }

        public bool IsFeatureLicensed(string featureName)
        {
            return false;
        }

        public LicenseManagerResponse RefreshLicense(bool online)
        {
            return new LicenseManagerResponse { Error = REFUSED };
        }

        public void ChangeLicenseCode(string licenseCode)
        {
            LicenseCode = licenseCode;
            throw new InvalidOperationException(REFUSED);
        }

        public void RequestTrialLicense(string email)
        {
            throw new InvalidOperationException(REFUSED);
        }

        public bool RequestRemoveLicence(out string message)
        {
            message = REFUSED;
            return false;
        }

        /// <summary>
        /// Days until an online refresh is due; -1: none is due.
        /// </summary>
        public int NeedRefreshLicense()
        {
            return -1;
        }
    }
}
