// Stand-in for the Silverlight controls that the player's pages use: they keep their state and
// raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows
{
    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement, INameScope
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public double Height { get; set; } = double.NaN;

        public double Width { get; set; } = double.NaN;

        public VerticalAlignment VerticalAlignment { get; set; }

        public object FindName(string name)
        {
            object element;
            return Names.TryGetValue(name, out element) ? element : null;
        }

        void INameScope.RegisterName(string name, object scopedElement)
        {
            Names[name] = scopedElement;
        }

        void INameScope.UnregisterName(string name)
        {
            Names.Remove(name);
        }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl
    {
    }

    public class Label : ContentControl
    {
    }

    public class Button : ButtonBase
    {
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();

        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        // Nothing is laid out, so the cell an element is placed in is not kept.
        public static void SetRow(UIElement element, int value) { }

        public static void SetColumn(UIElement element, int value) { }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Slider : Control
    {
        private double value;

        public double Minimum { get; set; }

        public double Maximum { get; set; } = 1;

        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;

        /// <summary>
        /// Kept between Minimum and Maximum; a change raises ValueChanged.
        /// </summary>
        public double Value
        {
            get { return value; }
            set
            {
                double old = this.value;
                // Only a value being set is clamped here, and changing Minimum or Maximum later
                // leaves Value as it is; Silverlight's RangeBase coerces Value again when either
                // changes.
                this.value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (this.value != old) ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>());
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// A user's click: a disabled button ignores it.
        /// </summary>
        internal virtual void OnClick()
        {
            if (IsEnabled) Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        internal override void OnClick()
        {
            if (!IsEnabled) return;
            // A null IsChecked stays null here, since ! on a bool? keeps null; Silverlight's
            // ToggleButton turns null into false.
            IsChecked = !IsChecked;
            base.OnClick();
        }
    }
}
