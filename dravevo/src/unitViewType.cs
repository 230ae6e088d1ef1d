namespace dravevo
{
    /// <summary>
    /// Unit item of a combo box: the unit's name and the text shown for it.
    /// </summary>
    public class unitViewType
    {
        public string unitName { get; set; }
        public string translation { get; set; }
    }
}
