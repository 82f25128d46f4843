/* audio.c: silence test, gain scaling and echo cancelling (speexdsp) of 16-bit mono PCM frames. */
#include <math.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <speex/speex_echo.h>
#include <speex/speex_preprocess.h>
#include "native.h"

/* ---- silence detector: a frame is silent when its RMS level is below -45 dBFS ---- */

#define SILENCE_RMS 184.0	/* 32768 * 10^(-45/20) */

typedef struct
{
	int numFrames;
} MRVad;

EXPORT void *vadCreate(int fs, int numFrames)
{
	MRVad *h;
	if (numFrames < 1)
		return NULL;
	h = malloc(sizeof(MRVad));
	if (h != NULL)
		h->numFrames = numFrames;
	return h;
}

EXPORT void vadDestroy(void *handle)
{
	free(handle);
}

EXPORT int vadIsSilent(void *handle, const int16_t *audio_frame)
{
	MRVad *h = handle;
	double sum = 0;
	int i;
	if (h == NULL || audio_frame == NULL)
		return 1;
	for (i = 0; i < h->numFrames; i++)
		sum += (double)audio_frame[i] * audio_frame[i];
	return sqrt(sum / h->numFrames) < SILENCE_RMS;
}

/* ---- gain ---- */

EXPORT void audioScale(int16_t *audio, int numFrames, float scale)
{
	int i;
	for (i = 0; i < numFrames; i++)
	{
		long v = lrintf(audio[i] * scale);
		audio[i] = (int16_t)(v > 32767 ? 32767 : (v < -32768 ? -32768 : v));
	}
}

/* ---- echo canceller: far-end (played) frames queue up; each near-end (captured) frame is cleaned
   against the oldest queued one. Frames are numSamplesPerFrame samples. ---- */

#define FAR_QUEUE 50

typedef struct
{
	SpeexEchoState *echo;
	SpeexPreprocessState *pre;
	pthread_mutex_t lock;
	int frame;
	int head;
	int count;
	int16_t *far;	/* FAR_QUEUE frames */
} MRAec;

EXPORT void *audioProcessorCreate(int fs, int streamDelayInMsec, int numSamplesPerFrame)
{
	MRAec *h;
	int rate = fs;
	if (numSamplesPerFrame < 1 || fs < 1)
		return NULL;
	h = calloc(1, sizeof(MRAec));
	if (h == NULL)
		return NULL;
	h->frame = numSamplesPerFrame;
	h->far = calloc((size_t)FAR_QUEUE * numSamplesPerFrame, sizeof(int16_t));
	/* the filter covers the stated stream delay plus 100 ms of echo tail */
	h->echo = speex_echo_state_init(numSamplesPerFrame, fs * (streamDelayInMsec + 100) / 1000);
	h->pre = speex_preprocess_state_init(numSamplesPerFrame, fs);
	if (h->far == NULL || h->echo == NULL || h->pre == NULL)
	{
		free(h->far);
		if (h->echo) speex_echo_state_destroy(h->echo);
		if (h->pre) speex_preprocess_state_destroy(h->pre);
		free(h);
		return NULL;
	}
	speex_echo_ctl(h->echo, SPEEX_ECHO_SET_SAMPLING_RATE, &rate);
	speex_preprocess_ctl(h->pre, SPEEX_PREPROCESS_SET_ECHO_STATE, h->echo);
	pthread_mutex_init(&h->lock, NULL);
	return h;
}

EXPORT void audioProcessorDestroy(void *handle)
{
	MRAec *h = handle;
	if (h == NULL)
		return;
	speex_preprocess_state_destroy(h->pre);
	speex_echo_state_destroy(h->echo);
	pthread_mutex_destroy(&h->lock);
	free(h->far);
	free(h);
}

EXPORT void audioProcessorAddFarEnd(void *handle, const int16_t *farend)
{
	MRAec *h = handle;
	if (h == NULL || farend == NULL)
		return;
	pthread_mutex_lock(&h->lock);
	if (h->count == FAR_QUEUE)	/* full: drop the oldest */
	{
		h->head = (h->head + 1) % FAR_QUEUE;
		h->count--;
	}
	memcpy(h->far + (size_t)((h->head + h->count) % FAR_QUEUE) * h->frame, farend, h->frame * sizeof(int16_t));
	h->count++;
	pthread_mutex_unlock(&h->lock);
}

/* Returns 1 when outbuf holds the cleaned frame, 0 (outbuf untouched) when no far-end frame is queued. */
EXPORT int audioProcessorAddNearEnd(void *handle, const int16_t *nearend, int16_t *outbuf)
{
	MRAec *h = handle;
	int done = 0;
	if (h == NULL || nearend == NULL || outbuf == NULL)
		return 0;
	pthread_mutex_lock(&h->lock);
	if (h->count > 0)
	{
		speex_echo_cancellation(h->echo, nearend, h->far + (size_t)h->head * h->frame, outbuf);
		speex_preprocess_run(h->pre, outbuf);
		h->head = (h->head + 1) % FAR_QUEUE;
		h->count--;
		done = 1;
	}
	pthread_mutex_unlock(&h->lock);
	return done;
}
