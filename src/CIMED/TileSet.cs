/*
 * Unpacks a flat pixel block into per-tile arrays, reading tiles back to back and row by row.
 * Format 5 packs four bytes into each uint pixel and fills tiles32Bit; format 3 copies one byte
 * per pixel into tiles8Bit; any other format fills neither array.
 */
namespace Briteto.CIMED
{
    public class TileSet
    {
        public class Tile32Bit
        {
            public uint[] data;

            public Tile32Bit(int width, int height)
            {
                this.data = new uint[width * height];
            }
        }

        public class Tile8Bit
        {
            public byte[] data;

            public Tile8Bit(int width, int height)
            {
                this.data = new byte[width * height];
            }
        }

        /// <summary>
        /// Format code passed to the constructor; only 5 and 3 produce tile data.
        /// </summary>
        private int m_format;
        private int m_NumberOfTiles;
        public int Format
        {
            get { return this.m_format; }
        }

        public int NumberOfTiles
        {
            get { return this.m_NumberOfTiles; }
        }

        public TileSet.Tile32Bit[] tiles32Bit;

        public TileSet.Tile8Bit[] tiles8Bit;

        /// <summary>
        /// mergeBlock must hold numberOfTiles × width × height pixels, 4 bytes each for format 5
        /// and 1 for format 3. Example: 2 tiles of 8 × 8 in format 5 need 512 bytes, and tile 1
        /// starts at byte 256. A shorter block throws IndexOutOfRangeException.
        /// </summary>
        public TileSet(int numberOfTiles, int width, int height, int format, byte[] mergeBlock)
        {
            uint t;
            uint i;
            uint j;

            uint mergeBlockPtr = 0;

            this.m_NumberOfTiles = numberOfTiles;
            this.m_format = format;

            if(format == 5)     // 32 Bit
            {
                this.tiles32Bit = new Tile32Bit[numberOfTiles];
                for (t = 0; t < (uint)numberOfTiles; t++)							// For each tile in the asset
                {
                    this.tiles32Bit[t] = new Tile32Bit(width, height);

                    // ptr runs row-major, so pixel (i, j) lands at j × width + i, while
                    // mergeBlockPtr carries on across tiles.
                    uint ptr = 0;

                    for (j = 0; j < (uint)height; j++)						// For each pixel row
                    {
                        for (i = 0; i < (uint)width; i++)					// For each pixel
                        {
                            // Little-endian: bytes 0x11, 0x22, 0x33, 0x44 give texel 0x44332211.
                            uint texel =  (uint)mergeBlock[mergeBlockPtr++];                                            // Low byte of pixel
                            texel |= (uint)(mergeBlock[mergeBlockPtr++] << 8);                               // Med byte of pixel
                            texel |= (uint)(mergeBlock[mergeBlockPtr++] << 16);                              // High byte of pixel
                            texel |= (uint)(mergeBlock[mergeBlockPtr++] << 24);                              // Alpha byte of pixel

                            this.tiles32Bit[t].data[ptr++] = texel;
                        }
                    }
                }
            }
            else if(format == 3)
            {
                this.tiles8Bit = new Tile8Bit[numberOfTiles];
                for (t = 0; t < (uint)numberOfTiles; t++)							// For each tile in the asset
                {
                    this.tiles8Bit[t] = new Tile8Bit(width, height);

                    uint ptr = 0;

                    for (j = 0; j < (uint)height; j++)						// For each pixel row
                    {
                        for (i = 0; i < (uint)width; i++)					// For each pixel
                        {
                            this.tiles8Bit[t].data[ptr++] = mergeBlock[mergeBlockPtr++];
                        }
                    }
                }
            }
        }
    }
}
