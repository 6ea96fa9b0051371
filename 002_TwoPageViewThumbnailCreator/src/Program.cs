/*
 * Runs as a child process that turns image files into JPEG thumbnails, one request at a time, and
 * exits when its input closes. Run reads five text lines per request from standard input: a base64
 * path, a rotation, a width, a height and an interpolation mode name. It stores them in the
 * instance fields, which the loading and resizing methods read during that same request. Each
 * result goes to an anonymous pipe whose handle comes as the first argument, while standard output
 * carries only "D:" debug lines.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Drawing;
using System.Drawing.Imaging;

namespace TwoPageViewThumbnailCreator
{
    class Program
    {
        /// <summary>
        /// Rotation in degrees: 0, 90 or 270. Run sets it for each request before loading, and
        /// BitmapLoadFromFile reads it.
        /// </summary>
        int rotate;
        /// <summary>
        /// Bounding box for the thumbnail, set by Run. ThumbSizeOrientationCalc may swap its sides
        /// to match the image's orientation.
        /// </summary>
        Size thumbSize;
        System.Drawing.Drawing2D.InterpolationMode interpolationMode;

        /// <summary>
        /// Reads the whole file into memory and decodes it, then applies the requested rotation
        /// only to portrait images (width &lt; height), so landscape images are never turned.
        /// Multi-frame images give null, and so does any exception thrown while reading or
        /// decoding.
        /// </summary>
        Bitmap BitmapLoadFromFile(string path)
        {
            Bitmap bm = null;

            try
            {
                // the bitmap keeps its stream for its whole life
                bm = new Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(path)));

                // Counts frames along the first frame dimension. Multi-page or animated images
                // report more than one and are rejected.
                var frameCount = bm.GetFrameCount(new FrameDimension(bm.FrameDimensionsList[0]));
                if(1 != frameCount)
                {
                    bm.Dispose();
                    return null;
                }

                if ( (90 == rotate) && (bm.Width < bm.Height) )
                {
                    bm.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                if ((270 == rotate) && (bm.Width < bm.Height))
                {
                    bm.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }
                return bm;
            }
            catch (ArgumentException) { }
            catch (System.IO.IOException) { }
            catch (UnauthorizedAccessException) { }
            catch (System.Runtime.InteropServices.ExternalException) { }
            catch (Exception) { }

            // Reached only after an exception, so a bitmap that was partly set up gets disposed
            // here.
            if (null != bm)
            {
                bm.Dispose();
            }
            return null;
        }


        /// <summary>
        /// Integer width/height is 0 only when width &lt; height, so each side of the test means
        /// "is portrait", and a square counts as landscape. For example, a 600x800 image gives 0
        /// and a 200x100 box gives 2. They differ, so the result is 100x200. A zero height throws
        /// DivideByZeroException.
        /// </summary>
        static Size ThumbSizeOrientationCalc(Size imageSize, Size thumbnailSize)
        {
            Size result = thumbnailSize;
            if ((0 == imageSize.Width / imageSize.Height) != (0 == thumbnailSize.Width / thumbnailSize.Height))
            {
                result.Width = thumbnailSize.Height;
                result.Height = thumbnailSize.Width;
            }
            return result;
        }

        /// <summary>
        /// Fits bm inside the orientation-matched box, keeping its aspect ratio. The side that
        /// limits the fit stays and the other side is scaled, using integer math. For example, an
        /// 800x600 image in a 200x100 box: 2.0 &lt; 1.33 is false, so the width becomes 800*100/600
        /// = 133, giving 133x100. Returns null if drawing fails.
        /// </summary>
        Bitmap BitmapResample_KeepAspectRatio(Bitmap bm, Size newSize)
        {
            newSize = ThumbSizeOrientationCalc(bm.Size, newSize);
            if ((float)newSize.Width / newSize.Height < (float)bm.Width / bm.Height)
            {
                newSize.Height = bm.Height * newSize.Width / bm.Width;
                // Truncation can give 0 for extremely elongated images, and a zero-sized Bitmap
                // cannot be built, so the side is clamped to 1.
                if (0 == newSize.Height) newSize.Height = 1;
            }
            else
            {
                newSize.Width = bm.Width * newSize.Height / bm.Height;
                if (0 == newSize.Width) newSize.Width = 1;
            }

            Bitmap resized = new Bitmap(newSize.Width, newSize.Height);
            try
            {
                using (var graph = Graphics.FromImage(resized))
                {
                    graph.InterpolationMode = interpolationMode;
                    graph.DrawImage(bm, 0, 0, newSize.Width, newSize.Height);
                }
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                resized.Dispose();
                resized = null;
            }

            return resized;
        }

        /// <summary>
        /// Returns false only when loading fails. On true, bm may still be null if resizing failed,
        /// and originalWH is the size after any rotation. The full-size bitmap is always disposed
        /// once it has been resized.
        /// </summary>
        bool BitmapLoadFromFileAndResample(String path, out Bitmap bm, out Size originalWH)
        {
            bm = BitmapLoadFromFile(path);
            if (null == bm)
            {
                originalWH = new Size(0, 0);
                return false;
            }
            originalWH = bm.Size;

            Bitmap newBm = BitmapResample_KeepAspectRatio(bm, thumbSize);
            bm.Dispose();
            bm = newBm;

            return true;
        }

        /// <summary>
        /// Decodes base64, then joins each byte pair into one char, low byte first (UTF-16
        /// little-endian). For example, bytes 41 00 become 'A'. A trailing odd byte is dropped.
        /// This lets any path travel as one ASCII line.
        /// </summary>
        String Base64ToStr(String s)
        {
            byte[] bytes = Convert.FromBase64String(s);
            char[] chars = new char[bytes.Length / 2];
            int i;
            for (i = 0; i < chars.Length; i++ )
            {
                chars[i] = (char)(bytes[i * 2] + (bytes[i * 2 + 1] << 8));
            }
            return new String(chars);
        }

        /// <summary>
        /// Reads the five lines in a fixed order. A null at any line means standard input has
        /// closed, and Run returns. Int32.Parse throws on width or height text that is not a
        /// number, and that exception ends the loop through Main.
        /// </summary>
        void Run(BinaryWriter bw)
        {
            while (true)
            {
                var strFilePath = System.Console.ReadLine();
                if (null == strFilePath)
                {
                    System.Console.WriteLine("D: null == filePath!");
                    return;
                }

                string filePath = Base64ToStr(strFilePath);
                System.Console.WriteLine("D: filePath={0}", filePath);

                string sRotate = System.Console.ReadLine();
                if (null == sRotate)
                {
                    System.Console.WriteLine("D: null == sRotate");
                    return;
                }
                System.Console.WriteLine("D: sRotate={0}", sRotate);
                switch (sRotate)
                {
                    case "90":
                        rotate = 90;
                        break;
                    case "270":
                        rotate = 270;
                        break;
                    default:
                        rotate = 0;
                        break;
                }

                string sW = System.Console.ReadLine();
                if (null == sW)
                {
                    System.Console.WriteLine("D: null == sW");
                    return;
                }
                System.Console.WriteLine("D: sW={0}", sW);
                thumbSize.Width = Int32.Parse(sW);

                string sH = System.Console.ReadLine();
                if (null == sH)
                {
                    System.Console.WriteLine("D: null == sH");
                    return;
                }
                System.Console.WriteLine("D: sH={0}", sH);
                thumbSize.Height = Int32.Parse(sH);

                var sInterpolationMode = System.Console.ReadLine();
                if (null == sInterpolationMode)
                {
                    System.Console.WriteLine("D: null == sInterpolationMode");
                    return;
                }
                switch (sInterpolationMode)
                {
                    case "Bicubic":
                        interpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bicubic;
                        break;
                    case "Bilinear":
                        interpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
                        break;
                    case "High":
                        interpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                        break;
                    case "HighQualityBicubic":
                        interpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        break;
                    case "HighQualityBilinear":
                        interpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                        break;
                    case "Low":
                        interpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
                        break;
                    case "NearestNeighbor":
                        interpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        break;
                    // Names that are not recognised fall back to HighQualityBicubic.
                    default:
                        interpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        break;
                }

                // service
                Bitmap bm = null;
                Size originalWH;

                // Each record holds an Int32 length and, if the length is nonzero, the original
                // width and height as Int32, then that many JPEG bytes. The caller also checks bm
                // itself, because resizing can fail after a load succeeds.
                if (BitmapLoadFromFileAndResample(filePath, out bm, out originalWH) && (null != bm))
                {
                    MemoryStream ms = new MemoryStream();
                    bm.Save(ms, ImageFormat.Jpeg);
                    byte[] bytes = ms.ToArray();
                    int len = bytes.Length;
                    // write len
                    bw.Write(len);
                    // write originalWH
                    bw.Write(originalWH.Width);
                    bw.Write(originalWH.Height);
                    // write bytes
                    bw.Write(bytes, 0, len);

                    bm.Dispose();
                    bm = null;
                }
                else
                {
                    // A zero length on its own marks a failure, so the reader must not expect
                    // sizes after it.
                    int len = 0;
                    // write len
                    bw.Write(len);
                }
            }
        }

        /// <summary>
        /// args[0] is the handle of the parent's anonymous pipe, and with no argument no requests
        /// are served. Exceptions from Run are caught here so that the writer and the pipe are
        /// still disposed and the exit line is printed.
        /// </summary>
        static void Main(string[] args)
        {
            // read args
            System.Console.WriteLine("D: TwoPageViewThumbnailCreator started. args.Length={0}", args.Length);

            if (args.Length > 0)
            {
                using (PipeStream pipeClient =
                    new AnonymousPipeClientStream(PipeDirection.Out, args[0]))
                {
                    using (var bw = new BinaryWriter(pipeClient))
                    {
                        try
                        {
                            var prog = new Program();
                            prog.Run(bw);
                        }
                        catch (System.IO.IOException) { }
                        catch (System.Exception) { }
                    }
                }
            }

            System.Console.WriteLine("D: TwoPageViewThumbnailCreator exit");
        }
    }
}
