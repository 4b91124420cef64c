using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace DalviTra
{
    /// <summary>
    /// A header line, the input and a red alert line. The views pass these controls as
    /// ContentControl, so IsFocused and Focus() speak for the inner input box.
    /// </summary>
    public class HintControl<T> : ContentControl where T : Control, new()
    {
        protected readonly T box = new T();
        protected readonly TextBlock header = new TextBlock();
        protected readonly TextBlock alert = new TextBlock { Foreground = Brushes.Red };

        public HintControl()
        {
            Content = new StackPanel { Children = { header, box, alert } };
            // The DataContext is a TextHintModel, except where a subclass binds the alert itself.
            alert.SetBinding(TextBlock.TextProperty, "Alert");
        }

        public string Hint
        {
            get => header.Text;
            set => header.Text = value;
        }

        public new bool IsFocused => box.IsKeyboardFocusWithin;

        public new bool Focus() => box.Focus();
    }

    /// <summary>
    /// Edits the Text of the TextHintModel that is its DataContext and shows its Alert.
    /// </summary>
    public class TextBoxWithHint : HintControl<TextBox>
    {
        public TextBoxWithHint()
        {
            box.SetBinding(TextBox.TextProperty, new Binding("Text") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }
    }

    /// <summary>
    /// PasswordBox.Password cannot be bound, so the box and the TextHintModel that is its
    /// DataContext are kept in step both ways by hand.
    /// </summary>
    public class PasswordBoxWithHint : HintControl<PasswordBox>
    {
        TextHintModel model;

        public PasswordBoxWithHint()
        {
            box.PasswordChanged += (s, e) =>
            {
                if (model != null && model.Text != box.Password)
                    model.Text = box.Password;
            };
            DataContextChanged += (s, e) =>
            {
                if (model != null)
                    model.PropertyChanged -= ModelChanged;
                model = e.NewValue as TextHintModel;
                if (model != null)
                    model.PropertyChanged += ModelChanged;
                ModelChanged(this, null);
            };
        }

        void ModelChanged(object sender, PropertyChangedEventArgs e)
        {
            var text = model?.Text ?? "";
            if (box.Password != text)
                box.Password = text;
        }
    }

    /// <summary>
    /// A header over a ComboBox that shows each ComboBoxWithHeaderItem by its Name.
    /// </summary>
    public class ComboBoxWithHeader : HintControl<ComboBox>
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ComboBoxWithHeader));
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(ComboBoxWithHeader),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty AlertProperty =
            DependencyProperty.Register("Alert", typeof(string), typeof(ComboBoxWithHeader));

        public ComboBoxWithHeader()
        {
            box.DisplayMemberPath = "Name";
            box.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ItemsSource") { Source = this });
            box.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedItem") { Source = this, Mode = BindingMode.TwoWay });
            alert.SetBinding(TextBlock.TextProperty, new Binding("Alert") { Source = this });
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string Alert
        {
            get => (string)GetValue(AlertProperty);
            set => SetValue(AlertProperty, value);
        }
    }

    /// <summary>
    /// The forms' main buttons; the skeleton's plain style has no icon art.
    /// </summary>
    public class ButtonWithIcon : Button
    {
    }
}
