/*
 * Shown while a scanned key is checked.
 */
namespace RalviTra.IxneRia.UI
{
    public class UILoadingScreen : UIView
    {
    }
}
