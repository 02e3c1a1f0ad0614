// Stand-in for the device camera and gallery behind Plugin.Media: the person's choices come from a queue; photos are 64x64 white PNGs in $SAFENOTES_DATA/cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class MediaStandIn
    {
        /// <summary>The device has a camera (IsCameraAvailable, IsTakePhotoSupported).</summary>
        public static bool HasCamera = true;

        /// <summary>Each camera or gallery visit takes the next number: how many photos the person takes or picks; 0 = cancels.
        /// Taking or picking one photo counts any number above 0 as one.</summary>
        public static readonly Queue<int> Photos = new Queue<int>();

        /// <summary>Paths of the placeholder photos handed to the app, in order.</summary>
        public static readonly List<string> Files = new List<string>();

        private static int _count;

        public static void Reset()
        {
            HasCamera = true;
            lock (Photos)
            {
                Photos.Clear();
                Files.Clear();
            }
        }

        internal static List<MediaFile> NextPhotos(string source)
        {
            var result = new List<MediaFile>();
            lock (Photos)
            {
                if (Photos.Count == 0)
                    throw new InvalidOperationException("MediaStandIn.Photos is empty: nothing says what the person does in the " + source + ".");
                var count = Photos.Dequeue();
                var data = Environment.GetEnvironmentVariable("SAFENOTES_DATA");
                var cache = Directory.CreateDirectory(Path.Combine(string.IsNullOrEmpty(data) ? Path.Combine(Path.GetTempPath(), "safenotes-data") : data, "cache")).FullName;
                for (var i = 0; i < count; i++)
                {
                    var path = Path.Combine(cache, $"{source}-{DateTime.Now.Ticks}-{++_count}.png");
                    File.WriteAllBytes(path, WhitePng(64));
                    Files.Add(path);
                    result.Add(new MediaFile(path));
                }
            }
            return result;
        }

        // A grey-scale 8-bit PNG, every pixel white.
        private static byte[] WhitePng(int size)
        {
            var raw = new byte[size * (size + 1)];
            for (var i = 0; i < raw.Length; i++)
                raw[i] = i % (size + 1) == 0 ? (byte)0 : (byte)255;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, (uint)size);
            BigEndian(header, 4, (uint)size);
            header[8] = 8;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", ZLib(raw));
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] ZLib(byte[] data)
        {
            var output = new MemoryStream();
            output.WriteByte(0x78);
            output.WriteByte(0x9C);
            using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
                deflate.Write(data, 0, data.Length);
            uint a = 1, b = 0;
            foreach (var d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            var adler = new byte[4];
            BigEndian(adler, 0, (b << 16) | a);
            output.Write(adler, 0, 4);
            return output.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            BigEndian(chunk, 0, (uint)data.Length);
            for (var i = 0; i < 4; i++)
                chunk[4 + i] = (byte)type[i];
            Array.Copy(data, 0, chunk, 8, data.Length);
            var crc = 0xFFFFFFFFu;
            for (var i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            BigEndian(chunk, data.Length + 8, ~crc);
            png.Write(chunk, 0, chunk.Length);
        }

        private static void BigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
