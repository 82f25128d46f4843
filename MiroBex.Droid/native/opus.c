/* opus.c: Opus encoder/decoder handles for OpusCodec.cs (16-bit PCM in/out, via libopus). */
#include <stdlib.h>
#include <string.h>
#include <opus/opus.h>
#include "native.h"

#define MAX_FRAME_SAMPLES 5760	/* 120 ms at 48 kHz, the largest Opus frame */

typedef struct
{
	OpusEncoder *enc;
	int channels;
} MREncoder;

EXPORT void *opusEncoderCreate(int freqSample, int channels, int mode, int frameSize)
{
	int err = 0;
	MREncoder *h = calloc(1, sizeof(MREncoder));
	if (h == NULL)
		return NULL;
	h->enc = opus_encoder_create(freqSample, channels, mode, &err);
	if (err != OPUS_OK || h->enc == NULL)
	{
		free(h);
		return NULL;
	}
	h->channels = channels;
	return h;
}

EXPORT void opusEncoderDestroy(void *handle)
{
	MREncoder *h = handle;
	if (h == NULL)
		return;
	opus_encoder_destroy(h->enc);
	free(h);
}

/* inSize is in bytes of 16-bit PCM (frameSize samples per channel at create); input and output may be the same buffer. Returns the packet size or an Opus error (<0). */
EXPORT int opusEncoderEncode(void *handle, void *inBuf, int inSize, void *outBuf, int outBufMaxSize)
{
	MREncoder *h = handle;
	opus_int16 pcm[MAX_FRAME_SAMPLES * 2];
	int samples;
	if (h == NULL)
		return OPUS_INVALID_STATE;
	samples = inSize / (int)(sizeof(opus_int16) * h->channels);
	if (samples > MAX_FRAME_SAMPLES)
		samples = MAX_FRAME_SAMPLES;
	memcpy(pcm, inBuf, (size_t)samples * h->channels * sizeof(opus_int16));
	return opus_encode(h->enc, pcm, samples, outBuf, outBufMaxSize);
}

EXPORT void *opusDecoderCreate(int fs, int channels)
{
	int err = 0;
	OpusDecoder *dec = opus_decoder_create(fs, channels, &err);
	return err == OPUS_OK ? dec : NULL;
}

EXPORT void opusDecoderDestroy(void *handle)
{
	if (handle != NULL)
		opus_decoder_destroy(handle);
}

/* outFrameMaxSize is in samples per channel; returns the decoded samples per channel or an Opus error (<0). */
EXPORT int opusDecoderDecode(void *handle, void *inFrame, int inFrameSize, void *outFrame, int outFrameMaxSize, int decodeFEC)
{
	if (handle == NULL)
		return OPUS_INVALID_STATE;
	return opus_decode(handle, inFrameSize > 0 ? inFrame : NULL, inFrameSize, outFrame, outFrameMaxSize, decodeFEC);
}
