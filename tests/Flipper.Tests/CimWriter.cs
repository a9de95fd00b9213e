using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Flipper.Tests
{
    /// <summary>A frame: ID, size in pixels, centre point, the char index of each tile row by row from the
    /// top (-1: an empty tile), and an optional data point (x, y, type).</summary>
    public record CimFrame(uint Id, int Width, int Height, int Cpx, int Cpy, int[] Tiles, int[] Point = null);

    /// <summary>Writes a CIM sprite file as CIM's reader (src/CIMED/CIM.cs) reads it: the files in Data/Cim are
    /// its Example and Palette.</summary>
    public static class CimWriter
    {
        public static readonly byte[][] ExampleTiles = { new byte[] { 0, 1, 2, 3 }, new byte[] { 1, 2, 3, 0 },
            new byte[] { 2, 3, 0, 1 }, new byte[] { 3, 0, 1, 2 }, new byte[] { 3, 2, 1, 0 } };

        /// <summary>Data/Cim/Sprite.xml: five 2x2 tiles, two frames, the sequence Walk, four colours.</summary>
        public static string Example()
        {
            return Write(2, ExampleTiles, new[] { new CimFrame(10, 4, 2, 0, 2, new[] { 0, 4 }, new[] { 1, 1, 7 }),
                new CimFrame(11, 4, 4, 2, 4, new[] { 1, -1, 2, 3 }) }, "Walk", "10", new[] { "ID=\"10\"", "ID=\"11\"", "ID=\"10\" CPX=\"4\"" },
                new uint[] { 0x00000000, 0xFFFF0000, 0xFF00FF00, 0x800000FF });
        }

        /// <summary>A palette CIM (Data/Cim/*Palette.xml): no tiles, one empty frame, the colours.</summary>
        public static string Palette(params uint[] colours)
        {
            return Write(2, new byte[0][], new[] { new CimFrame(0, 0, 0, 0, 0, new int[0]) }, null, null, null, colours);
        }

        /// <summary>8-bit (format 3) square tiles; attributes are written in the order the reader needs them.</summary>
        public static string Write(int tileSize, byte[][] tiles, CimFrame[] frames, string sequence, string freq, string[] cells, uint[] colours)
        {
            List<byte> pixels = new List<byte>();
            foreach (byte[] tile in tiles) pixels.AddRange(tile);
            StringBuilder xml = new StringBuilder("<CIM>\n");
            xml.Append($"<TILE_SET NumberOfTiles=\"{tiles.Length}\" TileWidth=\"{tileSize}\" TileHeight=\"{tileSize}\" Format=\"3\" Data=\"{Pack(pixels)}\"/>\n");
            xml.Append($"<FRAME_POOL NumberOfFrames=\"{frames.Length}\">\n");
            foreach (CimFrame f in frames)
            {
                // Tile map: width and height in tiles, then per tile char index, palette index, hardware
                // attributes (4: empty), attributes.
                List<byte> map = new List<byte>();
                Int(map, (f.Width + tileSize - 1) / tileSize);
                Int(map, (f.Height + tileSize - 1) / tileSize);
                foreach (int c in f.Tiles)
                {
                    Int(map, Math.Max(c, 0));
                    Int(map, 0);
                    Int(map, c < 0 ? 4 : 0);
                    Int(map, 0);
                }
                string point = f.Point == null ? "" : $"<DATA_POINT X=\"{f.Point[0]}\" Y=\"{f.Point[1]}\" Type=\"{f.Point[2]}\"/>";
                xml.Append($"<FRAME ID=\"{f.Id}\" Width=\"{f.Width}\" Height=\"{f.Height}\" CPX=\"{f.Cpx}\" CPY=\"{f.Cpy}\" Data=\"{Pack(map)}\">{point}</FRAME>\n");
            }
            xml.Append("</FRAME_POOL>\n");
            if (sequence != null)
            {
                xml.Append($"<SEQUENCES NumberOfSequences=\"1\">\n<SEQUENCE Name=\"{sequence}\" Freq=\"{freq}\" NumberOfCells=\"{cells.Length}\">\n");
                foreach (string cell in cells) xml.Append($"<CELL {cell}/>\n");
                xml.Append("</SEQUENCE>\n</SEQUENCES>\n");
            }
            xml.Append($"<PALETTE NumberOfColours=\"{colours.Length}\">\n");
            foreach (uint c in colours) xml.Append($"<PE Colour=\"{c:X8}\"/>\n");
            return xml.Append("</PALETTE>\n</CIM>\n").ToString();
        }

        /// <summary>CIM's data: base64 of a 4-byte big-endian size, then a zlib stream (2-byte header, deflate,
        /// Adler-32; the reader skips header and trailer). The deflate here is stored blocks of up to 64 KB.</summary>
        static string Pack(List<byte> data)
        {
            List<byte> packed = new List<byte>();
            Int(packed, data.Count);
            packed.AddRange(new byte[] { 0x78, 0x01 });
            for (int at = 0; at == 0 || at < data.Count; at += 65535)
            {
                int n = Math.Min(65535, data.Count - at);
                packed.AddRange(new byte[] { (byte)(at + n == data.Count ? 1 : 0), (byte)n, (byte)(n >> 8), (byte)~n, (byte)(~n >> 8) });
                packed.AddRange(data.GetRange(at, n));
            }
            uint a = 1, b = 0;
            foreach (byte d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            Int(packed, (int)(b << 16 | a));
            return Convert.ToBase64String(packed.ToArray());
        }

        /// <summary>A TextAsset of the text, as Unity's TextAsset(string) makes one.</summary>
        public static TextAsset Asset(string text)
        {
            return (TextAsset)Activator.CreateInstance(typeof(TextAsset), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { Encoding.UTF8.GetBytes(text) }, null);
        }

        static void Int(List<byte> bytes, int value)
        {
            bytes.AddRange(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }
    }
}
