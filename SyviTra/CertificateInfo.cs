/*
 * Plain data holder that pairs an X509Certificate2 with its serial number, subject, issuer, store
 * name and expiry date.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace SyviTra
{
	public class CertificateInfo
	{
		public X509Certificate2 Certificate { get; set; }
		public string SerialNumber { get; set; }
		public string Subject { get; set; }
		public string Issuer { get; set; }
		public string Store { get; set; }
		public DateTime ValidTo { get; set; }

	}
}
