/* vp8.c: VP8 encoder (NV21 camera frames in) and decoder (into an RGBA bitmap) for VP8Codec.cs, via libvpx. */
#include <stdlib.h>
#include <string.h>
#include <vpx/vpx_decoder.h>
#include <vpx/vpx_encoder.h>
#include <vpx/vp8cx.h>
#include <vpx/vp8dx.h>
#include "native.h"

/* ---- decoder ---- */

typedef struct
{
	vpx_codec_ctx_t ctx;
	vpx_codec_iter_t iter;
} MRVp8Dec;

EXPORT void *vp8DecoderCreate(void)
{
	MRVp8Dec *h = calloc(1, sizeof(MRVp8Dec));
	if (h != NULL && vpx_codec_dec_init(&h->ctx, vpx_codec_vp8_dx(), NULL, 0) != VPX_CODEC_OK)
	{
		free(h);
		h = NULL;
	}
	return h;
}

EXPORT void vp8DecoderDestroy(void *handle)
{
	MRVp8Dec *h = handle;
	if (h == NULL)
		return;
	vpx_codec_destroy(&h->ctx);
	free(h);
}

EXPORT void vp8DecoderDecode(void *handle, const uint8_t *pInput, int inputLength)
{
	MRVp8Dec *h = handle;
	if (h == NULL || pInput == NULL || inputLength < 1)
		return;
	vpx_codec_decode(&h->ctx, pInput, (unsigned int)inputLength, NULL, 0);
	h->iter = NULL;
}

EXPORT void vp8DecoderSkipAllFrames(void *handle)
{
	MRVp8Dec *h = handle;
	if (h == NULL)
		return;
	while (vpx_codec_get_frame(&h->ctx, &h->iter) != NULL)
		;
}

/* jnienv is not used off-device; bitmap is an MRBitmap (see native.h). Writes the newest decoded
   frame into the overlapping area of the bitmap as R,G,B,A; returns 1 if a frame was written. */
EXPORT int vp8DecoderGetDecodedFrame(void *handle, void *jnienv, MRBitmap *bitmap)
{
	MRVp8Dec *h = handle;
	vpx_image_t *img = NULL, *next;
	int w, hgt, x, y;
	(void)jnienv;
	if (h == NULL || bitmap == NULL || bitmap->pixels == NULL || bitmap->format != MR_BITMAP_FORMAT_RGBA_8888)
		return 0;
	while ((next = vpx_codec_get_frame(&h->ctx, &h->iter)) != NULL)
		img = next;
	if (img == NULL)
		return 0;
	w = (int)img->d_w < bitmap->width ? (int)img->d_w : bitmap->width;
	hgt = (int)img->d_h < bitmap->height ? (int)img->d_h : bitmap->height;
	for (y = 0; y < hgt; y++)
	{
		const uint8_t *py = img->planes[VPX_PLANE_Y] + (size_t)y * img->stride[VPX_PLANE_Y];
		const uint8_t *pu = img->planes[VPX_PLANE_U] + (size_t)(y / 2) * img->stride[VPX_PLANE_U];
		const uint8_t *pv = img->planes[VPX_PLANE_V] + (size_t)(y / 2) * img->stride[VPX_PLANE_V];
		uint8_t *out = bitmap->pixels + (size_t)y * bitmap->stride;
		for (x = 0; x < w; x++, out += 4)
		{
			mr_yuv_to_rgb(py[x], pu[x / 2], pv[x / 2], &out[0], &out[1], &out[2]);
			out[3] = 255;
		}
	}
	return 1;
}

/* ---- encoder: kfMaxDist in frames, bitRate in kbit/s (libvpx rc_target_bitrate) ---- */

typedef struct
{
	vpx_codec_ctx_t ctx;
	vpx_codec_enc_cfg_t cfg;
	vpx_image_t *img;
	int width;	/* input (camera) size */
	int height;
	int open;
	int64_t pts;
} MRVp8Enc;

/* (Re)opens the codec for an encoded size of w x h */
static int enc_open(MRVp8Enc *h, int w, int hgt)
{
	if (h->open)
	{
		vpx_codec_destroy(&h->ctx);
		vpx_img_free(h->img);
		h->open = 0;
	}
	h->cfg.g_w = (unsigned int)w;
	h->cfg.g_h = (unsigned int)hgt;
	h->img = vpx_img_alloc(NULL, VPX_IMG_FMT_I420, (unsigned int)w, (unsigned int)hgt, 16);
	if (h->img == NULL)
		return 0;
	if (vpx_codec_enc_init(&h->ctx, vpx_codec_vp8_cx(), &h->cfg, 0) != VPX_CODEC_OK)
	{
		vpx_img_free(h->img);
		return 0;
	}
	vpx_codec_control(&h->ctx, VP8E_SET_CPUUSED, -6);
	h->open = 1;
	return 1;
}

