/*
 * Holds the time-sorted frame list shared by the typed curves, plus the stream-size arithmetic and
 * the flag-then-delete workflow that shrinks them. Reduce and SimplifyRange only set IsRemoved.
 * RemoveMarked does the deleting, so it has to run before GetStreamSize, WriteDeltas and
 * WriteStream, or flagged frames are still counted and written. Subclass constructors set
 * ComponentCount and create Frames, and subclasses supply deviation, reading and writing.
 */
using UnityEngine;
using System.Collections.Generic;

// this class stores streams and allows basic operations such as filtering


namespace App.Registration
{
    public abstract class KeyframeCurveBase
    {
        /// <summary>
        /// The number of values per frame, multiplied into every stream size.
        /// </summary>
        protected int ComponentCount;
        /// <summary>
        /// Counts the deviation checks made by SimplifyRange; nothing here resets it.
        /// </summary>
        public int EvaluationCount = 0;
        protected  List<Frame> Frames;

        protected KeyframeCurveBase() {}

        public enum StreamType {
            ST_FLOAT = 0,
            ST_HALF,
            ST_BYTE
        }

        /// <summary>
        /// Bytes per value, indexed by StreamType, so the order must match the enum: float 4, half
        /// 2, byte 1.
        /// </summary>
        public static readonly int[] ComponentSizes = new int[3] { 4, 2, 1 };

        public abstract void Reduce(float err);
        public abstract void WriteStream(ref byte[] data, ref int idx, StreamType format);
        public abstract void WriteDeltas(ref byte[] data, ref int idx);
        public abstract void ReadStream(byte[] data, int deltaOffset, int dataOffset, int frameCount, StreamType type);

        /// <summary>
        ///  Binary search. This returns the position where an interpolation might not be within a certain error.
        /// </summary>
        protected int FindSplitIndex(int p, int q, int r, int s, float error)
        {
            // Only the midpoint is tested. With r = 2 and s = 9, t = 5 is returned when frame 5
            // deviates from the r to s line by more than error. Adjacent r and s, or a close fit,
            // return -1.
            var t = (r + s) / 2;
            // stop when there is no frame between start and end
            if (t == r || t == s)
            {
                return -1;
            }
            float e;
            e = this.GetDeviation(r, s, t);
            if (e > error)
            {
                return t;
            }
            return -1;
        }

        // this optimizes the stream by drastically cutting down the number of frames as much as possible, without introducing a large error
        public void RemoveMarked()
        {
            int i = 0;
            int consecutive = 0;
            // Removing a frame shifts the next one into index i, so i advances only on kept
            // frames. After 254 removals in a row, the frame at i is kept even if flagged. With
            // frames 1 to 300 flagged and frame 301 not, frames 0, 255 and 301 remain, so at one
            // time unit per frame no gap exceeds 255.
            while (i < GetFrameCount())
            {
                if (consecutive >= 254)
                {
                    // keep time deltas within a byte
                    i++;
                    consecutive = 0;
                }
                else if (IsMarked(i))
                {
                    RemoveFrame(i);
                    consecutive++;
                }
                else
                {
                    i++;
                    consecutive = 0;
                }
            }
        }

        public void ClearFrames()
        {
            Frames.Clear();
        }

        public int GetStreamSize(StreamType format, bool deltaLengths)
        {
            // A three-value curve of 10 frames in half format needs 3 * 2 * 10 = 60 bytes, plus 10
            // delta bytes when deltaLengths is set.
            int size = ComponentCount * ComponentSizes[(int)format] * Frames.Count;

            if (deltaLengths)
                size += Frames.Count;
            return size;
        }

        public int GetStreamBytes(int count, StreamType format)
        {
            return ComponentCount * ComponentSizes[(int)format] * count;
        }

        public int GetFirstTime()
        {
            if (Frames.Count == 0)
                return -1;
            return (Frames[0]).Time;
        }

        public int GetFrameCount()
        {
            return Frames.Count;
        }

        public int GetLastTime()
        {
            if (Frames.Count == 0)
                return -1;
            return Frames[Frames.Count - 1].Time;
        }

        protected float ReadHalf(byte[] data, int offset)
        {
            System.Half newhalf = System.BitConverter.ToHalf(data, offset);
            float newfloat = (float)newhalf;

            return newfloat;
        }

        protected byte[] WriteHalf(float i)
        {
            // Floats beyond the half range convert to infinity.
            System.Half t = (System.Half)i;
            return System.BitConverter.GetBytes(t);
        }

        public bool IsMarked(int i)
        {
            return Frames[i].IsRemoved;
        }

        public void SetTolerance(float threshold)
        {
        }

        /// <summary>
        /// Time is the integer frame time. IsRemoved is the flag that marking methods set and
        /// RemoveMarked acts on.
        /// </summary>
        protected class Frame
        {
            public int Time;
            public bool IsRemoved;

            public Frame(int n)
            {
                Time = n;
                IsRemoved = false;
            }
        }

        public void SetMarked(int n, bool a)
        {
            Frames[n].IsRemoved = a;
        }

        public void SimplifyRange(int startframe, int endframe, float error)
        {
            // Recursively splits at the worst-fitting frame until each range fits its end-to-end
            // line, flagging interior indices startframe+1 through endframe-2.
            if (startframe < 0)
            {
                App.Globals.Global.Fail("start < 0");
                return;
            }

            if (endframe > GetFrameCount())
            {
                App.Globals.Global.Fail("end > maximum framecount");
                return;
            }

            // don't bother searching
            if ((endframe - startframe) < 10)
            {
                // Short ranges are flagged without measuring: startframe 0 and endframe 8 flag
                // indices 1 through 6.
                for (int i = startframe + 1; i < endframe - 1; i++)
                {
                    SetMarked(i, true);
                }
                return;
            }

            bool thisisfine = true;
            int wrongest = 0;
            float wrongestvalue = 0;

            for (int i = startframe + 1; i < endframe - 1; i++)
            {
                EvaluationCount++;

                float error2 = GetDeviation(startframe, endframe, i);

                if (error2 > error)
                {
                    thisisfine = false;
                    if (error2 > wrongestvalue)
                    {
                        wrongestvalue = error2;
                        wrongest = i;
                    }
                }
            }

            if (thisisfine)
            {
                for (int i = startframe + 1; i < endframe - 1; i++)
                {
                    SetMarked(i, true);
                }
            }
            else
            {
                // The worst frame ends one half and starts the other, so it stays unflagged: 0..20
                // split at 7 becomes 0..7 and 7..20.
                SimplifyRange(startframe, wrongest, error);
                SimplifyRange(wrongest, endframe, error);
            }
        }

        public void RemoveFrame(int index)
        {
            Frames.RemoveAt(index);
        } 

        /// <summary>
        /// Returns the error from the linear interpolation approximation of frame m. p is the start and q the end of the range.
        /// </summary>
        public abstract float GetDeviation(int p, int q, int m);
        public abstract void FindMaxDeviation(int i, int startframe, out int wrongestframe, out float e);
    }
}
