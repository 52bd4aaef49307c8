using Launcher.Studio.Models.Project;
using System;

namespace Launcher.Studio.Common.Events
{
    public static class DuplicateSceneEvent
    {
        public static event Action<SceneEntityModel> SceneDuplicated;

        public static void OnSceneDuplicated(SceneEntityModel scene)
        {
            SceneDuplicated?.Invoke(scene);
        }
    }
}
