/*
 * A ListBox that scrolls whichever item becomes selected into view after the base selection
 * handling.
 */
using System.Windows.Controls;

namespace DordeRo.Controls;

public class AutoScrollListBox : ListBox
{
    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        ScrollIntoView(SelectedItem);
    }
}
