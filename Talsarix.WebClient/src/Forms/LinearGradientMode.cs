/*
 * Four gradient directions plus None. Horizontal comes first, so it is the default value.
 */
namespace Talsarix.WebClient.Forms
{
    public enum LinearGradientMode
    {
        Horizontal,
        Vertical,
        ForwardDiagonal,
        BackwardDiagonal,
        None
    }
}
