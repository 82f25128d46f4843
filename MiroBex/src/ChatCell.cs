/*
 * A list row template for a chat message: a bordered frame holding a top row of two small labels,
 * with a larger, indented, word-wrapped label below. The constructor first builds the whole tree.
 * It then walks back into the tree by child index to bind the labels to Name, Time and Chat, and
 * the frame's background to BackgroundColorHex, on each row's binding context.
 */
using Xamarin.Forms;

namespace MiroBex
{
    public class ChatCell : ViewCell
    {
        public ChatCell()
        {
            View = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 4.0,
                Margin = 4.0,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Silver,
                HasShadow = false,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 4.0,
                    Padding = new Thickness(0.0, 4.0),
                    Children = {
                        new StackLayout {
                            // Both labels in this row use FillAndExpand, so they split the width.
                            // The first is start-aligned and the second end-aligned, so the name
                            // sits at the left and the time at the right edge.
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.Transparent,
                            Orientation = StackOrientation.Horizontal,
                            Padding = new Thickness(4.0, 0.0),
                            Children = {
                                new Label
                                {
                                    TextColor = Color.Black,
                                    Text = "",
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                    HorizontalTextAlignment = TextAlignment.Start,
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                }
                                ,new Label
                                {
                                    TextColor = Color.Black,
                                    Text = "",
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                    HorizontalTextAlignment = TextAlignment.End,
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                }
                            }
                        }
                        ,new Label
                        {
                            HorizontalTextAlignment = TextAlignment.Start,
                            TextColor = Color.Black,
                            Text = "",
                            LineBreakMode = LineBreakMode.WordWrap,
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            Margin = new Thickness(20.0, 0.0, 0.0, 0.0)
                        }
                    }
                }
            };

            // The binding targets the frame, so each item's value replaces the Transparent
            // background set above.
            View.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColorHex");

            // These casts and indexes depend on the tree built above: Content is a StackLayout
            // whose child 0 is the horizontal row of two labels and whose child 1 is the message
            // label. Reordering or wrapping those children makes the casts fail at runtime.
            StackLayout view = (StackLayout)((Frame)View).Content;

            StackLayout nameLayout = (StackLayout)view.Children[0];
            Label nameLabel = (Label)nameLayout.Children[0];
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Label timeLabel = (Label)nameLayout.Children[1];
            timeLabel.SetBinding(Label.TextProperty, "Time");

            Label chatLabel = (Label)view.Children[1];
            chatLabel.SetBinding(Label.TextProperty, "Chat");
        }      
    }
}
