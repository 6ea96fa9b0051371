/*
 * Reads an LZH archive entry by entry. NextEntry parses a level 0, 1 or 2 header and positions
 * the stream at that entry's data; Read then gives the entry's original bytes, copied for -lh0-
 * and -lz4-, decoded for -lh4- to -lh7- (LZSS with static Huffman coding, in blocks that each
 * carry their own code tables). Position and Length are those of the archive.
 */
using System;
using System.IO;
using System.Text;

namespace LhaUtil
{
    /// <summary>
    /// LZHアーカイブを読むストリームです。
    /// </summary>
    public class LhaInputStream : Stream
    {
        /// <summary>
        /// CHAR_BIT is the byte width; FillBuf, GetBits and DecodeStart use it to refill and prime
        /// the 16-bit bit window in whole bytes.
        /// </summary>
        private const int CHAR_BIT = 8;
        private const int MAXMATCH = 256;
        private const int THRESHOLD = 3;
        /// <summary>
        /// NC is 510 symbols: byte values 0 to 255, then codes 256 to 509 for match lengths
        /// THRESHOLD to MAXMATCH, so a code's length is code - 253.
        /// </summary>
        private const int NC = 255 + MAXMATCH + 2 - THRESHOLD;
        private const int CBIT = 9;
        /// <summary>
        /// NT is 19 symbols: the run codes 0 to 2 that ReadCLen expands into zeros, and codes 3 to
        /// 18 for lengths 1 to 16. NPT bounds ptLen, which holds either these or the np position
        /// lengths.
        /// </summary>
        private const int NT = 16 + 3;
        private const int TBIT = 5;
        private const int NPT = 0x80;

        private Stream baseStream;
        private LhaEntry entry = null;
        private long dataEnd = 0;
        private long remaining = 0;

        // bit input
        private long compressedRemaining;
        /// <summary>
        /// bitbuf is a 16-bit window whose top bits are the next unread code bits; subbitbuf holds
        /// the last byte read, of which the low bitcount bits are not yet in the window.
        /// </summary>
        private int bitbuf;
        private int subbitbuf;
        private int bitcount;

        // Huffman tables
        private int np;
        private int pbit;
        private byte[] cLen = new byte[NC];
        private byte[] ptLen = new byte[NPT];
        /// <summary>
        /// cTable is indexed by the next 12 bits and ptTable by the next 8; an entry is either a
        /// symbol or, for codes longer than the index, a tree node into left and right.
        /// </summary>
        private int[] cTable = new int[4096];
        private int[] ptTable = new int[256];
        /// <summary>
        /// Tree nodes are numbered from the table's symbol count upward, so a value at or above
        /// that count is always a node, never a symbol; 2 * NC - 1 is room for the largest tree.
        /// </summary>
        private int[] left = new int[2 * NC - 1];
        private int[] right = new int[2 * NC - 1];
        /// <summary>
        /// Symbols left in the current block; when it reaches 0, DecodeC reads the next block's
        /// tables.
        /// </summary>
        private int blockSize;

        // sliding dictionary
        private byte[] dictionary;
        /// <summary>
        /// The dictionary length is a power of two, so &amp; dictionaryMask wraps positions without
        /// a modulo.
        /// </summary>
        private int dictionaryMask;
        private int dictionaryPos;
        /// <summary>
        /// A match can span several Read calls, so its source position and remaining length are
        /// kept here.
        /// </summary>
        private int copyFrom;
        private int copyRemaining;

        public LhaInputStream(Stream baseStream)
        {
            if (null == baseStream)
            {
                throw new ArgumentNullException("baseStream");
            }
            this.baseStream = baseStream;
        }

