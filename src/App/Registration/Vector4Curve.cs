/*
 * Stores four-component RotationData values at integer frame times, writing X, Y, Z and W side by
 * side per frame in half or float encoding, with times kept as byte deltas. ReadStream or the
 * sorted AddFrame fills the frames. Reduce flags the frames that greedy straight-line segments
 * already cover, measuring squared length, and GetDeviation supports the base SimplifyRange.
 * GetDeviation and Sample both blend through RotationData.Lerp, while FindMaxDeviation returns
 * zeros.
 */
using UnityEngine;
using System.Collections.Generic;

// this class stores streams and allows basic operations such as filtering


namespace App.Registration
{
    public class Vector4Curve : KeyframeCurveBase
    {
        protected class Vector4Frame : Frame
        {
            public Vector4Frame(int n, Geometry.RotationData quat) : base(n)
            {
                Value = quat;
            }

            public Geometry.RotationData Value;
        }

        public Vector4Curve()
        {
            ComponentCount = 4;
            Frames = new List<Frame>();
        }

        public override float GetDeviation(int p, int q, int m)
        {
            // Blends frames p and q with Lerp at the index fraction (m - p) / (q - p), for example
            // 0.25 for p = 0, q = 4, m = 1. It returns the length of frame m's difference from
            // that blend.
            Geometry.RotationData sp = Geometry.RotationData.Lerp(((Vector4Frame)Frames[p]).Value, ((Vector4Frame)Frames[q]).Value, (m - p) / (float)(q - p));

            float err = (((Vector4Frame)Frames[m]).Value - sp).Length();
            return err;
        }

        public override void FindMaxDeviation(int i, int startframe, out int wrongestframe, out float e)
        {
            // Both outputs are zero whatever the arguments.
            wrongestframe = 0;
            e = 0;
        }

        public override void ReadStream(byte[] data, int deltaOffset, int dataOffset, int frameCount, StreamType type)
        {
            // Each frame spans four values of attributeSize bytes. Half components sit at +0, +2,
            // +4, +6 and float ones at +0, +4, +8, +12, so float frame 1 starts at dataOffset +
            // 16. Times accumulate from the delta bytes.
            int attributeSize = ComponentSizes[(int)type];
            int current = 0;
            Geometry.RotationData q = new Geometry.RotationData(0f, 0f, 0f, 0f);
            for (int i = 0; i < frameCount; i++)
            {
                current += data[deltaOffset + i];

                switch (type)
                {
                    case StreamType.ST_HALF:
                        q.X = ReadHalf(data, dataOffset + i * attributeSize*4);
                        q.Y = ReadHalf(data, dataOffset + i * attributeSize*4 + 2);
                        q.Z = ReadHalf(data, dataOffset + i * attributeSize*4 + 4);
                        q.W = ReadHalf(data, dataOffset + i * attributeSize*4 + 6);
                        break;

                    case StreamType.ST_FLOAT:
                        q.X = System.BitConverter.ToSingle(data, dataOffset + i * attributeSize * 4);
                        q.Y = System.BitConverter.ToSingle(data, dataOffset + i * attributeSize * 4 + 4);
                        q.Z = System.BitConverter.ToSingle(data, dataOffset + i * attributeSize * 4 + 8);
                        q.W = System.BitConverter.ToSingle(data, dataOffset + i * attributeSize * 4 + 12);
                        break;
                }

                Vector4Frame frame = new Vector4Frame(current, q);
                Frames.Add(frame);
            }
        }

        public override void Reduce(float err)
        {
            Geometry.RotationData slope;
            int start = 0;
            int end = 1;
            Geometry.RotationData interpolated;

            // The squared threshold is for LengthSquared tests: err 0.2 gives 0.04.
            float error2 = err * err; 

            if (Frames.Count < 2)
                return;

            // A per-index step built by Scale with 1 / (end - start), playing the same role as the
            // scalar slope.
            slope = Geometry.RotationData.Scale(((Vector4Frame)Frames[end]).Value - ((Vector4Frame)Frames[start]).Value, 1f / (end - start));
            while (end < Frames.Count)
            {
                // Frame start+1 set the slope, so testing begins after it.
                end++;

                interpolated = ((Vector4Frame)Frames[start]).Value + Geometry.RotationData.Scale(slope, end - start);
                // Extends while each next frame's squared distance from the running line stays
                // below error2.
                while (end < Frames.Count)
                {
                    Geometry.RotationData error = ((Vector4Frame)Frames[end]).Value - interpolated ;

                    if (error.LengthSquared() < error2)
                    {
                        end++;
                        interpolated += slope;  
                    }
                    else
                        break;
                }

                if (end >= Frames.Count)
                    break;

                // At the first frame outside, a new slope is aimed at it, and every frame in
                // between must stay within err of that line.
                Geometry.RotationData nextSlope = Geometry.RotationData.Scale(((Vector4Frame)Frames[end]).Value - ((Vector4Frame)Frames[start]).Value, 1f / (end - start));
                bool thisisfine = true;

                for (int i = start + 1; i < end; i++)
                {
                    Geometry.RotationData test = ((Vector4Frame)Frames[start]).Value + Geometry.RotationData.Scale(nextSlope, (i - start));
                    if ((((Vector4Frame)Frames[i]).Value - test).LengthSquared() >= error2)
                        thisisfine = false;
                }

                // A fitting slope keeps the segment growing; a failing one closes it at end-1.
                if (thisisfine)
                {
                    slope = nextSlope;
                }
                else
                {
                    // remove all inbetween values
                    for (int i = start + 1; i < end - 1; i++)
                    {
                        // Frames strictly between start and end-1 are flagged; end-1 is kept and
                        // anchors the next segment.
                        Frames[i].IsRemoved = true;
                    }
                    start = end - 1;
                    end = start + 1;
                    // When the new anchor is the last frame, nothing is left to fit.
                    if (end >= Frames.Count)
                        break;

                    // start over again
                    slope = Geometry.RotationData.Scale(((Vector4Frame)Frames[end]).Value - ((Vector4Frame)Frames[start]).Value, 1f / (end - start));
                }

            }
            // Frames after the final anchor fit the last line, and all but the last are flagged,
            // so the first and last frames survive Reduce.
            for (int i = start + 1; i < Frames.Count - 1; i++)
            {
                Frames[i].IsRemoved = true;
            }
        }

