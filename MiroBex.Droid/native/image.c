/* image.c: NV21 <-> 32-bit pixel conversion, 32-bit pixel rotation and the BMP header of a decoded frame. */
#include <string.h>
#include "native.h"

/* NV21 (Y plane, then V,U pairs per 2x2 block) to 32-bit ARGB words (0xAARRGGBB, bytes B,G,R,A in memory). */
EXPORT void N21toARGB(uint8_t *argb, const uint8_t *nv21, int width, int height)
{
	const uint8_t *vu = nv21 + (size_t)width * height;
	int x, y;
	for (y = 0; y < height; y++)
	{
		const uint8_t *yrow = nv21 + (size_t)y * width;
		const uint8_t *vurow = vu + (size_t)(y / 2) * width;
		uint8_t *out = argb + (size_t)y * width * 4;
		for (x = 0; x < width; x++, out += 4)
		{
			const uint8_t *c = vurow + (x / 2) * 2;
			mr_yuv_to_rgb(yrow[x], c[1], c[0], &out[2], &out[1], &out[0]);
			out[3] = 255;
		}
	}
}

/* Turns a 32-bit image clockwise by 0/90/180/270 degrees into dst (sides swapped for 90/270). 0 on success, -1 otherwise. */
EXPORT int RotateARGB(const uint32_t *src_argb, uint32_t *dst_argb, int src_width, int src_height, int degrees)
{
	int dw, dh, dx, dy, sx, sy;
	degrees = mr_norm_degrees(degrees);
	if (src_argb == NULL || dst_argb == NULL || src_width < 1 || src_height < 1 || degrees % 90 != 0)
		return -1;
	dw = (degrees == 90 || degrees == 270) ? src_height : src_width;
	dh = (degrees == 90 || degrees == 270) ? src_width : src_height;
	for (dy = 0; dy < dh; dy++)
	{
		for (dx = 0; dx < dw; dx++)
		{
			mr_rotate_src(degrees, src_width, src_height, dx, dy, &sx, &sy);
			dst_argb[(size_t)dy * dw + dx] = src_argb[(size_t)sy * src_width + sx];
		}
	}
	return 0;
}

/* RGBA_8888 image (bytes R,G,B,A at pixelStride/rowStride) to NV21, BT.601 video range, chroma averaged per 2x2 block. */
EXPORT void Rgba_8888toYuv(const uint8_t *src_rgba, uint8_t *dst_yuv, int width, int height, int pixelStride, int rowStride)
{
	uint8_t *vu = dst_yuv + (size_t)width * height;
	int x, y, i, j;
	for (y = 0; y < height; y++)
	{
		const uint8_t *p = src_rgba + (size_t)y * rowStride;
		for (x = 0; x < width; x++, p += pixelStride)
			dst_yuv[(size_t)y * width + x] = mr_clamp(((66 * p[0] + 129 * p[1] + 25 * p[2] + 128) >> 8) + 16);
	}
	for (y = 0; y + 1 < height; y += 2)
	{
		for (x = 0; x + 1 < width; x += 2)
		{
			int r = 0, g = 0, b = 0;
			uint8_t *c = vu + (size_t)(y / 2) * width + x;
			for (j = 0; j < 2; j++)
			{
				for (i = 0; i < 2; i++)
				{
					const uint8_t *p = src_rgba + (size_t)(y + j) * rowStride + (size_t)(x + i) * pixelStride;
					r += p[0];
					g += p[1];
					b += p[2];
				}
			}
			r /= 4;
			g /= 4;
			b /= 4;
			c[0] = mr_clamp(((112 * r - 94 * g - 18 * b + 128) >> 8) + 128);
			c[1] = mr_clamp(((-38 * r - 74 * g + 112 * b + 128) >> 8) + 128);
		}
	}
}

static void put_le(uint8_t *p, uint32_t v, int n)
{
	int i;
	for (i = 0; i < n; i++)
		p[i] = (uint8_t)(v >> (8 * i));
}

/* Writes a 54-byte BMP file + info header for a top-down (negative height) uncompressed width x height x bpp image; returns 54. */
EXPORT int Write_Decoded_BMP_Header(uint8_t *dpos, int _width, int _height, int _bpp)
{
	uint32_t rowBytes = (uint32_t)((_width * _bpp + 31) / 32 * 4);
	uint32_t imageSize = rowBytes * (uint32_t)_height;
	memset(dpos, 0, 54);
	dpos[0] = 'B';
	dpos[1] = 'M';
	put_le(dpos + 2, 54 + imageSize, 4);	/* file size */
	put_le(dpos + 10, 54, 4);		/* pixel data offset */
	put_le(dpos + 14, 40, 4);		/* info header size */
	put_le(dpos + 18, (uint32_t)_width, 4);
	put_le(dpos + 22, (uint32_t)-_height, 4);
	put_le(dpos + 26, 1, 2);		/* planes */
	put_le(dpos + 28, (uint32_t)_bpp, 2);
	put_le(dpos + 34, imageSize, 4);	/* compression 0 = BI_RGB at 30 */
	put_le(dpos + 38, 2835, 4);		/* 72 dpi */
	put_le(dpos + 42, 2835, 4);
	return 54;
}
