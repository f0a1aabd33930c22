/*
 * Flags recording an update's outcome; both values can be combined.
 */
using System;

namespace APIUpdater.Framework.Core
{
    [Flags]
    public enum APIUpdaterState
    {
        CodeUpdated = 1,
        NonRecoverableError = 2
    }
}
