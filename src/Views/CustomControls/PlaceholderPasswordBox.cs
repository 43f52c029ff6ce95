/*
 * Wraps a PasswordBox with a text block that can show a row of mask characters while the password
 * is empty, so the field can look filled without holding a value. The mask text comes from
 * PasswordChar. Its visibility is recomputed both when ShowPseudoPassword is set and whenever the
 * password changes, and both paths use the same rule: visible only if the flag is on and the
 * password is empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileDirect.Views.CustomControls
{
    public partial class PlaceholderPasswordBox : UserControl
    {
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register(nameof(PlaceholderText), typeof(string), typeof(PlaceholderPasswordBox),
                new PropertyMetadata(""));

        public static readonly DependencyProperty PasswordCharProperty =
            DependencyProperty.Register(nameof(PasswordChar), typeof(string), typeof(PlaceholderPasswordBox),
                new PropertyMetadata("●", (o, args) =>
                {
                    var box = (PlaceholderPasswordBox) o;
                    var passwordChar = (string) args.NewValue;
                    box.PlaceholderTextBlock.Text = new string(passwordChar[0], 10);
                }));

        public static readonly DependencyProperty ShowPseudoPasswordProperty =
            DependencyProperty.Register(nameof(ShowPseudoPassword), typeof(bool), typeof(PlaceholderPasswordBox),
                new PropertyMetadata(false, (o, args) => { }, (o, value) =>
                {
                    var box = (PlaceholderPasswordBox) o;
                    var show = (bool) value;
                    box.PlaceholderTextBlock.Visibility = show && box.PasswordBox.Password.Length <= 0
                        ? Visibility.Visible
                        : Visibility.Hidden;
                    return show;
                }));

        public PlaceholderPasswordBox()
        {
            InitializeComponent();
            // A default metadata value never raises the changed callback, so the default mask must
            // be built here, after InitializeComponent has created the text block.
            PlaceholderTextBlock.Text = new string(PasswordChar[0], 10);
        }

        public string PlaceholderText
        {
            get => (string) GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        /// <summary>
        /// Not a dependency property: it reads and writes the inner box directly and holds no value
        /// of its own.
        /// </summary>
        public string Password
        {
            get => PasswordBox.Password;
            set => PasswordBox.Password = value;
        }

        public string PasswordChar
        {
            get => (string) GetValue(PasswordCharProperty);
            set => SetValue(PasswordCharProperty, value);
        }

        public bool ShowPseudoPassword
        {
            get => (bool) GetValue(ShowPseudoPasswordProperty);
            set => SetValue(ShowPseudoPasswordProperty, value);
        }

        /// <summary>
        /// Applies the same rule as the coerce callback, so typing a first character hides the mask
        /// and clearing the box shows it again.
        /// </summary>
        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            PlaceholderTextBlock.Visibility = ShowPseudoPassword && PasswordBox.Password.Length <= 0
                ? Visibility.Visible
                : Visibility.Hidden;
        }
    }
}
