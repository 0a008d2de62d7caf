namespace Burst_Analyzer.Project
{
    #region Using Directives
    using System.Windows;
    using System.Windows.Controls;
    #endregion

    public class TabItemTextBox : TextBox
    {
        // Declare the routed event
        public static readonly RoutedEvent EnterKeyPressedEvent = EventManager.RegisterRoutedEvent(
            "EnterKeyPressed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TabItemTextBox));

        // Provide CLR accessors for the event
        public event RoutedEventHandler EnterKeyPressed
        {
            add { AddHandler(EnterKeyPressedEvent, value); }
            remove { RemoveHandler(EnterKeyPressedEvent, value); }
        }
    }
}
