/*
 * Shows the wait cursor for the lifetime of a waitCursor; disposing it in a using block restores
 * whatever override cursor was there before.
 */
using System;
using System.Windows.Input;

namespace RetroLibrary
{
    public class clsMousePointers
    {
        public class waitCursor : IDisposable
        {
            private Cursor csrPrev;

            public waitCursor()
            {
                csrPrev = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            }

            public void Dispose()
            {
                Mouse.OverrideCursor = csrPrev;
            }
        }
    }
}