        /// <summary>
        /// 次のエントリに進みます。最後のエントリの後はnullを返します。
        /// </summary>
        public LhaEntry NextEntry()
        {
            if (null != entry)
            {
                // Jumping to the previous entry's recorded end lets callers skip unread data; this
                // calls Seek on baseStream even though this stream itself reports CanSeek false.
                baseStream.Seek(dataEnd, SeekOrigin.Begin);
            }
            entry = null;
            int first = baseStream.ReadByte();
            // A zero byte is the archive's end marker and -1 the end of the stream; both end the
            // enumeration.
            if (first <= 0)
            {
                return null;
            }
            // These 21 bytes are shared by levels 0 to 2: method id at 2..6, compressed and
            // original sizes as little-endian 32-bit values at 7 and 11, header level at 20.
            byte[] h = new byte[21];
            h[0] = (byte)first;
            ReadFully(h, 1, 20);
            int level = h[20];
            string method = Encoding.ASCII.GetString(h, 2, 5);
            long compressedSize = BitConverter.ToUInt32(h, 7);
            long originalSize = BitConverter.ToUInt32(h, 11);
            string dirName = string.Empty;
            string name;
            if (level <= 1)
            {
                // In levels 0 and 1 the first byte counts the header bytes after the first two and
                // the second byte is their checksum; for example first = 34 gives a 36-byte
                // header, 15 of them in rest.
                int headerSize = first + 2;
                byte[] rest = new byte[headerSize - 21];
                ReadFully(rest, 0, rest.Length);
                int sum = 0;
                for (int i = 2; i < headerSize; i++)
                {
                    sum += (i < 21) ? h[i] : rest[i - 21];
                }
                // The checksum is the low byte of the sum of header bytes 2 onward; rest[0] is the
                // name length and must fit in rest.
                if ((sum & 0xff) != h[1] || rest.Length < 1 || rest.Length < 1 + rest[0])
                {
                    throw new InvalidDataException("broken LZH header");
                }
                name = PathDecode(rest, 1, rest[0]);
                if (1 == level)
                {
                    // extended headers follow, and their sizes are counted in the compressed size
                    int next = rest[rest.Length - 2] | (rest[rest.Length - 1] << 8);
                    while (0 != next)
                    {
                        byte[] ext = new byte[next];
                        ReadFully(ext, 0, next);
                        compressedSize -= next;
                        ExtendedHeader(ext, 0, next, ref dirName, ref name);
                        // Each extended header ends with the size of the next one, and 0 ends the
                        // chain.
                        next = ext[next - 2] | (ext[next - 1] << 8);
                    }
                }
            }
            else if (2 == level)
            {
                // Level 2 stores the whole header size in the first two bytes; 26 is the smallest
                // size that reaches the first extended header.
                int headerSize = h[0] | (h[1] << 8);
                if (headerSize < 26)
                {
                    throw new InvalidDataException("broken LZH header");
                }
                byte[] rest = new byte[headerSize - 21];
                ReadFully(rest, 0, rest.Length);
                name = string.Empty;
                // rest begins at archive offset 21, so rest[3..4] is the first extended header's
                // size and that header starts at pos 5.
                int pos = 5;
                int next = rest[3] | (rest[4] << 8);
                while (0 != next)
                {
                    // Each extended header must fit in rest and have at least its type byte and
                    // two size bytes.
                    if (rest.Length < pos + next || next < 3)
                    {
                        throw new InvalidDataException("broken LZH header");
                    }
                    ExtendedHeader(rest, pos, next, ref dirName, ref name);
                    pos += next;
                    next = rest[pos - 2] | (rest[pos - 1] << 8);
                }
            }
            else
            {
                throw new NotSupportedException("LZH header level " + level);
            }

            entry = new LhaEntry();
            entry.OriginalDataSize = originalSize;
            entry.CompressedDataSize = compressedSize;
            // A -lhd- entry is a folder: the folder and name parts together form DirectoryName,
            // and it has no data, so Method is left unset.
            if ("-lhd-" == method)
            {
                entry.DirectoryName = TrimSeparator(Path.Combine(dirName, name));
                entry.FileName = string.Empty;
            }
            else
            {
                entry.Method = MethodGet(method);
                string fullName = Path.Combine(dirName, name);
                // GetDirectoryName returns null for a root path; the ?? keeps DirectoryName
                // non-null.
                entry.DirectoryName = TrimSeparator(Path.GetDirectoryName(fullName) ?? string.Empty);
                entry.FileName = Path.GetFileName(fullName);
            }
            // All headers have been read here, so baseStream sits on the first data byte and
            // dataEnd marks where the next header begins.
            dataEnd = baseStream.Position + compressedSize;
            remaining = ("-lhd-" == method) ? 0 : originalSize;
            // Resets the decoder for this entry; stored and unknown methods return from
            // DecodeStart at once.
            DecodeStart();
            return entry;
        }

        private static LzhCompressMethodType MethodGet(string method)
        {
            switch (method)
            {
                case "-lh0-": return LzhCompressMethodType.LH0;
                case "-lh4-": return LzhCompressMethodType.LH4;
                case "-lh5-": return LzhCompressMethodType.LH5;
                case "-lh6-": return LzhCompressMethodType.LH6;
                case "-lh7-": return LzhCompressMethodType.LH7;
                case "-lz4-": return LzhCompressMethodType.LZ4;
            }
            // An id shaped like a method but not listed is reported as unsupported; anything else
            // means the header is corrupt.
            if ('-' != method[0] || '-' != method[4])
            {
                throw new InvalidDataException("broken LZH header");
            }
            throw new NotSupportedException("LZH method " + method);
        }

