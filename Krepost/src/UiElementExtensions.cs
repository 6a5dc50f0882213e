using System;
using System.Windows;
using System.Windows.Threading;

public static class UiElementExtensions
{
    private static Action EmptyDelegate = delegate() { };

    /// <summary>
    /// Lets the dispatcher process pending render work for the element
    /// </summary>
    public static void ForceRender(this UIElement element)
    {
        // Blocks until queued work at Render priority or higher has run.
        element.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
    }
}
