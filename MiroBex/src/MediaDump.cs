/*
 * Saves received video frames, unchanged, into a newly created file whose name carries the frame
 * size and codec. OpenVideo creates the file and resets the counters. WriteHeader appends bytes
 * without counting them. The pointer overload of Write drops frames until a keyframe arrives, then
 * copies each frame out and appends it. Once the frame count passes the limit the file is closed,
 * and every later write returns early until OpenVideo is called again.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using static Base.Util;

namespace MiroBex
{
    public class MediaDump : IDisposable
    {
        BinaryWriter m_w;

        int m_maxFrames = DEFAULT_MAXFRAMES;
        int m_curFrame;

        bool m_isKeyframeReceived;

        public const int DEFAULT_MAXFRAMES = 5;

        #region File I/O

        /// <summary>
        /// Tries suffixes 0, 1, 2 and so on in turn, so with base Video_640x480_ and extension vp8
        /// it creates the first free name among Video_640x480_0.vp8, Video_640x480_1.vp8, and
        /// onward.
        /// </summary>
        static BinaryWriter createUniqueFile(string dir, string fileName, string ext)
        {
            int count = 0;
            for (;;)
            {
                string s = fileName + count.ToString() + "." + ext;
                string path = Path.Combine(dir, s);
                if (!File.Exists(path)) {
                    return new BinaryWriter(new FileStream(path, FileMode.CreateNew));
                }
                count++;
            }
        }

        public void OpenVideo(string dir, int w, int h, MediaCodec codecType, int maxFrames = DEFAULT_MAXFRAMES)
        {
            string base_name = string.Format("Video_{0}x{1}_", w, h);
            
            // MediaCodec = vp8,h264,...
            string ext = codecType.ToString().ToLower().Substring("MC_".Length);
            // The extension is the codec enum name, lowercased, with its first three characters
            // removed, so MC_VP8 gives vp8.
            m_w = createUniqueFile(dir, base_name, ext);

            m_maxFrames = maxFrames;
            m_curFrame = 0;

            // Each new file has to start at a keyframe again, so delta frames arriving before one
            // are dropped.
            m_isKeyframeReceived = false;
        }

        public void Close()
        {
            if (m_w != null) {
                m_w.Close();
                m_w = null;
            }
        }

        void Write(byte[] buf, int size)
        {
            if (m_w == null) {
                return;
            }
            m_w.Write(buf, 0, size);

            // The file closes on the write that pushes the count above the limit, so with
            // maxFrames 5 the sixth counted frame is the last one stored.
            m_curFrame++;
            if (m_curFrame > m_maxFrames) {
                Close();
            }
        }

        public void WriteHeader(byte[] buf, int size)
        {
            if (m_w == null) {
                return;
            }
            m_w.Write(buf, 0, size);
        }

        /// <summary>
        /// WhiteboardCoreからのコールバック専用
        /// 受信したフレームを、そのまま動画ファイルに記録する。
        /// フレームフラグとしては、キーフレーム受信までは破棄し、
        /// それ以降は、フラグを問わず保存する。
        /// </summary>
        /// <param name="ptr">フレームデータ</param>
        /// <param name="size">フレームサイズ</param>
        /// <param name="flag">0=D, 1=K</param>
        public void Write(IntPtr ptr, int size, int flag) {
            if (m_w == null) {
                return;
            }

            if (!m_isKeyframeReceived) {
                if (flag != 1)
                {
                    return;
                }
                m_isKeyframeReceived = true;
            }

            // The frame is copied from unmanaged memory into a managed array because BinaryWriter
            // writes only managed buffers.
            byte[] buf = new byte[size];
            Marshal.Copy(ptr, buf, 0, size);
            Write(buf, size);
        }
        #endregion File I/O

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            // Only the Dispose() path closes the writer; the finalizer passes false and leaves it
            // open.
            if (disposing) {
                Close();
            }
        }

        ~MediaDump() {
          // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
          Dispose(false);
        }

        public void Dispose() {
          // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
          Dispose(true);
          GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support

    }
}
