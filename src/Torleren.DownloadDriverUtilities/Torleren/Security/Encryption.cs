#region Using directives

using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

#endregion

namespace Torleren.Security
{
	/// <summary>
	/// Provides simple encryption/decryption methods.
	/// Note: this class doesn't generate UnauthorizedAccessException
	/// exceptions but may generate UnauthorizedAccessException exception
	/// when you call such methods as Write, Flush and Close from
	/// underlying CryptoStream member. Because of this it is recommended
	/// that you wrap all calls to these methods in the try/catch block.
	/// </summary>
	public class Encryption
	{
        /// <summary>
        /// Both the key and the IV are the ASCII bytes of this constant, so DES needs exactly 8
        /// ASCII characters here. Changing it makes strings encrypted earlier impossible to
        /// decrypt.
        /// </summary>
        private const string CryptoKey = "CHANGEME";

        /// <summary>
		/// This static method encripts an incoming string.
		/// </summary>
		/// <param name="data">String to encript.</param>
		/// <returns>Encripted sring with MIME base64 encoding.</returns>
		public static string EncryptData( string data )
		{
			// check if input string is empty
			if (data.Length == 0)
				return string.Empty;
			string result;
			
			DESCryptoServiceProvider provider = 
				new DESCryptoServiceProvider();
			provider.Key = Encoding.ASCII.GetBytes( Encryption.CryptoKey );
			provider.IV = Encoding.ASCII.GetBytes( Encryption.CryptoKey );

			ICryptoTransform transform = provider.CreateEncryptor();
			MemoryStream memStream = new MemoryStream();
			CryptoStream cryptStream = new CryptoStream(memStream, 
				transform, CryptoStreamMode.Write);
			// The text is encoded as UTF-16, two bytes per character, and DecryptData must decode
			// with the same encoding.
			UnicodeEncoding unicode = new UnicodeEncoding();		
			byte[] strBuff = unicode.GetBytes( data );

			try
			{
				// encript string
				cryptStream.Write( strBuff, 0, strBuff.Length );
			}
			catch (Exception exc)
			{
				throw new Exception(
					"Encryption.Encrypt error: " +
					exc.Message);
			}
			// Writes the final padded block. For example, 3 characters become 6 bytes, are padded
			// to 8, and come out as 12 Base64 characters.
			cryptStream.FlushFinalBlock();
			
			if (memStream.Length == 0)
				result = string.Empty;
			else
			{
				// convert result to MIME base64 encoded string
				byte[] buff = memStream.ToArray();
				result = Convert.ToBase64String( buff, 0, buff.Length );
			}
			// cleanup			
			cryptStream.Close();
			// return encripted base64-encoded string
			return result;
		}

		/// <summary>
		/// This static method decripts an incoming base64-encoded 
		/// string.
		/// </summary>
		/// <param name="data">MIME base64 encoded string to decript.</param>
		/// <returns>Decripted string.</returns>
		public static string DecryptData( string data )
		{
			// check if input string is empty
			if (data.Length == 0)
				return string.Empty;
			string result;
			// convert incoming base64-encoded string to array of wide chars
			char[] strBuff = data.ToCharArray();
			int strLen = strBuff.Length;

			// convert incoming string to base64-encoded array of bytes
			byte[] arrBuff = Convert.FromBase64CharArray( strBuff, 0, strLen );

			DESCryptoServiceProvider provider = 
				new DESCryptoServiceProvider();
			provider.IV = Encoding.ASCII.GetBytes( Encryption.CryptoKey );			
			provider.Key = Encoding.ASCII.GetBytes( Encryption.CryptoKey );

			ICryptoTransform transform = provider.CreateDecryptor();
			MemoryStream memStream = new MemoryStream();
			CryptoStream cryptStream = 
				new CryptoStream(memStream, transform, CryptoStreamMode.Write);

			try
			{
				cryptStream.Write( arrBuff, 0, arrBuff.Length );
			}
			catch (Exception exc)
			{
				throw new Exception(
					"Encryption.Decrypt error: " +
					exc.Message);
			}
			// Strips the padding. A wrong key or corrupted data throws CryptographicException
			// here, also unwrapped.
			cryptStream.FlushFinalBlock();
			
			UnicodeEncoding unicode = new UnicodeEncoding();
			result = unicode.GetString(memStream.ToArray());

			// cleanup			
			cryptStream.Close();
			// return decripted string
			return result;
		}		
	}
}
