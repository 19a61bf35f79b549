// Stand-in for the AviFile library: writes a real RIFF AVI file with one video stream of uncompressed 24-bit
// frames ('RIFF' 'AVI ', hdrl with avih and a 'vids' strl, movi with '00db' chunks, idx1 index). The
// compression flag of AddVideoStream is taken and ignored (frames are stored uncompressed), and every frame is
// stored as 24-bit BGR whatever pixel format is given. Opening an existing file (open = true) is not supported.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace AviFile
{
    public class AviManager
    {
        readonly BinaryWriter _w;
        VideoStream _stream;
        long _moviList, _totalFrames, _strhLength;

        public AviManager(string fileName, bool open)
        {
            if (open) throw new NotSupportedException("Appending to an existing AVI file is not supported.");
            _w = new BinaryWriter(File.Create(fileName));
        }

        void Fcc(string s) => _w.Write(Encoding.ASCII.GetBytes(s));

        public VideoStream AddVideoStream(bool isCompressed, double frameRate, int frameSize, int width, int height, PixelFormat format)
        {
            // A second AddVideoStream call throws in this stub, whereas the AviFile library keeps
            // a list of streams and lets a file take more than one.
            if (_stream != null) throw new InvalidOperationException("The file already has a video stream.");
            int frameBytes = (width * 3 + 3) / 4 * 4 * height;
            Fcc("RIFF"); _w.Write(0); Fcc("AVI ");
            Fcc("LIST"); _w.Write(4 + 8 + 56 + 8 + 4 + 8 + 56 + 8 + 40); Fcc("hdrl");
            Fcc("avih"); _w.Write(56);
            _w.Write((int)Math.Round(1e6 / frameRate)); _w.Write((int)(frameBytes * frameRate)); _w.Write(0);
            _w.Write(0x10); // AVIF_HASINDEX
            _totalFrames = _w.BaseStream.Position; _w.Write(0);
            _w.Write(0); _w.Write(1); _w.Write(Math.Max(frameSize, frameBytes)); _w.Write(width); _w.Write(height);
            _w.Write(new byte[16]);
            Fcc("LIST"); _w.Write(4 + 8 + 56 + 8 + 40); Fcc("strl");
            Fcc("strh"); _w.Write(56); Fcc("vids"); Fcc("DIB ");
            _w.Write(0); _w.Write((short)0); _w.Write((short)0); _w.Write(0);
            _w.Write(1000); _w.Write((int)Math.Round(frameRate * 1000)); _w.Write(0); // scale, rate, start
            _strhLength = _w.BaseStream.Position; _w.Write(0);
            _w.Write(frameBytes); _w.Write(-1); _w.Write(0);
            _w.Write((short)0); _w.Write((short)0); _w.Write((short)width); _w.Write((short)height);
            Fcc("strf"); _w.Write(40);
            _w.Write(40); _w.Write(width); _w.Write(height); _w.Write((short)1); _w.Write((short)24);
            _w.Write(0); _w.Write(frameBytes); _w.Write(0); _w.Write(0); _w.Write(0); _w.Write(0);
            Fcc("LIST"); _moviList = _w.BaseStream.Position; _w.Write(0); Fcc("movi");
            return _stream = new VideoStream(this, width, height);
        }

        internal readonly List<(int Offset, int Size)> Index = new List<(int, int)>();

        internal void WriteFrame(byte[] data)
        {
            Index.Add(((int)(_w.BaseStream.Position - _moviList - 4), data.Length));
            Fcc("00db"); _w.Write(data.Length); _w.Write(data);
        }

        public void Close()
        {
            if (_stream != null)
            {
                long moviEnd = _w.BaseStream.Position;
                Fcc("idx1"); _w.Write(Index.Count * 16);
                foreach (var e in Index) { Fcc("00db"); _w.Write(0x10); _w.Write(e.Offset); _w.Write(e.Size); } // AVIIF_KEYFRAME
                long end = _w.BaseStream.Position;
                Patch(4, end - 8);
                Patch(_moviList, moviEnd - _moviList - 4);
                Patch(_totalFrames, Index.Count);
                Patch(_strhLength, Index.Count);
            }
            _w.Close();
        }

        void Patch(long at, long value)
        {
            _w.Seek((int)at, SeekOrigin.Begin);
            _w.Write((int)value);
        }
    }

    public class VideoStream
    {
        readonly AviManager _avi;
        readonly int _width, _height;
        internal VideoStream(AviManager avi, int width, int height) { _avi = avi; _width = width; _height = height; }

        // Stores the bitmap as bottom-up BGR rows, each padded to 4 bytes.
        public void AddFrame(Bitmap bitmap)
        {
            if (bitmap.Width != _width || bitmap.Height != _height) throw new ArgumentException("The frame size differs from the stream's.");
            int row = (_width * 3 + 3) / 4 * 4;
            var data = new byte[row * _height];
            var bits = bitmap.LockBits(new Rectangle(0, 0, _width, _height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < _height; y++)
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, data, (_height - 1 - y) * row, _width * 3);
            }
            finally { bitmap.UnlockBits(bits); }
            _avi.WriteFrame(data);
        }
    }
}
