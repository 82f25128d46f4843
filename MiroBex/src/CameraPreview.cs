/*
 * Holds what a camera preview view is created with (room client, camera facing, face-detection
 * flag) plus settable size properties, and builds time-stamped snapshot file names.
 */
using System;

using Xamarin.Forms;
using Base;

using Vclient;

namespace MiroBex
{
    public class CameraPreview : View
    {
        public Util.CameraFacing cameraFacing;
        public RoomClient roomClient;
        public bool faceDetectionMode;

        public int scaledChildHeight { get; set; }
        public int scaledChildWidth { get; set; }

        // Snapshot file extensions
        public const string EXT_PNG = "png";
        public const string EXT_JPG = "jpg";

        public int vidw { get; set; }
        public int vidh { get; set; }

        public CameraPreview(RoomClient aRoomClient,  Util.CameraFacing aCameraFacing, bool aFaceDetectionMode)
        {
            roomClient = aRoomClient;
            cameraFacing = aCameraFacing;
            faceDetectionMode = aFaceDetectionMode;
        }

        /// <summary>
        /// The name is "Snap " plus the local time as abbreviated month, day and year, then 24-hour
        /// time with hyphens, then a dot and ext. The month abbreviation follows the current
        /// culture, and two calls in the same second give the same name.
        /// </summary>
        public static string buildSnapshotFileName(string ext)
        {
            DateTime now = DateTime.Now;

            return String.Format("Snap {0:MMM-dd-yyyy_HH-mm-ss}.{1}", now, ext);
        }
    }
}
