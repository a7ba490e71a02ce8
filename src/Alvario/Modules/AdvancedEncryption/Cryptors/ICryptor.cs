namespace Alvario.Modules.AdvancedEncryption.Cryptors
{
    /// <summary>
    /// A cipher the encryption module hands its work on to.
    /// </summary>
    public interface ICryptor
    {
        string EncryptString(string text, string password, bool compressText);

        string DecryptString(string text, string password, bool decompressText);

        byte[] EncryptFile(string filePath, string password);

        byte[] DecryptFile(string filePath, string password);
    }
}
