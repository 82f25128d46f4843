/*
 * A stub Android implementation of IAgora, registered as the Xamarin.Forms dependency for that
 * interface; its constructor, init and both Dispose methods have empty bodies, so resolving and
 * calling it has no effect.
 */
using System;
using System.Timers;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Base;
using static Base.Util;
using Java.Util.Concurrent;
using MyRoomUtil;
using UVCCameraCommon;
using Vclient;
using Xamarin.Essentials;
using Action = System.Action;
using Color = Android.Graphics.Color;

[assembly: Xamarin.Forms.Dependency(typeof(MiroBex.Droid.Agora))]
namespace MiroBex.Droid
{
    internal class Agora : IAgora, IDisposable
    {
        public Agora() { }
        /// <summary>
        /// The room client passed in is neither stored nor used.
        /// </summary>
        public void init(RoomClient aRoomClient) { }
        protected virtual void Dispose(bool disposing) { }
        public void Dispose() { }
    }
}
