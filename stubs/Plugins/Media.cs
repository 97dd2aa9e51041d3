// Stand-in of Plugin.Media (the camera): only the members Alrerel calls. The phone's camera takes a small PNG picture
// (a gradient tinted by the time it was taken) and saves it; the phone stand-in shows each photo.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool SaveToAlbum { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new MediaImplementation();
    }

    public class MediaImplementation : IMedia
    {
        private static readonly uint[] _crcTable = CrcTable();

        public bool IsCameraAvailable { get; set; } = true;

        public bool IsTakePhotoSupported => IsCameraAvailable;

        /// <summary>Where photos are saved (a folder of the phone's storage).</summary>
        public string StorageDirectory { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "alrerel-phone", "Pictures");

        /// <summary>Raised with each photo taken (e.g. to print "[camera] photo ...").</summary>
        public event EventHandler<MediaFile> PhotoTaken;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsCameraAvailable)
            {
                throw new NotSupportedException("No camera available.");
            }
            var directory = System.IO.Path.Combine(StorageDirectory, options?.Directory ?? "");
            Directory.CreateDirectory(directory);
            // Any extension in Name is dropped and the file always gets .png. CompressionQuality
            // and SaveToAlbum go unused, whereas Plugin.Media saves a JPEG compressed at that
            // quality and can copy it to the photo album.
            var name = System.IO.Path.GetFileNameWithoutExtension(options?.Name ?? "") is var n && n.Length > 0 ? n : $"IMG_{DateTime.Now:yyyyMMdd_HHmmss_fff}";
            var path = System.IO.Path.Combine(directory, name + ".png");
            File.WriteAllBytes(path, Picture(64, 48, DateTime.Now.Second * 4));
            var file = new MediaFile(path);
            PhotoTaken?.Invoke(this, file);
            // A photo is always returned here, but Plugin.Media returns null when the user backs
            // out of the camera.
            return Task.FromResult(file);
        }

        // An RGB PNG: red across, green down, blue from the tint.
        private static byte[] Picture(int width, int height, int tint)
        {
            var raw = new MemoryStream();
            for (var y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (var x = 0; x < width; x++)
                {
                    raw.WriteByte((byte)(x * 255 / width));
                    raw.WriteByte((byte)(y * 255 / height));
                    raw.WriteByte((byte)tint);
                }
            }
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                raw.WriteTo(zlib);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
            data.CopyTo(typed, 4);
            var number = new byte[4];
            BigEndian(number, 0, (uint)data.Length);
            png.Write(number);
            png.Write(typed);
            var crc = 0xFFFFFFFFu;
            foreach (var b in typed)
            {
                crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            BigEndian(number, 0, crc ^ 0xFFFFFFFFu);
            png.Write(number);
        }

        private static void BigEndian(byte[] buffer, int at, uint value)
        {
            buffer[at] = (byte)(value >> 24);
            buffer[at + 1] = (byte)(value >> 16);
            buffer[at + 2] = (byte)(value >> 8);
            buffer[at + 3] = (byte)value;
        }

        private static uint[] CrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
