/*
 * Attaches pinch and pan gesture recognizers to one view and turns them into changes of that
 * view's Scale and TranslationX/Y. The scale is kept between the zoom limits, and the translation
 * is kept within bounds derived from the scale, size and anchor. A pinch start clears a
 * five-sample running average of the gesture's scale factor. Each running update then computes a
 * clamped new scale, recomputes the pan limits and pulls the current translation back inside them.
 * A pan start records the starting translation and fixes the limits, and running updates add the
 * scaled total movement. Both gestures share one current-operation field, and while floating mode
 * is set either gesture instead forwards a single tap to the page.
 */
using Base;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

/**
* @file PinchPanHelper.cs
* @brief デジホワとWBの拡大・縮小、パンの機能を共通化する
* デジホワとWBしかこの機能は使わない
* @date Dec 2019, 09
*/

namespace MiroBex
{
	/**
	* PinchPan機能を共通化するヘルパークラス
	* 機能としてはPinch/Panの検出、操作時の画像のスケーリングとトランスレーションが出来る
	*/
	public class PinchPanHelper
    {
        /// <summary>
        /// Page that receives the forwarded tap in floating mode and the screen-capture request
        /// when a pan completes.
        /// </summary>
        private RoomPage m_page;

        /// <summary>
        /// Smooths the per-update pinch scale; it is cleared at each pinch start so samples from an
        /// earlier pinch never mix in.
        /// </summary>
        private readonly ScaleAverager _averager = new ScaleAverager();

        private bool m_isThumbnail;
        private bool m_isFirstTime;

        /// <summary>
        /// Write-only switch: any assignment, even of the same value, re-arms the one-time tap
        /// forwarding, so after setting true only the first gesture update of either kind reaches
        /// the page.
        /// </summary>
        public bool IsFloating
        {
            set
            {
                m_isThumbnail = value;
                m_isFirstTime = true;
            }
        }

        /// <summary>
        /// Translation bounds written by SetPanLimits; a pan uses the values fixed at its start,
        /// while each pinch update rewrites them for the new scale.
        /// </summary>
        private double m_panMinX;
        private double m_panMaxX;
        private double m_panMinY;
        private double m_panMaxY;

        //最大と最小の倍率
        private const double MAXZOOM = 5;	
        private const double MINZOOM = 1;

        private enum Operation
        {
            PINCH = 0,
            PAN = 1
        }

        /// <summary>
        /// Set by whichever gesture started last; running updates of the other gesture return
        /// without effect, so only the most recently started gesture moves the view.
        /// </summary>
        private Operation _currentOperation;

        /// <summary>
        /// Translation at pan start; running updates add the gesture's total offset to these rather
        /// than accumulating per-update deltas.
        /// </summary>
        private double m_panStartX;
        private double m_panStartY;

        /// <summary>
        /// Both recognizers go on the same view, and the handlers cast the sender to View.
        /// IsFloating is assigned false last, so the helper starts in normal mode.
        /// </summary>
        public PinchPanHelper(RoomPage page, View v)
        {
            m_page = page;

            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += (s, e) => OnViewPinched(s, e);
            v.GestureRecognizers.Add(pinch);

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += (s, e) => OnViewPanned(s, e);
            v.GestureRecognizers.Add(pan);

            IsFloating = false;
        }

        /// <summary>
        /// Snapshot of a view's scale and translation, stored in the view's BindingContext so
        /// applyPreviousZoomValue can restore it later.
        /// </summary>
        private class ExtraData
        {
            public double Zoom;
            public double TranslationX;
            public double TranslationY;

            public ExtraData(double zoom, double tranX, double tranY)
            {
                this.Zoom = zoom;
                this.TranslationX = tranX;
                this.TranslationY = tranY;
            }
        }

        /// <summary>
        /// Replaces whatever BindingContext the view had with the snapshot.
        /// </summary>
        private static void saveZoomValue(View v)
        {
            v.BindingContext = new ExtraData(v.Scale, v.TranslationX, v.TranslationY);
        }

        /// <summary>
        /// Restores the snapshot saved by Reset, and does nothing when the BindingContext is not an
        /// ExtraData. The snapshot stays in place, so it can be applied again.
        /// </summary>
        public static void applyPreviousZoomValue(View v)
        {
            var c = v.BindingContext as ExtraData;
            if (c != null)
            {
                v.Scale = c.Zoom;
                v.TranslationX = c.TranslationX;
                v.TranslationY = c.TranslationY;
            }
        }

        public static void Reset(View v)
        {
            // Saving must come first so the snapshot holds the zoomed state before it is
            // overwritten with scale 1 and zero translation.
            saveZoomValue(v);
            v.Scale = 1.0;
            v.TranslationX = v.TranslationY = 0.0;
        }

