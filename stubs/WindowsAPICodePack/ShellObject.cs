// Stand-in for Microsoft.WindowsAPICodePack.Shell.ShellObject: the media properties of a video file (duration, video bitrate, frame rate), read from the file's MP4 boxes.
using System;
using System.IO;
using System.Text;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : IDisposable
    {
        private ShellObject(string path)
        {
            ulong? duration = null;
            uint? bitrate = null;
            uint? frameRate = null;
            using (FileStream stream = File.OpenRead(path))
            {
                Mp4Info info = new Mp4Info();
                ReadBoxes(stream, stream.Length, info, null);
                if (info.MovieTimescale > 0)
                {
                    duration = (ulong)(info.MovieDuration * 10000000.0 / info.MovieTimescale);
                }
                if (info.VideoTimescale > 0 && info.VideoDuration > 0)
                {
                    double seconds = (double)info.VideoDuration / info.VideoTimescale;
                    bitrate = (uint)(info.VideoBytes * 8 / seconds);
                    frameRate = (uint)(info.VideoSamples * 1000 / seconds);
                }
            }
            Properties = new ShellProperties(duration, bitrate, frameRate);
        }

        public ShellProperties Properties { get; private set; }

        public static ShellObject FromParsingName(string parsingName)
        {
            return new ShellObject(parsingName);
        }

        public void Dispose()
        {
        }

        private class Mp4Info
        {
            public long MovieTimescale, MovieDuration, VideoTimescale, VideoDuration, VideoSamples, VideoBytes;
        }

        private class Track
        {
            public string Handler;
            public long Timescale, Duration, Samples, Bytes;
        }

        private static void ReadBoxes(Stream stream, long end, Mp4Info info, Track track)
        {
            byte[] header = new byte[8];
            while (stream.Position + 8 <= end)
            {
                long start = stream.Position;
                stream.Read(header, 0, 8);
                long size = ReadUInt32(header, 0);
                string type = Encoding.ASCII.GetString(header, 4, 4);
                if (size == 1)
                {
                    byte[] large = new byte[8];
                    stream.Read(large, 0, 8);
                    size = (ReadUInt32(large, 0) << 32) | ReadUInt32(large, 4);
                }
                else if (size == 0)
                {
                    size = end - start;
                }
                long boxEnd = start + size;
                if (size < 8 || boxEnd > end)
                {
                    return;
                }
                switch (type)
                {
                    case "moov":
                    case "mdia":
                    case "minf":
                    case "stbl":
                        ReadBoxes(stream, boxEnd, info, track);
                        break;
                    case "trak":
                        Track newTrack = new Track();
                        ReadBoxes(stream, boxEnd, info, newTrack);
                        if (newTrack.Handler == "vide" && info.VideoTimescale == 0)
                        {
                            info.VideoTimescale = newTrack.Timescale;
                            info.VideoDuration = newTrack.Duration;
                            info.VideoSamples = newTrack.Samples;
                            info.VideoBytes = newTrack.Bytes;
                        }
                        break;
                    default:
                        byte[] body = new byte[Math.Min(boxEnd - stream.Position, type == "stsz" ? int.MaxValue : 64)];
                        stream.Read(body, 0, body.Length);
                        ReadLeaf(type, body, info, track);
                        break;
                }
                stream.Position = boxEnd;
            }
        }

        private static void ReadLeaf(string type, byte[] body, Mp4Info info, Track track)
        {
            if (body.Length < 12)
            {
                return;
            }
            bool version1 = body[0] == 1;
            if (type == "mvhd" || (type == "mdhd" && track != null))
            {
                long timescale = ReadUInt32(body, version1 ? 20 : 12);
                long duration = version1 ? (ReadUInt32(body, 24) << 32) | ReadUInt32(body, 28) : ReadUInt32(body, 16);
                if (type == "mvhd")
                {
                    info.MovieTimescale = timescale;
                    info.MovieDuration = duration;
                }
                else
                {
                    track.Timescale = timescale;
                    track.Duration = duration;
                }
            }
            else if (type == "hdlr" && track != null)
            {
                track.Handler = Encoding.ASCII.GetString(body, 8, 4);
            }
            else if (type == "stsz" && track != null)
            {
                long sampleSize = ReadUInt32(body, 4);
                track.Samples = ReadUInt32(body, 8);
                if (sampleSize != 0)
                {
                    track.Bytes = sampleSize * track.Samples;
                }
                else
                {
                    for (int i = 12; i + 4 <= body.Length; i += 4)
                    {
                        track.Bytes += ReadUInt32(body, i);
                    }
                }
            }
        }

        private static long ReadUInt32(byte[] data, int offset)
        {
            return ((long)data[offset] << 24) | ((long)data[offset + 1] << 16) | ((long)data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
