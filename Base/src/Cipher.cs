/*
 * ICipher encrypts or decrypts a byte range with the key given to Create, and
 * Cipher.CreateNewInstance supplies implementations.
 */
namespace Base
{
    public interface ICipher
    {
        void Create(byte[] encryptionKey);
        void Destroy();
        int EncryptData(ref byte[] data, int offset, int size);
        int DecryptData(ref byte[] data, int offset, int size);
    }

    public static class Cipher
    {
        public static System.Func<ICipher> CreateNewInstance;
    }
}
