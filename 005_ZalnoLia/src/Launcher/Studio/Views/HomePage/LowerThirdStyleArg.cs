/*
 * Pairs a lower-third layout type with a logo string in one object.
 */
using Launcher.Studio.Models.Project;

namespace Launcher.Studio.Views.HomePage
{
    public class LowerThirdStyleArg
    {
        public LowerThirdType ltStyle { get; set; }
        public string logo { get; set; }
    }
}
