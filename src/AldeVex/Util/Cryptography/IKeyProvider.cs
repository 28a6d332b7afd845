namespace AldeVex.Util.Cryptography
{
	/// <summary>
	/// Provides a key that can be used to encrypt and decrypt
	/// </summary>
	public interface ICryptoKeyProvider
	{
		/// <summary>
		/// Keys are looked up per algorithm name, so each algorithm can be given a key of its own.
		/// </summary>
		string GetKey(string symmetricAlgorithmName);	 
	}
	
	/// <summary>
	/// Encrypt and decrypt must use the same algorithm and IV, so both sides read them from one
	/// scheme.
	/// </summary>
	public interface ICryptoScheme
	{
		string SymmetricAlgorithmName{get;}
		string InitializationVector{get;}
		string HashAlgorithmName{get;}
		
	}
}