        public override string ToString()
        {
            string s = string.Empty;
            for (int i = 0; i < Frames.Count; i++)
            {
                s = s + FormatFrame(i) + "\n";
            }
            return s;
        }

        public override void WriteStream(ref byte[] data, ref int idx, StreamType type)
        {
            // Frame i starts at idx + i * 4 * attributeSize, with X, Y, Z, W in order. In float
            // format, frame 1 starts at idx + 16 and its W at idx + 28. idx then advances past all
            // frames.
            int attributeSize = ComponentSizes[(int)type];
            byte[] ar = new byte[attributeSize];
            byte[] br = new byte[attributeSize];
            byte[] cr = new byte[attributeSize];
            byte[] dr = new byte[attributeSize];

            for (int i = 0; i < Frames.Count; i++)
            {
                Vector4Frame frame = (Vector4Frame)Frames[i];
                App.Globals.Global.AssertMessage(frame != null, "frame is null");

                switch (type)
                {
                    case StreamType.ST_HALF:
                        ar = WriteHalf(frame.Value.X);
                        br = WriteHalf(frame.Value.Y);
                        cr = WriteHalf(frame.Value.Z);
                        dr = WriteHalf(frame.Value.W);
                        break;

                    case StreamType.ST_FLOAT:
                      ar = System.BitConverter.GetBytes(frame.Value.X);
                      br = System.BitConverter.GetBytes(frame.Value.Y);
                      cr = System.BitConverter.GetBytes(frame.Value.Z);
                      dr = System.BitConverter.GetBytes(frame.Value.W);
                        break;

                    // ST_BYTE lands here. Each frame is logged, and the four zero-filled one-byte
                    // buffers allocated above are written.
                    default:
                    App.Globals.Global.LogErrorMessage("no streamtype set", null);
                    break;
                }

                for (int j = 0; j < attributeSize; j++)
                {
                    // pos is the W byte, the furthest one written in this pass. Overrunning data
                    // is logged, and the writes below still run.
                    int pos = idx + i * attributeSize * 4 + j + attributeSize * 3;
                    if(pos >= data.Length)
                        App.Globals.Global.LogErrorMessage("stream out of bounds, idx=" + pos + " length=" + data.Length, null);
                    
                    data[idx + i * attributeSize * 4 + j + attributeSize * 0] = ar[j];
                    data[idx + i * attributeSize * 4 + j + attributeSize * 1] = br[j];
                    data[idx + i * attributeSize * 4 + j + attributeSize * 2] = cr[j];
                    data[idx + i * attributeSize * 4 + j + attributeSize * 3] = dr[j];
                }
            }
            idx = idx + Frames.Count * attributeSize * 4;
        }

        public override void WriteDeltas( ref byte[] data, ref int idx )
        {
            // Frame 0's absolute time comes first, then byte gaps; any gap over 255 is logged and
            // still cast.
            data[idx] = (byte)Frames[0].Time;
            for (int i = 1; i < Frames.Count; i++)
            {
                int delta = Frames[i].Time - Frames[i - 1].Time;
                if (delta > 255)
                    App.Globals.Global.LogErrorMessage("delta > 255 : " + delta, null);
                data[idx + i] = (byte)delta;
            }
            idx = idx + Frames.Count;
        }

        public void AddFrame(int n, Geometry.RotationData x)
        {
            // Sorted insert, placed after any frames of equal time.
            Vector4Frame _newframe = new Vector4Frame(n, x);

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

        public Geometry.RotationData GetValue(int p)
        {
            return ((Vector4Frame)Frames[p]).Value;
        }

        public Geometry.RotationData Sample(int frame)
        {
            // Exact times return their frame. Before the first frame or after the last, prev >=
            // next holds and the edge value is returned. Otherwise Lerp blends the neighbours by
            // time, so times 10 and 20 with frame 15 use 0.5.
            int prev = 0;
            int next = 0;
            int same = -1;
            int i;
            for (i = 0; i < Frames.Count; i++)
            {
                if (Frames[i].Time == frame)
                {
                    same = i;
                    break;
                }

                if (Frames[i].Time < frame)
                    prev = i;
                else
                {
                    next = i;
                    break;
                }
            }
            if (same > -1)
                return ((Vector4Frame)Frames[same]).Value;

            if (prev >= next)
                return ((Vector4Frame)Frames[prev]).Value;

            Geometry.RotationData result = Geometry.RotationData.Lerp(((Vector4Frame)Frames[prev]).Value, ((Vector4Frame)Frames[next]).Value, ((frame - Frames[prev].Time)/(float)(Frames[next].Time-Frames[prev].Time)));

            return result;
        }

        public string FormatFrame(int p)
        {
            // Time and four five-decimal components, with periods turned into commas.
            Vector4Frame h = (Vector4Frame)Frames[p];
            string o = Frames[p].Time + " " + h.Value.X.ToString("F5") + " " + h.Value.Y.ToString("F5") + " " + h.Value.Z.ToString("F5") + " " + h.Value.W.ToString("F5");
            o = o.Replace('.', ',');
            return o;
        }
    }
}
