using System;
using System.Collections.Generic;

namespace com.evritra.writeanywhere.view
{
    /// <summary>
    /// Ink canvases that are let go of together.
    /// </summary>
    public class WAInkCanvasGroup : List<WAInkCanvas>, IDisposable
    {
        public void Dispose()
        {
            ForEach(canvas => canvas.Dispose());
            Clear();
        }
    }
}