EXPORT void *vp8EncoderCreate(int width, int height, int kfMaxDist, int bitRate)
{
	MRVp8Enc *h;
	if (width < 2 || height < 2)
		return NULL;
	h = calloc(1, sizeof(MRVp8Enc));
	if (h == NULL)
		return NULL;
	if (vpx_codec_enc_config_default(vpx_codec_vp8_cx(), &h->cfg, 0) != VPX_CODEC_OK)
	{
		free(h);
		return NULL;
	}
	h->cfg.g_timebase.num = 1;
	h->cfg.g_timebase.den = 30;
	h->cfg.g_lag_in_frames = 0;
	h->cfg.g_error_resilient = VPX_ERROR_RESILIENT_DEFAULT;
	h->cfg.rc_end_usage = VPX_CBR;
	h->cfg.kf_mode = VPX_KF_AUTO;
	h->cfg.kf_max_dist = (unsigned int)kfMaxDist;
	if (bitRate > 0)
		h->cfg.rc_target_bitrate = (unsigned int)bitRate;
	h->width = width;
	h->height = height;
	if (!enc_open(h, width, height))
	{
		free(h);
		return NULL;
	}
	return h;
}

EXPORT void vp8EncoderDestroy(void *handle)
{
	MRVp8Enc *h = handle;
	if (h == NULL)
		return;
	if (h->open)
	{
		vpx_codec_destroy(&h->ctx);
		vpx_img_free(h->img);
	}
	free(h);
}

/* pInput is one NV21 frame of the create size, turned clockwise by rotationAngle before encoding.
   pOutput must hold inSize bytes. Returns size | (key frame ? 1 : 0) << 32; 0 when no frame came out. */
EXPORT int64_t vp8EncoderEncode(void *handle, const uint8_t *pInput, int inSize, uint8_t *pOutput, int forceKeyFrame, int rotationAngle)
{
	MRVp8Enc *h = handle;
	int deg, ew, eh, x, y, sx, sy, key = 0;
	int64_t size = 0;
	const uint8_t *vu;
	const vpx_codec_cx_pkt_t *pkt;
	vpx_codec_iter_t iter = NULL;
	if (h == NULL || pInput == NULL || pOutput == NULL || inSize < h->width * h->height * 3 / 2)
		return 0;
	deg = mr_norm_degrees(rotationAngle);
	if (deg % 90 != 0)
		deg = 0;
	ew = (deg == 90 || deg == 270) ? h->height : h->width;
	eh = (deg == 90 || deg == 270) ? h->width : h->height;
	if ((!h->open || (int)h->cfg.g_w != ew || (int)h->cfg.g_h != eh) && !enc_open(h, ew, eh))
		return 0;

	vu = pInput + (size_t)h->width * h->height;
	for (y = 0; y < eh; y++)
	{
		uint8_t *py = h->img->planes[VPX_PLANE_Y] + (size_t)y * h->img->stride[VPX_PLANE_Y];
		for (x = 0; x < ew; x++)
		{
			mr_rotate_src(deg, h->width, h->height, x, y, &sx, &sy);
			py[x] = pInput[(size_t)sy * h->width + sx];
		}
	}
	for (y = 0; y < eh / 2; y++)
	{
		uint8_t *pu = h->img->planes[VPX_PLANE_U] + (size_t)y * h->img->stride[VPX_PLANE_U];
		uint8_t *pv = h->img->planes[VPX_PLANE_V] + (size_t)y * h->img->stride[VPX_PLANE_V];
		for (x = 0; x < ew / 2; x++)
		{
			const uint8_t *c;
			mr_rotate_src(deg, h->width / 2, h->height / 2, x, y, &sx, &sy);
			c = vu + (size_t)sy * h->width + (size_t)sx * 2;
			pv[x] = c[0];
			pu[x] = c[1];
		}
	}

	if (vpx_codec_encode(&h->ctx, h->img, h->pts++, 1, forceKeyFrame ? VPX_EFLAG_FORCE_KF : 0, VPX_DL_REALTIME) != VPX_CODEC_OK)
		return 0;
	while ((pkt = vpx_codec_get_cx_data(&h->ctx, &iter)) != NULL)
	{
		if (pkt->kind != VPX_CODEC_CX_FRAME_PKT)
			continue;
		if (size + (int64_t)pkt->data.frame.sz > inSize)	/* does not fit the caller's buffer: drop */
			return 0;
		memcpy(pOutput + size, pkt->data.frame.buf, pkt->data.frame.sz);
		size += (int64_t)pkt->data.frame.sz;
		if (pkt->data.frame.flags & VPX_FRAME_IS_KEY)
			key = 1;
	}
	return size | ((int64_t)key << 32);
}
