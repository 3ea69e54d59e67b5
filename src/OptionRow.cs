using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace StuntmanLauncher;

/// <summary>
/// One settings row with a label and a value stepped by &lt; &gt; arrows or the keyboard.
/// Hovering or focusing the row raises HintShown with its help text.
/// </summary>
public sealed class OptionRow : Border
{
    private readonly TextBlock value_;
    private readonly Button prev_, next_;
    private readonly TextBlock label_;
    private List<(string Text, object Value)> options_ = new();
    /// <summary>Fired when the value steps: Left, Right, Enter or Space, or the &lt; &gt; arrow buttons.
    /// Mouse hover/click on the row never steps; it just focuses the row.</summary>
    public event Action<OptionRow>? Changed;
    public event Action<string?>? HintShown;
    public string Hint { get; }
    private int index_;

    public OptionRow(string label, string hint)
    {
        Hint = hint;
        Focusable = true;
        // The default dashed focus rectangle is turned off; keyboard focus is shown by the accent
        // border that UpdateHighlight sets instead.
        FocusVisualStyle = null;
        Padding = new Thickness(14, 0, 6, 0);
        Height = 46;
        Margin = new Thickness(0, 0, 0, 4);
        Background = Brushes.Transparent;
        // Only the left edge has width, so the accent shows as a 3-pixel bar that stays
        // transparent until the row has keyboard focus.
        BorderThickness = new Thickness(3, 0, 0, 0);
        BorderBrush = Brushes.Transparent;
        Cursor = Cursors.Hand;

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // A fixed value column keeps the arrows lined up across rows whatever the text length;
        // longer values are trimmed with an ellipsis.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        label_ = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center,
                                 Style = (Style)Application.Current.Resources["RowLabel"] };

        prev_ = MakeArrow("\uE76B", -1);
        value_ = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center,
                                 VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
                                 Style = (Style)Application.Current.Resources["RowValue"] };
        next_ = MakeArrow("\uE76C", 1);

        Grid.SetColumn(label_, 0);
        Grid.SetColumn(prev_, 1);
        Grid.SetColumn(value_, 2);
        Grid.SetColumn(next_, 3);
        grid.Children.Add(label_);
        grid.Children.Add(prev_);
        grid.Children.Add(value_);
        grid.Children.Add(next_);
        Child = grid;

        // Hover and focus drive the background highlight and the context help;
        // only keyboard focus shows the accent border. Hover never steps.
        MouseEnter += (_, _) => { UpdateHighlight(); HintShown?.Invoke(Hint); };
        MouseLeave += (_, _) => UpdateHighlight();
        GotKeyboardFocus += (_, _) => { UpdateHighlight(); HintShown?.Invoke(Hint); };
        LostKeyboardFocus += (_, _) => UpdateHighlight();
        MouseLeftButtonDown += (_, _) => Focus();
        IsEnabledChanged += (_, _) => Opacity = IsEnabled ? 1 : 0.4;
    }

    private Button MakeArrow(string glyph, int step)
    {
        // Arrow buttons never take focus, so keyboard focus and OnKeyDown stay with the row
        // itself.
        var b = new Button { Content = glyph, Style = (Style)Application.Current.Resources["ArrowButton"],
                              Focusable = false };
        b.Click += (_, _) =>
        {
            // An arrow focuses the row and steps its value.
            Focus();
            Step(step);
        };
        return b;
    }

    /// <summary>Left steps back; Right, Enter and Space step forward.</summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key is Key.Left) { Step(-1); e.Handled = true; }
        else if (e.Key is Key.Right or Key.Enter or Key.Space) { Step(1); e.Handled = true; }
        base.OnKeyDown(e);
    }

    private void UpdateHighlight()
    {
        var active = IsKeyboardFocused || IsMouseOver;
        Background = active ? (Brush)Application.Current.Resources["RowActiveBrush"] : Brushes.Transparent;
        BorderBrush = IsKeyboardFocused ? (Brush)Application.Current.Resources["AccentBrush"] : Brushes.Transparent;
    }

    /// <summary>Keeps the order the caller provides; an unknown selection falls back to the first option.</summary>
    public void SetOptions(IEnumerable<(string Text, object Value)> options, object selected)
    {
        options_ = options.ToList();
        // FindIndex gives -1 for a selection not in the list, and Max turns that into 0. An empty
        // list also leaves index 0.
        index_ = Math.Max(0, options_.FindIndex(o => Equals(o.Value, selected)));
        Refresh();
    }

    /// <summary>
    /// Needs at least one option; index_ is only a valid position while the list is non-empty.
    /// </summary>
    public object Value => options_[index_].Value;
    /// <summary>
    /// An unknown value leaves the selection as it was, and Select never raises Changed.
    /// </summary>
    public void Select(object value) { var i = options_.FindIndex(o => Equals(o.Value, value)); if (i >= 0) { index_ = i; Refresh(); } }

    private void Step(int delta)
    {
        // With zero or one option, or while disabled, nothing steps and Changed is not raised.
        if (options_.Count < 2 || !IsEnabled) return;
        // Adding Count keeps the left side non-negative, since % keeps the sign in C#. With 3
        // options at index 0 and a delta of -1: (0 - 1 + 3) % 3 = 2, wrapping to the last option.
        index_ = (index_ + delta + options_.Count) % options_.Count;
        Refresh();
        Changed?.Invoke(this);
    }

    private void Refresh()
    {
        value_.Text = options_.Count > 0 ? options_[index_].Text : "";
        var multi = options_.Count > 1;
        // Hidden rather than Collapsed keeps the arrow columns' width, so a single-choice value
        // stays where the others are.
        prev_.Visibility = next_.Visibility = multi ? Visibility.Visible : Visibility.Hidden;
    }
}
