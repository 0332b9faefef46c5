/*
 * HardwareRestrictions holds the license outcome for one device as replicated, persisted
 * properties: state, expiry flags and date, restriction flag, and the raw certificate error.
 * Outside code can only read them. The setters are protected internal, so CertificateManager
 * writes them through HardwareRestrictionsServer.
 */
using System;
using TalriTro.Replication;
using TalriTro.Certificates;

namespace TalriTro.WiCenter.Core
{
    [ReplicationItem("63415D0E-A424-48a8-8F8B-F64B8FDE9190")]
    [ReplicationClientItem]
    public class HardwareRestrictions : ReplicationBase
    {
        /// <summary>
        /// The internal constructor keeps other assemblies from creating instances directly.
        /// </summary>
        internal HardwareRestrictions()
        {
        }

        #region Properties

        [ReplicationProperty(HardwareRestrictionsProperty.State, IsPersistant = true)]
        public LicenseState State
        {
            get { return GetProperty<LicenseState>(HardwareRestrictionsProperty.State); }
            protected internal set { SetProperty(HardwareRestrictionsProperty.State, value); }
        }

        [ReplicationProperty(HardwareRestrictionsProperty.IsExpired, IsPersistant = true)]
        public Boolean IsExpired
        {
            get { return GetProperty<Boolean>(HardwareRestrictionsProperty.IsExpired); }
            protected internal set { SetProperty(HardwareRestrictionsProperty.IsExpired, value); }
        }

        /// <summary>
        /// Meaningful only when HasExpirationDate is true. Otherwise it keeps whatever value it had
        /// before.
        /// </summary>
        [ReplicationProperty(HardwareRestrictionsProperty.ExpirationDate, IsPersistant = true)]
        public DateTime ExpirationDate
        {

            get { return GetProperty<DateTime>(HardwareRestrictionsProperty.ExpirationDate); }
            protected internal set { SetProperty(HardwareRestrictionsProperty.ExpirationDate, value); }
        }

        [ReplicationProperty(HardwareRestrictionsProperty.HasExpirationDate, IsPersistant = true)]
        public Boolean HasExpirationDate
        {
            get { return GetProperty<Boolean>(HardwareRestrictionsProperty.HasExpirationDate); }
            protected internal set { SetProperty(HardwareRestrictionsProperty.HasExpirationDate, value); }
        }

        [ReplicationProperty(HardwareRestrictionsProperty.HasRestrictions, IsPersistant = true)]
        public Boolean HasRestrictions
        {
            get { return GetProperty<Boolean>(HardwareRestrictionsProperty.HasRestrictions); }
            protected internal set { SetProperty(HardwareRestrictionsProperty.HasRestrictions, value); }
        }

        /// <summary>
        /// Holds the verifier's request result, whether it succeeded or failed.
        /// </summary>
        [ReplicationProperty(HardwareRestrictionsProperty.CertErrorCode, IsPersistant = true)]
        public CertificateError CertErrorCode
        {
            get { return GetProperty<CertificateError>(HardwareRestrictionsProperty.CertErrorCode); }
            protected internal set { SetProperty(HardwareRestrictionsProperty.CertErrorCode, value); }
        }

        #endregion
     

        #region Properties


        /// <summary>
        /// The declaration order differs from the property order above. Each property uses its key
        /// by name, so the order here only sets each member's implicit numeric value.
        /// </summary>
        [ReplicationIdentifier("0D148F34-B344-4cf5-B395-6606F06B5650")]
        public enum HardwareRestrictionsProperty
        {
            State,
            ExpirationDate,
            HasExpirationDate,
            IsExpired,
            HasRestrictions,
            CertErrorCode
        }

        #endregion
    }
}
