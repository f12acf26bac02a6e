/*
 * Shows a message around a countdown that starts at CountdownTime and loses one second per tick.
 * OnInitialized picks the positioning class and starts a System.Timers.Timer. Its Elapsed handler
 * subtracts a second, formats what remains and stops the timer at zero. Elapsed fires off the
 * render thread, so each tick re-renders through InvokeAsync, and Dispose releases the timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Timers;

namespace SharedUI.Shared.Common;

public class MMCountdown : ComponentBase, IDisposable
{
    [Parameter]
    public TimeSpan CountdownTime { get; set; }

    [Parameter]
    public string MessagePrefix { get; set; }

    [Parameter]
    public string MessageSuffix { get; set; }

    [Parameter]
    public bool CountdownPositionFixed { get; set; } = false;

    private TimeSpan tmrSpan;
    private string time = "";
    /// <summary>
    /// Class that pins the box with the fixed rule written in BuildRenderTree; cleared when
    /// CountdownPositionFixed is true.
    /// </summary>
    private string csFloat = "flotante";

    private System.Timers.Timer tmrCountDown;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n.flotante {\r\n\tdisplay: scroll;\r\n\tposition: fixed;\r\n\tbottom: 50px;\r\n\tleft: 800px;\r\n\tz-index: 3000;\r\n\tpadding:5px;\r\n\tborder-radius:10px;\r\n\tbox-shadow:initial;\r\n}\r\n</style>\r\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "box " + csFloat);
        builder.AddAttribute(3, "style", "background-color:white");
        builder.OpenElement(4, "span");
        builder.AddContent(5, MessagePrefix);
        builder.AddContent(6, " ");
        // time stays empty until the first tick, so for the first second only the prefix and
        // suffix appear.
        builder.AddContent(7, time);
        builder.AddContent(8, " ");
        builder.AddContent(9, MessageSuffix);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        if (CountdownPositionFixed)
        {
            csFloat = "";
        }
        resetCount();
        base.OnInitialized();
    }

    void resetCount()
    {
        tmrCountDown = new System.Timers.Timer(new TimeSpan(0, 0, 1));
        tmrCountDown.Elapsed += new ElapsedEventHandler(Count);
        tmrCountDown.Start();

        tmrSpan = CountdownTime;
    }

    private void Count(object sender, ElapsedEventArgs eventArgs)
    {
        tmrSpan = tmrSpan - new TimeSpan(0, 0, 1);
        // Below one second the display settles on 00:00 - and the timer stops. Starting from 3
        // seconds, the ticks show 00:02, 00:01, then 00:00 -.
        if (tmrSpan < TimeSpan.FromSeconds(1))
        {
            time = "00:00 -";
            tmrCountDown.Stop();
        }
        else
        {
            // Hours appear only from one hour up, so 65 minutes shows as 1:05:00 and 59 minutes as
            // 59:00.
            time = tmrSpan.ToString(tmrSpan.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss");
        }
        InvokeAsync(StateHasChanged);   
    }

    public void Dispose() => tmrCountDown?.Dispose();
}
