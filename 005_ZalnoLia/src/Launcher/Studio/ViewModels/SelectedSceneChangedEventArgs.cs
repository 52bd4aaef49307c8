/*
 * Carries the previous and new selected scene identifiers for a selection change; both are set
 * once by the constructor and cannot be changed afterwards.
 */
using System;

namespace Launcher.Studio.ViewModels
{
    public class SelectedSceneChangedEventArgs
    {
        public SelectedSceneChangedEventArgs(Guid previousSelectedSceneID, Guid newSelectedSceneID)
        {
            this.PreviousSelectedSceneID = previousSelectedSceneID;
            this.NewSelectedSceneID = newSelectedSceneID;
        }
        public Guid PreviousSelectedSceneID { get; private set; }
        public Guid NewSelectedSceneID { get; private set; }
    }
}
