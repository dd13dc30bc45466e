/*
 * Lets the user choose how to enter a code; shown when the scan view goes back.
 */
namespace RalviTra.IxneRia.UI
{
    public class UICodeChoiceView : UIView
    {
    }
}
