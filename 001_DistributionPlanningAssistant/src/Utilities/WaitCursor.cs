/*
 * Shows the wait cursor across the application during a using block and restores the previous
 * override on dispose, so nested uses unwind in order.
 */
using System;
using System.Windows.Input;

namespace DistributionPlanningAssistant.Utilities
{
    public class WaitCursor : IDisposable
    {
        private Cursor _previousCursor;

        public WaitCursor()
        {
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }

        #endregion
    }
}