        /**
        * 撮影倍率を上げると、今の中心点を中心にZoom-inする計算
        * XamarinのGestureProviderが提供するScaleOriginを計算に使った方式
        */
        private static void computeAlgoXamarin(View s, 
                                               double scaleFactor, 
                                               Point scaleOrigin, 
                                               out double newScale, 
                                               out double newOffsetX, 
                                               out double newOffsetY)
        {
            //現在の倍率
            double currentScale = s.Scale;
            //新しル倍率
            double targetScale = scaleFactor * currentScale;
            // Example: current scale 4 and factor 1.5 give 6, which is clamped to 5.
            targetScale = targetScale.Clamp(MINZOOM, MAXZOOM);

            //現在の画面中心の横位置（左がゼロ、右が１）
            double translationX = s.TranslationX;
            double translationY = s.TranslationY;
            double centerRatioX = (s.X + translationX) / s.Width;

            double positionOnImageX, positionOnImageY;
            // Equal to 1 / currentScale; it converts the origin's distance from that edge into
            // unscaled image units.
            double scaleRatioX = s.Width / (s.Width * currentScale);
            positionOnImageX = (scaleOrigin.X - centerRatioX) * scaleRatioX;

            double centerRatioY = (s.Y + translationY) / s.Height;
            double scaleRatioY = s.Height / (s.Height * currentScale);
            positionOnImageY = (scaleOrigin.Y - centerRatioY) * scaleRatioY;

            double offsetX = translationX - positionOnImageX * s.Width * (targetScale - currentScale);
            double offsetY = translationY - positionOnImageY * s.Height * (targetScale - currentScale);
            // Allowed range is -(size × (scale − 1)) to 0; with width 400 and scale 2 that is -400
            // to 0.
            double clampedOffsetX = offsetX.Clamp(-s.Width * (targetScale - 1), 0);
            double clampedOffsetY = offsetY.Clamp(-s.Height * (targetScale - 1), 0);

            newScale = targetScale;
            newOffsetX = clampedOffsetX;
            newOffsetY = clampedOffsetY;
        }

        /**
        * 撮影倍率を上げると、今の中心点を中心にZoom-inする計算
        * ノートのCustomMoveImageのregulateTranslate()メソッドを参考
        */
        private static void computeAlgo1(View s,
                                         double scaleFactor,
                                         Point scaleOrigin,
                                         out double newScale,
                                         out double newOffsetX,
                                         out double newOffsetY)
        {
            // Limits each step to ±5%; for example, a raw factor of 1.2 becomes 1.05.
            scaleFactor = scaleFactor.Clamp(0.95, 1.05);
            
            //Zoom-Inする前倍率
            double currentScale = s.Scale;
            //新しル倍率
            double newScale2 = currentScale * (scaleFactor);
            newScale2 = newScale2.Clamp(MINZOOM, MAXZOOM);

            // After the clamp this holds only when the result equals MINZOOM, and the view is then
            // returned to scale 1 with no offset.
            if (newScale2 <= MINZOOM)
            {
                newScale = 1;
                newOffsetX = newOffsetY = 0;
                return;
            }

            //Scale-Originは倍率の最中心を決める
            //現在の画像倍率で、ScaleOriginの左/上端の横/縦位置
            double scaleOriginOnImageX = scaleOrigin.X * s.Width;
            double scaleOriginOnImageY = scaleOrigin.Y * s.Height;

            //現在画像の左上端からものが動いた量(右上が正)
            double translationX = -(double)s.TranslationX;
            double translationY = -(double)s.TranslationY;

            // Example: width 400, origin 0.5, no translation, scale 1 to 1.05 gives 200 × 1.05 −
            // 200 = 10, so the offset becomes -10.
            double newX = ((scaleOriginOnImageX + translationX) * newScale2 / currentScale - scaleOriginOnImageX);
            double newY = ((scaleOriginOnImageY + translationY) * newScale2 / currentScale - scaleOriginOnImageY);
            //新しい倍率と動く量
            newScale = newScale2;
            newOffsetX = -newX;
            newOffsetY = -newY;
        }

