/*
 * A tappable answer tile that shows text and, when tapped, briefly shows whether the answer was
 * right. A full-size colour overlay, a text label and an icon are stacked in an AbsoluteLayout,
 * which is wrapped in two frames and used as the view's content. A tap tints the overlay green
 * with a tick or red with a cross, depending on IsCorrectAnswer. After half a second it hides both
 * again and then runs the Tapped command, if one is set.
 */
using System;
using System.Threading.Tasks;
using VelbeTro.Controls;
using XLabs.Platform.Services.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
 
using XLabs.Ioc;
using System.Linq;
using VelbeTro;
using VelbeTro.Globals;

namespace VelbeTro
{
    public class QuizButton : ContentView
    {
        /// <summary>
        /// Children draw in the order they are added, so the colour overlay sits at the bottom, the
        /// text above it and the icon on top.
        /// </summary>
        private AbsoluteLayout MainLayout;
        private Frame ButtonFrame;
        public Frame ColorFrame;
        private Frame ContentFrame;
        private Label TextLabel;
        private Image IconImage;

        public bool IsCorrectAnswer { get; set; }

        /// <summary>
        /// The setter only pushes to TextLabel when the label exists, and BuildUI does not copy
        /// _Text into a newly created label.
        /// </summary>
        private string _Text;
        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
                if (TextLabel != null)
                    TextLabel.Text = value;
            }

        }

        /// <summary>
        /// Runs with a null parameter only after the feedback flash ends; if it is left null, a tap
        /// just shows the feedback.
        /// </summary>
        public Command Tapped { get; set; }

        public QuizButton()
        {
            BuildUI();
        }

        public void BuildUI()
        {
            if (Device.OS == TargetPlatform.Android)
                MainLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.White };
            else
                MainLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent };

            // Opacity 0 keeps the overlay invisible until a tap, and the bounds (0,0,1,1) with
            // all-proportional flags stretch it over the whole layout.
            ColorFrame = new Frame { HasShadow = false, Opacity = 0, Content = new Label { Text = "   " }, Padding = new Thickness(50, 50, 50, 50), BackgroundColor = Color.White };
            AbsoluteLayout.SetLayoutFlags(ColorFrame, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(ColorFrame, new Rectangle(0, 0, 1, 1));
            MainLayout.Children.Add(ColorFrame);

            TextLabel = new Label
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Font = Fonts.QuizTextFont,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center
            };
            AbsoluteLayout.SetLayoutFlags(TextLabel, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(TextLabel, new Rectangle(0, 0, 1, 1));
            MainLayout.Children.Add(TextLabel);

            IconImage = new Image { Aspect = Aspect.AspectFit, Opacity = 1 };
            AbsoluteLayout.SetLayoutFlags(IconImage, AbsoluteLayoutFlags.All);
            // Proportional X is X*(parentWidth-childWidth), so 1.3*(W-0.5W)=0.65W and the icon
            // spans 0.65W to 1.15W, partly past the right edge; Y 0.5 centres it vertically. With
            // no source set, nothing shows until a tap assigns one.
            AbsoluteLayout.SetLayoutBounds(IconImage, new Rectangle(1.3, 0.5, 0.5, 0.5));
            MainLayout.Children.Add(IconImage);

            // The recognizer is attached to the ContentView itself, so a tap anywhere on the tile
            // triggers it.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if (IsCorrectAnswer)
                    {
                        ColorFrame.BackgroundColor = Color.Lime;
                        IconImage.Source = ImageSource.FromFile("tick.png");
                    }
                    else
                    {
                        ColorFrame.BackgroundColor = Color.Red;
                        IconImage.Source = ImageSource.FromFile("cross.png");
                    }
                    // Because the overlay lies beneath the label, the text stays readable on top
                    // of the 0.4 tint.
                    ColorFrame.Opacity = 0.4;
                    IconImage.Opacity = 1;
                    // Each tap starts its own run of this handler, so a second tap during the
                    // delay runs it again and Tapped executes once per tap.
                    await Task.Delay(500);

                    ColorFrame.Opacity = 0;
                    IconImage.Opacity = 0;

                    if (Tapped == null)
                        return;

                    Tapped.Execute(null);

                }),
                NumberOfTapsRequired = 1
            });

            // ContentFrame wraps the layout with zero padding, and ButtonFrame wraps ContentFrame
            // as the outer shell.
            ContentFrame = new Frame { HasShadow = false, Opacity = 1, Content = MainLayout, Padding = new Thickness(0, 0, 0, 0), BackgroundColor = Color.Transparent };

            ButtonFrame = new Frame
            {
                Content = ContentFrame,
                HasShadow = false,
                Padding = new Thickness(0, 0, 0, 0)
            };

            base.Content = ButtonFrame;
        }

    }
}
