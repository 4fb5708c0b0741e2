/*
 * An integer spin box whose Value is kept in step with a text box and up and down buttons. Each
 * Value change rewrites the text and updates which buttons are enabled, while Minimum or Maximum
 * changes only update the buttons and leave Value itself unadjusted. Typed text is committed on
 * Enter, the Up or Down keys, or losing focus. It is parsed and clamped into the range, and
 * unparsable text is replaced by the current Value.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace DordeRo.Controls;

public partial class NumericUpDown
{
    /// <summary>
    /// Binds two-way by default, so a bound source receives edits made through the control without
    /// the binding having to ask for it.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value),
        typeof(int),
        typeof(NumericUpDown),
        new FrameworkPropertyMetadata(
            0,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnValuePropertyChanged
        )
    );

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum),
        typeof(int),
        typeof(NumericUpDown),
        new FrameworkPropertyMetadata(
            0,
            OnMinimumPropertyChanged
        )
    );

    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        nameof(Maximum),
        typeof(int),
        typeof(NumericUpDown),
        new FrameworkPropertyMetadata(
            100,
            OnMaximumPropertyChanged
        )
    );

    private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((NumericUpDown)d).OnValuePropertyChanged();
    }

    private void OnValuePropertyChanged()
    {
        UpdateTextFromValue();
        UpdateButtonsEnabled();
    }

    private static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((NumericUpDown)d).OnMinimumPropertyChanged();
    }

    private void OnMinimumPropertyChanged()
    {
        UpdateButtonsEnabled();
    }

    private static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((NumericUpDown)d).OnMaximumPropertyChanged();
    }

    private void OnMaximumPropertyChanged()
    {
        UpdateButtonsEnabled();
    }

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public int Minimum
    {
        get => (int)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public int Maximum
    {
        get => (int)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public NumericUpDown()
    {
        InitializeComponent();
        // The default 0 never raises the changed callback, so the text box is filled here once.
        UpdateTextFromValue();
    }

    private void UpdateButtonsEnabled()
    {
        // With Minimum 0 and Maximum 100, a Value of 100 disables Up but keeps Down enabled.
        UpButton.IsEnabled = Value < Maximum;
        DownButton.IsEnabled = Value > Minimum;
    }

    private void UpButton_Click(object sender, RoutedEventArgs e)
    {
        Increment();
    }

    private void DownButton_Click(object sender, RoutedEventArgs e)
    {
        Decrement();
    }

    private void Increment()
    {
        // Clamping also pulls an out-of-range Value back: with Value 150 and Maximum lowered to
        // 100, Increment sets 100.
        Value = Math.Min(Value + 1, Maximum);
    }

    private void Decrement()
    {
        Value = Math.Max(Value - 1, Minimum);
    }

    private void UpdateTextFromValue()
    {
        ValueTextBox.Text = Value.ToString();
    }

    private void UpdateValueFromText()
    {
        if (int.TryParse(ValueTextBox.Text, out int newValue))
        {
            // Typed text is clamped into range: "250" with range 0 to 100 becomes 100, and "-5"
            // becomes 0.
            Value = Math.Min(Maximum, Math.Max(newValue, Minimum));
        }

        // Runs even when parsing fails or Value is unchanged, since no callback would fire then.
        // For example, "abc" reverts to the current number and "007" becomes "7".
        UpdateTextFromValue();
    }

    private void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Return:
                UpdateValueFromText();
                // Marking the key handled keeps the text box from also acting on it; other keys
                // pass through.
                e.Handled = true;
                break;
            case Key.Up:
                // Commits the typed text first, so the step starts from what is shown: typing 42
                // then pressing Up gives 43.
                UpdateValueFromText();
                Increment();
                e.Handled = true;
                break;
            case Key.Down:
                UpdateValueFromText();
                Decrement();
                e.Handled = true;
                break;
        }
    }

    private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        UpdateValueFromText();
    }
}
