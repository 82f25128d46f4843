/*
 * Binds the app to VisionARService and turns the service's callbacks into app events. When the
 * service connects, the connection takes the service from its binder and notifies MainActivity. It
 * then registers a listener that forwards glasses connection to MainActivity and starts the
 * touchpad with a gesture listener. The touchpad listener collects gestures over a 700 ms window
 * and publishes one MessagingCenter message per batch. Priority goes swipe up, then swipe down,
 * then double tap, then single tap.
 */
using Android.OS;
using Android.Content;
using Base;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using IT.Bellelio.Visionar.Visionarservice;

namespace MiroBex.Droid
{
    public class VisionServiceConnection : Java.Lang.Object, IServiceConnection
    {
        VisionARService.VARBinder binder;
        MyRoomVARListener serviceListener;

        public VisionARService VARService;
        public MainActivity mainActivity;

        public VisionServiceConnection(MainActivity m)
        {
            mainActivity = m;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            Logger.DLog("VisionAR Service is started and connected");

            // The cast needs the binder to be the service's own VARBinder object, as it is for a
            // service running in the same process.
            binder = (VisionARService.VARBinder)service;
            VARService = binder.Service;

            // MainActivity is notified after VARService is set but before any listener is
            // registered on it.
            mainActivity.OnVisionServiceConnected();

            serviceListener = new MyRoomVARListener(this);
            VARService.SetVisionARListener(serviceListener);

            Logger.DLog("Starting VisionAR Touchpad Service");

            MyRoomTouchpadListerner td = new MyRoomTouchpadListerner();
            VARService.SetTouchpadListener(td);
            VARService.StartTouchpad();
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // Only the binder is cleared; VARService still references the service after a
            // disconnect.
            binder = null;
        }
    }

    public class MyRoomVARListener : Java.Lang.Object, VisionARService.IVisionARListener
    {
        public VisionServiceConnection varService;
        public MyRoomVARListener(VisionServiceConnection v)
        {
            varService = v;
        }

        void VisionARService.IVisionARListener.OnConnect()
        {
            // Glasses connection is passed to MainActivity; disconnection below is ignored.
            varService.mainActivity.OnVisionARGlassesConnected();
        }

        void VisionARService.IVisionARListener.OnDisconnect()
        {

        }
    }

    public class MyRoomTouchpadListerner : Java.Lang.Object, VisionARService.ITouchpadListener
    {
        /// <summary>
        /// This flag is true while a 700 ms batch is pending. Events that arrive during that time
        /// join the list instead of starting another task.
        /// </summary>
        public bool TouchEventStarted;
        public enum TouchType { SwipeUp,SwipeDown,SingleTap,DoubleTap };
        public List<TouchType> TouchEventList = new List<TouchType>();
        public void OnKeyChanged(VisionARService.TouchpadEvent ev)
        {
            // SwipeDown maps to itself, and any event other than SingleTap or DoubleTap counts as
            // SwipeUp. Taps are dropped here, so the tap branches below fire only when
            // OnTouchEvent is called directly with a tap.
            if (ev == VisionARService.TouchpadEvent.SwipeDown)
            {
                Logger.DLog("Swipe Down");

                OnTouchEvent(TouchType.SwipeDown);
            }
            else if (ev != VisionARService.TouchpadEvent.SingleTap && ev != VisionARService.TouchpadEvent.DoubleTap)
            {
                Logger.DLog("Swipe Up");
                OnTouchEvent(TouchType.SwipeUp);
            }
        }

        public void OnTouchEvent(TouchType t)
        {
            TouchEventList.Add(t);
            if (TouchEventStarted==false) 
            {
                // The task waits 700 ms and then publishes a single gesture chosen from everything
                // gathered. For example, SwipeDown followed by SwipeUp inside the window sends
                // only VisionARSwipeUp.
                Task.Run(async () =>
                {
                    TouchEventStarted = true;
                    await Task.Delay(700);

                    // Extra events in the batch are only logged; the priority order below decides
                    // which one is sent.
                    if (TouchEventList.Count>1)
                    {
                        Logger.DLog("more than one touch event listed, will ignore extras");
                    }

                    if (TouchEventList.Contains(TouchType.SwipeUp))
                    {
                        // Each branch clears the flag and the list before sending, so the next
                        // event starts a new batch.
                        TouchEventStarted = false;
                        TouchEventList.Clear();
                        Xamarin.Forms.MessagingCenter.Send<MiroBex.App>((MiroBex.App)Xamarin.Forms.Application.Current, "VisionARSwipeUp");
                    }
                    else if (TouchEventList.Contains(TouchType.SwipeDown))
                    {
                        TouchEventStarted = false;
                        TouchEventList.Clear();
                        Xamarin.Forms.MessagingCenter.Send<MiroBex.App>((MiroBex.App)Xamarin.Forms.Application.Current, "VisionARSwipeDown");
                    }
                    else if (TouchEventList.Contains(TouchType.DoubleTap))
                    {
                        TouchEventStarted = false;
                        TouchEventList.Clear();
                        Xamarin.Forms.MessagingCenter.Send<MiroBex.App>((MiroBex.App)Xamarin.Forms.Application.Current, "VisionARDoubleTap");
                    }
                    else if (TouchEventList.Contains(TouchType.SingleTap))
                    {
                        TouchEventStarted = false;
                        TouchEventList.Clear();
                        Xamarin.Forms.MessagingCenter.Send<MiroBex.App>((MiroBex.App)Xamarin.Forms.Application.Current, "VisionARSingleTap");
                    }
                });
            } else
            {
                Logger.DLog("touch event already started, adding {0} to list", t);
            }
        }
    }
}
