/*
 * Reports whether a page has a platform renderer.
 */
using Xamarin.Forms;

namespace Alrerel.Interfaces
{
    public interface IRendererResolver
    {
        bool HasRenderer(Page page);
    }
}
