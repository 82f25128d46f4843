/*
 * Keeps one process-wide audio gain, set from a slider value from 0 to 255, and applies it in
 * place to native audio buffers through a native library. Setting SCALE recomputes the gain and
 * the IsScalingNeeded flag, which callers can check before calling adjustAudioScale.
 */
using System;
using System.Runtime.InteropServices;

namespace MiroBex.Droid
{
    class ScaleAudio
    {
        private static int s_curSliderVal = MIDSLIDER;
        private static float s_curScale = 1.0f;
        private static Boolean s_isScalingNeeded = false;

        private const int MAXSLIDER = 255;
        private const float MAXSCALE = 3.0f;
        private const int MIDSLIDER = 128;

        public static int SCALE {
            get { return s_curSliderVal; }

            set
            {
                s_curSliderVal = value;

                // The mapping has two linear pieces: 64 gives 64/128 = 0.5, 128 gives 1.0, and 255
                // gives 1 + 127/128 × 2 ≈ 2.98.
                if (s_curSliderVal <= MIDSLIDER)
                {
                    s_curScale = s_curSliderVal / ((float)MIDSLIDER);
                }
                else
                {
                    s_curScale = 1.0f + (s_curSliderVal - MIDSLIDER) / ((float)MIDSLIDER) * (MAXSCALE - 1.0f);
                }

                // Any gain within 0.01 of 1.0 counts as no change.
                if (Math.Abs(s_curScale - 1.0f) > 0.01)
                {
                    s_isScalingNeeded = true;
                }
                else
                {
                    s_isScalingNeeded = false;
                }
            }
        }

        public static Boolean IsScalingNeeded
        {
            get { return s_isScalingNeeded; }
        }

        [DllImport("MyRoomNativeAndroid")]
        static extern void audioScale(IntPtr audio, int numFrames, float scale);

        public static void adjustAudioScale(Java.Nio.ByteBuffer outputBuffer)
        {
            // The buffer's direct address is passed, so outputBuffer must be a direct buffer; the
            // frame count is always 320, whatever the buffer's size.
            audioScale(outputBuffer.GetDirectBufferAddress(), 320, s_curScale);
        }
    }

}
