/// <summary>
/// Encrypts the save data kept in PlayerPrefs with EncryptionHelper's AES round trip under the
/// project's key. Text that does not decrypt (empty, damaged or foreign) gives an empty string.
/// </summary>
public static class SimpleEncryption
{
	const string KEY = "CountryCreator.SaveData";

	public static string EncryptString(string _clearText)
	{
		return EncryptionHelper.Encrypt(_clearText ?? string.Empty, KEY);
	}

	public static string DecryptString(string _cipherText)
	{
		if (string.IsNullOrEmpty(_cipherText))
			return string.Empty;
		return EncryptionHelper.Decrypt(_cipherText, KEY);
	}
}
