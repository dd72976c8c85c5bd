namespace Gallatia.Controls
{
    /// <summary>
    /// One entry of a ComboCheckBox: Title labels its check box, ShortTitle stands for it in the
    /// header while checked, and UserData carries the caller's own object.
    /// </summary>
    public class ComboCheckBoxItem
    {
        public bool IsChecked { get; set; }
        public string Title { get; set; }
        public string ShortTitle { get; set; }
        public string Link { get; set; }
        public bool IsInGroup { get; set; }
        public object UserData { get; set; }
    }
}
