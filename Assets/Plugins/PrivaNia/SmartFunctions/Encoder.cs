/*
 * Round-trips strings through Base64 over UTF-8 bytes, so FromBase64 inverts ToBase64; malformed
 * Base64 input makes Convert.FromBase64String throw.
 */
using System;
using System.Text;

namespace Lanneza
{
public static class Encoder
{
	public static string ToBase64(string plainText) 
	{
		byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		return System.Convert.ToBase64String(plainTextBytes);
	}

	public static string FromBase64(string base64EncodedData) 
	{
		byte[] base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
		return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
	}
}
}
