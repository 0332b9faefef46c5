/*
 * HardwareRestrictionsServer is the server-side restrictions object. It starts as Missing, and
 * CertificateManager calls InitializeRestrictions after a successful certificate check to mark it
 * Valid and copy the access flags.
 */
using System;
using TalriTro.Replication;
using TalriTro.Certificates;
using TalriTro.Utility;
using TalriTro.Log;

namespace TalriTro.WiCenter.Core
{
    [ReplicationServerItem]
    class HardwareRestrictionsServer : HardwareRestrictions
    {
        internal HardwareRestrictionsServer()
        {
           State = LicenseState.Missing;
        }

        internal void InitializeRestrictions(AccessInfo_t accessInfo)
        {
            
            State = LicenseState.Valid;
            HasRestrictions = FlagsEnumHelper<CertificateAccessFlags>.IsSet(accessInfo.AccessFlags, CertificateAccessFlags.AF_SOFTWARE_APPLICATION_MAX);

            HasExpirationDate = FlagsEnumHelper<CertificateAccessFlags>.IsSet(accessInfo.AccessFlags, CertificateAccessFlags.AF_SOFTWARE_EMBEDDED_SYSTEM_MAX);
            // If the expiry bytes cannot be converted, the error is logged and ExpirationDate
            // becomes DateTime.MinValue, while HasExpirationDate stays true.
            if (HasExpirationDate)
            {
                try
                {
                    ExpirationDate = new AccessDate_t(accessInfo.AccessFlagsInfo).Time;
                }
                catch (Exception e)
                {
                    Logging.Add(e);
                    ExpirationDate = DateTime.MinValue;
                }
            }
        }
    }
}
