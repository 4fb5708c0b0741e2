using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DordeRo.Controls;

public class CustomCalendar : Calendar
{
    // Fix weird bug where mouse capture remains set and date selection stops working
    protected override void OnGotMouseCapture(MouseEventArgs e)
    {
        // The base handler is not called, so capture is released only here.
        var source = e.OriginalSource as System.Windows.UIElement;

        // Releasing capture on day buttons and calendar items lets later clicks select dates
        // again.
        if (source is CalendarDayButton or CalendarItem)
        {
            source.ReleaseMouseCapture();
        }
    }
}
