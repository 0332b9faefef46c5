/*
 * Reads a certificate blob from one HKLM registry value and verifies it through
 * CertificateVerifier.SS1_GetAccess against a device MAC address and radio type. The outcome is
 * recorded on a HardwareRestrictionsServer. The AdapterProtocol overload creates the protocol's
 * License when absent and delegates to the main overload. On a successful check, the main overload
 * hands the access info to InitializeCertificate, which either applies restrictions or maps the
 * result to a LicenseState. Exceptions inside the main overload are logged, not rethrown.
 */
using System;
using Microsoft.Win32;
using TalriTro.Certificates;
using TalriTro.Log;

namespace TalriTro.WiCenter.Core
{
    static class CertificateManager
    {
        private const string CertificateRegistryString = "SOFTWARE\\TalriTro\\Certificates\\WiCenter";
        private const string CertificateRegistryName = "Certificate";

        public static void GetCertificate(HardwareRestrictionsServer restrictions, MacAddress deviceAddress, CertificateRadioConstant radioCertType)
        {
            // Declared outside the try so the finally block can close the key on every path.
            RegistryKey registryKey = null;
            Object certificateObject = null;

            CertificateAddress certAddress;
            AccessInfo_t accessInfo = new AccessInfo_t();
            // A placeholder: it is always overwritten by the verifier call or its catch before it
            // is compared.
            CertificateError verificationResults = 0;

            Byte[] certificateData = null;

            try
            {
                // CreateSubKey opens the key or creates it. On a fresh machine the key is empty,
                // GetValue returns null, and State becomes Missing.
                registryKey = Registry.LocalMachine.CreateSubKey(CertificateRegistryString, RegistryKeyPermissionCheck.ReadWriteSubTree);

                certificateObject = registryKey.GetValue(CertificateRegistryName);

                // A missing value (null) or a value of any other registry type fails this test,
                // and State becomes Missing.
                if (certificateObject is Byte[])
                {
                    try
                    {
                        certificateData = (Byte[])certificateObject;

                        certAddress = new CertificateAddress();
                        certAddress.DeviceAddress = deviceAddress.Bytes;
                        certAddress.RadioIdentifer = radioCertType;

                        // A throwing verifier call is turned into CertificateError.Unknown. That
                        // value is not Success, so State then becomes Invalid, not Missing.
                        try
                        {
                            verificationResults = CertificateVerifier.SS1_GetAccess
                            (0, certAddress, null, certificateData, certificateData.Length, out accessInfo);
                        }
                        catch (Exception ex)
                        {
                            Logging.Add(ex);
                            verificationResults = CertificateError.Unknown;
                        }

                        // Only a Success return reaches InitializeCertificate, which checks
                        // accessInfo.RequestResult separately.
                        if (verificationResults == CertificateError.Success)
                        {
                            InitializeCertificate(restrictions,  accessInfo);
                        }
                        else
                        {
                            restrictions.State = LicenseState.Invalid;
                            Logging.Add($"SS1_GetAccess Failed: {verificationResults}", MessageLevel.Critical);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception here, for example a null deviceAddress, is logged and
                        // leaves State as it was.
                        Logging.Add(ex);
                    }
                }
                else
                {
                    restrictions.State = LicenseState.Missing;
                    Logging.Add("Certificate value was not a byte array", MessageLevel.Critical);
                }
            }
            catch (Exception ex)
            {
                // Registry failures are logged and leave State unchanged.
                Logging.Add(ex);
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
        }

        /// <summary>
        /// Creates the protocol's License on first use so the main overload always has an object to
        /// record the outcome on.
        /// </summary>
        public static void GetCertificate( AdapterProtocol adapterProtocol, CertificateRadioConstant radioCertType)
        {
            HardwareRestrictionsServer restrictions = null;

            if(adapterProtocol.License == null)
            {
                adapterProtocol.License = new HardwareRestrictionsServer();
            }

            restrictions = adapterProtocol.License as HardwareRestrictionsServer;

            GetCertificate(restrictions, adapterProtocol.DeviceAddress, radioCertType);
        }

        /// <summary>
        /// Initializes the certificate for use.
        /// </summary>
        internal static void InitializeCertificate(HardwareRestrictionsServer restrictions, AccessInfo_t accessInfo)
        {
            // Only a Success request result applies restrictions. Expired sets IsExpired true and
            // State Expired, Unknown gives Missing, and any other code gives Invalid.
            if (accessInfo.RequestResult == CertificateError.Success)
            {
                restrictions.InitializeRestrictions(accessInfo);
            }
            else
            {
                if (accessInfo.RequestResult == CertificateError.Expired)
                {
                    restrictions.IsExpired = true;
                    restrictions.State = LicenseState.Expired;
                }
                else if (accessInfo.RequestResult == CertificateError.Unknown)
                {
                    restrictions.IsExpired = false;
                    restrictions.State = LicenseState.Missing;
                }
                else
                {
                    restrictions.IsExpired = false;
                    restrictions.State = LicenseState.Invalid;
                }

                Logging.Add($"SS1_GetAccess: Certificate was not valid: {accessInfo.RequestResult}", MessageLevel.Critical);
            }

            // Written on every path, including success, so CertErrorCode always holds the latest
            // request result.
            restrictions.CertErrorCode = accessInfo.RequestResult;

        }
    }
}
