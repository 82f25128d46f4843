/*
 * Binds the shared RemoteVideoView element to the Android RemoteVideoView: it creates the native
 * view, copies the element's user, stream, codec and size onto it, and subscribes to messages
 * keyed by stream and user so each frame reaches OnVideoFrameMsg. Disposal removes that
 * subscription.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Webkit;
using Java.Lang;

using MiroBex;
using MiroBex.Droid;
using Base;

using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;


[assembly: ExportRenderer(typeof(MiroBex.RemoteVideoView), typeof(RemoteVideoViewRenderer))]
namespace MiroBex.Droid
{
    public class RemoteVideoViewRenderer : ViewRenderer<MiroBex.RemoteVideoView, Droid.RemoteVideoView>
    {
        Droid.RemoteVideoView remoteVideoView;
        string target;

        public RemoteVideoViewRenderer() : base()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<MiroBex.RemoteVideoView> e)
        {
            base.OnElementChanged(e);

            // The native view is created once and kept when the element changes.
            if (Control == null)
            {
                remoteVideoView = new Droid.RemoteVideoView(Context);
                SetNativeControl(remoteVideoView);
            }

            if (e.OldElement != null)
            {
                Logger.DLog(" --- OnElementChanged: OldElement  RemoteVideoViewRenderer-----");
            }
            if (e.NewElement != null)
            {
                Logger.DLog(" --- OnElementChanged: NewElement RemoteVideoViewRenderer -----");
                remoteVideoView.mUserId = e.NewElement.userId;
                remoteVideoView.mStreamId = e.NewElement.streamId ;
                remoteVideoView.codecType = e.NewElement.codecType;
                remoteVideoView.username = e.NewElement.username;

                remoteVideoView.videoW = e.NewElement.w;
                remoteVideoView.videoH = e.NewElement.h;

                // The key is the stream id followed by the user id as decimal text; e.g. stream 3
                // and user 42 give "342".
                target = remoteVideoView.mStreamId.ToString();
                target += remoteVideoView.mUserId.ToString();
                MessagingCenterX.Subscribe<RoomPage, ObjectMsg>(this, target, (RoomPage sender, ObjectMsg arg) => {
                    // Frames are ignored once the native view is disposed or released.
                    if(remoteVideoView != null && remoteVideoView.m_disposed == false)
                    {
                        remoteVideoView.OnVideoFrameMsg(arg);
                    }
                });
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes only if a subscription was made, using the same key.
            if (target != null)
            {
                MessagingCenterX.Unsubscribe<RoomPage, ObjectMsg>(this, target);
            }
            MessagingCenterX.verify(null, this);
            base.Dispose(disposing);
            // Cleared after base disposal so a late frame callback sees null and does nothing.
            remoteVideoView = null;
        }
    }
}
