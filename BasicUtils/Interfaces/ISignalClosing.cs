using System;

namespace BasicUtils.Interfaces
{
    /// <summary>
    /// A control that asks whatever hosts it to close it.
    /// </summary>
    public interface ISignalClosing
    {
        event EventHandler ClosingSignal;
    }
}
