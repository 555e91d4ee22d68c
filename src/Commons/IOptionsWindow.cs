namespace WELNEVEL.NAVIS.Commons
{
    public interface IOptionsWindow
    {
        /// <summary>
        /// While false, the options window can be neither confirmed nor closed.
        /// </summary>
        bool IsOkCancelEnabled { get; set; }
    }
}
