/* native.h: shared declarations of libMyRoomNativeAndroid (export macro, off-device bitmap, pixel helpers). */
#ifndef MYROOM_NATIVE_H
#define MYROOM_NATIVE_H

#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

/* What Bitmap.Handle points to off-device (the role of AndroidBitmapInfo + AndroidBitmap_lockPixels):
   stride in bytes per row; format 1 = RGBA_8888 (bytes R,G,B,A), the only one written here. */
typedef struct
{
	int32_t width;
	int32_t height;
	int32_t stride;
	int32_t format;
	uint8_t *pixels;
} MRBitmap;

#define MR_BITMAP_FORMAT_RGBA_8888 1

static inline uint8_t mr_clamp(int v)
{
	return (uint8_t)(v < 0 ? 0 : (v > 255 ? 255 : v));
}

/* BT.601 video range YUV to RGB */
static inline void mr_yuv_to_rgb(int y, int u, int v, uint8_t *r, uint8_t *g, uint8_t *b)
{
	int c = 298 * (y - 16);
	int d = u - 128;
	int e = v - 128;
	*r = mr_clamp((c + 409 * e + 128) >> 8);
	*g = mr_clamp((c - 100 * d - 208 * e + 128) >> 8);
	*b = mr_clamp((c + 516 * d + 128) >> 8);
}

/* Source position of destination pixel (dx,dy) when a w x h image is turned clockwise by degrees (0/90/180/270). */
static inline void mr_rotate_src(int degrees, int w, int h, int dx, int dy, int *sx, int *sy)
{
	switch (degrees)
	{
	case 90: *sx = dy; *sy = h - 1 - dx; break;
	case 180: *sx = w - 1 - dx; *sy = h - 1 - dy; break;
	case 270: *sx = w - 1 - dy; *sy = dx; break;
	default: *sx = dx; *sy = dy; break;
	}
}

static inline int mr_norm_degrees(int degrees)
{
	degrees %= 360;
	return degrees < 0 ? degrees + 360 : degrees;
}

#endif
