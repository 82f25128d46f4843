/* aes.c: AesCipher.cs's UDP/P2P message cipher (OpenSSL libcrypto).
 *
 * Scheme (a stand-in server must do the same):
 *   key   = SHA-256(key bytes || secret as 8-byte little-endian int64)   -> AES-256 key
 *   mode  = AES-256-CTR, IV = 4-byte nonce || 12 zero bytes (counter runs big-endian over the whole IV)
 *   The region given is ObjectMsg's [4 reserved bytes][body]. Encrypt writes the nonce (big-endian,
 *   from a per-handle counter started at a random value) into the 4 reserved bytes in clear and
 *   enciphers the body in place; it returns inSize (length kept). Decrypt reads the nonce from the
 *   first 4 bytes, deciphers the rest in place and returns inSize - 4 (the body size); 0 on failure.
 */
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>
#include <openssl/rand.h>
#include "native.h"

typedef struct
{
	unsigned char key[32];
	uint32_t nonce;
} MRAes;

EXPORT void *aesCipherCreate(const unsigned char *key, int len, int64_t secret)
{
	MRAes *h;
	EVP_MD_CTX *md;
	unsigned char s[8];
	int i, ok;
	if (len < 0 || (key == NULL && len > 0))
		return NULL;
	h = calloc(1, sizeof(MRAes));
	md = EVP_MD_CTX_new();
	if (h == NULL || md == NULL)
	{
		free(h);
		EVP_MD_CTX_free(md);
		return NULL;
	}
	for (i = 0; i < 8; i++)
		s[i] = (unsigned char)((uint64_t)secret >> (8 * i));
	ok = EVP_DigestInit_ex(md, EVP_sha256(), NULL) == 1
		&& EVP_DigestUpdate(md, key, (size_t)len) == 1
		&& EVP_DigestUpdate(md, s, sizeof(s)) == 1
		&& EVP_DigestFinal_ex(md, h->key, NULL) == 1
		&& RAND_bytes((unsigned char *)&h->nonce, sizeof(h->nonce)) == 1;
	EVP_MD_CTX_free(md);
	if (!ok)
	{
		free(h);
		return NULL;
	}
	return h;
}

EXPORT void aesCipherDestroy(void *handle)
{
	if (handle != NULL)
	{
		OPENSSL_cleanse(handle, sizeof(MRAes));
		free(handle);
	}
}

static int ctr_crypt(MRAes *h, unsigned char *data, int size)
{
	unsigned char iv[16] = { 0 };
	int outl = 0;
	int ok;
	EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
	if (ctx == NULL)
		return 0;
	memcpy(iv, data, 4);
	ok = EVP_EncryptInit_ex(ctx, EVP_aes_256_ctr(), NULL, h->key, iv) == 1
		&& EVP_EncryptUpdate(ctx, data + 4, &outl, data + 4, size - 4) == 1;
	EVP_CIPHER_CTX_free(ctx);
	return ok;
}

EXPORT int aesCipherEncrypt(void *handle, unsigned char *input, int inSize)
{
	MRAes *h = handle;
	uint32_t n;
	if (h == NULL || input == NULL || inSize < 4)
		return 0;
	n = __atomic_fetch_add(&h->nonce, 1, __ATOMIC_RELAXED);
	input[0] = (unsigned char)(n >> 24);
	input[1] = (unsigned char)(n >> 16);
	input[2] = (unsigned char)(n >> 8);
	input[3] = (unsigned char)n;
	return ctr_crypt(h, input, inSize) ? inSize : 0;
}

EXPORT int aesCipherDecrypt(void *handle, unsigned char *input, int inSize)
{
	if (handle == NULL || input == NULL || inSize < 4)
		return 0;
	return ctr_crypt(handle, input, inSize) ? inSize - 4 : 0;
}
