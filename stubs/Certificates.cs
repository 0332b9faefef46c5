// Stand-in for the maker's licence verifier (TalriTro.Certificates). It refuses every
// certificate: SS1_GetAccess never returns Success.
using System;

namespace TalriTro.Certificates
{
	/// <summary>Result of a certificate verification.</summary>
	public enum CertificateError
	{
		Success,
		Unknown,
		Expired,
		InvalidCertificate,
		VerifierUnavailable
	}

	/// <summary>Access rights a certificate may grant.</summary>
	[Flags]
	public enum CertificateAccessFlags : uint
	{
		None = 0,
		AF_SOFTWARE_APPLICATION_MAX = 0x0001,
		AF_SOFTWARE_EMBEDDED_SYSTEM_MAX = 0x0002
	}

	/// <summary>Radio kind a certificate is issued for.</summary>
	public enum CertificateRadioConstant
	{
		Unknown,
		Wireless
	}

	/// <summary>Device a certificate is checked against.</summary>
	public class CertificateAddress
	{
		public byte[] DeviceAddress;
		public CertificateRadioConstant RadioIdentifer;
	}

	/// <summary>Outcome of SS1_GetAccess.</summary>
	public struct AccessInfo_t
	{
		public CertificateError RequestResult;
		public CertificateAccessFlags AccessFlags;
		public uint AccessFlagsInfo;
	}

	/// <summary>An expiry date packed as days since 1 January 2000.</summary>
	public struct AccessDate_t
	{
		private readonly uint _days;

		public AccessDate_t(uint days)
		{
			_days = days;
		}

		public DateTime Time
		{
			get { return new DateTime(2000, 1, 1).AddDays(_days); }
		}
	}

	/// <summary>The licence verifier stand-in: no certificate is ever accepted.</summary>
	public static class CertificateVerifier
	{
		public static CertificateError SS1_GetAccess(int flags, CertificateAddress address, byte[] publicKey, byte[] certificate, int length, out AccessInfo_t accessInfo)
		{
			accessInfo = new AccessInfo_t();
			accessInfo.RequestResult = CertificateError.VerifierUnavailable;
			return accessInfo.RequestResult;
		}
	}
}
