/*
 * An Image whose Source follows a boolean: ToggleValue true shows ImageSourceOnTrue, and false
 * shows ImageSourceOnFalse. All three dependency properties register the same change callback, so
 * changing either image or the flag reapplies the choice right away.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SYLELIN.OctEngine.Wcf.Utility.UI
{
    public class BooleanImage : Image
    {
        public bool ToggleValue
        {
            get { return (bool)GetValue(ToggleValueProperty); }
            set { SetValue(ToggleValueProperty, value); }
        }
        /// <summary>
        /// The default is false, so the false image is the one displayed as soon as it is assigned,
        /// until ToggleValue is set.
        /// </summary>
        public static readonly DependencyProperty ToggleValueProperty = DependencyProperty.Register(
            "ToggleValue",
            typeof(bool),
            typeof(BooleanImage),
            new PropertyMetadata(false, new PropertyChangedCallback(OnPropertyChanged)));

        public ImageSource ImageSourceOnTrue
        {
            get { return (ImageSource)GetValue(ImageSourceOnTrueProperty); }
            set { SetValue(ImageSourceOnTrueProperty, value); }
        }
        public static readonly DependencyProperty ImageSourceOnTrueProperty = DependencyProperty.Register(
            "ImageSourceOnTrue",
            typeof(ImageSource),
            typeof(BooleanImage),
            new PropertyMetadata(null, new PropertyChangedCallback(OnPropertyChanged)));

        public ImageSource ImageSourceOnFalse
        {
            get { return (ImageSource)GetValue(ImageSourceOnFalseProperty); }
            set { SetValue(ImageSourceOnFalseProperty, value); }
        }
        public static readonly DependencyProperty ImageSourceOnFalseProperty = DependencyProperty.Register(
            "ImageSourceOnFalse",
            typeof(ImageSource),
            typeof(BooleanImage),
            new PropertyMetadata(null, new PropertyChangedCallback(OnPropertyChanged)));

        /// <summary>
        /// The callback reads the current values of all three properties rather than the event
        /// arguments, so the result does not depend on which one changed. A null image for the
        /// current state clears Source.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var target = obj as BooleanImage;
            if (target == null)
            {
                return;
            }
            if (target.ToggleValue)
            {
                target.Source = target.ImageSourceOnTrue;
            }
            else
            {
                target.Source = target.ImageSourceOnFalse;
            }
        }
    }
}
