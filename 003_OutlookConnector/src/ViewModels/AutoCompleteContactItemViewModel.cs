using System;

namespace OutlookConnector.ViewModels
{
    /// <summary>One hit of the search as you type: a name with one of its numbers. Sorted by name, then number type.</summary>
    public class AutoCompleteContactItemViewModel : ViewModelBase, IComparable<AutoCompleteContactItemViewModel>
    {
        public string FullName { get; set; }
        public string Number { get; set; }
        public string NumberName { get; set; }

        public int CompareTo(AutoCompleteContactItemViewModel other)
        {
            var result = string.Compare(FullName, other.FullName, StringComparison.CurrentCultureIgnoreCase);
            return result != 0 ? result : string.Compare(NumberName, other.NumberName, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return FullName + " " + Number;
        }
    }
}
