/*
 * Declares a parameterless void delegate for trim-area-selected notifications.
 */
using System.Windows;
using System.Windows.Controls;

namespace StudioResources.VidePlayer
{
    public delegate void TrimAreaSelectedEventHandler();
}
