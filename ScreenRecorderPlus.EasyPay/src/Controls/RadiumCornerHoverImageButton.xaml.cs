/*
 * Defines a WPF button control that carries two images, one for the unhovered and one for the
 * hovered state, plus a corner radius. All three are dependency properties, so they can be set in
 * XAML, bound and styled. Both images default to null and the radius defaults to zero on every
 * corner. Changing RadiumCorner invalidates rendering because its metadata sets AffectsRender. The
 * static constructor ties the control to its own default style, and the instance constructor loads
 * the compiled XAML of this partial class.
 */
using System.Windows;
using System.Windows.Media;

namespace ScreenRecorderPlus.EasyPay.Controls
{
  public partial  class RadiumCornerHoverImageButton 
    {
        /// <summary>
        /// 未悬停的背景图片
        /// </summary>
        public static readonly DependencyProperty UnhoverImageProperty =
             DependencyProperty.Register("UnhoverImage", typeof(ImageSource), typeof(RadiumCornerHoverImageButton),
             new PropertyMetadata(null));

        /// <summary>
        /// 悬停的背景图片
        /// </summary>
        public static readonly DependencyProperty HoverImageProperty =
           DependencyProperty.Register("HoverImage", typeof(ImageSource), typeof(RadiumCornerHoverImageButton),
           new PropertyMetadata(null));

        /// <summary>
        /// 圆角半径
        /// </summary>
        public static readonly DependencyProperty RadiumCornerProperty =
           DependencyProperty.Register("RadiumCorner", typeof(CornerRadius), typeof(RadiumCornerHoverImageButton),
           new FrameworkPropertyMetadata(new CornerRadius(0D),  FrameworkPropertyMetadataOptions.AffectsRender, null));

        /// <summary>
        /// 未悬停的背景图片
        /// </summary>
        public ImageSource UnhoverImage
        {
            get { return (ImageSource)GetValue(UnhoverImageProperty); }
            set { SetValue(UnhoverImageProperty, value); }
        }

        /// <summary>
        /// 悬停的背景图片
        /// </summary>
        public ImageSource HoverImage
        {
            get { return (ImageSource)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }

        /// <summary>
        /// 圆角
        /// </summary>
        public CornerRadius RadiumCorner
        {
            get { return (CornerRadius)GetValue(RadiumCornerProperty); }
            set { SetValue(RadiumCornerProperty, value); }
        }

        public RadiumCornerHoverImageButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once before the type is first used; overriding the default style key makes WPF look
        /// for a theme style keyed by this type rather than the base type's style.
        /// </summary>
        static RadiumCornerHoverImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadiumCornerHoverImageButton),
                new FrameworkPropertyMetadata(typeof(RadiumCornerHoverImageButton)));
        }

    }
}
