// Stand-in for the Extended WPF Toolkit's DateTimePicker (xctk), which no registry here serves:
// a text box that edits a date and time as text, with Value read from and written to Text.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        /// <summary>The date and time the text holds, or null when it holds none.</summary>
        public DateTime? Value
        {
            get
            {
                DateTime value;
                return DateTime.TryParse(Text, out value) ? value : (DateTime?)null;
            }
            set
            {
                Text = value.HasValue ? value.Value.ToString() : string.Empty;
            }
        }
    }
}
