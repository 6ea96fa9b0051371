/*
 * Holds one colour as three bytes and converts it to and from System.Drawing.Color, with alpha
 * fixed at fully opaque.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace TwoPageView
{
	/// <summary>
	/// RGB値ひとつを格納するためのデータ型。
	/// </summary>
	public struct Rgb
	{
		private byte r;
		private byte g;
		private byte b;


		/// <summary>
		/// 赤色の輝度を、0-255の範囲で設定・取得する。
		/// </summary>
		public int Red
		{
			get
			{
				return r;
			}
			set
			{
				// The cast keeps only the low 8 bits in an unchecked context, so 300 becomes 44
				// and -1 becomes 255.
				r = (byte)value;
			}
		}


		/// <summary>
		/// 緑色の輝度を、0-255の範囲で設定・取得する。
		/// </summary>
		public int Green
		{
			get
			{
				return g;
			}
			set
			{
				g = (byte)value;
			}
		}


		/// <summary>
		/// 青色の輝度を、0-255の範囲で設定・取得する。
		/// </summary>
		public int Blue
		{
			get
			{
				return b;
			}
			set
			{
				b = (byte)value;
			}
		}



		/// <summary>
		/// RGB値をコンポーネントを指定し、インスタンスを初期化する。
		/// </summary>
		public Rgb(int red, int green, int blue)
		{
			r = (byte)red;
			g = (byte)green;
			b = (byte)blue;
		}


		/// <summary>
		/// RGB値をColorクラスの形で取得する。
		/// </summary>
		public System.Drawing.Color Color()
		{
			// Alpha is always 255, so the result is opaque whatever color was given to Set.
			return System.Drawing.Color.FromArgb(255, r, g, b);
		}


		/// <summary>
		/// RGB値をColorクラスの値で設定する。
		/// </summary>
		public void Set(System.Drawing.Color color)
		{
			// The incoming color's alpha is dropped.
			r = color.R;
			g = color.G;
			b = color.B;
		}
	}
}
