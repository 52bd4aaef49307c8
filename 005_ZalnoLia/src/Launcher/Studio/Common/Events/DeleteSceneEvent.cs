using Launcher.Studio.Models.Project;
using System;

namespace Launcher.Studio.Common.Events
{
    public static class DeleteSceneEvent
    {
        public static Action<SceneEntityModel> OnSceneDeleted;
    }
}
