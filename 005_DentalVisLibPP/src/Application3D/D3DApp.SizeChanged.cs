using System;
using System.Collections.Generic;

namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp
    {
        private readonly List<Action> _sizeChangedHandlers = new();

        /// <summary>
        /// Runs the handler after every resize of the view, once its size dependent resources are made.
        /// </summary>
        public void AddSizeChanged(Action handler)
        {
            lock (_sizeChangedHandlers)
                _sizeChangedHandlers.Add(handler);
        }

        public void RemoveSizeChanged(Action handler)
        {
            lock (_sizeChangedHandlers)
                _sizeChangedHandlers.Remove(handler);
        }

        private void RaiseSizeChanged()
        {
            Action[] handlers;
            lock (_sizeChangedHandlers)
                handlers = _sizeChangedHandlers.ToArray();
            foreach (var h in handlers)
                h();
        }
    }
}
