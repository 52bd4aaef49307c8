/*
 * Exposes one fixed GUID, named Downloads, as a shared read-only known-folder identifier.
 */
using System;
using System.Runtime.InteropServices;

namespace Launcher.Studio.Common
{
    public static class KnownFolder
    {
        public static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
    }

}
