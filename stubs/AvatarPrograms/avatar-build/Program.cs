// Stand-in for the maker's model converter avatar-build.exe: "converts" -i to -o by copying the model, and writes the LOD2 output beside it.
using System;
using System.IO;

namespace AvatarBuild
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string input = ArgumentAfter(args, "-i");
            string output = ArgumentAfter(args, "-o");
            if (input == null || output == null || !File.Exists(input))
            {
                Console.Error.WriteLine("avatar-build: -i must name an existing model and -o the output");
                return 1;
            }
            File.Copy(input, output, true);
            // The optimize pipeline also writes <output>.LOD2.vrm, which is the file PresenterAvatar imports.
            File.Copy(input, Path.ChangeExtension(output, "LOD2" + Path.GetExtension(output)), true);
            return 0;
        }

        private static string ArgumentAfter(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
