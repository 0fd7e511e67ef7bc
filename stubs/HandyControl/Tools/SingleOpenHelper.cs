// Stand-in for HandyControl: one instance of a control at a time.
using System;
using System.Collections.Generic;
using System.Windows;

namespace HandyControl.Tools
{
    public static class SingleOpenHelper
    {
        private static readonly Dictionary<Type, FrameworkElement> Opened = new Dictionary<Type, FrameworkElement>();

        /// <summary>
        /// Returns the instance of T that is still on screen, else a new one.
        /// </summary>
        public static T CreateControl<T>() where T : FrameworkElement, new()
        {
            if (Opened.TryGetValue(typeof(T), out var open) && open.IsLoaded)
            {
                return (T)open;
            }
            var control = new T();
            Opened[typeof(T)] = control;
            return control;
        }
    }
}
