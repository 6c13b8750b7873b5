// Replacement for TwoFactorAuth.Net's TwoFactorAuth (package not served): TOTP secrets and code checks
// (SHA1, 6 digits, 30 second period, one step either side) done by Otp.NET.
using OtpNet;

namespace TwoFactorAuthNet
{
    public class TwoFactorAuth
    {
        private const int Digits = 6;
        private const int Period = 30;

        public string Issuer { get; }

        public TwoFactorAuth(string issuer)
        {
            Issuer = issuer;
        }

        /// <summary>
        /// A new random secret of the given number of bits, Base32 encoded.
        /// </summary>
        public string CreateSecret(int bits = 80)
        {
            return Base32Encoding.ToString(KeyGeneration.GenerateRandomKey((bits + 7) / 8));
        }

        /// <summary>
        /// True when code is the secret's current code or the one a step before or after.
        /// </summary>
        public bool VerifyCode(string secret, string code)
        {
            if (string.IsNullOrWhiteSpace(secret) || string.IsNullOrWhiteSpace(code))
                return false;
            var totp = new Totp(Base32Encoding.ToBytes(secret), Period, OtpHashMode.Sha1, Digits);
            return totp.VerifyTotp(code, out _, new VerificationWindow(1, 1));
        }
    }
}