        /// <summary>
        /// buf[index]が種類、続くsize-3バイトがデータ、最後の2バイトが次のサイズの拡張ヘッダを読みます。
        /// </summary>
        private static void ExtendedHeader(byte[] buf, int index, int size, ref string dirName, ref string name)
        {
            // Type 0x01 carries the file name and type 0x02 the folder name; other types are
            // ignored. size - 3 leaves out the type byte and the trailing two size bytes.
            if (0x01 == buf[index])
            {
                name = PathDecode(buf, index + 1, size - 3);
            }
            else if (0x02 == buf[index])
            {
                dirName = PathDecode(buf, index + 1, size - 3);
            }
        }

        /// <summary>
        /// 0xFF、'\'、'/'で区切られたパスを、プラットフォームの区切りに直します。
        /// </summary>
        private static string PathDecode(byte[] bytes, int index, int count)
        {
            StringBuilder sb = new StringBuilder();
            int start = index;
            // The loop runs one past the end so the last segment is flushed at i == index + count,
            // and a separator goes before every segment but the first; for example 'a', 0xFF, 'b'
            // gives a, separator, b.
            for (int i = index; i <= index + count; i++)
            {
                if (i == index + count || 0xff == bytes[i])
                {
                    if (start != index)
                    {
                        sb.Append(Path.DirectorySeparatorChar);
                    }
                    sb.Append(Encoding.Default.GetString(bytes, start, i - start));
                    start = i + 1;
                }
            }
            return sb.ToString().Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        private static string TrimSeparator(string path)
        {
            return path.Trim(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so it loops until count bytes arrive and
        /// fails on end of stream.
        /// </summary>
        private void ReadFully(byte[] buffer, int offset, int count)
        {
            while (0 < count)
            {
                int n = baseStream.Read(buffer, offset, count);
                if (n <= 0)
                {
                    throw new InvalidDataException("unexpected end of LZH archive");
                }
                offset += n;
                count -= n;
            }
        }

        #region decoding

        private void DecodeStart()
        {
            int dicbit;
            switch (entry.Method)
            {
                case LzhCompressMethodType.LH4: dicbit = 12; break;
                case LzhCompressMethodType.LH5: dicbit = 13; break;
                case LzhCompressMethodType.LH6: dicbit = 15; break;
                case LzhCompressMethodType.LH7: dicbit = 16; break;
                default: return;
            }
            // np is the number of position symbols, dicbit + 1 for distances of 0 to dicbit bits,
            // and pbit is the width of its count field: 4 for -lh4- and -lh5-, 5 for -lh6- and
            // -lh7-.
            np = dicbit + 1;
            pbit = (dicbit <= 13) ? 4 : 5;
            // The sliding window is 2^dicbit bytes, for example 8192 for -lh5-.
            dictionary = new byte[1 << dicbit];
            dictionaryMask = dictionary.Length - 1;
            dictionaryPos = 0;
            copyRemaining = 0;
            blockSize = 0;
            compressedRemaining = entry.CompressedDataSize;
            bitbuf = 0;
            subbitbuf = 0;
            bitcount = 0;
            // Primes the window with the first 16 bits so GetBits and the table lookups can peek
            // at once.
            FillBuf(2 * CHAR_BIT);
        }

        /// <summary>
        /// Drops n bits (at most 16) from the top of bitbuf and refills the bottom through
        /// subbitbuf a byte at a time; after CompressedDataSize bytes it feeds zero bytes, so it
        /// reads no byte past the entry's compressed data.
        /// </summary>
        private void FillBuf(int n)
        {
            bitbuf = (bitbuf << n) & 0xffff;
            while (n > bitcount)
            {
                n -= bitcount;
                bitbuf |= (subbitbuf << n) & 0xffff;
                subbitbuf = 0;
                if (0 < compressedRemaining)
                {
                    compressedRemaining--;
                    int b = baseStream.ReadByte();
                    subbitbuf = (b < 0) ? 0 : b;
                }
                bitcount = CHAR_BIT;
            }
            bitcount -= n;
            bitbuf |= subbitbuf >> bitcount;
        }

        private int GetBits(int n)
        {
            // Returns the top n bits of the window, then consumes them; GetBits(0) returns 0.
            int x = bitbuf >> (2 * CHAR_BIT - n);
            FillBuf(n);
            return x;
        }

        /// <summary>
        /// Builds a canonical Huffman decoder from code lengths: codes up to tablebits long are
        /// looked up directly in table, longer ones continue as a binary tree in left and right.
        /// </summary>
        private void MakeTable(int nchar, byte[] bitlen, int tablebits, int[] table)
        {
            int[] count = new int[17];
            int[] weight = new int[17];
            int[] start = new int[18];
            for (int i = 0; i < nchar; i++)
            {
                count[bitlen[i]]++;
            }
            for (int i = 1; i <= 16; i++)
            {
                // start[i] becomes the first code of length i left-aligned to 16 bits, and a
                // complete code ends at exactly 0x10000; for lengths 1, 2, 2 the codes are 0x0000,
                // 0x8000 and 0xC000, and start[17] is 0x10000.
                start[i + 1] = start[i] + (count[i] << (16 - i));
            }
            if (0x10000 != start[17])
            {
                throw new InvalidDataException("bad LZH Huffman table");
            }
            // Short codes are rescaled to table indices and fill 2^(tablebits - len) slots each;
            // long codes keep 16-bit weights.
            int jutbits = 16 - tablebits;
            for (int i = 1; i <= tablebits; i++)
            {
                start[i] >>= jutbits;
                weight[i] = 1 << (tablebits - i);
            }
            for (int i = tablebits + 1; i <= 16; i++)
            {
                weight[i] = 1 << (16 - i);
            }
            // Slots from the first long code onward are cleared, so 0 there means that no tree
            // node has been made yet.
            for (int i = start[tablebits + 1] >> jutbits; i < (1 << tablebits); i++)
            {
                table[i] = 0;
            }
            int avail = nchar;
            // mask picks the code bit just below the table bits, and k is shifted left at each
            // tree level to bring the next bit under it.
            int mask = 1 << (15 - tablebits);
            for (int ch = 0; ch < nchar; ch++)
            {
                int len = bitlen[ch];
                if (0 == len)
                {
                    continue;
                }
                int nextcode = start[len] + weight[len];
                if (len <= tablebits)
                {
                    for (int i = start[len]; i < nextcode; i++)
                    {
                        table[i] = ch;
                    }
                }
                else
                {
                    // walk (and grow) the tree below the table entry; p is the slot in arr
                    int k = start[len];
                    int[] arr = table;
                    int p = k >> jutbits;
                    for (int i = len - tablebits; 0 != i; i--)
                    {
                        if (0 == arr[p])
                        {
                            right[avail] = left[avail] = 0;
                            arr[p] = avail++;
                        }
                        int node = arr[p];
                        arr = (0 != (k & mask)) ? right : left;
                        p = node;
                        k <<= 1;
                    }
                    arr[p] = ch;
                }
                // Advances to the next canonical code of this length.
                start[len] = nextcode;
            }
        }

        private void ReadPtLen(int nn, int nbit, int iSpecial)
        {
            int n = GetBits(nbit);
            // A count of 0 means a single symbol, read next: every lookup yields it and its length
            // 0 consumes no bits.
            if (0 == n)
            {
                int c = GetBits(nbit);
                Array.Clear(ptLen, 0, nn);
                for (int i = 0; i < ptTable.Length; i++)
                {
                    ptTable[i] = c;
                }
                return;
            }
            int idx = 0;
            while (idx < n && idx < nn)
            {
                // Each length is 3 bits; 7 is extended by the run of 1 bits that follows. For
                // example 111, 1, 1, 0 gives 9 and consumes 6 bits, which is c - 3.
                int c = bitbuf >> 13;
                if (7 == c)
                {
                    for (int mask = 1 << 12; 0 != (mask & bitbuf); mask >>= 1)
                    {
                        c++;
                    }
                }
                FillBuf((c < 7) ? 3 : c - 3);
                ptLen[idx++] = (byte)c;
                // After the third length, a 2-bit count of zero lengths follows; callers pass -1
                // to turn this off.
                if (idx == iSpecial)
                {
                    for (c = GetBits(2); 0 < c && idx < nn; c--)
                    {
                        ptLen[idx++] = 0;
                    }
                }
            }
            while (idx < nn)
            {
                ptLen[idx++] = 0;
            }
            // The code-length alphabet and the position alphabet both decode through ptTable with
            // 8-bit lookups.
            MakeTable(nn, ptLen, 8, ptTable);
        }

        private void ReadCLen()
        {
            int n = GetBits(CBIT);
            if (0 == n)
            {
                int c = GetBits(CBIT);
                Array.Clear(cLen, 0, NC);
                for (int i = 0; i < cTable.Length; i++)
                {
                    cTable[i] = c;
                }
                return;
            }
            int idx = 0;
            while (idx < n && idx < NC)
            {
                // Code 0 is one zero length, 1 is 3 to 18 zeros, 2 is 20 to 531 zeros, and any
                // other code c is a length of c - 2.
                int c = TreeDecode(ptTable[bitbuf >> 8], NT, 1 << 7);
                FillBuf(ptLen[c]);
                if (c <= 2)
                {
                    if (0 == c)
                    {
                        c = 1;
                    }
                    else if (1 == c)
                    {
                        c = GetBits(4) + 3;
                    }
                    else
                    {
                        c = GetBits(CBIT) + 20;
                    }
                    for (; 0 < c && idx < NC; c--)
                    {
                        cLen[idx++] = 0;
                    }
                }
                else
                {
                    cLen[idx++] = (byte)(c - 2);
                }
            }
            while (idx < NC)
            {
                cLen[idx++] = 0;
            }
            MakeTable(NC, cLen, 12, cTable);
        }

        private int TreeDecode(int j, int n, int mask)
        {
            // Values below n are symbols; above that, each step follows one window bit below the
            // lookup bits, failing once the 16 bits are used up.
            while (j >= n)
            {
                j = (0 != (bitbuf & mask)) ? right[j] : left[j];
                mask >>= 1;
                if (0 == mask && j >= n)
                {
                    throw new InvalidDataException("bad LZH code");
                }
            }
            return j;
        }

        private int DecodeC()
        {
            if (0 == blockSize)
            {
                // Each block starts with its symbol count and three tables, read in this order:
                // ReadCLen decodes through the first table, which the third one then replaces in
                // ptTable.
                blockSize = GetBits(16);
                ReadPtLen(NT, TBIT, 3);
                ReadCLen();
                ReadPtLen(np, pbit, -1);
            }
            blockSize--;
            // The top 12 bits index cTable and any tree walk continues from bit 3.
            int j = TreeDecode(cTable[bitbuf >> 4], NC, 1 << 3);
            FillBuf(cLen[j]);
            return j;
        }

        private int DecodeP()
        {
            int j = TreeDecode(ptTable[bitbuf >> 8], np, 1 << 7);
            FillBuf(ptLen[j]);
            if (0 != j)
            {
                // Symbol j is the bit count of the distance; for example j = 5 reads 4 more bits,
                // giving 16 to 31, and j = 0 gives 0.
                j = (1 << (j - 1)) + GetBits(j - 1);
            }
            return j;
        }

        #endregion

        /// <summary>
        /// 現在のエントリの展開後のデータを読みます。エントリの終わりでは0を返します。
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (null == entry || remaining <= 0)
            {
                return 0;
            }
            if (count > remaining)
            {
                count = (int)remaining;
            }
            // Stored data is copied straight from baseStream, capped at the bytes left in the
            // entry.
            if (LzhCompressMethodType.LH0 == entry.Method || LzhCompressMethodType.LZ4 == entry.Method)
            {
                int n = baseStream.Read(buffer, offset, count);
                remaining -= n;
                return n;
            }
            for (int i = 0; i < count; i++)
            {
                if (0 == copyRemaining)
                {
                    int c = DecodeC();
                    if (c <= byte.MaxValue)
                    {
                        Put(buffer, offset + i, (byte)c);
                        continue;
                    }
                    // c - 253 is the match length: 256 gives 3 and 509 gives 256.
                    copyRemaining = c - (byte.MaxValue + 1 - THRESHOLD);
                    // A distance of 0 starts the copy at the byte just written.
                    copyFrom = (dictionaryPos - DecodeP() - 1) & dictionaryMask;
                }
                // Each copied byte is also written back to the dictionary, so a copy that overlaps
                // its own output repeats a pattern.
                Put(buffer, offset + i, dictionary[copyFrom]);
                copyFrom = (copyFrom + 1) & dictionaryMask;
                copyRemaining--;
            }
            remaining -= count;
            return count;
        }

        private void Put(byte[] buffer, int index, byte b)
        {
            buffer[index] = b;
            dictionary[dictionaryPos] = b;
            dictionaryPos = (dictionaryPos + 1) & dictionaryMask;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        /// <summary>
        /// Length and Position are those of the archive, not of the decoded entry.
        /// </summary>
        public override long Length { get { return baseStream.Length; } }

        public override long Position
        {
            get { return baseStream.Position; }
            set { throw new NotSupportedException(); }
        }

        public override void Flush() { }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing this stream also disposes baseStream.
                baseStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
