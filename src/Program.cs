using System.Diagnostics;

namespace SkypeSedator
{
    /// <summary>
    /// Yields the process to watch, or null when none is running yet.
    /// </summary>
    public delegate Process GetProcessDelegate();
}
