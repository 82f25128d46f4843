/*
 * Holds the app's shared palette, button metrics and font sizes as static readonly values, plus
 * small factory methods that build common views from them. Every field is computed once during
 * type initialization, so values read from the device, such as display density and named font
 * sizes, are not refreshed later. Several fields are defined in terms of earlier ones, so the
 * order of declarations in the class matters.
 */
using System;
using Xamarin.Forms;
using Base;

namespace MiroBex
{
    public static class UiUtils
    {
        public static readonly Color draroroSlate = Color.FromRgb(96, 121, 141);
        public static readonly Color draroroGreen = Color.FromRgb(1, 169, 130);
        public static readonly Color draroroPurple = Color.FromRgb(97, 71, 103);
        public static readonly Color draroroGray = Color.FromRgb(204, 204, 204);
        public static readonly Color draroroDarkBlue = Color.FromHex("#0D5265");
        public static readonly Color lightBlue = Color.FromHex("#e8f3fc");
        public static readonly Color lightGray = Color.FromHex("#ebebeb");
        /// <summary>
        /// Alpha 127 of 255 makes black roughly half transparent.
        /// </summary>
        public static readonly Color Black50transparency = Color.FromRgba(0, 0, 0, 127);

        /// <summary>
        /// These aliases read fields declared above them; static initializers run in textual order,
        /// so moving one above its source would leave it holding the default Color.
        /// </summary>
        public static readonly Color ColorHorizontalRule = lightGray;
        public static readonly Color BackgroundColorListGroup = lightBlue;
        public static readonly Color BackgroundColorTitleBar = draroroSlate;
        public static readonly Color BackgroundColorButtonActive = draroroGreen;
        public static readonly Color BackgroundColorButtonDisable = Color.Gray;
        public static readonly Color BackgroundColorButtonCaution = Color.Red;
        public static readonly Color BackgroundColorSelectedItem = Color.FromHex("#87CEFA");

        /// <summary>
        /// Read once at type initialization, so a later change in display density is not reflected.
        /// </summary>
        public static readonly double ScreenDensity = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;

        /// <summary>
        /// The platform-chosen base size is padded by 4, e.g. 40 becomes 44.
        /// </summary>
        public static readonly double imageBtnWidth = DeviceUtils.OnPlatform<double>(40, 36, 36) + 4;
        public static readonly double imageBtnHeight = imageBtnWidth;
        /// <summary>
        /// Half the width makes a square button circular, e.g. 44 gives radius 22; the int cast
        /// truncates, so an odd width like 41 gives 20.
        /// </summary>
        public static readonly Int32 roundBtnRadius = (Int32)(imageBtnWidth / 2);

        /// <summary>
        /// Named sizes are looked up for Label and fixed at first use of the class.
        /// </summary>
        public static readonly double FontSizeTitle = Device.GetNamedSize(NamedSize.Title, typeof(Label));
        public static readonly double FontSizeSubtitle = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label));
        public static readonly double FontSizeCaption = Device.GetNamedSize(NamedSize.Caption, typeof(Label));

        public static readonly double FontSizeBody = Device.GetNamedSize(NamedSize.Body, typeof(Label));
        public static readonly double FontSizeLarge = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        public static readonly double FontSizeMedium = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
        public static readonly double FontSizeSmall = Device.GetNamedSize(NamedSize.Small, typeof(Label));
        public static readonly double FontSizeMicro = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

        public static BoxView CreateHorizontalRule()
        {
            var horizontalRule = new BoxView
            {
                BackgroundColor = ColorHorizontalRule,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };

            return horizontalRule;
        }

        public static BoxView CreateVerticalSpacer()
        {
            var verticalSpacer = new BoxView
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            return verticalSpacer;
        }

        public static Image CreateCloseBtnImage()
        {
            var closeImage = new Image
            {
                WidthRequest = 24,
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };

            // The close image is a fixed 24 by 24 and is pinned to the end of its row.
            closeImage.Source = ImageSource.FromFile("closeBlack.png");

            return closeImage;
        }

        /// <summary>
        /// Only size and corner radius are set; callers supply the image, color and click handler,
        /// as EnterWithRoomKeyView does with its own button.
        /// </summary>
        public static Button CreateRoundButton()
        {
            var button = new Button
            {
                WidthRequest = UiUtils.imageBtnWidth,
                HeightRequest = UiUtils.imageBtnHeight,
                CornerRadius = UiUtils.roundBtnRadius
            };

            return button;
        }
    }
}
