/*
 * Wraps a raw fax-coded bitmap in a minimal single-strip, big-endian TIFF file written to disk and
 * marked temporary. Convert lays out an 8-byte header, the image bytes padded to an even length,
 * one 16-entry directory and two 72/1 resolution rationals. The helper writers emit every
 * multi-byte value high byte first to match the header's byte order. The return value is the total
 * number of bytes written.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;


namespace TwoPageView
{
    class CCITTFaxToTIFF : IDisposable
    {
        enum TiffTag
        {
            NewSubfileType = 0x00fe, ImageWidth = 0x0100, ImageLength = 0x0101,
            BitsPerSample = 0x0102, Compression = 0x0103, Photometric = 0x0106, FillOrder = 0x010A,
            StripOffsets = 0x0111, Orientation = 0x0112, SamplesPerPixel = 0x0115, RowsPerStrip = 0x0116,
            StripByteCounts = 0x0117, XResolution = 0x011a, YResolution = 0x011b, PlanarConfiguration = 0x011c,
            T4Options = 0x0124, T6Options = 0x0125, ResolutionUnit = 0x0128, PageNumber = 0x0129,
            Software = 0x0131
        }
        enum TiffTagType
        {
            ASCII=2,SHORT=3,LONG=4,RATIONAL=5
        }

        BinaryWriter w;

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                w.Close();
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public long Convert(byte[] data, Size wh,string fileName)
        {
            var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);

            File.SetAttributes(fileName, File.GetAttributes(fileName) | FileAttributes.Temporary);

            w = new BinaryWriter(fs);
            uint dataLength = (uint)data.Length;
            if ((dataLength & 1) != 0)
            {
                dataLength++;
            }
            // Layout example: 1001 data bytes pad to 1002, so the directory starts at 8+1002=1010,
            // the two rationals at 1208 and 1216, and the file ends at 1224.
            uint directoryEntryOffset = 8;

            WriteTiffHeader(directoryEntryOffset + dataLength);

            w.Write(data);

            // The pad byte puts the directory at the even offset already written in the header;
            // without it every later offset would be one byte off.
            if ((data.Length & 1) != 0)
            {
                byte zero = 0;
                w.Write(zero);
            }

            // This count must equal the number of entries written below, because the rational
            // offsets are computed from it; the entries stay in ascending tag order.
            var numDirectoryEntry = (ushort)16;

            Write2BE(numDirectoryEntry);

            WriteIFDDirectoryEntry(TiffTag.ImageWidth, TiffTagType.SHORT, 1, (uint)wh.Width);
            WriteIFDDirectoryEntry(TiffTag.ImageLength, TiffTagType.SHORT, 1, (uint)wh.Height);
            WriteIFDDirectoryEntry(TiffTag.BitsPerSample, TiffTagType.SHORT, 1, 1);
            WriteIFDDirectoryEntry(TiffTag.Compression, TiffTagType.SHORT, 1, 4);
            WriteIFDDirectoryEntry(TiffTag.Photometric, TiffTagType.SHORT, 1, 0);
            WriteIFDDirectoryEntry(TiffTag.FillOrder, TiffTagType.SHORT, 1, 1);
            // The strip starts right after the 8-byte header, and StripByteCounts below uses the
            // unpadded length.
            WriteIFDDirectoryEntry(TiffTag.StripOffsets, TiffTagType.LONG, 1, 8);
            WriteIFDDirectoryEntry(TiffTag.Orientation, TiffTagType.SHORT, 1, 1);
            WriteIFDDirectoryEntry(TiffTag.SamplesPerPixel, TiffTagType.SHORT, 1, 1);
            WriteIFDDirectoryEntry(TiffTag.RowsPerStrip, TiffTagType.LONG, 1, 0xffffffff);
            WriteIFDDirectoryEntry(TiffTag.StripByteCounts, TiffTagType.LONG, 1, (uint)data.Length);
            // For RATIONAL the value field holds an offset: past the count word, sixteen 12-byte
            // entries and the 4-byte next-directory link, which is where the numerator/denominator
            // pairs are written.
            WriteIFDDirectoryEntry(TiffTag.XResolution, TiffTagType.RATIONAL, 1, (uint)(directoryEntryOffset + dataLength + 2 + 12 * numDirectoryEntry + 4));
            WriteIFDDirectoryEntry(TiffTag.YResolution, TiffTagType.RATIONAL, 1, (uint)(directoryEntryOffset + dataLength + 2 + 12 * numDirectoryEntry + 4 + 8));
            WriteIFDDirectoryEntry(TiffTag.PlanarConfiguration, TiffTagType.SHORT, 1, 1);
            WriteIFDDirectoryEntry(TiffTag.T6Options, TiffTagType.LONG, 1, 0);
            WriteIFDDirectoryEntry(TiffTag.ResolutionUnit, TiffTagType.SHORT, 1, 2 /* inch */);

            // A next-directory offset of zero ends the chain, so the file holds one image.
            Write4BE(0);

            Write4BE(72);
            Write4BE(1);
            Write4BE(72);
            Write4BE(1);


            var ret = fs.Position;

            w.Close();
            fs.Close();

            return ret;
        }

        void WriteTiffHeader(uint directoryEntryOffset)
        {
            // 0x4D4D selects big-endian byte order and 42 identifies TIFF; the last word points at
            // the directory.
            Write2BE(0x4D4D);
            Write2BE(42);
            Write4BE(directoryEntryOffset);
        }

        /// <summary>
        /// Each entry is 12 bytes: tag, type, count and a 4-byte value field. A single SHORT fills
        /// the first two bytes of that field and is zero-padded. Every call here passes count 1, so
        /// the value field is always written.
        /// </summary>
        void WriteIFDDirectoryEntry(TiffTag tag, TiffTagType type, uint count, uint val)
        {
            Write2BE((ushort)tag);
            Write2BE((ushort)type);
            Write4BE(count);
            switch (type)
            {
                case TiffTagType.SHORT:
                    if (1 == count)
                    {
                        Write2BE((ushort)val);
						Write2BE(0);
                    }
                    else if (2 == count)
                    {
                        Write4BE(val);
                    }
                    break;
                case TiffTagType.LONG:
                    if (1 == count)
                    {
                        Write4BE(val);
                    }
                    break;
                case TiffTagType.RATIONAL:
                    if (1 == count)
                    {
                        Write4BE(val);
                    }
                    break;
                case TiffTagType.ASCII:
                    Write4BE(val);
                    break;
            }
        }

        /// <summary>
        /// BinaryWriter writes little-endian, so bytes are emitted by hand: 42 becomes 00 2A, and
        /// in Write4BE 0x12345678 becomes 12 34 56 78.
        /// </summary>
        void Write2BE(ushort v)
        {
            byte v0;
            v0 = (byte)((v >> 8) & 0xff);
            w.Write(v0);
            v0 = (byte)((v >> 0) & 0xff);
            w.Write(v0);
        }
        void Write4BE(uint v)
        {
            byte v0;
            v0 = (byte)((v >> 24) & 0xff);
            w.Write(v0);
            v0 = (byte)((v >> 16) & 0xff);
            w.Write(v0);
            v0 = (byte)((v >> 8) & 0xff);
            w.Write(v0);
            v0 = (byte)((v >> 0) & 0xff);
            w.Write(v0);
        }

    }
}
