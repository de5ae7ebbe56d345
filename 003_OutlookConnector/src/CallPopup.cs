using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OutlookConnector
{
    /// <summary>
    /// The incoming-call popup: name, company and number of its CallPopupViewModel (DataContext).
    /// A WPF window; Mono has no WPF, so under Mono it cannot be made.
    /// </summary>
    public class CallPopup : Window
    {
        public CallPopup()
        {
            Width = 300;
            Height = 110;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            var panel = new StackPanel { Margin = new Thickness(8) };
            foreach (var property in new[] { "FullName", "CompanyName", "Number" })
            {
                var text = new TextBlock();
                text.SetBinding(TextBlock.TextProperty, new Binding(property));
                panel.Children.Add(text);
            }
            Content = panel;
        }
    }
}
