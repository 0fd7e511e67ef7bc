/*
 * Declares five attached properties that any element can carry: Source as a Uri, Text, Width,
 * Height, and a Transform flag. Nothing in the class reacts to changes, so the values only take
 * effect where XAML reads or binds them. The static Get and Set pairs give XAML its
 * attached-property syntax. When a value was never set, they return the registered defaults: null,
 * 0 or false.
 */
using System;
using System.Windows;

namespace ScreenRecorderPlus.Client.ViewModels.VideoEditing
{
    public class OverrideButton
    {
        /// <summary>
        /// Unset, Source reads as null because the metadata default is default(Uri).
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached(
            "Source", typeof(Uri), typeof(OverrideButton), new PropertyMetadata(default(Uri)));

        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
            "Text", typeof(string), typeof(OverrideButton), new PropertyMetadata(default(string)));

        /// <summary>
        /// These are separate from FrameworkElement.Width and Height: setting them does not resize
        /// the element that carries them, and unset they read as 0 rather than NaN.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.RegisterAttached(
            "Width", typeof(double), typeof(OverrideButton), new PropertyMetadata(default(double)));

        public static readonly DependencyProperty HeightProperty = DependencyProperty.RegisterAttached(
            "Height", typeof(double), typeof(OverrideButton), new PropertyMetadata(default(double)));
        /// <summary>
        /// Transform has no change callback, so setting it has no effect until something reads the
        /// flag.
        /// </summary>
        public static readonly DependencyProperty TransformProperty = DependencyProperty.RegisterAttached(
            "Transform", typeof(bool), typeof(OverrideButton), new PropertyMetadata(default(bool)));

        /// <summary>
        /// GetValue returns the registered default for an unset property, so casts like this one
        /// never see null for the value types below.
        /// </summary>
        public static Uri GetSource(DependencyObject obj)
        {
            return (Uri)obj.GetValue(SourceProperty);
        }
        public static void SetSource(DependencyObject obj, Uri value)
        {
            obj.SetValue(SourceProperty, value);
        }
        public static string GetText(DependencyObject obj)
        {
            return (string)obj.GetValue(TextProperty);
        }
        public static void SetText(DependencyObject obj, string value)
        {
            obj.SetValue(TextProperty, value);
        }
        /// <summary>
        /// Returns 0 when Width was never set on obj.
        /// </summary>
        public static double GetWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(WidthProperty);
        }
        public static void SetWidth(DependencyObject obj, double value)
        {
            obj.SetValue(WidthProperty, value);
        }
        public static double GetHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(HeightProperty);
        }
        public static void SetHeight(DependencyObject obj, double value)
        {
            obj.SetValue(HeightProperty, value);
        }
        /// <summary>
        /// Returns false when Transform was never set on obj.
        /// </summary>
        public static bool GetTransform(DependencyObject obj)
        {
            return (bool)obj.GetValue(TransformProperty);
        }
        public static void SetTransform(DependencyObject obj, bool value)
        {
            obj.SetValue(TransformProperty, value);
        }
    }
}