        private void OnViewPinched(object sender, PinchGestureUpdatedEventArgs e)
        {
            View v = (View)sender;

            //Navi用診断画像ピンチして拡大表示
            if (m_isThumbnail)
            {
                // Only the first update after IsFloating is assigned forwards the tap; later pinch
                // or pan updates return with no effect until it is assigned again.
                if (m_isFirstTime)
                {
                    m_isFirstTime = false;
                    m_page.OnViewTapped(v);
                }
                return;
            }

            if (e.Status == GestureStatus.Started)
            {
                _currentOperation = Operation.PINCH;
                _averager.clear();
            }
            else if (e.Status == GestureStatus.Running)
            {
                if (_currentOperation != Operation.PINCH)
                {
                    return;
                }

                // Averages this factor with up to four previous ones to damp jitter; for example,
                // samples 1.02 and 1.04 give 1.03.
                double scaleFactor = _averager.getAverageScale(e.Scale);
                double newScale, newOffsetX, newOffsetY;
                // The computed offsets are not used here; the translation is kept within the pan
                // limits of the new scale.
                computeAlgo1(v, scaleFactor, e.ScaleOrigin, out newScale, out newOffsetX, out newOffsetY);

                // The pan limits depend on the scale, so they are recomputed after it changes, and
                // the existing translation is pulled back inside them; zooming out therefore
                // shrinks the allowed shift.
                v.Scale = newScale;
                SetPanLimits(v);
                v.TranslationX = v.TranslationX.Clamp(m_panMinX, m_panMaxX);
                v.TranslationY = v.TranslationY.Clamp(m_panMinY, m_panMaxY);
            }
        }

        /// <summary>
        /// The pan limits follow from the anchor and the current scale; a pan fixes them at its
        /// start. With scale 2, width 400 and anchor 0.5, x may range from -200 to 200.
        /// </summary>
        private void SetPanLimits(View v)
        {
            // Equivalent to -(scale − 1) × width × (1 − anchor); at scale 1 both limits are 0, so
            // an unzoomed view cannot be shifted.
            m_panMinX = -(v.Scale * v.Width * (1.0 - v.AnchorX)) + v.Width * (1.0 - v.AnchorX);
            m_panMaxX = v.Scale * v.Width * v.AnchorX - v.Width * v.AnchorX;
            m_panMinY = -(v.Scale * v.Height * (1.0 - v.AnchorY)) + v.Height * (1.0 - v.AnchorY);
            m_panMaxY = v.Scale * v.Height * v.AnchorY - v.Height * v.AnchorY;
        }

        /**
        * ピンチされたら、LayoutのPadding/Marginの影響でw/hがViewより小さくなってTranslation時の有効範囲が下がるから、
        * 
        */
        private void OnViewPanned(object sender, PanUpdatedEventArgs e)
        {
            var v = (View)sender;

            //Navi用診断画像ピンチして拡大表示
            if (m_isThumbnail)
            {
                if (m_isFirstTime)
                {
                    m_isFirstTime = false;
                    m_page.OnViewTapped(v);
                }
                return;
            }

            if (e.StatusType == GestureStatus.Started)
            {
                _currentOperation = Operation.PAN;
                m_panStartX = v.TranslationX;
                m_panStartY = v.TranslationY;

                // Limits are taken once here; a pan does not change the scale, so they stay valid
                // for its running updates.
                SetPanLimits(v);
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                if (_currentOperation != Operation.PAN)
                {
                    return;
                }

                // TotalX is the movement since the start, multiplied by the scale; for example,
                // start 0 and TotalX 30 at scale 2 give 60 before clamping.
                double x = m_panStartX + e.TotalX * v.Scale;
                x = x.Clamp(m_panMinX, m_panMaxX);
                double y = m_panStartY + e.TotalY * v.Scale;
                y = y.Clamp(m_panMinY, m_panMaxY);

                v.TranslationX = x;
                v.TranslationY = y;
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                // Runs for every completed pan outside floating mode, without checking the current
                // operation.
                m_page.SendVisionARScreenCap();
            }
        }
    }

    public static class DoubleExtensions
    {
        /**
        * doubleの値があるゾーンに収める関数
        */
        public static double Clamp(this double self, double min, double max)
        {
            // Applies the lower bound, then the upper; 7 with range 1 to 5 gives 5, and if min
            // exceeds max the result is max.
            return Math.Min(max, Math.Max(self, min));
        }
    }

    /// <summary>
    /// Running mean kept with a queue and a running sum, so each update costs constant time.
    /// </summary>
    class ScaleAverager
    {
        private Queue<double> _lastValues = new Queue<double>();
        private double _sum;
        private const int NUMSAMPLES = 5;
        private const double DELTA = 0.002;

        public void clear()
        {
            _lastValues.Clear();
            _sum = 0;
        }

        public double getAverageScale(double currentScale)
        {
            // Once five samples are held, the oldest is removed from both queue and sum before the
            // new one is added.
            if (_lastValues.Count >= NUMSAMPLES)
            {
                double lastValue = _lastValues.Dequeue();
                _sum -= lastValue;
            }

            _lastValues.Enqueue(currentScale);
            _sum += currentScale;

            // Count is at least 1 after the enqueue, so the first call returns its input
            // unchanged.
            return _sum / _lastValues.Count;
        }
    }
}
