/*
 * Wraps a row view so that a left swipe slides it aside to reveal a strip of menu buttons laid out
 * behind it. A right swipe, a button click or a 3-second timer slides it back. The static
 * CurrentViewWithMenuOpen tracks the open row; opening another row closes it first, and the static
 * close methods let other code close it. The optional tap recognizer is detached while the menu is
 * open so a tap on the shifted row does not trigger it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Base;
using MiroBex.Resx;
using Vclient;

namespace MiroBex
{
	public class SwipeMenuView : ContentView
	{
		/// <summary>
		/// Shared by all instances; set when a menu opens and cleared when a close animation ends.
		/// </summary>
		public static SwipeMenuView CurrentViewWithMenuOpen;

		private StackLayout m_mainView;
		private StackLayout m_menuView;
		private TapGestureRecognizer m_tapGR = null;

		/// <summary>
		/// One-shot timer that closes the menu 3 seconds after it opens.
		/// </summary>
		private System.Threading.Timer m_closeMenuTimer;


		public SwipeMenuView(View topView, List<Button> menuButtons, TapGestureRecognizer tapGR)
		{
			// A swipe must cover at least 50 units to be recognized.
			SwipeGestureRecognizer swipeLeft = new SwipeGestureRecognizer()
			{
				Threshold = 50,
				Direction = SwipeDirection.Left
			};
			swipeLeft.Swiped += OnSwiped;

			SwipeGestureRecognizer swipeRight = new SwipeGestureRecognizer()
			{
				Threshold = 50,
				Direction = SwipeDirection.Right
			};
			swipeRight.Swiped += OnSwiped;

			StackLayout mainView = new StackLayout
			{
				BackgroundColor = topView.BackgroundColor,
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0),
				Spacing = 0,
				GestureRecognizers = { swipeLeft, swipeRight },
				Children = { topView }
			};
			m_mainView = mainView;

			if (tapGR != null)
			{
				m_tapGR = tapGR;
				m_mainView.GestureRecognizers.Add(m_tapGR);
			}


			StackLayout menuView = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, Spacing = 1, Padding = new Thickness(2) };
			m_menuView = menuView;

			foreach (Button buttonMenu in menuButtons)
			{
				buttonMenu.HorizontalOptions = LayoutOptions.End;
				buttonMenu.CornerRadius = 0;
				buttonMenu.WidthRequest = 48;
				buttonMenu.HeightRequest = 36;
				// Added alongside the button's own handlers, so every click also slides the row
				// back.
				buttonMenu.Clicked += async (object s, EventArgs e) =>
				{
					await CloseMenu(false);
				};

				m_menuView.Children.Add(buttonMenu);

			}

			RelativeLayout relLayout = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, BackgroundColor = Color.White };
			// The menu is added before the row, so the full-size row covers it until translated.
			relLayout.Children.Add(m_menuView,
								   Constraint.Constant(0),
								   Constraint.Constant(0),
								   Constraint.RelativeToParent((parent) => { return parent.Width; }),
								   Constraint.RelativeToParent((parent) => { return parent.Height; })
								  );

			relLayout.Children.Add(m_mainView,
								   Constraint.Constant(0),
								   Constraint.Constant(0),
								   Constraint.RelativeToParent((parent) => { return parent.Width; }),
								   Constraint.RelativeToParent((parent) => { return parent.Height; })
								  );
			this.Content = relLayout;
			HeightRequest = 40;
		}

		/// <summary>
		/// The async void variant cannot be awaited; callers that need to wait for the close use
		/// CloseSwipeMenuViewAsync.
		/// </summary>
		public static async void CloseSwipeMenuView()
		{
			Logger.DLog($"CloseSwipeMenuView(): CurrentViewWithMenuOpen is null? {CurrentViewWithMenuOpen == null} ");

			if (CurrentViewWithMenuOpen != null)
				await CurrentViewWithMenuOpen.CloseMenu(true);
		}

		public static async Task CloseSwipeMenuViewAsync()
		{
			Logger.DLog($"CloseSwipeMenuViewAsync(): CurrentViewWithMenuOpen is null? {CurrentViewWithMenuOpen == null} ");

			if (CurrentViewWithMenuOpen != null)
				await CurrentViewWithMenuOpen.CloseMenu(true);
		}

		private async void OnSwiped(object sender, SwipedEventArgs e)
		{
			switch (e.Direction)
			{
				case SwipeDirection.Right:
					await CloseMenu(false);
					break;

				case SwipeDirection.Left:
					// Any other open row is closed quickly before this one opens.
					if (CurrentViewWithMenuOpen != null && CurrentViewWithMenuOpen != this)
					{
						await CurrentViewWithMenuOpen.CloseMenu(true);
					}

					if (m_mainView.X == 0)
					{
						CurrentViewWithMenuOpen = this;
						if (m_tapGR != null)
						{
							m_mainView.GestureRecognizers.Remove(m_tapGR);
						}
						// The extra 4 units clear the strip's edge: with two 48-wide buttons,
						// Spacing 1 and Padding 2 per side, the strip is 101 wide and the row
						// moves 105.
						double xTranslate = m_menuView.Width + 4;
						await m_mainView.TranslateTo(-xTranslate, 0, 250);
						this.StartCloseMenuTimer();
					}
					break;
			}
		}

		private void StartCloseMenuTimer()
		{
			if (m_closeMenuTimer == null)
			{
				TimerCallback hideMsgDelegate = new TimerCallback(OnCloseMenuTimeout);
				// An infinite period makes the timer fire once; later opens rearm it with Change.
				m_closeMenuTimer = new System.Threading.Timer(hideMsgDelegate, null, TimeSpan.FromSeconds(3), TimeSpan.FromMilliseconds(System.Threading.Timeout.Infinite));
			}
			else
			{
				m_closeMenuTimer.Change(TimeSpan.FromSeconds(3), TimeSpan.FromMilliseconds(System.Threading.Timeout.Infinite));
			}
		}

		private void OnCloseMenuTimeout(object state)
		{
			// The timer fires on a thread-pool thread, so the close animation is marshalled to the
			// main thread.
			Device.BeginInvokeOnMainThread(async () => { await this.CloseMenu(false); });
		}

		private void StopCloseMenuTimer()
		{
			if (m_closeMenuTimer != null)
			{
				// Disposed rather than paused, so the next open creates a new timer.
				m_closeMenuTimer.Dispose();
				m_closeMenuTimer = null;
			}
		}

		private async Task CloseMenu(bool isFast = false)
		{
			// Stop timer first
			this.StopCloseMenuTimer();

			// Fast closes take 50 ms, used when another row or the static methods close this one;
			// other closes take 250 ms.
			uint timeMillis = (uint)(isFast ? 50 : 250);
			await m_mainView.TranslateTo(0, 0, timeMillis);
			CurrentViewWithMenuOpen = null;
			if (m_tapGR != null && !m_mainView.GestureRecognizers.Contains(m_tapGR))
			{
				// Re-added only when opening the menu removed it. A right swipe or a button tap on a
				// row whose menu is not open leaves it attached.
				m_mainView.GestureRecognizers.Add(m_tapGR);
			}
		}
	}
}
