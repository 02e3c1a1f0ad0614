// Stand-in for Syncfusion.Pdf's font handling: serves PdfSharpCore the fonts loaded from streams and DejaVu for standard fonts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using PdfSharpCore.Fonts;

namespace Syncfusion.Pdf.Graphics
{
    internal sealed class FontStore : IFontResolver
    {
        internal const string Helvetica = "Helvetica";
        private const string DejaVuFolder = "/usr/share/fonts/truetype/dejavu";
        private static readonly FontStore Instance = new FontStore();
        private readonly Dictionary<string, byte[]> faces = new Dictionary<string, byte[]>();

        public string DefaultFontName => Helvetica;

        /// <summary>Makes PdfSharpCore ask this store for fonts (done before any font is made).</summary>
        internal static void Install()
        {
            if (GlobalFontSettings.FontResolver != Instance)
            {
                GlobalFontSettings.FontResolver = Instance;
            }
        }

        /// <summary>Keeps a TrueType font read from a stream and returns the family name to ask for it by.</summary>
        internal static string Register(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            var bytes = buffer.ToArray();
            string name;
            using (var sha = SHA1.Create())
            {
                name = "SfTtf-" + BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "");
            }
            lock (Instance.faces)
            {
                Instance.faces[name] = bytes;
            }
            return name;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (familyName == Helvetica)
            {
                // The italic flag is not read, so italic text comes out upright.
                return new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans");
            }
            lock (faces)
            {
                return faces.ContainsKey(familyName) ? new FontResolverInfo(familyName) : null;
            }
        }

        public byte[] GetFont(string faceName)
        {
            lock (faces)
            {
                if (faces.TryGetValue(faceName, out var bytes))
                {
                    return bytes;
                }
            }
            var path = Path.Combine(DejaVuFolder, faceName + ".ttf");
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The PDF stand-in draws standard fonts with DejaVu (Debian package fonts-dejavu-core), which is not installed.", path);
            }
            var font = File.ReadAllBytes(path);
            lock (faces)
            {
                faces[faceName] = font;
            }
            return font;
        }
    }
}
