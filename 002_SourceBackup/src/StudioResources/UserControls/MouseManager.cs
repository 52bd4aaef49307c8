using System;
using System.IO;
using System.Windows.Input;

namespace StudioResources.UserControls
{
    public static class MouseManager
    {
        /// <summary>
        /// Path of a file given relative to the program's folder.
        /// </summary>
        public static string GetAbsolutePath(string relativePath)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
        }

        /// <summary>
        /// Cursor made from a PNG file, with its hot spot at (hotSpotX, hotSpotY).
        /// </summary>
        public static Cursor CreateCursor(string path, int hotSpotX, int hotSpotY)
        {
            byte[] png = File.ReadAllBytes(path);
            // PNG width and height: big-endian at bytes 16 and 20 (IHDR); 0 stands for 256 or more
            int width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
            int height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                // .cur file: header, one directory entry, the PNG image
                writer.Write((short)0);
                writer.Write((short)2);
                writer.Write((short)1);
                writer.Write((byte)(width < 256 ? width : 0));
                writer.Write((byte)(height < 256 ? height : 0));
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((short)hotSpotX);
                writer.Write((short)hotSpotY);
                writer.Write(png.Length);
                writer.Write(22);
                writer.Write(png);
                writer.Flush();
                stream.Position = 0;
                return new Cursor(stream);
            }
        }
    }
}
