// Stand-in for the maker's avatar renderer MilerelAvatar.exe: only "-createThumbnail" does work here; it writes a blank PNG thumbnail.
using System;
using System.IO;

namespace MilerelAvatar
{
    public static class Program
    {
        // A 1x1 transparent PNG.
        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        public static int Main(string[] args)
        {
            if (Array.IndexOf(args, "-createThumbnail") < 0)
            {
                return 0;
            }
            string model = ArgumentAfter(args, "-inModelPath");
            string thumbnail = ArgumentAfter(args, "-outThumbnailPath");
            if (model == null || thumbnail == null || !File.Exists(model))
            {
                Console.Error.WriteLine("MilerelAvatar: -inModelPath must name an existing model and -outThumbnailPath a file");
                return 1;
            }
            File.WriteAllBytes(thumbnail, BlankPng);
            return 0;
        }

        private static string ArgumentAfter(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
