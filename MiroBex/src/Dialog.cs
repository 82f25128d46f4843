/*
 * Builds a modal page that shows a title, a message and up to three optional buttons, each shown
 * only when its text is non-empty. Yes and no sit side by side in a relative layout placed by
 * AddButton, and close is stacked under them. Every button simply pops the modal page, so the page
 * itself reports no choice back to the caller.
 */
using System;
using Xamarin.Forms;

using Base;
using MyRoom;

namespace MiroBex
{
    internal class Dialog : ContentPage
    {
        Button closeButton;
        Button yesButton;
        Button noButton;

        public Dialog(string aTitle, string aBody, string aClose, string aYes, string aNo)
        {
            Label title = new Label
            {
                Text = aTitle,
                TextColor = DeviceUtils.OnPlatform(Color.Black, Color.White, Color.Black),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Label message = new Label
            {
                Text = aBody,
                TextColor = DeviceUtils.OnPlatform(Color.Black, Color.White, Color.Black),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.None,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // All three buttons start hidden and become visible below only for non-empty text. A
            // hidden yes or no button still keeps its slot, so the other one does not move.
            closeButton = new Button
            {
                Text = aClose,
                Font = Font.SystemFontOfSize (NamedSize.Large),
                BorderWidth = 1,
                IsVisible = false
            };
            closeButton.Clicked += OnDismissButtonClicked;

            yesButton = new Button
            {
                Text = aYes,
                Font = Font.SystemFontOfSize(NamedSize.Large),
                BorderWidth = 1,
                IsVisible = false
            };
            yesButton.Clicked += OnYesButtonClicked;

            noButton = new Button
            {
                Text = aNo,
                Font = Font.SystemFontOfSize(NamedSize.Large),
                BorderWidth = 1,
                IsVisible = false
            };

            noButton.Clicked += OnNoButtonClicked;

            if ( aClose != null && aClose.Length > 0 )
            {
                closeButton.IsVisible = true;
            }
            if (aYes != null && aYes.Length > 0)
            {
                yesButton.IsVisible = true;
            }
            if (aNo != null && aNo.Length > 0)
            {
                noButton.IsVisible = true;
            }

            RelativeLayout layout = new RelativeLayout();

            // Only yes and no are placed in the relative layout. The close button is added to the
            // page's stack below it.
            AddButton(layout, yesButton, 0, 2);
            AddButton(layout, noButton, 1, 2);

            this.Title = LangUtil.GetMessage(MessageId.IDS_MSG_MYROOM_MESSAGE);
			this.Padding = new Thickness(0, 0, 0, 0);
			// The frame's background takes the opposite color to the labels' text in each platform
			// slot, which keeps the text readable.
			this.Content = new Frame
			{
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Vertical,
                    Children = {title, message, layout, closeButton}
                },
				BackgroundColor = DeviceUtils.OnPlatform (Color.White, Color.Black, Color.White),
                BorderColor = Color.Silver,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
			};
        }

        void AddButton(RelativeLayout r, Button button, int index, int totalSections)
        {
            // Each button takes a quarter of the parent width, and the leftover width is split
            // into equal gaps before, between and after the buttons. For two sections the gaps are
            // (1 - 0.5) / 3 ≈ 0.167, so index 0 starts at 0.167 and index 1 at 0.25 + 0.333 =
            // 0.583. The second button ends at 0.833, which leaves a last gap of 0.167.
            const double itemWidth = 0.25;
            int numSpaces = totalSections + 1;

            double totalItemWidth = totalSections * itemWidth;
            double spaceBetweenItems = (1 - totalItemWidth) / numSpaces;

            double itemPosition = itemWidth * index;

            double spacePositionOffset = spaceBetweenItems * (index + 1);

            itemPosition += spacePositionOffset;

            // The constraints are lambdas evaluated at layout time, so positions follow the
            // parent's current width. Each button sits at the top and is half the parent's height
            // tall.
            r.Children.Add(
                button,
                Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width * itemPosition; }),
                Constraint.RelativeToParent((RelativeLayout parent) => { return 0; }),
                Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width * itemWidth; }),
                Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Height * 0.5; }));
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves the default back handling in place rather than blocking the
            // back button.
            return false;
        }

        async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }

        async void OnYesButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }

        async void OnNoButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }
    }

}
