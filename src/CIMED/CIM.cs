/*
 * Loads a sprite asset from an XML text asset, decodes its tile set, frames, animation sequences,
 * palette and data points, then bakes the tiles into texture pages and builds meshes for every
 * frame. The constructor reads the elements in document order and keeps running indices for the
 * current frame, sequence and cell, so each element attaches to the ones parsed before it.
 * Compressed Data attributes are base64, then inflated; frame data is read as big-endian records
 * by Frame.TileMap. CreateMesh runs last: it packs the tiles into pages with materials, then emits
 * quads per frame, grouped by page, and stores the meshes and material indices on each Frame.
 * CreateCIM caches one CIM per TextAsset in a static dictionary, which ResetDictionary clears.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using Unity.IO.Compression; 

namespace Briteto.CIMED
{
	/// <summary>
	/// Holds one parsed asset. All reading and baking happens in the constructor. After that the
	/// tile pixels exist only in textures, and the object serves frame, sequence and palette
	/// lookups.
	/// </summary>
	public class CIM
	{
		#region Palette
		/// <summary>
		/// A colour list of fixed capacity, filled in order by AddColour. NumberOfColours counts
		/// the entries added, and a 257th AddColour throws IndexOutOfRangeException.
		/// </summary>
		public class Palette
		{
			public Palette()
			{
				numberOfColours=0;
				colours=new uint[256];
			}
			public uint NumberOfColours
			{
				get { return numberOfColours; }
			}
			public void AddColour(uint colour)
			{
				colours[numberOfColours++]=colour;
			}
			
			public uint GetColour(uint index)
			{
				// The array is preallocated, so indices from NumberOfColours up to 255 return 0
				// rather than failing.
				return colours[index];
			}
			
			uint[] colours;
			uint numberOfColours;
		}
		#endregion	// Palette
		
		#region Frame
		/// <summary>
		/// One frame of the pool: its pixel size and centre come from the FRAME attributes and its
		/// tile map from Data. It may have data points, and it holds the meshes and material
		/// indices that CreateMesh assigns. Meshes[n] draws with the material at
		/// MaterialIndices[n].
		/// </summary>
		public class Frame
		{
			public Frame()
			{
				m_uWidth=0;
				m_uHeight=0;
				m_centrePointX=0;
				m_centrePointY=0;
				m_uFrameID=0;
			}
			public void AddDataPoint(DataPoint datapoint)
			{
				// The list is created with the first point, so a frame without DATA_POINT elements
				// keeps it null.
				if(dataPoints==null)
					dataPoints=new List<DataPoint>();
					
				dataPoints.Add(datapoint);
			}
			
			public Mesh[] Meshes
			{
				get { return meshes; }
				set {meshes=value;}
			}
			
			public int[] MaterialIndices
			{
				get { return materialIndices; }
				set {materialIndices=value;}
			}
			
			
			public int MeshCount
			{
				// Throws until Meshes is assigned, which CreateMesh does for every pooled frame.
				get { return meshes.Length; }
			}
			
			#region Data Points
			List<DataPoint> dataPoints;
			
			/// <summary>
			/// An immutable point with a type value, attached to the FRAME parsed most recently
			/// before it.
			/// </summary>
			public class DataPoint
			{
				public DataPoint(int x, int y, int type)
				{
					this.x=x;
					this.y=y;
					this.type=type;
				}
				public int X { get {return x;} }
				public int Y { get {return y;} }
				public int Type { get {return type;} }
				
				int x;
				int y;
				int type;
				
			};
			#endregion
			
			
			public void SetData(byte[] data,int tileWidth,int tileHeight)
			{
				// set the tile map contents (Attributes should follow this tag):
					// A fraction of a tile counts as a tile, as CreateMesh counts them.
					uint uTileArrayWidth=(m_uWidth+(uint)tileWidth-1)/(uint)tileWidth;
					// Example with 16x16 tiles: a 40x24 frame gives (40+15)/16 = 3 columns and
					// (24+15)/16 = 2 rows.
					uint uTileArrayHeigth=(m_uHeight+(uint)tileHeight-1)/(uint)tileHeight;
					// A zero width or height leaves tileMap null. CreateMesh then computes zero
					// tile rows or columns for this frame, so it never reads the map.
					if((uTileArrayWidth!=0)&&(uTileArrayHeigth!=0))
					{
						tileMap=new TileMap(uTileArrayWidth,uTileArrayHeigth,data);
					}
			}
			
			public uint FrameID
			{
				get {return m_uFrameID;}
				set {m_uFrameID=value;}
			}
		
			
			
			public uint Width
			{
				get {return m_uWidth;}
				set {m_uWidth=value;}
			}

			public uint Height
			{
				get {return m_uHeight;}
				set {m_uHeight=value;}
			}
			
			public int CentrePointX
			{
				get {return m_centrePointX;}
				set {m_centrePointX=value;}
			}
			
			public int CentrePointY
			{
				get {return m_centrePointY;}
				set {m_centrePointY=value;}
			}
			
			
			
			#region TileMap
			// Inner Class (Tile Map) :
			public class TileMap	// maps to frame
			{
				/// <summary>
				/// Parses the inflated frame data: a lead of two big-endian ints, then one 16-byte
				/// record per tile in row-major order, each record four big-endian ints. The data
				/// must hold at least 8 + 16*width*height bytes, or indexing throws.
				/// </summary>
				public TileMap(uint width,uint height,byte[] data)
				{
					uint uStartIndex=0;

					// Ints are assembled with the most significant byte first, so the tile records
					// start at byte 8.
					int width2=data[uStartIndex++]<<24;
					width2|=data[uStartIndex++]<<16;
					width2|=data[uStartIndex++]<<8;
					width2|=data[uStartIndex++];
					
					int height2=data[uStartIndex++]<<24;
					height2|=data[uStartIndex++]<<16;
					height2|=data[uStartIndex++]<<8;
					height2|=data[uStartIndex++];

					
					m_uWidth=width;
					m_uHeight=height;
					charMapLocation=new CharMapLocation[width*height];
					uint uNumTiles=m_uWidth*m_uHeight;
					for(uint i=0;i<uNumTiles;i++)
					{
						charMapLocation[i]=new CharMapLocation();
						CharMapLocation cml=charMapLocation[i];
						// Each record holds a char index, palette index, hardware attribute bits
						// and attributes. For example, bytes 00 00 01 02 give char index 258.
						cml.m_nCharIndex=data[uStartIndex++]<<24;
						cml.m_nCharIndex|=data[uStartIndex++]<<16;
						cml.m_nCharIndex|=data[uStartIndex++]<<8;
						cml.m_nCharIndex|=data[uStartIndex++];
						cml.m_nPaletteIndex=data[uStartIndex++]<<24;
						cml.m_nPaletteIndex|=data[uStartIndex++]<<16;
						cml.m_nPaletteIndex|=data[uStartIndex++]<<8;
						cml.m_nPaletteIndex|=data[uStartIndex++];
						cml.m_nHardwareAttributes=data[uStartIndex++]<<24;
						cml.m_nHardwareAttributes|=data[uStartIndex++]<<16;
						cml.m_nHardwareAttributes|=data[uStartIndex++]<<8;
						cml.m_nHardwareAttributes|=data[uStartIndex++];
						cml.m_nAttributes=data[uStartIndex++]<<24;
						cml.m_nAttributes|=data[uStartIndex++]<<16;
						cml.m_nAttributes|=data[uStartIndex++]<<8;
						cml.m_nAttributes|=data[uStartIndex++];
					}
				}
				public class CharMapLocation
				{
					public CharMapLocation()
					{
						m_nCharIndex=0;
						m_nPaletteIndex=0;
						m_nHardwareAttributes=0;
						m_nAttributes=0;
					}
					public int m_nCharIndex;
					public int m_nPaletteIndex;
					public int m_nHardwareAttributes;
					public int m_nAttributes;
					
				}
				/// <summary>
				/// Indexed by row * width + column. CreateMesh places row 0 of the map at the top
				/// of the frame.
				/// </summary>
				public CharMapLocation[] charMapLocation;
				
				uint m_uWidth;
				uint m_uHeight;
			}	// TileMap
			#endregion
			public TileMap tileMap;
			Mesh[] meshes;
			int[] materialIndices;
			uint m_uFrameID;
			uint m_uWidth;
			uint m_uHeight;
			int m_centrePointX;
			int m_centrePointY;
			

		}
		#endregion	// Frame
		
		#region Sequence
		/// <summary>
		/// A named animation: an ordered array of cells that reference frames by ID, a frequency
		/// from the Freq attribute, and a cell cursor that starts at 0 and whose setter accepts any
		/// value.
		/// </summary>
		public class Sequence
		{
			public Sequence()
			{
				currentCellIndex=0;
			}
			
			#region Cell
			/// <summary>
			/// One step of a sequence: a frame ID plus a centre point. The constructor copies the
			/// centre from that frame when the CELL omits CPX or CPY.
			/// </summary>
			public class Cell
			{
				public Cell()
				{
				}
				
				public uint FrameID
				{
					get {return frameID;}
					set {frameID=value;}
				}
				
				public int CentrePointX
				{
					get {return m_centrePointX;}
					set {m_centrePointX=value;}
				}
				
				public int CentrePointY
				{
					get {return m_centrePointY;}
					set {m_centrePointY=value;}
				}
				
				uint frameID;
				int m_centrePointX;
				int m_centrePointY;
			}
			#endregion	// Cell
			
			public float AnimationFrequency
			{
				get {return animationFrequency;}
				set {animationFrequency=value;}
			}
			
			public int CurrentCellIndex
			{
				get {return currentCellIndex;}
				set {currentCellIndex=value;}
			}
			
			public string Name
			{
				get {return name;}
				set {name=value;}
			}
			
			
			/// <summary>
			/// Null when NumberOfCells is missing or zero; otherwise sized by it and filled by CELL
			/// elements in order.
			/// </summary>
			public Cell[] cells;
			float animationFrequency;
			int currentCellIndex;
			string name;
		}
		#endregion	// Sequence
		
		/// <summary>
		/// Decoded tile pixels, set while parsing TILE_SET and released at the end of the texture
		/// stage in CreateMesh.
		/// </summary>
		private TileSet tileSet;
		/// <summary>
		/// Frames in document order; FRAME and DATA_POINT elements index it by position.
		/// </summary>
		private Frame[] framePool;
		private Sequence[] sequences;
		
		private int numberOfTiles;
		private int tileWidth;
		private int tileHeight;
		/// <summary>
		/// Passed to TileSet. CreateMesh branches on the tile set's Format: 5 is handled as 32-bit
		/// colour and 3 as 8-bit texel data with a palette.
		/// </summary>
		private int format;
		
		private int numberOfFrames; // frame muust be after tileset, becuase we need the width and the height of the tile sets to know how far to jump when reading in the CIM
		
		private int numberOfSequences;	// As shown in the XML file
		
		private Palette palette;
		
		/// <summary>
		/// The same frames keyed by their ID attribute, used for CELL parsing and GetFrameFromID.
		/// </summary>
		private Dictionary<UInt32,Frame> framePoolDictionary=new Dictionary<UInt32, Frame>();	
		
		/// <summary>
		/// One material per texture page; materials[p] samples textures[p].
		/// </summary>
		private Material[] materials;
		
		private int numberOfTextures;
		private Texture2D[] textures;
		/// <summary>
		/// Exists only for format 3: a square texture with one row per colour, each row a full copy
		/// of the palette; null for format 5.
		/// </summary>
		private Texture2D texturePalette;
		
		/// <summary>
		/// Side length of a full page in texels, and the cap for the smaller last page.
		/// </summary>
		private static int maxTextureSize=1024;
		private static Dictionary<TextAsset, CIM> cimDictionary=new Dictionary<TextAsset, CIM>();	// Contains the CIM objects, loaded, assign a CIM asset to a sprite and its just one click

		
		
		#region Accessors
		

		public int TileWidth
		{
			get { return tileWidth; }
		}
		
		public int TileHeight
		{
			get { return tileHeight; }
		}
		public int SequenceCount
		{
			get { return numberOfSequences; }
		}
		
		public Material[] Materials
		{
			get {return materials;}
		}
		
		/// <summary>
		/// CreateMesh sets this to each frame's mesh count in turn, so it ends up holding the last
		/// frame's count.
		/// </summary>
		public int MeshPageCount {get;set;}
		
		public Texture2D TexturePalette
		{
			get {return texturePalette;}
		}
		#endregion
		
		
		// Create a CIM, or return the one already loaded for this asset
		public static CIM CreateCIM(TextAsset textAsset, bool isPalette)
		{
			CIM retCim=null;
			
			// A cache hit returns the existing CIM without looking at isPalette, so the palette
			// refresh runs only when the CIM is first created.
			if(cimDictionary.TryGetValue(textAsset,out retCim)==false)
			{
				// create
				retCim=new CIM(textAsset);
				// Added only after the constructor finishes, so a constructor that throws leaves
				// nothing cached.
				cimDictionary.Add(textAsset,retCim);
				if(!isPalette) // Needs to be here, otherwise the palettes are set to their default
				{
					PaletteManager.RefreshCIMPalettes(retCim);
				}
				
			}
			return retCim;	
		}
		
		public static void ResetDictionary()
		{
			// Only drops the cache; CIMs already handed out keep their textures and meshes.
			if(cimDictionary!=null)
			{
				cimDictionary.Clear();
			}
			
		}
		
		// Converts a width in pixels into a width in tiles
		uint GetWidthInTiles(uint widthInPixels)
		{
			// Example: 40 pixels with 16-pixel tiles gives 40/16 = 2, and the remainder of 8 adds
			// one, so 3.
			uint width = widthInPixels/ (uint)tileWidth;
			// does a fraction of a tile exist
			if((widthInPixels%tileWidth) != 0)
				width++;  
			return width;
		}
		// Converts a height in pixels into a height in tiles
		uint GetHeightInTiles(uint heightInPixels)
		{
			uint  height = heightInPixels/ (uint)tileHeight;
			// does a fraction of a tile exist
			if((heightInPixels% tileHeight) != 0)
				height++;
			
			return height;
		}
		
		/// <summary>
		/// Smears the highest set bit of uValue-1 into every lower bit, then adds one. For example,
		/// 180 becomes 179 (10110011), then 255, then 256. An exact power such as 256 stays 256,
		/// and 0 wraps to 0xFFFFFFFF and back to 0.
		/// </summary>
		uint GetGreaterEqualPow2(uint uValue)
		{
		        uValue--;
		        uValue |= uValue >> 16;
		        uValue |= uValue >> 8;
		        uValue |= uValue >> 4;
		        uValue |= uValue >> 2;
		        uValue |= uValue >> 1;
		        uValue++;
		        return uValue;
		}
		
		/// <summary>
		/// Rounds uValue up to a multiple of uPow2, which must be a power of two. Since + binds
		/// tighter than &amp;, 13 with 8 gives (13+7) &amp; ~7 = 16.
		/// </summary>
		uint TSERoundUpToPowerOf2(uint uValue,uint uPow2)
		{
			uint iOffsetMask = uPow2 - 1;
			return uValue + iOffsetMask & ~iOffsetMask;
		}
		

		
	

		
		/// <summary>
		/// Runs once, at the end of the constructor. It first packs every tile, with a one-texel
		/// border copied from its edges, into square pages of maxTextureSize texels, with the last
		/// page shrunk to fit. Then, for each frame, it emits one unit quad per visible tile,
		/// grouped into meshes by page so that each mesh uses one material.
		/// </summary>
		void CreateMesh(string materialName)
		{
			#region Texture creation
			int x,y;
			int u,v;
			int page;
			
			int numTiles=tileSet.NumberOfTiles;
				
			// Inverse tile size, used to express a frame's pixel size in tile units when centring
			// it.
			float fTexCoordX=1.0f/(float)tileWidth;
			float fTexCoordY=1.0f/(float)tileHeight;
			
			// Each cell is the tile plus one texel on every side, e.g. 18x18 for 16x16 tiles.
			int texPitch=tileWidth+2;
			int texHeight=tileHeight+2;
			int size=texPitch*texHeight;
			
			// Whole cells per full page: 18x18 cells fit 1024/18 = 56 per row and 56 per column,
			// so 3136 tiles.
			int tilesInTexturePage=(maxTextureSize/texPitch)*(maxTextureSize/texHeight);
			
			// Ceiling division: with 3136 tiles per page, 3236 tiles need 2 pages.
			numberOfTextures=numTiles/tilesInTexturePage;
			if((numTiles%tilesInTexturePage)!=0)	// account for the bit left over
			{
				numberOfTextures++;
			}
			
			int tilesInLastTexturePage=numTiles%tilesInTexturePage;
			// The last page is the smallest power of two whose cells (borders included) hold the leftover
			// tiles, e.g. 100 leftover 16x16 tiles need 10 cells of 18 a side, 180, so 256 texels. When the
			// count divides evenly the last page is full.
			int texSize=(int)Math.Ceiling(Math.Sqrt(tilesInLastTexturePage))*Math.Max(texPitch,texHeight);
			texSize=(tilesInLastTexturePage==0)?maxTextureSize:Math.Min(maxTextureSize,(int)GetGreaterEqualPow2((uint)texSize));
			
			materials=new Material[numberOfTextures];
			textures=new Texture2D[numberOfTextures];
			
			Color32[] texel=null;
			// Format 5 reuses one buffer the size of a cell, which is rewritten for each tile
			// before being copied into the page.
			if(tileSet.Format==5/*FORMAT32*/)
			{
				texel=new Color32[size];
				
				
				// Every texel of the buffer, borders included, is overwritten for each tile, so
				// nothing carries over from one tile to the next.
				for(int l=0;l<size;l++)
				{
					texel[l]=new Color32(0,0,0,0);
				}
				texturePalette=null;
			}
			else if(tileSet.Format==3/*FORMAT8*/)
			{
				// For N colours the palette texture is N by N, with colour k in column k of every
				// row. So every row starts as the same palette, and SetPalette can later replace
				// single rows.
				texturePalette=new Texture2D((int)palette.NumberOfColours,(int)palette.NumberOfColours, TextureFormat.ARGB32, false);
				texel=new Color32[palette.NumberOfColours*palette.NumberOfColours];
				for(uint j=0;j<palette.NumberOfColours;j++)
				{
					for(uint k=0;k<palette.NumberOfColours;k++)
					{
						uint c=palette.GetColour(k);
						// Colours are packed as 0xAARRGGBB, e.g. 0x80FF0000 gives red at alpha
						// 128.
						texel[j*palette.NumberOfColours+k]=new Color32((byte)((c>>16)&0xff), (byte)((c>>8)&0xff), (byte)((c)&0xff), (byte)((c>>24)&0xff));
					}
				}
				texturePalette.SetPixels32(0,0, (int)palette.NumberOfColours,(int)palette.NumberOfColours,texel);
				
				// DontSave keeps the generated texture from being saved with the scene. Point
				// filtering and clamping stop samples from blending neighbouring colours.
				texturePalette.hideFlags=HideFlags.DontSave;
				texturePalette.filterMode=FilterMode.Point;
				texturePalette.wrapMode=TextureWrapMode.Clamp;
				texturePalette.Apply(false);
				texel=null;
			}
			
			TileSet.Tile32Bit tile32=null;

			
			int i=0;	// <-- This is the tile index, i++ keeps track of the tile we are working with
			// i runs through the tiles across all pages, so tile n lands on page n /
			// tilesInTexturePage in slot n % tilesInTexturePage, which matches the lookup in the
			// mesh stage.
			for(page=0;(page<numberOfTextures)&&(i<numTiles);page++)
			{
				// Only the last page uses the reduced texSize. numCols and numRows come from that
				// size, which gives the same column count the UV code derives.
				int width=(page==(numberOfTextures-1))?texSize:maxTextureSize;
	         	int numCols = width/texPitch;
	         	int numRows =  width/texHeight;
				
				byte[] texels=null;
				if(tileSet.Format==5/*FORMAT32*/)
				{
					textures[page]=new Texture2D(width,width,TextureFormat.ARGB32,false);
					Shader shader=Shader.Find("Briteto/Unlit/UnlitTranslucent");
					materials[page]=new Material(shader);
					materials[page].hideFlags=HideFlags.DontSave;
					materials[page].SetTexture(0,textures[page]);
				}
				else if(tileSet.Format==3/*FORMAT8*/)
				{
					// Format 3 pages hold one byte per texel, copied from the 8-bit tile data into
					// a byte array for the whole page and uploaded in one go.
					textures[page]=new Texture2D(width,width,TextureFormat.Alpha8,false);
					
					texels=new byte[width*width];
					
					Shader shader=Shader.Find("Briteto/Unlit/UnlitTranslucentPaletted");
					materials[page]=new Material(shader);
					materials[page].hideFlags=HideFlags.DontSave;
					materials[page].SetTexture(0,textures[page]);
					materials[page].SetTexture("_PaletteTex",texturePalette);
				}
								
				// Names end in the page number, e.g. MAThero1 for page 1 of an asset named hero.
				materials[page].name=string.Format("MAT{0}{1}",materialName,page);
				textures[page].hideFlags=HideFlags.DontSave;
				textures[page].filterMode=FilterMode.Point;
				textures[page].wrapMode=TextureWrapMode.Clamp;
				
				// Cells fill each page row by row, left to right from the bottom-left, and both
				// loops stop when the tiles run out.
				for(y=0;(y<numRows)&&(i<numTiles);y++)
				{		
					for(x=0;(x<numCols)&&(i<numTiles);x++)
					{
						if(tileSet.Format==5/*FORMAT32*/)
						{		
							tile32=tileSet.tiles32Bit[i]; i++;
							for(v=0;v<tileHeight;v++)
							{
								for(u=0;u<tileWidth;u++)
								{
									// Tile pixel (u,v) goes one texel right and one up from the
									// cell corner. That leaves the bottom row, left column, top
									// row and right column for the border.
									int pixelIndex=(v*tileWidth)+u;
									int j=((v+1)*texPitch)+(u+1);
									
									// Tile pixels use the same 0xAARRGGBB packing as palette
									// colours.
									texel[j].a=(byte)((tile32.data[pixelIndex]>>24)&0xff);	// alpha
									texel[j].r=(byte)((tile32.data[pixelIndex]>>16)&0xff);
									texel[j].g=(byte)((tile32.data[pixelIndex]>>8)&0xff);
									texel[j].b=(byte)((tile32.data[pixelIndex])&0xff);
									// The left and right edge pixels of each row are copied
									// outward into the border columns.
									if(u==0)
									{
										texel[j-1]=texel[j];
									}
									if(u==(tileWidth-1))
									{
										texel[j+1]=texel[j];
									}
								}
								// After the first row, row 1 (whose border texels are already set)
								// is copied down into row 0, filling the bottom border including
								// its corners.
								if(v==0)
								{
									for(int k=0;k<texPitch;k++)
									{
										int j=(v*texPitch)+k;
										texel[j]=texel[j+texPitch];	
									}
								}
								// Likewise, after the last tile row, that row is copied up into
								// the top border row.
								if(v==(tileHeight-1))
								{
									for(int k=0;k<texPitch;k++)
									{
										int j=((v+1)*texPitch)+k;
										texel[j+texPitch]=texel[j];	
									}
								}

							}
							// Uploads the finished cell at its grid position: one SetPixels32 per
							// tile, with Apply called once per page.
							textures[page].SetPixels32(x*texPitch,y*texHeight,texPitch,texHeight,texel);
						}
						else if(tileSet.Format==3/*FORMAT8*/)
						{
							TileSet.Tile8Bit tile8=tileSet.tiles8Bit[i];
							i++;
							
							// Offset of the cell's first texel in the page array. For example,
							// with 18-texel cells in a 1024 page, cell (2,1) starts at 1*18*1024 +
							// 2*18 = 18468.
							int base8=((y*texHeight)*width)+(x*texPitch);
							for(v=0;v<tileHeight;v++)
							{
								for(u=0;u<tileWidth;u++)
								{
									int pixelIndex=(v*tileWidth)+u;
									// Same border layout as the 32-bit path, but rows advance by
									// the page width, since texels covers the whole page.
									int j=((v+1)*width)+(u+1);
									texels[base8+j]=tile8.data[pixelIndex];
									if(u==0)
									{
										texels[base8+j-1]=texels[base8+j];
									}
									if(u==(tileWidth-1))
									{
										texels[base8+j+1]=texels[base8+j];
									}
								}
								if(v==0)
								{
									// Reuses u, which the row loop has finished with by this
									// point.
									for(u=0;u<texPitch;u++)
									{
										int j=u;
										texels[base8+j]=texels[base8+j+width];	
									}
								}
								if(v==(tileHeight-1))
								{
									for(int u2=0;u2<texPitch;u2++)
									{
										int j=((v+1)*width)+u2;
										texels[base8+j+width]=texels[base8+j];	
									}
								}
							}
						}
					}
				}
				// Alpha8 takes one byte per texel, so the width*width array uploads the whole page
				// in one call.
				if(tileSet.Format==3/*FORMAT8*/)
				{
					textures[page].LoadRawTextureData(texels);
					texels=new byte[width*width];
				}
				textures[page].Apply(false);
			}
			// Tile pixels now live only in the textures. tileSet is dropped here, so nothing after
			// this point may read it.
			tileSet=null;
			#endregion	
			
			// Create the meshes
			for(int iFrame=0;iFrame<numberOfFrames;iFrame++)
			{	
				// Frames are laid out in tile units centred on the origin. For example, a 40x24
				// frame with 16-pixel tiles starts at x = -1.25 and y = -0.75, one unit per tile.
				Frame currentFrame=framePool[iFrame];
				
				uint uTileArrayWidth=GetWidthInTiles(currentFrame.Width);
				uint uTileArrayHeight=GetHeightInTiles(currentFrame.Height);
				
				float fTileSize=1.0f;
				float fPositionX=0.0f;
				float fPositionY=-((float)(currentFrame.Height)*0.5f)*fTexCoordY;
				float fPositionZ=0.0f;
				
				List<Vector3> vertices=new List<Vector3>();
				List<Vector2> uvCoords=new List<Vector2>();
				List<int> triangleIndices=new List<int>();
				
				List<Mesh> meshes=new List<Mesh>();	
				List<int> materialIndices=new List<int>();
	
				// Makes one pass over the tile map per page. Each pass keeps only the tiles whose
				// char index falls on that page, so each mesh draws with a single material.
				for(page=0;page<numberOfTextures;page++)
				{
					fPositionY=-((float)(currentFrame.Height)*0.5f)*fTexCoordY;
					// Map rows are walked from last to first while y climbs, so row 0 of the map
					// ends up at the top of the frame.
					for(int k=(int)uTileArrayHeight-1;k>=0;k--)
					{
						fPositionX=-((float)(currentFrame.Width)*0.5f)*fTexCoordX;
						for(int j=0;j<uTileArrayWidth;j++)
						{
							CIM.Frame.TileMap.CharMapLocation cml=currentFrame.tileMap.charMapLocation[(k*(int)uTileArrayWidth)+j];
							// Tiles with hardware bit 4 set get no quad, but the position still
							// advances so the grid stays aligned.
							if((cml.m_nHardwareAttributes & 4/*TEXELCNT_NULL*/)==0)
							{
								int charIndex=cml.m_nCharIndex;
								// Example: char index 3200 with 3136 tiles per page lies on page
								// 1, in slot 64.
								int matIndex=charIndex/tilesInTexturePage;
								#region Vertex and UV creation
								if(matIndex==page)
								{
									// Sizes in UV units for this page; only the last page may be
									// smaller.
									int texPageSize=(matIndex==(numberOfTextures-1))?texSize:maxTextureSize;
						         	int texPageWidth=texPageSize/texPitch;
									float uvSize=(float)(texPitch)/(float)(texPageSize);
									float uvSizeHeight=(float)(texHeight)/(float)(texPageSize);
									float uvSizeWidth=(float)(tileWidth)/(float)(texPageSize);
									float uvSizeHeight2=(float)(tileHeight)/(float)(texPageSize);
									// One texel in UV units, added so that coordinates skip the
									// cell border and start at the first tile texel.
									float uvEncroachment=(1.0f/texPageSize);
									int texCharIndex=charIndex%(tilesInTexturePage);
									int rowX=texCharIndex%texPageWidth;
									int rowY=texCharIndex/texPageWidth;
									// Example: slot 57 on a full 1024 page with 18-texel cells is
									// column 1, row 1, so u runs from 19/1024 to 35/1024.
									float uvU=(rowX)*uvSize+uvEncroachment;
									float uvV=(rowY)*uvSizeHeight+uvEncroachment;
									// Quad corners in order: top-right, bottom-right, top-left,
									// bottom-left; each tile is a one-unit square.
									int index=vertices.Count;
									vertices.Add(new Vector3(fTileSize+fPositionX, fTileSize+fPositionY, fPositionZ));
									vertices.Add(new Vector3(fTileSize+fPositionX, fPositionY, fPositionZ));
									vertices.Add(new Vector3(fPositionX, fTileSize+fPositionY, fPositionZ));
									vertices.Add(new Vector3(fPositionX, fPositionY, fPositionZ));
									
									// Unflipped, the right vertices take the cell's right edge.
									// Hardware bit 1 swaps the edges, so tile column 0 lands on
									// the right.
									float uvULine1=0.0f;
									float uvULine2=0.0f;
									if((cml.m_nHardwareAttributes& 1/*FLIP_X*/)!= 0)
									{
										uvULine1=uvU;
										uvULine2=uvU+uvSizeWidth;
									}
									else
									{
										uvULine1=uvU+uvSizeWidth;
										uvULine2=uvU;
									}
									// Unflipped, the top vertices take the cell's lowest texel
									// row, where tile pixel row 0 was written, so that row shows
									// along the top. Bit 2 swaps this.
									float uvVLine1=0.0f;
									float uvVLine2=0.0f;
									if((cml.m_nHardwareAttributes & 2/*FLIP_Y*/)!=0)
									{
										uvVLine1=uvV;
										uvVLine2=uvV+uvSizeHeight2;
									}
									else
									{
										uvVLine1=uvV+uvSizeHeight2;
										uvVLine2=uvV;	
									}
									uvCoords.Add(new Vector2(uvULine1,uvVLine2));
									uvCoords.Add(new Vector2(uvULine1,uvVLine1));
									uvCoords.Add(new Vector2(uvULine2,uvVLine2));
									uvCoords.Add(new Vector2(uvULine2,uvVLine1));
								
									// Two triangles, (0,1,2) and (2,1,3), which share the diagonal
									// from bottom-right to top-left.
									triangleIndices.Add(index);
									triangleIndices.Add(index+1);
									triangleIndices.Add(index+2);
									triangleIndices.Add(index+2);
									triangleIndices.Add(index+1);
									triangleIndices.Add(index+3);
									#endregion
									// Each mesh is cut at 65000 vertices to stay under the
									// 65535-vertex limit of Unity's default 16-bit index buffer.
									// The pass then continues into a new mesh on the same page.
									if(vertices.Count>=65000)
									{
										#region Mesh Creatation
										Mesh currentMesh=new Mesh();
										currentMesh.hideFlags=HideFlags.DontSave;

										currentMesh.SetVertices(vertices);
										currentMesh.SetUVs(0,uvCoords);
										currentMesh.SetTriangles(triangleIndices,0);

										meshes.Add(currentMesh);
										materialIndices.Add(page);
										
										vertices.Clear();
										uvCoords.Clear();
										triangleIndices.Clear();
										#endregion
									}
								}
							}
							fPositionX+=fTileSize;
						}
						fPositionY+=fTileSize;
					}	
					
					// Flushes what remains for this page; a page with no visible tiles in this
					// frame adds no mesh.
					if(vertices.Count>0)
					{ 	
						#region Mesh Creatation
						Mesh currentMesh=new Mesh();
						currentMesh.hideFlags=HideFlags.DontSave;

						currentMesh.SetVertices(vertices);
						currentMesh.SetUVs(0,uvCoords);
						currentMesh.SetTriangles(triangleIndices,0);

						meshes.Add(currentMesh);
						materialIndices.Add(page);
						
						vertices.Clear();
						uvCoords.Clear();
						triangleIndices.Clear();
						#endregion
					}
				}
				// The two arrays are parallel: mesh n renders with Materials[MaterialIndices[n]].
				currentFrame.Meshes=meshes.ToArray();
				currentFrame.MaterialIndices=materialIndices.ToArray();
				
				MeshPageCount=currentFrame.Meshes.Length;
			}
		}
		
		
		
		
		/// <summary>
		/// Returns null only before a SEQUENCES element has been read; an out-of-range index
		/// throws.
		/// </summary>
		public Sequence GetSequence(int index)
		{
			if(sequences!=null)
			{
				return sequences[index];
			}
			return null;
		}
		/// <summary>
		/// Linear search for the first sequence whose Name compares equal; returns -1 when none
		/// matches, and a null name throws.
		/// </summary>
		public int GetSequence(string name)
		{
			for(int i=0;i<numberOfSequences;i++)
			{
				if(name.CompareTo(sequences[i].Name)==0)
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Null when no FRAME had this ID.
		/// </summary>
		public Frame GetFrameFromID(uint frameID)
		{
			Frame retFrame=null;
			framePoolDictionary.TryGetValue(frameID,out retFrame);
			return retFrame;
		}
		/// <summary>
		/// The index is the position in document order, not the ID; an index out of range throws.
		/// </summary>
		public Frame GetFrame(uint frameIndex)
		{
			Frame retFrame=framePool[frameIndex];
			return retFrame;
		}
		
		// Copies one row of a source palette texture into a row of this CIM's palette
		public void SetPalette(Texture2D texturePaletteSource,int paletteIndexSource,int paletteIndexDest)
		{
			// Needs the palette texture, which only format 3 creates, and a source texture that is
			// readable for GetPixels32. Sources of a different width are ignored.
			if(texturePaletteSource.width==texturePalette.width)
			{
				Color32[] sourceColours=texturePaletteSource.GetPixels32();
				Color32[] paletteRow=new Color32[texturePalette.width];
				for(int i=0;i<texturePalette.width;i++)
				{
					// GetPixels32 returns rows one after another, so row r starts at r * width.
					paletteRow[i]=sourceColours[(paletteIndexSource*texturePaletteSource.width)+i];
				}
				texturePalette.SetPixels32(0,paletteIndexDest,texturePalette.width,1,paletteRow);
				texturePalette.Apply(false);
			}
		}
		
		/// <summary>
		/// Reads the XML in one forward pass, acting on each element as it arrives, then bakes
		/// textures and meshes. Document order matters: TILE_SET must come before FRAME and
		/// PALETTE, FRAME_POOL before FRAME, and a FRAME before its DATA_POINTs and before any CELL
		/// naming its ID. SEQUENCES must come before SEQUENCE, and each SEQUENCE before its CELLs.
		/// </summary>
		public CIM(TextAsset textAsset)
		{
			numberOfTiles=0; // TileSet
			// Tile size defaults to 16x16 when TILE_SET lacks TileWidth or TileHeight.
			tileWidth=16;
			tileHeight=16;
			format=0;
			numberOfFrames=0; // FramePool

			// Running cursors: iFramePoolIndex counts the FRAME elements seen, so DATA_POINT uses
			// the one before it; iSequenceIndex does the same for CELL.
			int iFramePoolIndex=0;
			int iSequenceIndex=0;
			int iSequenceCellIndex=0;
			
			// Note: The attributes are processed in the same order they appear in the XML
			XmlTextReader reader=new XmlTextReader(new StringReader(textAsset.text));
			while(reader.Read())
			{
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:
					if(reader.Name.CompareTo("TILE_SET")==0)
					{
						// Within TILE_SET, Data must follow NumberOfTiles, TileWidth, TileHeight
						// and Format; otherwise TileSet receives the defaults.
						while(reader.MoveToNextAttribute())
						{
							if(reader.Name.CompareTo("NumberOfTiles")==0)
							{
								numberOfTiles=Convert.ToInt32(reader.Value);
							}
							else if(reader.Name.CompareTo("TileWidth")==0)
							{
								tileWidth=Convert.ToInt32(reader.Value);
							}
							else if(reader.Name.CompareTo("TileHeight")==0)
							{
								tileHeight=Convert.ToInt32(reader.Value);
							}
							else if(reader.Name.CompareTo("Format")==0)
							{
								format=Convert.ToInt32(reader.Value);
							}
							else if(reader.Name.CompareTo("Data")==0)
							{	
								// The deflate input is the slice from byte 6 to four bytes before
								// the end. The output buffer is sized from the length in the first
								// four bytes.
								byte[] textBase64Bytes=Convert.FromBase64String(reader.Value);
							
								Stream stream=new MemoryStream(textBase64Bytes,6,textBase64Bytes.Length-10);
								int expectedLength=(int)((uint)textBase64Bytes[0]<<24|(uint)textBase64Bytes[1]<<16|(uint)textBase64Bytes[2]<<8|(uint)textBase64Bytes[3]); // get the 4-byte data size
								
								DeflateStream decompressedData=new DeflateStream(stream,CompressionMode.Decompress);
								byte[] outBytes=new byte[expectedLength];

								decompressedData=new DeflateStream(stream,CompressionMode.Decompress);
								decompressedData.Read(outBytes,0,expectedLength);
								tileSet=new TileSet(numberOfTiles,tileWidth,tileHeight,format,outBytes);
								decompressedData.Close();
								decompressedData=null;
								stream.Close();
							}
						}
					}
					else if(reader.Name.CompareTo("FRAME_POOL")==0)
					{
						while(reader.MoveToNextAttribute())
						{
							if(reader.Name.CompareTo("NumberOfFrames")==0)
							{
								numberOfFrames=Convert.ToInt32(reader.Value);
								// Each frame is created here, so FRAME elements can fill them by
								// index; a FRAME beyond NumberOfFrames throws.
								framePool=new Frame[numberOfFrames];
								for(int i=0;i<numberOfFrames;i++)
								{
									framePool[i]=new Frame();
								}
							}
						}
					}
					else if(reader.Name.CompareTo("FRAME")==0)
					{
						while(reader.MoveToNextAttribute())
						{
							if(reader.Name.CompareTo("ID")==0)
							{
								framePool[iFramePoolIndex].FrameID=Convert.ToUInt32(reader.Value);	// The id that corresponds to the index+additional data specified in the Sequence Cells.
								// Add throws if two frames share an ID.
								framePoolDictionary.Add(framePool[iFramePoolIndex].FrameID,framePool[iFramePoolIndex]);
							}	
							else if(reader.Name.CompareTo("Width")==0)
							{
								framePool[iFramePoolIndex].Width=Convert.ToUInt32(reader.Value);
							}
							else if(reader.Name.CompareTo("Height")==0)
							{
								framePool[iFramePoolIndex].Height=Convert.ToUInt32(reader.Value);
							}
							else if(reader.Name.CompareTo("Format")==0) // SKIP - don't really need it
							{
							}
							else if(reader.Name.CompareTo("CPX")==0) // Centre Point X
							{
								framePool[iFramePoolIndex].CentrePointX=Convert.ToInt32(reader.Value);
							}
							else if(reader.Name.CompareTo("CPY")==0) // Centre Point Y
							{
								framePool[iFramePoolIndex].CentrePointY=Convert.ToInt32(reader.Value);
							}
							else if(reader.Name.CompareTo("Data")==0)
							{
								byte[] textBase64Bytes=Convert.FromBase64String(reader.Value);
							
								Stream stream=new MemoryStream(textBase64Bytes,6,textBase64Bytes.Length-10);
								int expectedLength=(int)((uint)textBase64Bytes[0]<<24|(uint)textBase64Bytes[1]<<16|(uint)textBase64Bytes[2]<<8|(uint)textBase64Bytes[3]); // get the 4-byte data size
								
								DeflateStream decompressedData=new DeflateStream(stream,CompressionMode.Decompress);
								byte[] outBytes=new byte[expectedLength];

								decompressedData=new DeflateStream(stream,CompressionMode.Decompress);
								decompressedData.Read(outBytes,0,expectedLength);
								
								framePool[iFramePoolIndex].SetData(outBytes,tileWidth,tileHeight);
								decompressedData.Close();
								decompressedData=null;
								stream.Close();
							}
						}
						// Advances after all attributes, so the next FRAME fills the next slot and
						// DATA_POINT children refer back with index - 1.
						iFramePoolIndex++;
					}
					else if(reader.Name.CompareTo("SEQUENCES")==0) // this tag is an element, but set alittle missleadingly
					{
						while(reader.MoveToNextAttribute())
						{
							if(reader.Name.CompareTo("NumberOfSequences")==0)
							{
								numberOfSequences=Convert.ToInt32(reader.Value);
								sequences=new Sequence[numberOfSequences];
								for(int i=0;i<numberOfSequences;i++)
								{
									sequences[i]=new Sequence();
								}
							}
						}
					}
					else if(reader.Name.CompareTo("SEQUENCE")==0)
					{
						while(reader.MoveToNextAttribute())
						{
							if(reader.Name.CompareTo("Name")==0)
							{
								sequences[iSequenceIndex].Name=reader.Value;
							}
							else if(reader.Name.CompareTo("Freq")==0)
							{
								sequences[iSequenceIndex].AnimationFrequency=Convert.ToSingle(reader.Value);
							}
							else if(reader.Name.CompareTo("NumberOfCells")==0)
							{
								int iNumberOfCells=Convert.ToInt32(reader.Value);
								// A count of zero leaves cells null, so such a sequence must have
								// no CELL children.
								if(iNumberOfCells!=0)
								{
									sequences[iSequenceIndex].cells=new Sequence.Cell[iNumberOfCells];
								}
							}
						}
						// iSequenceIndex now points one past this sequence, hence CELL uses
						// iSequenceIndex-1; the cell cursor restarts for it.
						iSequenceIndex++;
						iSequenceCellIndex=0;
					}
					else if(reader.Name.CompareTo("CELL")==0)
					{
						// A CELL beyond NumberOfCells throws.
						sequences[iSequenceIndex-1].cells[iSequenceCellIndex]=new Sequence.Cell();
						Sequence.Cell cell=sequences[iSequenceIndex-1].cells[iSequenceCellIndex];
						bool isCentreX=false;
						bool isCentreY=false;
						while(reader.MoveToNextAttribute())
						{
							if(reader.Name.CompareTo("ID")==0)
							{
								cell.FrameID=Convert.ToUInt32(reader.Value);
							}	
							else if(reader.Name.CompareTo("CPX")==0)
							{
								cell.CentrePointX=Convert.ToInt32(reader.Value);
								isCentreX=true;
							}
							else if(reader.Name.CompareTo("CPY")==0)
							{
								cell.CentrePointY=Convert.ToInt32(reader.Value);
								isCentreY=true;
							}
						}
						// Centre points are only occasionally present in the sequences, fall back to the frame's
						if(isCentreX==false)
						{
							// The frame with this ID must already be parsed; otherwise
							// GetFrameFromID returns null and this throws.
							Frame overrideCentreFrame=GetFrameFromID(cell.FrameID);
							cell.CentrePointX=overrideCentreFrame.CentrePointX;
						}
						if(isCentreY==false)
						{
							Frame overrideCentreFrame=GetFrameFromID(cell.FrameID);
							cell.CentrePointY=overrideCentreFrame.CentrePointY;
						}
						iSequenceCellIndex++;
					}
					
					else if(reader.Name.CompareTo("PALETTE")==0)
					{
						// Only format 3 tile sets get a Palette; for others, palette stays null
						// and PE colours are ignored.
						if(tileSet.Format==3/*FORMAT8*/)
						{
							palette=new Palette();
						}
						while(reader.MoveToNextAttribute())
						{
							if((palette!=null)&&(reader.Name.CompareTo("NumberOfColours")==0))
							{
							}
						}
					}
					else if(reader.Name.CompareTo("PE")==0)
					{
						while(reader.MoveToNextAttribute())
						{
							if((palette!=null)&&(reader.Name.CompareTo("Colour")==0))
							{
								// Convert.ToUInt32 in base 16 accepts the 0x prefix, so a value of
								// FF112233 becomes 0xFF112233, with alpha FF.
								uint colour=Convert.ToUInt32("0x"+reader.Value,16);
								palette.AddColour(colour);
							}
						}
					}
					else if(reader.Name.CompareTo("DATA_POINT")==0)
					{
						int x=0;
						int y=0;
						int type=0;
						while(reader.MoveToNextAttribute())
						{
							if(reader.Name.CompareTo("X")==0)
							{
								x=Convert.ToInt32(reader.Value);
							}
							else if(reader.Name.CompareTo("Y")==0)
							{
								y=Convert.ToInt32(reader.Value);
							}
							else if(reader.Name.CompareTo("Type")==0)
							{
								type=Convert.ToInt32(reader.Value);
							}
						}
						Frame.DataPoint dataPoint=new Frame.DataPoint(x,y,type);
						// Attached to the last FRAME read; a DATA_POINT before any FRAME indexes
						// -1 and throws.
						framePool[iFramePoolIndex-1].AddDataPoint(dataPoint);
					}
					else
					{
						// Other elements are skipped; walking their attributes has no effect.
						while(reader.MoveToNextAttribute())
						{
						}
					}				
					break;
				case XmlNodeType.Text:
					break;
				case XmlNodeType.EndElement:
					break;
				}
			}
			// Baking needs every frame and the palette, so it runs only after the whole document
			// is read; the asset name goes into the material names.
			CreateMesh(textAsset.name);
		}


	}
}
