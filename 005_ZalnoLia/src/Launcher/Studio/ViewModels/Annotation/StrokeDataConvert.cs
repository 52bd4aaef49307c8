/*
 * Holds two fixed Guid keys, named for stroke ID and stroke group ID, parsed once when the class
 * is first used.
 */
using System;
using System.Windows.Ink;

namespace Launcher.Studio.ViewModels.Annotation
{
    public class StrokeDataConvert
    {
        internal static Guid STROKE_ID_GUID_KEY = Guid.Parse("{23640904-6251-4c12-A42C-0FBF6901E62A}");
        internal static Guid STROKE_GROUPID_GUID_KEY = Guid.Parse("{434289DB-2E0C-4017-87AB-77DC5EC5BE42}");
    }
}
