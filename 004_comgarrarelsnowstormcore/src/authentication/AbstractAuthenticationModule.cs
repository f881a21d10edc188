using System;
using System.Text;
using com.garrarel.snowstorm.core.module;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;

namespace com.garrarel.snowstorm.core.authentication
{
	/// <summary>
	/// Abstract authentication module providing common cryptography methods.
	/// </summary>
	public abstract class AbstractAuthenticationModule : BaseModule
	{
		/// <summary>
		/// Encoding used in the RSA encryption method.
		/// </summary>
		protected Encoding EncryptionEncoding = Encoding.UTF8;

		/// <summary>
		/// Holds the setup RSA cipher engine.
		/// </summary>
		protected IAsymmetricBlockCipher Cipher;

		/// <summary>
		/// Constructor.
		/// </summary>
		protected AbstractAuthenticationModule()
		{
		}

		/// <summary>
		/// Prepares things to encrypt strings using the specified RSA properties.
		/// </summary>
		/// <param name="modulus">RSA Modulus.</param>
		/// <param name="exponent">RSA Exponent.</param>
		/// <param name="modulusRadix">Radix of the modulus.</param>
		/// <param name="exponentRadix">Radix of the exponent.</param>
		protected virtual void SetupRsaEncryption(string modulus, string exponent, int modulusRadix = 16, int exponentRadix = 16)
		{
			// Both values are parsed in the given radix, so with the default of 16 the strings
			// must be hex digits without a prefix.
			BigInteger rsaModulus = new BigInteger(modulus, modulusRadix);
			BigInteger rsaExponent = new BigInteger(exponent, exponentRadix);
			// The false flag marks these as public-key parameters, so this cipher can only encrypt
			// and never decrypt.
			RsaKeyParameters publicKey = new RsaKeyParameters(false, rsaModulus, rsaExponent);
			Cipher = new RsaEngine();
			// Wrapping the raw engine in PKCS#1 padding lowers the input block size below the
			// modulus length and makes each result differ for the same input.
			Cipher = new Pkcs1Encoding(Cipher);
			// Init must come after the padding wrapper so that the wrapper, not only the inner
			// engine, gets the key.
			Cipher.Init(true, publicKey);
		}

		/// <summary>
		/// Encrypts the given string using RSA.
		/// </summary>
		/// <returns>Bytes of the encrypted string.</returns>
		/// <param name="toEncrypt">String to encrypt.</param>
		protected virtual byte[] Encrypt(string toEncrypt)
		{
			// Empty input is rejected here before encoding, so the byte overload's zero-length
			// check is only reached by direct byte callers.
			if (string.IsNullOrEmpty(toEncrypt))
				throw new ArgumentException("Cannot be null or empty.", "toEncrypt");

			var byts = EncryptionEncoding.GetBytes(toEncrypt);
			return Encrypt(byts);
		}

		/// <summary>
		/// Encrypts the given bytes using RSA.
		/// </summary>
		/// <returns>Bytes of the encrypted array.</returns>
		/// <param name="bytes">Bytes to encrypt.</param>
		protected virtual byte[] Encrypt(byte[] bytes)
		{
			if (Cipher == null)
				throw new InvalidOperationException("'SetupRsaEncryption' has not been called.");
			if (bytes == null)
				throw new ArgumentNullException("bytes");
			if (bytes.Length == 0)
				throw new ArgumentOutOfRangeException("bytes", "Cannot be empty.");
			// One block only: input longer than the padded block size is refused, not split, so
			// callers must keep payloads short.
			if (bytes.Length > Cipher.GetInputBlockSize())
				throw new ArgumentOutOfRangeException("bytes", "Cannot be > than 'Cipher.GetInputBlockSize()'.");

			return Cipher.ProcessBlock(bytes, 0, bytes.Length);
		}
	}
}
