/*
 * Static string helpers: an XOR transform of each character, and conversion between byte arrays
 * and hexadecimal text without separators.
 */
using System;
using System.Diagnostics;
using System.Text;
public class Crypt
{
    
    public static string SimpleTripleDes(string Data)
    {
        return Data;
    }

    public static string SimpleTripleDesDecrypt(string Data)
    {
        return Data;
    }

    /// <summary>
    /// XOR is its own inverse, so calling this again with the same key restores the text; only the
    /// low 16 bits of key affect each char.
    /// </summary>
    public static string SimpleXOREncryptionDecryption(string data,int key)
    {
        StringBuilder resultBuilder = new StringBuilder(data.Length);
        
        for (int i = 0; i < data.Length; i++)
        {
            char c = data[i];
            c = (char)(c ^ key);
            resultBuilder.Append(c);
        }

        return resultBuilder.ToString();
    }
    public static string ByteArrayToString(byte[] ba)
    {
        string hex = BitConverter.ToString(ba);
        return hex.Replace("-", "");
    }

    /// <summary>
    /// Reads two hex digits per byte, e.g. "0AFF" gives 0x0A, 0xFF; an odd-length string makes the
    /// last Substring throw ArgumentOutOfRangeException.
    /// </summary>
    public static byte[] StringToByteArray(String hex)
    {
        int NumberChars = hex.Length;
        byte[] bytes = new byte[NumberChars / 2];
        for (int i = 0; i < NumberChars; i += 2)
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        return bytes;
    }

    private static void Break()
    {
        Debugger.Break();
    }

}
