using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace ValroDex.PInvoke
{
	/// <summary>
	/// GDI entry points. With SetLastError, failures can be read through Marshal.GetLastWin32Error.
	/// Handles from the Create calls must be released with DeleteObject or DeleteDC.
	/// </summary>
	public class GDI32
	{
		private GDI32()
		{
		}

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hObjSource, int nXSrc, int nYSrc, TernaryRasterOperations dwRop);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern bool StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, TernaryRasterOperations dwRop);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern bool DeleteDC(IntPtr hdc);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern bool DeleteObject(IntPtr hObject);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern IntPtr CreateSolidBrush(uint crColor);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern IntPtr CreatePen(int fnPenStyle, int nWidth, uint crColor);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern uint SetDCPenColor(IntPtr hdc, uint crColor);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern uint SetTextColor(IntPtr hdc, int crColor);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern int SetBkColor(IntPtr hdc, int crColor);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern bool TextOut(IntPtr hdc, int nXStart, int nYStart, string lpString, int cbString);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern int ExcludeClipRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

		/// <summary>
		/// Four bytes in red, green, blue, zero order. On little-endian this matches the Win32
		/// COLORREF DWORD 0x00BBGGRR, so it can be passed where a uint colour is expected. Alpha
		/// from Color is dropped.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
			[Serializable()]
			public struct COLORREF 
		{
			public byte Red;
			public byte Green;
			public byte Blue;
			public readonly byte Zero;

			public COLORREF(byte bRed, byte bGreen, byte bBlue) 
			{
				this.Red = bRed;
				this.Green = bGreen;
				this.Blue = bBlue;
				this.Zero = 0;
			}

			public COLORREF(Color color) : this(color.R, color.G, color.B) {}

			public static implicit operator COLORREF(Color color) 
			{
				return new COLORREF(color);
			}
		}

		[DllImport("gdi32.dll", EntryPoint="CreateFont", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern IntPtr CreateFont(
			int nHeight,				// logical height of font, pass 0 for default
			int nWidth,					// logical average character width, pass 0 for default
			int nEscapement,			// angle of escapement
			int nOrientation,			// base-line orientation angle
			FONT_WEIGHT fnWeight,		// font weight, passing a value here other than 0 or 1 will make it bold
			BOOL fdwItalic,				// TRUE or FALSE
			BOOL fdwUnderline,			// TRUE or FALSE
			BOOL fdwStrikeOut,			// TRUE or FALSE
			CHARSET fdwCharSet,			// font character set identifier
			OUT_PRECIS fdwOutputPrecision,	// output precision
			CLIP_PRECIS fdwClipPrecision,	// clipping precision
			QUALITY fdwQuality,				// output quality
			uint fdwPitchAndFamily,			// pitch and family
			string lpszFace);				// pointer to typeface name string

		/// <summary>
		/// A class, so it marshals by reference, as the pointer a LOGFONT parameter expects. The
		/// face name is truncated to 32 characters including the terminator.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public class LOGFONT
		{
			public const int LF_FACESIZE = 32;
			public int lfHeight; 
			public int lfWidth; 
			public int lfEscapement;
			public int lfOrientation;
			public FONT_WEIGHT lfWeight;
			public byte lfItalic; 
			public byte lfUnderline; 
			public byte lfStrikeOut; 
			public CHARSET lfCharSet; 
			public OUT_PRECIS lfOutPrecision;
			public CLIP_PRECIS lfClipPrecision;
			public QUALITY lfQuality;
			public byte lfPitchAndFamily; 
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=LF_FACESIZE)]
			public string lfFaceName; 
		}

		/// <summary>
		/// PITCH values combine with FONT_FAMILY values by OR into fdwPitchAndFamily or
		/// lfPitchAndFamily. For example VARIABLE|SWISS gives 34.
		/// </summary>
		public enum PITCH : byte
		{
			DEFAULT = 0,
			FIXED = 1,
			VARIABLE = 2,
			MONO_FONT = 8
		}

		public enum FONT_FAMILY : byte
		{
			DONTCARE = 0,		//Don't care or don't know.
			ROMAN = 16,			//Variable stroke width, serifed. Times Roman, Century Schoolbook, etc.
			SWISS = 32,			//Variable stroke width, sans-serifed. Helvetica, Swiss, etc.
			MODERN = 48,		//Constant stroke width, serifed or sans-serifed. Pica, Elite, Courier New
			SCRIPT = 64,		//Cursive, etc.
			DECORATIVE = 80		//Old English, etc.
		};

		public enum FONT_WEIGHT : int
		{
			DONTCARE = 0,
			THIN = 100,
			EXTRALIGHT = 200,
			LIGHT = 300,
			NORMAL = 400,
			MEDIUM = 500,
			SEMIBOLD = 600,
			BOLD = 700,
			EXTRABOLD = 800,
			HEAVY = 900,

			ULTRALIGHT = EXTRALIGHT,
			REGULAR = NORMAL,
			DEMIBOLD = SEMIBOLD,
			ULTRABOLD = EXTRABOLD,
			BLACK = HEAVY
		};

		public enum CHARSET : byte
		{
			ANSI = 0,
			DEFAULT = 1,
			SYMBOL = 2
		};

		public enum BOOL : uint
		{
			FALSE = 0,
			TRUE = 1
		};

		public enum OUT_PRECIS : byte
		{
			DEFAULT = 0,
			STRING = 1,
			CHARACTER = 2,
			STROKE = 3,
			TT = 4,
			DEVICE = 5,
			RASTER = 6,
			TT_ONLY = 7,
			OUTLINE = 8,
			SCREEN_OUTLINE = 9
		};

		/// <summary>
		/// The low four bits choose the precision; LH_ANGLES, TT_ALWAYS and EMBEDDED are flags ORed
		/// above them.
		/// </summary>
		[Flags()]
		public enum CLIP_PRECIS : byte
		{
			DEFAULT = 0,
			CHARACTER = 1,
			STROKE = 2,
			MASK = 0xf,
			LH_ANGLES = (1<<4),
			TT_ALWAYS = (2<<4),
			EMBEDDED = 128
		};

		public enum QUALITY : byte
		{
			DEFAULT = 0,
			DRAFT = 1,
			PROOF = 2,
			NONANTIALIASED = 3,
			ANTIALIASED = 4
		};

		/// <summary>
		/// Left, top, right and bottom, with Right and Bottom exclusive as in Win32. The Rectangle
		/// conversions keep all four edges, so a round trip is exact.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		[Serializable()]
		public struct RECT 
		{
			public RECT(int left, int top, int right, int bottom) 
			{
				this.Left = left;
				this.Top = top;
				this.Right = right;
				this.Bottom = bottom;
			}

			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
	
			public int Height { get { return Bottom - Top; } }
			public int Width { get { return Right - Left; } }
			public Size Size { get { return new Size(Width, Height); } }
			public Point Location { get { return new Point(Left, Top); } } 

			public Rectangle ToRectangle() { return Rectangle.FromLTRB(Left, Top, Right, Bottom); }

			public static RECT FromRectangle(Rectangle rectangle) 
			{ 
				return new RECT(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom); 
			}

			/// <summary>
			/// The casts truncate toward zero, so negative fractional edges move right or down. For
			/// example -1.5 becomes -1.
			/// </summary>
			public static RECT FromRectangleF(RectangleF rectangle) 
			{ 
				return new RECT((int)rectangle.Left, (int)rectangle.Top, (int)rectangle.Right, (int)rectangle.Bottom); 
			}

			/// <summary>
			/// Rotates Top by 13 bits, Width by 26 and Height by 7 before XOR, so rectangles that
			/// differ only in size still spread across the hash range. Equals is not overridden, so
			/// equality stays the default field-by-field value comparison.
			/// </summary>
			public override int GetHashCode() 
			{
				return (Left ^ ((Top << 13) | (Top >> 0x13)) 
					^ ((Width << 0x1a) | (Width >> 6)) ^ ((Height << 7) 
					| (Height >> 0x19)));
			}

			public static implicit operator Rectangle(RECT rect) 
			{
				return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
			}

			public static implicit operator RECT(Rectangle rect) 
			{
				return new RECT(rect.Left, rect.Top, rect.Right, rect.Bottom);
			}
		}

		/// <summary>
		/// Each option is a distinct bit, so the options can be combined with OR and told apart
		/// once combined.
		/// </summary>
		[Flags()]
		public enum ETO : uint
		{
			CLIPPED = 4,
			GLYPH_INDEX = 0x10,
			IGNORELANGUAGE = 0x1000,
			NUMERICSLATIN = 0x0800,
			NUMERICSLOCAL = 0x0400,
			OPAQUE = 2,
			PDY = 0x2000,
			RTLREADING = 0x0080
		}

		/// <summary>
		/// lprc is passed by reference and cannot be null, so a RECT must be given even when
		/// neither CLIPPED nor OPAQUE is set.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint="ExtTextOut", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern bool ExtTextOut (
			IntPtr hdc,			// handle to DC
			int X,				// x-coordinate of reference point
			int Y,				// y-coordinate of reference point
			ETO fuOptions,		// text-output options
			[In] ref RECT lprc,	// optional clipping and/or opaquing rectangle
			string lpString,	// points to string
			uint cbCount,		// number of characters in string
			int[] lpDx			// pointer to array of intercharacter spacing values
			);

		[DllImport("gdi32.dll", EntryPoint="GetTextExtentPoint", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern bool GetTextExtentPoint(
			IntPtr hdc,		// handle to DC
			string lpString, // text string
			int cbString,	// characters in string
			ref Size lpSize	// string size
			);

		[DllImport("gdi32.dll", EntryPoint="GetTextExtentExPoint", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern bool GetTextExtentExPoint(
			IntPtr hdc,			// handle to DC
			string lpString,	// text string
			int cchString,		// characters in string
			int nMaxExtent,		// maximum width of formatted string
			ref int lpnFit,		// maximum number of characters
			IntPtr alpDx,		// array of partial string widths
			ref Size lpSize		// dimensions of string
			);

		/// <summary>
		/// These overloads take COLORREF and sit beside the int versions, so a Color converts
		/// implicitly.
		/// </summary>
		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern int SetTextColor(IntPtr hDC, COLORREF crColor);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern int SetBkColor(IntPtr hDC, COLORREF crColor);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern bool SetStretchBltMode(IntPtr hdc, STRETCH iStretchMode);

		public enum STRETCH: int
		{
			ANDSCANS = 1,
			ORSCANS = 2,
			DELETESCANS = 3,
			HALFTONE = 4,
		}

		public enum TernaryRasterOperations : int
		{
			SRCCOPY = 0x00CC0020,
			SRCPAINT = 0x00EE0086,
			SRCAND = 0x008800C6,
			SRCINVERT = 0x00660046,
			SRCERASE = 0x00440328,
			NOTSRCCOPY = 0x00330008,
			NOTSRCERASE = 0x001100A6,
			MERGECOPY = 0x00C000CA,
			MERGEPAINT = 0x00BB0226,
			PATCOPY = 0x00F00021,
			PATPAINT = 0x00FB0A09,
			PATINVERT = 0x005A0049,
			DSTINVERT = 0x00550009,
			BLACKNESS = 0x00000042,
			WHITENESS = 0x00FF0062
		}

		/// <summary>
		/// Named DrawRectangle so it does not clash with System.Drawing.Rectangle. It draws with
		/// the selected pen and fills with the selected brush.
		/// </summary>
		[DllImport("gdi32.dll", SetLastError = true, EntryPoint="Rectangle")]
		public static extern bool DrawRectangle(IntPtr dc, int X1, int Y1, int X2, int Y2);
	}
}
