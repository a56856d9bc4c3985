using System.Threading.Tasks;

namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp
    {
        private D3DAppDispatcher _dispatcher;

        /// <summary>
        /// Lets a long computation hand the view a turn between its steps (see D3DAppDispatcher).
        /// </summary>
        public D3DAppDispatcher Dispatcher => _dispatcher ??= new D3DAppDispatcher(this);
    }

    /// <summary>
    /// Hands the view a turn: asks for a redraw and gives pending work on the calling context a
    /// chance to run before the caller goes on.
    /// </summary>
    public class D3DAppDispatcher
    {
        private readonly D3DApp _owner;

        public D3DAppDispatcher(D3DApp owner)
        {
            _owner = owner;
        }

        /// <param name="slimUpdate">Redraw only the 2D overlay instead of the full scene.</param>
        /// <param name="delayMs">Milliseconds to wait; 0 only yields.</param>
        /// <param name="requestUpdate">Ask for a redraw before yielding.</param>
        /// <param name="renderNow">Draw the frame at once instead of on the next render tick.</param>
        public async Task Raise(bool slimUpdate, int delayMs, bool requestUpdate, bool renderNow)
        {
            if (requestUpdate)
            {
                if (slimUpdate) _owner.RequestSlimUpdate();
                else _owner.RequestUpdate();
            }

            if (renderNow) _owner.Render();

            if (delayMs > 0) await Task.Delay(delayMs);
            else await Task.Yield();
        }
    }
}
