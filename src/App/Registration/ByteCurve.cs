/*
 * Stores byte values at integer frame times and moves them to and from delta-encoded byte streams.
 * ReadStream or AddFrame fills the time-sorted frame list. Reduce flags frames that repeat their
 * predecessor, and the base RemoveMarked deletes them. WriteDeltas and WriteStream then emit one
 * time byte and one value byte per remaining frame.
 */
using UnityEngine;
using System.Collections.Generic;

// this class stores streams and allows basic operations such as filtering


namespace App.Registration
{
    public class ByteCurve : KeyframeCurveBase
    {
        protected class ByteFrame : Frame
        {
            public byte Value;
            public ByteFrame(int n, byte d) : base(n)
            {
                Value = d;
            }

        }

        public ByteCurve()
        {
            ComponentCount = 1;
            Frames = new List<Frame>();
        }
        public override float GetDeviation(int p, int q, int m)
        {
            throw new System.NotSupportedException();
        }

        public override void FindMaxDeviation(int i, int startframe, out int wrongestframe, out float e)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Deltas 3, 2, 5 give times 3, 5, 10, because the first delta is the absolute start time.
        /// Values are one byte each whatever type says, and the new frames are appended after any
        /// existing ones.
        /// </summary>
        public override void ReadStream(byte[] data, int deltaOffset, int dataOffset, int frameCount, StreamType type)
        {
            int current = 0;
            for (int i = 0; i < frameCount; i++)
            {
                
                current += data[deltaOffset + i];
                byte d = data[dataOffset + i];
                ByteFrame frame = new ByteFrame(current, d);
                Frames.Add(frame);
            }
        }

        /// <summary>
        /// err is ignored. Values 7, 7, 7, 9 flag frames 1 and 2, and this loop never flags the
        /// first or last frame.
        /// </summary>
        public override void Reduce(float err)
        {
            for (int i = 1; i < Frames.Count - 1; i++)
            {
                if (((ByteFrame)Frames[i - 1]).Value == ((ByteFrame)Frames[i]).Value)
                    Frames[i].IsRemoved = true;
            }
        }

        public override void WriteStream(ref byte[] data, ref int offset, StreamType type)
        {
            // Other types are only logged; the values are still written as single bytes.
            if (type != StreamType.ST_BYTE)
                App.Globals.Global.LogErrorMessage("error: byte signal can only be encoded as byte", null);

            for (int i = 0; i < Frames.Count; i++)
            {
                data[offset + i] = ((ByteFrame)Frames[i]).Value;
            }
            offset += Frames.Count;
        }

        public override void WriteDeltas(ref byte[] data, ref int offset)
        {
            // Frame 0's absolute time comes first, then the gap to each previous frame. A gap over
            // 255 is logged and still cast to a byte.
            data[offset] = (byte)Frames[0].Time;
            for (int i = 1; i < Frames.Count; i++)
            {
                int delta = Frames[i].Time - Frames[i - 1].Time;
                if (delta > 255)
                    App.Globals.Global.LogErrorMessage("delta[" + i + "] > 255 : " + delta, null);
                data[offset + i] = (byte)delta;
            }
            offset = offset + Frames.Count;
        }

        /// <summary>
        /// Inserts after any frames of equal time, so times 2, 5, 8 plus a new 5 place it at index
        /// 2.
        /// </summary>
        public void AddFrame(int n, byte b)
        {
            ByteFrame _newframe = new ByteFrame(n, b);

            // append if first frame or last frame is smaller than requirement
            if ((Frames.Count > 0 && Frames[Frames.Count - 1].Time < n) || Frames.Count == 0)
            {
                Frames.Add(_newframe);
            }
            else
            {
                int sortedPosition = 0;
                for (; sortedPosition < Frames.Count; sortedPosition++)
                {
                    if (Frames[sortedPosition].Time > n)
                    {
                        break;
                    }
                }
                Frames.Insert(sortedPosition, _newframe);
            }
        }

        /// <summary>
        /// Holds the latest value at or before frame: times 0, 4, 9 with values 1, 2, 3 give
        /// Sample(6) = 2. Frames past the last time, or curves with fewer than two frames, yield 0.
        /// </summary>
        public byte Sample(int frame)
        {
            for (int i = 1; i < Frames.Count; i++)
            {
                if (Frames[i].Time == frame)
                    return ((ByteFrame)Frames[i]).Value;

                if (Frames[i].Time > frame)
                    return ((ByteFrame)Frames[i - 1]).Value;
            }
            return 0;
        }
    }
}
