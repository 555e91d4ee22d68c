/*
 * Lists the layout modes the program can be in: none, planning or sailing.
 */
namespace WELNEVEL.NAVIS
{
    public enum LayoutModes
    {
        None,
        Planning,
        Sailing
    }
}
