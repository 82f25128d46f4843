using System;
using System.Collections.Generic;
using Android.Util;
using Android.OS;
using Android.Graphics;
using Android.Hardware.Camera2.Params;

namespace MiroBex.Droid.MRCamera2
{
    internal class Camera2Utils
    {
        public static Size GetDesiredStreamingVideoSize()
        {
            // When large resolution is off, the configured default camera size is used; otherwise
            // a fixed 1280x720 is returned.
            var settings = Vclient.VSettings.load(false);
            var largeResolution = settings.IsVideoLargeResolutionEnabled;

            var portraitWidth = MiroBex.App.m_configSettings.GetDefaultCameraWidth();
            var portraitHeight = MiroBex.App.m_configSettings.GetDefaultCameraHeight();

            if (!largeResolution)
            {
                return new Size(portraitWidth, portraitHeight);
            }

            return new Size(1280, 720);
        }

        /**
         * Given {@code choices} of {@code Size}s supported by a camera and desired width and height
         * chooses the nearest one by the distance of its width and height to the desired ones.
         */
        public static Size FindNearestSizeByLength(Size[] sizes, Size desiredSize)
        {
            // Returns null when sizes is empty; an exact match ends the search at once.
            int minDiff = int.MaxValue;
            Size result = null;
            foreach (Size size in sizes)
            {
                if (size.Width == desiredSize.Width && size.Height == desiredSize.Height)
                {
                    return size;
                }
                int diffWidth = size.Width - desiredSize.Width;
                int diffHeight = size.Height - desiredSize.Height;
                // Squared Euclidean distance, e.g. 1280x720 against desired 1280x960 gives 0 +
                // 240*240 = 57600. Ties keep the earlier size.
                int distance = diffWidth * diffWidth + diffHeight * diffHeight;
                if (distance < minDiff)
                {
                    minDiff = distance;
                    result = size;
                }
            }
            return result;
        }

        /**
         * Given {@code choices} of {@code Size}s choose the smallest one.
         */
        public static Size GetSmallestSizeByArea(List<Size> sizes)
        {
            // On an empty list the int.MaxValue sentinel size is returned, not null, so callers
            // must not take it as a real size.
            Size result = new Size(int.MaxValue, int.MaxValue);
            long minArea = long.MaxValue;
            foreach (Size size in sizes)
            {
                // Width * Height is multiplied in int before widening to long.
                long area = size.Width * size.Height;
                if (area < minArea)
                {
                    result = size;
                    minArea = area;
                }
            }

            return result;
        }

        /*
        * Given {@code choices} of {@code Size}s supported by a camera and get a largest one.
        */
        public static Size GetLargestSizeByArea(Size[] sizes)
        {
            // On an empty array the int.MinValue sentinel size is returned.
            Size result = new Size(int.MinValue, int.MinValue);
            long maxArea = long.MinValue;
            foreach (Size size in sizes)
            {
                long area = size.Width * size.Height;
                if (area > maxArea)
                {
                    result = size;
                    maxArea = area;
                }
            }

            return result;
        }

        /**
         * Given {@code choices} of {@code Size}s supported by a camera, chooses the smallest one whose
         * width and height are at least as large as the respective requested values, and whose aspect
         * ratio matches with the specified value.
         *
         * @param choices     The list of sizes that the camera supports for the intended output class
         * @param width       The minimum desired width
         * @param height      The minimum desired height
         * @param aspectRatio The aspect ratio
         * @return The optimal {@code Size}, or an arbitrary one if none were big enough
         */
        public static Size ChooseOptimalPreviewSize(Size[] choices, int width, int height, Size aspectRatio)
        {
            // Collect the supported resolutions that are at least as big as the preview Surface
            List<Size> bigEnough = new List<Size>();
            int w = aspectRatio.Width;
            int h = aspectRatio.Height;
            foreach (Size option in choices)
            {
                // Integer division makes the ratio test exact only for sizes whose height divides
                // out evenly, e.g. ratio 16:9 with width 1920 needs height 1080. A zero aspect
                // width throws.
                if (option.Height == option.Width * h / w &&
                    option.Width >= width && option.Height >= height)
                {
                    bigEnough.Add(option);
                }
            }

            // Pick the smallest of those, assuming we found any
            if (bigEnough.Count > 0)
            {
                return GetSmallestSizeByArea(bigEnough);
            }
            else
            {
                // Throws when choices is empty.
                return choices[0];
            }
        }

        internal static int FindNearestFrameRangeIndex(Android.Util.Range[] frameRateRanges, int desiredSize)
        {
            // Scans from the end and returns the last range whose lower bound is at most
            // desiredSize, so the result depends on the array order. Falls back to index 0 when
            // none qualifies.
            for (int i = frameRateRanges.Length - 1; i >= 0; i--)
            {
                if ((int)frameRateRanges[i].Lower <= desiredSize) {
                    return i;
                }
            }

            return 0;
        }
    }
}
