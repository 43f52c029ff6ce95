/*
 * Extends TextBox with a focus option that selects all text on entry, and an integer scope that
 * replaces any text not parsing as an int with "0" when focus is lost. Placeholder text and its
 * opacity are stored as dependency properties but get no behaviour of their own in this class.
 * Both behaviours are wired as event handlers in the constructor, so they apply to every instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileDirect.Views.CustomControls
{
    public class PlaceholderTextBox : TextBox
    {
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register(nameof(PlaceholderText), typeof(string), typeof(PlaceholderTextBox));

        public static readonly DependencyProperty PlaceHolderTextOpacityProperty =
            DependencyProperty.Register(nameof(PlaceHolderTextOpacity), typeof(double), typeof(PlaceholderTextBox),
                new PropertyMetadata(0.3));

        public static readonly DependencyProperty IsSelectedWhenGotFocusProperty =
            DependencyProperty.Register(nameof(IsSelectedWhenGotFocus), typeof(bool), typeof(PlaceholderTextBox),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ScopeProperty =
            DependencyProperty.Register(nameof(Scope), typeof(Scope), typeof(PlaceholderTextBox),
                new PropertyMetadata(Scope.DEFAULT));

        public PlaceholderTextBox()
        {
            GotFocus += (sender, args) =>
            {
                if (IsSelectedWhenGotFocus)
                {
                    SelectAll();
                }
            };
            LostFocus += (sender, args) =>
            {
                // Only Scope.INTEGER is checked; any other scope leaves the text untouched.
                if (Scope == Scope.INTEGER)
                {
                    // int.TryParse accepts surrounding whitespace and a sign, so " -7 " is kept as
                    // typed, while "12a", "" and "3000000000" (beyond int range) all become "0".
                    // The parsed value is discarded, so valid text is never normalized.
                    var result = int.TryParse(Text, out var intVal);
                    if (!result)
                    {
                        Text = "0";
                    }
                }
            };
        }

        public string PlaceholderText
        {
            // The property has no default metadata, so this returns null until a value is set.
            get => GetValue(PlaceholderTextProperty) as string;
            set => SetValue(PlaceholderTextProperty, value);
        }
        
        public double PlaceHolderTextOpacity
        {
            get => (double) GetValue(PlaceHolderTextOpacityProperty);
            set => SetValue(PlaceHolderTextOpacityProperty, value);
        }

        public bool IsSelectedWhenGotFocus
        {
            get => (bool) GetValue(IsSelectedWhenGotFocusProperty);
            set => SetValue(IsSelectedWhenGotFocusProperty, value);
        }

        public Scope Scope
        {
            get => (Scope) GetValue(ScopeProperty);
            set => SetValue(ScopeProperty, value);
        }
    }
}
